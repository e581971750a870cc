/*
 * Represents one row of axis-scale settings for a transformation type, with its Min, Max, Decades
 * and Width values and a flag for using defaults. Each value setter first calls an optional
 * callback, but only when the value really changes, and then raises PropertyChanged. The Enable
 * properties are recomputed from Type and IsDefault on every read. Toggling IsDefault raises
 * PropertyChanged for all properties, so bindings pick up which fields now report themselves
 * enabled.
 */
using System;
using System.ComponentModel;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    public class ScaleSettingsMember : INotifyPropertyChanged
    {
        private bool _WidthEnable;

        private bool _DecadesEnable;

        private bool _MaxEnable;

        private bool _MinEnable;

        /// <summary>
        /// Compared against localized transformation-type labels, so it holds display text rather
        /// than an enum value.
        /// </summary>
        public String Type { get; set; }

        private bool _IsDefault;

        public bool IsDefault
        {
            get { return this._IsDefault; }
            set
            {
                // The callback runs before the field is updated, so a handler reading IsDefault
                // still sees the old value.
                if (value != this._IsDefault && IsDefaultChangedEvent != null)
                    IsDefaultChangedEvent(value);

                this._IsDefault = value;

                // An empty property name signals that all properties changed, which makes bindings
                // re-read the Enable flags as well.
                OnPropertyChanged(string.Empty);
            }
        }

        private double _Min;

        public double Min
        {
            get { return this._Min; }
            set
            {
                // For Log and Logicle types the value is rounded to a whole number using
                // Math.Round's default round-half-to-even rule, so 2.6 becomes 3 and 2.5 becomes
                // 2.
                double _val = value;
                if (string.Equals(this.Type, Properties.Resources.EnumLabel_TransformationType_Log, StringComparison.CurrentCulture) ||
                    string.Equals(this.Type, Properties.Resources.EnumLabel_TransformationType_Logicle, StringComparison.CurrentCulture))
                    _val = Math.Round(value);

                // The change check and the callback both use the rounded value.
                if (!DoubleUtilities.AreClose(_val, this._Min) && this.MinValueChangedEvent != null)
                    this.MinValueChangedEvent(_val);

                this._Min = _val;

                // PropertyChanged is raised even when the value is unchanged; only the callback is
                // gated.
                this.OnPropertyChanged("Min");
            }
        }

        private double _Max;

        public double Max
        {
            get { return _Max; }
            set
            {
                double _val = value;
                if (string.Equals(this.Type, Properties.Resources.EnumLabel_TransformationType_Log, StringComparison.CurrentCulture) ||
                    string.Equals(this.Type, Properties.Resources.EnumLabel_TransformationType_Logicle, StringComparison.CurrentCulture))
                    _val = Math.Round(value);

                // As with Min, the check and the callback both use the rounded value.
                if (!DoubleUtilities.AreClose(_val, this._Max) && this.MaxValueChangedEvent != null)
                    this.MaxValueChangedEvent(_val);

                this._Max = _val;

                this.OnPropertyChanged("Max");
            }
        }

        private double _Decades;

        public double Decades
        {
            get { return this._Decades; }
            set
            {
                // Decades and Width are never rounded; the callback fires only when the new value
                // is not close to the old one according to DoubleUtilities.AreClose.
                if (!DoubleUtilities.AreClose(value, this._Decades) && this.DecadesValueChangedEvent != null)
                    this.DecadesValueChangedEvent(value);

                this._Decades = value;

                this.OnPropertyChanged("Decades");
            }
        }

        private double _Width;

        public double Width
        {
            get { return this._Width; }
            set
            {
                if (!DoubleUtilities.AreClose(value, this._Width) && this.WidthValueChangedEvent != null)
                    this.WidthValueChangedEvent(value);

                this._Width = value;

                this.OnPropertyChanged("Width");
            }
        }

        public bool MinEnable
        {
            get
            {
                // Min is enabled for Linear, Log and Logicle; Log and Logicle also enable Decades,
                // and only Logicle enables Width. IsDefault disables all four.
                if (!this.IsDefault &&
                    (this.Type.Equals(Properties.Resources.EnumLabel_TransformationType_Linear) ||
                     this.Type.Equals(Properties.Resources.EnumLabel_TransformationType_Log) ||
                     this.Type.Equals(Properties.Resources.EnumLabel_TransformationType_Logicle)))
                {
                    this._MinEnable = true;
                }
                else
                    this._MinEnable = false;

                return this._MinEnable;
            }
            set
            {
                // The stored value is overwritten on the next read, so setting it has no lasting
                // effect.
                this._MinEnable = value;
            }
        }

        public bool MaxEnable
        {
            get
            {
                if (!this.IsDefault &&
                    (this.Type.Equals(Properties.Resources.EnumLabel_TransformationType_Linear) ||
                     this.Type.Equals(Properties.Resources.EnumLabel_TransformationType_Log) ||
                     this.Type.Equals(Properties.Resources.EnumLabel_TransformationType_Logicle)))
                {
                    this._MaxEnable = true;
                }
                else
                    this._MaxEnable = false;

                return this._MaxEnable;
            }
            set
            {
                this._MaxEnable = value;
            }
        }

        public bool DecadesEnable
        {
            get
            {
                if (!this.IsDefault &&
                    (this.Type.Equals(Properties.Resources.EnumLabel_TransformationType_Log) ||
                     this.Type.Equals(Properties.Resources.EnumLabel_TransformationType_Logicle)))
                {
                    this._DecadesEnable = true;
                }
                else
                    this._DecadesEnable = false;

                return this._DecadesEnable;
            }
            set
            {
                this._DecadesEnable = value;
            }
        }

        public bool WidthEnable
        {
            get
            {
                if (!this.IsDefault &&
                    this.Type.Equals(Properties.Resources.EnumLabel_TransformationType_Logicle))
                {
                    this._WidthEnable = true;
                }
                else
                    this._WidthEnable = false;

                return this._WidthEnable;
            }
            set
            {
                this._WidthEnable = value;
            }
        }

        public ScaleSettingsMember(string sType, bool bIsDefault, double dMin, double dMax, double dDecades, double dWidth)
        {
            Type = sType;
            // Fields are assigned directly, so construction fires no callbacks and no
            // PropertyChanged.
            this._IsDefault = bIsDefault;
            this._Min = dMin;
            this._Max = dMax;
            this._Decades = dDecades;
            this._Width = dWidth;
        }

        public delegate void IsDefaultChanged(bool bNewValue);

        /// <summary>
        /// These are public delegate fields rather than events, so assigning with = replaces any
        /// handler already set.
        /// </summary>
        public IsDefaultChanged IsDefaultChangedEvent;

        public delegate void MinValueChanged(double dNewValue);

        public MinValueChanged MinValueChangedEvent;

        public delegate void MaxValueChanged(double dNewValue);

        public MaxValueChanged MaxValueChangedEvent;

        public delegate void DecadesValueChanged(double dNewValue);

        public DecadesValueChanged DecadesValueChangedEvent;

        public delegate void WidthValueChanged(double dNewValue);

        public WidthValueChanged WidthValueChangedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void OnPropertyChanged(String sProperty)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
        }
    }
}
