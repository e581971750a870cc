using System.Windows.Input;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
	/// <summary>
	/// Represents the base class for all sheet tools.
	/// </summary>
	public abstract class BaseSheetTool : BaseTool
	{
		#region Private - Fields

		private SheetBaseView _SheetView;
		private PlotSheetView _PlotSheetView;
		private ReportSheetView _ReportSheetView;

		#endregion Private - Fields

		#region Constructors

		/// <summary>
		/// Constructs an instance of the class.
		/// </summary>
		protected BaseSheetTool(SheetBaseView view) : base(view)
		{
			_SheetView = view;
			// Only one of the two typed views is non-null, and both are null for any other sheet
			// view type.
			_PlotSheetView = _SheetView as PlotSheetView;
			_ReportSheetView = _SheetView as ReportSheetView;
		}

		#endregion Constructors

		#region Public - Properties

		/// <summary>
		/// Returns the attached <see cref="SheetBaseView"/> instance.
		/// </summary>
		public SheetBaseView View => SheetView;

		/// <summary>
		/// Returns the attached <see cref="SheetBaseView"/> instance.
		/// </summary>
		public SheetBaseView SheetView => _SheetView;

		/// <summary>
		/// Returns the attached <see cref="PlotSheetView"/> instance if available, else <c>null</c>.
		/// </summary>
		public PlotSheetView PlotSheetView => _PlotSheetView;

		/// <summary>
		/// Returns the attached <see cref="ReportSheetView"/> instance if available, else <c>null</c>.
		/// </summary>
		public ReportSheetView ReportSheetView => _ReportSheetView;

		/// <summary>
		/// Returns the <see cref="SheetBasePresenter"/> instance attached to the associated
		/// <see cref="SheetBaseView"/> instance. If no presenter is attached, returns null.
		/// </summary>
		public SheetBasePresenter SheetPresenter
		{
			get
			{
				// Returns null when unlinked, so callers must check for it before using the
				// presenter.
				if (SheetView.IsMVPLinked)
					return SheetView.Presenter;
				else
					return null;
			}
		}

		/// <summary>
		/// Returns the <see cref="PlotSheetPresenter"/> instance attached to the associated
		/// <see cref="PlotSheetView"/> instance if such an instance is available and a presenter
		/// is attached. If no presenter is attached, returns null. If no instances are available
		/// returns null.
		/// </summary>
		public PlotSheetPresenter PlotSheetPresenter
		{
			get
			{
				if (PlotSheetView != null && PlotSheetView.IsMVPLinked)
					return PlotSheetView.Presenter;
				return null;
			}
		}

		/// <summary>
		/// Returns the <see cref="ReportSheetPresenter"/> instance attached to the associated
		/// <see cref="ReportSheetView"/> instance if such an instance is available and a presenter
		/// is attached. If no presenter is attached, returns null. If no instances are available
		/// returns null.
		/// </summary>
		public ReportSheetPresenter ReportSheetPresenter
		{
			get
			{
				if (ReportSheetView != null && ReportSheetView.IsMVPLinked)
					return ReportSheetView.Presenter;
				return null;
			}
		}

		#endregion Public - Properties

		#region Internal - Methods

		internal virtual void UpdateScrollPoint()
		{
		}

		/// <summary>
		/// By default a tool disables every command and marks it handled, so the command is not
		/// offered to other handlers.
		/// </summary>
		internal virtual void OnCanExecuteCommand(CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			e.Handled = true;
		}

		internal virtual void OnExecuteCommand(ExecutedRoutedEventArgs e)
		{
		}

		#endregion Internal - Methods
	}
}
