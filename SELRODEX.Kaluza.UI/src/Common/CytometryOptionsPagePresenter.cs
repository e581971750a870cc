/*
 * Presents and validates the per-cytometer axis scale settings (linear, log and logicle) for an
 * options page. Values come in from a CytInformation through UpdateScaleInfor. It copies them into
 * the presenter's fields through the property setters, then rebuilds ScaleSettingList as three
 * members in a fixed order: linear at index 0, log at 1 and logicle at 2. Each member's change
 * callbacks are wired back to handlers that write the edited value into the field and into
 * CurrentCyto. The index-based setters and the default-restoring helpers rely on that order and
 * skip the list while it is still empty. CheckHasErrors validates the fields whenever HasErrors is
 * read and writes the collected messages into StatusText. When CurrentCyto is in Astrios mode,
 * linear values are shown in logical units and converted back to data units before they reach
 * CurrentCyto.
 */
namespace SELRODEX.Kaluza.UI.Common
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SELRODEX.Kaluza.Compute;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.Model.Utility;
    using Entities;
    using Properties;

    #endregion

    /// <summary>
    /// Presenter associated with cytometry options page
    /// </summary>
    public class CytometryOptionsPagePresenter : CytBaseOptionsPagePresenter
    {
        #region Default ScaleValue

        /// <summary>
        /// Field of DefaultMinForLinear
        /// </summary>
        private double _LinearMin = Constants.MinimumLinearValue;

        /// <summary>
        /// Field of DefaultMaxForLinear
        /// </summary>
        private double _LinearMax = Constants.DefaultMeasurementRange;

        /// <summary>
        /// Field of DefaultMin
        /// </summary>
        private double _LogMin = Constants.DefaultLogMin;

        /// <summary>
        /// Field of DefaultMax
        /// </summary>
        private double _LogMax = Constants.DefaultMeasurementRange;

        /// <summary>
        /// Field of DefaultDecades
        /// </summary>
        private double _LogDecades = Constants.DefaultLogDecade;

        /// <summary>
        /// Field of DefaultMinForLogicle
        /// </summary>
        private double _LogicleMin = Constants.DefaultLogicleMin;

        /// <summary>
        /// Field of DefaultMax
        /// </summary>
        private double _LogicleMax = Constants.DefaultMeasurementRange;

        /// <summary>
        /// Field of DefaultDecades
        /// </summary>
        private double _LogicleDecades = Constants.DefaultLogicleDecade;

        /// <summary>
        /// Field of DefaultWidth
        /// </summary>
        private double _LogicleWidth = Constants.DefaultLogicleWidth;

        /// <summary>
        /// Field of UseLineDefault
        /// </summary>
        private bool _UseLinearDefault;

        /// <summary>
        /// Field of UseLogDefault
        /// </summary>
        private bool _UseLogDefault;

        /// <summary>
        /// Field of UseLogicleDefault
        /// </summary>
        private bool _UseLogicleDefault;

        /// <summary>
        /// Field of CytoMetryIdentifier
        /// </summary>
        private string _CytoMetryIdentifier = Properties.Resources.Common_Options_Cytometer_DefaultName;

        /// <summary>
        /// Field of ParameterRange
        /// </summary>
        private double _ParameterRange = Constants.DefaultMeasurementRange;

        /// <summary>
        /// Field of LogParameterRange
        /// </summary>
        private double _LogParameterRange = 0.0;

        #endregion

        #region Private Field

        /// <summary>
        /// Field of StatusText
        /// </summary>
        private string _StatusText = string.Empty;

        /// <summary>
        /// Field of ScaleSettingList
        /// </summary>
        private List<ScaleSettingsMember> _ScaleSettingList;

        /// <summary>
        /// Current scalemode of the cytometry
        /// </summary>
        private ScaleModeType _CurrentScaleMode = ScaleModeType.None;

        #endregion

        #region Property

        /// <summary>
        /// Gets or sets CytMetryIdentifier.
        /// </summary>
        public string CytoMetryIdentifier
        {
            get
            {
                return this._CytoMetryIdentifier;
            }

            set
            {
                this._CytoMetryIdentifier = value;
                // Raises OnChanged on every assignment, even when the name is unchanged, unlike
                // StatusText.
                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets CurrentDefaultMaxValue.
        /// </summary>
        public double ParameterRange
        {
            get
            {
                return this._ParameterRange;
            }

            set
            {
                this._ParameterRange = value;
                // Keeps CurrentCyto in step, because ConvertAstriosValue and the default helpers
                // read CurrentCyto.ParameterRange rather than this field; with no cytometer
                // selected only the presenter copy changes.
                if (null != this.CurrentCyto)
                {
                    this.CurrentCyto.ParameterRange = this._ParameterRange;
                }

                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets LogParameterRange.
        /// </summary>
        public double LogParameterRange
        {
            get
            {
                return this._LogParameterRange;
            }

            set
            {
                // Stored without OnChanged and without writing to CurrentCyto. A nonzero value
                // replaces ParameterRange as the top of the log and logicle ranges in
                // RestoreDefaults, UpdateScaleSettings and CheckHasErrors; zero means those fall
                // back to ParameterRange.
                this._LogParameterRange = value;
            }
        }

        /// <summary>
        /// Gets or sets PrimaryUseLineDefault.
        /// </summary>
        public bool UseLinearDefault
        {
            get
            {
                return this._UseLinearDefault;
            }

            set
            {
                // Plain flag with no notification. UpdateScaleSettings reapplies linear defaults
                // only while it is true, and UpdateScaleInfor passes it to the linear member.
                this._UseLinearDefault = value;
            }
        }

        /// <summary>
        /// Gets or sets PrimaryUseLogDefault.
        /// </summary>
        public bool UseLogDefault
        {
            get
            {
                return this._UseLogDefault;
            }

            set
            {
                // Plain flag; UpdateScaleSettings touches log values only while it is true.
                this._UseLogDefault = value;
            }
        }

        /// <summary>
        /// Gets or sets PrimaryUseLogicleDefault.
        /// </summary>
        public bool UseLogicleDefault
        {
            get
            {
                return this._UseLogicleDefault;
            }

            set
            {
                // Plain flag; no method in this class reapplies logicle defaults from it except
                // the member's own callback.
                this._UseLogicleDefault = value;
            }
        }

        /// <summary>
        /// Gets or sets DefaultMinForLinear
        /// </summary>
        public double LinearMin
        {
            get
            {
                return this._LinearMin;
            }

            set
            {
                // Incoming values are in data units and become logical units first when
                // CurrentCyto is in Astrios mode. For instance, if CurrentCyto.ParameterRange were
                // 1000 and Constants.MaximumLogicalValue 100, a value of 500 would be stored as
                // 50.
                double logicalValue = ConvertAstriosValue(value);
                // The field gets the rounded value, while the list member below gets the unrounded
                // one, so the two can differ by up to half a unit.
                this._LinearMin = Math.Round(logicalValue);
                // The list stays empty until UpdateScaleInfor first builds it; index 0 is the
                // linear member.
                if (this.ScaleSettingList.Count > 0)
                {
                    this.ScaleSettingList[0].Min = logicalValue;
                }

                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets DefaultMaxForLinear
        /// </summary>
        public double LinearMax
        {
            get
            {
                return this._LinearMax;
            }

            set
            {
                // Same conversion as LinearMin. Under Astrios, an incoming value equal to
                // CurrentCyto.ParameterRange comes out as exactly Constants.MaximumLogicalValue.
                double logicalValue = ConvertAstriosValue(value);
                this._LinearMax = Math.Round(logicalValue);
                if (this.ScaleSettingList.Count > 0)
                {
                    this.ScaleSettingList[0].Max = logicalValue;
                }

                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets DefaultMin
        /// </summary>
        public double LogMin
        {
            get
            {
                return this._LogMin;
            }

            set
            {
                // Rounds to four decimal places, then to a whole number once above 1, so 0.123456
                // becomes 0.1235 and 12.34 becomes 12. Math.Round defaults to round-half-to-even,
                // so 2.5 becomes 2.
                this._LogMin = Math.Round(value, 4);
                if (this._LogMin > 1.0)
                {
                    this._LogMin = Math.Round(this._LogMin);
                }

                // Index 1 is the log member.
                if (this.ScaleSettingList.Count > 0)
                {
                    this.ScaleSettingList[1].Min = this._LogMin;
                }

                this.OnChanged();
            }
        }
        
        /// <summary>
        /// Gets or sets DefaultMax
        /// </summary>
        public double LogMax
        {
            get
            {
                return this._LogMax;
            }

            set
            {
                // Same two-step rounding as LogMin: fractional precision is kept only for values
                // of 1 or less.
                this._LogMax = Math.Round(value, 4);
                if (this._LogMax > 1.0)
                {
                    this._LogMax = Math.Round(this._LogMax);
                }

                if (this.ScaleSettingList.Count > 0)
                {
                    this.ScaleSettingList[1].Max = this._LogMax;
                }

                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets DefaultDecades
        /// </summary>
        public double LogDecades
        {
            get
            {
                return this._LogDecades;
            }

            set
            {
                // Stored unrounded; CheckHasErrors rejects more than one decimal place and values
                // outside the log decade limits.
                this._LogDecades = value;
                if (this.ScaleSettingList.Count > 0)
                {
                    this.ScaleSettingList[1].Decades = this._LogDecades;
                }

                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets DefaultMinForLogicle
        /// </summary>
        public double LogicleMin
        {
            get
            {
                return this._LogicleMin;
            }

            set
            {
                // Logicle bounds are rounded to whole numbers with round-half-to-even; index 2 is
                // the logicle member.
                this._LogicleMin = Math.Round(value);
                if (this.ScaleSettingList.Count > 0)
                {
                    this.ScaleSettingList[2].Min = this._LogicleMin;
                }

                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets DefaultMaxForLogicle
        /// </summary>
        public double LogicleMax
        {
            get
            {
                return this._LogicleMax;
            }

            set
            {
                this._LogicleMax = Math.Round(value);
                if (this.ScaleSettingList.Count > 0)
                {
                    this.ScaleSettingList[2].Max = this._LogicleMax;
                }

                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets DefaultDecades
        /// </summary>
        public double LogicleDecades
        {
            get
            {
                return this._LogicleDecades;
            }

            set
            {
                // Unrounded like LogDecades; CheckHasErrors allows at most one decimal place.
                this._LogicleDecades = value;
                if (this.ScaleSettingList.Count > 0)
                {
                    this.ScaleSettingList[2].Decades = this._LogicleDecades;
                }

                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets DefaultWidth
        /// </summary>
        public double LogicleWidth
        {
            get
            {
                return this._LogicleWidth;
            }

            set
            {
                // Stored unrounded; CheckHasErrors allows up to three decimal places within the
                // Constants width limits.
                this._LogicleWidth = value;
                if (this.ScaleSettingList.Count > 0)
                {
                    this.ScaleSettingList[2].Width = this._LogicleWidth;
                }

                this.OnChanged();
            }
        }

        /// <summary>
        ///  Gets or sets StatusText.
        /// </summary>
        public string StatusText
        {
            get
            {
                return this._StatusText;
            }

            set
            {
                // Only a real change raises OnChanged, so repeated validation that produces the
                // same message text does not notify again.
                if (value != this._StatusText)
                {
                    this._StatusText = value;
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        ///  Gets or sets ScaleSettingList.
        /// </summary>
        public List<ScaleSettingsMember> ScaleSettingList
        {
            get
            {
                return this._ScaleSettingList;
            }

            set
            {
                // Replacing the list raises OnChanged; changes made to the list contents, such as
                // Clear, do not.
                this._ScaleSettingList = value;
                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets category name
        /// </summary>
        public override string CategoryName
        {
            get
            {
                // Resource text used as this page's category label.
                return Properties.Resources.Common_Options_Cytometry;
            }
        }

        /// <summary>
        /// Gets HasErrors
        /// </summary>
        public override bool HasErrors
        {
            get
            {
                // Each read re-runs the whole validation. As a side effect it overwrites
                // StatusText with the messages found, or with an empty string when there are none.
                return this.CheckHasErrors();
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the CytometryOptionsPagePresenter class.
        /// </summary>
        public CytometryOptionsPagePresenter()
        {
            // Gives ScaleSettingList an empty list, so the Count checks in the setters find zero
            // rather than null before UpdateScaleInfor first fills it.
            this.LoadCytometryInformationList();
        }

        /// <summary>
        /// Restore settings value to decault value.
        /// </summary>
        public override void RestoreDefaults()
        {
            // Requires CurrentCyto to be set, since it is dereferenced without a check. Marks all
            // three scales as default and rebuilds their axes on the selected cytometer, then
            // reloads the presenter from it.
            this.CurrentCyto.IsDefaultLineScale = true;
            this.CurrentCyto.IsDefaultLogScale = true;
            this.CurrentCyto.IsDefaultLogicleScale = true;

            // Writes the presenter's ranges back, so the axes below are derived from what the page
            // currently holds.
            this.CurrentCyto.ParameterRange = this.ParameterRange;
            this.CurrentCyto.LogParameterRange = this.LogParameterRange;

            this.CurrentCyto.LinearAxis.Min = Constants.MinimumLinearValue;
            this.CurrentCyto.LinearAxis.Max = this.ParameterRange;

            // Log and logicle axes top out at LogParameterRange when it is nonzero, otherwise at
            // ParameterRange.
            var tmpValue = DoubleUtilities.IsZero(this.LogParameterRange) ? this.ParameterRange : this.LogParameterRange;

            // The decade count depends on the mode last passed to UpdateScaleSettings, not on
            // CurrentCyto.CytScaleMode.
            this.CurrentCyto.LogAxis.Decades = this._CurrentScaleMode == ScaleModeType.Astrios ? Constants.DefaultLogDecadeForAstrios : Constants.DefaultLogDecade;
            // The minimum is the top divided by ten to the decade count, so a top of 1,000,000
            // with 4 decades gives 100. Decades must be assigned first because this line reads
            // them back.
            this.CurrentCyto.LogAxis.Min = tmpValue / Math.Pow(10, CurrentCyto.LogAxis.Decades);
            this.CurrentCyto.LogAxis.Max = tmpValue;

            this.CurrentCyto.LogicleAxis.Decades = Constants.DefaultLogicleDecade;
            this.CurrentCyto.LogicleAxis.Width = Constants.DefaultLogicleWidth;
            // InverseLogicle is evaluated at position 0 with the default width and decades, giving
            // the data value that maps to that position; the top matches the log axis.
            this.CurrentCyto.LogicleAxis.Min = KaluzaMath.InverseLogicle(0, tmpValue, Constants.DefaultLogicleWidth, Constants.DefaultLogicleDecade);
            this.CurrentCyto.LogicleAxis.Max = tmpValue;

            // CytExpert cytometers override every bound with the configured CytExpert minimum and
            // maximum, and switch logicle to maximum decades and minimum width.
            if (this.CurrentCyto.IsCytExpert)
            {
                this.CurrentCyto.LinearAxis.Min = Settings.Default.Default_Options_CytExpertMinValue;
                this.CurrentCyto.LinearAxis.Max = Settings.Default.Default_Options_CytExpertMaxValue;
                this.CurrentCyto.LogAxis.Min = Settings.Default.Default_Options_CytExpertMinValue;
                this.CurrentCyto.LogAxis.Max = Settings.Default.Default_Options_CytExpertMaxValue;
                // Decades are the powers of ten between the range top and the configured minimum,
                // rounded up. A top of 1,000,000 over a minimum of 10 gives log10(100000) = 5; a
                // top of 2,000,000 gives 5.3, rounded up to 6.
                this.CurrentCyto.LogAxis.Decades = Math.Ceiling(Math.Log10(tmpValue / this.CurrentCyto.LogAxis.Min));
                this.CurrentCyto.LogicleAxis.Decades = Constants.MaximumLogDecades;
                this.CurrentCyto.LogicleAxis.Width = Constants.MinimumLogicleWidth;
                this.CurrentCyto.LogicleAxis.Min = Settings.Default.Default_Options_CytExpertMinValue;
                this.CurrentCyto.LogicleAxis.Max = Settings.Default.Default_Options_CytExpertMaxValue;
            }

            // Reloads every field, flag and the whole ScaleSettingList from CurrentCyto so the
            // page reflects the restored values.
            this.UpdateScaleInfor(this.CurrentCyto);
        }

        /// <summary>
        /// Update the ScaleSetting values by the cytometry scale mode.
        /// </summary>
        /// <param name="value">Cytometry scale mode value</param>
        internal void UpdateScaleSettings(ScaleModeType value)
        {
            // Reapplies defaults only for scales whose use-default flag is on. Logicle settings
            // are not touched in any mode.
            switch (value)
            {
                case ScaleModeType.Astrios:
                    if (this.UseLinearDefault)
                    {
                        // LinearMax passes ParameterRange through ConvertAstriosValue, which
                        // checks CurrentCyto.CytScaleMode rather than the value being switched to.
                        this.LinearMin = Constants.MinimumLinearValue;
                        this.LinearMax = this.ParameterRange;
                    }

                    if (this.UseLogDefault)
                    {
                        // In Astrios mode only the decade count changes; log min and max keep
                        // their current values.
                        this.LogDecades = Constants.DefaultLogDecadeForAstrios;
                    }

                    break;

                // None changes no values but is still recorded as the current mode below.
                case ScaleModeType.None:
                    break;

                default:
                    if (this.UseLinearDefault)
                    {
                        this.LinearMin = Constants.MinimumLinearValue;
                        this.LinearMax = this.ParameterRange;
                    }

                    if (this.UseLogDefault)
                    {
                        // Same top-of-range rule as RestoreDefaults.
                        var tmpValue = DoubleUtilities.IsZero(this.LogParameterRange) ? this.ParameterRange : this.LogParameterRange;
                        // LogDecades is assigned first because LogMin is computed from it. A top
                        // of 1,000,000 with 4 decades sets LogMax to 1,000,000 and LogMin to 100.
                        // A top of 50 gives 0.005, which the LogMin setter keeps to four decimals.
                        this.LogDecades = Constants.DefaultLogDecade;
                        this.LogMax = tmpValue;
                        this.LogMin = tmpValue / Math.Pow(10, this.LogDecades);
                    }

                    break;
            }

            // Recorded after the setters run, so anything they trigger still sees the previous
            // mode. CheckHasErrors and the default helpers read this field.
            this._CurrentScaleMode = value;
        }

        /// <summary>
        /// Load cytometry information list
        /// </summary>
        private void LoadCytometryInformationList()
        {
            // Only creates the empty list; no cytometry data is loaded here.
            this._ScaleSettingList = new List<ScaleSettingsMember>();
        }

        /// <summary>
        /// Check if has errors
        /// </summary>
        /// <returns>true if has errors</returns>
        private bool CheckHasErrors()
        {
            // Messages accumulate in sb. A range problem sets hasError and validation continues,
            // while a malformed decade or width value returns immediately, because the later
            // bounds are computed from those values.
            var hasError = false;
            var sb = new StringBuilder(string.Empty);

            if (DoubleUtilities.LessThan(this.ParameterRange, 0d))
            {
                hasError = true;
                sb.AppendLine(Properties.Resources.Common_Options_CYT_ParameterRangeIsLessThanZero);
            }

            if (DoubleUtilities.GreaterThan(this.ParameterRange, Constants.MaximumParamenterValue))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_ParameterRangeIsTooLarge, Constants.MaximumParamenterValue));
            }

            // Under Astrios the linear fields hold logical units, so their upper limit is
            // Constants.MaximumLogicalValue instead of ParameterRange. In any other mode,
            // including None, ParameterRange applies.
            var maxRange = ParameterRange;
            if (_CurrentScaleMode == ScaleModeType.Astrios)
            {
                maxRange = Constants.MaximumLogicalValue;
            }
            
            if (DoubleUtilities.LessThan(this.LinearMin, 0d))
            {
                hasError = true;
                sb.AppendLine(Properties.Resources.Common_Options_CYT_LinearMinIsLessThanZero);
            }

            if (DoubleUtilities.LessThan(this.LinearMax, 0d))
            {
                hasError = true;
                sb.AppendLine(Properties.Resources.Common_Options_CYT_LinearMaxIsLessThanZero);
            }

            // Also rejects a max equal or close to the min, so a linear span must have positive
            // width.
            if (DoubleUtilities.LessThanOrClose(this.LinearMax, this.LinearMin))
            {
                hasError = true;
                sb.AppendLine(Properties.Resources.Common_Options_CYT_LinearMaxIsLessThanMin);
            }

            if (DoubleUtilities.GreaterThan(this.LinearMin, maxRange))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LinearMinIsGreaterThanParameterRange, maxRange));
            }

            if (DoubleUtilities.GreaterThan(this.LinearMax, maxRange))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LinearMaxIsGreaterThanParameterRange, maxRange));
            }

            // Early return: messages gathered so far are shown, but the remaining log checks and
            // all logicle checks are skipped.
            if (DoubleUtilities.LessThan(this.LogDecades, Constants.MinimumLogDecades))
            {
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogDedadesIsUnderflow, Constants.MinimumLogDecades));
                this.StatusText = sb.ToString();
                return true;
            }

            // Only the log decade cap changes for Astrios; logicle decades below are capped by
            // Constants.MaximumLogDecades in every mode.
            double logMaxRange = Constants.MaximumLogDecades;
            if (_CurrentScaleMode == ScaleModeType.Astrios)
                logMaxRange = Constants.MaximumLogDecadeForAstrios;

            if (DoubleUtilities.GreaterThan(this.LogDecades, logMaxRange))
            {
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogDedadesIsOverflow, logMaxRange));
                this.StatusText = sb.ToString();
                return true;
            }

            // One decimal place is allowed, so 4.5 passes and 4.55 fails.
            if (!this.LessThanDecimalPlaces(this.LogDecades, 1))
            {
                sb.AppendLine(Properties.Resources.Common_Options_CYT_LogDedadesHasMoreDecimalPlaces);
                this.StatusText = sb.ToString();
                return true;
            }
            
            var tmpValue = DoubleUtilities.IsZero(this.LogParameterRange) ? this.ParameterRange : this.LogParameterRange;
            // The lower bound for LogMin is floored to tolerate the whole-number rounding the
            // LogMin setter applies above 1. With a top of 1,000,000 and 3.5 decades the exact
            // bound is about 316.23, so a LogMin of 316 passes; LogMax below is compared against
            // the unfloored bound.
            if (DoubleUtilities.LessThan(this.LogMin, Math.Floor(tmpValue / Math.Pow(10, this.LogDecades))))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogMinIsUnderflow, tmpValue / Math.Pow(10, this.LogDecades)));
            }

            if (DoubleUtilities.LessThan(this.LogMax, tmpValue / Math.Pow(10, this.LogDecades)))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogMaxIsUnderflow, tmpValue / Math.Pow(10, this.LogDecades)));
            }

            // Equal log min and max pass here, unlike the linear check.
            if (DoubleUtilities.GreaterThan(this.LogMin, this.LogMax))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogMaxIsLessThanMin));
            }

            if (DoubleUtilities.GreaterThan(this.LogMin, tmpValue))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogMinIsOverflow, tmpValue));
            }

            if (DoubleUtilities.GreaterThan(this.LogMax, tmpValue))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogMaxIsOverflow, tmpValue));
            }

            // Early returns again, since tmpMin further down is computed from logicle decades and
            // width.
            if (DoubleUtilities.GreaterThan(this.LogicleDecades, Constants.MaximumLogDecades))
            {
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogicleDedadesIsOverflow, Constants.MaximumLogDecades));
                this.StatusText = sb.ToString();
                return true;
            }

            if (DoubleUtilities.LessThan(this.LogicleDecades, Constants.MinimumLogDecades))
            {
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogicleDedadesIsUnderflow, Constants.MinimumLogDecades));
                this.StatusText = sb.ToString();
                return true;
            }

            if (!this.LessThanDecimalPlaces(this.LogicleDecades, 1))
            {
                sb.AppendLine(Properties.Resources.Common_Options_CYT_LogicleDedadesHasMoreDecimalPlaces);
                this.StatusText = sb.ToString();
                return true;
            }


            if (DoubleUtilities.LessThan(this.LogicleWidth, Constants.MinimumLogicleWidth))
            {
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogicleWidthIsUnderflow, Constants.MinimumLogicleWidth));
                this.StatusText = sb.ToString();
                return true;
            }

            if (DoubleUtilities.GreaterThan(this.LogicleWidth, Constants.MaximumLogicleWidth))
            {
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogicleWidthIsOverflow, Constants.MaximumLogicleWidth));
                this.StatusText = sb.ToString();
                return true;
            }

            // Three decimal places are allowed: 0.5 passes (500), while 0.5004 fails (500.4).
            if (!this.LessThanDecimalPlaces(this.LogicleWidth, 3))
            {
                sb.AppendLine(Properties.Resources.Common_Options_CYT_LogicleWidthHasMoreDecimalPlaces);
                this.StatusText = sb.ToString();
                return true;
            }

            // Floored lower bound shared by both logicle limits, mirroring the floor used for
            // LogMin.
            double tmpMin = Math.Floor(KaluzaMath.InverseLogicle(0, tmpValue, this.LogicleWidth, this.LogicleDecades));
            if (DoubleUtilities.LessThan(this.LogicleMin, tmpMin))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogicleMinIsUnderflow, tmpMin));
            }

            if (DoubleUtilities.LessThan(this.LogicleMax, tmpMin))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogicleMaxIsUnderflow, tmpMin));
            }

            // As with log, equal logicle bounds pass.
            if (DoubleUtilities.GreaterThan(this.LogicleMin, this.LogicleMax))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogicleMaxIsLessThanMin, tmpMin));
            }

            if (DoubleUtilities.GreaterThan(this.LogicleMin, tmpValue))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogicleMinIsOverflow, tmpValue));
            }

            if (DoubleUtilities.GreaterThan(this.LogicleMax, tmpValue))
            {
                hasError = true;
                sb.AppendLine(string.Format(Properties.Resources.Common_Options_CYT_LogicleMaxIsOverflow, tmpValue));
            }            

            // Reaching here with no failed check leaves StatusText empty.
            this.StatusText = sb.ToString();
            return hasError;
        }

        /// <summary>
        /// Convert astrios value to real value.
        /// </summary>
        /// <param name="value">Astrios value</param>
        /// <returns>real value.</returns>
        private double ConvertAstriosValue(double value)
        {
            // Without a cytometer, or outside Astrios mode, values pass through unchanged. The
            // ratio divides by CurrentCyto.ParameterRange, so a zero range yields an infinite or
            // NaN result.
            if (null == this.CurrentCyto)
                return value;
            if (this.CurrentCyto.CytScaleMode == ScaleModeType.Astrios)
            {
                value = (value / this.CurrentCyto.ParameterRange) * Constants.MaximumLogicalValue;
            }

            return value;
        }

        /// <summary>
        /// Convert real value back to astrios value.
        /// </summary>
        /// <param name="value">real value</param>
        /// <returns>Astrios value.</returns>
        private double ConvertBackAstriosValue(double value)
        {
            if (null == this.CurrentCyto)
                return value;
            if (this.CurrentCyto.CytScaleMode == ScaleModeType.Astrios)
            {
                // Inverse of ConvertAstriosValue: with the same example numbers, 50 maps back to
                // 500. Only the linear callbacks use it, before writing to CurrentCyto.LinearAxis.
                value = (value / Constants.MaximumLogicalValue) * this.CurrentCyto.ParameterRange;
            }

            return value;
        }

        /// <summary>
        /// Display cytometry parameter infortmation based on the specified cyt parameter.
        /// </summary>
        /// <param name="cytPara">cytometry information parameter</param>
        protected override void UpdateDisplay(CytInformation cytPara)
        {
            // The identifier is set first, then the full scale state is reloaded from the given
            // cytometer.
            this.CytoMetryIdentifier = cytPara.CytometerType;
            this.UpdateScaleInfor(cytPara);
        }

        /// <summary>
        /// UpdateCytometryScaleInfo
        /// </summary>
        /// <param name="cytPara">cytometry information parameter</param>
        private void UpdateScaleInfor(CytInformation cytPara)
        {
            // The setters run before the list is rebuilt, so they still push values into the
            // previous list's members, if any. The new members below are created from the fields
            // those setters leave behind.
            this.ParameterRange = cytPara.ParameterRange;
            this.LogParameterRange = cytPara.LogParameterRange;

            this.UseLinearDefault = cytPara.IsDefaultLineScale;
            this.UseLogDefault = cytPara.IsDefaultLogScale;
            this.UseLogicleDefault = cytPara.IsDefaultLogicleScale;

            // Missing axes are created on cytPara itself, so the passed object is changed, not
            // only read.
            if (null == cytPara.LinearAxis)
            {
                cytPara.LinearAxis = new LinearAxisInfo();
            }

            // These go through the setters, so linear bounds are converted to logical units under
            // Astrios and all bounds receive the setters' rounding.
            this.LinearMin = cytPara.LinearAxis.Min;
            this.LinearMax = cytPara.LinearAxis.Max;

            if (null == cytPara.LogAxis)
            {
                cytPara.LogAxis = new LogAxisInfo();
            }

            this.LogMin = cytPara.LogAxis.Min;
            this.LogMax = cytPara.LogAxis.Max;
            this.LogDecades = cytPara.LogAxis.Decades;

            if (null == cytPara.LogicleAxis)
            {
                cytPara.LogicleAxis = new LogicleAxisInfo();
            }

            this.LogicleMin = cytPara.LogicleAxis.Min;
            this.LogicleMax = cytPara.LogicleAxis.Max;
            this.LogicleDecades = cytPara.LogicleAxis.Decades;

            this.LogicleWidth = cytPara.LogicleAxis.Width;

            // Empties the old list object in place before the replacement is assigned, so any
            // other holder of the old reference sees it empty.
            this.ScaleSettingList.Clear();

            var tmpList = new List<ScaleSettingsMember>();
            // Member order fixes the indexes used everywhere else: 0 linear, 1 log, 2 logicle.
            // Decade and width slots a scale does not use are NaN.
            var tmpLinear = new ScaleSettingsMember(Properties.Resources.EnumLabel_TransformationType_Linear, this.UseLinearDefault, 
                this.LinearMin, this.LinearMax, double.NaN, double.NaN);
            // The callbacks route edits from each member back into the matching fields and into
            // CurrentCyto.
            tmpLinear.IsDefaultChangedEvent = OnLinearIsDefaultValueChenged;
            tmpLinear.MinValueChangedEvent = OnLinearMinValueChanged;
            tmpLinear.MaxValueChangedEvent = OnLinearMaxValueChanged;
            tmpList.Add(tmpLinear);
            var tmpLog = new ScaleSettingsMember(Properties.Resources.EnumLabel_TransformationType_Log, this.UseLogDefault,
                this.LogMin, this.LogMax, this.LogDecades, double.NaN);
            tmpLog.IsDefaultChangedEvent = OnLogIsDefaultValueChenged;
            tmpLog.MinValueChangedEvent = OnLogMinValueChanged;
            tmpLog.MaxValueChangedEvent = OnLogMaxValueChanged;
            tmpLog.DecadesValueChangedEvent = OnLogDecadesValueChanged;
            tmpList.Add(tmpLog);
            var tmpLogicle = new ScaleSettingsMember(Properties.Resources.EnumLabel_TransformationType_Logicle, this.UseLogicleDefault,
                this.LogicleMin, this.LogicleMax, this.LogicleDecades, this.LogicleWidth);
            tmpLogicle.IsDefaultChangedEvent = OnLogicleIsDefaultValueChenged;
            tmpLogicle.MinValueChangedEvent = OnLogicleMinValueChanged;
            tmpLogicle.MaxValueChangedEvent = OnLogicleMaxValueChanged;
            tmpLogicle.DecadesValueChangedEvent = OnLogicleDecadesValueChanged;
            tmpLogicle.WidthValueChangedEvent = OnLogicleWidthValueChanged;
            tmpList.Add(tmpLogicle);
            // Assigned through the property, which raises OnChanged once for the new list.
            this.ScaleSettingList = tmpList;
        }

        /// <summary>
        /// On logicle default value changed
        /// </summary>
        /// <param name="bNewValue">new value</param>
        private void OnLogicleIsDefaultValueChenged(bool bNewValue)
        {
            // Turning the default on overwrites the logicle values; turning it off leaves the
            // current values in place.
            this.UseLogicleDefault = bNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.IsDefaultLogicleScale = bNewValue;
            }

            if (bNewValue)
            {
                // UpdateLogicleScaleToDefault dereferences CurrentCyto, so it must be set when the
                // flag is turned on.
                this.UpdateLogicleScaleToDefault();
            }
            
            this.OnChanged();
        }

        /// <summary>
        /// On logicle value changed
        /// </summary>
        /// <param name="dNewValue">Logicle new value</param>
        private void OnLogicleMinValueChanged(double dNewValue)
        {
            // Written straight to the field, bypassing the LogicleMin setter, so the value is kept
            // unrounded and is not pushed back into the list. Writing to LogicleAxis relies on
            // UpdateScaleInfor having created missing axes.
            this._LogicleMin = dNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.LogicleAxis.Min = dNewValue;
            }

            this.OnChanged();
        }

        /// <summary>
        /// On logicle value changed
        /// </summary>
        /// <param name="dNewValue">Logicle new value</param>
        private void OnLogicleMaxValueChanged(double dNewValue)
        {
            // Same direct path as the minimum: no rounding and no write back into the list.
            this._LogicleMax = dNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.LogicleAxis.Max = dNewValue;
            }

            this.OnChanged();
        }

        /// <summary>
        /// On logicle value changed
        /// </summary>
        /// <param name="dNewValue">Logicle new value</param>
        private void OnLogicleDecadesValueChanged(double dNewValue)
        {
            // Stored as given; CheckHasErrors checks the decade limits and the single decimal
            // place.
            this._LogicleDecades = dNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.LogicleAxis.Decades = dNewValue;
            }

            this.OnChanged();
        }

        /// <summary>
        /// On logicle value changed
        /// </summary>
        /// <param name="dNewValue">Logicle new value</param>
        private void OnLogicleWidthValueChanged(double dNewValue)
        {
            // Stored as given; CheckHasErrors checks the width limits and the three decimal
            // places.
            this._LogicleWidth = dNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.LogicleAxis.Width = dNewValue;
            }

            this.OnChanged();
        }

        /// <summary>
        /// On log default value changed
        /// </summary>
        /// <param name="bNewValue">new value</param>
        private void OnLogIsDefaultValueChenged(bool bNewValue)
        {
            // Turning the default on recomputes the log values; turning it off keeps them.
            this.UseLogDefault = bNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.IsDefaultLogScale = bNewValue;
            }

            if (bNewValue)
            {
                // UpdateLogScaleToDefault also dereferences CurrentCyto without a check.
                this.UpdateLogScaleToDefault();
            }
            this.OnChanged();
        }

        /// <summary>
        /// On log value changed
        /// </summary>
        /// <param name="dNewValue">new value</param>
        private void OnLogMinValueChanged(double dNewValue)
        {
            // Raw value, without the four-decimal and whole-number rounding the LogMin setter
            // would apply.
            this._LogMin = dNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.LogAxis.Min = dNewValue;
            }

            this.OnChanged();
        }

        /// <summary>
        /// On log value changed
        /// </summary>
        /// <param name="dNewValue">new value</param>
        private void OnLogMaxValueChanged(double dNewValue)
        {
            // Raw value, without the LogMax setter's rounding.
            this._LogMax = dNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.LogAxis.Max = dNewValue;
            }

            this.OnChanged();
        }

        /// <summary>
        /// On log value changed
        /// </summary>
        /// <param name="dNewValue">new value</param>
        private void OnLogDecadesValueChanged(double dNewValue)
        {
            // Stored unrounded; validation happens in CheckHasErrors.
            this._LogDecades = dNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.LogAxis.Decades = dNewValue;
            }

            this.OnChanged();
        }

        /// <summary>
        /// On Linear value changed
        /// </summary>
        /// <param name="dNewValue">Linear new value</param>
        private void OnLinearMaxValueChanged(double dNewValue)
        {
            // Under Astrios the member holds logical units. Only the copy sent to CurrentCyto is
            // converted back to data units, while _LinearMax keeps the displayed value.
            double value = dNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.LinearAxis.Max = ConvertBackAstriosValue(value);
            }

            this._LinearMax = value;
            this.OnChanged();
        }

        /// <summary>
        /// On Linear value changed
        /// </summary>
        /// <param name="dNewValue">Linear new value</param>
        private void OnLinearMinValueChanged(double dNewValue)
        {
            // Same split as the maximum: displayed units in the field, data units in
            // CurrentCyto.LinearAxis.
            double value = dNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.LinearAxis.Min = ConvertBackAstriosValue(value);
            }

            this._LinearMin = value;
            this.OnChanged();
        }

        /// <summary>
        /// On Linear default value changed
        /// </summary>
        /// <param name="bNewValue">new value</param>
        private void OnLinearIsDefaultValueChenged(bool bNewValue)
        {
            // Turning the default on resets the linear span; turning it off keeps the current
            // values.
            this.UseLinearDefault = bNewValue;
            if (null != this.CurrentCyto)
            {
                this.CurrentCyto.IsDefaultLineScale = bNewValue;
            }

            if (bNewValue)
            {
                this.UpdateLinearScaleToDefault();
            }
            
            this.OnChanged();
        }

        /// <summary>
        /// Update linear scale parameter to default
        /// </summary>
        private void UpdateLinearScaleToDefault()
        {
            // Does nothing before the list is built, and requires CurrentCyto once it is.
            if (this.ScaleSettingList.Count > 0)
            {
                // The reference cytometry supplying the default minimum is the registered default
                // entry, or CytInformation.DefaultCyto when the current cytometer is itself of the
                // default type.
                var tmpCytometry = CytInfoListManager.RetrieveCytoInfoByCyt(Constants.DefaultCytoName);
                if (this.CurrentCyto.CytometerType.Equals(Constants.DefaultCytoName))
                {
                    tmpCytometry = CytInformation.DefaultCyto;
                }

                var tmpMin = tmpCytometry.LinearAxis.Min;
                // The default maximum is the current range. Astrios takes its default from
                // ScaleStrategy by cytometer type, and CytExpert uses the configured bounds for
                // both ends.
                var tmpMax = this.CurrentCyto.ParameterRange;

                if (_CurrentScaleMode == ScaleModeType.Astrios)
                {
                    tmpMax = ScaleStrategy.GetDefaultLinearMax(this.CurrentCyto.CytometerType);
                }
                else if (this.CurrentCyto.IsCytExpert)
                {
                    tmpMin = Settings.Default.Default_Options_CytExpertMinValue;
                    tmpMax = Settings.Default.Default_Options_CytExpertMaxValue;
                }

                // calibrated values below zero is invalid, do not allow invalid calibrated values
                if (tmpMin < Constants.MinimumLinearValue || tmpMin > tmpMax)
                {
                    // Also catches a minimum above the maximum: a reference minimum of 50 against
                    // a maximum of 10 resets to Constants.MinimumLinearValue.
                    tmpMin = Constants.MinimumLinearValue;
                }

                // Fields are written directly, skipping the LinearMin setter, so no Astrios
                // conversion is applied and no OnChanged is raised here; the calling callback
                // raises it.
                this._LinearMin = (Math.Round(tmpMin));
                this._LinearMax = (Math.Round(tmpMax));

                // The members receive the same rounded values as the fields.
                this.ScaleSettingList[0].Min = (Math.Round(tmpMin));
                this.ScaleSettingList[0].Max = (Math.Round(tmpMax));
            }
        }

        /// <summary>
        /// Update log scale parameter to default
        /// </summary>
        private void UpdateLogScaleToDefault()
        {
            var tmpCytometry = CytInfoListManager.RetrieveCytoInfoByCyt(Constants.DefaultCytoName);
            if (this.CurrentCyto.CytometerType.Equals(Constants.DefaultCytoName))
            {
                tmpCytometry = CytInformation.DefaultCyto;
            }
              
            // Outside Astrios, decades come from ScaleStrategy with an empty type; in Astrios mode
            // they are looked up by the cytometer type.
            var tmpDecades = ScaleStrategy.GetDefaultDecades(string.Empty);
            var maxDecades = ScaleStrategy.GetMaxDecades(string.Empty);

            if (_CurrentScaleMode == ScaleModeType.Astrios)
            {
                tmpDecades = ScaleStrategy.GetDefaultDecades(this.CurrentCyto.CytometerType);
                maxDecades = ScaleStrategy.GetMaxDecades(this.CurrentCyto.CytometerType);
            }

            // Stores the decade cap on the cytometer's log axis.
            this.CurrentCyto.LogAxis.MaxLogDecade = maxDecades;
            _LogDecades = tmpDecades;
            // The range top is read from CurrentCyto here, not from the presenter fields.
            var tmpValue = DoubleUtilities.IsZero(this.CurrentCyto.LogParameterRange) ? this.CurrentCyto.ParameterRange : this.CurrentCyto.LogParameterRange;
            // The max is rounded to Constants.DefaultLogMinFractionalDigits places and, unlike in
            // the LogMax setter, is not forced to a whole number above 1.
            this._LogMax = Math.Round(tmpValue, Constants.DefaultLogMinFractionalDigits);
            // The minimum uses the same decade count that is stored in _LogDecades.
            var tmpMin = tmpValue / Math.Pow(10, tmpDecades);
            this._LogMin = Math.Round(tmpMin, Constants.DefaultLogMinFractionalDigits);

            if (this.CurrentCyto.IsCytExpert)
            {
                this._LogMin = Settings.Default.Default_Options_CytExpertMinValue;
                this._LogMax = Settings.Default.Default_Options_CytExpertMaxValue;
                // Decades are recomputed from the configured minimum as in RestoreDefaults: a top
                // of 1,000,000 over 10 gives 5.
                _LogDecades = Math.Ceiling(Math.Log10(tmpValue / this._LogMin));
            }

            // Only the list members are updated; this method does not write the
            // CurrentCyto.LogAxis bounds.
            if (this.ScaleSettingList.Count > 0)
            {
                this.ScaleSettingList[1].Min = this._LogMin;
                this.ScaleSettingList[1].Max = this._LogMax;
                this.ScaleSettingList[1].Decades = this._LogDecades;
            }
        }

        /// <summary>
        /// Update logicle scale parameter to default
        /// </summary>
        private void UpdateLogicleScaleToDefault()
        {
            var tmpCytometry = CytInfoListManager.RetrieveCytoInfoByCyt(Constants.DefaultCytoName);
            if (this.CurrentCyto.CytometerType.Equals(Constants.DefaultCytoName))
            {
                tmpCytometry = CytInformation.DefaultCyto;
            }

            // Width and decades come from the reference cytometry and must be set before
            // InverseLogicle below reads them.
            this._LogicleWidth = tmpCytometry.LogicleAxis.Width;
            this._LogicleDecades = tmpCytometry.LogicleAxis.Decades;
            var tmpValue = DoubleUtilities.IsZero(this.CurrentCyto.LogParameterRange) ? this.CurrentCyto.ParameterRange : this.CurrentCyto.LogParameterRange;
            // The max is rounded up to a whole number, so 999.2 becomes 1000, while the min is
            // rounded to the nearest whole number.
            this._LogicleMax = Math.Ceiling(tmpValue);
            var tmpMin = KaluzaMath.InverseLogicle(0d, tmpValue, this._LogicleWidth, this._LogicleDecades);
            this._LogicleMin = Math.Round(tmpMin);

            // CytExpert replaces all four values with the minimum width, the maximum decades and
            // the configured bounds.
            if (this.CurrentCyto.IsCytExpert)
            {
                this._LogicleWidth = Constants.MinimumLogicleWidth;
                _LogicleDecades = Constants.MaximumLogDecades;
                this._LogicleMin = Settings.Default.Default_Options_CytExpertMinValue;
                this._LogicleMax = Settings.Default.Default_Options_CytExpertMaxValue;
            }

            if (this.ScaleSettingList.Count > 0)
            {
                this.ScaleSettingList[2].Min = this._LogicleMin;
                this.ScaleSettingList[2].Max = this._LogicleMax;
                this.ScaleSettingList[2].Decades = this._LogicleDecades;
                this.ScaleSettingList[2].Width = this._LogicleWidth;
            }
        }

        /// <summary>
        /// Checks that a value has no more than the given number of decimal places.
        /// </summary>
        /// <param name="dec">decade</param>
        /// <param name="decimalPlaces">decimal places</param>
        /// <returns>True if the value fits the decimal places</returns>
        private bool LessThanDecimalPlaces(double dec, int decimalPlaces)
        {
            // Scales by ten to the number of places and compares the result with its floor. With 1
            // place, 4.5 gives 45 and passes, while 4.55 gives 45.5 and fails; -4.5 gives -45,
            // which floors to itself.
            double value = dec * Math.Pow(10, decimalPlaces);
            return DoubleUtilities.AreClose(value, Math.Floor(value));
        }
    }
}
