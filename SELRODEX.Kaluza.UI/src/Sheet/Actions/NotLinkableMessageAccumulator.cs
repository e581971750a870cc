/*
 * Counts, by item kind, the sheet items passed to it through its Visit overloads, then turns those
 * counts into one notification when Message is first read. Correlation, histogram, overlay, radar,
 * scatter and tree plot items only pass the state check and add nothing, while each other kind
 * bumps its own counter. Reading Message ends accumulation for good, so every item must be visited
 * before the first read, and any Visit after that throws InvalidOperationException. The message
 * built on that first read is cached and returned unchanged on later reads.
 */
namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.Core;

    /// <summary>
    /// A class that visits all sheet items that are linked and produces a message
    /// that describes how many and which items are linked.
    /// </summary>
    internal class NotLinkableMessageAccumulator : ISheetItemVisitor
    {
        /// <summary>
        /// One counter per counted item kind; each starts at zero and only its matching Visit
        /// overload increments it.
        /// </summary>
        private int DateTimeItemCount = 0;
        private int ImageItemCount = 0;
        private int InformationItemCount = 0;
        private int InformationExItemCount = 0;
        private int PageNumberItemCount = 0;
        private int StatisticsItemCount = 0;
        private int TextSheetItemCount = 0;
        private int CytoSettingsSheetItemCount = 0;
        private int CellCyclePlotSheetItemCount = 0;
        private int QCSheetItemCount = 0;

        /// <summary>
        /// Sum of the eight counters that the notification reports; for example, visiting two text
        /// items and one image item gives 3.
        /// </summary>
        public int NonLinkableItems
        {
            get {
                return DateTimeItemCount + ImageItemCount + InformationItemCount + InformationExItemCount +
                    PageNumberItemCount + StatisticsItemCount + TextSheetItemCount + CellCyclePlotSheetItemCount;
            }
        }

        /// <summary>
        /// The message that describes how many sheet items were visited,
        /// including sheet items that are not among the selected sheet items.
        /// </summary>
        private KaluzaMessage _Message;

        /// <summary>
        /// Gets the message that describes the sheet items that were visited.
        /// </summary>
        public KaluzaMessage Message
        {
            get
            {
                // The first read flips the state, so the message is built once from the final
                // counts and later reads skip straight to the cached value.
                if (Accumulating)
                {
                    Accumulating = false;

                    // With a zero total no message is built and _Message keeps its default, so
                    // Message returns null.
                    if (this.NonLinkableItems > 0)
                    {
                        _Message = SheetMessages.NotLinkableItemNotification(DateTimeItemCount, ImageItemCount, InformationItemCount,
                            InformationExItemCount, PageNumberItemCount, StatisticsItemCount, TextSheetItemCount, CellCyclePlotSheetItemCount);
                    }
                }
                return _Message;
            }
        }

        /// <summary>
        /// True until Message is first read; every Visit checks it to refuse items that arrive
        /// after the counts have been consumed.
        /// </summary>
        private bool Accumulating = true;

        /// <summary>
        /// This overload and the other plot overloads only enforce the state check; the item adds
        /// nothing to any count or to the total.
        /// </summary>
        public void Visit(CorrelationSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
        }

        public void Visit(HistogramPlotSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
        }

        public void Visit(InformationExSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            InformationExItemCount++;
        }

        public void Visit(OverlaySheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
        }

        public void Visit(RadarPlotSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
        }

        public void Visit(ScatterPlotSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
        }

        public void Visit(TreePlotSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
        }

        public void Visit(DateTimeSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            DateTimeItemCount++;
        }

        public void Visit(QCSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            QCSheetItemCount++;
        }

        public void Visit(ImageSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            ImageItemCount++;
        }

        public void Visit(CytoSettingsSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            CytoSettingsSheetItemCount++;
        }

        public void Visit(InformationSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            InformationItemCount++;
        }

        public void Visit(PageNumberSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            PageNumberItemCount++;
        }

        public void Visit(StatisticsSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            StatisticsItemCount++;
        }

        public void Visit(TextSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            TextSheetItemCount++;
        }

        /// <summary>
        /// As with the other counted kinds, this throws once Message has been read and otherwise
        /// adds one to its own counter.
        /// </summary>
        public void Visit(CellCyclePlotSheetItem item)
        {
            if (!Accumulating)
            {
                throw new System.InvalidOperationException();
            }
            CellCyclePlotSheetItemCount++;
        }
    }
}
