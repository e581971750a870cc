using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.UI.LeveyJennings.Actions
{
    /// <summary>
    /// Helper class to obtain values to be used in Ledger Statistics
    /// </summary>
    class QCDataChangedValuesProxy
    {
        /// <summary>
        /// Gets the Compute Engine protocol.
        /// </summary>
        private readonly IComputeEngineProtocol _Protocol;

        /// <summary>
        /// Flag to indicate if Qc data should be recomputed
        /// </summary>
        private bool _DataChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="QCDataChangedValuesProxy"/> class.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        public QCDataChangedValuesProxy(IComputeEngineProtocol protocol)
        {
            _Protocol = protocol;
        }

        /// <summary>
        /// Returns if Qc Data Compute flag is raised.
        /// If flag is raised, Compute engine should be invoked.
        /// </summary>
        public bool QCDataComputeRequired
        {
            // Every read asks the engine again, so each access starts a blocking round trip.
            get
            {          
                GetValue();
               
                return _DataChanged;
            }
        }


        /// <summary>
        /// Gets the current value of _DataChanged, whenever Compute Engine returns a QCDataSourceChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ComputeEngineQCDataChangedEventArgs" /> instance containing the event data.</param>
        private void GetDataCompleted(object sender, ComputeEngineQCDataChangedEventArgs e)
        {
            _DataChanged = e.DataChanged;
        }

        /// <summary>
        /// Gets the current value of _DataChanged.
        /// The flag is reset by invoking ComputeEngine.GetQCDataChangedFlag.
        /// </summary>
        private void GetValue()
        {
             try
            {
            // Subscribe before asking for the flag so a reply that arrives during the call is not
            // lost; the wait lets the engine finish, so _DataChanged is up to date before the
            // getter reads it.
            _Protocol.QCDataSourceChanged += GetDataCompleted;
            _Protocol.GetQCDataChangedFlag();
            _Protocol.Analysis.Engine.Wait();
            }
           finally
            {
               // The handler is always removed, even after an exception, so repeated reads do not
               // pile up subscriptions.
               _Protocol.QCDataSourceChanged -= GetDataCompleted;
            }
            return;
        }
    }
}
