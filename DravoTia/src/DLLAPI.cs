/*
 * Declares the managed entry points into the native DravoTia.dll library through platform invoke.
 * Each extern method binds by its own name to an exported function, and the methods are grouped by
 * prefix into page, library, font, document, package, string, handler, vector, image and options
 * calls. Native objects are reached through handle structs (NOHandler, NOVectorHandler,
 * NOVoidHandler, NOXHandler) that managed code gets from one call and passes into later ones, in
 * most calls by ref so the native side can update the caller's copy. Text and file paths travel as
 * raw byte arrays. Sizes, strings and coordinates come back through ref parameters or returned
 * structs.
 */
using System;
using System.Runtime.InteropServices;

namespace DravoTia {
    /// <summary>
    /// Holds only static members, so callers use DLLAPI.Name without an instance; since no
    /// constructor is declared, C# still supplies a public parameterless one. The DLL is located
    /// and loaded on the first call to one of these methods, not when the class loads. A missing
    /// library surfaces then as DllNotFoundException, and a missing export as
    /// EntryPointNotFoundException. No CharSet, calling convention or SetLastError is given, so
    /// every import uses the DllImport defaults.
    /// </summary>
    public class DLLAPI {
        // NOPage
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPage_new(
            ref NOHandler pHandler,
            UInt16 pID
        );

        /// <summary>
        /// The byte array goes to native code as a pointer to its first element, with no length
        /// beside it, and it is pinned for the duration of the call. With no CharSet involved, the
        /// encoding and any terminator are whatever bytes the caller put in. The same holds for
        /// every byte[] parameter in this class.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPage_getFont(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pURI
        );

        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPage_getImage(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pURI
        );

        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPage_getDocument(
            ref NOHandler pHandler
        );

        /// <summary>
        /// The vector handle is passed by value, so the native function works on a copy of the
        /// struct and cannot change the caller's NOVectorHandler. Any result it stores can only be
        /// reached through what that handle refers to, not through the struct's own fields.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_getFonts(
            ref NOHandler pHandler,
            NOVectorHandler pFonts
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_getImages(
            ref NOHandler pHandler,
            NOVectorHandler pImages
        );

