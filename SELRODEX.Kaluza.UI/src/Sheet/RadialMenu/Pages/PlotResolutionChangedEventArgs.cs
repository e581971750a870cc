/*
 * Event data holding the image size a plot resolution slider changed to, set at construction.
 */
using System;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public class PlotResolutionChangedEventArgs : EventArgs
    {
        public ImageSize NewResolution { get; private set; }

        public PlotResolutionChangedEventArgs(ImageSize newResolution)
        {
            NewResolution = newResolution;
        }
    }
}
