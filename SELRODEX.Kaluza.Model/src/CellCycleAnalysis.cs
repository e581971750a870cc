/*
 * Finds the G1 and G2 peaks in a 1024-bin histogram and splits it into G1, S and G2 parts through
 * a pipeline that algorithm subclasses complete. CreateAnalysis picks the subclass and orders the
 * constraint bounds. GenerateDNAHistogram then bins raw values or totals a given histogram,
 * optionally smooths it, runs Prepare to fix the peak means, widths and heights, and calls
 * Compute, which subclasses fill in to build the phase arrays. Every stage passes its results
 * through the protected fields, so each stage reads what an earlier one wrote and the call order
 * matters.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Model;
using System.Windows;

namespace SELRODEX.Kaluza.Model
{
    public abstract class CellCycleAnalysis
    {
        public enum Alogrithm
        {
            OrmerodJVWartson,
            PNDean,
            Fox,
            Unknown
        }

        /// <summary>
        /// Raw values are kept here only until MapFrequencyDataWithLineare counts them into
        /// m_FrequencyData.
        /// </summary>
        protected double[] m_RawFrequencyData = null;
        /// <summary>
        /// Working histogram: preallocated with BINNUM zeroed bins for the raw-data path, or
        /// replaced by the caller's array when the data is already binned.
        /// </summary>
        protected double[] m_FrequencyData = new double[CellCycleConst.BINNUM];
        /// <summary>
        /// G1 数据
        /// </summary>
        protected double[] m_G1 = null;
        /// <summary>
        /// S  数据
        /// </summary>
        protected double[] m_S = null;
        /// <summary>
        /// G2 数据
        /// </summary>
        protected double[] m_G2 = null;
        /// <summary>
        /// G1 和 G2 数据
        /// </summary>
        protected double[] m_G1G2 = null;
        /// <summary>
        /// 判断是在Prepare阶段开始平滑
        /// </summary>
        protected bool m_IsSmooth = true;
        /// <summary>
        /// G1细胞数
        /// </summary>
        protected double m_G1EventCount = 0;
        /// <summary>
        /// G2细胞数
        /// </summary>
        protected double m_G2EventCount = 0;
        /// <summary>
        /// S细胞数
        /// </summary>
        protected double m_SEventCount = 0;
        /// <summary>
        /// Peak means and standard deviations are in bin units; the Amp fields hold the histogram
        /// height at the truncated mean.
        /// </summary>
        protected double m_G1Mean = 0;
        protected double m_G1Stdev = 0;
        protected double m_G1Amp = 0;
        protected double m_G2Mean = 0;
        protected double m_G2Stdev = 0;
        protected double m_G2Amp = 0;
        protected double m_UpperLimit = CellCycleConst.BINNUM;
        protected double m_A = 0;
        protected double m_B = 0;
        protected double m_C = 0;
        protected bool m_IsRawData = false;
        protected double m_AllEvents = 0;
        protected double m_Range;
        protected CellCycleConstraints m_Constraints;
        protected double m_LowerLimit = 0;
        protected const double ExperienceG2G1Ratio = 1.9;
        protected const int BINNUM = CellCycleConst.BINNUM;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="data">原始数据</param>
        public CellCycleAnalysis(double[] data, bool isRawData)
        {
            // Pre-binned data must have at least BINNUM entries, because GetSumOfHistogram and
            // some subclass loops run to BINNUM rather than to the array length.
            if (isRawData)
            {
                m_RawFrequencyData = data;
            }
            else
            {
                this.m_FrequencyData = data;
            }
            m_IsRawData = isRawData;
        }

        public double[] G1 { get { return m_G1; } }
        public double[] S { get { return m_S; } }
        public double[] G2 { get { return m_G2; } }
        public double G1Mean { get { return m_G1Mean; } set { m_G1Mean = value; } }
        public double G1Stdev { get { return m_G1Stdev; } set { m_G1Stdev = value; } }
        public double G2Mean { get { return m_G2Mean; } set { m_G2Mean = value; } }
        public double G2Stdev { get { return m_G2Stdev; } set { m_G2Stdev = value; } }
        public double G1EventCount { get { return m_G1EventCount; } }
        public double G2EventCount { get { return m_G2EventCount; } }
        public double SEventCount { get { return m_SEventCount; } }
        public double AllEvent { get { return m_AllEvents; } }
        public double[] HistogramData { get { return m_FrequencyData; } }
        public CellCycleConstraints Constraints { get { return m_Constraints; } set { m_Constraints = value; } }
        /// <summary>
        /// Returns null for Unknown or any unhandled value. Min and max are swapped where reversed,
        /// so G1Min 300 with G1Max 200 becomes 200..300. The passed constraints object is shared,
        /// not copied, so the caller's instance is changed too.
        /// </summary>
        public static CellCycleAnalysis CreateAnalysis(double[] data, CellCycleAnalysis.Alogrithm type, double range, CellCycleConstraints constraints, bool isRawData)
        {
            CellCycleAnalysis analysis = null;
            switch (type)
            {
                case CellCycleAnalysis.Alogrithm.PNDean:
                    analysis = new CellCycleAnalysisDean(data, isRawData);
                    break;
                case CellCycleAnalysis.Alogrithm.OrmerodJVWartson:
                    analysis = new CellCycleOrmerodWartson(data, isRawData);
                    break;
                case CellCycleAnalysis.Alogrithm.Fox:
                    analysis = new CellCycleAnalysisFox(data, isRawData);
                    break;
            }
            if (analysis == null)
            {
                return null;
            }
            analysis.Constraints = constraints;
            var g1min = Math.Min(constraints.G1Min, constraints.G1Max);
            var g1max = Math.Max(constraints.G1Min, constraints.G1Max);
            var g2min = Math.Min(constraints.G2Min, constraints.G2Max);
            var g2max = Math.Max(constraints.G2Min, constraints.G2Max);
            analysis.Constraints.G1Min = g1min;
            analysis.Constraints.G1Max = g1max;
            analysis.Constraints.G2Min = g2min;
            analysis.Constraints.G2Max = g2max;
            return analysis;
        }
        public void SetRange(double range)
        {
            m_Range = range;
        }
        public void SetSmooth(bool isSmooth)
        {
            m_IsSmooth = isSmooth;
        }
        /// <summary>
        /// 判断细胞所处周期
        /// </summary>
        /// <returns></returns>
        public bool GenerateDNAHistogram()
        {
            // The raw path also sets m_AllEvents to the number of raw values, so both branches
            // leave a total event count for ComputeG1Mean's one-percent test.
            if (m_IsRawData)//inputdata为原始数据，需要分配到基.
            {
                MapFrequencyDataWithLineare();
            }
            else
            {
                ComputeAllEventsCount();
            }

            if (this.m_IsSmooth)
            {
                SmoothFrequencyData(ref m_FrequencyData);
            }
            // Prepare must succeed before Compute, because Compute reads the means and standard
            // deviations that Prepare sets.
            bool isDone = Prepare();
            if (!isDone)
            {
                return false;
            }
            // Any exception from Compute or from smoothing the phase arrays is turned into a false
            // result instead of reaching the caller.
            try
            {
                isDone = this.Compute();
                if (isDone)
                {
                    SmoothPhases();
                }
                return isDone;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void SmoothPhases()
        {
            SmoothFrequencyData(ref m_G1);
            SmoothFrequencyData(ref m_G2);
            SmoothFrequencyData(ref m_S);
        }
        /// <summary>
        /// Each step reads the earlier results: the G2 mean search starts from the G1 mean, the G1
        /// width walks from the G1 mean, and the G2 width scales the G1 width by the two means. The
        /// first failure stops the chain.
        /// </summary>
        protected virtual bool Prepare()
        {
            bool success = ComputeG1Mean();
            if (success)
                success = ComputeG2Mean();
            else
                return false;
            if (success)
                success = ComputeG1Stdev();
            else
                return false;
            if (success)
                success = ComputeG2Stdev();
            else
                return false;

            // Means can be fractional (ratio mode), so the height is read at the truncated bin.
            m_G1Amp = m_FrequencyData[(int)m_G1Mean];
            m_G2Amp = m_FrequencyData[(int)m_G2Mean];
            return true;
        }
        /// <summary>
        /// ComputeS runs first because ComputeG1 and ComputeG2 read m_G1G2, which ComputeS fills;
        /// its return value is not checked here.
        /// </summary>
        protected virtual bool Compute()
        {
            ComputeS();
            ComputeG1();
            ComputeG2();
            return true;
        }
        protected abstract void ComputeG1();
        protected abstract void ComputeG2();
        protected abstract bool ComputeS();

        protected virtual bool ComputeG1Mean()
        {
            bool found = false;
            int l = m_FrequencyData.Length;
            int highX = 0;
            int lowX = 0;
            double G1mean = 0;
            double peak = 0;
            if (m_Constraints.Type == ConstraintsType.range)
            {
                // With range constraints, the search covers bins from G1Min up to, but not
                // including, G1Max, clipped to the histogram.
                highX = (int)Math.Max(0d, m_Constraints.G1Min);
                lowX = (int)Math.Min(l, m_Constraints.G1Max);
                found = FoundPeak(highX, lowX, out m_G1Mean);
                return found;
            }
            // Without a G1 range, the tallest bin in the whole histogram is taken first. Then a
            // lower peak is searched between 1/2.5 and 1/1.5 of its position; for a tallest peak
            // at 400 that is bins 160..265.
            found = FoundPeak(highX, l, out peak);
            if (found)
            {
                m_G1Mean = peak;
                G1mean = m_G1Mean;
                int high = Math.Max(0, (int)(G1mean / 2.5));
                int low = Math.Max(0, (int)(G1mean / 1.5));
                double peakOfleft;
                bool founded = FoundPeak(high, low, out peakOfleft);
                // The earlier peak replaces the tallest one only if more than 1% of all events lie
                // in the bins below it. If no earlier peak was found, peakOfleft is 0, the sum is
                // 0 and the tallest peak stays.
                double sum = GetSumOfHistogram((int)peakOfleft, true);
                if ((sum / m_AllEvents) > 0.01)
                {
                    m_G1Mean = peakOfleft;
                    return true;
                }
            }
            return found;
        }
        /// <summary>
        /// Left sums bins [0, index); right sums bins [index, BINNUM).
        /// </summary>
        private double GetSumOfHistogram(int index, bool left)
        {
            int startIndex = 0;
            int endIndex = 0;
            if (left)
            {
                startIndex = 0;
                endIndex = index;
            }
            else
            {
                startIndex = index;
                endIndex = CellCycleConst.BINNUM;
            }
            double sum = 0;
            for (int i = startIndex; i < endIndex; i++)
            {
                sum += this.m_FrequencyData[i];
            }
            return sum;
        }
        /// <summary>
        /// return the start of first peak in this range[start,end)
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool FoundPeak(int start, int end, out double peak)
        {
            double max = 0;
            peak = 0;
            // The strict comparison keeps the first bin when several share the maximum. Because
            // max starts at 0, an empty range or one with no positive bin returns false with peak
            // 0.
            for (; start < end; start++)
            {
                if (max < m_FrequencyData[start])
                {
                    max = this.m_FrequencyData[start];
                    peak = start;
                }
            }
            if (max == 0)
            {
                return false;
            }

            return true;
        }
        protected virtual bool ComputeG1Stdev()
        {
            int l = (int)m_G1Mean;
            // Walks left from the mean to the first bin at or below 60% of the peak height and
            // takes that distance as the width. For example, a peak at 200 of height 100 whose
            // first bin at or below 60 is 185 gives a width of 15. False is returned if the walk
            // passes bin 0.
            double halfPeak = 0.6 * m_FrequencyData[l];  //半高宽为最高值的60%
            while (m_FrequencyData[l] > halfPeak)
            {
                l--;
                if (l < 0)
                    return false;
            }
            m_G1Stdev = m_G1Mean - l;
            return true;
        }
        /// <summary>
        /// 如果出现多个G2峰的情况下，要做相应的处理,本函数是假定G2峰是最大峰的情况下
        /// </summary>
        /// <returns></returns>
        protected virtual bool ComputeG2Mean()
        {
            int mBinMaxIndex = m_FrequencyData.Length - 1;
            // In ratio mode the G2 mean is Ratio times the G1 mean, capped at the last bin; a G1
            // mean of 300 with ratio 2 gives 600.
            if (m_Constraints.Type == ConstraintsType.ratio)
            {
                m_G2Mean = Math.Min(m_Constraints.Ratio * m_G1Mean, mBinMaxIndex);
                return true;
            }

            int len = m_FrequencyData.Length;
            // Without constraints, the search starts at 1.5 times the G1 mean (clamped to the last
            // bin) and runs to the end.
            int start = Math.Min(len - 1, (int)(1.5 * (m_G1Mean)));
            int end = len;
            bool found = true;
            if (m_Constraints.Type == ConstraintsType.range)
            {
                start = (int)Math.Max(0d, m_Constraints.G2Min);
                end = (int)Math.Min(len, m_Constraints.G2Max);
                found = FoundPeak(start, end, out this.m_G2Mean);
                return found;
            }
            // The search result is not checked here, so this path returns true; with no positive
            // bin in the range, m_G2Mean is left at 0.
            FoundPeak(start, end, out this.m_G2Mean);//从1.5*G1Mean到马上的值为一个step，找其中的最大值为G2mean,如果出现多个压线情况，会有问题
            return found;
        }
        protected virtual bool ComputeG2Stdev()
        {
            if (m_Constraints.Type == ConstraintsType.ratio)
            {
                m_G2Stdev = m_Constraints.Ratio * this.m_G1Stdev;
                return true;
            }
            // The G2 width grows in proportion to the mean: G1 at 200 with width 15 and G2 at 400
            // gives 400 / 200 × 15 = 30.
            m_G2Stdev = m_G2Mean / m_G1Mean * m_G1Stdev;
            return true;
        }

        /// <summary>
        /// This Method is to Map the Row data to the Base
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected bool MapFrequencyDataWithLineare()
        {
            if (m_RawFrequencyData == null || m_RawFrequencyData.Length == 0)
            {
                return false;
            }
            double MaxData = m_RawFrequencyData[0];
            double MinData = m_RawFrequencyData[0];
            int i;
            for (i = 0; i < m_RawFrequencyData.Length; i++)
            {
                if (MaxData < m_RawFrequencyData[i])
                {
                    MaxData = m_RawFrequencyData[i];
                }
                if (MinData > m_RawFrequencyData[i])
                {
                    MinData = m_RawFrequencyData[i];
                }
            }

            if (m_Range <= 0)
            {
                return false;
            }

            // Linear scale that maps values from 0 to m_Range onto bins 0 to BINNUM. With a range
            // of 2048, a value of 1000 falls in bin 500, 3000 is clamped to the last bin, and
            // negative values land in bin 0.
            double a = CellCycleConst.BINNUM / (m_Range);
            double b = 0;

            for (i = 0; i < m_RawFrequencyData.Length; i++)
            {
                int index = (int)(a * m_RawFrequencyData[i] + b);
                index = index < 0 ? 0 : index;
                index = index > 1023 ? 1023 : index;
                m_FrequencyData[index]++;
            }
            // Every raw value is counted once, clamped values included.
            this.m_AllEvents = m_RawFrequencyData.Length;
            return true;
        }

        protected void ComputeAllEventsCount()
        {
            // Adds to m_AllEvents rather than resetting it.
            for (int i = 0; i < m_FrequencyData.Length; i++)
            {
                this.m_AllEvents += m_FrequencyData[i];
            }
        }

        /// <summary>
        /// The smoother works on the array passed by reference, so it may replace the caller's
        /// array.
        /// </summary>
        protected void SmoothFrequencyData(ref double[] FrequencyData)
        {//平滑FrequencyData
            CellCycleSmoother smoother = new CellCycleSmoother();
            smoother.Smooth(ref FrequencyData);
        }

        /// <summary>
        /// Counts the whole steps from `from` taken while still below `to`: from 2.5 to 5 gives
        /// 2.5, 3.5 and 4.5, so the count is 3. A negative bound gives 0.
        /// </summary>
        protected int GetEventsInterval(double from, double to)
        {
            int count = 0;
            if (from < 0 || to < 0) { return count; }
            for (double i = from; i < to; i++)
                count++;
            return count;
        }
    }
}
