using System;
using System.Drawing;
using System.Windows;
using Microsoft.Win32;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Utilities
{
    public static class AvatarUtils
    {
        /// <summary>
        /// Lets the user pick a picture file and returns it as BMP bytes, or null when the dialog
        /// is cancelled or the file is not a picture (the user is told so).
        /// </summary>
        public static byte[] ChangeAvatar(ICFRViewInteractions viewInteraction)
        {
            var dialog = new OpenFileDialog { Filter = "*.bmp;*.jpg;*.jpeg;*.png;*.gif|*.bmp;*.jpg;*.jpeg;*.png;*.gif" };
            if (dialog.ShowDialog() != true)
            {
                return null;
            }

            try
            {
                using (Image image = Image.FromFile(dialog.FileName))
                {
                    return ByteArrayImageConverter.ToByteArray(image);
                }
            }
            catch (Exception)
            {
                viewInteraction.ShowMessageBox(Resources.InvalidAvatarImage, Resources.Confirm_Dialog_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
        }
    }
}
