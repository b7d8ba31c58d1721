using System;
using System.IO;
using Xunit;

namespace IxmeDex.Tests
{
    /// <summary>
    /// The start and the options through the program's settings file (IxmeDex Settings): what one
    /// start saves is what the next start reads. The module's settings type is internal; the program handles it only as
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
