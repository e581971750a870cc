namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// StatisticsVisibleReaders is a static class that contains set of methods to determine the visibility of the 
    /// statistics columns and the column groups to which the columns belongs to
    /// </summary>
    public static class StatisticsVisibleReaders
    {
        /// <summary>
        /// Determines the visibility of the statistics column that displays statistics values
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when statistics columns is to be shown</returns>
        public static bool ShowStatistics(IStatisticsHost host)
        {
            // These columns are always shown, whatever the host's settings and even when there is
            // no host.
            return true;
        }

        /// <summary>
        /// Determines the visibility of the statistics column that displays Gate names
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when Gate column is to be shown</returns>
        public static bool ShowGate(IStatisticsHost host)
        {
            return true;
        }

        /// <summary>
        /// Determines the visibility of the "Count" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "Count" column is to be shown</returns>
        public static bool ShowCount(IStatisticsHost host)
        {
            // From here on, a null host hides the column rather than throwing, so columns can be
            // evaluated before a host exists.
            return host != null && host.ShowCount;
        }

        /// <summary>
        /// Determines the visibility of the "% Total" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "% Total" column is to be shown</returns>
        public static bool ShowPctTotal(IStatisticsHost host)
        {
            return host != null && host.ShowPctTotal;
        }

        /// <summary>
        /// Determines the visibility of the "% Gated" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "% Gated" column is to be shown</returns>
        public static bool ShowPctGated(IStatisticsHost host)
        {
            return host != null && host.ShowPctGated;
        }

        /// <summary>
        /// Determines the visibility of the "% GPT Gated" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "% GPT Gated" column is to be shown</returns>
        public static bool ShowGptPctGated(IStatisticsHost host)
        {
            return host != null && host.ShowGptPctGated;
        }

        /// <summary>
        /// Determines the visibility of the "ABS CNT" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "ABS CNT" column is to be shown</returns>
        public static bool ShowAbsCnt(IStatisticsHost host)
        {
            return host != null && host.ShowAbsCnt;
        }
        
        /// <summary>
        /// Determines the visibility of the "XMedian" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XMedian" column is to be shown</returns>
        public static bool ShowXMedian(IStatisticsHost host)
        {
            return host != null && host.ShowXMedian;
        }

        /// <summary>
        /// Determines the visibility of the "XMedian (Bin)" colum
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XMedian (Bin)" column is to be shown</returns>
        public static bool ShowXMedianBin(IStatisticsHost host)
        {
            return host != null && host.ShowXMedianBin;
        }

        /// <summary>
        /// Determines the visibility of the "XArithmeticMean" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XArithmeticMean" column is to be shown</returns>
        public static bool ShowXArithmeticMean(IStatisticsHost host)
        {
            return host != null && host.ShowXArithmeticMean;
        }

        /// <summary>
        /// Determines the visibility of the "XMode" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XMode" column is to be shown</returns>
        public static bool ShowXMode(IStatisticsHost host)
        {
            return host != null && host.ShowXMode;
        }

        /// <summary>
        /// Determines the visibility of the "XStdDev" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XStdDev" column is to be shown</returns>
        public static bool ShowXStdDev(IStatisticsHost host)
        {
            return host != null && host.ShowXStdDev;
        }

        /// <summary>
        /// Determines the visibility of the "XCv" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XCv" column is to be shown</returns>
        public static bool ShowXCv(IStatisticsHost host)
        {
            return host != null && host.ShowXCv;
        }

        /// <summary>
        /// Determines the visibility of the "XHpcv" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XHpcv" column is to be shown</returns>
        public static bool ShowXHpcv(IStatisticsHost host)
        {
            return host != null && host.ShowXHpcv;
        }

        /// <summary>
        /// Determines the visibility of the "XMin" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XMin" column is to be shown</returns>
        public static bool ShowXMin(IStatisticsHost host)
        {
            return host != null && host.ShowXMin;
        }

        /// <summary>
        /// Determines the visibility of the "XMax" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XMax" column is to be shown</returns>
        public static bool ShowXMax(IStatisticsHost host)
        {
            return host != null && host.ShowXMax;
        }

        /// <summary>
        /// Determines the visibility of the "XGeometricMean" column
        /// </summary>
		/// <param name="host"></param>
        /// <returns>True when "XGeometricMean" column is to be shown</returns>
        public static bool ShowXGeometricMean(IStatisticsHost host)
        {
            return host != null && host.ShowXGeometricMean;
        }



        /// <summary>
        /// Determines the visibility of the "YMedian" column
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YMedian" column is to be shown</returns>
        public static bool ShowYMedian(IStatisticsHost host)
        {
            return host != null && host.ShowYMedian;
        }

        /// <summary>
        /// Determines the visibility of the "YMedian (Bin) colum"
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YMedian (Bin)" column is to be shown</returns>
        public static bool ShowYMedianBin(IStatisticsHost host)
        {
            return host != null && host.ShowYMedianBin;
        }

        /// <summary>
        /// Determines the visibility of the "YArithmeticMean" column
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YArithmeticMean" column is to be shown</returns>
        public static bool ShowYArithmeticMean(IStatisticsHost host)
        {
            return host != null && host.ShowYArithmeticMean;
        }

        /// <summary>
        /// Determines the visibility of the "YMode" column
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YMode" column is to be shown</returns>
        public static bool ShowYMode(IStatisticsHost host)
        {
            return host != null && host.ShowYMode;
        }

        /// <summary>
        /// Determines the visibility of the "YStdDev" column
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YStdDev" column is to be shown</returns>
        public static bool ShowYStdDev(IStatisticsHost host)
        {
            return host != null && host.ShowYStdDev;
        }

        /// <summary>
        /// Determines the visibility of the "YCv" column
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YCv" column is to be shown</returns>
        public static bool ShowYCv(IStatisticsHost host)
        {
            return host != null && host.ShowYCv;
        }

        /// <summary>
        /// Determines the visibility of the "YHpcv" column
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YHpcv" column is to be shown</returns>
        public static bool ShowYHpcv(IStatisticsHost host)
        {
            return host != null && host.ShowYHpcv;
        }

        /// <summary>
        /// Determines the visibility of the "YMin" column
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YMin" column is to be shown</returns>
        public static bool ShowYMin(IStatisticsHost host)
        {
            return host != null && host.ShowYMin;
        }

        /// <summary>
        /// Determines the visibility of the "YMax" column
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YMax" column is to be shown</returns>
        public static bool ShowYMax(IStatisticsHost host)
        {
            return host != null && host.ShowYMax;
        }

        /// <summary>
        /// Determines the visibility of the "YGeometricMean" column
        /// </summary>
        /// <param name="host"></param>
        /// <returns>True when "YGeometricMean" column is to be shown</returns>
        public static bool ShowYGeometricMean(IStatisticsHost host)
        {
            return host != null && host.ShowYGeometricMean;
        }

        
        /// <summary>
        /// Shows the logic column only when there is a host and its ShowLogic setting is on.
        /// </summary>
        public static bool ShowLogic(IStatisticsHost host)
        {
            return host != null &&  host.ShowLogic;
        }

        /// <summary>
        /// Determies the visibility of the column with which it is attached to
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static bool SetTrue(IStatisticsHost host)
        {
            // For columns that must always be visible whatever the host, including a null host.
            return true;
        }

    }
}
