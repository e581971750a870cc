namespace DravoTia
{
    using System;

    /// <summary>The class provides access to the fonts in an XPS package.</summary>
    public class NOFont : DLLAPI
    {
        /// <summary>NOFont hadndle.</summary>
        public NOHandler mHandler;

        /// <summary>Create empty XPS object.</summary>
        public NOFont()
        {
        }

        /// <summary>Constructor using an NOHandler.</summary>
        public NOFont(NOHandler pHandler)
        {
            // The handle is stored as given, without validation.
            mHandler = pHandler;
        }

        /// <summary>Get the filename of the this font.</summary>
        public String getFileName()
        {
            // The native call writes a string handle into tString.mHandler, and the text is read
            // from it afterwards.
            NOString tString = new NOString();
            NOFont_getFileName(ref mHandler, ref tString.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tString.getUTF8String();
        }

        /// <summary>Get font family name from the font object.</summary>
        public String getFontFamilyName()
        {
            NOString tString = new NOString();
            NOFont_getFontFamilyName(ref mHandler, ref tString.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tString.getUTF8String();
        }

        /// <summary>Get font style name from the font object.</summary>
        public String getFontStyleName()
        {
            NOString tString = new NOString();
            NOFont_getFontStyleName(ref mHandler, ref tString.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tString.getUTF8String();
        }

        /// <summary>Check whether this font has glyphs for all characters in the given text string.</summary>
        public bool hasGlyphsFor(String pTextString)
        {
            // The text is sent as UTF-8. Nonzero means every character has a glyph in this font.
            uint tResult = NOFont_hasGlyphsFor(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pTextString));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Check whether the font file pointed to by the font object has restrictions to be embedded in a document.</summary>
        /// <return>
        /// <listing> font->isRestricted ( ) </listing>
        /// <para>The function returns:</para>
        /// <para>0 – unrestricted</para>
        /// <para>1 – fonts with installation restriction</para>
        /// <para>2 – not editable fonts</para>
        /// </return>
        public uint isRestricted()
        {
            // The result is 0, 1 or 2, as listed above, not a boolean.
            uint tResult = NOFont_isRestricted(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Write the font file pointed to by the font object to disk.</summary>
        /// <param name="destinationPath">The filename of file to write.</param>
        public void writeToFile(String destinationPath)
        {
            // The font data goes to destinationPath.
            NOFont_writeToFile(ref mHandler, System.Text.Encoding.UTF8.GetBytes(destinationPath));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Use a new file to replace the font referenced.</summary>
        /// <remarks>
        /// <para>This could be useful to remove a selected font from package and free up memory. The number of glyphs already used in this font will stay.</para>
        /// </remarks>
        /// <param name="destinationPath">The filename to replace the existing file with.</param>
        /// <return>
        /// <para>`true` if the swap was successful</para>
        /// <para>`false` on error.</para>
        /// </return>
        public bool replaceWithFile(String destinationPath)
        {
            // Glyph usage counts stay the same, so the new file should cover the glyphs already in
            // use.
            uint tResult = NOFont_replaceWithFile(ref mHandler, System.Text.Encoding.UTF8.GetBytes(destinationPath));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }
    }
}
