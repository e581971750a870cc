using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SELRODEX.Kaluza.Plugin.Management;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// An add-on the manager's own test assembly holds: it counts its creations in the domain's data,
    /// as the manager loads a second copy of the assembly from bytes.
    /// </summary>
    public class SamplePlugin
    {
        public string ID { get { return "sample"; } }
        public string Name { get { return "Sample"; } }
        public string Description { get { return "A sample add-on"; } }
        public string Version { get { return "1.0"; } }
        public string Type { get { return "2"; } }

        public bool OnCreate(object host, string location)
        {
            AppDomain.CurrentDomain.SetData("SamplePlugin.Created", Created + 1);
            return true;
        }

        public bool OnDestroy()
        {
            return true;
        }

        public static int Created
        {
            get { return (int)(AppDomain.CurrentDomain.GetData("SamplePlugin.Created") ?? 0); }
        }
    }

    /// <summary>
    /// The plug-in manager's Disable and Enable buttons, through the shipped config file, and the
    /// next start's loading of a disabled add-on.
    /// </summary>
    public class PluginDisableEnableTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        private string[] ForbiddenIds()
        {
            return XDocument.Load(Path.Combine(_Folder, "plugin.config.xml")).Descendants("ID").Select(e => e.Value).ToArray();
        }

        [Fact]
        public void DisabledPluginIsListedNotCreatedUntilEnabled()
        {
            string plugins = Path.Combine(_Folder, "Plugins");
            Directory.CreateDirectory(plugins);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugin.config.xml"), Path.Combine(_Folder, "plugin.config.xml"));
            var manager = new PluginManager();
            manager.LoadPlugins(plugins, null);

            // The add-on's folder, loaded as the Install button and the start's loop load each
            // plug-in folder (kept beside the plug-in directory, so the start's loop leaves it).
            string pluginFolder = Path.Combine(_Folder, "sample");
            Directory.CreateDirectory(pluginFolder);
            string assembly = typeof(SamplePlugin).Assembly.Location;
            File.Copy(assembly, Path.Combine(pluginFolder, Path.GetFileName(assembly)));
            new XElement("Plugin", new XElement("Name", typeof(SamplePlugin).FullName), new XElement("Assembly", Path.GetFileName(assembly)))
                .Save(Path.Combine(pluginFolder, "manifest.xml"));
            Assert.Equal(PluginLoadError.SUCCESS, manager.LoadPlugin(pluginFolder));
            Assert.Equal(PluginUsageStatus.Enabled, manager.pluginList["sample"].UsageStatus);

            Assert.Equal(0, manager.DisablePlugin("sample"));
            Assert.Equal(new[] { "sample" }, ForbiddenIds());
            Assert.Equal(PluginUsageStatus.Disabled, manager.pluginList["sample"].UsageStatus);

            // The next start reads the config file, then loads the add-on's folder.
            int created = SamplePlugin.Created;
            var nextStart = new PluginManager();
            nextStart.LoadPlugins(plugins, null);
            Assert.Equal(PluginLoadError.SUCCESS, nextStart.LoadPlugin(pluginFolder));
            Assert.Equal(PluginUsageStatus.Disabled, nextStart.pluginList["sample"].UsageStatus);
            Assert.Equal(created, SamplePlugin.Created);

            Assert.Equal(0, nextStart.EnablePlugin("sample"));
            Assert.Empty(ForbiddenIds());
            Assert.Equal(PluginUsageStatus.Enabled, nextStart.pluginList["sample"].UsageStatus);
            Assert.Equal(created + 1, SamplePlugin.Created);
        }
    }
}
