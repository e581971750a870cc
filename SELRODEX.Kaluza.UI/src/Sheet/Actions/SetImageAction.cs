/*
 * Loads an image file chosen by the user into image items on a sheet as one undoable action.
 * BrowseForImage shows the open dialog, checks the file size and the decoded pixel dimensions,
 * derives a clamped size in inches, and reads the raw file bytes. It then hands those bytes, the
 * path and the size to a new SetImageAction run through model.Execute, so nothing changes if any
 * check or read fails. Execute writes the stored bytes into every ImageSheetItem in the selection
 * and refreshes the sheet's layer values once at the end.
 */
using System;
using System.Linq;
using System.IO;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using SELRODEX.Kaluza.UI.Properties;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
   [Serializable]
   public class SetImageAction : BaseAction
   {
      /// <summary>
      /// Appears only in the too-wide and too-tall messages, while the checks compare against
      /// MaxImageUnitSize; change both together so the message matches the limit enforced.
      /// </summary>
      private const Int32 MaxImageInchSize = 10;
      private const Int32 MaxImageUnitSize = 960;
      /// <summary>
      /// Shown to the user in mebibytes: 144000000 / 1024 / 1024 is about 137.3. It is also well
      /// below Int32.MaxValue, which keeps the (int) cast of the file length in BrowseForImage from
      /// overflowing.
      /// </summary>
      private const Int32 MaxImageFileSize = 144000000;

      /// <summary>
      /// Raw bytes of the file as read from disk, not decoded pixels; held by the action so that
      /// running it again writes the same data.
      /// </summary>
      private Byte[] _ImageData;
      private String _Path;
      private SizeM _Size;

      public SetImageAction(SheetItemSelection selection, Byte[] imageData, String path, SizeM size)
         : base(selection)
      {
         _ImageData = imageData;
         _Path = path;
         _Size = size;
      }

      public override String Description
      {
         get
         {
            return Resources.Sheet_SetImageActionDescription;
         }
      }

      public new SheetItemSelection Selection
      {
         get
         {
            return (SheetItemSelection)base.Selection;
         }
      }

      /// <summary>
      /// Sets the size after writing the data and before constraining the position, so
      /// ConstrainItemPosition works with the new size. Non-image items in the selection are
      /// skipped.
      /// </summary>
      protected override void Execute(IModel model)
      {
         foreach (ImageSheetItem sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<ImageSheetItem>())
         {
            sheetItem.Write(_ImageData);
            sheetItem.LastImportPath = _Path;
            sheetItem.Size = _Size;
            sheetItem.Owner.Sheet.ConstrainItemPosition(sheetItem);
         }

         // Runs once for the whole sheet after all items are updated, rather than once per item.
         SetSheetItemsLayerAction.UpdateLayerValues(Selection.GetSheet(model), model);
      }

      /// <summary>
      /// Throws KaluzaException if the file is too large, too wide, too tall, cannot be decoded, or
      /// cannot be read; in each of those cases no action reaches the model. Cancelling the dialog
      /// returns without doing anything.
      /// </summary>
      public static void BrowseForImage(AnalysisModel model, String lastPath, SheetItemSelection selection)
      {
         // Starts the dialog in the folder of the previously imported file if that file still
         // exists, otherwise in the last folder used for opening files.
         lastPath = File.Exists(lastPath) ? Path.GetDirectoryName(lastPath) : FileDialogUtilities.LastUsedOpenDirectory;
         FileDialogUtilities.Result result = FileDialogUtilities.ShowOpenDialog(Resources.Sheet_OpenImage, FileDialogFilterIndex.CommonGraphic, false, false, lastPath, Resources.Sheet_OpenImageAggregate,
            new List<FileType> { FileType.BMP, FileType.GIF, FileType.JPG, FileType.Icon, FileType.PNG, FileType.TIFF, FileType.WDP });

         if (!result.OK)
         {
            return;
         }

         Byte[] imageData = null;
         SizeM size;
         try
         {
            using (FileStream fileStream = File.Open(result.Paths[0], FileMode.Open, FileAccess.Read))
            {
               // Checked before decoding so that an oversized file is never decoded.
               if (fileStream.Length > MaxImageFileSize)
               {
                  throw new KaluzaException(SheetMessages.LoadImageError(String.Format(CultureInfo.CurrentCulture, Resources.Sheet_ImageTooLargeError, MaxImageFileSize / 1024.0 / 1024.0)));
               }

               // Decode the image to make sure it's valid
               BitmapImage bitmap = new BitmapImage();
               bitmap.BeginInit();
               bitmap.StreamSource = fileStream;
               bitmap.EndInit();

               // Make sure the image isn't too big, or the dpi will be off
               if (bitmap.Width > MaxImageUnitSize)
               {
                  throw new KaluzaException(SheetMessages.LoadImageError(String.Format(CultureInfo.CurrentCulture, Resources.Sheet_ImageTooWideError, MaxImageInchSize)));
               }
               if (bitmap.Height > MaxImageUnitSize)
               {
                  throw new KaluzaException(SheetMessages.LoadImageError(String.Format(CultureInfo.CurrentCulture, Resources.Sheet_ImageTooTallError, MaxImageInchSize)));
               }
               // Each side is clamped between the item's minimum and maximum after conversion to
               // inches; a converted width below MinimumWidth becomes MinimumWidth, and one above
               // MaximumWidth becomes MaximumWidth.
               size = new SizeM(Math.Min(ImageSheetItem.MaximumWidth, Math.Max(ImageSheetItem.MinimumWidth, bitmap.Width.UnitsToInches())),
                  Math.Min(ImageSheetItem.MaximumHeight, Math.Max(ImageSheetItem.MinimumHeight, bitmap.Height.UnitsToInches())));

               int offset = 0;
               int bytesRead = 0;
               // The cast cannot overflow because the file length has already been checked against
               // MaxImageFileSize.
               int bytesLeft = (int)fileStream.Length;
               imageData = new Byte[bytesLeft];
               // Decoding may have moved the stream position, so it is reset to copy the whole
               // file from the first byte.
               fileStream.Position = 0;
               // Read may return fewer bytes than asked for, so the loop continues until all bytes
               // arrive. A zero return means the file ended early; EndOfStreamException is an
               // IOException, so the first catch below wraps it.
               while (bytesLeft > 0)
               {
                  bytesRead = fileStream.Read(imageData, offset, bytesLeft);
                  if (bytesRead == 0)
                  {
                     throw new EndOfStreamException();
                  }
                  offset += bytesRead;
                  bytesLeft -= bytesRead;
               }
            }
         }
         catch (IOException ex)
         {
            throw new KaluzaException(SheetMessages.LoadImageError(ex.Message), ex);
         }
         catch (System.Security.SecurityException ex)
         {
            throw new KaluzaException(SheetMessages.LoadImageError(ex.Message), ex);
         }
         catch (UnauthorizedAccessException ex)
         {
            throw new KaluzaException(SheetMessages.LoadImageError(ex.Message), ex);
         }
         catch (NotSupportedException ex)
         {
            throw new KaluzaException(SheetMessages.LoadImageError(ex.Message), ex);
         }
         // Only the first selected path is used for both the data and the recorded import path.
         model.Execute(new SetImageAction(selection,
            imageData, result.Paths[0], size));
      }
   }
}
