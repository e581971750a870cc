using System.Windows;

namespace SELRODEX.Kaluza.AutoClustering
{
	/// <summary>
	/// A separable recursive Gaussian filter is run along X and then Y, each forward and backward.
	/// Results are truncated back to int.
	/// </summary>
	class Cluster2DSmoother : SmootherBase
	{
		int m_numBinsX;
		int m_numBinsY;

		public Cluster2DSmoother(double sigma)
		{
			m_sigma = sigma;
		}

		public void Execute(int[,] bins)
		{
			m_numBinsX = bins.GetLength(0);
			m_numBinsY = bins.GetLength(1);

			if (m_numBinsX < 3 || m_numBinsY < 3)
				return;

			double[,] doubleBins = new double[m_numBinsX, m_numBinsY];

			// The filters read the first three and last three entries, so each axis needs at least
			// three bins.
			for (int j = m_numBinsX - 1; j >= 0; j--)
				for (int k = m_numBinsY - 1; k >= 0; k--)
					doubleBins[j, k] = bins[j, k];

			FilterForXAxis(doubleBins);
			FilterForYAxis(doubleBins);

			for (int j = m_numBinsX - 1; j >= 0; j--)
				for (int k = m_numBinsY - 1; k >= 0; k--)
					bins[j, k] = (int)doubleBins[j, k];
		}

		//smooth raw bins to get rid of noise
		void FilterForXAxis(double[,] doubleBins)
		{
			// Create an extra temporary array with the same number of elements as one row in the input
			double[] tempArray = new double[m_numBinsX];

			double coef = CalculateCoef(m_sigma);

			// Calculate the filter coeffs (templates) and the fraction of the filter mask on each side of the centre bin: the core.
			double[] templateArray = CalcTemplateArray(coef);
			double core = CalcCore(templateArray);

			for (int i = 0; i < m_numBinsY; i++)
			{
				// Filter along the row
				ForwardFilterForXAxis(doubleBins, i, templateArray, core, tempArray);
				BackwardFilterForXAxis(doubleBins, i, templateArray, core, tempArray);
			}
		}

		void FilterForYAxis(double[,] doubleBins)
		{
			// Create an extra temporary array with the same number of elements as one row in the input
			double[] tempArray = new double[m_numBinsY];

			double coef = CalculateCoef(m_sigma);

			// Calculate the filter coeffs (templates) and the fraction of the filter mask on each side of the centre bin: the core.
			double[] templateArray = CalcTemplateArray(coef);
			double core = CalcCore(templateArray);

			for (int i = 0; i < m_numBinsX; i++)
			{
				// Filter along the y axis
				ForwardFilterForYAxis(doubleBins, i, templateArray, core, tempArray);
				BackwardFilterForYAxis(doubleBins, i, templateArray, core, tempArray);
			}
		}

		/// <summary>
		/// Filter along the row except handle the beginning and the end points
		/// </summary>
		/// <param name="doubleBins">Input and output</param>
		/// <param name="index">Row index of the input</param>
		/// <param name="templateArray">The filter mask</param>
		/// <param name="core">Specify which point in the filter is on the core of the filter</param>
		/// <param name="midBins">Temporary results used and returned</param>
		void ForwardFilterForXAxis(double[,] doubleBins, int index, double[] templateArray, double core, double[] midBins)
		{
			midBins[0] = core * doubleBins[0, index];
			// These are recursive start-up terms. Only the taps already computed are used at the
			// left edge.
			midBins[1] = core * doubleBins[1, index] + templateArray[1] * midBins[0] / templateArray[0];
			midBins[2] = core * doubleBins[2, index] + (templateArray[1] * midBins[1] + templateArray[2] * midBins[0]) / templateArray[0];

			for (int i = 3; i < doubleBins.GetLength(0); i++)
			{
				midBins[i] = 0.0;

				for (int j = 1; j <= 3; j++)
				{
					midBins[i] = midBins[i] + templateArray[j] * midBins[i - j];
				}

				midBins[i] = core * doubleBins[i, index] + midBins[i] / templateArray[0];
			}
		}

		void BackwardFilterForXAxis(double[,] doubleBins, int index, double[] templateArray, double core, double[] midBins)
		{
			doubleBins[doubleBins.GetLength(0) - 1, index] = core * midBins[doubleBins.GetLength(0) - 1];

			doubleBins[doubleBins.GetLength(0) - 2, index] = core * midBins[doubleBins.GetLength(0) - 2] +
				templateArray[1] * doubleBins[doubleBins.GetLength(0) - 1, index] / templateArray[0];

			doubleBins[doubleBins.GetLength(0) - 3, index] = core * midBins[doubleBins.GetLength(0) - 3] +
				(templateArray[1] * doubleBins[doubleBins.GetLength(0) - 2, index] + templateArray[2] * doubleBins[doubleBins.GetLength(0) - 1, index]) / templateArray[0];

			for (int i = doubleBins.GetLength(0) - 4; i >= 0; i--)
			{
				double tempVal = 0.0;

				for (int j = 1; j <= 3; j++)
				{
					tempVal = tempVal + templateArray[j] * doubleBins[i + j, index];
				}

				doubleBins[i, index] = core * midBins[i] + tempVal / templateArray[0];
			}
		}

		void ForwardFilterForYAxis(double[,] doubleBins, int index, double[] templateArray, double core, double[] midBins)
		{
			midBins[0] = core * doubleBins[index, 0];
			midBins[1] = core * doubleBins[index, 1] + templateArray[1] * midBins[0] / templateArray[0];
			midBins[2] = core * doubleBins[index, 2] + (templateArray[1] * midBins[1] + templateArray[2] * midBins[0]) / templateArray[0];

			// Bound by GetLength(1), so each full column along Y is filtered.
			for (int i = 3; i < doubleBins.GetLength(1); i++)
			{
				midBins[i] = 0.0;

				for (int j = 1; j <= 3; j++)
				{
					midBins[i] = midBins[i] + templateArray[j] * midBins[i - j];
				}

				midBins[i] = core * doubleBins[index, i] + midBins[i] / templateArray[0];
			}
		}


		void BackwardFilterForYAxis(double[,] doubleBins, int index, double[] templateArray, double core, double[] midBins)
		{
			doubleBins[index, doubleBins.GetLength(1) - 1] = core * midBins[doubleBins.GetLength(1) - 1];

			doubleBins[index, doubleBins.GetLength(1) - 2] = core * midBins[doubleBins.GetLength(1) - 2] +
				templateArray[1] * doubleBins[index, doubleBins.GetLength(1) - 1] / templateArray[0];

			doubleBins[index, doubleBins.GetLength(1) - 3] = core * midBins[doubleBins.GetLength(1) - 3] +
				(templateArray[1] * doubleBins[index, doubleBins.GetLength(1) - 2] +
				templateArray[2] * doubleBins[index, doubleBins.GetLength(1) - 1]) / templateArray[0];

			for (int i = doubleBins.GetLength(1) - 4; i >= 0; i--)
			{
				double tempVal = 0.0;

				for (int j = 1; j <= 3; j++)
				{
					tempVal = tempVal + templateArray[j] * doubleBins[index, i + j];
				}

				doubleBins[index, i] = core * midBins[i] + tempVal / templateArray[0];
			}
		}
	}
}
