/*
 * Tallies, through the visitor interface, the kinds of sheet items about to be added to a target
 * sheet, then turns the tally into at most one notification. The constructor records the target
 * sheet's kind and seeds a zero count for every item type. Each Visit call then bumps one count
 * and overwrites CanAddToSheet based on the item kind, the target kind or the application type.
 * Reading Message ends accumulation for good: it picks the message once and caches it, and any
 * Visit after that throws, so callers must visit every item before reading Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    internal class AddToSheetMessageAccumulator : ISheetItemVisitor
    {
        /// <summary>
        /// Stays null unless the first read of Message finds a restricted item to report; later
        /// reads return whatever was set then.
        /// </summary>
        private KaluzaMessage _Message;

        public KaluzaMessage Message
        {
            get
            {
                // Only the first read evaluates the counts; clearing the flag here makes later
                // reads return the cached value and makes every Visit throw from now on.
                if (this.Accumulating)
                {
                    this.Accumulating = false;

                    // The non-cytometer check wins over the plot-sheet check: two DateTime items
                    // and one Text item pasted onto a plot sheet outside the cytometer give an
                    // acquisition count of 3, so the acquisition message is built and the
                    // plot-sheet message is never considered.
                    if (AnalysisModel.ApplicationType != ApplicationType.Cytometer && AcquisitionRestrictedItems > 0)
                    {
                        Dictionary<SheetItemType, int> AcquisitionRestrictedItemCounts = new Dictionary<SheetItemType, int>();
                        // Every acquisition-restricted type gets an entry, zero counts included;
                        // the indexer cannot miss because the constructor seeded all enum values.
                        foreach (var Type in AcquisitionRestrictedTypes)
                        {
                            AcquisitionRestrictedItemCounts.Add(Type, this.ItemCounts[Type]);
                        }
                        this._Message = SheetMessages.PasteAnalysisItemInAcquisitionNotification(AcquisitionRestrictedItemCounts);
                    }
                    else
                    {
                        // Reached in the cytometer application or when no acquisition-restricted
                        // item was seen; a cytometer paste of two DateTime items onto a plot sheet
                        // passes (2, 0). On report or compared sheets no message is set here.
                        if (PlotSheetRestrictedItems > 0 && this.TargetSheetType == Common.SheetType.Plot)
                        {
                            this._Message = SheetMessages.PasteReportItemOnPlotSheetNotification(this.ItemCounts[SheetItemType.DateTime], this.ItemCounts[SheetItemType.PageNumber]);
                        }
                    }
                }

                return this._Message;
            }
        }

        /// <summary>
        /// Sums the counts whose key is in the given list; an empty list or no matching visits
        /// gives 0.
        /// </summary>
        private int GetRestrictedCount(IEnumerable<SheetItemType> restrictedTypes)
        {
            return this.ItemCounts.Sum(KVP => restrictedTypes.Contains(KVP.Key) ? KVP.Value : 0);
        }

        public int PlotSheetRestrictedItems
        {
            get { return this.GetRestrictedCount(this.PlotSheetRestrictedTypes); }
        }

        public int AcquisitionRestrictedItems
        {
            get { return this.GetRestrictedCount(this.AcquisitionRestrictedTypes); }
        }

        /// <summary>
        /// Set by every Visit, so after a batch it reflects only the most recently visited item,
        /// not the whole batch.
        /// </summary>
        public bool CanAddToSheet { get; private set; }

        /// <summary>
        /// Holds a key for every SheetItemType value from construction on, so lookups by type need
        /// no presence check.
        /// </summary>
        Dictionary<SheetItemType, int> ItemCounts = new Dictionary<SheetItemType, int>();

        private bool Accumulating = true;

        /// <summary>
        /// Types that trigger the plot-sheet notification; both also appear in the acquisition
        /// list.
        /// </summary>
        private List<SheetItemType> PlotSheetRestrictedTypes = new List<SheetItemType>
            {
                SheetItemType.DateTime,
                SheetItemType.PageNumber
            };

        /// <summary>
        /// Types counted toward the acquisition notification outside the cytometer; CellCycle,
        /// InformationEx, LeveyJenning, Density and Dot are counted by Visit but appear in neither
        /// list, so they never produce a message.
        /// </summary>
        private List<SheetItemType> AcquisitionRestrictedTypes = new List<SheetItemType>
            {
                SheetItemType.Comparison,
                SheetItemType.Contour,
                SheetItemType.DateTime,
                SheetItemType.Image,
                SheetItemType.Information,
                SheetItemType.OverlayHistogram,
                SheetItemType.OverlayDot,
                SheetItemType.OverlayDensity,
                SheetItemType.PageNumber,
                SheetItemType.Radar,
                SheetItemType.Statistics,
                SheetItemType.Text,
                SheetItemType.Tree,
                SheetItemType.CytoSettings
            };

        public AddToSheetMessageAccumulator(SELRODEX.Kaluza.Model.Sheet targetSheet)
        {
            // Any sheet other than the three handled kinds makes construction fail with
            // NotSupportedException.
            if (targetSheet is PlotSheet)
            {
                this.TargetSheetType = Common.SheetType.Plot;
            }
            else
            {
                if (targetSheet is ReportSheet)
                {
                    this.TargetSheetType = Common.SheetType.Report;
                }
                else
                {
                    if (targetSheet is ComparedSheet)
                    {
                        this.TargetSheetType = Common.SheetType.ComparedReport;
                    }
                    else
                    {
                        throw new NotSupportedException("Unrecognized sheet type.");
                    }
                }
            }
   
            // Seeds a zero for each enum member so Visit can increment and Message can read
            // without missing keys.
            foreach (var Value in Enum.GetValues(typeof(SheetItemType)))
            {
                this.ItemCounts.Add((SheetItemType)Value, 0);
            }
        }

        private Common.SheetType TargetSheetType;

        public void Visit(DateTimeSheetItem item)
        {
            // Guard shared by every Visit: once Message has been read, further visits throw
            // InvalidOperationException.
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.DateTime]++;
            // DateTime and page number items may be added only to report sheets, whatever the
            // application type.
            this.CanAddToSheet = this.TargetSheetType == Common.SheetType.Report;
        }
        public void Visit(PageNumberSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.PageNumber]++;
            this.CanAddToSheet = this.TargetSheetType == Common.SheetType.Report;
        }
        public void Visit(CorrelationSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.Comparison]++;
            // This and the other analysis-item visits below allow the add only in the cytometer
            // application.
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }

        public void Visit(CellCyclePlotSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.CellCycle]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }

        public void Visit(ImageSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.Image]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }
        public void Visit(InformationSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.Information]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }
        public void Visit(InformationExSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.InformationEx]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }
        public void Visit(CytoSettingsSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.CytoSettings]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }

        public void Visit(QCSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.LeveyJenning]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }

        public void Visit(OverlaySheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            // Dot and Density map to their own counts; any other graphic type is counted as an
            // overlay histogram.
            if (item.OverlayGraphicType == OverlayGraphicType.Dot)
            {
                this.ItemCounts[SheetItemType.OverlayDot]++;
            }
            else
            {
                if (item.OverlayGraphicType == OverlayGraphicType.Density)
                {
                    this.ItemCounts[SheetItemType.OverlayDensity]++;
                }
                else
                {
                    this.ItemCounts[SheetItemType.OverlayHistogram]++;
                }
            }

            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }
        public void Visit(RadarPlotSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.Radar]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }
        public void Visit(StatisticsSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.Statistics]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }
        public void Visit(TextSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.Text]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }
        public void Visit(TreePlotSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            this.ItemCounts[SheetItemType.Tree]++;
            this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
        }
        public void Visit(HistogramPlotSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            // Histograms are always allowed and are not counted, so they never contribute to a
            // message.
            this.CanAddToSheet = true;
        }

        public void Visit(ScatterPlotSheetItem item)
        {
            if (!this.Accumulating) throw new InvalidOperationException();

            // Contours take precedence over color mode: a contour scatter plot counts only as
            // Contour and is restricted to the cytometer, while density or dot scatter plots are
            // always allowed.
            if (item.ShowContours)
            {
                this.ItemCounts[SheetItemType.Contour]++;
                this.CanAddToSheet = (AnalysisModel.ApplicationType == ApplicationType.Cytometer);
            }
            else
            {
                if(item.ColorMode == ColorMode.Density)
                {
                    this.ItemCounts[SheetItemType.Density]++;
                }
                else
                {
                    this.ItemCounts[SheetItemType.Dot]++;
                }

                this.CanAddToSheet = true;
            }
        }
    }
}
