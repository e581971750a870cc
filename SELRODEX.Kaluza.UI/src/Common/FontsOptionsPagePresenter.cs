/*
 * Keeps an editable copy of the font settings for four text roles (title, axis, content and
 * statistics) on an options page. The constructor copies the user settings straight into the
 * backing fields, so loading raises no change notice. Each public setter calls OnChanged only when
 * the new value differs from the stored one. Apply writes all sixteen values back to the user
 * settings and then rebuilds the default text formats. RestoreDefaults reads the Default_ settings
 * and pushes them through the public setters, so the page sees each change, but nothing is stored
 * until Apply runs.
 */
using System.Windows.Media;
using System.Windows.Media.Effects;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Holds the font family, colour, size and bold setting for the title, axis, content and
    /// statistics text. Values are loaded from user settings and saved back only in Apply.
    /// </summary>
    public class FontsOptionsPagePresenter : BaseOptionsPagePresenter
    {
        /// <summary>
        /// The field initializers further down run before this body, so their false and 0 values
        /// are always overwritten here by the stored user settings.
        /// </summary>
        public FontsOptionsPagePresenter()
            : base()
        {
            // FontFamilyClass turns the stored setting into a FontFamily. It must read the same
            // format that Apply writes with FontFamilyConverter.ConvertToInvariantString, or a
            // saved family will not load back as the same font.
            this._TitleFontFamily = CommonExtensionMethods.FontFamilyClass(Properties.Settings.Default.User_Options_TitleFontFamily);
            // The fields are written directly here, so loading raises no change notification.
            this._TitleFontColor.Color = Properties.Settings.Default.User_Options_TitleFontColor;
            // Only Color is loaded from the settings. Apply saves only Color as well, so the
            // Pattern value set here never goes to or comes from the settings.
            this._TitleFontColor.Pattern = Pattern.PlaceHolder;
            // The stored size is used as it is. This class checks no range, so a zero or negative
            // size in the settings passes straight through to TitleFontSize.
            this._TitleFontSize = Properties.Settings.Default.User_Options_TitleFontSize;
            this._TitleIsBold = Properties.Settings.Default.User_Options_TitleIsBold;

            this._AxisFontColor.Color = Properties.Settings.Default.User_Options_AxisFontColor;
            this._AxisFontColor.Pattern = Pattern.PlaceHolder;
            this._AxisFontFamily = CommonExtensionMethods.FontFamilyClass(Properties.Settings.Default.User_Options_AxisFontFamily);
            this._AxisFontSize = Properties.Settings.Default.User_Options_AxisFontSize;
            this._AxisIsBold = Properties.Settings.Default.User_Options_AxisIsBold;

            this._ContentFontColor.Color = Properties.Settings.Default.User_Options_ContentFontColor;
            this._ContentFontColor.Pattern = Pattern.PlaceHolder;
            this._ContentFontFamily = CommonExtensionMethods.FontFamilyClass(Properties.Settings.Default.User_Options_ContentFontFamily);
            this._ContentFontSize = Properties.Settings.Default.User_Options_ContentFontSize;
            this._ContentIsBold = Properties.Settings.Default.User_Options_ContentIsBold;

            this._StatisticsFontColor.Color = Properties.Settings.Default.User_Options_StatisticsFontColor;
            this._StatisticsFontColor.Pattern = Pattern.PlaceHolder;
            this._StatisticsFontFamily = CommonExtensionMethods.FontFamilyClass(Properties.Settings.Default.User_Options_StatisticsFontFamily);
            this._StatisticsFontSize = Properties.Settings.Default.User_Options_StatisticsFontSize;
            this._StatisticsIsBold = Properties.Settings.Default.User_Options_StatisticsIsBold;
        }

        /// <summary>
        /// The name under which this page is listed among the options, read from the localized
        /// resource strings.
        /// </summary>
        public override string CategoryName
        {
            get { return Properties.Resources.Common_Options_Fonts; }
        }
        /// <summary>
        /// Font families are stored as invariant strings so the setting reads back the same under
        /// any culture.
        /// </summary>
        public override void Apply()
        {
            // One converter is created and reused for all four font families in this method.
            FontFamilyConverter convertor = new FontFamilyConverter();

            // Each value is read through its public property, which returns the backing field
            // unchanged. The sixteen writes follow the same order in each group: colour, family,
            // size, bold.
            Properties.Settings.Default.User_Options_TitleFontColor = this.TitleFontColor.Color;
            Properties.Settings.Default.User_Options_TitleFontFamily = convertor.ConvertToInvariantString(this.TitleFontFamily);
            Properties.Settings.Default.User_Options_TitleFontSize = this.TitleFontSize;
            Properties.Settings.Default.User_Options_TitleIsBold = this.TitleIsBold;
            Properties.Settings.Default.User_Options_AxisFontColor = this.AxisFontColor.Color;
            Properties.Settings.Default.User_Options_AxisFontFamily = convertor.ConvertToInvariantString(this.AxisFontFamily);
            Properties.Settings.Default.User_Options_AxisFontSize = this.AxisFontSize;
            Properties.Settings.Default.User_Options_AxisIsBold = this.AxisIsBold;
            Properties.Settings.Default.User_Options_ContentFontColor = this.ContentFontColor.Color;
            Properties.Settings.Default.User_Options_ContentFontFamily = convertor.ConvertToInvariantString(this.ContentFontFamily);
            Properties.Settings.Default.User_Options_ContentFontSize = this.ContentFontSize;
            Properties.Settings.Default.User_Options_ContentIsBold = this.ContentIsBold;
            Properties.Settings.Default.User_Options_StatisticsFontColor = this.StatisticsFontColor.Color;
            Properties.Settings.Default.User_Options_StatisticsFontFamily = convertor.ConvertToInvariantString(this.StatisticsFontFamily);
            Properties.Settings.Default.User_Options_StatisticsFontSize = this.StatisticsFontSize;
            Properties.Settings.Default.User_Options_StatisticsIsBold = this.StatisticsIsBold;

            // This runs after the settings are written, so the default text formats pick up the
            // new values.
            CommonExtensionMethods.SetDefaultTextFormatsFromSettings();
        }

        /// <summary>
        /// The defaults are only put into the page's properties here. The user settings stay as
        /// they were until Apply is called.
        /// </summary>
        public override void RestoreDefaults()
        {
            // Each setter compares with the current value, so only fields that actually differ
            // raise a change.
            ColorPattern cp_title = new ColorPattern();
            // Each colour is built as a new ColorPattern from its Default_ colour before it is
            // handed to the property setter.
            cp_title.Color = Properties.Settings.Default.Default_Options_TitleFontColor;
            cp_title.Pattern = 0;
            this.TitleFontColor = cp_title;  //property changed will work
            ColorPattern cp_axis = new ColorPattern();
            cp_axis.Color = Properties.Settings.Default.Default_Options_AxisFontColor;
            cp_axis.Pattern = 0;
            this.AxisFontColor = cp_axis;
            ColorPattern cp_content = new ColorPattern();
            cp_content.Color = Properties.Settings.Default.Default_Options_ContentFontColor;
            cp_content.Pattern = 0;
            this.ContentFontColor = cp_content;
            
            // Families go through the same FontFamilyClass conversion as in the constructor, so a
            // default family string must be in the same format as a user one.
            this.TitleFontFamily = CommonExtensionMethods.FontFamilyClass(Properties.Settings.Default.Default_Options_TitleFontFamily);
            this.TitleFontSize = Properties.Settings.Default.Default_Options_TitleFontSize;
            this.TitleIsBold = Properties.Settings.Default.Default_Options_TitleIsBold;

            this.AxisFontFamily = CommonExtensionMethods.FontFamilyClass(Properties.Settings.Default.Default_Options_AxisFontFamily);
            this.AxisFontSize = Properties.Settings.Default.Default_Options_AxisFontSize;
            this.AxisIsBold = Properties.Settings.Default.Default_Options_AxisIsBold;

            this.ContentFontFamily = CommonExtensionMethods.FontFamilyClass(Properties.Settings.Default.Default_Options_ContentFontFamily);
            this.ContentFontSize = Properties.Settings.Default.Default_Options_ContentFontSize;
            this.ContentIsBold = Properties.Settings.Default.Default_Options_ContentIsBold;

            // The statistics colour is set after the other three groups. The order only changes
            // the order in which OnChanged calls happen, since each setter works on its own field.
            ColorPattern cp_statistics = new ColorPattern();
            cp_statistics.Color = Properties.Settings.Default.Default_Options_StatisticsFontColor;
            cp_statistics.Pattern = 0;
            this.StatisticsFontColor = cp_statistics;
            this.StatisticsFontFamily = CommonExtensionMethods.FontFamilyClass(Properties.Settings.Default.Default_Options_StatisticsFontFamily);
            this.StatisticsFontSize = Properties.Settings.Default.Default_Options_StatisticsFontSize;
            this.StatisticsIsBold = Properties.Settings.Default.Default_Options_StatisticsIsBold;
        }

        #region TFFamily,AFFamily,CFFamily,SFFamily Properties
        //TFFamily
        System.Windows.Media.FontFamily _TitleFontFamily;
        /// <summary>
        /// The title font family. Assigning null is accepted, and Apply then passes that null on to
        /// the converter.
        /// </summary>
        public System.Windows.Media.FontFamily TitleFontFamily
        {
            get { return _TitleFontFamily; }
            set
            {
                // FontFamily is compared by reference with != here, so an equal family held in a
                // new instance still counts as a change.
                if (this._TitleFontFamily != value)
                {
                    this._TitleFontFamily = value;
                    // The value is stored before OnChanged runs, so a handler that reads
                    // TitleFontFamily already sees the new family.
                    this.OnChanged();
                }
            }
        }
        //AFFamily
        System.Windows.Media.FontFamily _AxisFontFamily;
        public System.Windows.Media.FontFamily AxisFontFamily
        {
            get { return _AxisFontFamily; }
            set
            {
                if (this._AxisFontFamily != value)
                {
                    this._AxisFontFamily = value;
                    this.OnChanged();
                }
            }
        }
        //CFFamily
        System.Windows.Media.FontFamily _ContentFontFamily;
        public System.Windows.Media.FontFamily ContentFontFamily
        {
            get { return _ContentFontFamily; }
            set
            {
                if (this._ContentFontFamily != value)
                {
                    this._ContentFontFamily = value;
                    this.OnChanged();
                }
            }
        }
        //SFFamily
        System.Windows.Media.FontFamily _StatisticsFontFamily;
        public System.Windows.Media.FontFamily StatisticsFontFamily
        {
            get { return _StatisticsFontFamily; }
            set
            {
                if (this._StatisticsFontFamily != value)
                {
                    this._StatisticsFontFamily = value;
                    this.OnChanged();
                }
            }
        }
        #endregion
        #region ColorPattern Properties
        /// <summary>
        /// Backing fields for the four colours. The constructor sets their Color and Pattern
        /// members directly rather than going through the setters.
        /// </summary>
        private ColorPattern _TitleFontColor;
        private ColorPattern _AxisFontColor;
        private ColorPattern _ContentFontColor;
        private ColorPattern _StatisticsFontColor;

        public ColorPattern TitleFontColor
        {
            get { return this._TitleFontColor; }
            set
            {
                // In RestoreDefaults this receives a newly built ColorPattern. Whether that counts
                // as a change depends on how != is defined for ColorPattern.
                if (this._TitleFontColor != value)
                {
                    this._TitleFontColor = value;
                    this.OnChanged();
                }
            }
        }

        public ColorPattern AxisFontColor
        {
            get { return this._AxisFontColor; }
            set
            {
                if (this._AxisFontColor != value)
                {
                    this._AxisFontColor = value;
                    this.OnChanged();
                }
            }
        }

        public ColorPattern ContentFontColor
        {
            get { return this._ContentFontColor; }
            set
            {
                if (this._ContentFontColor != value)
                {
                    this._ContentFontColor = value;
                    this.OnChanged();
                }
            }
        }

        public ColorPattern StatisticsFontColor
        {
            get { return this._StatisticsFontColor; }
            set
            {
                if (this._StatisticsFontColor != value)
                {
                    this._StatisticsFontColor = value;
                    this.OnChanged();
                }
            }
        }
        #endregion

        #region TitleIsBold, AxisIsBold, ContentIsBold, StatisticsIsBold Properties
        /// <summary>
        /// This initial false is replaced in the constructor by User_Options_TitleIsBold before any
        /// caller can read it.
        /// </summary>
        private bool _TitleIsBold = false;
        public bool TitleIsBold
        {
            get { return this._TitleIsBold; }
            set
            {
                // Bold is a plain bool, so assigning the same value again, for example true over
                // true, raises no change.
                if (this._TitleIsBold != value)
                {
                    this._TitleIsBold = value;
                    this.OnChanged();
                }
            }
        }
        private bool _AxisIsBold = false;
        public bool AxisIsBold
        {
            get { return this._AxisIsBold; }
            set
            {
                if (this._AxisIsBold != value)
                {
                    this._AxisIsBold = value;
                    this.OnChanged();
                }
            }
        }
        private bool _ContentIsBold = false;
        public bool ContentIsBold
        {
            get { return this._ContentIsBold; }
            set
            {
                if (this._ContentIsBold != value)
                {
                    this._ContentIsBold = value;
                    this.OnChanged();
                }
            }
        }
        private bool _StatisticsIsBold = false;
        public bool StatisticsIsBold
        {
            get { return this._StatisticsIsBold; }
            set
            {
                if (this._StatisticsIsBold != value)
                {
                    this._StatisticsIsBold = value;
                    this.OnChanged();
                }
            }
        }
        
        #endregion

        #region TitleFontSize, AxisFontSize, ContentFontSiz, StatisticsFontSize
        /// <summary>
        /// This initial 0 is replaced in the constructor by User_Options_TitleFontSize.
        /// </summary>
        private double _TitleFontSize = 0;
        public double TitleFontSize
        {
            get { return this._TitleFontSize; }
            set
            {
                // Sizes are doubles compared with !=. Assigning 12 over 12 raises nothing, but NaN
                // never equals itself, so assigning NaN raises OnChanged every time.
                if (this._TitleFontSize != value)
                {
                    this._TitleFontSize = value;
                    this.OnChanged();
                }
            }
        }
        private double _AxisFontSize = 0;
        public double AxisFontSize
        {
            get { return this._AxisFontSize; }
            set
            {
                if (this._AxisFontSize != value)
                {
                    this._AxisFontSize = value;
                    this.OnChanged();
                }
            }
        }
        private double _ContentFontSize = 0;
        public double ContentFontSize
        {
            get { return this._ContentFontSize; }
            set
            {
                if (this._ContentFontSize != value)
                {
                    this._ContentFontSize = value;
                    this.OnChanged();
                }
            }
        }
        /// <summary>
        /// Statistics size, handled like the other three. Apply saves it to
        /// User_Options_StatisticsFontSize, and RestoreDefaults sets it last of all the properties.
        /// </summary>
        private double _StatisticsFontSize = 0;
        public double StatisticsFontSize
        {
            get { return this._StatisticsFontSize; }
            set
            {
                if (this._StatisticsFontSize != value)
                {
                    this._StatisticsFontSize = value;
                    this.OnChanged();
                }
            }
        }
        #endregion
    }
}
