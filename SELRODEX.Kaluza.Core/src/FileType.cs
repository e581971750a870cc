/*
 * Defines the program's fixed set of file kinds as static instances, each pairing a dialog name
 * with its extensions. Each name is read from the resources once, when the static fields are first
 * initialized, so a later change of culture leaves them as they were.
 */
using SELRODEX.Kaluza.Core.Properties;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// A kind of file that the program opens or saves: the name a file dialog shows for it and
    /// its extensions, each with its leading dot, the first being the one a new file gets.
    /// </summary>
    public class FileType
    {
        public static readonly FileType Analysis = new FileType(Resources.FileType_Analysis, ".analysis");
        /// <summary>
        /// AnalysisList and Worklist have the same extension, so the extension alone cannot tell
        /// the two kinds apart.
        /// </summary>
        public static readonly FileType AnalysisList = new FileType(Resources.FileType_AnalysisList, ".analysislist");
        public static readonly FileType Protocol = new FileType(Resources.FileType_Protocol, ".protocol");
        public static readonly FileType Compensation = new FileType(Resources.FileType_Compensation, ".compensation");
        public static readonly FileType Composite = new FileType(Resources.FileType_Composite, ".composite");
        // The file the worklist's Save writes (AnalysisList) under the name the Open dialog offers.
        public static readonly FileType Worklist = new FileType(Resources.FileType_Worklist, ".analysislist");
        public static readonly FileType FCS = new FileType(Resources.FileType_FCS, ".fcs");
        public static readonly FileType LMD = new FileType(Resources.FileType_LMD, ".lmd");
        public static readonly FileType NaviosPRO = new FileType(Resources.FileType_NaviosPro, ".pro");
        public static readonly FileType QCP = new FileType(Resources.FileType_QCP, ".qcp");
        public static readonly FileType QCR = new FileType(Resources.FileType_QCR, ".qcr");
        public static readonly FileType CSV = new FileType(Resources.FileType_CSV, ".csv");
        public static readonly FileType TXT = new FileType(Resources.FileType_TXT, ".txt");
        public static readonly FileType PDF = new FileType(Resources.FileType_PDF, ".pdf");
        public static readonly FileType BMP = new FileType(Resources.FileType_BMP, ".bmp");
        public static readonly FileType GIF = new FileType(Resources.FileType_GIF, ".gif");
        /// <summary>
        /// JPG and TIFF list two extensions each; new files get the first, .jpg and .tif.
        /// </summary>
        public static readonly FileType JPG = new FileType(Resources.FileType_JPG, ".jpg", ".jpeg");
        public static readonly FileType PNG = new FileType(Resources.FileType_PNG, ".png");
        public static readonly FileType TIFF = new FileType(Resources.FileType_TIFF, ".tif", ".tiff");
        public static readonly FileType WDP = new FileType(Resources.FileType_WDP, ".wdp");
        public static readonly FileType Icon = new FileType(Resources.FileType_Icon, ".ico");
        public static readonly FileType License = new FileType(Resources.FileType_License, ".v2c");
        public static readonly FileType C2V = new FileType(Resources.FileType_ComputerFingerprint, ".c2v");

        /// <summary>
        /// The array is stored as passed, so Extensions[0] is the default extension. Called with no
        /// extensions, params gives an empty array and there is no default.
        /// </summary>
        public FileType(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }

        public string Name { get; private set; }

        public string[] Extensions { get; private set; }
    }
}
