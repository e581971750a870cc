/*
 * Gives each System.Printing PageMediaSizeName value two pieces of display information: a text
 * read from the application's Properties.Resources class, and a three-state flag saying whether
 * the size is metric. Both are extension methods, each made of one switch over the enum, and both
 * list the same members in the same order. They share no state and need no call order. Description
 * returns null for ten inch-dimension NorthAmerica sizes, for Unknown and for any value not
 * listed. IsMetric returns null only for Unknown and unlisted values. A member added to one switch
 * and not the other puts the two answers out of step for that size.
 */
using System.Printing;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Provides extension methods for <see cref="PageMediaSizeName"/>.
    /// </summary>
    public static class PageMediaSizeNameDescriptionExtension
    {
        /// <summary>
        /// Gets the description of the specified page media size.
        /// </summary>
        /// <param name="value">The page media size value.</param>
        /// <returns>The description of the page media size, or <c>null</c> if none is available.</returns>
        public static string Description(this PageMediaSizeName value)
        {
            // PageMediaSizeName is an enum, so the argument can never be null and needs no guard.
            // Every case returns at once, so no case falls through to the next. Each resource
            // property is named Sheet_PageMediaSizeName_ followed by the enum member name, which
            // makes the matching entry easy to find when a size is added or renamed.
            switch (value)
            {
                case PageMediaSizeName.BusinessCard:
                    return Properties.Resources.Sheet_PageMediaSizeName_BusinessCard;
                // CreditCard gets its own resource entry rather than sharing text with
                // BusinessCard, so the two card sizes can be labelled independently.
                case PageMediaSizeName.CreditCard:
                    return Properties.Resources.Sheet_PageMediaSizeName_CreditCard;
                // The ISO A members run A0, A1, A10, A2 and so on. This is character-by-character
                // ordering of the names, not ordering by paper size. Keeping a new member in the
                // same position in both switches lets the two methods be compared line by line.
                case PageMediaSizeName.ISOA0:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA0;
                case PageMediaSizeName.ISOA1:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA1;
                // ISOA10 falls between ISOA1 and ISOA2 because, after the shared prefix ISOA1, the
                // character 0 is compared against the end of the shorter name. A shorter name that
                // is a prefix sorts first, and both sort before ISOA2.
                case PageMediaSizeName.ISOA10:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA10;
                case PageMediaSizeName.ISOA2:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA2;
                case PageMediaSizeName.ISOA3:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA3;
                // The Extra and Rotated variants of a size are separate enum members, and each
                // reads its own resource property instead of reusing the base size's text. A new
                // variant therefore needs its own resource entry, or the reference to a missing
                // property will not compile.
                case PageMediaSizeName.ISOA3Extra:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA3Extra;
                // ISOA3Rotated sorts after ISOA3Extra because E precedes R. In IsMetric, each
                // Rotated member returns the same flag as its unrotated base, so a rotated
                // selection never changes the metric answer.
                case PageMediaSizeName.ISOA3Rotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA3Rotated;
                case PageMediaSizeName.ISOA4:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA4;
                case PageMediaSizeName.ISOA4Extra:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA4Extra;
                // For ISOA4Rotated, Description returns the value of
                // Sheet_PageMediaSizeName_ISOA4Rotated, while ISOA4 reads
                // Sheet_PageMediaSizeName_ISOA4. The two can show different labels even though
                // IsMetric treats both as true.
                case PageMediaSizeName.ISOA4Rotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA4Rotated;
                case PageMediaSizeName.ISOA5:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA5;
                case PageMediaSizeName.ISOA5Extra:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA5Extra;
                case PageMediaSizeName.ISOA5Rotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA5Rotated;
                // ISOA6 and ISOA6Rotated close the larger A sizes with their variants. A7, A8 and
                // A9 follow with no Extra or Rotated members in this switch.
                case PageMediaSizeName.ISOA6:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA6;
                case PageMediaSizeName.ISOA6Rotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA6Rotated;
                case PageMediaSizeName.ISOA7:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA7;
                case PageMediaSizeName.ISOA8:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA8;
                case PageMediaSizeName.ISOA9:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOA9;
                // The ISO B run mixes plain sheets with envelope and Extra members. Because of the
                // ordinal ordering, ISOB4Envelope sits directly after ISOB4, and ISOB5Envelope and
                // ISOB5Extra come before ISOB7.
                case PageMediaSizeName.ISOB0:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB0;
                case PageMediaSizeName.ISOB1:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB1;
                case PageMediaSizeName.ISOB10:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB10;
                case PageMediaSizeName.ISOB2:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB2;
                case PageMediaSizeName.ISOB3:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB3;
                case PageMediaSizeName.ISOB4:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB4;
                // Envelope members are interleaved with the sheet sizes of the same series rather
                // than kept in a separate block. A search for all envelopes has to look through
                // every series, not one stretch of cases.
                case PageMediaSizeName.ISOB4Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB4Envelope;
                case PageMediaSizeName.ISOB5Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB5Envelope;
                case PageMediaSizeName.ISOB5Extra:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB5Extra;
                case PageMediaSizeName.ISOB7:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB7;
                case PageMediaSizeName.ISOB8:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB8;
                case PageMediaSizeName.ISOB9:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOB9;
                // The ISO C run follows the same A0, A1, A10 style of ordering: ISOC10 sits
                // between ISOC1 and ISOC2.
                case PageMediaSizeName.ISOC0:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC0;
                case PageMediaSizeName.ISOC1:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC1;
                case PageMediaSizeName.ISOC10:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC10;
                case PageMediaSizeName.ISOC2:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC2;
                case PageMediaSizeName.ISOC3:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC3;
                // ISOC3Envelope is a separate member from ISOC3 and reads a separate resource
                // property. Both are reported as metric.
                case PageMediaSizeName.ISOC3Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC3Envelope;
                case PageMediaSizeName.ISOC4:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC4;
                case PageMediaSizeName.ISOC4Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC4Envelope;
                case PageMediaSizeName.ISOC5:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC5;
                case PageMediaSizeName.ISOC5Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC5Envelope;
                case PageMediaSizeName.ISOC6:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC6;
                // ISOC6C5Envelope sorts before ISOC6Envelope because, after the shared ISOC6, C
                // precedes E in ordinal order.
                case PageMediaSizeName.ISOC6C5Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC6C5Envelope;
                case PageMediaSizeName.ISOC6Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC6Envelope;
                case PageMediaSizeName.ISOC7:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC7;
                case PageMediaSizeName.ISOC8:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC8;
                case PageMediaSizeName.ISOC9:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOC9;
                // The DL envelope and its rotated form each have a resource entry. Like every
                // other ISO member, IsMetric reports both as true.
                case PageMediaSizeName.ISODLEnvelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISODLEnvelope;
                case PageMediaSizeName.ISODLEnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISODLEnvelopeRotated;
                // ISOSRA3 comes after ISODLEnvelopeRotated because D precedes S. It is the last
                // ISO member before the JIS run.
                case PageMediaSizeName.ISOSRA3:
                    return Properties.Resources.Sheet_PageMediaSizeName_ISOSRA3;
                // The JIS B members form their own run, separate from ISO B. ISOB4 and JISB4, for
                // example, read different resource properties and may show different texts, though
                // IsMetric returns true for both.
                case PageMediaSizeName.JISB0:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB0;
                case PageMediaSizeName.JISB1:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB1;
                case PageMediaSizeName.JISB10:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB10;
                case PageMediaSizeName.JISB2:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB2;
                case PageMediaSizeName.JISB3:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB3;
                case PageMediaSizeName.JISB4:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB4;
                // JISB4Rotated, JISB5Rotated and JISB6Rotated each sit directly after their base
                // size, because a name that extends another sorts right after it when no other
                // member shares that prefix.
                case PageMediaSizeName.JISB4Rotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB4Rotated;
                case PageMediaSizeName.JISB5:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB5;
                case PageMediaSizeName.JISB5Rotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB5Rotated;
                case PageMediaSizeName.JISB6:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB6;
                case PageMediaSizeName.JISB6Rotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB6Rotated;
                case PageMediaSizeName.JISB7:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB7;
                case PageMediaSizeName.JISB8:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB8;
                case PageMediaSizeName.JISB9:
                    return Properties.Resources.Sheet_PageMediaSizeName_JISB9;
                case PageMediaSizeName.Japan2LPhoto:
                    return Properties.Resources.Sheet_PageMediaSizeName_Japan2LPhoto;
                // The Japan envelope and postcard members come in base and Rotated pairs where the
                // enum provides them. Each member of a pair has its own resource entry, and the
                // same metric flag appears in IsMetric.
                case PageMediaSizeName.JapanChou3Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanChou3Envelope;
                case PageMediaSizeName.JapanChou3EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanChou3EnvelopeRotated;
                case PageMediaSizeName.JapanChou4Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanChou4Envelope;
                case PageMediaSizeName.JapanChou4EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanChou4EnvelopeRotated;
                // JapanDoubleHagakiPostcard precedes JapanHagakiPostcard because D precedes H. The
                // quadruple form appears later, after JapanLPhoto, by the same ordinal rule.
                case PageMediaSizeName.JapanDoubleHagakiPostcard:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanDoubleHagakiPostcard;
                case PageMediaSizeName.JapanDoubleHagakiPostcardRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanDoubleHagakiPostcardRotated;
                case PageMediaSizeName.JapanHagakiPostcard:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanHagakiPostcard;
                case PageMediaSizeName.JapanHagakiPostcardRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanHagakiPostcardRotated;
                case PageMediaSizeName.JapanKaku2Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanKaku2Envelope;
                case PageMediaSizeName.JapanKaku2EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanKaku2EnvelopeRotated;
                case PageMediaSizeName.JapanKaku3Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanKaku3Envelope;
                case PageMediaSizeName.JapanKaku3EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanKaku3EnvelopeRotated;
                // JapanLPhoto sits between the Kaku envelopes and the Quadruple postcard because L
                // falls between K and Q.
                case PageMediaSizeName.JapanLPhoto:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanLPhoto;
                case PageMediaSizeName.JapanQuadrupleHagakiPostcard:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanQuadrupleHagakiPostcard;
                // The You envelopes are numbered 1, 2, 3, 4 and 6 in this switch, with Rotated
                // forms only for 4 and 6. Any You member not listed here falls to the default and
                // gets null from both methods.
                case PageMediaSizeName.JapanYou1Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanYou1Envelope;
                case PageMediaSizeName.JapanYou2Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanYou2Envelope;
                case PageMediaSizeName.JapanYou3Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanYou3Envelope;
                case PageMediaSizeName.JapanYou4Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanYou4Envelope;
                case PageMediaSizeName.JapanYou4EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanYou4EnvelopeRotated;
                case PageMediaSizeName.JapanYou6Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanYou6Envelope;
                case PageMediaSizeName.JapanYou6EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_JapanYou6EnvelopeRotated;
                // These ten inch-dimension NorthAmerica sizes, from 10x11 through 9x11, are the
                // only members besides Unknown whose case label returns null. A caller displaying
                // Description must be ready for null for them, even though IsMetric gives each a
                // definite false.
                case PageMediaSizeName.NorthAmerica10x11:
                    return null;
                case PageMediaSizeName.NorthAmerica10x12:
                    return null;
                case PageMediaSizeName.NorthAmerica10x14:
                    return null;
                // NorthAmerica11x17 is treated like the other inch-dimension members: no text from
                // Description, and false from IsMetric.
                case PageMediaSizeName.NorthAmerica11x17:
                    return null;
                case PageMediaSizeName.NorthAmerica14x17:
                    return null;
                // For NorthAmerica4x6, Description returns null and IsMetric returns false. A list
                // filtered on a non-null Description would drop this size, while a list filtered
                // on IsMetric being false would keep it.
                case PageMediaSizeName.NorthAmerica4x6:
                    return null;
                case PageMediaSizeName.NorthAmerica4x8:
                    return null;
                case PageMediaSizeName.NorthAmerica5x7:
                    return null;
                // NorthAmerica8x10 and NorthAmerica9x11 end the null-returning run. Digits sort
                // before letters in ordinal order, so all the dimension-named members precede
                // NorthAmericaArchitecture.
                case PageMediaSizeName.NorthAmerica8x10:
                    return null;
                case PageMediaSizeName.NorthAmerica9x11:
                    return null;
                // From the Architecture sheets onward, every NorthAmerica member returns a
                // resource text again. The null case applies only to the ten dimension-named
                // members above.
                case PageMediaSizeName.NorthAmericaArchitectureASheet:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaArchitectureASheet;
                case PageMediaSizeName.NorthAmericaArchitectureBSheet:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaArchitectureBSheet;
                case PageMediaSizeName.NorthAmericaArchitectureCSheet:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaArchitectureCSheet;
                case PageMediaSizeName.NorthAmericaArchitectureDSheet:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaArchitectureDSheet;
                case PageMediaSizeName.NorthAmericaArchitectureESheet:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaArchitectureESheet;
                // The plain C, D and E sheets come after the five Architecture sheets because
                // "Architecture" starts with A, which sorts before C, D and E.
                case PageMediaSizeName.NorthAmericaCSheet:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaCSheet;
                case PageMediaSizeName.NorthAmericaDSheet:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaDSheet;
                case PageMediaSizeName.NorthAmericaESheet:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaESheet;
                case PageMediaSizeName.NorthAmericaExecutive:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaExecutive;
                // Both German fanfold members are listed under the NorthAmerica prefix. IsMetric
                // reports them as non-metric, like every other NorthAmerica member, so the flag
                // follows the enum grouping rather than anything in the member name after the
                // prefix.
                case PageMediaSizeName.NorthAmericaGermanLegalFanfold:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaGermanLegalFanfold;
                case PageMediaSizeName.NorthAmericaGermanStandardFanfold:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaGermanStandardFanfold;
                case PageMediaSizeName.NorthAmericaLegal:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaLegal;
                case PageMediaSizeName.NorthAmericaLegalExtra:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaLegalExtra;
                // NorthAmericaLetter is followed by its Extra, Plus and Rotated variants, each
                // with its own resource entry. IsMetric returns false for all four.
                case PageMediaSizeName.NorthAmericaLetter:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaLetter;
                case PageMediaSizeName.NorthAmericaLetterExtra:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaLetterExtra;
                case PageMediaSizeName.NorthAmericaLetterPlus:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaLetterPlus;
                case PageMediaSizeName.NorthAmericaLetterRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaLetterRotated;
                case PageMediaSizeName.NorthAmericaMonarchEnvelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaMonarchEnvelope;
                case PageMediaSizeName.NorthAmericaNote:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaNote;
                // The numbered NorthAmerica envelopes run 10, 10Rotated, 11, 12, 14 and then 9.
                // Under ordinal comparison the 9 sorts after 1, so Number9Envelope comes last in
                // the group.
                case PageMediaSizeName.NorthAmericaNumber10Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaNumber10Envelope;
                case PageMediaSizeName.NorthAmericaNumber10EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaNumber10EnvelopeRotated;
                case PageMediaSizeName.NorthAmericaNumber11Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaNumber11Envelope;
                case PageMediaSizeName.NorthAmericaNumber12Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaNumber12Envelope;
                case PageMediaSizeName.NorthAmericaNumber14Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaNumber14Envelope;
                case PageMediaSizeName.NorthAmericaNumber9Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaNumber9Envelope;
                case PageMediaSizeName.NorthAmericaPersonalEnvelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaPersonalEnvelope;
                // Quarto, Statement, SuperA and SuperB each return a resource text. In IsMetric
                // they are non-metric, like all NorthAmerica members.
                case PageMediaSizeName.NorthAmericaQuarto:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaQuarto;
                case PageMediaSizeName.NorthAmericaStatement:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaStatement;
                case PageMediaSizeName.NorthAmericaSuperA:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaSuperA;
                case PageMediaSizeName.NorthAmericaSuperB:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaSuperB;
                // NorthAmericaTabloid and NorthAmericaTabloidExtra close the NorthAmerica run, and
                // the OtherMetric members follow because N precedes O.
                case PageMediaSizeName.NorthAmericaTabloid:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaTabloid;
                case PageMediaSizeName.NorthAmericaTabloidExtra:
                    return Properties.Resources.Sheet_PageMediaSizeName_NorthAmericaTabloidExtra;
                // The five OtherMetric members each return a resource text. IsMetric reports all
                // of them as metric, including the two A-plus sizes that sit outside the ISO run.
                case PageMediaSizeName.OtherMetricA3Plus:
                    return Properties.Resources.Sheet_PageMediaSizeName_OtherMetricA3Plus;
                case PageMediaSizeName.OtherMetricA4Plus:
                    return Properties.Resources.Sheet_PageMediaSizeName_OtherMetricA4Plus;
                case PageMediaSizeName.OtherMetricFolio:
                    return Properties.Resources.Sheet_PageMediaSizeName_OtherMetricFolio;
                case PageMediaSizeName.OtherMetricInviteEnvelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_OtherMetricInviteEnvelope;
                case PageMediaSizeName.OtherMetricItalianEnvelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_OtherMetricItalianEnvelope;
                // The PRC members follow OtherMetric because O precedes P. Their ordering is again
                // ordinal: PRC10Envelope and PRC16K come before PRC1Envelope, because the
                // characters 0 and 6 sort before E.
                case PageMediaSizeName.PRC10Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC10Envelope;
                case PageMediaSizeName.PRC10EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC10EnvelopeRotated;
                case PageMediaSizeName.PRC16K:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC16K;
                case PageMediaSizeName.PRC16KRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC16KRotated;
                case PageMediaSizeName.PRC1Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC1Envelope;
                case PageMediaSizeName.PRC1EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC1EnvelopeRotated;
                case PageMediaSizeName.PRC2Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC2Envelope;
                case PageMediaSizeName.PRC2EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC2EnvelopeRotated;
                // PRC32K, PRC32KBig and PRC32KRotated are three separate members with three
                // resource entries. IsMetric returns true for all three.
                case PageMediaSizeName.PRC32K:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC32K;
                case PageMediaSizeName.PRC32KBig:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC32KBig;
                case PageMediaSizeName.PRC32KRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC32KRotated;
                // PRC3Envelope comes after the PRC32K group because, after PRC3, the character 2
                // sorts before E.
                case PageMediaSizeName.PRC3Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC3Envelope;
                case PageMediaSizeName.PRC3EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC3EnvelopeRotated;
                case PageMediaSizeName.PRC4Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC4Envelope;
                case PageMediaSizeName.PRC4EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC4EnvelopeRotated;
                case PageMediaSizeName.PRC5Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC5Envelope;
                case PageMediaSizeName.PRC5EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC5EnvelopeRotated;
                // Each numbered PRC envelope from 1 through 10 appears with its Rotated form. The
                // pair always shares the same metric flag, true.
                case PageMediaSizeName.PRC6Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC6Envelope;
                case PageMediaSizeName.PRC6EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC6EnvelopeRotated;
                case PageMediaSizeName.PRC7Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC7Envelope;
                case PageMediaSizeName.PRC7EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC7EnvelopeRotated;
                case PageMediaSizeName.PRC8Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC8Envelope;
                case PageMediaSizeName.PRC8EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC8EnvelopeRotated;
                case PageMediaSizeName.PRC9Envelope:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC9Envelope;
                case PageMediaSizeName.PRC9EnvelopeRotated:
                    return Properties.Resources.Sheet_PageMediaSizeName_PRC9EnvelopeRotated;
                // The Roll members are ordered by the two-digit width in their names. Zero-padding
                // the single digits, as in Roll04Inch, keeps numeric and ordinal order the same,
                // so Roll04 precedes Roll12.
                case PageMediaSizeName.Roll04Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll04Inch;
                case PageMediaSizeName.Roll06Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll06Inch;
                case PageMediaSizeName.Roll08Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll08Inch;
                case PageMediaSizeName.Roll12Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll12Inch;
                case PageMediaSizeName.Roll15Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll15Inch;
                case PageMediaSizeName.Roll18Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll18Inch;
                case PageMediaSizeName.Roll22Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll22Inch;
                case PageMediaSizeName.Roll24Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll24Inch;
                // Every Roll member returns a resource text here, but IsMetric classes all eleven
                // as non-metric.
                case PageMediaSizeName.Roll30Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll30Inch;
                case PageMediaSizeName.Roll36Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll36Inch;
                case PageMediaSizeName.Roll54Inch:
                    return Properties.Resources.Sheet_PageMediaSizeName_Roll54Inch;
                // Unknown is listed explicitly even though the default below returns the same
                // null. Removing this case would not change the result.
                case PageMediaSizeName.Unknown:
                    return null;
                // Default catches any enum member not listed above, and any integer cast to the
                // enum that matches no member, such as (PageMediaSizeName)(-1). These return null
                // instead of throwing, so a caller cannot tell Unknown from an unlisted value by
                // the result.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the specified <see cref="PageMediaSizeName"/> is metric.
        /// </summary>
        /// <param name="value">A <see cref="PageMediaSizeName"/> value.</param>
        /// <returns><c>true</c> if the page media size is metric; otherwise, <c>false</c>. If the size cannot be determined, returns <c>null</c>.</returns>
        public static bool? IsMetric(this PageMediaSizeName value)
        {
            // The return type is bool?, so there are three outcomes. A caller testing == true
            // treats null like false, while casting the result straight to bool throws
            // InvalidOperationException when the value is null. The answer is fixed per member and
            // is not computed from any dimensions.
            switch (value)
            {
                // BusinessCard and CreditCard are the only members without a family prefix, and
                // both are classed as non-metric.
                case PageMediaSizeName.BusinessCard:
                    return false;
                case PageMediaSizeName.CreditCard:
                    return false;
                // Every ISO member returns true, including the Extra, Rotated and Envelope
                // variants and ISOSRA3. A new ISO member would keep this rule only if it is given
                // its own true case, since the default returns null.
                case PageMediaSizeName.ISOA0:
                    return true;
                case PageMediaSizeName.ISOA1:
                    return true;
                case PageMediaSizeName.ISOA10:
                    return true;
                case PageMediaSizeName.ISOA2:
                    return true;
                case PageMediaSizeName.ISOA3:
                    return true;
                case PageMediaSizeName.ISOA3Extra:
                    return true;
                case PageMediaSizeName.ISOA3Rotated:
                    return true;
                case PageMediaSizeName.ISOA4:
                    return true;
                case PageMediaSizeName.ISOA4Extra:
                    return true;
                // ISOA4Rotated returns true like ISOA4. The same pairing holds for every Rotated
                // member in this switch.
                case PageMediaSizeName.ISOA4Rotated:
                    return true;
                case PageMediaSizeName.ISOA5:
                    return true;
                case PageMediaSizeName.ISOA5Extra:
                    return true;
                case PageMediaSizeName.ISOA5Rotated:
                    return true;
                case PageMediaSizeName.ISOA6:
                    return true;
                case PageMediaSizeName.ISOA6Rotated:
                    return true;
                case PageMediaSizeName.ISOA7:
                    return true;
                case PageMediaSizeName.ISOA8:
                    return true;
                case PageMediaSizeName.ISOA9:
                    return true;
                case PageMediaSizeName.ISOB0:
                    return true;
                case PageMediaSizeName.ISOB1:
                    return true;
                case PageMediaSizeName.ISOB10:
                    return true;
                case PageMediaSizeName.ISOB2:
                    return true;
                case PageMediaSizeName.ISOB3:
                    return true;
                case PageMediaSizeName.ISOB4:
                    return true;
                // The ISO B envelope members are metric along with the plain B sheets. Being an
                // envelope does not change the flag anywhere in this switch.
                case PageMediaSizeName.ISOB4Envelope:
                    return true;
                case PageMediaSizeName.ISOB5Envelope:
                    return true;
                case PageMediaSizeName.ISOB5Extra:
                    return true;
                case PageMediaSizeName.ISOB7:
                    return true;
                case PageMediaSizeName.ISOB8:
                    return true;
                case PageMediaSizeName.ISOB9:
                    return true;
                case PageMediaSizeName.ISOC0:
                    return true;
                case PageMediaSizeName.ISOC1:
                    return true;
                case PageMediaSizeName.ISOC10:
                    return true;
                case PageMediaSizeName.ISOC2:
                    return true;
                case PageMediaSizeName.ISOC3:
                    return true;
                case PageMediaSizeName.ISOC3Envelope:
                    return true;
                case PageMediaSizeName.ISOC4:
                    return true;
                case PageMediaSizeName.ISOC4Envelope:
                    return true;
                case PageMediaSizeName.ISOC5:
                    return true;
                case PageMediaSizeName.ISOC5Envelope:
                    return true;
                case PageMediaSizeName.ISOC6:
                    return true;
                // ISOC6C5Envelope returns true; it sits in the same place as in Description,
                // keeping the two switches aligned.
                case PageMediaSizeName.ISOC6C5Envelope:
                    return true;
                case PageMediaSizeName.ISOC6Envelope:
                    return true;
                case PageMediaSizeName.ISOC7:
                    return true;
                case PageMediaSizeName.ISOC8:
                    return true;
                case PageMediaSizeName.ISOC9:
                    return true;
                case PageMediaSizeName.ISODLEnvelope:
                    return true;
                case PageMediaSizeName.ISODLEnvelopeRotated:
                    return true;
                // ISOSRA3 is the last ISO member and returns true, like the rest of the ISO run.
                case PageMediaSizeName.ISOSRA3:
                    return true;
                // All JIS B members, including their Rotated forms, return true.
                case PageMediaSizeName.JISB0:
                    return true;
                case PageMediaSizeName.JISB1:
                    return true;
                case PageMediaSizeName.JISB10:
                    return true;
                case PageMediaSizeName.JISB2:
                    return true;
                case PageMediaSizeName.JISB3:
                    return true;
                case PageMediaSizeName.JISB4:
                    return true;
                case PageMediaSizeName.JISB4Rotated:
                    return true;
                case PageMediaSizeName.JISB5:
                    return true;
                case PageMediaSizeName.JISB5Rotated:
                    return true;
                case PageMediaSizeName.JISB6:
                    return true;
                case PageMediaSizeName.JISB6Rotated:
                    return true;
                case PageMediaSizeName.JISB7:
                    return true;
                case PageMediaSizeName.JISB8:
                    return true;
                case PageMediaSizeName.JISB9:
                    return true;
                // All Japan members, covering photo sizes, Chou, Kaku and You envelopes and Hagaki
                // postcards, return true.
                case PageMediaSizeName.Japan2LPhoto:
                    return true;
                case PageMediaSizeName.JapanChou3Envelope:
                    return true;
                case PageMediaSizeName.JapanChou3EnvelopeRotated:
                    return true;
                case PageMediaSizeName.JapanChou4Envelope:
                    return true;
                case PageMediaSizeName.JapanChou4EnvelopeRotated:
                    return true;
                case PageMediaSizeName.JapanDoubleHagakiPostcard:
                    return true;
                case PageMediaSizeName.JapanDoubleHagakiPostcardRotated:
                    return true;
                case PageMediaSizeName.JapanHagakiPostcard:
                    return true;
                case PageMediaSizeName.JapanHagakiPostcardRotated:
                    return true;
                case PageMediaSizeName.JapanKaku2Envelope:
                    return true;
                case PageMediaSizeName.JapanKaku2EnvelopeRotated:
                    return true;
                case PageMediaSizeName.JapanKaku3Envelope:
                    return true;
                case PageMediaSizeName.JapanKaku3EnvelopeRotated:
                    return true;
                case PageMediaSizeName.JapanLPhoto:
                    return true;
                // JapanQuadrupleHagakiPostcard has no Rotated member in this switch. Its single
                // case returns true.
                case PageMediaSizeName.JapanQuadrupleHagakiPostcard:
                    return true;
                case PageMediaSizeName.JapanYou1Envelope:
                    return true;
                case PageMediaSizeName.JapanYou2Envelope:
                    return true;
                case PageMediaSizeName.JapanYou3Envelope:
                    return true;
                case PageMediaSizeName.JapanYou4Envelope:
                    return true;
                case PageMediaSizeName.JapanYou4EnvelopeRotated:
                    return true;
                case PageMediaSizeName.JapanYou6Envelope:
                    return true;
                case PageMediaSizeName.JapanYou6EnvelopeRotated:
                    return true;
                // The whole NorthAmerica run, from here through NorthAmericaTabloidExtra, returns
                // false. This includes the ten dimension-named sizes for which Description returns
                // null, so these members get a metric answer but no description.
                case PageMediaSizeName.NorthAmerica10x11:
                    return false;
                case PageMediaSizeName.NorthAmerica10x12:
                    return false;
                case PageMediaSizeName.NorthAmerica10x14:
                    return false;
                case PageMediaSizeName.NorthAmerica11x17:
                    return false;
                // For NorthAmerica14x17, IsMetric gives false while Description gives null. This
                // is the same split as for the other dimension-named NorthAmerica sizes.
                case PageMediaSizeName.NorthAmerica14x17:
                    return false;
                case PageMediaSizeName.NorthAmerica4x6:
                    return false;
                case PageMediaSizeName.NorthAmerica4x8:
                    return false;
                case PageMediaSizeName.NorthAmerica5x7:
                    return false;
                case PageMediaSizeName.NorthAmerica8x10:
                    return false;
                case PageMediaSizeName.NorthAmerica9x11:
                    return false;
                // The Architecture sheets are non-metric here, and Description returns a resource
                // text for each of them.
                case PageMediaSizeName.NorthAmericaArchitectureASheet:
                    return false;
                case PageMediaSizeName.NorthAmericaArchitectureBSheet:
                    return false;
                case PageMediaSizeName.NorthAmericaArchitectureCSheet:
                    return false;
                case PageMediaSizeName.NorthAmericaArchitectureDSheet:
                    return false;
                case PageMediaSizeName.NorthAmericaArchitectureESheet:
                    return false;
                case PageMediaSizeName.NorthAmericaCSheet:
                    return false;
                case PageMediaSizeName.NorthAmericaDSheet:
                    return false;
                case PageMediaSizeName.NorthAmericaESheet:
                    return false;
                case PageMediaSizeName.NorthAmericaExecutive:
                    return false;
                // Both German fanfold members return false because they are listed under the
                // NorthAmerica prefix.
                case PageMediaSizeName.NorthAmericaGermanLegalFanfold:
                    return false;
                case PageMediaSizeName.NorthAmericaGermanStandardFanfold:
                    return false;
                case PageMediaSizeName.NorthAmericaLegal:
                    return false;
                case PageMediaSizeName.NorthAmericaLegalExtra:
                    return false;
                case PageMediaSizeName.NorthAmericaLetter:
                    return false;
                case PageMediaSizeName.NorthAmericaLetterExtra:
                    return false;
                case PageMediaSizeName.NorthAmericaLetterPlus:
                    return false;
                // NorthAmericaLetterRotated returns false like NorthAmericaLetter, matching the
                // rule that a Rotated member carries its base size's flag.
                case PageMediaSizeName.NorthAmericaLetterRotated:
                    return false;
                case PageMediaSizeName.NorthAmericaMonarchEnvelope:
                    return false;
                case PageMediaSizeName.NorthAmericaNote:
                    return false;
                // All numbered and named NorthAmerica envelopes return false. Being an envelope
                // does not change the flag.
                case PageMediaSizeName.NorthAmericaNumber10Envelope:
                    return false;
                case PageMediaSizeName.NorthAmericaNumber10EnvelopeRotated:
                    return false;
                case PageMediaSizeName.NorthAmericaNumber11Envelope:
                    return false;
                case PageMediaSizeName.NorthAmericaNumber12Envelope:
                    return false;
                case PageMediaSizeName.NorthAmericaNumber14Envelope:
                    return false;
                case PageMediaSizeName.NorthAmericaNumber9Envelope:
                    return false;
                case PageMediaSizeName.NorthAmericaPersonalEnvelope:
                    return false;
                case PageMediaSizeName.NorthAmericaQuarto:
                    return false;
                case PageMediaSizeName.NorthAmericaStatement:
                    return false;
                case PageMediaSizeName.NorthAmericaSuperA:
                    return false;
                case PageMediaSizeName.NorthAmericaSuperB:
                    return false;
                case PageMediaSizeName.NorthAmericaTabloid:
                    return false;
                case PageMediaSizeName.NorthAmericaTabloidExtra:
                    return false;
                // The OtherMetric members are the only metric sizes outside the ISO, JIS, Japan
                // and PRC runs. All five return true.
                case PageMediaSizeName.OtherMetricA3Plus:
                    return true;
                case PageMediaSizeName.OtherMetricA4Plus:
                    return true;
                case PageMediaSizeName.OtherMetricFolio:
                    return true;
                case PageMediaSizeName.OtherMetricInviteEnvelope:
                    return true;
                case PageMediaSizeName.OtherMetricItalianEnvelope:
                    return true;
                // Every PRC member, whether an envelope, a K size or a Rotated form, returns true.
                case PageMediaSizeName.PRC10Envelope:
                    return true;
                case PageMediaSizeName.PRC10EnvelopeRotated:
                    return true;
                case PageMediaSizeName.PRC16K:
                    return true;
                case PageMediaSizeName.PRC16KRotated:
                    return true;
                case PageMediaSizeName.PRC1Envelope:
                    return true;
                case PageMediaSizeName.PRC1EnvelopeRotated:
                    return true;
                case PageMediaSizeName.PRC2Envelope:
                    return true;
                case PageMediaSizeName.PRC2EnvelopeRotated:
                    return true;
                case PageMediaSizeName.PRC32K:
                    return true;
                // PRC32KBig returns true like PRC32K and PRC32KRotated.
                case PageMediaSizeName.PRC32KBig:
                    return true;
                case PageMediaSizeName.PRC32KRotated:
                    return true;
                case PageMediaSizeName.PRC3Envelope:
                    return true;
                case PageMediaSizeName.PRC3EnvelopeRotated:
                    return true;
                case PageMediaSizeName.PRC4Envelope:
                    return true;
                case PageMediaSizeName.PRC4EnvelopeRotated:
                    return true;
                case PageMediaSizeName.PRC5Envelope:
                    return true;
                case PageMediaSizeName.PRC5EnvelopeRotated:
                    return true;
                case PageMediaSizeName.PRC6Envelope:
                    return true;
                case PageMediaSizeName.PRC6EnvelopeRotated:
                    return true;
                case PageMediaSizeName.PRC7Envelope:
                    return true;
                case PageMediaSizeName.PRC7EnvelopeRotated:
                    return true;
                case PageMediaSizeName.PRC8Envelope:
                    return true;
                case PageMediaSizeName.PRC8EnvelopeRotated:
                    return true;
                case PageMediaSizeName.PRC9Envelope:
                    return true;
                case PageMediaSizeName.PRC9EnvelopeRotated:
                    return true;
                // All eleven Roll members return false, from Roll04Inch through Roll54Inch.
                case PageMediaSizeName.Roll04Inch:
                    return false;
                case PageMediaSizeName.Roll06Inch:
                    return false;
                case PageMediaSizeName.Roll08Inch:
                    return false;
                case PageMediaSizeName.Roll12Inch:
                    return false;
                case PageMediaSizeName.Roll15Inch:
                    return false;
                case PageMediaSizeName.Roll18Inch:
                    return false;
                case PageMediaSizeName.Roll22Inch:
                    return false;
                case PageMediaSizeName.Roll24Inch:
                    return false;
                case PageMediaSizeName.Roll30Inch:
                    return false;
                case PageMediaSizeName.Roll36Inch:
                    return false;
                case PageMediaSizeName.Roll54Inch:
                    return false;
                // Unknown returns null rather than false, so "not metric" and "cannot say" stay
                // distinct for callers that check the nullable value.
                case PageMediaSizeName.Unknown:
                    return null;
                // Values outside the listed members, for example an integer cast to the enum that
                // matches no member, also return null. A member added to Description would need a
                // case here too, or it would get null from this method.
                default:
                    return null;
            }
        }
    }
}
