/*
 * Lists the kinds of XPS package part as a numbered enum; the font and image vectors cast Font and
 * Image to uint to tag the handles they build.
 */
namespace DravoTia
{
    using System;

    /// <summary>Parts in an XPS object</summary>
    public class Part : DLLAPI
    {
        public Part()
        {
        }

        /// <summary>
        /// Each number is written as-is into a handle's mType, so renumbering a member changes
        /// which part type the handles carry.
        /// </summary>
        public enum Type : int
        {
            Unknown = 0,
            FixedDocumentSequence = 1,
            FixedDocument = 2,
            FixedPage = 3,
            Thumbnail = 4,
            CoreProperties = 5,
            ExtendedProperties = 6,
            ContentTypes = 7,
            PrintTicket = 8,
            Font = 9,
            Image = 10,
            Relationship = 11,
            PackageRelationship = 12,
            StoryFragments = 13,
            DocumentStructure = 14,
            ResourceDictionary = 15,
            ColorProfile = 16,
            UnknownResource = 17,
        }
    }
}
