/*
 * Marks each cell present at construction as a header cell. It also overrides the value and
 * row-property refresh hooks with empty bodies, so calls to them change nothing in this row.
 */
using System.Resources;
using System.Xml.Serialization;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// A StatisticsRow which contains header information.
    /// </summary>
    public class HeaderStatisticsRow : StatisticsRow
    {
        #region Constructors

        public HeaderStatisticsRow(IStatisticsHost host) : base(host)
        {
            foreach (StatisticsCell statisticsCell in Cells)
            {
                statisticsCell.IsHeader = true;
            }
        }

        #endregion

        #region Methods

        public override void UpdateValues()
        {
        }

        internal override void UpdateRowProperties()
        {
        }

        #endregion
    }
}
