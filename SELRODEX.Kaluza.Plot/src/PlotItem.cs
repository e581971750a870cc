using System;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Defines the base of all plot data item classes.
	/// </summary>
	public class PlotItem
	{
		#region Public Events.

		/// <summary>
		/// Occurs after <see cref="OnChanged"/> has been called.
		/// </summary>
		public event EventHandler Changed;

		#endregion // Public Events.

		#region Protected Methods.

		/// <summary>
		/// Called by derived classes to notify PlotLibrarian of a data change.
		/// </summary>
		public void OnChanged()
		{
			// EventArgs.Empty is passed because Changed carries no payload.
			OnChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="Changed"/> event.
		/// </summary>
		/// <param name="e">An empty EventArgs instance.</param>
		protected virtual void OnChanged(EventArgs e)
		{
			// A handler is raised only if one is attached, and it always receives this item as the
			// sender.
			if (Changed != null)
				Changed(this, e);
		}

		#endregion // Protected Methods.
	}

	/// <summary>
	/// Defines a class for wrapping discrete values.
	/// </summary>
	public sealed class DiscreteValue : PlotItem
	{
		private string _Value;

		/// <summary>
		/// Gets or sets the value of this instance.
		/// </summary>
		public string Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				// Setting an equal string, including null to null, raises no Changed event.
				if (this._Value == value)
					return;
				this._Value = value;
				this.OnChanged();
			}
		}

		private bool _IsError;

		/// <summary>
		/// Gets or sets whether this instance is an error.
		/// </summary>
		public bool IsError
		{
			get
			{
				return this._IsError;
			}
			set
			{
				if (this._IsError == value)
					return;
				this._IsError = value;
				this.OnChanged();
			}
		}

		/// <summary>
		/// Initializes a new instance of <see cref="DiscreteValue"/> class.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="isError"></param>
		internal DiscreteValue(string value, bool isError)
		{
			// Changed can fire from inside the constructor, but no handler can be attached yet, so
			// those calls have no effect.
			this.Value = value;
			this.IsError = isError;
		}
	}
} // namespace SELRODEX.Kaluza.Plot
