using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace IxmeDex.Tests
{
    /// <summary>
    /// J1 and J5 through the program's settings file (001 Settings): what one start saves is what
    /// the next start reads. The module's settings type is internal; the program handles it only as
    /// an object of the type Module.CreateDefaultSettings returns, and so does this test.
    /// </summary>
    public class ProgramSettingsTests : IDisposable
    {
        private static readonly Type SettingsType = typeof(ManifestAction).Assembly.GetType("IxmeDex.Settings", true);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "IxmeDexSettings" + Guid.NewGuid().ToString("N"));

        public ProgramSettingsTests()
        {
            Settings.FileName = Path.Combine(folder, "IxmeDex", "Settings.json");
            Settings.Current = null;
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private static object Defaults()
        {
            return Activator.CreateInstance(SettingsType, "stamp");
        }

        private static object Get(object settings, string name)
        {
            return SettingsType.GetProperty(name).GetValue(settings);
        }

        private static void Set(object settings, string name, object value)
        {
            SettingsType.GetProperty(name).SetValue(settings, value);
        }

        [Fact]
        public void FirstStartFindsNoSettingsFile()
        {
            Assert.Null(Settings.Read(SettingsType));
        }

        [Fact]
        public void SettingsSavedOnExitAreReadByTheNextStart()
        {
            object settings = Defaults();
            Settings.Current = settings;
            ((List<string>)Get(settings, "OpenLastFiles")).Add(Path.Combine(folder, "plan.ixd"));
            Set(settings, "NewWidthsIndex", 2);
            Set(settings, "NewHeightsIndex", 2);
            Set(settings, "NewGridStepsIndex", 5);
            Set(settings, "SaveAsPath", folder);
            Set(settings, "SavePageImagePath", folder);
            Set(settings, "OpenLastIPAddreses", new List<string> { "127.0.0.1" });
            Set(settings, "OpenLastTCPPort", (ushort)12000);

            Settings.Save();
            object next = Settings.Read(SettingsType);

            Assert.IsType(SettingsType, next);
            Assert.Equal(new[] { Path.Combine(folder, "plan.ixd") }, (List<string>)Get(next, "OpenLastFiles"));
            Assert.Equal(new List<int> { 800, 1200, 1366, 1600, 1900 }, (List<int>)Get(next, "NewWidths"));
            Assert.Equal(new List<int> { 600, 900, 768, 900, 1200 }, (List<int>)Get(next, "NewHeights"));
            Assert.Equal(2, Get(next, "NewWidthsIndex"));
            Assert.Equal(2, Get(next, "NewHeightsIndex"));
            Assert.Equal(5, Get(next, "NewGridStepsIndex"));
            Assert.Equal(folder, Get(next, "SaveAsPath"));
            Assert.Equal(folder, Get(next, "SavePageImagePath"));
            Assert.Equal(Get(settings, "OpenPath"), Get(next, "OpenPath"));
            Assert.Equal(Get(settings, "NewPath"), Get(next, "NewPath"));
            Assert.Equal(new[] { "127.0.0.1" }, (List<string>)Get(next, "OpenLastIPAddreses"));
            Assert.Equal((ushort)12000, Get(next, "OpenLastTCPPort"));
        }

        [Fact]
        public void CatalogueChosenInTheOptionsIsTheOneTheNextStartUses()
        {
            object settings = Defaults();
            Settings.Current = settings;
            Assert.EndsWith("Manifest.cfg", (string)Get(settings, "ManifestFile"));

            // HomeOptionsViewModel.ManifestFile writes Module.Settings, the object the program
            // keeps as Settings.Current.
            string chosen = Path.Combine(folder, "Other", "Manifest.cfg");
            Set(settings, "ManifestFile", chosen);
            Settings.Save();

            Assert.Equal(chosen, Get(Settings.Read(SettingsType), "ManifestFile"));
        }

        [Fact]
        public void AnUnreadableFileGivesNoSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Settings.FileName));
            File.WriteAllText(Settings.FileName, "{ not json");

            Assert.Null(Settings.Read(SettingsType));
        }
    }
}
