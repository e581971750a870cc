namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Parâmetro para execução do hardware index.
	/// </summary>
	public class QCIndexHardWareParameter
	{
		/// <summary>
		/// Encapsula o índice utilizado para ser visualizado no LeveyjenningsPlot.
		/// </summary>
		public int QCWorklistIndex;

		/// <summary>
		/// Kept only as a reference to the owning plot; this class reads nothing from it and its
		/// value is set from outside through Value.
		/// </summary>
		private LeveyJenningsPlot _LJPlot;
		/// <summary>
		/// Construtor da classe.
		/// </summary>
		/// <param name="LJPlot"></param>
		internal QCIndexHardWareParameter(LeveyJenningsPlot LJPlot)
		{
			_LJPlot = LJPlot;
		}

		/// <summary>
		/// Valor retornado atual deste índice estatístico.
		/// </summary>
		public double Value { get; set; }
	}
}