        /// <summary>
        /// Returns the page number as a UInt32, the same type that NODocument_getPageNumberOf
        /// returns for a page handle.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_getPageNumber(
            ref NOHandler pHandler
        );

        /// <summary>
        /// The font handle goes by value while the page handle goes by ref, so only the page handle
        /// can be written back by the native side.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPage_addFont(
            ref NOHandler pHandler,
            NOHandler pFont
        );

        /// <summary>
        /// Part.Type is marshalled as the enum's underlying integral type, so the native function
        /// receives a plain number rather than a name.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_addResource(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pResourceFile,
            Part.Type pPartType
        );

        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPage_addFontFile(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pFontFile
        );

        /// <summary>
        /// Unlike NOPage_addImage, which takes an existing image handle by value, this call is
        /// given the image file path as bytes.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPage_addImageFile(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pImageFile
        );

        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPage_addImage(
            ref NOHandler pHandler,
            NOHandler pImage
        );

        /// <summary>
        /// Both page handles go by ref, so the native call may update the target page handle, the
        /// source page handle, or both in place.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_copyResourcesFrom(
            ref NOHandler pHandler,
            ref NOHandler pFromPage
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOPage_normalizeContentStream(
            ref NOHandler pHandler
        );

        /// <summary>
        /// Width and height come back through ref doubles. C# requires both variables to be
        /// assigned before the call, and the native side can read their incoming values as well as
        /// overwrite them.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_getPageSize(
            ref NOHandler pHandler,
            ref double pWidth,
            ref double pHeight
        );

        /// <summary>
        /// The image buffer is accompanied only by width and height, not a byte count. The array
        /// must therefore already be large enough for whatever the native renderer writes at that
        /// size. Because the array is pinned rather than copied, the written pixels land directly
        /// in it. Anti-aliasing and outline mode are plain UInt32 values.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_renderToImage(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pImageBuffer,
            UInt32 pWidth,
            UInt32 pHeight,
            UInt32 pAntiAliasing,
            UInt32 pOutlineMode
        );

        /// <summary>
        /// Uses the same buffer contract as NOPage_renderToImage, but takes no anti-aliasing or
        /// outline arguments.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_renderToImageDirect(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pImageBuffer,
            UInt32 pWidth,
            UInt32 pHeight
        );

        /// <summary>
        /// The region travels as a doubleRectC by value, separate from the UInt32 output width and
        /// height. A partial render therefore names both the output size and the source rectangle.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_renderToImageDirectPartial(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pImageBuffer,
            UInt32 pWidth,
            UInt32 pHeight,
            doubleRectC pXPSRect
        );

        /// <summary>
        /// Combines the doubleRectC region of NOPage_renderToImageDirectPartial with the
        /// anti-aliasing and outline arguments of NOPage_renderToImage.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_renderToImagePartial(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pImageBuffer,
            UInt32 pWidth,
            UInt32 pHeight,
            doubleRectC pXPSRect,
            UInt32 pAntiAliasing,
            UInt32 pOutlineMode
        );

        /// <summary>
        /// Unlike the buffer renders above, this call takes an output file path as bytes. It also
        /// adds a resolution in pixels per inch alongside width and height.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_renderToTiff(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pFile,
            UInt32 pWidth,
            UInt32 pHeight,
            UInt32 pResolutionInPixelsPerInch,
            UInt32 pAntiAliasing
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_exportToSVG(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pFile
        );

        /// <summary>
        /// Returns an NOXHandler rather than an NOHandler, so the result is a different handle type
        /// from the one the page calls take.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOXHandler NOPage_getFixedPage(
            ref NOHandler pHandler
        );
        
        [DllImport("DravoTia.dll")]
        public static extern NOXHandler NOPage_createFixedPage(
            ref NOHandler pHandler
        );

        /// <summary>
        /// Returns nothing, while NOPage_undo and NOPage_redo below return a UInt32 result.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_checkpoint(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_undo(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_redo(
            ref NOHandler pHandler
        );

        /// <summary>
        /// The text comes back through a ref NOVoidHandler, which the native side can fill or
        /// replace. This is the same handle type that the NOString functions accept.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_getContent(
            ref NOHandler pHandler,
            ref NOVoidHandler pString
        );

        /// <summary>
        /// Position and size are integers here, while object geometry elsewhere in the page calls
        /// uses doubleRectC and doubles.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_findBiggestObjectAt(
            ref NOHandler pHandler,
            UInt32 pX,
            UInt32 pY,
            UInt32 pWidth,
            UInt32 pHeight
        );

        /// <summary>
        /// Takes the same arguments as NOPage_findBiggestObjectAt plus pIndex, and returns a UInt32
        /// of the same type as the object IDs used by the calls below.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_findObjectAt(
            ref NOHandler pHandler,
            UInt32 pX,
            UInt32 pY,
            UInt32 pWidth,
            UInt32 pHeight,
            UInt32 pIndex
        );

        /// <summary>
        /// The search string is a byte array with no length. pOccurence is a separate UInt32 count,
        /// while NOPage_findAndSelectTextAll omits that argument.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_findAndSelectText(
            ref NOHandler pHandler, 
            [MarshalAs(UnmanagedType.LPArray)]byte[] pSearchString,
            UInt32 pOccurence
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_findAndSelectTextAll(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pSearchString
        );

        /// <summary>
        /// The rectangle goes by value as a doubleRectC, and the call returns nothing. A caller
        /// learns the outcome through NOPage_hasTextSelection.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_selectTextMarquee(ref NOHandler pHandler, doubleRectC pRectangle);

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_hasTextSelection(ref NOHandler pHandler);

        [DllImport("DravoTia.dll")]
        public static extern void NOPage_clearTextSelection(ref NOHandler pHandler);

        /// <summary>
        /// Returns a UInt32, the same type that NOPage_replaceText takes as pTextObjectID.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_getIDForTextSelection(ref NOHandler pHandler);

        /// <summary>
        /// Search and replacement text are separate byte arrays with no lengths, and the call
        /// returns void, so no status reaches the caller.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_replaceText(
            ref NOHandler pHandler,
            UInt32 pTextObjectID,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pSearch,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pReplace
        );

        /// <summary>
        /// Returns the rectangle by value as a doubleRectC struct, which the marshaller copies out
        /// of the native return.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern doubleRectC NOPage_getBoundingBox(
            ref NOHandler pHandler,
            UInt32 pId
        );

        /// <summary>
        /// The offsets are doubles, unlike the integer coordinates of the hit-test calls above, and
        /// the object is named by its UInt32 ID.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_moveObject(
            ref NOHandler pHandler,
            UInt32 pId,
            double pDeltaX,
            double pDeltaY
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOPage_removeObject(
            ref NOHandler pHandler,
            UInt32 pId
        );

        /// <summary>
        /// Returns an NOVoidHandler by value instead of filling a ref handle, as NOPage_getContent
        /// does.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOVoidHandler NOPage_getObjectsInParagraph(
            ref NOHandler pHandler,
            UInt32 pObjectID
        );

        /// <summary>
        /// pIsSelected is declared as a UInt32, not a bool, so the exact number sent is left to the
        /// caller rather than to bool marshalling.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_selectObject(
            ref NOHandler pHandler,
            UInt32 pId,
            UInt32 pIsSelected
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOPage_swapSelection(
            ref NOHandler pHandler,
            UInt32 pId
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOPage_clearSelection(ref NOHandler pHandler);

        /// <summary>
        /// Takes a doubleRectC and no output size. pSwap and pIntersect are UInt32 values, not
        /// bools.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_selectXPSMarquee(
            ref NOHandler pHandler,
            doubleRectC pRect,
            UInt32 pSwap,
            UInt32 pIntersect
        );

        /// <summary>
        /// Takes an integer UInt32RectC together with a width and height, where
        /// NOPage_selectXPSMarquee takes a double rectangle alone.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_selectMarquee(
            ref NOHandler pHandler,
            UInt32RectC pRect,
            UInt32 pWidth,
            UInt32 pHeight,
            UInt32 pSwap,
            UInt32 pIntersect
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOPage_selectAll(ref NOHandler pHandler);

        /// <summary>
        /// Family and style names are separate byte arrays, each passed without a length.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPage_addFontWithFamilyAndStyle(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pFamilyName,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pStyleName
        );

        /// <summary>
        /// The result comes back through the ref NOXHandler rather than as a return value. The
        /// caller passes in a handle variable that the native side can overwrite.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_getObject(
            ref NOHandler pHandler,
            UInt32 pID,
            ref NOXHandler pNOXHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern NOXHandler NOPage_getStoryFragments(
            ref NOHandler pHandler
        );

        /// <summary>
        /// Nine doubles come back through ref parameters: four x/y pairs and a size. C# requires
        /// every one of them to be definitely assigned before the call.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPage_getTextProperties(
            ref NOHandler pHandler,
            UInt32 pTextObjectID,
            ref Double pX1,
            ref Double pY1,
            ref Double pX2,
            ref Double pY2,
            ref Double pX3,
            ref Double pY3,
            ref Double pX4,
            ref Double pY4,
            ref Double pSize
        );

        /// <summary>
        /// The page handle being copied goes by value, and the result is an NOXHandler.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOXHandler NOPage_copyPageOnTop(
            ref NOHandler pHandler,
            NOHandler pPage
        );

        /// <summary>
        /// Returns a UInt32, not a bool; NOPage_isRectangularObject below follows the same pattern.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_isTransparentObject(
            ref NOHandler pHandler,
            UInt32 pId
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_isRectangularObject(
            ref NOHandler pHandler,
            UInt32 pId
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_flattenTransparency(
            ref NOHandler pHandler
        );

        /// <summary>
        /// Coordinates are doubles and the note text is a byte array. The result comes back as an
        /// NOXHandler, the same type that NOPage_getNote returns.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOXHandler NOPage_addNote(
            ref NOHandler pHandler,
            double pX,
            double pY,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pText
        );

        /// <summary>
        /// The index is a UInt32, the same type as the count returned by NOPage_getNumberOfNotes.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOXHandler NOPage_getNote(
            ref NOHandler pHandler,
            UInt32 pIndex
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPage_getNumberOfNotes(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOPage_releaseMemoryFromImages(
            ref NOHandler pHandler
        );

        // NOLibrary
        [DllImport("DravoTia.dll")]
        public static extern void NOLibrary_Initialize(
            [MarshalAs(UnmanagedType.LPArray)]byte[] pLicenseKey
        );

        /// <summary>
        /// Returns five UInt32 values in one call through ref parameters. Each variable must be
        /// assigned before the call, as C# requires for ref arguments.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOLibrary_GetVersion(
            ref UInt32 pMajor,
            ref UInt32 pMinor,
            ref UInt32 pRevision,
            ref UInt32 pBuild,
            ref UInt32 pState
        );

        // NOFont
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOFont_new(
            ref NOHandler pHandler,
            UInt16 pID
        );

        /// <summary>
        /// Fills a ref NOVoidHandler, the same handle type used by the NOString functions.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOFont_getFileName(
            ref NOHandler pHandler,
            ref NOVoidHandler pString
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOFont_isRestricted(ref NOHandler pHandler);

        /// <summary>
        /// Returns void, so the caller gets no status back, unlike NOImage_writeImageToFile, which
        /// returns a UInt32.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOFont_writeToFile(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] destinationPath
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOFont_replaceWithFile(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pHandlerFile
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOFont_getFontFamilyName(
            ref NOHandler pHandler,
            ref NOVoidHandler pString
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOFont_getFontStyleName(
            ref NOHandler pHandler,
            ref NOVoidHandler pString
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOFont_hasGlyphsFor(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pTextString
        );

        /// <summary>
        /// Returns an NOVoidHandler by value, where NOFont_getFileName fills a ref one.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOVoidHandler NOFont_getPartName(
            ref NOHandler pHandler
        );

        // NODocument
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NODocument_create(
            ref NOHandler pHandler, 
            UInt16 pID
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_getNumberOfPages(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern void NODocument_removePage(
            ref NOHandler pHandler,
            UInt32 pPageNumber
        );

        /// <summary>
        /// Takes a UInt32 page number and returns an NOHandler by value.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NODocument_getPage(
            ref NOHandler pHandler,
            UInt32 pNum
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_getPageNumberOf(
            ref NOHandler pHandler,
            NOHandler pPage
        );

        /// <summary>
        /// The page handle goes by value and the position is a UInt32.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NODocument_insertPage(
            ref NOHandler pHandler,
            NOHandler pPage,
            UInt32 pPos
        );

        [DllImport("DravoTia.dll")]
        public static extern NOHandler NODocument_createPage(
            ref NOHandler pHandler
        );

        /// <summary>
        /// The missing-fonts vector goes by value, so the native side cannot replace the caller's
        /// struct. pDryRun is passed as a UInt32, and the search and replacement strings are byte
        /// arrays without lengths.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_searchAndReplaceText(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pSearch,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pReplace,
            NOVectorHandler pMissingFonts,
            UInt32 pDryRun
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_exportToPDF(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pOutputFileName
        );

        /// <summary>
        /// Takes a progress reporter handle by value, a parameter that NODocument_exportToPDF
        /// lacks.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_exportToPDFWithBackend(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pOutputFileName,
            NOProgressReporterHandler pProgressReporterH
        );

        /// <summary>
        /// pBufSize tells the native side the capacity of pBuffer, and the produced PDF size comes
        /// back through pPDFSize. Because the array is pinned, bytes written by the native side
        /// land directly in it, which means the caller allocates pBuffer before learning the final
        /// size.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_exportToPDFInMemory(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pBuffer,
            UInt32 pBufSize,
            ref UInt32 pPDFSize,
            NOProgressReporterHandler pProgressReporterH
        );

        [DllImport("DravoTia.dll")]
        public static extern NOHandler NODocument_getPackage(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_getDocumentNumber(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern NOXHandler NODocument_getDocumentStructure(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_hasDocumentStructure(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_getFonts(
            ref NOHandler pHandler,
            NOVectorHandler pFonts
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_getImages(
            ref NOHandler pHandler,
            NOVectorHandler pImages
        );

        /// <summary>
        /// The page ID comes back as a UInt16, matching the pID type of NOPage_new, while the
        /// object ID comes back as a UInt32. Both are written through ref parameters.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NODocument_resolveLink(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pLink,
            ref UInt16 pPageID,
            ref UInt32 pObjectID
        );

        // NOPackage
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPackage_create(
            UInt32 pCreateEmptyDoc,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pName
        );
        
        /// <summary>
        /// Takes the package handle by ref, so the native side can change the caller's copy during
        /// destruction.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPackage_destroyPackage(
            ref NOHandler pHandler
        );
        
        /// <summary>
        /// Takes no handle, because the package handle is the return value.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPackage_readPackageFromFile(
            [MarshalAs(UnmanagedType.LPArray)]byte[] pFileName
        );

        /// <summary>
        /// The options argument is an NOVoidHandler, the same type that NOOptions_new returns.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPackage_importPackageFromPDF(
            [MarshalAs(UnmanagedType.LPArray)]byte[] pIn,
            NOVoidHandler pOptionsH
        );

        /// <summary>
        /// Unlike most byte[] parameters here, this buffer comes with an explicit pSize. The file
        /// name is a separate byte array with no length.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPackage_readPackageFromBuffer(
            [MarshalAs(UnmanagedType.LPArray)]byte[] pFileName,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pBuffer,
            UInt32 pSize
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOPackage_writePackageToFile(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pFileName
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_exportToEMFWithBackend(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pOutputFileName
        );

        /// <summary>
        /// Uses the same capacity-in, size-out pattern as the in-memory PDF export: pBufSize gives
        /// the array's capacity and pFileSize comes back by ref.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_writePackageToBuffer(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pBuffer,
            UInt32 pBufSize,
            ref UInt32 pFileSize
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOPackage_save(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_getNumberOfDocuments(
            ref NOHandler pHandler
        );
        
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPackage_getDocument(
            ref NOHandler pHandler,
            UInt32 pNum
        );

        /// <summary>
        /// The resolution is a Double here, while NOPage_renderToTiff takes a UInt32 in pixels per
        /// inch.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_exportToTiff(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pOutputFileName,
            Double pResolution
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_exportToPDF(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pOutputFileName,
            NOProgressReporterHandler pProgressReporterH
        );

        /// <summary>
        /// Both the progress reporter and the options handle go by value. The options handle has
        /// the type that NOOptions_new returns.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_exportToPDFWithOptions(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pOutputFileName,
            NOProgressReporterHandler pProgressReporterH,
            NOVoidHandler pOptionsH
        );

        /// <summary>
        /// Combines the buffer, capacity and ref size arguments of the in-memory export with the
        /// reporter and options handles.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_exportToPDFWithOptionsInMemory(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pBuffer,
            UInt32 pBufSize,
            ref UInt32 pPDFSize,
            NOProgressReporterHandler pProgressReporterH,
            NOVoidHandler pOptionsH
        );

        /// <summary>
        /// The document and the reporter both go by value, and the call returns void.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOPackage_addDocument(
            ref NOHandler pHandler,
            NOHandler pDoc,
            NOProgressReporterHandler pReporter
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_getDocumentNumberOf(
            ref NOHandler pHandler,
            NOHandler pDoc
        );
        
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_hasThumbnail(
            ref NOHandler pHandler
        );
        
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOPackage_getThumbnail(
            ref NOHandler pHandler
        );
        
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_getNumberOfPages(
            ref NOHandler pHandler
        );
        
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_getFonts(
            ref NOHandler pHandler,
            NOVectorHandler pFontsHandler
        );
        
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOPackage_getImages(
            ref NOHandler pHandler,
            NOVectorHandler pImagesHandler
        );
        
        /// <summary>
        /// uint is the C# alias for UInt32, so these two calls marshal exactly like the UInt32
        /// ones.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern uint NOPackage_getTypeForID(
            ref NOHandler pHandler,
            uint pID
        );
        
        /// <summary>
        /// The parts vector goes by value, as in NOPackage_getFonts and NOPackage_getImages.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern uint NOPackage_getParts(
            ref NOHandler pHandler,
            NOVectorHandler pParts
        );

