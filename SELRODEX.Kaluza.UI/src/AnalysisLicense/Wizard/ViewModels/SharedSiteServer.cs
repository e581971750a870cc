/*
 * Represents one shared site server entry, a name and a default flag, and raises change
 * notifications for binding. IsSameServer is the name comparison the wizard pages use: null counts
 * as empty, surrounding spaces are trimmed and case is ignored.
 */
using System;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class SharedSiteServer : ObservableObject
    {
        public static bool IsSameServer(string srv1Name, string srv2Name)
        {
            if (srv1Name == srv2Name)
                return true;

            string srv1 = (srv1Name ?? string.Empty).Trim();
            string srv2 = (srv2Name ?? string.Empty).Trim();
            return string.Compare(srv1, srv2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public string ServerName
        {
            get
            {
                return _ServerName;
            }
            set
            {
                // Example: on a new instance _ServerName is null, and setting "" or "  " matches
                // it, so the name stays null.
                if (!IsSameServer(value, _ServerName))
                {
                    string v = (value ?? string.Empty).Trim();
                    _ServerName = v;
                    RaisePropertyChanged("ServerName");
                }
            }
        }

        public bool IsDefault
        {
            get
            {
                return _IsDefault;
            }
            set
            {
                if (value != _IsDefault)
                {
                    _IsDefault = value;
                    RaisePropertyChanged("IsDefault");
                }
            }
        }

        public bool IsEqual(SharedSiteServer server)
        {
            if (server == null)
                return false;

            // Two entries are equal only when both the name and the default flag match.
            return server.IsDefault == IsDefault && IsSameServer(server.ServerName, ServerName);
        }

        private string _ServerName;
        private bool _IsDefault;
    }
}
