/*
 * Observable view model of one information-table cell. It holds the raw formula text, its parsed
 * formula and the evaluated text, and works out the foreground brush. Setting the error tooltip or
 * the evaluated color also raises notifications for the derived properties, so bound views refresh
 * HasError and ForegroundColor.
 */
using System;
using System.Windows.Media;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    internal class InfoExCellUnit : ObservableObject
    {
        public static readonly Brush FormulaErrorColor = Brushes.Red;

        private string _FormulaErrorTooltip;
        public String RawFormulaExpression { get; set; }
        public InformationExFormula Formula { get; set; }
        private string _EvaluatedResult;

        private Brush _EvaluatedTextColor;
        private readonly TextHandlingModes _TextHandlingMode;
        public String EvaluatedResult
        {
            get { return _EvaluatedResult; }
            set
            {
                if (!StringEx.EqualOrdinal(_EvaluatedResult, value, false))
                {
                    _EvaluatedResult = value;
                    RaisePropertyChanged("EvaluatedResult");
                }
            }
        }

        public string FormulaErrorTooltip
        {
            get
            {
                return this._FormulaErrorTooltip;
            }
            set
            {
                if (!StringEx.EqualOrdinal(_FormulaErrorTooltip, value, true))
                {
                    _FormulaErrorTooltip = value;
                    RaisePropertyChanged("FormulaErrorTooltip");
                    // HasError and ForegroundColor are derived from the tooltip, so they are
                    // announced with it.
                    RaisePropertyChanged("HasError");
                    RaisePropertyChanged("ForegroundColor");
                }
            }
        }
        /// <summary>
        /// A null, empty or whitespace-only tooltip counts as no error.
        /// </summary>
        public bool HasError => !String.IsNullOrWhiteSpace(FormulaErrorTooltip);

        public Brush EvaluatedTextColor {
            get { return this._EvaluatedTextColor; }
            // Raises ForegroundColor on every set, even when the brush is unchanged, because that
            // property depends on this one.
            set
            {
                this._EvaluatedTextColor = value;
                RaisePropertyChanged(nameof(ForegroundColor));
            }
        }

        private readonly Brush _ForegroundColorFromSettings;
        public Brush ForegroundColor
        {
            get
            {
                // Priority: an error always shows in red, then an evaluated color if one was set,
                // then the brush given at construction.
                return this.HasError ? FormulaErrorColor :
                       this.EvaluatedTextColor != null ? EvaluatedTextColor : _ForegroundColorFromSettings;
            }
        }

        public TextHandlingModes TextHandlingMode
        {
            get { return this._TextHandlingMode; }
        }

        public InfoExCellUnit(String formula, Brush foregroundColorFromSettings,TextHandlingModes textMode)
        {
            this.RawFormulaExpression = formula;
            this._ForegroundColorFromSettings = foregroundColorFromSettings;
            this._TextHandlingMode = textMode;
        }
    }
}