#region NOString
        [DllImport("DravoTia.dll")]
        public static extern NOVoidHandler NOString_new();

        [DllImport("DravoTia.dll")]
        public static extern void NOString_initWithCString(
            ref NOVoidHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pIn
        );

        /// <summary>
        /// Returns a new handle by value, whereas NOString_initWithCString takes an existing handle
        /// by ref.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOVoidHandler NOString_newWithCString(
            [MarshalAs(UnmanagedType.LPArray)]byte[] pStr
        );

        /// <summary>
        /// Takes the handle by ref, so the native side can change the caller's copy while deleting.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOString_delete(
            ref NOVoidHandler pHandler
        );

        /// <summary>
        /// Returns a raw IntPtr, not a managed string, so reading the characters needs a Marshal
        /// method.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern IntPtr NOString_c_str(
            ref NOVoidHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOString_size(
            ref NOVoidHandler pHandler
        );
#endregion

#region NOHandler
        /// <summary>
        /// pID is a UInt16, like the part IDs elsewhere, and pType is a separate UInt32.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOHandler_new(
            ref NOHandler pHandler,
            UInt16 pID,
            UInt32 pType
        );

        /// <summary>
        /// Takes no arguments and returns the handle struct by value.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOHandler_empty();

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOHandler_doesExist(
            ref NOHandler pHandler
        );

        /// <summary>
        /// Fills a ref NOVoidHandler in the same way that NOFont_getFileName and
        /// NOImage_getFileName do.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOHandler_getPartName(
            ref NOHandler pHandler,
            ref NOVoidHandler pString
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOHandler_isInMemory(
            ref NOHandler pHandler
        );
