using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Wrapper class around <see cref="ColorPattern"/> for color picker items.
    /// </summary>
    public class ColorWrapper : System.ComponentModel.INotifyPropertyChanged
    {
        #region privates
        
        /// <summary>
        /// Value of the color property
        /// </summary>
        private ColorPattern _Color;

        /// <summary>
        /// Value of the brush property
        /// </summary>
        private Brush _Brush;

        /// <summary>
        /// Value of the is used property.
        /// </summary>
        private bool _IsUsed;

        /// <summary>
        /// Value of the is used multiple property.
        /// </summary>
        private bool _IsUsedMultiple;

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorWrapper"/> class.
        /// </summary>
        /// <param name="color">
        /// Color that will be represented by this colorpicker
        /// </param>
        public ColorWrapper(ColorPattern color)
        {
            // Going through the setter raises the change notifications and builds the brush at
            // once.
            this.Color = color;
        }

        #endregion

        #region public properties
        
        /// <summary>
        /// Gets or sets the color value of this wrapper and raises PropertyChanged on each update, causing reevaluation of depending properties.
        /// </summary>
        public ColorPattern Color
        {
            get
            {
                return this._Color;
            }

            set
            {
                // Assigning an equal pattern skips notifications and keeps the existing brush.
                if (this._Color != value)
                {
                    this._Color = value;
                    this.OnPropertyChanged("Color");
                    this.OnPropertyChanged("IsDarkColor");
                    this.UpdateBrush();
                }
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the color wrapper represents a dark color.
        /// </summary>
        public bool IsDarkColor
        {
            get
            {
                return ColorPalette.IsDark(this._Color);
            }
        }

        #region Brushes

        /// <summary>
        /// Gets a brush displaying the given color pattern.
        /// </summary>
        public Brush Brush
        {
            get
            {
                // Create the brush on first access only
                if (this._Brush == null)
                {
                    // Reached only if the brush is still null; the constructor normally builds it
                    // through the Color setter.
                    this.UpdateBrush();
                }

                return this._Brush;
            }
        }
        
        /// <summary>
        /// Update the brush based on the color pattern
        /// </summary>
        private void UpdateBrush()
        {
            this._Brush = ColorPalette.BrushFromPatternColor(this._Color);
            this.OnPropertyChanged("Brush");
        }

        #endregion
        
        /// <summary>
        /// Gets a value indicating whether this color has been used and marks the picker therefore.
        /// </summary>
        public bool IsUsed
        {
            get
            {
                return this._IsUsed;
            }
        }

        /// <summary>
        /// Update the markers indicating that this color has been used somewhere
        /// </summary>
        /// <param name="usedColors">
        /// Collection of colors that have been used somewhere
        /// </param>
        public void UpdateIsUsed(IEnumerable<ColorPattern> usedColors)
        {
            // Counting, rather than Any, distinguishes single from repeated use, e.g. a pattern
            // used by two channels gives a count of 2, so both IsUsed and IsUsedMultiple are true.
            var CountThisColor = usedColors.Count(C => C == this._Color);
            this._IsUsed = CountThisColor > 0;
            this._IsUsedMultiple = CountThisColor > 1;
            // Both notifications fire on every call, even when the values are unchanged.
            this.OnPropertyChanged("IsUsed");
            this.OnPropertyChanged("IsUsedMultiple");
        }

        /// <summary>
        /// Gets a value indicating whether this color has been used multiple times.
        /// </summary>
        public bool IsUsedMultiple
        {
            get
            {
                return this._IsUsedMultiple;
            }
        }

        #endregion
        
        #region private functions

        /// <summary>
        /// Event raised when a value of one of the public properties (like <see cref="Color"/>) changed.
        /// </summary>
        /// <remarks>
        /// This event is needed for the data binding i.e. the color squared displayed in the list or the display of selected item in picker. 
        /// </remarks>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="property">
        /// name of the property that has been changed
        /// </param>
        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
