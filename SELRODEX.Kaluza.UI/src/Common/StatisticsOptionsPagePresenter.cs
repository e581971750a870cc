/*
 * Holds the statistics options page's editable values: integer and float thousands separators,
 * float and percent decimal places, and fixed column export. The constructor copies the current
 * user settings into fields, and each property setter raises OnChanged only when the value
 * actually differs. Apply writes the fields back to the user settings. RestoreDefaults loads the
 * Default_ settings through the setters, so it raises change notifications and goes through the
 * decimal-place range check.
 */
using System;

namespace SELRODEX.Kaluza.UI.Common
{
	public class StatisticsOptionsPagePresenter : BaseOptionsPagePresenter
	{
		private bool _UseThousandsSeparatorInteger;
		private bool _UseThousandsSeparatorFloat;
		private int _NumberDecimalPlacesFloat;
		private int _NumberDecimalPlacesPercent;
		private bool _UseFixedColumnExport;

		/// <summary>
		/// Fields are assigned directly here, so loaded values skip the setters' range checks and
		/// raise no change notification.
		/// </summary>
		public StatisticsOptionsPagePresenter()
		{
			_UseThousandsSeparatorInteger = Properties.Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator;
			_UseThousandsSeparatorFloat = Properties.Settings.Default.User_Options_Statistics_Float_UseThousandsSeparator;
			_NumberDecimalPlacesFloat = Properties.Settings.Default.User_Options_Statistics_Float_NumberDecimalPlaces;
			_NumberDecimalPlacesPercent = Properties.Settings.Default.User_Options_Statistics_Percent_NumberDecimalPlaces;
			_UseFixedColumnExport = Properties.Settings.Default.User_Options_UseFixedColumnExport;
		}

		public override string CategoryName
		{
			get { return Properties.Resources.Common_Options_Statistics_Title; }
		}

		/// <summary>
		/// Only copies values into Settings.Default; this method does not call Save.
		/// </summary>
		public override void Apply()
		{
			Properties.Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator = UseThousandsSeparatorInteger;
			Properties.Settings.Default.User_Options_Statistics_Float_UseThousandsSeparator = UseThousandsSeparatorFloat;
			Properties.Settings.Default.User_Options_Statistics_Float_NumberDecimalPlaces = NumberDecimalPlacesFloat;
			Properties.Settings.Default.User_Options_Statistics_Percent_NumberDecimalPlaces = NumberDecimalPlacesPercent;
			Properties.Settings.Default.User_Options_UseFixedColumnExport = UseFixedColumnExport;
		}

		public override void RestoreDefaults()
		{
			UseThousandsSeparatorInteger = Properties.Settings.Default.Default_Options_Statistics_Integer_UseThousandsSeparator;
			UseThousandsSeparatorFloat = Properties.Settings.Default.Default_Options_Statistics_Float_UseThousandsSeparator;
			NumberDecimalPlacesFloat = Properties.Settings.Default.Default_Options_Statistics_Float_NumberDecimalPlaces;
			NumberDecimalPlacesPercent = Properties.Settings.Default.Default_Options_Statistics_Percent_NumberDecimalPlaces;
			UseFixedColumnExport = Properties.Settings.Default.Default_Options_UseFixedColumnExport;
		}

		public bool UseFixedColumnExport
		{
			get
			{
				return _UseFixedColumnExport;
			}
			set
			{
				if (_UseFixedColumnExport != value)
				{
					_UseFixedColumnExport = value;
					OnChanged();
				}
			}
		}

		public bool UseThousandsSeparatorInteger
		{
			get
			{
				return _UseThousandsSeparatorInteger;
			}
			set
			{
				if (_UseThousandsSeparatorInteger != value)
				{
					_UseThousandsSeparatorInteger = value;
					OnChanged();
				}
			}
		}

		public bool UseThousandsSeparatorFloat
		{
			get
			{
				return _UseThousandsSeparatorFloat;
			}
			set
			{
				if (_UseThousandsSeparatorFloat != value)
				{
					_UseThousandsSeparatorFloat = value;
					OnChanged();
				}
			}
		}

		public int NumberDecimalPlacesFloat
		{
			get
			{
				return _NumberDecimalPlacesFloat;
			}
			set
			{
				if (_NumberDecimalPlacesFloat != value)
				{
					// A value outside the configured minimum and maximum decimal places throws and
					// leaves the field unchanged. The check runs only when the value differs.
					// Example: with a range of 0 to 6, setting 7 throws.
					if (value < Properties.Settings.Default.Options_MinDecimalPlaces || value > Properties.Settings.Default.Options_MaxDecimalPlaces)
					{
						throw new InvalidOperationException("Setting NumberDecimalPlacesFloat outside of the allowable range");
					}

					_NumberDecimalPlacesFloat = value;
					OnChanged();
				}
			}
		}

		public int NumberDecimalPlacesPercent
		{
			get
			{
				return _NumberDecimalPlacesPercent;
			}
			set
			{
				if (_NumberDecimalPlacesPercent != value)
				{
					// Same range rule as NumberDecimalPlacesFloat, checked against the same
					// settings.
					if (value < Properties.Settings.Default.Options_MinDecimalPlaces || value > Properties.Settings.Default.Options_MaxDecimalPlaces)
					{
						throw new InvalidOperationException("Setting NumberDecimalPlacesPercent outside of the allowable range");
					}

					_NumberDecimalPlacesPercent = value;
					OnChanged();
				}
			}
		}
	}
}
