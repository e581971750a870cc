/*
 * Holds a serializable pair of left and right sheet ids, both starting at -1 until assigned.
 */
using System;

namespace SELRODEX.Kaluza.UI.Sheet
{
    [Serializable]
    public class SheetComparedInformation
    {
        public int RightSheetId;

        public int LeftSheetId;

        public SheetComparedInformation()
        {
            RightSheetId = -1;
            LeftSheetId = -1;
        }
    }
}
