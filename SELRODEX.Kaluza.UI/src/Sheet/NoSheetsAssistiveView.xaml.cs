namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Interaction logic for NoSheetsAssistiveView.xaml
    /// </summary>
    public partial class NoSheetsAssistiveView
    {
        public NoSheetsAssistiveView()
        {
            // Loads the empty XAML layout shown when no sheets exist.
            InitializeComponent();
        }
    }
}
