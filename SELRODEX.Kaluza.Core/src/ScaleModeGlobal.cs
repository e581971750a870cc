using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// The scale mode in force for the axes, first the one the user options store.
    /// </summary>
    public static class ScaleModeGlobal
    {
        private static ScaleModeType? _CurrentMode;

        public static ScaleModeType CurrentMode
        {
            get { return _CurrentMode ?? Properties.Settings.Default.User_Options_ScaleMode; }
            set { _CurrentMode = value; }
        }

        /// <summary>
        /// The scale mode that the text names, without regard to case; the default of the user
        /// options when it names none.
        /// </summary>
        public static ScaleModeType ConvertToScaleModeFromText(string text)
        {
            ScaleModeType mode;
            if (!Enum.TryParse(text, true, out mode))
                return ScaleModeType.FullRange;
            return mode;
        }
    }
}
