/*
 * Handle built without element, type or index; Element stays null.
 */
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    public class SliderThumbHandle : PlotElementHandle
    {
        public SliderThumbHandle()
        {
        }
    }
}
