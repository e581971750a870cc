using System.Collections.ObjectModel;

namespace SELRODEX.Kaluza.UI.Common.DragDropUtilities
{
    /// <summary>
    /// Carries dragged gate data: the data set index plus one or more gate names, and an expression
    /// only when a single gate is given.
    /// </summary>
    public class GateDragData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the DataSetIndex.
        /// </summary>
        public int DataSetIndex { get; private set; }

        /// <summary>
        /// Gets or sets the List of Name of the Panels.
        /// </summary>
        public Collection<string> Names { get; private set; }

        /// <summary>
        /// Gets or sets the Expression.
        /// </summary>
        public string Expression { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// intializes  GateDragData, given the index of the dataset and the display names.
        /// </summary>
        /// <param name="dataSetIndex">Specifies the index of dataset, where Gating tree view is laoded.</param>
        /// <param name="names">holds Display name.</param>
        public GateDragData( int dataSetIndex, Collection<string> names )
        {
            DataSetIndex = dataSetIndex;
            // The collection is stored as given, not copied, so later changes by the caller show
            // up here.
            Names = names;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// intializes  GateDragData, given the display name, index of the dataset & expression.
        /// </summary>
        /// <param name="dataSetIndex">Specifies the index of dataset, where Gating tree view is laoded.</param>
        /// <param name="name">holds the string name of the Gate.</param>
        /// <param name="expression">holds the expression string.</param>        
        public GateDragData( int dataSetIndex, string name, string expression )
        {
            DataSetIndex = dataSetIndex;
            Expression = expression;            
            // Wraps the single name so Names holds exactly one entry; Expression stays null in the
            // other constructor.
            Names = new Collection<string>() { name };                     
         }

        #endregion
    }
}
