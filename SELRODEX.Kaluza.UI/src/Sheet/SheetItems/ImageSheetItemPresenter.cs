/*
 * Supplies an image sheet item's view with its fit style, last import path and decoded bitmap.
 * Each model update copies the fit style and import path. The image bytes are decoded again only
 * when the model's Revision differs from the one last decoded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Media.Imaging;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    public class ImageSheetItemPresenter : BaseSheetItemPresenter
    {
        /// <summary>
        /// Revision that Image was built from. It is null until the first update, so the first
        /// update always decodes.
        /// </summary>
        private int? Revision;

        #region Construction
        public ImageSheetItemPresenter( ISheetItemHost host, SheetItemNode node )
            : base( host, node )
        {
        } // ctor
        #endregion // Construction

        #region Internal Properties
        internal FitStyle Fit
        {
            get;
            private set;
        }
        internal BitmapImage Image
        {
            get;
            private set;
        }
        internal string LastImportPath
        {
            get;
            private set;
        }
        #endregion // Internal Properties

        #region Protected Methods
        protected internal override BaseSheetItemView CreateView()
        {
            return new ImageSheetItemView();
        } // CreateView()

        /// <summary>
        /// Throws InvalidOperationException when the node's item is not an ImageSheetItem.
        /// </summary>
        protected override void UpdatePropertiesFromModel()
        {
            var imageSheetItem = Node.Item as ImageSheetItem;
            if( imageSheetItem == null )
                throw new InvalidOperationException();

            Fit = imageSheetItem.FitStyle;
            LastImportPath = imageSheetItem.LastImportPath;

            // For example, with a cached 3 and a model at 3, decoding is skipped; with the model
            // at 4, the bitmap is rebuilt and 4 is cached.
            if( !Revision.HasValue || (Revision.Value != imageSheetItem.Revision) )
            {
                if( imageSheetItem.Length > 0 )
                {
                    var data = new byte[imageSheetItem.Length];
                    imageSheetItem.Rewind();
                    imageSheetItem.Read( data );

                    using( var strm = new MemoryStream( data, false ) )
                    {
                        Image = new BitmapImage();
                        Image.BeginInit();
                        // OnLoad decodes the whole image during EndInit, so the bitmap stays
                        // usable after the using block disposes the stream.
                        Image.CacheOption = BitmapCacheOption.OnLoad;
                        Image.StreamSource = strm;
                        Image.EndInit();
                    }
                }
                else
                {
                    // A zero-length item clears the image. The revision is still recorded, so the
                    // empty state is not re-read until the revision changes.
                    Image = null;
                }

                Revision = imageSheetItem.Revision;
            }

            // The base update runs after Fit, LastImportPath and Image are set.
            base.UpdatePropertiesFromModel();
        } // UpdatePropertiesFromModel()
        #endregion // Protected Methods
    } // class ImageSheetItemPresenter
} // namespace
