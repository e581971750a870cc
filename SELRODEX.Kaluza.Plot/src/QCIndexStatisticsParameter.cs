using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Parâmetro para execução do Statistics. Encapsula um índice estatistico do tipo parametro.
	/// </summary>
	public class QCIndexStatisticsParameter : PlotItem
	{
		private int _QCWorklistIndex;
		/// <summary>
		/// Encapsula o índice utilizado para ser visualizado no LeveyjenningsPlot.
		/// </summary>
		public int QCWorklistIndex
		{
			get { return _QCWorklistIndex; }
			set { _QCWorklistIndex = value; }
		}

		private LeveyJenningsPlot _LJPlot;
		private double _value;
		private readonly PlotErrorContainer _ErrorContainer;
		private readonly IModel _Model;

		/// <summary>
		/// Construtor da classe.
		/// </summary>
		/// <param name="LJPlot"></param>
		internal QCIndexStatisticsParameter(LeveyJenningsPlot LJPlot, IModel Model)
		{
			_LJPlot = LJPlot;
			_ErrorContainer = new PlotErrorContainer();

			// The plot keeps this object alive through the subscription, and nothing here
			// unsubscribes, so its lifetime follows the plot's.
			_LJPlot.VisibleChanged += PlotVisibleChanged;

			_Model = Model;
		}

		/// <summary>
		/// Valor retornado atual deste índice estatístico.
		/// </summary>
		public double Value {
			get { return _value; }
			set { _value = value; }
		}

		public void ClearErrors() {
			_ErrorContainer.Clear(_LJPlot);
		}

		public void InvalidateData() {
			// Invalidate comes before OnChanged so listeners that react to the change already see
			// the plot marked for redraw.
			_LJPlot.Invalidate();

			_LJPlot.OnChanged();
		}

		public event System.EventHandler VisibleChanged;

		/// <summary>
		/// Re-raises the plot's visibility change with this object as sender, passing the original
		/// event args through unchanged.
		/// </summary>
		private void PlotVisibleChanged(object sender, System.EventArgs e)
		{
			if (VisibleChanged != null)
				VisibleChanged(this, e);
		}
	}
}
