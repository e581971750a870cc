/*
 * Renders sheet items to JPEG and loads local image files as byte arrays for the LIS export
 * window. SaveDefaultImage builds a file name from GetPlotName, the node ID and a timestamp,
 * renders the node and writes it either to the caller's path or to a generated path under the temp
 * folder from GetFilePath. GenerateImageBytes renders to memory instead, and LoadLocalImages reads
 * an existing file after checking its byte size and image dimensions. Rendering and saving are
 * wrapped in MouseUtilities.BeginLongOperation and EndLongOperation.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.LIS
{
    /// <summary>
    /// LIS导出窗口中图像处理相关的方法
    /// </summary>
    public static class LISImageUtilities
    {
        // This is the maximum dimension, in inches, for acceptable images.  Pictures
        // larger than this will be rejected as inconsistent with plot and report sheet items,
        // and to protect us from rendering giants during a Print.
        const int MaxImageInchSize = 10;
        /// <summary>
        /// 960 units is 10 inches at WPF's 96 device-independent units per inch, matching
        /// MaxImageInchSize, which is the figure the error messages quote.
        /// </summary>
        const int MaxImageUnitSize = 960;

        // This is the maximum binary file size, in bytes, of acceptable images
        const int MaxImageFileSize = 144000000;

        /// <summary>
        /// A relative path, so the folder is resolved against the process's current directory.
        /// </summary>
        private static string _TempFoler = "./LISTemp";

        /// <summary>
        /// 将图像文件保存到本地文件系统中
        /// </summary>
        /// <param name="node">需要渲染的对象</param>
        /// <param name="filepath">保存的位置，如果保存的位置为空，则函数将会尝试文件名</param>
        /// <returns>返回默认图像的名称</returns>
        public static string SaveDefaultImage(SheetItemNode node,ref string filepath)
        {
            //图片命名规则，plot的title名称+id编号+时间
            string plotName = GetPlotName(node.Item);
            //与此同时保证名称唯一性
            string dateStr = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-ffff");
            // Example: plot name "A G1 FL1" and ID 5 give "A G1 FL1_5_" followed by the timestamp;
            // timing down to ten-thousandths of a second keeps repeated saves of one node apart.
            string filename = plotName + "_" + node.ID.ToString() + "_" + dateStr;
            //图像渲染需要一定的时间。渲染开始时，暂时禁用窗口鼠标事件
            MouseUtilities.BeginLongOperation();
            
            //将数据转换为图像，然后写入文件系统
            RenderTargetBitmap image = SheetItemImageRenderer.RenderSheetItem(node, 600d);
            // The node is rendered with 600 here, against 96 in GenerateImageBytes, and encoded as
            // a single JPEG frame.
            BitmapEncoder imageEncoder = new JpegBitmapEncoder(); //keep this JPEG, baby
            imageEncoder.Frames.Add(BitmapFrame.Create(image));
            FileStream outfile = null;

            //写入文件系统的位置，如果写入的文件名为空，则自动生成文件名
            if (string.IsNullOrEmpty(filepath))
            {
                // The generated path is written back through ref so the caller learns where the
                // file went; the return value is only the plot name.
                filepath = GetFilePath(filename);
            }
            try
            {
                // FileMode.Create overwrites an existing file. Open failures restore the mouse
                // state before being rethrown as KaluzaException with the save-error message.
                outfile = File.Open(filepath, FileMode.Create, FileAccess.Write);
            }
            catch (IOException exception)
            {
                MouseUtilities.EndLongOperation();
                throw new KaluzaException(SheetMessages.SaveAsImageError, exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                MouseUtilities.EndLongOperation();
                throw new KaluzaException(SheetMessages.SaveAsImageError, exception);
            }
            imageEncoder.Save(outfile);
            outfile.Close();
            outfile.Dispose();
            MouseUtilities.EndLongOperation();
            return plotName;
        }

        /// <summary>
        /// 将序列图像对象渲染成字节数组
        /// </summary>
        /// <param name="node">渲染的对象</param>
        /// <returns>对象对应图像的字节数组</returns>
        public static byte[] GenerateImageBytes(SheetItemNode node)
        {
            MouseUtilities.BeginLongOperation();
            byte[] result = null;
            using (MemoryStream stream = new MemoryStream())
            {
                RenderTargetBitmap image = SheetItemImageRenderer.RenderSheetItem(node, 96d);
                BitmapEncoder imageEncoder = new JpegBitmapEncoder();
                imageEncoder.Frames.Add(BitmapFrame.Create(image));
                imageEncoder.Save(stream);

                // The bytes are copied in a loop because Read may return fewer than requested; if
                // the stream ends before Length bytes arrive, EndOfStreamException is thrown.
                int index = 0;
                int count = 0;
                int length = (int)stream.Length;
                result = new byte[length];
                // Rewind needed because encoding left the position at the end of the stream.
                stream.Position = 0;
                while ((length > 0) && ((count = stream.Read(result, index, length)) > 0))
                {
                    index += count;
                    length -= count;
                }

                if (length > 0)
                {
                    throw new EndOfStreamException();
                }
                MouseUtilities.EndLongOperation();
            }
            return result;
        }

        /// <summary>
        /// 从本地文件中加载图像文件
        /// </summary>
        /// <param name="filepath">图像在本地的位置</param>
        /// <returns>本地文件对应图像的字节数组</returns>
        public static byte[] LoadLocalImages(string filepath)
        {
            byte[] result = null;
            try
            {
                // A missing file yields null instead of an exception.
                if (!File.Exists(filepath))
                {
                    return null;
                }

                using (FileStream inputStream = File.Open(filepath, FileMode.Open, FileAccess.Read))
                {
                    // The size is checked before decoding; the message shows the limit in
                    // megabytes, 144000000 / 1024 / 1024 ≈ 137.3.
                    if (inputStream.Length > MaxImageFileSize)
                    {
                        throw new KaluzaException(SheetMessages.LoadImageError(
                            String.Format(CultureInfo.CurrentCulture, Resources.Sheet_ImageTooLargeError, (double)MaxImageFileSize / 1024 / 1024)));
                    }

                    // The image is decoded only to read Width and Height, which are in
                    // device-independent units; the returned bytes come straight from the file.
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = inputStream;
                    image.EndInit();
                    if (image.Width > MaxImageUnitSize)
                    {
                        throw new KaluzaException(SheetMessages.LoadImageError(
                            String.Format(CultureInfo.CurrentCulture, Resources.Sheet_ImageTooWideError, MaxImageInchSize)));
                    }
                    if (image.Height > MaxImageUnitSize)
                    {
                        throw new KaluzaException(SheetMessages.LoadImageError(
                            String.Format(CultureInfo.CurrentCulture, Resources.Sheet_ImageTooTallError, MaxImageInchSize)));
                    }

                    int index = 0;
                    int count = 0;
                    int length = (int)inputStream.Length;
                    result = new byte[length];
                    // Rewinds because decoding may have moved the stream position.
                    inputStream.Position = 0;
                    while ((length > 0) && ((count = inputStream.Read(result, index, length)) > 0))
                    {
                        index += count;
                        length -= count;
                    }

                    // EndOfStreamException derives from IOException, so it is caught below and
                    // wrapped like the other read errors.
                    if (length > 0)
                    {
                        throw new EndOfStreamException();
                    }
                }
            }
            catch (IOException exception)
            {
                // Each of the four caught kinds is rewrapped as KaluzaException carrying the
                // original message.
                throw new KaluzaException(SheetMessages.LoadImageError(exception.Message), exception);
            }
            catch (System.Security.SecurityException exception)
            {
                throw new KaluzaException(SheetMessages.LoadImageError(exception.Message), exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                throw new KaluzaException(SheetMessages.LoadImageError(exception.Message), exception);
            }
            catch (NotSupportedException exception)
            {
                throw new KaluzaException(SheetMessages.LoadImageError(exception.Message), exception);
            }
            return result;
        }

        /// <summary>
        /// 获取图像本地保存路径
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>本地保存路径</returns>
        public static string GetFilePath(string filename)
        {
            //判断文件夹是否存在
            if (!Directory.Exists(_TempFoler))
            {
                // Creates the temp folder on first use; the returned path joins it with a forward
                // slash and adds a .jpg extension.
                Directory.CreateDirectory(_TempFoler);
            }
            //保存的路径
            string filepath = _TempFoler + "/" + filename + ".jpg";
            return filepath;
        }

        /// <summary>
        /// 判断当图像的名称
        /// </summary>
        /// <param name="sheetItem">图像对应的节点</param>
        /// <returns>图像的名称</returns>
        public static string GetPlotName(SheetItem sheetItem)
        {
            PlotTitleSettings plotTitle = null;
            // Histogram items feed their single axis and scatter items both axes into the title
            // settings; any other item gets default settings.
            HistogramPlotSheetItem hist = sheetItem as HistogramPlotSheetItem;
            ScatterPlotSheetItem scatter = sheetItem as ScatterPlotSheetItem;
            if (hist != null)
            {
                plotTitle = new PlotTitleSettings(new AxisSettings(hist.Axis));
            }
            else if (scatter != null)
            {
                plotTitle = new PlotTitleSettings(new AxisSettings(scatter.XAxis), new AxisSettings(scatter.YAxis));
            }
            else
            {
                plotTitle = new PlotTitleSettings();
            }
            //用来拼接得到全名
            string defaultname = "";
            try
            {
                // Accept lets the settings visit the item and fill in the dataset, input-gate and
                // title texts read below.
                sheetItem.Accept(plotTitle);
                // Example: dataset text "A", input gate "G1" and title "FL1" give "A G1 FL1"
                // before GetFileSafeString; hidden or empty parts are left out.
                if (plotTitle.IsDataSetDisplayed && !string.IsNullOrEmpty(plotTitle.DataSetText))
                {
                    defaultname += plotTitle.DataSetText + " ";
                }
                if (plotTitle.IsInputGateDisplayed && !string.IsNullOrEmpty(plotTitle.InputGateText))
                {
                    defaultname += plotTitle.InputGateText + " ";
                }
                defaultname += plotTitle.TitleText;
                defaultname = defaultname.GetFileSafeString();
                if (string.IsNullOrEmpty(defaultname))
                {
                    //名称为空时，设定统一的名称
                    defaultname = Resources.Sheet_DefaultImageName;
                }
            }
            catch (NotSupportedException)
            {
                //名称设置出错时，强制设置名称
                defaultname = Resources.Sheet_DefaultImageName;
            }
            return defaultname;
        }

    }

}
