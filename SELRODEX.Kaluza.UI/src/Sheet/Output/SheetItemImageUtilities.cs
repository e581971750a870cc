/*
 * Exports sheet items as images, either to files chosen in a save dialog or to a clipboard
 * DataObject. A single item is rendered to a WPF bitmap and encoded in the chosen raster format.
 * Several items are each rendered, placed by a layout processor from GetExportLayout and drawn
 * into one enhanced metafile; Layout must be called once per item, in display order, before Bounds
 * is read. A radar plot becomes an animated GIF: its axis is rotated between captured frames, the
 * frames are fed to a GIF encoder, and the static Progress event lets a progress dialog cancel the
 * export. WinFormsBitmapWrapper bridges WPF bitmaps to System.Drawing by re-encoding them as BMP.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    internal static class SheetItemImageUtilities
    {
        #region Static fields 

        /// <summary>
        /// Renderer DPI used by GetMetafile(nodes, wrapWidth), the metafile path used for the
        /// clipboard.
        /// </summary>
        private const int MetafileDpi = 96;
        /// <summary>
        /// Renderer DPI used by GetMetafileImage when several items are saved to a file, so saved
        /// images are rendered finer than clipboard ones.
        /// </summary>
        private const int SaveMetafileDpi = 200;

        #endregion

        #region Events

        /// <summary>
        /// The event handler for Progress event.
        /// </summary>
        public static event EventHandler<ExportProgressEventArgs> Progress;
        #endregion
        #region ExportImage
        /// <summary>
        /// Save Single Image
        /// </summary>
        public static void SaveImage(SheetItemNode node)
        {
            // The suggested name comes from the item's dataset, gate and title texts, or from a
            // resource default when those are empty or unavailable.
            string strFileName = GetImageFileName(node.Item);
            // Only these four raster formats are offered; the filter the user picks, not the typed
            // extension, decides the encoder below.
            FileDialogUtilities.Result fileResult = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Sheet_SaveAsImage, strFileName, new List<FileType>() { FileType.PNG, FileType.TIFF, FileType.BMP, FileType.JPG }, "");
            if (!fileResult.OK)
                return;

            // Paired with EndLongOperation at the end of the method.
            MouseUtilities.BeginLongOperation();

            // The second argument is the same rendering parameter that MakeImage passes as 96 and
            // that the GIF export takes from the caller's quality value.
            RenderTargetBitmap bmpSource = SheetItemImageRenderer.RenderSheetItem(node, 600d);
            BitmapEncoder bitmapEncoder = null;
            // Any filter outside the four offered types reaches the else branch and throws
            // NotSupportedException.
            if (fileResult.FilterType == FileType.PNG)
            {
                bitmapEncoder = new PngBitmapEncoder();
            }
            else if (fileResult.FilterType == FileType.TIFF)
            {
                bitmapEncoder = new TiffBitmapEncoder();
            }
            else if (fileResult.FilterType == FileType.BMP)
            {
                bitmapEncoder = new BmpBitmapEncoder();
            }
            else if (fileResult.FilterType == FileType.JPG)
            {
                bitmapEncoder = new JpegBitmapEncoder();
            }
            else
            {
                throw new NotSupportedException();
            }
            // The encoder holds exactly one frame, so TIFF output is a single-page image.
            bitmapEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
            FileStream stream = null;
            try
            {
                // FileMode.Create truncates an existing file. Both I/O and permission failures are
                // wrapped in KaluzaException with SaveAsImageError, so callers handle a single
                // exception type.
                stream = File.Open(fileResult.Paths[0], FileMode.Create, FileAccess.Write);
            }
            catch (IOException ex)
            {
                throw new KaluzaException(SheetMessages.SaveAsImageError, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new KaluzaException(SheetMessages.SaveAsImageError, ex);
            }
            // Encoding happens only after the file is open, so a failed open leaves no partial
            // file behind.
            bitmapEncoder.Save(stream);
            //Close stream
            stream.Close();
            stream.Dispose();

            MouseUtilities.EndLongOperation();
        }
        #endregion

        #region SaveMultipleImage
        /// <summary>
        /// Nodes must be non-empty: nodes[0] is read for the file name, and GetExportLayout throws
        /// on an empty list. The host type decides the wrap width used by the flow layout.
        /// </summary>
        public static void SaveMultipleImage(IList<SheetItemNode> nodes, ISheetItemHost host)
        {
            string strFileName = GetImageFileName(nodes[0].Item);
            FileDialogUtilities.Result fileResult = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Sheet_SaveAsImage, strFileName, new List<FileType>() { FileType.PNG, FileType.TIFF, FileType.BMP, FileType.JPG }, "");
            if (!fileResult.OK)
                return;

            MouseUtilities.BeginLongOperation();

            // Stays 0 for any other host. With a wrap width of 0, the flow layout places the first
            // item at the origin and starts a new row for every later item, so the items stack
            // vertically.
            double dWidth = 0;
            if (host is ReportSheetPresenter)
            {
                SizeM size = (host as ReportSheetPresenter).Sheet.PageSize;
                dWidth = size.Width;
            }
            else if (host is PlotSheetPresenter)
            {
                // The plot viewport width is converted from units to inches before it is used as
                // the wrap width.
                dWidth = UnitConverter.UnitsToInches((host as PlotSheetPresenter).View.ItemPanel.ViewportWidth);
            }
            else if (host is ComparedSheetPresenter)
            {
                // The compared sheet presenter is cast to ReportSheetPresenter and its report page
                // width is used.
                dWidth = ((ReportSheetPresenter)(host as ComparedSheetPresenter)).Sheet.PageSize.Width;
            }
            // Items are rendered at SaveMetafileDpi and composed into a single metafile, which is
            // then written out in the raster format chosen below.
            Metafile bmpSource = GetMetafileImage(nodes, dWidth);

            ImageFormat imgFormat = null;
            if (fileResult.FilterType == FileType.PNG)
            {
                imgFormat = ImageFormat.Png;
            }
            else if (fileResult.FilterType == FileType.TIFF)
            {
                imgFormat = ImageFormat.Tiff;
            }
            else if (fileResult.FilterType == FileType.BMP)
            {
                imgFormat = ImageFormat.Bmp;
            }
            else if (fileResult.FilterType == FileType.JPG)
            {
                imgFormat = ImageFormat.Jpeg;
            }
            else
            {
                throw new NotSupportedException();
            }
            FileStream stream = null;
            try
            {
                stream = File.Open(fileResult.Paths[0], FileMode.Create, FileAccess.Write);
            }
            catch (IOException ex)
            {
                throw new KaluzaException(SheetMessages.SaveAsImageError, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new KaluzaException(SheetMessages.SaveAsImageError, ex);
            }
            // Image.Save with a raster ImageFormat writes the metafile's picture in that format
            // rather than as EMF.
            bmpSource.Save(stream, imgFormat);
            //Close stream
            stream.Close();
            stream.Dispose();

            MouseUtilities.EndLongOperation();
        }
        #endregion

        #region Export Gif animated

        /// <summary>
        /// Saves the current view of a plot item or a statistics item as a bitmapimage in gif format to a list.
        /// </summary>
        public static void SaveGifImage(SheetItemNode node, List<MemoryStream> imageDataStreamList, double dQuality)
        {
            // Captures the item's current view as one GIF-encoded frame and appends it to the
            // list. The caller owns the appended streams, and ExportGif later decodes them in
            // order.
            MouseUtilities.BeginLongOperation();

            RenderTargetBitmap bmpSource = SheetItemImageRenderer.RenderSheetItem(node, dQuality);

            BitmapEncoder bitmapEncoder = null;
            // A new encoder per call, so every stream in the list holds exactly one frame.
            bitmapEncoder = new GifBitmapEncoder();

            bitmapEncoder.Frames.Add(BitmapFrame.Create(bmpSource));

            MemoryStream img = new MemoryStream();
            bitmapEncoder.Save(img);
            imageDataStreamList.Add(img);

            MouseUtilities.EndLongOperation();
        }

        /// <summary>
        /// Export Radar Plot as animated gif
        /// </summary>
        public static void ExportGifImage(SheetItemNode node, RadarPlotAxis axis, double animationRate, int iRepeat, double dQuality)
        {
            string strFileName = GetImageFileName(node.Item);
            FileDialogUtilities.Result result = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Sheet_SaveAsImage, strFileName, new List<FileType>() { FileType.GIF }, "");
            if (!result.OK)
                return;

            //Check animation rate
            //Rotation Rate cannot be 1
            if (animationRate >= 0 && animationRate < 2)
                animationRate = 2;
            else if (animationRate < 0 && animationRate > -2)
                animationRate = -2;

            // The rate has already been clamped away from zero above, so 0 or 1 becomes 2 and -1
            // becomes -2. The export runs inside a progress dialog. If ExportGif reports
            // cancellation, the partially written file is deleted and any error from the delete is
            // ignored.
            ProgressDialog.DoWork(new ExportProgressDialogConstituent((() =>
                {
                    bool bCanceled = ExportGif(node, axis, animationRate, iRepeat, dQuality, result.Paths[0]);
                    if(bCanceled)
                        try{System.IO.File.Delete(result.Paths[0]);}catch{}
                })));
        }

        /// <summary>
        /// Returns true when a Progress handler cancels and false when the export finishes. The
        /// last parameter receives the file path chosen in the save dialog. The axis angle is
        /// always back at its starting value when this returns.
        /// </summary>
        private static bool ExportGif(SheetItemNode node, RadarPlotAxis axis, double animationRate, int iRepeat, double dQuality, string outputDirectory)
        {
            //Numbers of images 
            List<MemoryStream> imageDataStreamList = new List<MemoryStream>();
            // Frame count for one full turn. For example, a rate of 5 gives 72 frames. A rate of 7
            // gives 51.43, and because the loop tests i < dFrame it runs for i = 0 to 51, which is
            // 52 frames.
            double dFrame = 360 / Math.Abs(animationRate);
            int iProgressValue = 0;
            //Remember original angle
            double oldAxisAngle = axis.Angle;
            //Save images to list
            for (int i = 0; i < dFrame; i++)
            {
                SaveGifImage(node, imageDataStreamList, dQuality);
                // Capture is the first 30 percent of progress. (i + 1) * 30 is an integer divided
                // by a double and then truncated. With 72 frames, i = 0 gives 0 and i = 7 gives
                // 240 / 72 = 3.33, which becomes 3. Both are multiples of 3, so the event is
                // raised; the same value may be reported on several consecutive frames.
                iProgressValue = (int)((i + 1) * 30 / dFrame);
                //If percentage is between 0 and 30,refresh the progress every 3%
                if ((iProgressValue) % 3 == 0) 
                {
                    // A handler can set IsCanceled on these args to stop the export before the
                    // next frame.
                    ExportProgressEventArgs e = new ExportProgressEventArgs(100,iProgressValue);
                    OnProgress(e);
                    if (e.IsCanceled)
                    {
                        //Restore original angle
                        axis.Angle = oldAxisAngle;
                        // The original angle is restored before returning, so a canceled export
                        // leaves the plot as it was.
                        return true;
                    }
                }
                //Rotate axis
                axis.Angle += animationRate;
                // Keeps the angle in the range [0, 360). For example, 358 + 5 = 363 becomes 3, and
                // 2 - 5 = -3 becomes 357.
                while (axis.Angle < 0)
                    axis.Angle += 360;
                while (axis.Angle >= 360)
                    axis.Angle -= 360;
            }
            //Restore original angle and save to file
            axis.Angle = oldAxisAngle;

            // The encoder writes straight to the chosen file path. It uses a fixed frame delay of
            // 190 and the caller's repeat count.
            AnimatedGifEncoder gf = new AnimatedGifEncoder();
            gf.Start(outputDirectory);
            gf.SetDelay(190);
            gf.SetRepeat(iRepeat);
            for (int i = 0, total = imageDataStreamList.Count; i < total; i++)
            {
                // Frames are added in capture order, so the animation follows the axis rotation.
                gf.AddFrame(Image.FromStream(imageDataStreamList[i]));
                // Encoding covers 30 to 100 percent. With 72 frames, i = 0 gives 30 + 70 / 72,
                // which is 30 under integer division, and the last frame gives exactly 100. The i
                // == total - 1 test guarantees the final value is always reported.
                iProgressValue = 30 + (i + 1) * 70 / total;
                if ((iProgressValue) % 2 == 0 || i == total - 1) //If percentage is between 30 and 100,refresh the progress every 2%
                {
                    ExportProgressEventArgs e = new ExportProgressEventArgs(100, iProgressValue);
                    OnProgress(e);
                    if (e.IsCanceled)
                    {
                        // The encoder is finished even when canceled, so the file is closed before
                        // ExportGifImage deletes it.
                        gf.Finish();
                        return true;
                    }
                }
            }
            gf.Finish();
            return false;
        }
        #endregion

        /// <summary>
        /// Sender is null because the event is static; subscribers tell exports apart only through
        /// the args.
        /// </summary>
        private static void OnProgress(ExportProgressEventArgs e)
        {
            if (Progress != null)
                Progress(null, e);
        }

        /// <summary>
        /// Chooses axis settings to match the item type: one axis for a histogram, X and Y for a
        /// scatter plot, none otherwise. It then lets the item fill in the title texts. The dataset
        /// text, gate text and title are joined with trailing spaces, so "A", "G" and "T" give "A G
        /// T". The result is made file-safe, and the default name is used when it ends up empty.
        /// </summary>
        private static string GetImageFileName(SheetItem sheetItem)
        {
            PlotTitleSettings titleSettings = null;

            var histogramItem = sheetItem as HistogramPlotSheetItem;
            var scatterItem = sheetItem as ScatterPlotSheetItem;
            if (histogramItem != null)
                titleSettings = new PlotTitleSettings(
                    new AxisSettings(histogramItem.Axis));
            else if (scatterItem != null)
                titleSettings = new PlotTitleSettings(
                    new AxisSettings(scatterItem.XAxis),
                    new AxisSettings(scatterItem.YAxis));
            else
                titleSettings = new PlotTitleSettings();
            string fileName = "";
            //When Exporting the halo plot as png,file name cannot contain words of gate text.
            try
            {
                // Item types that cannot fill title settings throw NotSupportedException here,
                // which the catch below turns into the default name.
                sheetItem.Accept(titleSettings);
                if (titleSettings.IsDataSetDisplayed && !string.IsNullOrEmpty(titleSettings.DataSetText))
                    fileName += titleSettings.DataSetText + " ";
                if (titleSettings.IsInputGateDisplayed && !string.IsNullOrEmpty(titleSettings.InputGateText))
                    fileName += titleSettings.InputGateText + " ";
                fileName += titleSettings.TitleText;
                fileName = fileName.GetFileSafeString();
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Properties.Resources.Sheet_DefaultImageName;
                }
            }
            catch (NotSupportedException)
            {
                fileName = Properties.Resources.Sheet_DefaultImageName;
            }

            return fileName;
        }

        #region Copy MakeImage
        /// <summary>
        /// adds the image of <paramref name="node"/> to DataObject <paramref name="dataObj"/>.
        /// </summary>
        /// <returns>true if the image of <paramref name="node"/> was added to <paramref name="dataObj"/>; otherwise, false.</returns>
        [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
        public static bool MakeImage(SheetItemNode node, DataObject dataObj)
        {
            // Render bitmap source
            RenderTargetBitmap bmpSource = null;
            // Every failure is logged and turns into a false result instead of an exception. Steps
            // run in order, so a false from the metafile step can leave the Bitmap format already
            // set on dataObj.
            try
            {
                bmpSource = SheetItemImageRenderer.RenderSheetItem(node, 96d);
            }
            catch (KaluzaException ex)
            {
                //Log exceptoion and return false
                KaluzaExceptionLogger.AppendExceptionToLogFile(ex);
                return false;
            }
            // Set the data format as "Bitmap"
            try
            {
                // The WPF bitmap is stored directly under the Bitmap format.
                dataObj.SetData(DataFormats.Bitmap, bmpSource);
            }
            catch (Exception exception)
            {
                //Log exceptoion and return false
                KaluzaExceptionLogger.AppendExceptionToLogFile(exception);
                return false;
            }
            // Set the data format as "Metafile"
            try
            {
                // Converts the render to a GDI+ Bitmap at 96 DPI. The wrapper is disposed after
                // GetMetafile has recorded the image, because the metafile data lives in its own
                // stream.
                using (WinFormsBitmapWrapper winFormsBitmapWrapper = new WinFormsBitmapWrapper(bmpSource, 96f))
                {
                    dataObj.SetData(DataFormats.EnhancedMetafile, GetMetafile(winFormsBitmapWrapper.Image));
                }
            }
            catch (Exception exception)
            {
                //Log exceptoion and return false
                KaluzaExceptionLogger.AppendExceptionToLogFile(exception);
                return false;
            }
            return true;

        }
        /// <summary>
        /// Gets a <see cref="MemoryStream"/>. Each item of this memory stream is a <see cref="Metafile"/> .
        /// </summary>
        /// <remarks>
        /// <para>The caller is responsible for disposing the returned memory stream.</para>
        /// <para>For details of the resolution, see "Stretching and Shrinking Images" on MSDN </para>
        /// </remarks>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        private static MemoryStream GetMetafile(Image image)
        {
            // Creates an EMF in memory sized to the image, using the image's own device context as
            // the reference, then draws the image at the origin. Disposing the metafile in the
            // finally block completes the recording before the stream is returned.
            Graphics g = null;
            Metafile targetMetafile = null;
            var metafileStream = new MemoryStream();
            try
            {
                IntPtr hdc;
                using (g = Graphics.FromImage(image))
                {
                    hdc = g.GetHdc();
                    // The device context is needed only to construct the metafile, and is released
                    // right away so the graphics object can be disposed.
                    targetMetafile = new Metafile(metafileStream, hdc);
                    g.ReleaseHdc(hdc);
                }

                using (g = Graphics.FromImage(targetMetafile))
                {
                    g.DrawImage(image, 0, 0);
                }
            }
            finally
            {
                if(g != null)
                    g.Dispose();
                if(targetMetafile != null)
                    targetMetafile.Dispose();
            }
            return metafileStream;
        }
        /// <summary>
        /// Gets a <see cref="MemoryStream"/> that contains a metafile layered by the rendered <see cref="RenderTargetBitmap"/> objects.
        /// </summary>
        /// <remarks>
        /// <para>The caller is responsible for disposing the returned memory stream.</para>
        /// <para>For details of the resolution, see "Stretching and Shrinking Images" on MSDN </para>
        /// </remarks>
        public static MemoryStream GetMetafile(IList<SheetItemNode> nodes, double wrapWidth)
        {
            // Renders the items in display order at MetafileDpi. Each rendered size is passed to
            // the layout, which returns the item's placement; the images and locations lists stay
            // index-aligned. The overall metafile size comes from the layout's accumulated Bounds.
            var images = new List<RenderTargetBitmap>(nodes.Count);
            var locations = new List<System.Drawing.RectangleF>(nodes.Count);

            SheetItemImageUtilities.ILayoutProcessor layout = GetExportLayout(nodes, wrapWidth);
            IEnumerable<SheetItemNode> newNodes = layout.UpdateDisplayOrder(nodes);
            SheetItemImageRenderer imageRenderer = new SheetItemImageRenderer();
            imageRenderer.DPI = MetafileDpi;
            foreach (SheetItemNode node in newNodes)
            {
                // RenderedSize is read right after this render, so it belongs to this node.
                images.Add(imageRenderer.RenderSheetItem(node));

                PointM location = node.Item.Location;
                // Only the single-page report layout uses this sheet position; the flow layout
                // ignores it.
                PointF point = new PointF((float)location.X, (float)node.Item.Location.Y);

                locations.Add(layout.Layout(point, imageRenderer.RenderedSize));
            }

            return WriteMetafile(images, locations, layout.Bounds);
        }

        /// <summary>
        /// Images must be non-empty, and locations must match them by index. Bounds grow by 0.1 on
        /// each side, so bounds (1, 2, 4, 3) give a 4.2 by 3.2 inch frame, and an item at (1, 2) is
        /// drawn at (0.1, 0.1). The metafile is disposed before returning so the stream holds the
        /// finished EMF.
        /// </summary>
        private static MemoryStream WriteMetafile(IList<RenderTargetBitmap> images, IList<System.Drawing.RectangleF> locations, System.Drawing.RectangleF bounds)
        {
            Metafile metafile;
            MemoryStream targetStream = new MemoryStream();
            System.Drawing.RectangleF inflated = bounds;
            inflated.Inflate(0.1f, 0.1f);
            var boundsInPixels = new System.Drawing.RectangleF(0, 0, (float)inflated.Width, (float)inflated.Height);
            // The first image's wrapper supplies the reference device context and is reused for
            // drawing the first item, so it is disposed only after that draw.
            WinFormsBitmapWrapper winFormsBitmapWrapper = new WinFormsBitmapWrapper(images[0], 96f);
            using (Graphics graphics = Graphics.FromImage(winFormsBitmapWrapper.Image))
            {
                IntPtr hdc = graphics.GetHdc();
                metafile = new Metafile(targetStream, hdc, boundsInPixels, MetafileFrameUnit.Inch, EmfType.EmfOnly);
                graphics.ReleaseHdc();
            }

            using (Graphics graphics = Graphics.FromImage(metafile))
            {
                MetafileHeader metafileHeader = metafile.GetMetafileHeader();
                // Scales by the ratio of the metafile's DPI to the drawing surface's DPI before
                // switching to inch page units, so locations and sizes are interpreted as inches
                // in the metafile frame.
                graphics.ScaleTransform(metafileHeader.DpiX / graphics.DpiX, metafileHeader.DpiY / graphics.DpiY);
                graphics.PageUnit = GraphicsUnit.Inch;
                // A white background covers the whole frame, margins included.
                graphics.FillRectangle(System.Drawing.Brushes.White, boundsInPixels);

                System.Drawing.RectangleF location = locations[0];
                location.Offset(0.1f - bounds.Left, 0.1f - bounds.Top);
                graphics.DrawImage(winFormsBitmapWrapper.Image, location);
                winFormsBitmapWrapper.Dispose();

                // Later images are drawn on top of earlier ones, so display order decides overlap.
                for (int i = 1; i < images.Count; ++i)
                {
                    location = locations[i];
                    location.Offset(0.1f - bounds.Left, 0.1f - bounds.Top);
                    using (WinFormsBitmapWrapper imageWrapper = new WinFormsBitmapWrapper(images[i], 96f))
                    {
                        graphics.DrawImage(imageWrapper.Image, location);
                    }
                }
            }

            metafile.Dispose();
            return targetStream;
        }

        /// <summary>
        /// Throws on null or empty input. When the sheet is a report and every node is on the same
        /// page as the first one, items keep their page positions. Otherwise they flow left to
        /// right and wrap at wrapWidth.
        /// </summary>
        private static ILayoutProcessor GetExportLayout(IList<SheetItemNode> nodes, double wrapWidth)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }
            if (nodes.Count == 0)
            {
                throw new ArgumentException("no nodes were selected", "nodes");
            }
            SELRODEX.Kaluza.Model.Sheet sheet = nodes[0].Sheet;
            int initialPage = nodes[0].Item.Page;
            bool isSinglePageReport = sheet is ReportSheet
                && nodes.All(n => n.Item.Page == initialPage);
            if (isSinglePageReport)
            {
                return new SinglePageReportLayoutProcessor();
            }
            return new FlowLayoutProcessor(wrapWidth);
        }
        #endregion

        #region Copy SaveMultipleImage 
        /// <summary>
        /// Gets a <see cref="Metafile"/>. This metafile is layered by <see cref="RenderTargetBitmap"/> objects.
        /// </summary>
        /// <remarks>
        /// <para>The caller is responsible for disposing the returned <see cref="Metafile"/>.</para>
        /// <para>For details of the resolution, see "Stretching and Shrinking Images" on MSDN </para>
        /// </remarks>
        public static Metafile GetMetafileImage(IList<SheetItemNode> nodes, double wrapWidth)
        {
            var images = new List<RenderTargetBitmap>(nodes.Count);
            var locations = new List<System.Drawing.RectangleF>(nodes.Count);

            SheetItemImageUtilities.ILayoutProcessor layout = GetExportLayout(nodes, wrapWidth);
            IEnumerable<SheetItemNode> newNodes = layout.UpdateDisplayOrder(nodes);
            SheetItemImageRenderer imageRenderer = new SheetItemImageRenderer();
            imageRenderer.DPI = SaveMetafileDpi;
            foreach (SheetItemNode node in newNodes)
            {
                images.Add(imageRenderer.RenderSheetItem(node));

                PointM location = node.Item.Location;
                PointF point = new PointF((float)location.X, (float)node.Item.Location.Y);

                locations.Add(layout.Layout(point, imageRenderer.RenderedSize));
            }

            return WriteMetafileImage(images, locations, layout.Bounds);
        }

        /// <summary>
        /// Same composition as WriteMetafile, but the metafile is returned still open, and the
        /// caller must dispose it. The stream behind it is not returned separately.
        /// </summary>
        private static Metafile WriteMetafileImage(IList<RenderTargetBitmap> images, IList<System.Drawing.RectangleF> locations, System.Drawing.RectangleF bounds)
        {
            Metafile metafile;
            MemoryStream targetStream = new MemoryStream();
            System.Drawing.RectangleF inflated = bounds;
            inflated.Inflate(0.1f, 0.1f);
            var boundsInPixels = new System.Drawing.RectangleF(0, 0, (float)inflated.Width, (float)inflated.Height);
            WinFormsBitmapWrapper winFormsBitmapWrapper = new WinFormsBitmapWrapper(images[0], 96f);
            using (Graphics graphics = Graphics.FromImage(winFormsBitmapWrapper.Image))
            {
                IntPtr hdc = graphics.GetHdc();
                metafile = new Metafile(targetStream, hdc, boundsInPixels, MetafileFrameUnit.Inch, EmfType.EmfOnly);
                graphics.ReleaseHdc();
            }

            using (Graphics graphics = Graphics.FromImage(metafile))
            {
                MetafileHeader metafileHeader = metafile.GetMetafileHeader();
                graphics.ScaleTransform(metafileHeader.DpiX / graphics.DpiX, metafileHeader.DpiY / graphics.DpiY);
                graphics.PageUnit = GraphicsUnit.Inch;
                graphics.FillRectangle(System.Drawing.Brushes.White, boundsInPixels);

                System.Drawing.RectangleF location = locations[0];
                location.Offset(0.1f - bounds.Left, 0.1f - bounds.Top);
                graphics.DrawImage(winFormsBitmapWrapper.Image, location);
                winFormsBitmapWrapper.Dispose();

                for (int i = 1; i < images.Count; ++i)
                {
                    location = locations[i];
                    location.Offset(0.1f - bounds.Left, 0.1f - bounds.Top);
                    using (WinFormsBitmapWrapper imageWrapper = new WinFormsBitmapWrapper(images[i], 96f))
                    {
                        graphics.DrawImage(imageWrapper.Image, location);
                    }
                }
            }

            return metafile;
        }

        /// <summary>
        /// Layout is called once per item and returns that item's rectangle while growing Bounds to
        /// cover every rectangle so far. UpdateDisplayOrder sets the drawing order, and later items
        /// are painted over earlier ones.
        /// </summary>
        private interface ILayoutProcessor
        {
            System.Drawing.RectangleF Bounds { get; }
            System.Drawing.RectangleF Layout(PointF location, SizeF size);
            IEnumerable<SheetItemNode> UpdateDisplayOrder(IEnumerable<SheetItemNode> nodes);
        }

        /// <summary>
        /// Keeps each item's own sheet location and rendered size.
        /// </summary>
        private class SinglePageReportLayoutProcessor : SheetItemImageUtilities.ILayoutProcessor
        {
            public SinglePageReportLayoutProcessor()
            {
                this.Bounds = System.Drawing.RectangleF.Empty;
            }

            public System.Drawing.RectangleF Bounds { get; private set; }

            public System.Drawing.RectangleF Layout(PointF location, SizeF size)
            {
                System.Drawing.RectangleF bounds = new System.Drawing.RectangleF(location, size);
                // The first rectangle is taken as is, because a union with the empty rectangle at
                // (0, 0) would stretch Bounds to the origin.
                if (!Bounds.IsEmpty)
                {
                    this.Bounds = System.Drawing.RectangleF.Union(Bounds, bounds);
                }
                else
                {
                    this.Bounds = bounds;
                }
                return bounds;
            }

            public IEnumerable<SheetItemNode> UpdateDisplayOrder(IEnumerable<SheetItemNode> nodes)
            {
                // Lower layers come first, so higher layers are drawn over them. OrderBy is
                // stable, so items with equal layers keep their input order.
                return nodes.OrderBy(n => n.Item.Layer);
            }
        }

        /// <summary>
        /// Places items in rows, separated by 0.0625 between items and between rows.
        /// </summary>
        private class FlowLayoutProcessor : SheetItemImageUtilities.ILayoutProcessor
        {
            private const double Item_Margin = 0.0625;
            private const double Row_Margin = 0.0625;

            private double CurrentX;
            private double CurrentY;
            private double RowHeight;

            public FlowLayoutProcessor(double wrapWidth)
            {
                Bounds = System.Drawing.RectangleF.Empty;
                WrapWidth = wrapWidth;
            }

            #region ILayoutProcessor implementation

            public System.Drawing.RectangleF Bounds { get; private set; }

            public double WrapWidth { get; private set; }

            public System.Drawing.RectangleF Layout(PointF location, SizeF size)
            {
                PointF loc;
                // The first item always goes at the current position, even when it is wider than
                // WrapWidth. For example, with a wrap width of 8 and items 3 wide, the first goes
                // at x 0 and the second at 3.0625, since 6.0625 < 8. The third would end at 9.125,
                // so it starts a new row.
                if (Bounds == System.Drawing.RectangleF.Empty || CurrentX + size.Width < WrapWidth)
                {
                    loc = new PointF((float)CurrentX, (float)CurrentY);
                }
                else
                {
                    // new row needed
                    CurrentX = 0;
                    // The new row starts below the tallest item of the previous row plus the row
                    // margin.
                    CurrentY += RowHeight + Row_Margin;
                    RowHeight = 0;
                    loc = new PointF(0, (float)CurrentY);
                }
                var bounds = new System.Drawing.RectangleF(loc, size);
                // The first placement is at (0, 0), so the union with the empty rectangle does not
                // distort Bounds.
                Bounds = System.Drawing.RectangleF.Union(Bounds, bounds);
                CurrentX += size.Width + Item_Margin;
                RowHeight = Math.Max(RowHeight, size.Height);

                return bounds;
            }

            /// <summary>
            /// Keeps the caller's order.
            /// </summary>
            public IEnumerable<SheetItemNode> UpdateDisplayOrder(IEnumerable<SheetItemNode> nodes)
            {
                return nodes;
            }

            #endregion
        }

        /// <summary>
        /// Re-encodes a WPF bitmap as BMP in memory and builds a GDI+ Bitmap from it with the given
        /// resolution, so DrawImage sizes follow that DPI.
        /// </summary>
        private class WinFormsBitmapWrapper : IDisposable
        {
            private MemoryStream _imageData;

            public Bitmap Image { get; private set; }

            public WinFormsBitmapWrapper(RenderTargetBitmap bmpSource, float dpi)
            {
                _imageData = new MemoryStream();

                BitmapEncoder bmpEncoder = new BmpBitmapEncoder();
                bmpEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
                bmpEncoder.Save(_imageData);

                // A GDI+ Bitmap built from a stream needs that stream open for the bitmap's
                // lifetime, so _imageData is kept until Dispose.
                Image = new Bitmap(_imageData);
                Image.SetResolution(dpi, dpi);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~WinFormsBitmapWrapper()
            {
                Dispose(false);
            }

            /// <summary>
            /// Only an explicit Dispose releases the bitmap and stream; the finalizer path frees
            /// nothing. Fields are nulled so repeated calls do nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (Image != null)
                    {
                        Image.Dispose();
                    }
                    if (_imageData != null)
                    {
                        _imageData.Dispose();
                    }
                    Image = null;
                    _imageData = null;
                }
            }
        }
        #endregion

    }
}
