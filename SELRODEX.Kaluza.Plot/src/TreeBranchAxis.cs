/*
 * Draws a binary tree over a plot axis, where each branch name adds one tree level, so n branches
 * give 2^n leaf intervals along the line. Branch names sit in a list kept index-aligned with
 * PlotText child labels, which are bound to the axis's font, visibility, highlight and rollover
 * properties. Measure and arrange stack one row for the axis label and one per branch above the
 * line, and rendering uses the same row height to draw the tree recursively. Property callbacks
 * mirror values into fields, and the pen, typefaces and tick labels are built lazily and dropped
 * when their inputs change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
  public class TreeBranchAxis : LabeledAxis
  {
    /// <summary>
    /// Stroke, thickness and indent reuse AxisLine's properties through AddOwner, but with this
    /// axis's defaults and change callbacks.
    /// </summary>
    public static readonly DependencyProperty StrokeProperty = AxisLine.StrokeProperty.AddOwner(typeof(TreeBranchAxis), new FrameworkPropertyMetadata(PlotBrushes.DefaultLineStroke, FrameworkPropertyMetadataOptions.AffectsRender, StrokePropertyChangedCallback));

    public static readonly DependencyProperty StrokeThicknessProperty = AxisLine.StrokeThicknessProperty.AddOwner(typeof(TreeBranchAxis), new FrameworkPropertyMetadata(PlotConstants.DefaultStrokeThickness, FrameworkPropertyMetadataOptions.AffectsRender, StrokeThicknessPropertyChangedCallback));

    public static readonly DependencyProperty ShowBranchLabelsProperty = DependencyProperty.Register("ShowBranchLabels", typeof(bool), typeof(TreeBranchAxis), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure, ShowBranchLabelsPropertyChangedCallback));

    public static readonly DependencyProperty IndentProperty = AxisLine.IndentProperty.AddOwner(typeof(TreeBranchAxis), new FrameworkPropertyMetadata(PlotConstants.DefaultTreeBranchIndent, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure, IndentPropertyChangedCallback));

    /// <summary>
    /// The default of -1 means no path is highlighted; DrawTree highlights nothing for any negative
    /// value.
    /// </summary>
    public static readonly DependencyProperty HighlightPathProperty = DependencyProperty.Register("HighlightPath", typeof(int), typeof(TreeBranchAxis), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsRender, HighlightPathPropertyChangedCallback));

    public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TreeBranchAxis), new FrameworkPropertyMetadata(PlotConstants.DefaultFontFamily, TypefacePropertyChangedCallback));
    public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TreeBranchAxis), new FrameworkPropertyMetadata(FontStyles.Normal, TypefacePropertyChangedCallback));
    public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TreeBranchAxis), new FrameworkPropertyMetadata(FontWeights.Normal, TypefacePropertyChangedCallback));
    public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(TreeBranchAxis), new FrameworkPropertyMetadata(FontStretches.Normal, TypefacePropertyChangedCallback));
    public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TreeBranchAxis), new FrameworkPropertyMetadata(PlotConstants.DefaultFontSize, FontSizePropertyChangedCallback));

    public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TreeBranchAxis), new FrameworkPropertyMetadata(PlotBrushes.WindowText, ForegroundPropertyChangedCallback));

    /// <summary>
    /// These fields mirror the dependency property values and are kept current by the change
    /// callbacks, so the getters avoid GetValue.
    /// </summary>
    private Brush _Stroke;
    private double _StrokeThickness;
    /// <summary>
    /// _Pen, _Typeface, _HighlightTypeface and _TickLabels are lazy caches: null means they are
    /// rebuilt on next use.
    /// </summary>
    private Pen _Pen;
    private bool _ShowBranchLabels;
    private double _Indent;
    private int _HighlightPath;
    private Brush _Foreground;
    private Typeface _Typeface;
    private Typeface _HighlightTypeface;
    private double _FontSize;
    /// <summary>
    /// _Branches and _BranchLabels stay in step by index, so entry i of one is the name shown by
    /// entry i of the other.
    /// </summary>
    private readonly List<string> _Branches;
    private readonly List<PlotText> _BranchLabels;
    private List<FormattedText> _TickLabels;

    public TreeBranchAxis()
      : base(PlotConstants.DefaultTreeBranchAxisLabel)
    {
      // Change callbacks run only when a value changes, so the defaults are copied into the mirror
      // fields here.
      _Stroke = (Brush)GetValue(StrokeProperty);
      _StrokeThickness = (double)GetValue(StrokeThicknessProperty);
      _ShowBranchLabels = (bool)GetValue(ShowBranchLabelsProperty);
      _Indent = (double)GetValue(IndentProperty);
      _HighlightPath = (int)GetValue(HighlightPathProperty);
      _Foreground = (Brush)GetValue(ForegroundProperty);
      _FontSize = (double)GetValue(FontSizeProperty);

      Line = new AxisLine {Indent = Indent};

      // Keeps the line's indent and this axis's Indent in step in both directions.
      PlotUtilities.BindTwoWay(Line, AxisLine.IndentProperty, this, IndentProperty.Name);

      LabelMargin = 8.0;

      _Branches = new List<string>();
      _BranchLabels = new List<PlotText>();
    }

    public IList<string> Branches
    {
      // Callers get a read-only view; changes go through the branch label methods, which keep the
      // label list aligned.
      get { return _Branches.AsReadOnly(); }
    }

    internal Pen Pen
    {
      get
      {
        if (_Pen == null)
        {
          // Built from the cached stroke and thickness and frozen when possible; the stroke
          // callbacks clear it so the next use builds a new pen.
          var pen = new Pen(Stroke, StrokeThickness) {StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat};
          if (pen.CanFreeze)
          {
            pen.Freeze();
          }
          _Pen = pen;
        }
        return _Pen;
      }
    }

    internal Typeface Typeface
    {
      get { return _Typeface ?? (_Typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch)); }
    }

    internal Typeface HighlightTypeface
    {
      get { return _HighlightTypeface ?? (_HighlightTypeface = new Typeface(FontFamily, FontStyle, FontWeights.Bold, FontStretch)); }
    }

    internal double TickFontSize
    {
      // Includes Scale, which is why a scale change clears the cached tick labels.
      get { return FontSize * PlotConstants.TreeBranchTickLabelScale * Scale; }
    }

    internal IList<FormattedText> TickLabels
    {
      // Index 0 holds the negative text and index 1 the positive one, matching the child index 0
      // (left) and 1 (right) that DrawTree passes.
      get { return _TickLabels ?? (_TickLabels = new List<FormattedText>(2) {new FormattedText(PlotConstants.NegativeTreeBranchLabel, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, Typeface, TickFontSize, Foreground), new FormattedText(PlotConstants.PositiveTreeBranchLabel, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, Typeface, TickFontSize, Foreground)}); }
    }

    internal IList<PlotText> BranchLabels
    {
      get { return _BranchLabels; }
    }

    public Brush Stroke
    {
      get { return _Stroke; }
      set { SetValue(StrokeProperty, value); }
    }

    private static void StrokePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
    {
      var axis = (TreeBranchAxis)d;
      axis._Stroke = (Brush)eventArgs.NewValue;
      // Drops the cached pen so the next render rebuilds it with the new brush.
      axis._Pen = null;
    }

    public double StrokeThickness
    {
      get { return _StrokeThickness; }
      set { SetValue(StrokeThicknessProperty, value); }
    }

    private static void StrokeThicknessPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
    {
      var axis = (TreeBranchAxis)d;
      axis._StrokeThickness = (double)eventArgs.NewValue;
      axis._Pen = null;
    }

    public bool ShowBranchLabels
    {
      get { return _ShowBranchLabels; }
      set { SetValue(ShowBranchLabelsProperty, value); }
    }

    private static void ShowBranchLabelsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
    {
      var axis = (TreeBranchAxis)d;
      axis._ShowBranchLabels = (bool)eventArgs.NewValue;
    }

    public double Indent
    {
      get { return _Indent; }
      set { SetValue(IndentProperty, value); }
    }

    private static void IndentPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
    {
      var axis = (TreeBranchAxis)d;
      axis._Indent = (double)eventArgs.NewValue;
    }

    public int HighlightPath
    {
      get { return _HighlightPath; }
      set { SetValue(HighlightPathProperty, value); }
    }

    private static void HighlightPathPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
    {
      var axis = (TreeBranchAxis)d;
      axis._HighlightPath = (int)eventArgs.NewValue;
    }

    public FontFamily FontFamily
    {
      get { return (FontFamily)GetValue(FontFamilyProperty); }
      set { SetValue(FontFamilyProperty, value); }
    }

    public FontStyle FontStyle
    {
      get { return (FontStyle)GetValue(FontStyleProperty); }
      set { SetValue(FontStyleProperty, value); }
    }

    public FontWeight FontWeight
    {
      get { return (FontWeight)GetValue(FontWeightProperty); }
      set { SetValue(FontWeightProperty, value); }
    }

    public FontStretch FontStretch
    {
      get { return (FontStretch)GetValue(FontStretchProperty); }
      set { SetValue(FontStretchProperty, value); }
    }

    private static void TypefacePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
    {
      var axis = (TreeBranchAxis)d;
      // All three caches depend on the typeface, and label sizes change, so every measure is
      // invalidated.
      axis._Typeface = null;
      axis._HighlightTypeface = null;
      axis._TickLabels = null;
      axis.InvalidateAllMeasures();
    }

    public double FontSize
    {
      get { return _FontSize; }
      set { SetValue(FontSizeProperty, value); }
    }

    private static void FontSizePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
    {
      var axis = (TreeBranchAxis)d;
      axis._FontSize = (double)eventArgs.NewValue;
      axis._TickLabels = null;
      axis.InvalidateAllMeasures();
    }

    public Brush Foreground
    {
      get { return _Foreground; }
      set { SetValue(ForegroundProperty, value); }
    }

    private static void ForegroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
    {
      var axis = (TreeBranchAxis)d;
      var foreground = (Brush)eventArgs.NewValue;
      axis._Foreground = foreground;
      axis._TickLabels = null;
      // Existing branch labels are recoloured directly, while tick labels are rebuilt from the new
      // brush on the next render.
      foreach (var label in axis.BranchLabels)
      {
        label.SetForegroundColor(foreground);
      }
      axis.InvalidateVisual();
    }

    public void AddBranchLabel(string value)
    {
      // Appending is an insert at the current end.
      InsertBranchLabel(_Branches.Count, value);
    }

    public void InsertBranchLabel(int index, string value)
    {
      // An index outside 0..Count throws here, before any label is made, so both lists stay
      // aligned.
      _Branches.Insert(index, value);
      var label = new PlotText();
      BranchLabels.Insert(index, label);
      label.Text = value;
      Children.Add(label);
      label.Visibility = ShowBranchLabels ? Visibility.Visible : Visibility.Collapsed;
      label.TextWrapping = TextWrapping.Wrap;
      label.TextTrimming = TextTrimming.CharacterEllipsis;
      label.IsRolloverEnabled = IsRolloverEnabled;
      label.LayoutTransform = new ScaleTransform(Scale, Scale);
      label.FontFamily = FontFamily;
      label.FontSize = FontSize;
      label.FontStretch = FontStretch;
      label.FontStyle = FontStyle;
      label.FontWeight = FontWeight;
      label.SetForegroundColor(Foreground);
      // Visibility follows ShowBranchLabels; highlight and rollover are bound two-way, fonts
      // one-way from this axis.
      PlotUtilities.BindTwoWay(label, VisibilityProperty, this, ShowBranchLabelsProperty.Name, new BooleanToVisibilityConverter());
      PlotUtilities.BindTwoWay(label, PlotText.HighlightProperty, this, HighlightProperty.Name);
      PlotUtilities.BindTwoWay(label, PlotText.IsRolloverEnabledProperty, this, IsRolloverEnabledProperty.Name);
      PlotUtilities.BindOneWay(label, TextBlock.FontFamilyProperty, this, FontFamilyProperty.Name);
      PlotUtilities.BindOneWay(label, TextBlock.FontSizeProperty, this, FontSizeProperty.Name);
      PlotUtilities.BindOneWay(label, TextBlock.FontStretchProperty, this, FontStretchProperty.Name);
      PlotUtilities.BindOneWay(label, TextBlock.FontStyleProperty, this, FontStyleProperty.Name);
      PlotUtilities.BindOneWay(label, TextBlock.FontWeightProperty, this, FontWeightProperty.Name);
      // A new level doubles the leaf count and adds a label row, so this axis and its parent plot
      // are remeasured.
      Invalidate();
      if (Parent != null)
      {
        Parent.Invalidate();
      }
    }

    public void RemoveBranchLabel(int index)
    {
      _Branches.RemoveAt(index);
      var label = BranchLabels[index];
      BranchLabels.RemoveAt(index);
      Children.Remove(label);
      // Clears the two-way bindings so the removed label no longer writes values back to this
      // axis.
      BindingOperations.ClearBinding(label, PlotText.HighlightProperty);
      BindingOperations.ClearBinding(label, PlotText.IsRolloverEnabledProperty);
      Invalidate();
      if (Parent != null)
      {
        Parent.Invalidate();
      }
    }

    public void SetBranchLabel(int index, string value)
    {
      // Nothing to do when the name is unchanged.
      if (_Branches[index] == value)
      {
        return;
      }
      _Branches[index] = value;
      var label = BranchLabels[index];
      label.Text = value;
      // Only the text changes and the tree depth stays the same, so the parent is not invalidated.
      Invalidate();
    }

    public void SetBranchLabelError(int branchIndex, bool isError)
    {
      var label = BranchLabels[branchIndex];
      // When this branch is drawn on the highlighted path, the error flag makes its tick label use
      // the label's own foreground instead of the axis foreground.
      label.IsError = isError;
    }

    public override void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions)
    {
      base.GetTickPositions(largeTickPositions, smallTickPositions);
      // Small ticks are derived from the large ones, so a scratch list is made when the caller
      // asks only for small ticks.
      if (largeTickPositions == null && smallTickPositions != null)
      {
        largeTickPositions = new List<double>();
      }
      // Calculate 2^node_count.
      int size = 1 << _Branches.Count;
      // Example: 2 branches and a line length of 400 give size 4 and increment 100, so the large
      // ticks are 0, 100, 200, 300, 400: size + 1 floored boundaries of equal leaf intervals,
      // ending at the exact length.
      double increment = Math.Abs(Line.Length) / size;
      if (largeTickPositions != null)
      {
        largeTickPositions.Add(0.0);
        for (int index = 1; index < size; index++)
        {
          largeTickPositions.Add(Math.Floor(index * increment));
        }
        largeTickPositions.Add(Line.Length);
      }
      if (smallTickPositions == null)
      {
        return;
      }
      // Without a legend there is nothing to subdivide by, so no small ticks are made.
      if (Parent == null || Parent.Legend == null)
      {
        return;
      }
      // Each leaf interval is split into effectCount equal parts, giving effectCount - 1 small
      // ticks; for example, 2 legend entries give effectCount 3, so the interval 0..100 gets ticks
      // at 33 and 66.
      int effectCount = Parent.Legend.Entries.Count + 1;
      for (int largeTickIndex = 0; largeTickIndex < size; largeTickIndex++)
      {
        double step = (largeTickPositions[largeTickIndex + 1] - largeTickPositions[largeTickIndex]) / effectCount;
        for (int smallTickIndex = 1; smallTickIndex < effectCount; smallTickIndex++)
        {
          smallTickPositions.Add(Math.Floor(largeTickPositions[largeTickIndex] + smallTickIndex * step));
        }
      }
    }

    protected override Size MeasureAxis(Size size, bool measured)
    {
      double scale = Scale;
      // The first pass (measured false) sets label size limits, and the second pass adds the
      // height of the label rows to the size.
      if (!measured)
      {
        double indent = Indent * scale;
        // Unbounded width falls back to AxisLength; otherwise it is half the width left after the
        // indent.
        double axisHalfWidth = 0.5 * (double.IsInfinity(size.Width) ? AxisLength : (size.Width - indent));
        double labelHeight = 0.0;
        if (ShowLabels)
        {
          labelHeight = MeasureLabelHeight(Labels[0]);
          // Limits are divided by scale because labels carry a ScaleTransform layout transform, so
          // their own sizes are in unscaled units.
          Labels[0].MaxWidth = (indent + axisHalfWidth) / scale;
          Labels[0].MaxHeight = labelHeight / scale;
        }
        if (ShowBranchLabels)
        {
          foreach (var label in BranchLabels)
          {
            // labelHeight is a running maximum, so a later label never gets a smaller height limit
            // than an earlier one.
            labelHeight = Math.Max(labelHeight, MeasureLabelHeight(label));
            // Each level has twice as many nodes, so each branch label gets half the previous
            // width; for example, width 820, indent 20 and scale 1 start at 400, so branch 0 may
            // use 20 + 200 and branch 1 may use 20 + 100.
            axisHalfWidth /= 2.0;
            label.MaxWidth = (indent + axisHalfWidth) / scale;
            label.MaxHeight = labelHeight / scale;
          }
        }
      }
      else
      {
        // There is one row per branch plus one for the axis label, each as tall as the taller
        // first label plus a margin above and below; ScaledLabelMargin is used instead when branch
        // labels are absent or hidden.
        double labelHeight = Math.Max(ShowLabels ? Labels[0].DesiredSize.Height : 0.0, ShowBranchLabels && BranchLabels.Count > 0 ? BranchLabels[0].DesiredSize.Height : ScaledLabelMargin);
        size.Height += Math.Ceiling((labelHeight + 2.0 * ScaledLabelMargin) * (BranchLabels.Count + 1));
      }
      return size;
    }

    protected override void ArrangeAxis(Size arrangeSize)
    {
      // This row height is computed the same way in MeasureAxis and OnRenderInternal, so the
      // labels line up with the tree levels.
      double levelHeight = Math.Max(ShowLabels ? Labels[0].DesiredSize.Height : 0.0, BranchLabels.Count > 0 && ShowBranchLabels ? BranchLabels[0].DesiredSize.Height : ScaledLabelMargin);

      // The line sits below all rows, clamped so it stays inside the arranged height.
      double top = Math.Min(Math.Ceiling((levelHeight + 2.0 * ScaledLabelMargin) * (BranchLabels.Count + 1)), arrangeSize.Height);
      Canvas.SetLeft(Line, 0.0);
      Canvas.SetTop(Line, top);

      Canvas.SetLeft(Labels[0], 0.0);
      Canvas.SetTop(Labels[0], ScaledLabelMargin);
      for (int index = 0; index < BranchLabels.Count; index++)
      {
        var label = BranchLabels[index];
        // Branch i goes in row i + 1, below the axis label row, offset by one margin.
        top = (index + 1) * (levelHeight + 2.0 * ScaledLabelMargin) + ScaledLabelMargin;
        Canvas.SetLeft(label, 0.0);
        Canvas.SetTop(label, top);
      }
    }

    protected override void OnRenderInternal(DrawingContext dc)
    {
      base.OnRenderInternal(dc);
      double levelHeight = Math.Max(ShowLabels ? Labels[0].DesiredSize.Height : 0.0, BranchLabels.Count > 0 && ShowBranchLabels ? BranchLabels[0].DesiredSize.Height : ScaledLabelMargin);
      var tickPositions = new List<double>();
      GetTickPositions(tickPositions, null);
      // Walks backwards, inserting the midpoint of each neighbouring pair, so the indices still to
      // visit are unchanged; with one branch and length 200, 0, 100, 200 becomes 0, 50, 100, 150,
      // 200.
      int index = tickPositions.Count - 1;
      while (index-- > 0)
      {
        double tickPosition = 0.5 * (tickPositions[index] + tickPositions[index + 1]);
        tickPositions.Insert(index + 1, tickPosition);
      }
      // Dropping the ends leaves 2^(n+1) - 1 positions in the left-to-right order of a complete
      // tree, with leaf midpoints alternating with inner large ticks, for example 50, 100, 150
      // (leaf, root, leaf).
      tickPositions.RemoveAt(tickPositions.Count - 1);
      tickPositions.RemoveAt(0);
      // The last position index is DrawTree's right bound; the root starts at y 0 with level equal
      // to the branch count and index -1, so it gets no tick label.
      int level = tickPositions.Count - 1;
      DrawTree(dc, Pen, Line.WorldToDisplay(tickPositions, 0.0, false), HighlightPath, 0, level, 0.0, levelHeight + 2.0 * ScaledLabelMargin, BranchLabels.Count, -1);
    }

    protected override void UpdateLabelTransform()
    {
      base.UpdateLabelTransform();
      // One shared transform is given to all branch labels, matching the scale given to new
      // labels.
      var transform = new ScaleTransform(Scale, Scale);
      foreach (var label in BranchLabels)
      {
        label.LayoutTransform = transform;
      }
    }

    internal override void OnHitAxis(MouseButtonEventArgs e)
    {
      if (!e.Handled && e.ButtonState == MouseButtonState.Released)
      {
        // Scans labels from last to first; the first one under the mouse marks the event handled
        // and raises a label hit with its branch index.
        int index = BranchLabels.Count;
        while (index-- > 0)
        {
          if (BranchLabels[index].IsMouseOver)
          {
            e.Handled = true;
            OnHitAxis(new HitAxisRoutedEventArgs(e, Orientation, HitAxisLocation.Label, index));
            return;
          }
        }
      }
      base.OnHitAxis(e);
    }

    protected override void OnScaleChanged()
    {
      // Tick label font size includes Scale, so the cached tick labels must be rebuilt.
      _TickLabels = null;
      base.OnScaleChanged();
    }

    /// <summary>
    /// Draws the node at the middle of positions[left..right] as a vertical stem one row tall from
    /// y; if level is above 0, it then draws a horizontal bar to the middles of the left and right
    /// halves and recurses into both with level - 1. Index is -1 for the root, 0 for a left child
    /// and 1 for a right one.
    /// </summary>
    private void DrawTree(DrawingContext dc, Pen pen, IList<double> positions, int path, int left, int right, double y, double height, int level, int index)
    {
      int indexMid = (left + right) / 2;
      double xMid = positions[indexMid];
      // Flooring x with a half-thickness offset and taking the ceiling of y keep the lines on
      // whole pixels.
      var p0 = new Point(Math.Floor(xMid) + 0.5 * pen.Thickness, Math.Ceiling(y));
      var p1 = new Point(p0.X, Math.Ceiling(y + height));
      if (level == 0)
      {
        // Leaf stems are stretched down to meet the axis line.
        p1.Y += Line.DesiredSize.Height - Line.StrokeThickness;
      }
      if (index < 0)
      {
        dc.DrawLine(pen, p0, p1);
      }
      else
      {
        var tickLabel = TickLabels[index];
        if (path >= 0)
        {
          int bitDepth = level;
          // A child at level L is on the path only when bit L of path equals its index, so the top
          // branch uses the highest bit; with 2 branches and path 2 (binary 10), the root's right
          // child and then its left child are highlighted. A mismatch sets path to -1 for this
          // whole subtree.
          if (((path >> bitDepth) & 1) != index)
          {
            path = -1;
          }
          else
          {
            // Children of the root have level n - 1 and map to branch 0, so deeper levels map to
            // later branches.
            int branchIndex = _Branches.Count - 1 - level;
            string text = _Branches[branchIndex] + tickLabel.Text;
            Brush foreground = BranchLabels[branchIndex].IsError ? BranchLabels[branchIndex].Foreground : Foreground;
            // The highlighted label is the branch name followed by the tick text, drawn in the
            // bold typeface.
            tickLabel = new FormattedText(text, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, HighlightTypeface, TickFontSize, foreground);
          }
        }
        // The stem is split around the label: a line runs to the label's top, the label is centred
        // on x, and a line runs from its bottom to the row end.
        var p2 = new Point(p1.X, Math.Ceiling(y + 0.5 * (height - tickLabel.Height)));
        dc.DrawLine(pen, p0, p2);
        var labelOrigin = new Point(Math.Floor(xMid - 0.5 * tickLabel.Width), p2.Y);
        dc.DrawText(tickLabel, labelOrigin);
        var p3 = new Point(p2.X, p2.Y + tickLabel.Height);
        dc.DrawLine(pen, p3, p1);
      }
      // Level 0 nodes are leaves, so recursion stops there.
      if (level <= 0)
      {
        return;
      }
      // These are the middles of the halves [left, mid - 1] and [mid + 1, right]; for example,
      // left 0 and right 2 give mid 1, with children at 0 and 2.
      int indexLeft = (left + indexMid - 1) / 2;
      int indexRight = (indexMid + 1 + right) / 2;
      double xLeft = positions[indexLeft];
      double xRight = positions[indexRight];
      p0 = new Point(Math.Floor(xLeft), p1.Y + 0.5 * pen.Thickness);
      p1 = new Point(Math.Floor(xRight), p0.Y);
      dc.DrawLine(pen, p0, p1);
      DrawTree(dc, pen, positions, path, left, indexMid - 1, y + height, height, level - 1, 0);
      DrawTree(dc, pen, positions, path, indexMid + 1, right, y + height, height, level - 1, 1);
    }

    private static double MeasureLabelHeight(PlotText label)
    {
      // Limits are cleared first, so the measured height is the label's natural height rather than
      // one capped by an earlier pass.
      label.MaxWidth = double.PositiveInfinity;
      label.MaxHeight = double.PositiveInfinity;
      label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      return label.DesiredSize.Height;
    }
  }
}
