using System;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// A gate caption built as "Label Value Suffix", with single spaces only between parts that are
    /// present.
    /// </summary>
    public class PlotGateLabel
    {
        public PlotGateLabel(string label)
        {
            Label = label;
        }

        // This is the "real" text of the label, ie the name of the population
        public string Label { get; set; }

        // The optionally generated numerical value that goes with the content.
        public string Value { get; set; }

        // This is an optional suffix that will be appended to the text.
        public string Suffix { get; set; }

        // Intended for labels that are created with values that are unexpectedly
        // missing and should be considered erroneous.  If this property is set
        // to true, the content value (if set) will be rendered with the error highlight.
        public bool IsError { get; set; }

        public string Content
        {
            get
            {
                // Empty parts are dropped with their space, e.g. Label "P1", Value null, Suffix
                // "%" gives "P1 %".
                string content = AppendString(AppendString(Label, Value), Suffix);
                return content;
            }
        }

        public void AppendToLabel(string suffix)
        {
            Label = AppendString(Label, suffix);
        }

        public void AppendToLabelWithoutSpace(string suffix)
        {
            Label = AppendStringWithoutSpace(Label, suffix);
        }

        public FormattedText GetFormattedContent(GateLayer layer)
        {
            if (layer == null)
                throw new ArgumentNullException("layer");

            string content = Content;

            // Returns null rather than an empty FormattedText when there is nothing to show, so
            // callers must handle null.
            if (String.IsNullOrEmpty(content))
                return null;

            FormattedText text = new FormattedText(
                content,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                layer.Typeface,
                layer.FontSize * layer.Scale,
                layer.Foreground
                );

            if (IsError && !String.IsNullOrEmpty(Value))
            {
                // The value starts after the label and its joining space, e.g. Label "P1" puts it
                // at index 3. This holds because Content places Value right after Label.
                int start = String.IsNullOrEmpty(Label) ? 0 : Label.Length + 1;
                text.SetForegroundBrush(PlotBrushes.DefaultErrorHighlight, start, Value.Length);
            }

            return text;
        }

        #region Utility

        /// <summary>
        /// A null or empty suffix returns root unchanged, which may itself be null.
        /// </summary>
        private static string AppendString(string root, string suffix)
        {
            if (String.IsNullOrEmpty(suffix))
                return root;

            if (String.IsNullOrEmpty(root))
                return suffix;

            return root + " " + suffix;
        }

        private static string AppendStringWithoutSpace(string root, string suffix)
        {
            if (String.IsNullOrEmpty(suffix))
                return root;

            if (String.IsNullOrEmpty(root))
                return suffix;

            return root + suffix;
        }

        #endregion

    }
}
