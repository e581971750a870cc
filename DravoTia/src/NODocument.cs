namespace DravoTia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>The class provides access to a (fixed) document in a XPS package.</summary>
    public class NODocument : DLLAPI
    {
        /// <summary>Handle to a document in a XPS package.</summary>
        public NOHandler mHandler;

        /// <summary>Create empty XPS object.</summary>
        public NODocument()
        {
        }

        /// <summary><para>Internal constructor utilizing a handle to the object. Do not use directly.</para></summary>
        /// <param name="pHandler">Handle to NOF.</param>
        public NODocument(NOHandler pHandler)
        {
            // The handle is stored as given; the first native call will reveal if it is invalid.
            mHandler = pHandler;
        }

        /// <summary>Destructor.</summary>
        ~NODocument()
        {
        }

        /// <summary>Return the number of pages in the document.</summary>
        public uint getNumberOfPages()
        {
            uint tResult = NODocument_getNumberOfPages(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Returns a reference to the page object or NULL in case of failure.</summary>
        /// <param name="pNum">The pNum parameter is a page number within the range [ 1-number of pages, inclusive].</param>
        /// <return>A handle to a page object in an XPS package or NULL if page cannot be referenced..</return>
        public NOPage getPage(uint pNum)
        {
            // pNum is one-based, from 1 up to getNumberOfPages(). 0 or a larger value is left to
            // the native side to reject.
            NOHandler tPage = NODocument_getPage(ref mHandler, pNum);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return new NOPage(tPage);
        }

        /// <summary><para>Remove a page from a document.</para> <para>The page may removed and can no longer be accessed afterwards.</para></summary>
        /// <param name="pNum">The pNum parameter is a page number within the range [ 1-number of pages, inclusive].</param>
        public void removePage(uint pNum)
        {
            // Later page numbers shift down by one after removal, so loops removing pages should
            // go from last to first.
            NODocument_removePage(ref mHandler, pNum);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Get the index of a page in numerical order, i.e., the number of the page (e.g. page 1 for the first page) inside the document where the page is located.</summary>
        /// <remarks>This function retrieves the page number of the fixed page inside the fixed document containing the page. Note that the internal XPS order of pages is sometimes not identical with a numerical order. Use this function to get one-based numbering of pages independent of the actual XPS internal implementation.</remarks>
        /// <param name="pPage">Handle of page in question.</param>
        /// <return>The page number within the range [1-number of pages, inclusive].</return>
        public uint getPageNumberOf(NOPage pPage)
        {
            // pPage should belong to this document.
            uint tResult = NODocument_getPageNumberOf(ref mHandler, pPage.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Insert existing page at given position numerically, i.e., page 1, 2, 3, etc.</summary>
        /// <remarks>The pos parameter is a page number within the range [ 1-number of pages + 1, inclusive]. It is possible to append pages to the document.</remarks>
        /// <param name="pPage">Page to be inserted.</param>
        /// <param name="pPos">Position at which the page should be inserted.</param>
        /// <return>
        /// <para>The handle to a page object in an XPS package.</para> 
        /// <para>Will return `NULL` handle if page object cannot be created or located.</para>
        /// </return>
        public NOPage insertPage(NOPage pPage, uint pPos)
        {
            // pPos may be one past the last page, which appends the page. For example, in a 3-page
            // document pPos 4 appends.
            NOHandler tPage = NODocument_insertPage(ref mHandler, pPage.mHandler, pPos);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return new NOPage(tPage);
        }

        /// <summary>Create a new page in the document, and append it at the end of the document.</summary>
        /// <return>The handle to a page object in an XPS package or NULL if pages could not be created.</return>
        public NOPage createPage()
        {
            // The new page is always appended; use insertPage to place it elsewhere.
            NOHandler tPage = NODocument_createPage(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return new NOPage(tPage);
        }

        /// <summary>Returns `true` if a document structure has been found else `false`.</summary>
        /// <return>
        /// <para>`true` if a Document Structures has been found got inside this document.</para> 
        /// <para>`false` if a documentStructure has not been found got inside this document.</para>
        /// </return>
        public bool hasDocumentStructure()
        {
            uint tResult = NODocument_hasDocumentStructure(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Replaces text while running this function.</summary>
        /// <remarks>This function change everything inside the document and all the contained pages if pDryRun is false. If pDryRun is set to true, no text is replaced.</remarks>
        /// <param name="pSearch">Text to search for.</param>
        /// <param name="pReplace">Replacement text.</param>
        /// <param name="pMissingFonts">A vector which will be filled with fonts which are missing.</param>
        /// <param name="pDryRun">False if text should be replaced, true if no text should be replaced.</param>
        /// <return>`true` if text has been found else `false`.</return>
        public bool searchAndReplaceText(String pSearch, String pReplace, NOFontVector pMissingFonts, bool pDryRun)
        {
            // With pDryRun true, no text is changed but pMissingFonts is still filled. The result
            // tells whether a match exists.
            uint tResult = NODocument_searchAndReplaceText(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pSearch), System.Text.Encoding.UTF8.GetBytes(pReplace), pMissingFonts.mHandler, (uint)(pDryRun == true ? 1 : 0));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Generate a PDF file from an XPS document.</summary>
        /// <param name="pPDFFileName">The string holding the path and filename for the result PDF file.</param>
        /// <param name="pProgressReporter">A progress reporter; not passed on by this overload.</param>
        /// <return>Error code. Non zero if not successful.</return>
        public uint exportToPDF(String pPDFFileName, NOProgressReporter pProgressReporter)
        {
            // The reporter is not passed on, so no progress is reported through this overload.
            uint tResult = NODocument_exportToPDF(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pPDFFileName));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Generate PDF data from an XPS document.</summary>
        /// <remarks>This variant of the function does not store the output of the PDF converter in a file, but in an array.</remarks>
        /// <param name="pBuffer">Pointer to the file data.</param>
        /// <param name="pBufSize">Size of allocated data in file buffer.</param>
        /// <param name="pPDFSize">Size of data in output file buffer.</param>
        /// <param name="pProgressReporter">The NOProgressReporter that supports progress reports many of which are document page based.</param>
        /// <return>
        /// <para>Returns `0` when no error has occured and the conversion was successfull.</para> 
        /// <para>Returns a non zero error code otherwise.</para>
        /// </return>
        public uint exportToPDF([MarshalAs(UnmanagedType.LPArray)]byte[] pBuffer, uint pBufSize, ref uint pPDFSize, NOProgressReporter pProgressReporter)
        {
            // pBufSize limits what is written into pBuffer.
            uint tResult = NODocument_exportToPDFInMemory(ref mHandler, pBuffer, pBufSize, ref pPDFSize, pProgressReporter.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Get the internal document number.</summary>
        /// <return>The internal document number.</return>
        public uint getDocumentNumber()
        {
            uint tResult = NODocument_getDocumentNumber(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Get a list of references to the fonts belonging to the document.</summary>
        public uint getFonts(NOFontVector pFonts)
        {
            uint tResult = NODocument_getFonts(ref mHandler, pFonts.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Get a list of references to the images belonging to the document.</summary>
        public uint getImages(NOImageVector pImages)
        {
            uint tResult = NODocument_getImages(ref mHandler, pImages.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Internal link resolver to get page and id for link.</summary>
        /// <param name="pSearch">The search string hold a link. The link will be resolved for further usage as id and page number to address a target to be selected or highlighted.</param>
        /// <param name="pPageID">The page number of the target.</param>
        /// <param name="pObjectID">The xps primitive ID of the target.</param>
        /// <return>Return NO_OK = 0 if link could be resolved otherwise a NOERROR... occurs.</return>
        public uint resolveLink(String pSearch, ref ushort pPageID, ref uint pObjectID)
        {
            // The page and object IDs are sent by reference to the native side.
            uint tResult = NODocument_resolveLink(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pSearch), ref pPageID, ref pObjectID);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }
    }
}
