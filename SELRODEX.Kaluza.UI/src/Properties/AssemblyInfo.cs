using System.Windows;

// The default styles of the controls that set their own DefaultStyleKey (TwoTemplateComboBox,
// EnhancedContextMenu) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
