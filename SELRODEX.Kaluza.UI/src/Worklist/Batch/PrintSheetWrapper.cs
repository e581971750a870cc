using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SELRODEX.Kaluza.Model;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	/// <summary>
	/// Wrapper around the Sheet datatype to allow it to be used with a CheckBox.
	/// </summary>
	public class PrintSheetWrapper : INotifyPropertyChanged, SELRODEX.Kaluza.UI.Common.IUpdateable
	{
        /// <summary>
        /// The underlying Sheet
        /// </summary>
        private readonly Model.Sheet _Sheet;

        /// <summary>
        /// Whether this sheet should be printed.
        /// </summary>
        private bool _ShouldPrint;

		/// <summary>
		/// PrintSheetWrapper constructor
		/// </summary>
		/// <param name="sheet">The sheet to wrap</param>
        /// <param name="configuredToPrint">The list of sheet names to print.</param>
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)", Justification = "No internationalization required.")]
		public PrintSheetWrapper(Model.Sheet sheet, IList<string> configuredToPrint)
		{
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

			_Sheet = sheet;

            // With a null list nothing is preselected. The names match case-insensitively, so
            // "Summary" matches "SUMMARY".
            ShouldPrint = configuredToPrint != null && configuredToPrint.Contains(this.Name, new EqualityComparer());
		}

		/// <summary>
		/// Equality comparer for sheet names.  This does a case-insensitive comparison of the names.
		/// </summary>
		private class EqualityComparer : IEqualityComparer<string>
		{
			public bool Equals(string x, string y)
			{
				return String.Equals(x, y, StringComparison.OrdinalIgnoreCase);
			}

			public int GetHashCode(string obj)
			{
				// The hash uses invariant upper case so that strings equal under OrdinalIgnoreCase
				// get the same hash code.
				return obj.ToUpper(CultureInfo.InvariantCulture).GetHashCode();
			}
		}

		/// <summary>
		/// Strongly typed accessor to the underlying wrapped sheet
		/// </summary>
		public Model.Sheet Sheet
		{
			get
			{
				return _Sheet;
			}
		}

		/// <summary>
		/// Accessor to the name of the sheet
		/// </summary>
		public string Name
		{
			get
			{
				return _Sheet.Name;
			}
		}

		#region CheckBox Binding Properties

		/// <summary>
		/// Boolean as to whether this sheet should be printed
		/// </summary>
		public bool ShouldPrint
		{
			get
			{
				return _ShouldPrint;
			}
			set
			{
				// PropertyChanged is raised only on a real change, so setting the same value again
				// does not refresh the bindings.
				if (_ShouldPrint != value)
				{
					_ShouldPrint = value;
                    this.OnChanged("ShouldPrint");
				}
			}
		}

		#endregion

		#region INotifyPropertyChanged Members

        /// <summary>
        /// Event for PropertyChanged
        /// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion


		#region IUpdateable Members

		public void Update()
		{
			// An empty property name tells WPF bindings to refresh every property of this object.
			OnChanged(string.Empty);
		}

		#endregion
	}
}
