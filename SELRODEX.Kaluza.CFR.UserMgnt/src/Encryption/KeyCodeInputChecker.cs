using System.Windows.Forms;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Encryption
{
    /// <summary>
    /// Tells which keys a key code box accepts: letters and digits, and the keys that edit or move
    /// the caret.
    /// </summary>
    public static class KeyCodeInputChecker
    {
        public static bool IsControlKey(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Back:
                case Keys.Delete:
                case Keys.Left:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.Tab:
                case Keys.Enter:
                case Keys.Escape:
                case Keys.ShiftKey:
                case Keys.ControlKey:
                    return true;
            }

            // Copy, paste, cut and select all.
            return e.Control && (e.KeyCode == Keys.C || e.KeyCode == Keys.V || e.KeyCode == Keys.X || e.KeyCode == Keys.A);
        }

        public static bool IsLegalInput(KeyEventArgs e)
        {
            if (IsControlKey(e))
            {
                return true;
            }

            bool isLetter = e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z;
            bool isDigit = (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9 && !e.Shift) || (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9);
            return (isLetter || isDigit) && !e.Control && !e.Alt;
        }
    }
}
