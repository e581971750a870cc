// Stand-in for the WPF Toolkit (not served by any registry): maps its XAML namespace onto the
// stand-in's CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]
