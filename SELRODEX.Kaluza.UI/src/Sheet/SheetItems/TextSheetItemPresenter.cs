using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using System.Windows;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;
namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Presents a model <see cref="TextSheetItem"/>.
    /// </summary>
    public class TextSheetItemPresenter : BaseSheetItemPresenter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextSheetItemPresenter"/> class.
        /// </summary>
        /// <param name="host">The sheet item host.</param>
        /// <param name="node">The node.</param>
        public TextSheetItemPresenter(ISheetItemHost host, SheetItemNode node) : base(host, node) { }

        /// <inheritdoc />
        protected internal override BaseSheetItemView CreateView() { return new TextSheetItemView(); }

        /// <inheritdoc />
        protected internal override BaseTool CreateInteractionTool()
        {
            // Outside normal interaction mode the item gets no tool, so it cannot be edited in
            // place.
            return Host.InteractionMode == InteractionMode.Normal ? new TextSheetItemInteractionTool(View) : null;
        }

        /// <summary>
        /// Background color.
        /// </summary>
        public Brush Background { get; set; }

        /// <summary>
        /// Foreground color.
        /// </summary>
        public Brush Foreground { get; set; }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public String Text { get; private set; }

        /// <summary>
        /// Gets the font family.
        /// </summary>
        public FontFamily FontFamily { get; private set; }

        /// <summary>
        /// Gets the font size.
        /// </summary>
        public Double FontSize { get; private set; }

        /// <summary>
        /// Gets the font style.
        /// </summary>
        public FontStyle FontStyle { get; private set; }

        /// <summary>
        /// Gets the font weight.
        /// </summary>
        public FontWeight FontWeight { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the line should be underlined.
        /// </summary>
        public Boolean IsUnderlined { get; private set; }

        /// <inheritdoc />
        protected override void UpdatePropertiesFromModel()
        {
            // Assumes the node always holds a TextSheetItem; any other item type makes ti null and
            // fails on the next line.
            var ti = Node.Item as TextSheetItem;
            Background = ti.GetBackgroundBrush();
            Foreground = ti.GetForegroundBrush();
            FontFamily = ti.GetFontFamily();
            FontSize = ti.GetFontSize();
            FontStyle = ti.GetFontStyle();
            FontWeight = ti.GetFontWeight();
            IsUnderlined = ti.GetUnderline();
            Text = ti.Text;
            // The base call runs after the text and font fields are set, so anything it triggers
            // sees the new values.
            base.UpdatePropertiesFromModel();
        }

        /// <summary>
        /// Commit the text
        /// </summary>
        /// <param name="newText">The new text</param>
        internal void CommitText(String newText)
        {
            // Unchanged text executes no action, so an edit that changes nothing adds no step to
            // the model.
            if (!String.Equals(Text, newText, StringComparison.CurrentCulture))
            {
                var selection = new SheetItemSelection(Host.WorklistEntryIndex, Node);
                Model.Execute(new SetTextAction(selection, newText));
            }
            else
            {
                // Without a model change nothing else refreshes the view, so it is redrawn here to
                // leave edit mode showing the stored text.
                View.Refresh();
            }
        }
    }
}
