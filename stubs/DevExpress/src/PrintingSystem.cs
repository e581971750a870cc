// Stand-in for the DevExpress printing library, which no registry serves: the printing system's
// page settings, margin events, command visibility and export options that the audit report
// calls. It keeps settings; it shows, prints and exports nothing.
namespace DevExpress.DocumentView
{
    using System.Drawing;

    public interface IPageSettings
    {
        SizeF PageSize { get; }
    }
}

namespace DevExpress.XtraPrinting
{
    using System;
    using System.Drawing;
    using System.Drawing.Printing;
    using DevExpress.DocumentView;

    [Flags]
    public enum MarginSide
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8
    }

    public class MarginsChangeEventArgs : EventArgs
    {
        public MarginSide Side { get; private set; }

        public float Value { get; private set; }
    }

    public delegate void MarginsChangeEventHandler(object sender, MarginsChangeEventArgs e);

    /// <summary>Page settings in hundredths of an inch.</summary>
    public class PrintingPageSettings : IPageSettings
    {
        public Margins Margins { get; set; }

        public PaperKind PaperKind { get; set; }

        public bool Landscape { get; set; }

        public SizeF PageSize { get; set; }
    }

    public enum PrintingSystemCommand
    {
        Open,
        SetupPage,
        FileMenu,
        Scale,
        ScaleToFit,
        Background,
        WatermarkText,
        ViewMenu,
        PageOptions,
        MultiplePages,
        ZoomMenu,
        FitToPage,
        ZoomOut,
        Zoom,
        ZoomIn,
        ZoomToPageWidth,
        ZoomToTextWidth,
        Print,
        PrintDirect
    }

    public enum CommandVisibility
    {
        None
    }

    /// <summary>
    /// The printing system of a report. No preview window is shown here, so no user changes
    /// margins or paper and nothing raises the two events; hidden commands have nothing to hide.
    /// </summary>
    public class PrintingSystemBase
    {
        public PrintingSystemBase()
        {
            PageSettings = new PrintingPageSettings { Margins = new Margins(100, 100, 100, 100), PaperKind = PaperKind.Letter, PageSize = new SizeF(850, 1100) };
        }

        public event MarginsChangeEventHandler AfterMarginsChange;

        public event EventHandler PageSettingsChanged;

        public PrintingPageSettings PageSettings { get; private set; }

        public void SetCommandVisibility(PrintingSystemCommand[] commands, CommandVisibility visibility)
        {
        }
    }

    public static class GraphicsUnitConverter
    {
        public static SizeF Convert(SizeF value, float fromDpi, float toDpi)
        {
            return new SizeF(value.Width * toDpi / fromDpi, value.Height * toDpi / fromDpi);
        }
    }

    public enum ExportOptionKind
    {
        Excel_AllowAdjustedColumnWidth,
        Excel_ExportMode,
        Excel_FitToPrintedPageWidth,
        Excel_ShowGridLines,
        HtmlDocument_ExportMode,
        HtmlDocument_RemoveSecondarySymbols,
        HtmlDocument_TitleFormat,
        Image_ExportMode,
        Mht_ExportMode,
        Mht_TitleFormat,
        PlainText_ExportMode,
        PlainText_Separator,
        RichText_ExportMode,
        RichText_PasteOptions,
        RichText_WordPrinterType
    }

    public class PrintPreviewExportOptions
    {
        public string DefaultFileName { get; set; }
    }

    /// <summary>Export settings of a report; no export dialog is shown here, so none is hidden.</summary>
    public class ExportOptions
    {
        public ExportOptions()
        {
            PrintPreview = new PrintPreviewExportOptions();
        }

        public PrintPreviewExportOptions PrintPreview { get; private set; }

        public void SetOptionsVisibility(ExportOptionKind[] options, bool visible)
        {
        }
    }
}
