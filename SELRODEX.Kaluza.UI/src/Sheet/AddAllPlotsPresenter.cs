/*
 * Backs the dialog that adds a full set of plots to a sheet. Its option properties have no fields
 * of their own: each reads and writes a user setting, checks the value, and raises a
 * PropertyChanged whose empty name tells bindings to re-read everything. The constructor builds
 * fixed choice lists for the view's selectors. Setting CurrentEntry rebuilds the detector-name
 * list and may close the open view, with the detector setters ignoring writes while that runs. The
 * restore methods copy default settings back through the same setters, so the same checks apply to
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet
{
    public class AddAllPlotsPresenter : BasePresenter, INotifyPropertyChanged
    {
        /// <summary>
        /// True only while the CurrentEntry setter runs. The X and Y detector setters ignore writes
        /// while it is set, so values pushed back during the rebuild of the detector list do not
        /// replace the stored detector names.
        /// </summary>
        private bool Updating = false;
        /// <summary>
        /// Starts as Guid.Empty and is assigned only inside the entry-switch branch of the
        /// CurrentEntry setter, where it is compared against the incoming entry's UniqueId.
        /// </summary>
        private Guid CurrentEntryUniqueID;

        /// <summary>
        /// One instance for the presenter's lifetime, exposed through Detectors. It is cleared and
        /// refilled in place, never replaced, so anything bound to it sees the changes as
        /// collection events.
        /// </summary>
        private ObservableCollection<string> _Detectors = new ObservableCollection<string>();
        private WorklistEntry _CurrentEntry;
        private List<EnumDescriptionWrapper> _GatingGateTypes = new List<EnumDescriptionWrapper>();
        private List<EnumDescriptionWrapper> _BivariateGateTypes = new List<EnumDescriptionWrapper>();
        private List<EnumDescriptionWrapper> _PlotTypes = new List<EnumDescriptionWrapper>();
        private List<EnumDescriptionWrapper> _Transforms = new List<EnumDescriptionWrapper>();

        public AddAllPlotsPresenter()
            : base()
        {
            // These are exactly the four gate types that the BivariateGateType setter accepts.
            _BivariateGateTypes.Add(new EnumDescriptionWrapper(PlotItemType.QuadGate, Properties.Resources.Sheet_QuadrantTool));
            _BivariateGateTypes.Add(new EnumDescriptionWrapper(PlotItemType.HingedQuadGate, Properties.Resources.Sheet_HQuadTool));
            _BivariateGateTypes.Add(new EnumDescriptionWrapper(PlotItemType.EllipticalGate, Properties.Resources.Sheet_EllipseTool));
            _BivariateGateTypes.Add(new EnumDescriptionWrapper(PlotItemType.RectangularGate, Properties.Resources.Sheet_RectangleTool));

            // Only ellipse and rectangle are offered here, matching the two cases the
            // GatingPlotGateType setter accepts.
            _GatingGateTypes.Add(new EnumDescriptionWrapper(PlotItemType.EllipticalGate, Properties.Resources.Sheet_EllipseTool));
            _GatingGateTypes.Add(new EnumDescriptionWrapper(PlotItemType.RectangularGate, Properties.Resources.Sheet_RectangleTool));

            _PlotTypes.Add(new EnumDescriptionWrapper(SheetItemType.Dot, Properties.Resources.Sheet_AddDot));
            _PlotTypes.Add(new EnumDescriptionWrapper(SheetItemType.Density, Properties.Resources.Sheet_AddDensity));

            // Contour is listed only outside acquisition. The plot-type setters still accept
            // Contour, so a stored Contour value is kept even when it is not offered in this list.
            if (!ApplicationState.CurrentState.IsAcquisition)
            {
                _PlotTypes.Add(new EnumDescriptionWrapper(SheetItemType.Contour, Properties.Resources.Sheet_AddContour));
            }

            // Scale.Unknown is left out because every Scale setter here throws on it.
            _Transforms.Add(new EnumDescriptionWrapper(Scale.Linear, Properties.Resources.EnumLabel_TransformationType_Linear));
            _Transforms.Add(new EnumDescriptionWrapper(Scale.Log, Properties.Resources.EnumLabel_TransformationType_Log));
            _Transforms.Add(new EnumDescriptionWrapper(Scale.Logicle, Properties.Resources.EnumLabel_TransformationType_Logicle));
        }

        public WorklistEntry CurrentEntry
        {
            get
            {
                return _CurrentEntry;
            }
            set
            {
                // The finally block resets Updating even if closing the view or reading the
                // protocols throws, so the detector setters are not left blocked.
                try
                {
                    Updating = true;

                    // The view is closed only when both the old and new entries are non-null and
                    // the new UniqueId differs from the recorded one. Assigning from null, or
                    // assigning null, neither closes the view nor records an ID. The casts throw
                    // InvalidCastException if View is not an AddAllPlotsView.
                    if ((value != null) && (_CurrentEntry != null) && (CurrentEntryUniqueID != value.UniqueId))
                    {
                        // close view if necessary
                        if (((AddAllPlotsView)this.View).IsVisible)
                        {
                            ((AddAllPlotsView)this.View).Close();
                        }
                        CurrentEntryUniqueID = value.UniqueId;
                    }

                    _CurrentEntry = value;
                    // The list is cleared even when value is null, so a null entry leaves
                    // Detectors empty.
                    _Detectors.Clear();

                    if (_CurrentEntry != null)
                    {
                        // An entry with no children uses its own protocol's detectors. Otherwise
                        // only the children's protocols are read and their detectors are
                        // concatenated. For example, two children each with FSC and SSC give FSC,
                        // SSC, FSC, SSC.
                        var detectors = _CurrentEntry.Children.Count == 0 ? _CurrentEntry.Protocol.Detectors : _CurrentEntry.Children.SelectMany(wle => wle.Protocol.Detectors);
                        // Distinct uses the detector objects' own equality, which need not compare
                        // by name. The name check below removes duplicates by name in either case.
                        detectors = detectors.Distinct();

                        foreach (var det in detectors)
                        {
                            // Keeps the first occurrence of each name in source order, so the
                            // example above yields FSC, SSC.
                            if (!_Detectors.Contains(det.Name))
                            {
                                _Detectors.Add(det.Name);
                            }
                        }
                    }

                    // Raised while Updating is still true, so bindings that react to the new list
                    // cannot overwrite the stored detectors.
                    OnChanged();
                }
                finally
                {
                    Updating = false;
                }
            }
        }

        // Actions

        public void RestoreAllDefaults()
        {
            // Each line goes through the property setter. If a stored default fails a setter's
            // check, ArgumentOutOfRangeException stops the remaining lines, and the ones already
            // applied stay. Each changed value raises its own notification.
            BivariateGateType = Properties.Settings.Default.Default_Options_BivariateGateType;
            BivariatePlotType = Properties.Settings.Default.Default_Options_BivariatePlotType;
            GatingPlotGateType = Properties.Settings.Default.Default_Options_GatingPlotGateType;
            GatingPlotType = Properties.Settings.Default.Default_Options_GatingPlotType;
            GatingPlotXDetector = Properties.Settings.Default.Default_Options_GatingPlotXDetector;
            GatingPlotXTransformation = Properties.Settings.Default.Default_Options_GatingPlotXScale;
            GatingPlotYDetector = Properties.Settings.Default.Default_Options_GatingPlotYDetector;
            GatingPlotYTransformation = Properties.Settings.Default.Default_Options_GatingPlotYScale;
            IncludeBivariate = Properties.Settings.Default.Default_Options_IncludeBivariate;
            IncludeBivariateGates = Properties.Settings.Default.Default_Options_IncludeBivariateGates;
            IncludeGatingPlot = Properties.Settings.Default.Default_Options_IncludeGatingPlot;
            IncludeHistograms = Properties.Settings.Default.Default_Options_IncludeHistograms;
            IncludeDividerGate = Properties.Settings.Default.Default_Options_IncludeDividerGate;
            PlotResolution = Properties.Settings.Default.Default_Options_PlotResolution;
            PlotTransformation = Properties.Settings.Default.Default_Options_PlotScale;
        }

        public void RestoreXDetector()
        {
            // The explicit OnChanged below makes bindings re-read the value even when the setter
            // found no change, for instance when the stored name already equals the default but
            // the box was left blank.
            GatingPlotXDetector = Properties.Settings.Default.Default_Options_GatingPlotXDetector;
            OnChanged();
        }

        public void RestoreYDetector()
        {
            // Same as RestoreXDetector, for the Y detector.
            GatingPlotYDetector = Properties.Settings.Default.Default_Options_GatingPlotYDetector;
            OnChanged();
        }

        // For View
        // Settings

        public bool IncludeGatingPlot
        {
            get
            {
                // The value lives in the settings object, not in the presenter, so it is shared by
                // every instance of this presenter and persists once the view saves the settings.
                return Properties.Settings.Default.User_Options_IncludeGatingPlot;
            }
            set
            {
                // The change check prevents a notification when the bound control writes back the
                // same value.
                if (Properties.Settings.Default.User_Options_IncludeGatingPlot != value)
                {
                    Properties.Settings.Default.User_Options_IncludeGatingPlot = value;
                    OnChanged();
                }
            }
        }

        public SheetItemType GatingPlotType
        {
            get
            {
                return Properties.Settings.Default.User_Options_GatingPlotType;
            }
            set
            {
                // Contour is accepted here even when the PlotTypes list omits it during
                // acquisition. Any other SheetItemType throws before the setting is touched.
                if ((value != SheetItemType.Contour) && (value != SheetItemType.Density) && (value != SheetItemType.Dot))
                {
                    throw new ArgumentOutOfRangeException("value", "Gating plot must be density, contour, or dot");
                }

                if (Properties.Settings.Default.User_Options_GatingPlotType != value)
                {
                    Properties.Settings.Default.User_Options_GatingPlotType = value;
                    OnChanged();
                }
            }
        }

        public string GatingPlotXDetector
        {
            get
            {
                return Properties.Settings.Default.User_Options_GatingPlotXDetector;
            }
            set
            {
                // Any string is stored, including empty or a name not present in Detectors. Writes
                // are dropped while Updating is set.
                if (!Updating && Properties.Settings.Default.User_Options_GatingPlotXDetector != value)
                {
                    Properties.Settings.Default.User_Options_GatingPlotXDetector = value;
                    OnChanged();
                }
            }
        }

        public string GatingPlotYDetector
        {
            get
            {
                return Properties.Settings.Default.User_Options_GatingPlotYDetector;
            }
            set
            {
                // Same rules as the X detector: any string is stored, and writes are dropped while
                // Updating is set.
                if (!Updating && Properties.Settings.Default.User_Options_GatingPlotYDetector != value)
                {
                    Properties.Settings.Default.User_Options_GatingPlotYDetector = value;
                    OnChanged();
                }
            }
        }

        public Scale GatingPlotXTransformation
        {
            get
            {
                return Properties.Settings.Default.User_Options_GatingPlotXScale;
            }
            set
            {
                // The check runs before the comparison, so assigning Unknown throws even if
                // Unknown is already the stored value.
                if (value == Scale.Unknown)
                {
                    throw new ArgumentOutOfRangeException("value", "Unknown is not a valid transformation");
                }
                if (Properties.Settings.Default.User_Options_GatingPlotXScale != value)
                {
                    Properties.Settings.Default.User_Options_GatingPlotXScale = value;
                    OnChanged();
                }
            }
        }

        public Scale GatingPlotYTransformation
        {
            get
            {
                return Properties.Settings.Default.User_Options_GatingPlotYScale;
            }
            set
            {
                if (value == Scale.Unknown)
                {
                    throw new ArgumentOutOfRangeException("value", "Unknown is not a valid transformation");
                }
                if (Properties.Settings.Default.User_Options_GatingPlotYScale != value)
                {
                    Properties.Settings.Default.User_Options_GatingPlotYScale = value;
                    OnChanged();
                }
            }
        }

        public PlotItemType GatingPlotGateType
        {
            get
            {
                return Properties.Settings.Default.User_Options_GatingPlotGateType;
            }
            set
            {
                // Checking and storing share one switch. Only ellipse and rectangle reach the
                // store, and every other gate type throws, with the stored value left unchanged.
                switch (value)
                {
                    case PlotItemType.EllipticalGate:
                    case PlotItemType.RectangularGate:
                        if (Properties.Settings.Default.User_Options_GatingPlotGateType != value)
                        {
                            Properties.Settings.Default.User_Options_GatingPlotGateType = value;
                            OnChanged();
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value", "Gating plot gate must be ellipse or rectangle");
                }
            }
        }

        public bool IncludeHistograms
        {
            get
            {
                return Properties.Settings.Default.User_Options_IncludeHistograms;
            }
            set
            {
                if (Properties.Settings.Default.User_Options_IncludeHistograms != value)
                {
                    Properties.Settings.Default.User_Options_IncludeHistograms = value;
                    OnChanged();
                }
            }
        }

        public bool IncludeDividerGate
        {
            get
            {
                return Properties.Settings.Default.User_Options_IncludeDividerGate;
            }
            set
            {
                if (Properties.Settings.Default.User_Options_IncludeDividerGate != value)
                {
                    Properties.Settings.Default.User_Options_IncludeDividerGate = value;
                    OnChanged();
                }
            }
        }

        public bool IncludeBivariate
        {
            get
            {
                return Properties.Settings.Default.User_Options_IncludeBivariate;
            }
            set
            {
                if (Properties.Settings.Default.User_Options_IncludeBivariate != value)
                {
                    Properties.Settings.Default.User_Options_IncludeBivariate = value;
                    OnChanged();
                }
            }
        }

        public SheetItemType BivariatePlotType
        {
            get
            {
                return Properties.Settings.Default.User_Options_BivariatePlotType;
            }
            set
            {
                if ((value != SheetItemType.Contour) && (value != SheetItemType.Density) && (value != SheetItemType.Dot))
                {
                    throw new ArgumentOutOfRangeException("value", "Bivariate plots must be density, contour, or dot");
                }

                if (Properties.Settings.Default.User_Options_BivariatePlotType != value)
                {
                    Properties.Settings.Default.User_Options_BivariatePlotType = value;
                    OnChanged();
                }
            }
        }

        public bool IncludeBivariateGates
        {
            get
            {
                return Properties.Settings.Default.User_Options_IncludeBivariateGates;
            }
            set
            {
                if (Properties.Settings.Default.User_Options_IncludeBivariateGates != value)
                {
                    Properties.Settings.Default.User_Options_IncludeBivariateGates = value;
                    OnChanged();
                }
            }
        }

        public PlotItemType BivariateGateType
        {
            get
            {
                return Properties.Settings.Default.User_Options_BivariateGateType;
            }
            set
            {
                // Unlike the gating gate, checking is a separate step. The four cases match the
                // BivariateGateTypes list, and only values that pass reach the comparison below.
                switch (value)
                {
                    case PlotItemType.EllipticalGate:
                    case PlotItemType.HingedQuadGate:
                    case PlotItemType.QuadGate:
                    case PlotItemType.RectangularGate:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value", "Unsupported gate type for bivariate plots");
                }
                if (Properties.Settings.Default.User_Options_BivariateGateType != value)
                {
                    Properties.Settings.Default.User_Options_BivariateGateType = value;
                    OnChanged();
                }
            }
        }

        public ImageSize PlotResolution
        {
            get
            {
                return Properties.Settings.Default.User_Options_PlotResolution;
            }
            set
            {
                // No range check is applied; any ImageSize value is stored.
                if (Properties.Settings.Default.User_Options_PlotResolution != value)
                {
                    Properties.Settings.Default.User_Options_PlotResolution = value;
                    OnChanged();
                }
            }
        }

        public Scale PlotTransformation
        {
            get
            {
                return Properties.Settings.Default.User_Options_PlotScale;
            }
            set
            {
                // The same Unknown rule as the gating-plot axis scales, applied to the scale of
                // the added plots.
                if (value == Scale.Unknown)
                {
                    throw new ArgumentOutOfRangeException("value", "Unknown is not a valid transformation");
                }
                if (Properties.Settings.Default.User_Options_PlotScale != value)
                {
                    Properties.Settings.Default.User_Options_PlotScale = value;
                    OnChanged();
                }
            }
        }

        public ObservableCollection<string> Detectors
        {
            get
            {
                // Returns the live collection, so callers see every rebuild and can also change
                // its contents.
                return _Detectors;
            }
        }

        public IEnumerable<EnumDescriptionWrapper> GatingGateTypes
        {
            get
            {
                // The choice lists are filled only in the constructor and then exposed read-only
                // as sequences.
                return _GatingGateTypes;
            }
        }

        public IEnumerable<EnumDescriptionWrapper> BivariateGateTypes
        {
            get
            {
                return _BivariateGateTypes;
            }
        }

        public IEnumerable<EnumDescriptionWrapper> PlotTypes
        {
            get
            {
                return _PlotTypes;
            }
        }

        public IEnumerable<EnumDescriptionWrapper> Transforms
        {
            get
            {
                return _Transforms;
            }
        }

        // INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged()
        {
            if (PropertyChanged != null)
            {
                // An empty property name signals that all properties may have changed, so a single
                // call refreshes every binding on the presenter.
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
            }
        }
    }
}