#endregion

#region NOVector
        /// <summary>
        /// Takes the package handle by value and returns a new vector handle.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOVectorHandler NOVector_new(
            NOHandler pPackage
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOVector_delete(
            ref NOVectorHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOVector_addPart(
            ref NOVectorHandler pHandler,
            NOHandler pPart
        );

        /// <summary>
        /// Part IDs here are UInt16, matching the pID of NOPage_new, NOFont_new and NOImage_new.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOVector_addPartID(
            ref NOVectorHandler pHandler,
            UInt16 pPartID
        );

        /// <summary>
        /// pIndex is a UInt32, the same type as the count returned by NOVector_size.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt16 NOVector_getPartIDAtIndex(
            ref NOVectorHandler pHandler,
            UInt32 pIndex
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOVector_size(
            ref NOVectorHandler pHandler
        );

        /// <summary>
        /// The target vector goes by ref and the source by value, and NOVector_add below uses the
        /// same arrangement.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOVector_copy(
            ref NOVectorHandler pHandler,
            NOVectorHandler pSource
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOVector_add(
            ref NOVectorHandler pHandler,
            NOVectorHandler pOtherVector
        );
        #endregion

#region NOImage
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOImage_new(
            ref NOHandler pHandler,
            UInt16 pID
        );

        /// <summary>
        /// Has the same managed signature as NOImage_new; the first parameter differs only in its
        /// name, pPackage.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOHandler NOImage_new2(
            ref NOHandler pPackage,
            UInt16 pID
        );

        [DllImport("DravoTia.dll")]
        public static extern void NOImage_getFileName(
            ref NOHandler pHandler,
            ref NOVoidHandler pString
        );
        
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOImage_getFormat(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOImage_writeImageToFile(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] destinationPath
        );

        /// <summary>
        /// pSize is a UInt32, the same type that NOImage_getImageSize returns. The data lands
        /// directly in the pinned array.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOImage_getImageData(
            ref NOHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pBuffer,
            UInt32 pSize
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOImage_getImageSize(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOImage_getWidthInPixels(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOImage_getHeightInPixels(
            ref NOHandler pHandler
        );
        
        /// <summary>
        /// Returns a double, unlike the UInt32 pixel dimensions above.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern double NOImage_getXResolution(
            ref NOHandler pHandler
        );
        
        [DllImport("DravoTia.dll")]
        public static extern double NOImage_getYResolution(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOImage_getColorType(
            ref NOHandler pHandler
        );

        [DllImport("DravoTia.dll")]
        public static extern UInt32 NOImage_getBitDepth(
            ref NOHandler pHandler
        );

        /// <summary>
        /// Returns an NOVoidHandler by value, like NOFont_getPartName.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOVoidHandler NOImage_getPartName(
            ref NOHandler pHandler
        );
#endregion

#region NOOptions
        /// <summary>
        /// Returns the handle type that the package export and import calls accept as pOptionsH.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern NOVoidHandler NOOptions_new();

        [DllImport("DravoTia.dll")]
        public static extern void NOOptions_delete(
            ref NOVoidHandler pHandler
        );

        /// <summary>
        /// Both the option name and its value are byte arrays, each passed without a length.
        /// </summary>
        [DllImport("DravoTia.dll")]
        public static extern void NOOptions_setOption(
            ref NOVoidHandler pHandler,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pOption,
            [MarshalAs(UnmanagedType.LPArray)]byte[] pValue
        );
        #endregion

        /// <summary>
        /// These static fields are public, mutable and start at zero. Nothing in this class assigns
        /// them, so their values are whatever other code stores there.
        /// </summary>
        public static uint NOException;
        public static uint NOPage;
        public static uint _fileClass;
        public static uint NOFont;
        public static uint NODocument;
        public static uint NOPackage;
        public static uint NOString;
        public static uint NOPartBased;
        public static uint NOVector;
        public static uint NOImage;
        public static uint NOOptions;
    }
}
