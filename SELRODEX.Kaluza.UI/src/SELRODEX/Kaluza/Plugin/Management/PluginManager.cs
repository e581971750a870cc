/*
 * Finds, loads, enables, disables, installs and uninstalls add-ons, each kept in its own subfolder
 * of a plugin directory. LoadPlugins must run first. It sets the plugin directory, the host data
 * and the config path, reads the disabled ids, and then hands each subfolder to LoadPlugin.
 * LoadPlugin reads manifest.xml, loads the assembly from bytes, creates the add-on by reflection
 * and lists it. Enable and disable requests update the config file and the in-memory disabled set
 * before they touch the listed add-on. Installation checks every archive entry against the plugin
 * directory before it extracts anything, and a static assembly cache shared with the
 * AssemblyResolve handler lets dependent assemblies be found.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Unzip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace SELRODEX.Kaluza.Plugin.Management
{
    /// <summary>
    /// The list, the disabled set, the paths and the host data belong to each instance, while the
    /// two assembly caches and the progress event are static and so are shared by all instances.
    /// </summary>
    public class PluginManager : IPluginManager
    {
        /// <summary>
        /// Set by LoadPlugins; installs extract into it, and uninstall deletes the subfolder under
        /// it that is named by the id.
        /// </summary>
        public string PluginDir { get; set; }

        /// <summary>
        /// Key is the id the add-on reports. Only add-ons that ended up Enabled after loading, or
        /// that the config file disables, are added here. A second add-on with the same id makes Add throw, and LoadPlugin then
        /// reports INSTALL_PACKAGE_ERROR.
        /// </summary>
        public Dictionary<string, HostPlugin> pluginList = new Dictionary<string, HostPlugin>();

        /// <summary>
        /// LoadPlugins sets this to plugin.config.xml in the parent of the plugin directory; until
        /// then it is null and every config operation returns -1.
        /// </summary>
        private string _ConfigFilePath;

        /// <summary>
        /// Used as a set of disabled ids, so the values are always empty strings. It is updated
        /// from a config call only when that call returns 0.
        /// </summary>
        private Dictionary<string, string> _ForbiddenPluginIdList = new Dictionary<string, string>();

        /// <summary>
        /// record installation event progress and measure percentage
        /// </summary>
        public static event EventHandler<InstallProgressEventArgs> InstallStatusHandler;

        private Dictionary<string, AppDomain> _LibraryAppDomains = new Dictionary<string, AppDomain>();

        /// <summary>
        /// The handler is static, so each new instance adds one more subscription of the same
        /// method to the current domain.
        /// </summary>
        public PluginManager()
        {
            AppDomain.CurrentDomain.AssemblyResolve += LibraryAssemblyResolve;
        }

        /// <summary>
        /// Returns -1 when there is no config file, else 0; ids from the file are merged in and ids
        /// already known are skipped, so repeated calls add no duplicates.
        /// </summary>
        private int LoadDisabledPluginIds()
        {
            if (string.IsNullOrEmpty(_ConfigFilePath) || !File.Exists(_ConfigFilePath))
            {
                return -1;
            }
            List<string> forbiddenIDs = PluginForbiddenConfiguration.LoadForbiddenIDs(_ConfigFilePath);
            foreach (string forbiddenId in forbiddenIDs)
            {
                if (!_ForbiddenPluginIdList.ContainsKey(forbiddenId))
                {
                    _ForbiddenPluginIdList.Add(forbiddenId, string.Empty);
                }
            }
            return 0;
        }

        /// <summary>
        /// assembly cache, key is assembly fullname
        /// </summary>
        private static Dictionary<string, System.Reflection.Assembly> _PluginAssemblyCache = new Dictionary<string, System.Reflection.Assembly>();

        /// <summary>
        /// assembly name cache, key is plugin id
        /// </summary>
        private static Dictionary<string, string> _PluginAssemblyNameCache = new Dictionary<string, string>();

        /// <summary>
        /// data passed to plugin
        /// </summary>
        public object HostData { get; set; }

        /// <summary>
        /// assembly resolve
        /// </summary>
        private static System.Reflection.Assembly LibraryAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Keyed by the requested name exactly as given, so a later request for the same name
            // is served without touching disk.
            if (_PluginAssemblyCache.ContainsKey(args.Name))
            {
                return _PluginAssemblyCache[args.Name];
            }

            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The search folder is always Plugins beside the executing assembly, not PluginDir;
            // for "C:\App\Kaluza.dll" it is "C:\App\Plugins".
            string assemblyLocation = codeBase.Substring(0, codeBase.LastIndexOf('\\')) + "\\Plugins";
            if (Directory.Exists(assemblyLocation))
            {
                DirectoryInfo libraryDir = new DirectoryInfo(assemblyLocation);

                foreach (DirectoryInfo eachLibraryDir in libraryDir.GetDirectories())
                {
                    FileInfo[] libraryFiles = eachLibraryDir.GetFiles();
                    FileInfo libraryFile = libraryFiles.FirstOrDefault(i => i.Name.Equals(args.Name.Split(',')[0] + ".dll"));
                    if (libraryFile != null)
                    {
                        byte[] libraryBytes = File.ReadAllBytes(libraryFile.FullName);
                        // Loading from bytes keeps the file unlocked, as with the add-on
                        // assemblies themselves.
                        System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(libraryBytes);
                        _PluginAssemblyCache.Add(args.Name, assembly);
                        return assembly;
                    }
                }
            }
            // Returning null tells the runtime this handler could not resolve the name, so the
            // load fails as it would without the handler.
            return null;
        }

        /// <summary>
        /// test whether plugin type matches the current application mode.
        /// </summary>
        private bool IsMatchAppMode(string pluginType)
        {
            // "2" fits every mode, "0" fits only Analysis, and "1" fits every mode other than
            // Analysis; any other string is rejected. A null type throws here, and LoadPlugin's
            // catch turns that into INSTALL_PACKAGE_ERROR.
            if (pluginType.Equals("2"))
            {
                return true;
            }
            if (ApplicationMode.CurrentMode == KaluzaModes.Analysis)
            {
                if (pluginType.Equals("0"))
                {
                    return true;
                }
            }
            else
            {
                if (pluginType.Equals("1"))
                {
                    return true;
                }
            }
            return false;
        }

        public PluginLoadError LoadPlugin(string plugPath)
        {
            bool isLoadSuccess = false;
            try
            {
                // The manifest's Name element is the full type name to create, and Assembly is the
                // file name inside the same folder; a missing element throws on .Value and ends in
                // the catch.
                string setupPath = string.Format(@"{0}\manifest.xml", plugPath);
                if (File.Exists(setupPath))
                {
                    XElement setupXmlRoot = XElement.Load(setupPath);
                    string name = setupXmlRoot.Element("Name").Value;
                    string assemblyName = setupXmlRoot.Element("Assembly").Value;
                    if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(name))
                    {
                        string asslemblyPath = string.Format(@"{0}\{1}", plugPath, assemblyName);
                        if (!string.IsNullOrEmpty(asslemblyPath))
                        {
                            //here should not lock the file, or it cannot be deleted when uninstall plugin
                            byte[] assemblyBytes = File.ReadAllBytes(asslemblyPath);
                            System.Reflection.Assembly asb = System.Reflection.Assembly.Load(assemblyBytes);
                            // If the type is not found, GetType returns null and CreateInstance
                            // throws. The add-on's constructor runs here, before the mode check.
                            object plugin = Activator.CreateInstance(asb.GetType(name));
                            Type classType = plugin.GetType();

                            // The add-on is read only by reflection: a missing Type, ID, Name,
                            // Description or Version property throws, and a value that is not a
                            // string becomes null.
                            System.Reflection.PropertyInfo pluginTypeProperty = classType.GetProperty("Type");
                            string pluginType = pluginTypeProperty.GetValue(plugin) as string;
                            if (!IsMatchAppMode(pluginType))
                            {
                                // Returned before anything is listed or cached, even though the
                                // assembly is already loaded and the instance already created.
                                return PluginLoadError.APP_MODE_NOT_MATCHED;
                            }

                            HostPlugin pluginInfo = new HostPlugin();
                            pluginInfo.Type = pluginType;
                            pluginInfo.Location = string.Format(@"{0}", plugPath);
                            pluginInfo.PluginInstance = plugin;

                            System.Reflection.PropertyInfo pluginIDPro = classType.GetProperty("ID");
                            string pluginID = pluginIDPro.GetValue(plugin) as string;
                            if (string.IsNullOrEmpty(pluginID))
                            {
                                return PluginLoadError.INSTALL_PACKAGE_ERROR;
                            }
                            pluginInfo.ID = pluginID;

                            System.Reflection.PropertyInfo pluginNamePro = classType.GetProperty("Name");
                            string pluginName = pluginNamePro.GetValue(plugin) as string;
                            pluginInfo.Name = pluginName;

                            System.Reflection.PropertyInfo pluginDespPro = classType.GetProperty("Description");
                            string pluginDesp = pluginDespPro.GetValue(plugin) as string;
                            pluginInfo.Description = pluginDesp;

                            System.Reflection.PropertyInfo pluginVerPro = classType.GetProperty("Version");
                            string pluginVersion = pluginVerPro.GetValue(plugin) as string;
                            pluginInfo.Version = pluginVersion;

                            // Enable decides the final status. An add-on that is not Enabled
                            // afterwards is not listed and the load counts as failed. An add-on
                            // disabled in the config file is not created: it is listed as
                            // Disabled, for the manager's Enable button.
                            bool forbidden = _ForbiddenPluginIdList.ContainsKey(pluginID);
                            if (forbidden)
                            {
                                pluginInfo.UsageStatus = PluginUsageStatus.Disabled;
                            }
                            else
                            {
                                pluginInfo.Enable(HostData);
                            }
                            if (forbidden || pluginInfo.UsageStatus == PluginUsageStatus.Enabled)
                            {
                                // Only the first add-on to bring an assembly with a given full
                                // name records the id-to-name mapping that ClearAssemblyCache
                                // later uses.
                                if (!_PluginAssemblyCache.ContainsKey(asb.FullName))
                                {
                                    _PluginAssemblyCache.Add(asb.FullName, asb);
                                    if (!_PluginAssemblyNameCache.ContainsKey(pluginID))
                                    {
                                        _PluginAssemblyNameCache.Add(pluginID, asb.FullName);
                                    }
                                }
                                pluginList.Add(pluginInfo.ID, pluginInfo);
                                isLoadSuccess = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including a duplicate id in pluginList.Add, is logged and ends
                // as INSTALL_PACKAGE_ERROR below.
                KaluzaExceptionLogger.AppendExceptionToLogFile(ex);
            }
            if (!isLoadSuccess)
            {
                return PluginLoadError.INSTALL_PACKAGE_ERROR;
            }
            return PluginLoadError.SUCCESS;
        }

        public void LoadPlugins(string BaseDir, IPresenter AnalysisSheetManagerPresenter)
        {
            HostData = AnalysisSheetManagerPresenter;
            PluginDir = BaseDir;
            // For BaseDir "C:\App\Plugins" this gives "C:\App\Plugins\..\plugin.config.xml", so
            // the config file sits next to the plugin folder.
            _ConfigFilePath = string.Format(@"{0}\..\plugin.config.xml", BaseDir);
            if (Directory.Exists(BaseDir))
            {
                // Read before any add-on loads, so that LoadPlugin can see which ids start as
                // Disabled. When BaseDir is missing, neither this read nor any load happens, but
                // PluginDir and the config path are still set.
                LoadDisabledPluginIds();
                DirectoryInfo dirInfo = new DirectoryInfo(BaseDir);
                foreach (DirectoryInfo dir in dirInfo.GetDirectories())
                {
                    string path = string.Format(@"{0}\{1}", BaseDir, dir);
                    // The result is ignored, so one failing folder does not stop the rest.
                    LoadPlugin(path);
                }
            }
        }

        /// <summary>
        /// Returns -1 without a config file, otherwise the config call's result. A listed add-on is
        /// disabled even when that result is not 0, and it stays in pluginList so it can be enabled
        /// again.
        /// </summary>
        public int DisablePlugin(string pluginId)
        {
            if (string.IsNullOrEmpty(_ConfigFilePath) || !File.Exists(_ConfigFilePath))
            {
                return -1;
            }
            int ret = PluginForbiddenConfiguration.AddNewForbiddenID(_ConfigFilePath, pluginId);
            if (ret == 0)
            {
                if (!_ForbiddenPluginIdList.ContainsKey(pluginId))
                {
                    _ForbiddenPluginIdList.Add(pluginId, string.Empty);
                }
            }
            if (pluginList.ContainsKey(pluginId))
            {
                pluginList[pluginId].Disable();
            }
            return ret;
        }

        /// <summary>
        /// Mirrors DisablePlugin. The status is set to Enabled first, then Enable with the current
        /// HostData decides the final state; for an id that is not listed, only the config file
        /// changes.
        /// </summary>
        public int EnablePlugin(string pluginId)
        {
            if (string.IsNullOrEmpty(_ConfigFilePath) || !File.Exists(_ConfigFilePath))
            {
                return -1;
            }
            int ret = PluginForbiddenConfiguration.RemoveForbiddenID(_ConfigFilePath, pluginId);
            if (ret == 0)
            {
                if (_ForbiddenPluginIdList.ContainsKey(pluginId))
                {
                    _ForbiddenPluginIdList.Remove(pluginId);
                }
            }
            if (pluginList.ContainsKey(pluginId))
            {
                pluginList[pluginId].UsageStatus = PluginUsageStatus.Enabled;
                pluginList[pluginId].Enable(HostData);
            }
            return ret;
        }

        /// <summary>
        /// The sender is always null, and nothing happens when there are no subscribers.
        /// </summary>
        public static void OnProgress(InstallProgressEventArgs e)
        {
            if (InstallStatusHandler != null)
            {
                InstallStatusHandler(null, e);
            }
        }

        public PluginPackageBasicInfo GetPluginPackageBasicInfo(string setupPath)
        {
            // Only a non-empty path to a missing file returns null here. A null or empty path goes
            // on, and any exception from listing it also yields null.
            if (!string.IsNullOrEmpty(setupPath) && !File.Exists(setupPath))
            {
                return null;
            }
            string fileName = Path.GetFileName(setupPath);
            try
            {
                ListContentsSession session = new ListContentsSession();
                Library.ListContents(session, setupPath);

                long totalSize = 0;
                string pluginId = string.Empty;
                foreach (KeyValuePair<string, ZipInfo> info in session.Entries)
                {
                    if (string.IsNullOrEmpty(pluginId))
                    {
                        // The id is the text before the first slash of the first entry that has
                        // one: "MyPlugin/manifest.xml" gives "MyPlugin". Other entries are not
                        // required to share that folder.
                        int index = info.Key.IndexOf("/");
                        if (index != -1)
                        {
                            pluginId = info.Key.Substring(0, index);
                        }
                    }

                    ZipInfo zipInfo = info.Value;
                    // Sums the Length of every entry, so entries of 100 and 300 give 400, which
                    // becomes the progress total.
                    totalSize += zipInfo.Length;
                }
                // An id such as ".." resolves outside PluginDir and is rejected, as is any entry
                // that resolves outside it, so the result is non-null only for a package that
                // stays fully inside.
                if (string.IsNullOrEmpty(pluginId) || !IsEntryInsideFolder(PluginDir, pluginId))
                {
                    return null;
                }
                foreach (string entryName in session.Entries.Select(e => e.Key))
                {
                    if (!IsEntryInsideFolder(PluginDir, entryName))
                    {
                        return null;
                    }
                }
                return new PluginPackageBasicInfo { PluginId = pluginId, TotalSize = totalSize };
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void InstallPlugin(string setupPath)
        {
            if (!string.IsNullOrEmpty(setupPath) && !File.Exists(setupPath))
            {
                return;
            }

            long totalSize = 0;
            // Without basic info the total stays 0, and progress events report 0 as the total.
            PluginPackageBasicInfo pkgInfo = GetPluginPackageBasicInfo(setupPath);
            if (pkgInfo != null)
            {
                totalSize = pkgInfo.TotalSize;
            }
            try
            {
                ListContentsSession session = new ListContentsSession();
                Library.ListContents(session, setupPath);

                long currentSize = 0;

                // Every entry is checked before the first extraction, so a package with a bad
                // entry writes nothing.
                foreach (string entryName in session.Entries.Select(e => e.Key))
                {
                    if (!IsEntryInsideFolder(PluginDir, entryName))
                    {
                        throw new InvalidDataException("Package entry lies outside the plugin folder: " + entryName);
                    }
                }

                foreach (KeyValuePair<string, ZipInfo> info in session.Entries)
                {
                    ZipInfo zipInfo = info.Value;
                    Library.Extract(session, setupPath, info.Key, PluginDir);
                    currentSize += zipInfo.Length;
                    // Reports cumulative bytes after each entry: entries of 100 and 300 give (400,
                    // 100) and then (400, 400).
                    OnProgress(new InstallProgressEventArgs(totalSize, currentSize));
                }
            }
            catch (Exception ex)
            {
                // Only the id folder is removed, and only when the basic info was read; the
                // exception is then passed on to the caller.
                if (pkgInfo != null)
                {
                    string folderToRemove = string.Format(@"{0}\{1}", PluginDir, pkgInfo.PluginId);
                    RemovePluginFolder(folderToRemove);
                }
                throw ex;
            }
        }

        private static bool IsEntryInsideFolder(string baseDir, string entryName)
        {
            // An empty base means the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator stops a sibling folder with a longer name from passing: root
            // "C:\Plugins\" does not prefix "C:\PluginsX\a.dll".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // GetFullPath folds ".." segments, so "a/../../x" lands above root and fails. A rooted
            // entry name replaces root in Combine and is judged by its own path. The comparison
            // ignores case.
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes recursively; a missing folder is a no-op, and a file in use makes
        /// Directory.Delete throw.
        /// </summary>
        internal void RemovePluginFolder(string pluginFolderPath)
        {
            if (Directory.Exists(pluginFolderPath))
            {
                Directory.Delete(pluginFolderPath, true);
            }
        }

        /// <summary>
        /// Follows the id to the assembly full name to drop both cache entries. The assembly stays
        /// loaded; only the resolve handler stops returning it.
        /// </summary>
        private void ClearAssemblyCache(string id)
        {
            if (_PluginAssemblyNameCache.ContainsKey(id))
            {
                string key = _PluginAssemblyNameCache[id];
                if (_PluginAssemblyCache.ContainsKey(key))
                {
                    _PluginAssemblyCache.Remove(key);
                }
                _PluginAssemblyNameCache.Remove(id);
            }
        }

        /// <summary>
        /// Disable runs before the folder is deleted, and then the caches and the list entry are
        /// cleared.
        /// </summary>
        public void UninstallPlugin(string id)
        {
            if (pluginList.ContainsKey(id))
            {
                HostPlugin hpc = pluginList[id];
                hpc.Disable();
                string loc = hpc.Location;
                if (!string.IsNullOrEmpty(loc))
                {
                    if (Directory.Exists(loc))
                    {
                        Directory.Delete(loc, true);
                    }
                }
                ClearAssemblyCache(id);
                pluginList.Remove(id);
            }
            // Also runs for ids that are not listed, such as add-ons that failed to load or did
            // not match the mode, so their folder under PluginDir is removed too.
            string pluginFolderPath = string.Format(@"{0}\{1}", PluginDir, id);
            RemovePluginFolder(pluginFolderPath);
        }
    }
}
