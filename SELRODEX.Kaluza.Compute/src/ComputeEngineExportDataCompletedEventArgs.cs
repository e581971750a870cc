using System;

namespace SELRODEX.Kaluza.Compute
{
    public class ComputeEngineExportDataCompletedEventArgs : EventArgs
    {
        private readonly bool _Result;
        private readonly object _Tag;

        internal ComputeEngineExportDataCompletedEventArgs(bool result, object tag)
        {
            _Result = result;
            _Tag = tag;
        }

        /// <summary>
        /// False when the export failed or the exporter stopped it.
        /// </summary>
        public bool Result
        {
            get { return _Result; }
        }

        public object Tag
        {
            get { return _Tag; }
        }
    }
}
