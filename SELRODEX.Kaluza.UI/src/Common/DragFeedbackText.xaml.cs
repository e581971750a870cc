using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>Displays the description of the dragged item under the cursor</summary>
    public partial class DragFeedbackText : UserControl
    {
        /// <summary>Initializes a new instance of the DragFeedbackText class</summary>
        public DragFeedbackText()
        {
            // The parameterless constructor leaves Description as an empty string, so the caption
            // is blank.
            this.InitializeComponent();
        }
        
        /// <summary>Initializes a new instance of the DragFeedbackText class</summary>
        /// <param name="description">Description to display</param>
        public DragFeedbackText(string description)
        {
            this.InitializeComponent();
            this.Description = description;
        }

        /// <summary>Dependency property for the <see cref="Description"/> property</summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(DragFeedbackText), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        /// <summary>Gets or sets the description to display</summary>
        public string Description
        {
            get { return (string)this.GetValue(DescriptionProperty); }
            set { this.SetValue(DescriptionProperty, value); }
        }
    }
}
