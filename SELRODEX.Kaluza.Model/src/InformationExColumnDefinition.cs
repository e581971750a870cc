/*
 * Holds the display settings of one table column: an Id and a deletability flag that are set only
 * at construction, a caption, header and cell styling (alignment, colors, font family, size, bold)
 * and a width. Each settable property stores a new value and raises a change notification through
 * ObservableObject only when that value differs from the current one. Strings are compared
 * ordinally, font sizes and width through AreClose, and colors through Equals. Equals compares
 * every property, so two definitions match only when identity and all styling agree. CloneAs
 * builds a new instance with the same Id and copies each property through those same setters.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Marked serializable, so the readonly Id and deletability fields are serialized together with
    /// the styling fields.
    /// </summary>
    [Serializable]
    public class InformationExColumnDefinition : ObservableObject, IEquatable<InformationExColumnDefinition>
    {
        #region Constructors

        /// <summary>
        /// Gives the column a fresh random Guid, so two definitions built this way do not share an
        /// Id and therefore do not compare equal.
        /// </summary>
        public InformationExColumnDefinition(bool canBeDeleted = true)
            : this(Guid.NewGuid(), canBeDeleted)
        {
        }

        /// <summary>
        /// Takes an explicit Id so a column can be recreated with a known identity, as CloneAs
        /// does. Header and cell backgrounds start as the patterns 200,200,200 and 240,240,240, and
        /// both font colors start as _BlackColor.
        /// </summary>
        public InformationExColumnDefinition(Guid id, bool canBeDeleted = true)
        {
            _CanBeDeleted = canBeDeleted;
            _Id = id;

            // Resources and settings are read at construction, so changing them later affects only
            // definitions created afterwards.
            this.Caption = Properties.Resources.InfoEx_Columns_DefaultCaption;
            this.HeaderTextAlignment = Properties.Settings.Default.InformationExHeaderTextAlignment;
            this.HeaderBackgroundColor = new ColorPattern(200, 200, 200);
            this.HeaderFontColor = _BlackColor;
            this.HeaderFontFamilyName = Properties.Settings.Default.InformationExHeaderFontFamily;
            this.HeaderFontSize = Properties.Settings.Default.InformationExHeaderFontSize;
            this.IsHeaderFontInBold = Properties.Settings.Default.InformationExIsHeaderFontInBold;

            this.CellsBackgroundColor = new ColorPattern(240, 240, 240);
            this.CellsFontColor = _BlackColor;
            this.CellsFontFamilyName = Properties.Settings.Default.InformationExCellFontFamily;
            this.CellsFontSize = Properties.Settings.Default.InformationExCellFontSize;
            this.IsCellsFontInBold = Properties.Settings.Default.InformationExIsCellFontInBold;

            // Every new column starts 100 wide; InitializeColumns in the sheet item overrides this
            // for its name column.
            this.ColumnWidth = DefaultColumnMinWidth;

        }
        #endregion

        #region Properties

        /// <summary>
        /// In this class it is only exposed, compared in Equals and carried over by CloneAs.
        /// </summary>
        public bool CanBeDeleted
        {
            get { return _CanBeDeleted; }
        }

        public Guid Id
        {
            get { return _Id; }
        }

        public string Caption
        {
            get
            {
                return _Caption;
            }
            set
            {
                // Case-sensitive, so changing only the letter case of the caption counts as a
                // change and raises a notification.
                if (!_Caption.EqualOrdinal(value, ignoreCase: false))
                {
                    _Caption = value;
                    this.RaisePropertyChanged("Caption");
                }
            }
        }

        public CaptionAlignment HeaderTextAlignment
        {
            get
            {
                return _HeaderTextAlignment;
            }
            set
            {
                if (_HeaderTextAlignment != value)
                {
                    _HeaderTextAlignment = value;
                    this.RaisePropertyChanged("HeaderTextAlignment");
                }

            }
        }

        public ColorPattern HeaderBackgroundColor
        {
            get
            {
                return _HeaderBackgroundColor;
            }
            set
            {
                if (!_HeaderBackgroundColor.Equals(value))
                {
                    _HeaderBackgroundColor = value;
                    this.RaisePropertyChanged("HeaderBackgroundColor");
                }

            }
        }

        public String HeaderFontFamilyName
        {
            get
            {
                return _HeaderFontFamilyName;
            }
            set
            {
                // Case-insensitive, so changing only the letter case of the family name keeps the
                // old string and raises no notification.
                if (!_HeaderFontFamilyName.EqualOrdinal(value, ignoreCase: true))
                {
                    _HeaderFontFamilyName = value;
                    this.RaisePropertyChanged("HeaderFontFamilyName");
                }

            }
        }

        public double HeaderFontSize
        {
            get
            {
                return _HeaderFontSize;
            }
            set
            {
                // A size that AreClose treats as equal to the current one is dropped without a
                // notification.
                if (!_HeaderFontSize.AreClose(value))
                {
                    _HeaderFontSize = value;
                    this.RaisePropertyChanged("HeaderFontSize");
                }

            }
        }

        public ColorPattern HeaderFontColor
        {
            get
            {
                return _HeaderFontColor;
            }
            set
            {
                if (!_HeaderFontColor.Equals(value))
                {
                    _HeaderFontColor = value;
                    this.RaisePropertyChanged("HeaderFontColor");
                }

            }
        }

        public bool IsHeaderFontInBold
        {
            get
            {
                return _IsHeaderFontInBold;
            }
            set
            {
                if (_IsHeaderFontInBold != value)
                {
                    _IsHeaderFontInBold = value;
                    this.RaisePropertyChanged("IsHeaderFontInBold");
                }

            }
        }


        public ColorPattern CellsBackgroundColor
        {
            get
            {
                return _CellsBackgroundColor;
            }
            set
            {
                if (!_CellsBackgroundColor.Equals(value))
                {
                    _CellsBackgroundColor = value;
                    this.RaisePropertyChanged("CellsBackgroundColor");
                }
            }
        }

        public String CellsFontFamilyName
        {
            get
            {
                return _CellsFontFamilyName;
            }
            set
            {
                if (!_CellsFontFamilyName.EqualOrdinal(value, ignoreCase: true))
                {
                    _CellsFontFamilyName = value;
                    this.RaisePropertyChanged("CellsFontFamilyName");
                }

            }
        }

        public double CellsFontSize
        {
            get
            {
                return _CellsFontSize;
            }
            set
            {
                if (!_CellsFontSize.AreClose(value))
                {
                    _CellsFontSize = value;
                    this.RaisePropertyChanged("CellsFontSize");
                }
            }
        }

        public ColorPattern CellsFontColor
        {
            get
            {
                return _CellsFontColor;
            }
            set
            {
                if (!_CellsFontColor.Equals(value))
                {
                    _CellsFontColor = value;
                    this.RaisePropertyChanged("CellsFontColor");
                }

            }
        }

        public bool IsCellsFontInBold
        {
            get
            {
                return _IsCellsFontInBold;
            }
            set
            {
                if (_IsCellsFontInBold != value)
                {
                    _IsCellsFontInBold = value;
                    this.RaisePropertyChanged("IsCellsFontInBold");
                }

            }
        }


        public double ColumnWidth
        {
            get
            {
                return _ColumnWidth;
            }
            set
            {
                // Two NaN widths count as the same value here, so setting NaN over NaN returns
                // before the AreClose check and raises no notification.
                if (Double.IsNaN(_ColumnWidth) && Double.IsNaN(value))
                {
                    return;
                }

                if (!_ColumnWidth.AreClose(value))
                {
                    _ColumnWidth = value;
                    this.RaisePropertyChanged("ColumnWidth");
                }

            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reference identity short-circuits to true, then null gives false. Captions compare
        /// case-sensitively, and font families use string ==, which is also case-sensitive, whereas
        /// the family setters ignore case. Font sizes use AreClose, and two NaN widths count as
        /// equal.
        /// </summary>
        public bool Equals(InformationExColumnDefinition other)
        {
            if (Object.ReferenceEquals(other, this))
            {
                return true;
            }

            if (other == null)
            {
                return false;
            }

            return
                (other.Id == this.Id) &&
                (other.CanBeDeleted == this.CanBeDeleted) &&
                (other.Caption.EqualOrdinal(this.Caption, ignoreCase: false)) &&
                (other.HeaderTextAlignment == this.HeaderTextAlignment) &&
                (other.HeaderBackgroundColor == this.HeaderBackgroundColor) &&
                (other.HeaderFontFamilyName == this.HeaderFontFamilyName) &&
                (other.HeaderFontSize.AreClose(this.HeaderFontSize)) &&
                (other.HeaderFontColor == this.HeaderFontColor) &&
                (other.IsHeaderFontInBold == this.IsHeaderFontInBold) &&

                (other.CellsBackgroundColor == this.CellsBackgroundColor) &&
                (other.CellsFontFamilyName == this.CellsFontFamilyName) &&
                (other.CellsFontSize.AreClose(this.CellsFontSize)) &&
                (other.CellsFontColor == this.CellsFontColor) &&
                (other.IsCellsFontInBold == this.IsCellsFontInBold) &&

                ((Double.IsNaN(other.ColumnWidth) && Double.IsNaN(this.ColumnWidth)) ||
                    (other.ColumnWidth.AreClose(this.ColumnWidth)));
        }

        /// <summary>
        /// The copy keeps this Id and CanBeDeleted, so Equals on it returns true until either side
        /// changes. The constructor first applies the defaults, then the initializer overwrites
        /// each of them through its setter. Color values are assigned as they are rather than
        /// constructed anew.
        /// </summary>
        public InformationExColumnDefinition CloneAs()
        {
            var cloned = new InformationExColumnDefinition(this.Id, this.CanBeDeleted)
            {
                Caption = this.Caption,
                HeaderTextAlignment = this.HeaderTextAlignment,
                HeaderBackgroundColor = this.HeaderBackgroundColor,
                HeaderFontColor = this.HeaderFontColor,
                HeaderFontFamilyName = this.HeaderFontFamilyName,
                HeaderFontSize = this.HeaderFontSize,
                IsHeaderFontInBold = this.IsHeaderFontInBold,
                CellsBackgroundColor = this.CellsBackgroundColor,
                CellsFontFamilyName = this.CellsFontFamilyName,
                CellsFontSize = this.CellsFontSize,
                CellsFontColor = this.CellsFontColor,
                IsCellsFontInBold = this.IsCellsFontInBold,
                ColumnWidth = this.ColumnWidth
            };

            return cloned;
        }
        #endregion

        #region Private fields

        /// <summary>
        /// A per-instance field, so each definition creates its own black pattern; it supplies both
        /// default font colors.
        /// </summary>
        private readonly ColorPattern _BlackColor = new ColorPattern(0, 0, 0);
        /// <summary>
        /// Used only as the starting ColumnWidth; the ColumnWidth setter does not enforce it as a
        /// lower bound.
        /// </summary>
        private const double DefaultColumnMinWidth = 100.0;

        private String _Caption;
        private CaptionAlignment _HeaderTextAlignment;
        private readonly bool _CanBeDeleted;
        private readonly Guid _Id;

        private ColorPattern _HeaderBackgroundColor;
        private ColorPattern _CellsBackgroundColor;
        private ColorPattern _CellsFontColor;
        private ColorPattern _HeaderFontColor;
        private String _HeaderFontFamilyName;
        private double _HeaderFontSize;
        private bool _IsHeaderFontInBold;
        private String _CellsFontFamilyName;
        private double _CellsFontSize;
        private bool _IsCellsFontInBold;

        private double _ColumnWidth;

        #endregion

    }
}
