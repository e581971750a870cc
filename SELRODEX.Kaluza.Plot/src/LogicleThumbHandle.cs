/*
 * Creates a handle with no element; Element stays null, Index 0.
 */
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    public class LogicleThumbHandle : PlotElementHandle
    {
        public LogicleThumbHandle()
        {
        }
    }
}
