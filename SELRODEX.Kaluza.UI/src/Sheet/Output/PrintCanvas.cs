/*
 * Provides the abstract WPF panel that serves as one printed page of sheet items. It acts as the
 * item host and gives fixed print-mode answers: scale 1, selection tool, no adorners, no-op
 * invalidation and a model that is always valid. Derived canvases call SetStartAndEndText to build
 * the header rows and the page-number footer, and call Load to raise Loaded events and force a
 * layout pass while off screen. Unload undoes this by raising Unloaded events, clearing the
 * children and disposing the wrappers in _Wrappers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System.Windows.Controls;
using Panel = System.Windows.Controls.Panel;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
	using Sheet = SELRODEX.Kaluza.Model.Sheet;

	public abstract class PrintCanvas : Panel, ISheetItemHost
	{
		/// <summary>
		/// The footer shows pageNumber + 1, which would overflow at int.MaxValue.
		/// </summary>
		protected const string PageNumberError = "pageNumber too large. Must be less than int.MaxValue";
		private readonly Brush _PlotSheetSeparatorLineBrush = AllStyles.FindGlobalResource<LinearGradientBrush> ("brPlotSheetSeparatorLine");
		private readonly Brush _TextBrush = AllStyles.FindGlobalResource<SolidColorBrush> (SystemColors.WindowTextBrushKey);
		private readonly Brush _ErrorTextBrush = AllStyles.FindGlobalResource<Brush> ("brErrorHighlight");
		private readonly AnalysisModel _Model;
		private readonly Sheet _Sheet;
		private readonly WorklistEntry _Entry;
		/// <summary>
		/// The canvas owns these wrappers: it arranges them in ArrangeOverride and disposes them in
		/// Unload.
		/// </summary>
		private readonly List<RegularNodeWrapper> _Wrappers = new List<RegularNodeWrapper> ();
		/// <summary>
		/// The header rows and footer stay null until SetStartAndEndText runs.
		/// </summary>
		protected FormattedText _StartTextRow1;
		protected FormattedText _StartTextRow2;
		protected FormattedText _EndText;

		protected Brush PlotSheetSeparatorLineBrush {
			get { return _PlotSheetSeparatorLineBrush; }
		}

		protected Brush TextBrush {
			get { return _TextBrush; }
		}

		protected Brush ErrorTextBrush {
			get { return _ErrorTextBrush; }
		}

		protected PrintCanvas (Sheet sheet, WorklistEntry entry, AnalysisModel model, Size size) {
			_Sheet = sheet;
			_Entry = entry;
			_Model = model;

			// Gives child elements the same standard font theme that MakeFormattedText uses for
			// the header and footer.
			this.SetValue (Themes.FontThemeProperty, FontThemes.Standard);
			Width = size.Width;
			Height = size.Height;
		}

		/// <summary>
		/// Row 1 shows the data set name only for Ram containers, drawn in the error brush when
		/// DisplayNameError is set; for other containers it is empty text. Row 2 formats the
		/// protocol and sheet names. The footer is one-based, so page 0 prints as 1.
		/// </summary>
		protected void SetStartAndEndText (int pageNumber) {
			if (pageNumber == int.MaxValue) {
				throw new ArgumentOutOfRangeException ("pageNumber", PageNumberError);
			}
			if (WorklistEntry.ContainerType == ContainerType.Ram) {
				_StartTextRow1 = MakeFormattedText (WorklistEntry.DataSet.DisplayName,
					WorklistEntry.DataSet.DisplayNameError == null ? TextBrush : ErrorTextBrush);
			} else {
				_StartTextRow1 = MakeFormattedText (string.Empty, TextBrush);
			}
			_StartTextRow2 = MakeFormattedText (
				string.Format (CultureInfo.CurrentCulture, Properties.Resources.Sheet_PlotSheetPageTitle, WorklistEntry.Protocol.Name, _Sheet.Name),
				TextBrush);
			_EndText = MakeFormattedText (string.Format (CultureInfo.CurrentCulture, Properties.Resources.Sheet_PlotSheetPageNumber, (pageNumber + 1)),
				TextBrush);
		}

		protected static FormattedText MakeFormattedText (string text, Brush brush) {
			// use the standard font theme settings for all printing on the print canvas
			FontTheme fontTheme = Themes.FindFontTheme (FontThemes.Standard);
			var typeface = new Typeface (fontTheme.FontFamily, fontTheme.FontStyle, fontTheme.FontWeight, FontStretches.Normal);
			return new FormattedText (text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontTheme.FontSize, brush);
		}

		/// <summary>
		/// The canvas is never shown in a window, so Loaded must be raised by hand for items to
		/// initialize, followed by an explicit measure and arrange at the canvas's own size so
		/// layout exists before printing.
		/// </summary>
		protected void Load () {
			TriggerLoadedEvent (this);
			Measure (new Size (Width, Height));
			Arrange (new Rect (0, 0, Width, Height));
		}

		protected static void TriggerLoadedEvent (DependencyObject obj) {
			obj.WalkVisualTree (a => {
				var element = a as UIElement;
				if (element == null) {
					return;
				}
				element.RaiseEvent (new RoutedEventArgs (FrameworkElement.LoadedEvent, element));
				// Invalidating forces the following Measure to recompute with whatever the Loaded
				// handlers changed.
				element.InvalidateMeasure ();
			});
		}

		/// <summary>
		/// Unloaded is raised while the elements are still in the tree; the children are cleared
		/// and the wrappers disposed only after that, and the wrapper list is emptied so the canvas
		/// can be loaded again.
		/// </summary>
		public virtual void Unload () {
			this.WalkVisualTree (a => {
				var element = a as UIElement;
				if (element != null) {
					element.RaiseEvent (new RoutedEventArgs (FrameworkElement.UnloadedEvent, element));
				}
			});
			Children.Clear ();
			foreach (var wrapper in _Wrappers) {
				wrapper.Dispose ();
			}
			_Wrappers.Clear ();
		}

		/// <summary>
		/// Every wrapper gets the full page rectangle with zero offsets, so each one positions its
		/// own item inside the page.
		/// </summary>
		protected override Size ArrangeOverride (Size finalSize) {
			var rect = new Rect (finalSize);
			foreach (var item in _Wrappers) {
				item.Arrange (rect, 0, 0);
			}
			return finalSize;
		}

        #region ISheetItemHost Members

		public AnalysisModel Model {
			get { return _Model; }
		}

		public WorklistEntry WorklistEntry {
			get { return _Entry; }
		}

		public int WorklistEntryIndex {
			get { return Model.Worklist.IndexOf (_Entry); }
		}

		public IList<RegularNodeWrapper> Wrappers {
			get { return _Wrappers; }
		}

		/// <summary>
		/// Printing has no selection, so no adorner is created and Invalidate does nothing.
		/// </summary>
		public Adorner CreateSelectionAdorner (BaseSheetItemView itemView) {
			return null;
		}

		public void Invalidate () {
		}

		public Sheet Sheet {
			get { return _Sheet; }
		}

		public double ScaleFactor {
			get { return 1.0; }
		}

		public ScaleTransform ScaleTransform {
			get { return null; }
		}

		public SheetTool CurrentSheetToolType {
			get { return SheetTool.Selection; }
		}

		public InteractionMode InteractionMode {
			get { return InteractionMode.Print; }
		}

		public bool IsModelValid {
			get { return true; }
		}

		public bool ResetToDefaultTool () {
			return true;
		}

		#endregion
	}
}
