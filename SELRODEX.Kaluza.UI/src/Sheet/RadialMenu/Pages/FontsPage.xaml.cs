/*
 * Shows and edits the font settings (family, size, colour, bold, italic, underline) and the
 * background colour of the current sheet selection, in four groups: content, title, axis and
 * statistics. Update takes a SelectionState, merges the formats of the selected annotations or
 * sheet items into one TextFormat per group, and writes those values into the controls while the
 * Updating flag is set, so the change handlers ignore them. When the user edits a control,
 * OptionsChanged or BackgroundOptionsChanged builds formats from the controls and executes an
 * action on the host model. If any annotations are selected, the action targets the annotation
 * selection; otherwise it targets the sheet item selection. The Show* properties test the
 * selection type against flag masks and are re-announced after each Update. The defaults button
 * copies visible control values into user settings.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Res = SELRODEX.Kaluza.UI.Properties.Resources;


namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	public partial class FontsPage : UserControl, IRadialPage, INotifyPropertyChanged
	{
		public FontsPage()
		{
			InitializeComponent();
			// Pointing the DataContext at the page itself lets bindings in the page's XAML resolve
			// against the Show* properties declared below.
			this.DataContext = this;

			// Both registrations route to the same handler, which marks bubbling Click and
			// SelectionChanged events as handled once they reach the page, so ancestor elements do
			// not receive them as unhandled.
			AddHandler(Button.ClickEvent, new RoutedEventHandler(BubblingEventHandler));
			AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(BubblingEventHandler));
		}
		
		private void BubblingEventHandler( object sender, RoutedEventArgs e )
		{
			e.Handled = true;
		}
		
		/// <summary>
		/// Each category selects one format property of a sheet item (AxisFormat, TextFormat,
		/// TitleFormat or StatisticsFormat) and one group of controls on the page.
		/// </summary>
		enum TextFormatCategory
		{
			Axis,
			Content,
			Title,
			Statistics
		};
		
		/// <summary>
		/// Set by Update. While it is null, every Show* property returns false and both change
		/// handlers do nothing.
		/// </summary>
		private SelectionState			CurrentState;
		/// <summary>
		/// True only while Update writes values into the controls. The change handlers check it so
		/// that these programmatic writes do not execute model actions that echo the selection back
		/// to itself.
		/// </summary>
		private bool					Updating;
		/// <summary>
		/// Turns the selected font family items into invariant strings, both for
		/// TextFormat.FontFamily and for the user settings.
		/// </summary>
		private FontFamilyConverter 	FontFamilyConverter = new FontFamilyConverter();

		#region Visibility properties
		/// <summary>
		/// The masks are combined with bitwise OR, and each Show* property tests the selection type
		/// with a bitwise AND against a union of masks. A group therefore shows if any one of its
		/// flags is set. For example, Histogram is in TitleAndAxisAndContentTypes and
		/// TitleAndStatisticsTypes, so a histogram selection shows the title, axis, content and
		/// statistics options.
		/// </summary>
		private SelectionType TextTypes = SelectionType.Text | SelectionType.Annotation | SelectionType.PageNumber | SelectionType.Date;
		private SelectionType TitleAndAxisAndContentTypes = SelectionType.Histogram | SelectionType.Scatter | SelectionType.Overlay | SelectionType.Overlay_Dot | SelectionType.Overlay_Density;
		private SelectionType TitleAndAxisTypes = SelectionType.Tree | SelectionType.Comparison;
		private SelectionType TitleAndContentTypes = SelectionType.Radar;
		private SelectionType StatisticsTypes = SelectionType.Statistics | SelectionType.Information;
		private SelectionType TitleAndStatisticsTypes = SelectionType.Histogram | SelectionType.Scatter | SelectionType.Radar | SelectionType.Tree | SelectionType.Overlay | SelectionType.Statistics | SelectionType.Information | SelectionType.Comparison | SelectionType.Overlay_Dot | SelectionType.Overlay_Density;
		private SelectionType CytoSettingsType = SelectionType.CytoSettings;
		private SelectionType TitleTypes = SelectionType.InformationEx;

		/// <summary>
		/// Uses equality rather than a mask test, so only a selection whose type is exactly Text
		/// shows the maximize component. Text combined with any other flag hides it.
		/// </summary>
		public bool ShowMaximizeComponent { get { if ( CurrentState == null ) return false;  return CurrentState.SelectionType == SelectionType.Text; } }
		public bool ShowBackgroundColor { get { if ( CurrentState == null ) return false;  return ( CurrentState.SelectionType & TextTypes ) != 0; } }
		public bool ShowBlackBackground { get { if ( CurrentState == null ) return false;  return ( CurrentState.SelectionType & ( TitleAndAxisAndContentTypes | TitleAndAxisTypes | TitleAndContentTypes | StatisticsTypes | TitleTypes ) ) != 0; } }
		/// <summary>
		/// Title options appear for exactly the same selection types as the black background
		/// option.
		/// </summary>
		public bool ShowTitleOptions	{ get { return ShowBlackBackground; } }
		public bool ShowAxisOptions		{ get { if ( CurrentState == null ) return false;  return ( CurrentState.SelectionType & ( TitleAndAxisAndContentTypes | TitleAndAxisTypes ) ) != 0; } }
		public bool ShowContentOptions	{ get { if ( CurrentState == null ) return false;  return ( CurrentState.SelectionType & ( TextTypes | TitleAndContentTypes | TitleAndAxisAndContentTypes | CytoSettingsType ) ) != 0; } }
		public bool ShowStatisticsOptions	{ get { if ( CurrentState == null ) return false;  return ( CurrentState.SelectionType & TitleAndStatisticsTypes ) != 0; } }
		/// <summary>
		/// Requires both content options and a text-type flag. A radar selection, for example,
		/// shows content options but not italic or underline, because Radar is absent from
		/// TextTypes.
		/// </summary>
		public bool ShowItalicAndUnderline	{ get { if ( CurrentState == null || !ShowContentOptions ) return false;  return ( CurrentState.SelectionType & TextTypes ) != 0; } }
		#endregion

		#region IRadialPage
		public string		Header		{ get { return Res.Sheet_Fonts; } }
		public string		IconPath	{ get { return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/font.png"; } }
		#endregion
		
		#region Public methods
		/// <summary>
		/// With a null state the method stores the null and returns before the try block. It does
		/// not touch the controls and does not raise PropertyChanged, so bindings keep their
		/// previous values until the next Update.
		/// </summary>
		public void Update( SelectionState state )
		{
			CurrentState = state;

			if ( CurrentState == null )
				return;

			MaximizeComponent.Update(state);
			this.MaximizeComponent.Visibility = ShowMaximizeComponent ? Visibility.Visible : Visibility.Collapsed;

			// Each category is merged independently. A category with no matching items yields a
			// TextFormat whose properties are all null.
			TextFormat Content = AccumulateFormats( CurrentState, TextFormatCategory.Content );
			TextFormat Title = AccumulateFormats( CurrentState, TextFormatCategory.Title );
			TextFormat Axis = AccumulateFormats( CurrentState, TextFormatCategory.Axis );
			TextFormat Statistics = AccumulateFormats( CurrentState, TextFormatCategory.Statistics );

			// The background colour comes only from the merged content format and is split into a
			// palette colour and a separate alpha value for the opacity control.
			Pair<ColorPattern?, int> BackgroundColorAndAlpha = ColorPalette.SplitAlpha( Content.BackgroundColor );

			try
			{
				// The flag must be set before any control is assigned, because each assignment can
				// raise the change events that reach OptionsChanged or BackgroundOptionsChanged.
				Updating = true;

				BackgroundOpacity.Value			= BackgroundColorAndAlpha.Second;
				BackgroundColor.SelectedItem	= BackgroundColorAndAlpha.First;

				ContentFontFamily.SelectedItem	= Content.FontFamily.FontFamilyClass( );
				ContentFontSize.Value			= Content.FontSize;
				ContentFontColor.SelectedItem	= Content.ForegroundColor;
				ContentFontIsBold.IsChecked		= Content.Bold;
				ContentFontIsItalic.IsChecked	= Content.Italic;
				ContentFontIsUnderline.IsChecked = Content.Underline;
				
				TitleFontColor.SelectedItem		= Title.ForegroundColor;
				TitleFontFamily.SelectedItem	= Title.FontFamily.FontFamilyClass();
				TitleFontIsBold.IsChecked		= Title.Bold;
				TitleFontSize.Value				= Title.FontSize;
				
				AxisFontColor.SelectedItem		= Axis.ForegroundColor;
				AxisFontFamily.SelectedItem		= Axis.FontFamily.FontFamilyClass();
				AxisFontIsBold.IsChecked		= Axis.Bold;
				AxisFontSize.Value				= Axis.FontSize;

				StatisticsFontColor.SelectedItem = Statistics.ForegroundColor;
				StatisticsFontFamily.SelectedItem = Statistics.FontFamily.FontFamilyClass();
				StatisticsFontIsBold.IsChecked = Statistics.Bold;
				StatisticsFontSize.Value = Statistics.FontSize;
			}
			finally
			{
				// The finally block resets the flag even if an assignment throws. Raising
				// PropertyChanged with an empty name tells bindings to re-read every property,
				// which refreshes all of the Show* values at once.
				Updating = false;

				if ( PropertyChanged != null )
					PropertyChanged( this, new PropertyChangedEventArgs( String.Empty ) );
			}
		}
		#endregion

		/// <summary>
		/// Seeds foreground, size, family and bold from the first format. Background, underline and
		/// italic are seeded from the first format that has all three set. Every format is then
		/// folded in through RadialMenuUtilities.MergeValues. The last three are merged only from
		/// formats where they are non-null, so a format lacking them leaves the accumulated value
		/// untouched. An empty list returns a format with every property null.
		/// </summary>
		private static TextFormat AccumulateFormats( SelectionState currentState, TextFormatCategory category )
		{
			IList<TextFormat>	Formats = GetAccumulatedFormats( currentState, category );

			TextFormat	Accumulated = new TextFormat { ForegroundColor = Formats.Count > 0 ? Formats[ 0 ].ForegroundColor : null, FontSize = Formats.Count > 0 ? Formats[ 0 ].FontSize : null, FontFamily = Formats.Count > 0 ? Formats[ 0 ].FontFamily : null, Bold = Formats.Count > 0 ? Formats[ 0 ].Bold : null };
			TextFormat	BackgroundFormat = Formats.FirstOrDefault( T => T.BackgroundColor != null && T.Underline != null && T.Italic != null );

			Accumulated.BackgroundColor	= BackgroundFormat != null ? BackgroundFormat.BackgroundColor : null;
			Accumulated.Underline		= BackgroundFormat != null ? BackgroundFormat.Underline : null;
			Accumulated.Italic			= BackgroundFormat != null ? BackgroundFormat.Italic : null;

			foreach ( TextFormat Each in Formats )
			{
				Accumulated.ForegroundColor	= RadialMenuUtilities.MergeValues( Accumulated.ForegroundColor, Each.ForegroundColor );
				Accumulated.FontSize		= RadialMenuUtilities.MergeValues( Accumulated.FontSize, Each.FontSize );
				Accumulated.FontFamily		= RadialMenuUtilities.MergeValues( Accumulated.FontFamily, Each.FontFamily );
				Accumulated.Bold			= RadialMenuUtilities.MergeValues( Accumulated.Bold, Each.Bold );

				if ( Each.BackgroundColor != null )
					Accumulated.BackgroundColor		= RadialMenuUtilities.MergeValues( Accumulated.BackgroundColor, Each.BackgroundColor );
				if ( Each.Underline != null )
					Accumulated.Underline			= RadialMenuUtilities.MergeValues( Accumulated.Underline, Each.Underline  );
				if ( Each.Italic != null )
					Accumulated.Italic				= RadialMenuUtilities.MergeValues( Accumulated.Italic, Each.Italic );
			}

			return Accumulated;
		}

		/// <summary>
		/// When annotations are selected, the content category comes only from the annotations,
		/// sanitized against the annotation default, and sheet items are ignored. The other three
		/// categories are always read from the sheet items, whether or not annotations are
		/// selected. Items whose type a helper does not list add nothing, so the returned list can
		/// be shorter than the selection.
		/// </summary>
		private static IList<TextFormat> GetAccumulatedFormats( SelectionState state, TextFormatCategory category )
		{
			TextFormat			AnnotationDefault = AnnotationFormatUtilities.DefaultTextFormat;

			if ( state.Annotations.Count > 0 && category == TextFormatCategory.Content )
				return state.Annotations.ConvertAll( a => SanitizeFormat( a.TextFormat, AnnotationDefault ) );

			var		Results = new List<TextFormat>( );

			foreach ( SheetItem Each in state.SheetItems.ConvertAll( a => a.Item ) )
				switch ( category )
				{
				case TextFormatCategory.Axis:
					AddAxisFormat( Results, Each );
					break;
				case TextFormatCategory.Content:
					AddContentFormat( Results, Each );
					break;
				case TextFormatCategory.Title:
					AddTitleFormat( Results, Each );
					break;
				case TextFormatCategory.Statistics:
					AddStatisticsFormat( Results, Each );
					break;
				default:
					// Reached only if a new TextFormatCategory value is added without a matching
					// case here.
					throw new NotImplementedException();
				}

			return Results;
		}

		/// <summary>
		/// Only tree, histogram, overlay, scatter and correlation items contribute an axis format,
		/// filled in from SheetItem.DefaultAxisFormat.
		/// </summary>
		private static void AddAxisFormat( List<TextFormat> results, SheetItem item )
		{
			var		AxisDefault = SheetItem.DefaultAxisFormat;

			if ( item is TreePlotSheetItem || item is HistogramPlotSheetItem || item is OverlaySheetItem || item is ScatterPlotSheetItem || item is CorrelationSheetItem )
				results.Add( SanitizeFormat( item.AxisFormat, AxisDefault ) );
		}

		/// <summary>
		/// Text-like items (text, page number, date and time, cyto settings) fall back to the text
		/// item defaults. Plots, statistics and information items fall back to
		/// SheetItem.DefaultTextFormat. A missing property can therefore resolve to different
		/// values depending on the item type.
		/// </summary>
		private static void AddContentFormat( List<TextFormat> results, SheetItem item )
		{
			TextFormat	ContentDefault = SheetItem.DefaultTextFormat;
			TextFormat	TextDefault = TextSheetItemFormatUtilities.DefaultTextFormat;
			
			if ( item is TextSheetItem || item is PageNumberSheetItem || item is DateTimeSheetItem || item is CytoSettingsSheetItem )
				results.Add( SanitizeFormat( item.TextFormat, TextDefault ) );
			else if ( item is HistogramPlotSheetItem || item is ScatterPlotSheetItem || item is RadarPlotSheetItem || item is OverlaySheetItem || item is StatisticsSheetItem || item is InformationSheetItem )
				results.Add( SanitizeFormat( item.TextFormat, ContentDefault ) );
		}

		/// <summary>
		/// Statistics formats come from the plot, correlation, statistics and information items and
		/// are filled from SheetItem.DefaultStatisticsFormat.
		/// </summary>
		private static void AddStatisticsFormat( List<TextFormat> results, SheetItem item )
		{
			TextFormat	StatisticsDefault = SheetItem.DefaultStatisticsFormat;

			if ( item is HistogramPlotSheetItem || item is ScatterPlotSheetItem || item is TreePlotSheetItem || item is OverlaySheetItem || item is RadarPlotSheetItem || item is CorrelationSheetItem || item is StatisticsSheetItem || item is InformationSheetItem )
				results.Add( SanitizeFormat( item.StatisticsFormat, StatisticsDefault ) );
		}

		/// <summary>
		/// The title list matches the statistics list plus InformationExSheetItem, whose selection
		/// type forms TitleTypes.
		/// </summary>
		private static void AddTitleFormat( List<TextFormat> results, SheetItem item )
		{
			TextFormat	TitleDefault = SheetItem.DefaultTitleFormat;

			if ( item is HistogramPlotSheetItem || item is ScatterPlotSheetItem || item is TreePlotSheetItem || item is OverlaySheetItem || item is RadarPlotSheetItem || item is CorrelationSheetItem || item is StatisticsSheetItem || item is InformationSheetItem || item is InformationExSheetItem )
				results.Add( SanitizeFormat( item.TitleFormat, TitleDefault ) );
		}

		/// <summary>
		/// Copies the format into a new TextFormat so the source is not written here. Each property
		/// that is null is then taken from the default. A property that is null in both stays null
		/// and is later treated like an unset value during merging.
		/// </summary>
		private static TextFormat SanitizeFormat( TextFormat format, TextFormat defaultFormat )
		{
			var		Clone = new TextFormat();

			format.CopyTo( Clone );

			if ( Clone.Underline == null )
				Clone.Underline = defaultFormat.Underline;
			if ( Clone.Italic == null )
				Clone.Italic = defaultFormat.Italic;
			if ( Clone.ForegroundColor == null )
				Clone.ForegroundColor = defaultFormat.ForegroundColor;
			if ( Clone.FontSize == null )
				Clone.FontSize = defaultFormat.FontSize;
			if ( Clone.FontFamily == null)
				Clone.FontFamily = defaultFormat.FontFamily;
			if ( Clone.Bold == null )
				Clone.Bold = defaultFormat.Bold;
			if ( Clone.BackgroundColor == null )
				Clone.BackgroundColor = defaultFormat.BackgroundColor;

			return Clone;
		}

		/// <summary>
		/// Every call rebuilds all four formats from every control, whichever control raised the
		/// event, and sends them together in one SetFormatOptionsAction. The axis, title and
		/// statistics formats leave italic, underline and background unset. A combo box with no
		/// selection casts to a null colour.
		/// </summary>
		private void OptionsChanged( object sender, RoutedEventArgs e )
		{
			if ( Updating || CurrentState == null  )
				return;

			var		Content = new TextFormat	
					{		 
						Bold			= ContentFontIsBold.IsChecked,
						FontFamily		= ContentFontFamily.SelectedItem == null ? null : FontFamilyConverter.ConvertToInvariantString( ContentFontFamily.SelectedItem ),
						FontSize		= ContentFontSize.Value,
						ForegroundColor	= ( ColorPattern? )ContentFontColor.SelectedItem,
						Italic			= ContentFontIsItalic.IsChecked,
						Underline		= ContentFontIsUnderline.IsChecked
					};

			var		Axis = new TextFormat
					{
						Bold			= AxisFontIsBold.IsChecked,
						FontFamily		= AxisFontFamily.SelectedItem == null ? null : FontFamilyConverter.ConvertToInvariantString( AxisFontFamily.SelectedItem ),
						FontSize		= AxisFontSize.Value ,
						ForegroundColor	= ( ColorPattern? ) AxisFontColor.SelectedItem
					};
			
			var		Title = new TextFormat		
					{		
						Bold			= TitleFontIsBold.IsChecked,
						FontFamily		= TitleFontFamily.SelectedItem == null ? null : FontFamilyConverter.ConvertToInvariantString( TitleFontFamily.SelectedItem ),
						FontSize		= TitleFontSize.Value,
						ForegroundColor	= ( ColorPattern? )TitleFontColor.SelectedItem
					};

			var		Statistics = new TextFormat
					{
						Bold = StatisticsFontIsBold.IsChecked,
						FontFamily = StatisticsFontFamily.SelectedItem == null ? null : FontFamilyConverter.ConvertToInvariantString( StatisticsFontFamily.SelectedItem ),
						FontSize = StatisticsFontSize.Value,
						ForegroundColor = ( ColorPattern? )StatisticsFontColor.SelectedItem
					};

			// Annotations take priority: if any are selected, the action targets the annotation
			// selection, otherwise the sheet item selection.
			CurrentState.Host.Model.Execute( new SetFormatOptionsAction( CurrentState.Annotations.Count != 0 ? CurrentState.AnnotationSelection : (ISelection) CurrentState.SheetItemSelection, Title, Content, Axis, Statistics, RadialMenuUtilities.IsNewInteraction() ));
		}

		/// <summary>
		/// Combines the selected palette colour with the opacity slider value, rounded to an int.
		/// For example, 49.6 becomes 50; Math.Round's default midpoint rule turns 2.5 into 2. No
		/// action is executed when MergeAlpha returns null.
		/// </summary>
		private void BackgroundOptionsChanged( object sender, RoutedEventArgs e )
		{
			if ( Updating || CurrentState == null )
				return;

			ColorPattern? Color = ColorPalette.MergeAlpha( ( ColorPattern? )BackgroundColor.SelectedItem, (int) Math.Round( BackgroundOpacity.Value ));

			if ( Color != null )
				CurrentState.Host.Model.Execute( new SetBackgroundColorAction( CurrentState.Annotations.Count != 0 ? CurrentState.AnnotationSelection : (ISelection) CurrentState.SheetItemSelection, Color.Value, RadialMenuUtilities.IsNewInteraction() ));
		}

		#region Event handlers
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Button clicks
		/// <summary>
		/// Runs the four setters before SetDefaultTextFormatsFromSettings, so the settings already
		/// hold the values just taken from the controls when that call runs.
		/// </summary>
		private void DefaultsButton_Click(object sender, RoutedEventArgs e)
		{

			SetTitleDefaults();
			SetAxisDefaults();
			SetContentDefaults();
			SetStatisticsDefaults();

			CommonExtensionMethods.SetDefaultTextFormatsFromSettings();
		}
		#endregion

		#region Defaults		
		/// <summary>
		/// Writes a value only when its control is visible and has a value. Hidden groups and empty
		/// or indeterminate controls leave the stored setting unchanged. IsVisible is also false
		/// for a control that is not loaded or has a hidden ancestor.
		/// </summary>
		private void SetTitleDefaults()
		{
			if (this.TitleFontColor.IsVisible && this.TitleFontColor.SelectedItem != null)
			{
				// The setting stores the Color of the ColorPattern, not the pattern itself.
				Properties.Settings.Default.User_Options_TitleFontColor = ((ColorPattern)this.TitleFontColor.SelectedItem).Color;
			}

			if (TitleFontFamily.IsVisible && this.TitleFontFamily.SelectedItem != null)
			{
				Properties.Settings.Default.User_Options_TitleFontFamily = FontFamilyConverter.ConvertToInvariantString(this.TitleFontFamily.SelectedItem);
			}
	
			if (this.TitleFontIsBold.IsVisible && this.TitleFontIsBold.IsChecked != null)
			{
				Properties.Settings.Default.User_Options_TitleIsBold = (bool)this.TitleFontIsBold.IsChecked;
			}

			if (this.TitleFontSize.IsVisible && this.TitleFontSize.Value != null)
			{
				Properties.Settings.Default.User_Options_TitleFontSize = (double)this.TitleFontSize.Value;
			}
		}
		/// <summary>
		/// Same rules as the title defaults, applied to the axis controls and their settings.
		/// </summary>
		private void SetAxisDefaults()
		{
			if (this.AxisFontColor.IsVisible && this.AxisFontColor.SelectedItem != null)
			{
				Properties.Settings.Default.User_Options_AxisFontColor = ((ColorPattern)this.AxisFontColor.SelectedItem).Color;
			}

			if (this.AxisFontFamily.IsVisible && this.AxisFontFamily.SelectedItem != null)
			{
				Properties.Settings.Default.User_Options_AxisFontFamily = FontFamilyConverter.ConvertToInvariantString(this.AxisFontFamily.SelectedItem);
			}

			if (this.AxisFontIsBold.IsVisible && this.AxisFontIsBold.IsChecked != null)
			{
				Properties.Settings.Default.User_Options_AxisIsBold = (bool)this.AxisFontIsBold.IsChecked;
			}

			if (this.AxisFontSize.IsVisible && this.AxisFontSize.Value != null)
			{
				Properties.Settings.Default.User_Options_AxisFontSize = (double)this.AxisFontSize.Value;
			}
		}
		/// <summary>
		/// Same rules as the title defaults, applied to the statistics controls and their settings.
		/// </summary>
		private void SetStatisticsDefaults()
		{
			if (this.StatisticsFontColor.IsVisible && this.StatisticsFontColor.SelectedItem != null)
			{
				Properties.Settings.Default.User_Options_StatisticsFontColor = ((ColorPattern)this.StatisticsFontColor.SelectedItem).Color;
			}

			if (this.StatisticsFontFamily.IsVisible && this.StatisticsFontFamily.SelectedItem != null)
			{
				Properties.Settings.Default.User_Options_StatisticsFontFamily = FontFamilyConverter.ConvertToInvariantString(this.StatisticsFontFamily.SelectedItem);
			}

			if (this.StatisticsFontIsBold.IsVisible && this.StatisticsFontIsBold.IsChecked != null)
			{
				Properties.Settings.Default.User_Options_StatisticsIsBold = (bool)this.StatisticsFontIsBold.IsChecked;
			}

			if (this.StatisticsFontSize.IsVisible && this.StatisticsFontSize.Value != null)
			{
				Properties.Settings.Default.User_Options_StatisticsFontSize = (double)this.StatisticsFontSize.Value;
			}
		}
		/// <summary>
		/// Only family, size, colour and bold are saved for content. Italic and underline are not
		/// written to settings here.
		/// </summary>
		private void SetContentDefaults()
		{
			if (this.ContentFontColor.IsVisible && this.ContentFontColor.SelectedItem != null)
			{
				Properties.Settings.Default.User_Options_ContentFontColor = ((ColorPattern)this.ContentFontColor.SelectedItem).Color;
			}

			if (this.ContentFontFamily.IsVisible && this.ContentFontFamily.SelectedItem != null)
			{
				Properties.Settings.Default.User_Options_ContentFontFamily = FontFamilyConverter.ConvertToInvariantString(this.ContentFontFamily.SelectedItem);
			}
			
			if (this.ContentFontIsBold.IsVisible && this.ContentFontIsBold.IsChecked != null)
			{
				Properties.Settings.Default.User_Options_ContentIsBold = (bool)this.ContentFontIsBold.IsChecked;
			}
			
			if (this.ContentFontSize.IsVisible && this.ContentFontSize.Value != null)
			{
				Properties.Settings.Default.User_Options_ContentFontSize = (double)this.ContentFontSize.Value;
			}
		}
		#endregion

		/// <summary>
		/// Adapts the SelectionChanged signature so that background colour changes go through the
		/// same guarded path as opacity changes.
		/// </summary>
		private void BackgroundColorSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			BackgroundOptionsChanged(sender, e);
		}

		/// <summary>
		/// Colour selection changes in any font group rebuild and send all four formats through
		/// OptionsChanged.
		/// </summary>
		private void ColorSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			OptionsChanged(sender, e);
		}

		/// <summary>
		/// Adapts numeric value changes from the font size controls to OptionsChanged, which
		/// ignores the old and new values carried in the event and re-reads every control.
		/// </summary>
		private void OptionsValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
		{
			OptionsChanged(sender, e);
		}


	}
}
