namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Decodes a packed 32-bit sort-decision word.
    /// </summary>
    public class SortDecisionParam
    {
        /// <summary>
        /// 63 is a 6-bit mask for the two media fields.
        /// </summary>
        private const uint uMaxSortIndex = 63;

        /*
            Initial and Final sort decisions are stored in bits 0-7 and 8-15.
        */
        private uint m_pValue;

        /*
            Decision Flag stores a 4-bit flag starting at bit 16.
        */
        private uint iInitialSortDecision;
        private uint iFinalSortDecision;
        private uint uFlags;

        /*
            Sorting Media stores a pair of 6-bit Sorting Media codes starting
            at bit 20.
        */

        private uint uSortMediaX;


        public uint USDValue
        {
            get { return m_pValue; }
            set { m_pValue = value; }
        }

        public SortDecisionParam(uint pnValue)
        {
            m_pValue = pnValue;
        }

        ~SortDecisionParam()
        {

        }

        public void Clear()
        {
            m_pValue = 0;
        }

        public uint GetValue()
        {
            return m_pValue;
        }

        public void SetValue(uint nValue)
        {
            m_pValue = nValue;
        }

        public uint GetInitialSortDec()
        {
            return m_pValue & 0x000000FF;
        }

        public uint GetFinalSortDec()
        {
            // Example: 0x00123456 gives initial 0x56, final 0x34 and flag 0x2.
            return (m_pValue & 0x0000FF00) >> 8;
        }

        public uint GetDecFlag()
        {
            return (m_pValue >> 16) & 0x0F;
        }

        public uint GetSortMediaX()
        {
            // The X field is bits 20 to 25 and the Y field is bits 26 to 31, so Y uses the top
            // bits.
            return (m_pValue >> 20) & uMaxSortIndex;
        }

        public uint GetSortMediaY()
        {
            return (m_pValue >> 26) & uMaxSortIndex;
        }
    }
}
