namespace DravoTia
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;

    /// <summary>The NOPage class provides access to the pages of a fixed document in an XPS package.</summary>
    public class NOPage : DLLAPI
    {
        /// <summary>Fixed page handle.</summary>
        public NOHandler mHandler;

        /// <summary>Create empty XPS object.</summary>
        public NOPage()
        {
        }

        /// <summary><para>Internal constructor utilizing a handle to the object. Do not use directly.</para><para>Use [NODocument::createPage][1] instead.</para> [1]: #NODocument::createPage "NODocument::createPage" </summary>
        /// <param name="pHandler">Handle to NOF.</param>
        public NOPage(NOHandler pHandler)
        {
            // The page borrows the handle as given; no native call is made here, so an invalid
            // handle only fails on first use.
            mHandler = pHandler;
        }

        /// <summary>Destructor.</summary>
        ~NOPage()
        {
        }

        /// <summary>Get a list of references to the fonts directly used in the content stream of the fixed page.</summary>
        /// <remarks>This function returns a list of font references, i.e., references to the actual NOFont objects. Font references are internal links to existing fonts only. If you intend to create a font reference, please see [NOPage::addFont][1] instead.  Retrieving a font reference with NOPage::getFont will increase the reference counter of the corresponding font, since the font object stored informs about its use in the content stream of the fixed page.   If the same font is used several times within the same fixed page or in different pages, its reference counter will also increase several times (one for each time the font is used). Hence, the retrieved list of font references will contain only one reference to each existing font object, referenced by the fixed page. If the fixed page does not reference any font, the returned list of font references will be empty.  [1]: #NOPage::addFont "NOPage::addFont"</remarks>
        /// <param name="pFonts">An empty NOFontVector to be filled with font reference objects.</param>
        /// <return>The number of font references by this page.</return>
        public uint getFonts(NOFontVector pFonts)
        {
            // The native call fills the vector that pFonts wraps, so pFonts must already wrap a
            // valid vector handle.
            uint tResult = NOPage_getFonts(ref mHandler, pFonts.mHandler);
            // Every native call reports failure through mError on the handle passed by reference,
            // not through its return value. This check must follow the call, or the failure is
            // lost and the return value is meaningless.
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Returns a reference to a particular font object in an XPS package.</summary>
        /// <param name="pURI">The URI of the font part to be referenced in the XPS package.</param>
        /// <return>A handle to a font object in an XPS package.</return>
        public NOFont getFont(string pURI)
        {
            // Strings cross into native code as UTF-8 bytes. GetBytes adds no terminating zero, so
            // the native side must rely on the array length or its own handling.
            NOHandler tFont = NOPage_getFont(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pURI));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            // A new wrapper is built around the returned handle even when the handle is empty;
            // only mError on the page handle decides whether this throws.
            return new NOFont(tFont);
        }

        /// <summary>Returns a reference to a particular image object in an XPS package.</summary>
        /// <param name="pURI">The URI of the image part to be referenced in the XPS package.</param>
        /// <return>A handle to an image object in an XPS package.</return>
        public NOImage getImage(string pURI)
        {
            NOHandler tImage = NOPage_getImage(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pURI));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return new NOImage(tImage);
        }

        /// <summary>Get a list of references to the images directly referenced in the content stream of the fixed page.</summary>
        /// <remarks>This function returns a list of image references, i.e., references to the actual NOImage objects. Image references are internal links to existing images only. If you intend to create an image reference, please see [NOPage::addImage][1] instead.  Retrieving an image reference with NOPage::getImage will increase the reference counter of the corresponding image, since the image object itself stores information that it is used in the content stream of the fixed page.   If the same image is used several times within the same fixed page or in different pages, its reference counter will also increase several times (one time for each use). Hence, the retrieved list of image references will contain only one reference to each existing image object, referenced by the fixed page. If the fixed page does not reference any image, the returned list of image references will be empty.  [1]: #NOPage::addImage "NOPage::addImage"</remarks>
        /// <param name="pImages">An empty NOImageVector to be filled with image reference objects.</param>
        /// <return>The number of image references by this page.</return>
        public uint getImages(NOImageVector pImages)
        {
            // Same contract as getFonts: the count is returned and the vector is filled in place.
            uint tResult = NOPage_getImages(ref mHandler, pImages.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Returns a reference to the document object residing in the XPS package.</summary>
        /// <return>A handle to the XPS package document object.</return>
        public NOHandler getDocument()
        {
            // Returns the raw handle rather than a NODocument wrapper, so the caller must wrap it.
            NOHandler tDocument = NOPage_getDocument(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tDocument;
        }

        /// <summary><para> Register a font part in the XPS package resources. The font will be referenced by the specified page. </para> <para> WARNING: This function only assigns a font as a resource of the page. No glyphs will be added when drawing.  Any font resource defined on one or more pages will be saved as a font part path during the package export, but no font will be embedded if no glyphs have been added. </para></summary>
        /// <remarks>Returns a reference to the added font data.</remarks>
        /// <param name="pFont">A font reference to an NOFont.</param>
        /// <return>New font reference for the added font data.</return>
        public NOFont addFont(NOFont pFont)
        {
            // The result is a separate font reference created for this page; pFont is only read.
            NOHandler tFont = NOPage_addFont(ref mHandler, pFont.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return new NOFont(tFont);
        }

        /// <summary>Add font from a local file in the Font directory.</summary>
        /// <param name="pFontFile">A file name. E.g. "font.odttf".</param>
        /// <return>New font reference for the added font data.</return>
        public NOFont addFont(string pFontFile)
        {
            // A file name, not a path, is expected, resolved against the font directory by the
            // native side.
            NOHandler tFont = NOPage_addFontFile(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pFontFile));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return new NOFont(tFont);
        }

        /// <summary>Add image part to the XPS package resources. The image will be referenced by the specified page.</summary>
        /// <remarks>Returns a reference to the added image data.</remarks>
        /// <param name="pImage">A handle of the image to be added to the XPS package.</param>
        /// <return>New image reference for the added image data.</return>
        public NOImage addImage(NOImage pImage)
        {
            // Same as addFont: the returned image reference belongs to this page, and pImage is
            // only read.
            NOHandler tImage = NOPage_addImage(ref mHandler, pImage.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return new NOImage(tImage);
        }

        /// <summary>Add image file from local disk to the XPS package resources. The image will be referenced by the specified page.</summary>
        /// <remarks>Returns a reference to the added image data.</remarks>
        /// <param name="pImageFile">An image file name to be added to the XPS package.</param>
        /// <return>New image reference for the added image data.</return>
        public NOImage addImage(string pImageFile)
        {
            // The path is sent as UTF-8; non-ASCII file names depend on the native side reading
            // UTF-8.
            NOHandler tImage = NOPage_addImageFile(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pImageFile));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return new NOImage(tImage);
        }

        /// <summary>Returns the handle of the page, which also identifies the package containing it.</summary>
        public NOHandler getPackage()
        {
            // No native call; the page handle itself carries the package it lives in.
            return mHandler;
        }

        /// <summary><para>Copies font, image and document structure referenced by the source page to the target page.</para> <para>This function is especially useful if you want to render a different set of contents onto an existing page.</para> </summary>
        /// <param name="pPage">The reference to the source page.</param>
        public void copyResourcesFrom(NOPage pPage)
        {
            // Both handles go by reference, but only this page's mError is checked, so a failure
            // recorded on the source handle alone does not throw.
            NOPage_copyResourcesFrom(ref mHandler, ref pPage.mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Normalize the content stream of a page.</summary>
        /// <remarks>The normalization of content stream in a class XPS page part (xps_page) will remove all graphical elements and commands clipped by restricting width and height of the page. It will discard all changes to the page in the XPS package. It also makes sure that all Canvas elements have unique names within a page.</remarks>
        public void normalizeContentStream()
        {
            // This discards pending changes to the page, so call checkpoint beforehand if an undo
            // point is needed.
            NOPage_normalizeContentStream(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Get page size in inches.</summary>
        /// <remarks>The page width and height are the same as given on page creation time or in a PDF-file import.</remarks>
        /// <param name="pWidth">The width of this page.</param>
        /// <param name="pHeight">The height of this page.</param>
        public void getPageSize(ref double pWidth, ref double pHeight)
        {
            // Both values are written in inches. For example, an A4 page yields about 8.27 by
            // 11.69.
            NOPage_getPageSize(ref mHandler, ref pWidth, ref pHeight);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Get the index of the fixed page in numerical order, i.e., its one based number inside the document.</summary>
        /// <remarks>This function retrieves the page number of the fixed page inside the fixed document containing the page. Note that the internal XPS order of pages is sometimes not identical with a numerical order.</remarks>
        /// <return>The one based index of the page within a document.</return>
        public uint getPageNumber()
        {
            uint tResult = NOPage_getPageNumber(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Render the XPS page into an image buffer.</summary>
        /// <remarks>The code of this function is highly optimized and intended to work fast enough to display XPS pages on user's screens. The rendering process converts the XPS into an image buffer for direct use. The image buffer as defined by `width x height` will need an application supplied buffer of size `width * height * 4` bytes. All compatible containers are accepted as the image buffer e.g. one dimensional char array in C/C++ application.</remarks>
        /// <param name="pImageBuffer">The image buffer where the page will be rendered to. The format of the delivered image data is 32-bit RGBA (8 bit per channel).</param>
        /// <param name="pWidth">The width of rendered image data.</param>
        /// <param name="pHeight">The height of rendered image data.</param>
        /// <param name="pAntiAliasing">Use anti-aliasing (`true`) or not (`false`)?</param>
        /// <param name="pOutlineMode">Show images (`false`) or only outline of images (`true`)?</param>
        /// <return>The code of operation results from the call to the rendering.</return>
        public uint renderToImage([MarshalAs(UnmanagedType.LPArray)]byte[] pImageBuffer, uint pWidth, uint pHeight, bool pAntiAliasing, bool pOutlineMode)
        {
            // Booleans are sent as 0 or 1 because the native side takes integer flags. The buffer
            // must hold width*height*4 bytes, for example 800*600*4 = 1,920,000 bytes. The array
            // length is not checked here against that size.
            uint tResult = NOPage_renderToImage(ref mHandler, pImageBuffer, pWidth, pHeight, (uint)(pAntiAliasing == true ? 1 : 0), (uint)(pOutlineMode == true ? 1 : 0));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary><para>Render the XPS page into an image buffer directly in 24Bit true color without any other additional rendering options.</para><para>In the case of image rendered in the BGRA (32-bit)</para><para>The pImageBuffer memory size required is width*height*4 bytes (32 bits per pixel: B, G, R and A channel with 8 bits per channel). This system offers the higher image quality on a rendering then RGB (24-bit) color system.</para><para>In the case of image rendered in the RGB (24-bit)</para><para>The pImageBuffer size needed is width*height*3 bytes (24 bits per pixel: R, G and B channel with 8 bits per channel). The construction of the RGB color system offers the higher performance in the rendering then BGRA (32-bit) color system.</para></summary>
        public uint renderToImageDirect([MarshalAs(UnmanagedType.LPArray)]byte[] pImageBuffer, uint pWidth, uint pHeight)
        {
            // No anti-aliasing or outline flags are sent. The buffer size depends on the pixel
            // format the native side uses, either width*height*3 or width*height*4 bytes.
            uint tResult = NOPage_renderToImageDirect(ref mHandler, pImageBuffer, pWidth, pHeight);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Renders a part of the XPS page into an image buffer.</summary>
        /// <remarks>The code of this function is highly optimized and intended to work fast enough to display pages on user's screens. The rendering process converts the XPS into a image buffer for direct use. The image buffer as defined by `width x height` will need an application supplied buffer of size `width * height * 4` bytes. All compatible containers are accepted as the image buffer e.g. one dimensional char array in C/C++ application.</remarks>
        /// <param name="pImageBuffer">The image buffer. The format of the delivered image data is 32-bit RGBA (8 bit per channel).</param>
        /// <param name="pWidth">The width of the rendered image data.</param>
        /// <param name="pHeight">The height of the rendered image data.</param>
        /// <param name="pXPSRect">The part of the XPS page to be rendered.</param>
        /// <param name="pAntiAliasing">Use anti-aliasing (`true`) or not(`false`)?</param>
        /// <param name="pOutlineMode">Show images (`false`) or only outline of images (`true`)?</param>
        /// <return>The code of operation results from the call to the rendering.</return>
        public uint renderToImagePartial([MarshalAs(UnmanagedType.LPArray)]byte[] pImageBuffer, uint pWidth, uint pHeight, doubleRect pXPSRect, bool pAntiAliasing, bool pOutlineMode)
        {
            // The public rectangle is copied field by field into the marshalable struct the native
            // call expects, so both types may differ in layout without breaking the call.
            doubleRectC tXPSRect;
            tXPSRect.mTop = pXPSRect.mTop;
            tXPSRect.mLeft = pXPSRect.mLeft;
            tXPSRect.mRight = pXPSRect.mRight;
            tXPSRect.mBottom = pXPSRect.mBottom;
            // pWidth and pHeight are the output pixel size, while tXPSRect is in page coordinates,
            // so the chosen region is scaled to fill the buffer.
            uint tResult = NOPage_renderToImagePartial(ref mHandler, pImageBuffer, pWidth, pHeight, tXPSRect, (uint)(pAntiAliasing == true ? 1 : 0), (uint)(pOutlineMode == true ? 1 : 0));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary><para>Render a part of the XPS page directly into the 24-Bit image buffer without any additional rendering options.</para><para>In the case of image rendered in the BGRA (32-bit)</para><para>The pImageBuffer memory size required is width*height*4 bytes (32 bits per pixel: B, G, R and A channel with 8 bits per channel). This color system offers higher image quality on rendering then RGB (24-bit) color system.</para><para>In the case of image rendered in the RGB (24-bit)</para><para>The pImageBuffer size needed is width*height*3 bytes (24 bits per pixel: R, G and B channel with 8 bits per channel). Construction of the RGB color system offers the higher performance in rendering then BGRA (32-bit) color system.</para></summary>
        public uint renderToImageDirectPartial([MarshalAs(UnmanagedType.LPArray)]byte[] pImageBuffer, uint pWidth, uint pHeight, doubleRect pXPSRect)
        {
            // Same copy into the marshalable struct as in renderToImagePartial.
            doubleRectC tXPSRect;
            tXPSRect.mTop = pXPSRect.mTop;
            tXPSRect.mLeft = pXPSRect.mLeft;
            tXPSRect.mRight = pXPSRect.mRight;
            tXPSRect.mBottom = pXPSRect.mBottom;
            uint tResult = NOPage_renderToImageDirectPartial(ref mHandler, pImageBuffer, pWidth, pHeight, tXPSRect);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Render the page to a tiff file.</summary>
        /// <remarks>The rendering process converts the page to an intermediate image format. Additionally the image could be rendered using anti aliasing or color management. NOTE: Please be aware of memory limit of the API related to large page sizes and resolutions before calling this function.</remarks>
        /// <param name="pFile">Tiff image file name where the XPS page will be rendered to.</param>
        /// <param name="pWidth">The width of the image in Pixel.</param>
        /// <param name="pHeight">Height of the image in Pixel.</param>
        /// <param name="pResolutionInPixelsPerInch">Resolution in DPI.</param>
        /// <param name="pAntiAliasing">Enable (`1u`) or disable (`0u`) anti-aliasing.</param>
        /// <return>The code of operation results from the call to the export function.</return>
        public uint renderToTiff(string pFile, uint pWidth, uint pHeight, uint pResolutionInPixelsPerInch, uint pAntiAliasing)
        {
            // pAntiAliasing is sent through unchanged, so only 0 or 1 should be passed. Large
            // width and height values can exceed native memory limits.
            uint tResult = NOPage_renderToTiff(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pFile), pWidth, pHeight, pResolutionInPixelsPerInch, pAntiAliasing);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Export this fixed page to SVG format page file.</summary>
        /// <remarks>This functions will generate an SVG file containing the Scaleable Vector Graphics of the XPS fixed page content. </remarks>
        /// <param name="pFile">SVG file name where the XPS page will be rendered to.</param>
        /// <return>The code of operation results from the call to the export function.</return>
        public uint exportToSVG(string pFile)
        {
            // The returned code is passed back as is; only a nonzero mError on the handle throws.
            uint tResult = NOPage_exportToSVG(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pFile));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary><para>Stores the current state of the page (i.e., its xps_page part object).</para> <seealso cref="undo"/>  <seealso cref="redo"/>   Note that many of the modification and selection functions automatically create checkpoints and therefore mark specific user operations.</summary>
        public void checkpoint()
        {
            // Many selection and edit calls also create checkpoints, so an explicit call here adds
            // one more restore point.
            NOPage_checkpoint(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Undo the last operation going back to the last checkpoint without changing the index of the checkpoint.</summary>
        /// <return>
        /// <para>`true` if an undo operation was possible.</para> 
        /// <para>`false` if an undo was not performed as there is no checkpoint stored or available.</para>
        /// </return>
        public bool undo()
        {
            // The native result is nonzero when an undo happened. A missing checkpoint gives false
            // rather than an exception.
            uint tResult = NOPage_undo(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Redo the next (i.e., the last undone) operation and move the index of the current checkpoint to the next checkpoint .</summary>
        /// <return>
        /// <para>`true` if a redo operation was possible.</para> 
        /// <para>`false` if a redo was not performed as no further checkpoint is available.</para>
        /// </return>
        public bool redo()
        {
            // Returns false when no later checkpoint exists. An undo is needed first for a redo to
            // apply.
            uint tResult = NOPage_redo(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Search for an object (XPS primitive) in the figure that is present at the given position.</summary>
        /// <remarks>The position must be a coordinate within the canvas that is drawn by the renderPageToImage..() API functions as defined by the width and height parameter. The index that is specified counts if more than one object is present at the same position. The encoded part- and object ID can be decoded by an API call from the application code.</remarks>
        /// <param name="pX">Input pixel position x coordinate.</param>
        /// <param name="pY">Input pixel position y coordinate.</param>
        /// <param name="pWidth">Input width in pixels of the drawing canvas used to render the page.</param>
        /// <param name="pHeight">Input height in pixels of the drawing canvas used to render the page.</param>
        /// <param name="pIndex">Input index 1..n to specify which item counts if there are more than one object present at the same position.</param>
        /// <return>Returns combined page- and object ID to identify the XPS primitive after it has successfully been found.</return>
        public uint findObjectAt(uint pX, uint pY, uint pWidth, uint pHeight, uint pIndex)
        {
            // pX and pY must lie inside a canvas of pWidth by pHeight, the same size used for
            // rendering. pIndex starts at 1 and picks among overlapping objects.
            uint tResult = NOPage_findObjectAt(ref mHandler, pX, pY, pWidth, pHeight, pIndex);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Find and select text in the page.</summary>
        /// <param name="lText">Text that should be found and selected.</param>
        /// <param name="pOccurrence">Index of the occurrence that should be selected.</param>
        /// <return>`true` if text selection was done successfully, else `false`.</return>
        public bool findAndSelectText(String lText, uint pOccurrence)
        {
            // pOccurrence picks which match becomes the selection. A missing match returns false
            // and does not throw.
            uint tResult = NOPage_findAndSelectText(ref mHandler, System.Text.Encoding.UTF8.GetBytes(lText), pOccurrence);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Find all occurrences of a text and select them.</summary>
        /// <remarks>This function does the same selection as the above, but will accumulate all found text into the same element, such that replaceText can be called.</remarks>
        /// <param name="lText">Text to be found.</param>
        /// <return>True if at least one occurrence has been found else false.</return>
        public bool findAndSelectTextAll(String lText)
        {
            // All matches are gathered into one selection, so a single getIDForTextSelection and
            // replaceText pair can change every match.
            uint tResult = NOPage_findAndSelectTextAll(ref mHandler, System.Text.Encoding.UTF8.GetBytes(lText));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Check whether an active text selection exists.</summary>
        /// <return>
        /// <para>`true` if there is an active text selection.</para> 
        /// <para>`false` if there is no active text selection.</para>
        /// </return>
        public bool hasTextSelection()
        {
            // Nonzero from the native side means a text selection is active.
            uint tResult = NOPage_hasTextSelection(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Clear an existing text selection.</summary>
        public void clearTextSelection()
        {
            // Only the text selection is cleared; object selection is handled by clearSelection.
            NOPage_clearTextSelection(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Get id of currently selected text, to pass to replaceText for identification.</summary>
        /// <return>If a SelectionText is selected the id is returned if nothing is selected the function returns zero.</return>
        public uint getIDForTextSelection()
        {
            // Zero means nothing is selected, so check for zero before passing the result to
            // replaceText.
            uint tResult = NOPage_getIDForTextSelection(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Replaces the text of an already selected text.</summary>
        public void replaceText(uint pTextObjectID, String pSearch, String pReplace)
        {
            // pTextObjectID normally comes from getIDForTextSelection. Search and replacement
            // strings are both sent as UTF-8.
            NOPage_replaceText(ref mHandler, pTextObjectID, System.Text.Encoding.UTF8.GetBytes(pSearch), System.Text.Encoding.UTF8.GetBytes(pReplace));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Select text within a rectangle.</summary>
        /// <param name="pTextRectangle">Rectangle to select text in.</param>
        public void selectTextMarquee(doubleRectC pTextRectangle)
        {
            // mError is not checked after this call, so a native failure here does not throw.
            NOPage_selectTextMarquee(ref mHandler, pTextRectangle);
        }

        /// <summary>Return bounding rectangle for an object in an XPS page in the XPS coordinate system.</summary>
        /// <param name="pId">Id of the object, from findObjectAt.</param>
        public doubleRectC getBoundingBox(uint pId)
        {
            // The rectangle is in XPS page coordinates, not in the pixel coordinates used by
            // findObjectAt.
            doubleRectC tResult = NOPage_getBoundingBox(ref mHandler, pId);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult;
        }

        /// <summary>Move selection on page.</summary>
        public void moveObject(uint pId, double pDeltaX, double pDeltaY)
        {
            // The deltas are in XPS units, not pixels.
            NOPage_moveObject(ref mHandler, pId, pDeltaX, pDeltaY);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Remove object from a page.</summary>
        /// <param name="pId">Id of object to remove, from findObjectAt.</param>
        public void removeObject(uint pId)
        {
            // pId must come from findObjectAt on this same page.
            NOPage_removeObject(ref mHandler, pId);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Check for semi-transparent object.</summary>
        /// <remarks>Check wether an object (element) in an XPS page is either  - a rectangle  or  - has a transparency value unequal to one, an opacity mask or a opacity value  a and has a primitive figure inside it. Note:  Groups of innermost Elements are selected  Element is a called Figure  Figure is a flattened set of primitives as defined by xps primitives 
        /// <listing> ( PathFigure, LineTo.., BezierTo.., ArcTo.., PolyLineTo.., PolyBezierTo.., PolyQuadraticBezierTo..)</listing>
        /// Element could be part of a hierarchy as a Canvas (clip, opacity, transformation, name) and a Glyph
        /// <listing>SolidColorBrush..., ImageBrush..., VisualBrush..., LinearGradientBrush..., RadialGradientBrush...</listing>
        /// Input id from function: (e.g. last found object by findObjectAt) which is found object in a document.</remarks>
        /// <param name="pId">Target object to intersect with.</param>
        /// <return>
        /// <para>`true` if the object is transparent.</para>
        /// <para>`false` otherwise.</para>
        /// </return>
        public bool isTransparentObject(uint pId)
        {
            // The result depends on the native tests described above. Nonzero maps to true.
            uint tResult = NOPage_isTransparentObject(ref mHandler, pId);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Checks whether the object consists of a single rectangle.</summary>
        /// <remarks>Check wether an object (element) in an XPS page has a single primitive rectangle (any rotated rectangle) in it.   Note:  Groups of innermost figures and elements are selected  Element is a called "Figure"  Figure is a flattened set of primitives as defined by xps primitives 
        /// <listing> ( PathFigure, LineTo.., BezierTo.., ArcTo.., PolyLineTo.., PolyBezierTo.., PolyQuadraticBezierTo..)</listing>
        /// Element could be part of a hierarchy as a Canvas (clip, opacity, transformation, name) and a Glyph
        /// <listing>SolidColorBrush..., ImageBrush..., VisualBrush..., LinearGradientBrush..., RadialGradientBrush...</listing>
        /// Input id from function: (e.g. last found object by findObjectAt) which is a found object in a document.</remarks>
        /// <param name="pId">Target object.</param>
        /// <return>
        /// <para>`true` if the object contains a rectangle.</para>
        /// <para>`false` otherwise.</para>
        /// </return>
        public bool isRectangularObject(uint pId)
        {
            // A rotated rectangle also counts as rectangular.
            uint tResult = NOPage_isRectangularObject(ref mHandler, pId);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Select an object (the actual xps primitive flattened figure) inside an XPS element (group) and create a new checkpoint. Only one object could be selected at a time and therefore all possible selection flags are reset.</summary>
        /// <remarks>The pageID and primitive object ID must be identified in advance by using the XPS API: findObjectAt or NODocument::resolveLink. Note:  Groups of innermost figures and elements are selected  Element is a called "Figure"  Figure is a flattened set of primitives as defined by xps primitives 
        /// <listing> ( PathFigure, LineTo..., BezierTo..., ArcTo..., PolyLineTo..., PolyBezierTo..., PolyQuadraticBezierTo...)</listing>
        /// Element could be part of a hierarchy as a Canvas (clip, opacity, transformation, name) or a Glyph
        /// <listing>SolidColorBrush..., ImageBrush..., VisualBrush..., LinearGradientBrush..., RadialGradientBrush...</listing>
        /// Input id from function: (e.g. last found object by findObjectAt) which is found object in a document.</remarks>
        /// <param name="pId">Id to select, from findObjectAt.</param>
        /// <param name="pIsSelected">True if element should be selected.</param>
        public void setSelection(uint pId, bool pIsSelected)
        {
            // Selecting one object resets every other selection flag, so only one object stays
            // selected after this call. A checkpoint is also created.
            NOPage_selectObject(ref mHandler, pId, (uint)(pIsSelected == true ? 1 : 0));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Select an object inside a XPS element (group) will toggle the select/unselect state of the xps primitive flattened figure or element (group). Only one object could be selected at a time an therfore all other possible selection flags will be resetted.</summary>
        /// <remarks>Input id from function: (e.g. last found object by findObjectAt) which is found object in a document. See setSelection for more details.</remarks>
        /// <param name="pId">Id to select, from findObjectAt.</param>
        public void swapSelection(uint pId)
        {
            // Toggles the state of pId and clears any other selection.
            NOPage_swapSelection(ref mHandler, pId);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Clear selection of any object inside a given XPS page part.</summary>
        public void clearSelection()
        {
            // Clears object selection only; text selection is handled by clearTextSelection.
            NOPage_clearSelection(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Select all objects within a rectangle. Either intersecting or contained by it.</summary>
        /// <param name="pRect">Rect to select in.</param>
        /// <param name="pSwap">Swap flag</param>
        /// <param name="pIntersect">Intersection flag</param>
        public void selectMarquee(doubleRectC pRect, bool pSwap, bool pIntersect)
        {
            // pRect is in XPS coordinates. pIntersect chooses between intersecting and fully
            // contained objects, and pSwap toggles instead of setting.
            NOPage_selectXPSMarquee(ref mHandler, pRect, (uint)(pSwap == true ? 1 : 0), (uint)(pIntersect == true ? 1 : 0));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Select all objects within a rectangle.</summary>
        /// <remarks>This function selects by raster section according to specified width and height pixel sizes.<para>Inside of the specified rectangle, all objects whose center points intersect are selected.</para></remarks>
        /// <param name="pRect">Rect to select in.</param>
        /// <param name="pWidth">Screen width.</param>
        /// <param name="pHeight">Screen height.</param>
        /// <param name="pSwap">Swap flag</param>
        public void selectMarquee(UInt32RectC pRect, uint pWidth, uint pHeight, bool pSwap)
        {
            // This overload takes pixel coordinates inside a pWidth by pHeight canvas. The last
            // native flag is always 0, so intersection mode cannot be chosen here.
            NOPage_selectMarquee(ref mHandler, pRect, pWidth, pHeight, (uint)(pSwap == true ? 1 : 0), (uint)0);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Select all objects on the page.</summary>
        /// <remarks>All objects except clip objects are selected. Stroke, Fill or both could be selected and this is specified either while importing a xps or changing the selection flags within a selected object.</remarks>
        public void selectAll()
        {
            // Clip objects are left unselected.
            NOPage_selectAll(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Add a font by specifying a font family name and font style name.</summary>
        /// <remarks>This function retrieves all fonts from the system fonts, tries to find the specified family name and font style matching both  strings after converting them to lower case. A 'font resource' is added to the package containing the font file.</remarks>
        /// <param name="pFontFamilyName">Name of the font e.g. 'Arial'.</param>
        /// <param name="pFontStyleName">Name of the font style e.g. 'Regular'.</param>
        /// <return>Font reference or null handle in case no font has been found.</return>
        public NOFont addFontWithFamilyAndStyle(String pFontFamilyName, String pFontStyleName)
        {
            // Matching is case-insensitive on both names. When no font matches, the wrapper holds
            // a null handle and no exception is raised unless mError is set.
            NOHandler tFont = NOPage_addFontWithFamilyAndStyle(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pFontFamilyName), System.Text.Encoding.UTF8.GetBytes(pFontStyleName));
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return new NOFont(tFont);
        }

        /// <summary>Get a bounding box of a text glyph and text size.</summary>
        /// <remarks>Return x and y co-ordinates of a bounding box of a given text string with text size and glyph line height in system coordinates. All parameters are returned in XPS system coordinates. NOTE: sX1,sY1 is in top-left and sX2,sY2 is in bottom-right. They are not in left-top and right-bottom anymore.  x3 refers to  the x value of the line above line 1. (default line width * 0.2) x4 refers to the x value of the line above line 2. (default line width * 0.2) pSize_Max refers to the text size in XPS units.</remarks>
        public void getTextProperties(uint pTextObjectID, ref double pX1, ref double pY1, ref double pX2, ref double pY2, ref double pX3, ref double pY3, ref double pX4, ref double pY4, ref double pSize)
        {
            // All outputs are written in XPS coordinates. A failure reported through mError throws.
            NOPage_getTextProperties(ref mHandler, pTextObjectID, ref pX1, ref pY1, ref pX2, ref pY2, ref pX3, ref pY3, ref pX4, ref pY4, ref pSize);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }

        /// <summary>Flatten transparency of the current checkpoint.</summary>
        /// <return>1 if there was any transparency on the page and the operation succeeded. 0 when no any transparency is detected.</return>
        public bool flattenTransparency()
        {
            // False means no transparency was found, not that the call failed; failures throw.
            uint tResult = NOPage_flattenTransparency(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
            return tResult != 0;
        }

        /// <summary>Frees image memory after it is not needed any more to free some memory.</summary>
        /// <remarks>The image object release function frees all wrapped classes allocated inside. Remaining userdata of (xps image) will be NULL. All used image resources will be freed and set to NULL.</remarks>
        public void releaseMemoryFromImages()
        {
            // Image data of this page is freed, so later rendering needs the images to be loaded
            // again by the native side.
            NOPage_releaseMemoryFromImages(ref mHandler);
            if (mHandler.mError != (uint)0)
            {
                throw new NOException(mHandler);
            }
        }
    }
}
