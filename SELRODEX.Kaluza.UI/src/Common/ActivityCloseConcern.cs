/*
 * Immutable bundle of a close prompt, the label for a save choice and the save callback, all fixed
 * in the constructor.
 */
using System;

namespace SELRODEX.Kaluza.UI.Common
{
    public class ActivityCloseConcern
    {
        public string Prompt { get; private set; }
        public string PerformSaveText { get; private set; }
        public Func<bool> PerformSave { get; private set; }

        public ActivityCloseConcern(string prompt, string performSaveText, Func<bool> performSave)
        {
            Prompt = prompt;
            PerformSaveText = performSaveText;
            // The arguments are stored as given, without null checks.
            PerformSave = performSave;
        }
    }
}
