namespace DravoTia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>XPS Package API</summary>
    public class NOPackage : DLLAPI
    {
        /// <summary>NOPackage handle.</summary>
        public NOHandler mHandler;

        /// <summary>Create a new XPS package object in memory. The API call returns a package handle in the .mHandler --> .mPackage context.</summary>
        /// <param name="pCreateEmptyDoc">If 1 will create an empty document in the package. If 0 will not create empty documents.</param>
        /// <param name="pName">Name of new XPS package.</param>
        /// <return>Handle to the new package.</return>
        public static NOPackage createPackage(uint pCreateEmptyDoc, String pName)
        {
            // The handle is assigned after construction, so a failed create still yields a handle
            // carrying the error for the exception.
            NOPackage package = new NOPackage();
            package.mHandler = NOPackage_create(pCreateEmptyDoc, System.Text.Encoding.UTF8.GetBytes(pName));
            if (package.mHandler.mError != (uint)0)
            {
                throw new NOException(package.mHandler);
            }
            return package;
        }

        /// <summary>Destroy an XPS package in memory.</summary>
        public static void destroyPackage(ref NOPackage pXPSPackage)
        {
            // The handle is freed natively; using this package afterwards is not covered by the
            // shown code.
            NOPackage_destroyPackage(ref pXPSPackage.mHandler);
        }

        /// <summary>Read an XPS package from file.</summary>
        /// <param name="pFilename">path of file to be read.</param>
        public static NOPackage readPackageFromFile(String pFilename)
        {
            NOPackage package = new NOPackage();
            package.mHandler = NOPackage_readPackageFromFile(System.Text.Encoding.UTF8.GetBytes(pFilename));
            if (package.mHandler.mError != (uint)0)
            {
                throw new NOException(package.mHandler);
            }
            return package;
        }

        /// <summary>Import PDF file as a new XPS package.</summary>
        public static NOPackage importPackageFromPDF(String pFilename, NOOptions pOptions)
        {
            // pOptions must wrap a valid options handle; it is read by the native import.
            NOPackage package = new NOPackage();
            package.mHandler = NOPackage_importPackageFromPDF(System.Text.Encoding.UTF8.GetBytes(pFilename), pOptions.mHandler);
            if (package.mHandler.mError != (uint)0)
            {
                throw new NOException(package.mHandler);
            }
            return package;
        }

        /// <summary>Read an XPS package from a buffer.</summary>
        /// <param name="pFilename">Name to associate with new package.</param>
        /// <param name="pBuffer">The XPS package image in memory in the buffer.</param>
        /// <param name="pSize">Size of buffer holding XPS package.</param>
        public static NOPackage readPackageFromBuffer(String pFilename, [MarshalAs(UnmanagedType.LPArray)]byte[] pBuffer, uint pSize)
        {
            // pSize gives the byte count to read from pBuffer and should not exceed
            // pBuffer.Length.
            NOPackage package = new NOPackage();
            package.mHandler = NOPackage_readPackageFromBuffer(System.Text.Encoding.UTF8.GetBytes(pFilename), pBuffer, pSize);
            if (package.mHandler.mError != (uint)0)
            {
                throw new NOException(package.mHandler);
            }
            return package;
        }

        /// <summary>Save the XPS package to the specified file name, overwriting if file exists.</summary>
        public void writePackageToFile(String pFilename)
        {
            NOPackage_writePackageToFile(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pFilename));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Write the XPS package to memory buffer.</summary>
        public uint writePackageToBuffer([MarshalAs(UnmanagedType.LPArray)]byte[] pBuffer, uint pBufSize, ref uint pFileSize)
        {
            // pBufSize limits how much may be written into pBuffer.
            uint tResult = NOPackage_writePackageToBuffer(ref mHandler, pBuffer, pBufSize, ref pFileSize);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Saves the XPS package and writes the contents to the existing file.</summary>
        public void writePackageToFile()
        {
            // Saves to the file the package was read from, so a package created in memory has no
            // target file.
            NOPackage_save(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Returns a reference to the document residing in the XPS package.</summary>
        /// <return>A handle to the XPS package document object.</return>
        public NODocument getDocument(uint pNum)
        {
            NODocument tDocument = new NODocument();
            // The error is read from the returned document handle, not from the package handle.
            tDocument.mHandler = NOPackage_getDocument(ref mHandler, pNum);
            if (tDocument.mHandler.mError != (uint)0)
            {
                throw new NOException(tDocument.mHandler);
            }
            return tDocument;
        }

        /// <summary>Add document to XPS package.</summary>
        public void addDocument(NODocument pDoc, NOProgressReporter pReporter)
        {
            // pReporter.mHandler is passed through for progress callbacks, so pReporter must not
            // be null.
            NOPackage_addDocument(ref mHandler, pDoc.mHandler, pReporter.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Get the index of the document in numerical order, i.e., its one based number.</summary>
        /// <remarks>This function retrieves the document number of the document in the package. Note that the internal XPS order of pages is sometimes not identical with a numerical order.</remarks>
        /// <param name="pDoc">Document as returned from addDocument().</param>
        /// <return>The one based number associated with the document at which it appears in the package, i.e., value argument of addDocument.</return>
        public uint getDocumentNumberOf(NODocument pDoc)
        {
            // Returns the one-based position of pDoc in the package.
            uint tResult = NOPackage_getDocumentNumberOf(ref mHandler, pDoc.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Returns `1` if thumbnail has been found else `0`.</summary>
        /// <return>
        /// <para>`1` if a thumbnail has been found got inside this XPS package.</para> 
        /// <para>`0` if a thumbnail has not been found got inside this XPS package.</para>
        /// </return>
        public bool hasThumbnail()
        {
            // Nonzero from the native side maps to true.
            uint tResult = NOPackage_hasThumbnail(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Get a reference to the thumbnail inside a package.</summary>
        /// <remarks>The page thumbnail is the the .jpg image typically located at `/documentStructure.fdoc/page&lt;x&gt;.jpg`.</remarks>
        /// <return>
        /// <para>A non zero handle to an image object in an XPS package.</para> 
        /// <para>`NULL` handle otherwise.</para>
        /// </return>
        public NOHandler getThumbnail()
        {
            // A package without a thumbnail yields a null handle rather than an exception.
            NOHandler tImage = NOPackage_getThumbnail(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tImage;
        }

        /// <summary>Return the number of pages in the XPS package.</summary>
        public uint getNumberOfPages()
        {
            // Counts pages across the whole package, not just one document.
            uint tResult = NOPackage_getNumberOfPages(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Get a list of references to the fonts belonging to the XPS package.</summary>
        public uint getFonts(NOFontVector pFonts)
        {
            uint tResult = NOPackage_getFonts(ref mHandler, pFonts.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Get a list of references to the images belonging to the XPS package.</summary>
        public uint getImages(NOImageVector pImages)
        {
            uint tResult = NOPackage_getImages(ref mHandler, pImages.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Get a list of all references to all objects of the XPS package.</summary>
        public uint getParts(NOVector pParts)
        {
            // Fills pParts with every part in the package and returns how many there are.
            uint tResult = NOPackage_getParts(ref mHandler, pParts.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Convert XPS to PDF file.</summary>
        public uint exportToPDF(String pPDFFileName, NOProgressReporter pProgressReporter)
        {
            // pProgressReporter must not be null because its handle is read before the call.
            uint tResult = NOPackage_exportToPDF(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pPDFFileName), pProgressReporter.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>
        /// Exports the package to EMF through the native EMF backend.
        /// </summary>
        public uint exportToEMF(String pFileName)
        {
            uint tResult = NOPackage_exportToEMFWithBackend(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pFileName));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>
        /// pResolution is passed as a double to the native TIFF export.
        /// </summary>
        public uint exportToTiff(String pFileName, double pResolution)
        {
            uint tResult = NOPackage_exportToTiff(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pFileName), pResolution);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Convert XPS to PDF file with options such as JBIG2 enabled.</summary>
        public uint exportToPDFWithOptions(String pPDFFileName, NOProgressReporter pProgressReporter, NOOptions pOptions)
        {
            // pOptions carries the PDF settings, for example JBIG2 compression.
            uint tResult = NOPackage_exportToPDFWithOptions(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pPDFFileName), pProgressReporter.mHandler, pOptions.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Convert XPS to PDF byte buffer with options such as JBIG2 enabled.</summary>
        public uint exportToPDFWithOptions([MarshalAs(UnmanagedType.LPArray)]byte[] pBuffer, uint pBufSize, ref uint pPDFSize, NOProgressReporter pProgressReporter, NOOptions pOptions)
        {
            // The PDF is written into pBuffer up to pBufSize bytes, and the real size is returned
            // in pPDFSize.
            uint tResult = NOPackage_exportToPDFWithOptionsInMemory(ref mHandler, pBuffer, pBufSize, ref pPDFSize, pProgressReporter.mHandler, pOptions.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }
    }
}
