/*
 * Keeps the file-name pattern for the options dialog: a delimiter and six slots, each holding the
 * value of one of the offered choices. The slots are exposed as FileName0 to FileName5, and all of
 * them go through one shared setter. They are loaded from the user settings when the presenter is
 * built, written back by Apply and reset from the default settings by RestoreDefaults. The page
 * counts as in error until at least one slot is filled.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Properties;
using Resources = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Common
{
    public class FileNameOptionsPagePresenter : BaseOptionsPagePresenter
    {
        /// <summary>
        /// Seven fixed choices; the first has an empty Value, so picking it clears a slot. The
        /// keyword tooltips, and with them the lookups in KeywordDescriptions.Descriptions, are
        /// built when each presenter is created.
        /// </summary>
        private ReadOnlyCollection<FileNameChoice> _FileNameChoices = new ReadOnlyCollection<FileNameChoice>(new List<FileNameChoice>
        {
            new FileNameChoice(Properties.Resources.Common_Options_FileName_None, string.Empty, string.Empty),
            new FileNameChoice(Properties.Resources.Common_Options_FileName_SampleID1, "@SAMPLEID1", KeywordToolTip("@SAMPLEID1")),
            new FileNameChoice(Properties.Resources.Common_Options_FileName_SampleID2, "@SAMPLEID2", KeywordToolTip("@SAMPLEID2")),
            new FileNameChoice(Properties.Resources.Common_Options_FileName_Date, "Date", Properties.Resources.Common_Options_FileName_Date_ToolTip),
            new FileNameChoice(Properties.Resources.Common_Options_FileName_BeginTime, "Begin Time", Properties.Resources.Common_Options_FileName_BeginTime_ToolTip),
            new FileNameChoice(Properties.Resources.Common_Options_FileName_Protocol, "Protocol", Properties.Resources.Common_Options_FileName_Protocol_ToolTip),
            new FileNameChoice(Properties.Resources.Common_Options_FileName_TubeNo, "@TUBENO", KeywordToolTip("@TUBENO"))
        });

        public ReadOnlyCollection<FileNameChoice> FileNameChoices
        {
            get
            {
                return this._FileNameChoices;
            }
        }

        private static string KeywordToolTip(string keyword)
        {
            // The format receives the keyword and then its description.
            return string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.Common_Options_FileName_KeywordToolTip,
                keyword,
                KeywordDescriptions.Descriptions[keyword]);
        }

        private FileNameDelimiter _Delimiter;

        public FileNameDelimiter Delimiter
        {
            get
            {
                return this._Delimiter;
            }
            // Unlike the slot setters, this raises OnChanged on every assignment, even when the
            // delimiter is unchanged.
            set
            {
                this._Delimiter = value;
                this.OnChanged();
            }
        }

        /// <summary>
        /// Index n backs FileName n; the array length fixes the number of slots at six.
        /// </summary>
        private string[] _FileName = new string[6];

        public string FileName0
        {
            get { return _FileName[0]; }
            set { FileNameSetter(0, value); }
        }
        public string FileName1
        {
            get { return _FileName[1]; }
            set { FileNameSetter(1, value); }
        }
        public string FileName2
        {
            get { return _FileName[2]; }
            set { FileNameSetter(2, value); }
        }
        public string FileName3
        {
            get { return _FileName[3]; }
            set { FileNameSetter(3, value); }
        }
        public string FileName4
        {
            get { return _FileName[4]; }
            set { FileNameSetter(4, value); }
        }
        public string FileName5
        {
            get { return _FileName[5]; }
            set { FileNameSetter(5, value); }
        }

        private void FileNameSetter(int index, string value)
        {
            // Null and empty both collapse to string.Empty, and the change is always signalled.
            if (string.IsNullOrEmpty(value))
            {
                this._FileName[index] = string.Empty;
                this.OnChanged();
                return;
            }

            // For any other value, OnChanged is raised only when SetAndSwap reports true.
            if (SetAndSwap(this._FileName, index, value))
            {
                this.OnChanged();
            }
        }

        public FileNameOptionsPagePresenter()
        {
            // Each assignment goes through the public setters, so loading raises OnChanged once
            // per property.
            this.Delimiter = Settings.Default.User_Options_FileName_Delimiter;

            this.FileName0 = Settings.Default.User_Options_FileName0;
            this.FileName1 = Settings.Default.User_Options_FileName1;
            this.FileName2 = Settings.Default.User_Options_FileName2;
            this.FileName3 = Settings.Default.User_Options_FileName3;
            this.FileName4 = Settings.Default.User_Options_FileName4;
            this.FileName5 = Settings.Default.User_Options_FileName5;
        }

        public override string CategoryName
        {
            get
            {
                return Properties.Resources.Common_Options_FileName;
            }
        }

        public override void Apply()
        {
            Settings.Default.User_Options_FileName_Delimiter = Delimiter;

            Settings.Default.User_Options_FileName0 = FileName0;
            Settings.Default.User_Options_FileName1 = FileName1;
            Settings.Default.User_Options_FileName2 = FileName2;
            Settings.Default.User_Options_FileName3 = FileName3;
            Settings.Default.User_Options_FileName4 = FileName4;
            Settings.Default.User_Options_FileName5 = FileName5;
        }

        public override void RestoreDefaults()
        {
            // As in the constructor, the setters run, so null defaults become empty slots.
            this.Delimiter = Settings.Default.Default_Options_FileName_Delimiter;

            this.FileName0 = Settings.Default.Default_Options_FileName0;
            this.FileName1 = Settings.Default.Default_Options_FileName1;
            this.FileName2 = Settings.Default.Default_Options_FileName2;
            this.FileName3 = Settings.Default.Default_Options_FileName3;
            this.FileName4 = Settings.Default.Default_Options_FileName4;
            this.FileName5 = Settings.Default.Default_Options_FileName5;
        }

        public override bool HasErrors
        {
            get
            {
                // Returns false at the first non-empty slot; for example, "@SAMPLEID1" in one slot
                // with five empty slots gives no error, while six empty slots do.
                foreach (string s in this._FileName)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
