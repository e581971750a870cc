// Stand-in for the DevComponents WPF ribbon library (not served by any registry): maps its XAML
// namespace onto the stand-in's CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://devcomponents.com/", "DevComponents.WpfRibbon")]
