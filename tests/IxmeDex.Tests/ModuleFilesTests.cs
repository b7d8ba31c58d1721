/*
 * Exercises the shipped device catalogue and project files together. ManifestAction reads the
 * catalogue beside the test binaries and builds a DatabaseService for one device version.
 * NewDocument turns that service into a small drawn project, and JsonStorage saves and reopens it.
 * Each test gets its own temporary folder, created by the constructor and deleted by Dispose, so
 * copied catalogues and saved projects never meet between tests. Two tests change one label in a
 * copied template or a saved file and expect the hash check to refuse it, and the last test
 * follows the file lock through Save, Close and Open.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Drawio;
using Drawio.Shapes;
using IxmeDex.DbAccess;
using IxmeDex.DOM;
using IxmeDex.Files;
using Xunit;

namespace IxmeDex.Tests
{
    /// <summary>
    /// The shipped device catalogue and the project file, at the level Module calls them:
    /// ManifestAction.CreateProject, Module.FileNew's Document + JsonStorage.CreateNew(...).Save,
    /// Module.FileOpen's JsonStorage.CreateExisting(...).Open and the file lock the storage keeps.
    /// </summary>
    public class ModuleFilesTests : IDisposable
    {
        private const string DeviceType = "DemoCtrl";
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test's folder name is
        /// distinct and usable as a path.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ixmedex-files-" + Guid.NewGuid().ToString("N"));

        public ModuleFilesTests() => Directory.CreateDirectory(dir);

        /// <summary>
        /// The delete is recursive, so it removes the copied catalogue and every saved project
        /// along with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>Where Settings looks for the catalogue: the program's folder and Strings.ManifestFileName.</summary>
        private static string ShippedManifest =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IxmeDex.Culture.Strings.ManifestFileName);

        /// <summary>As Module.FileNew builds a new project, with one unit drawn on its page as Editor.CreateUnit does.</summary>
        private static (Document doc, GenericTag unit) NewDocument(DatabaseService ds)
        {
            // The document is bound to the project's data and its main chain, the same chain the
            // tags below are created in.
            var doc = new Document(10, ds.Data, ds.Data.MainChain) { Author = "Tester", Comment = "New project" };
            // The first page takes its name from PageDefaultName formatted with page number 1.
            doc.Pages.Add(new Page(doc, 800, 600, string.Format(IxmeDex.Culture.Strings.PageDefaultName, 1)));
            var editor = new DrawingEditor(doc, 10);
            LogicChain chain = ds.Data.MainChain;
            TemplTagType pid = ds.Data.Template.TemplTagTypes.Single(t => t.Label == "Pid");
            GenericTag unit = null;
            // Creates the system, task and Pid tags in that order; unit is overwritten on each
            // pass, so it ends as the Pid tag.
            foreach (TemplTagType type in new[] { ds.Data.Template.TemplTagTypes.Single(t => t.Num == TemplTagType.SYSTEM_TAG),
                                                  ds.Data.Template.TemplTagTypes.Single(t => t.Num == TemplTagType.TASK_TAG), pid })
            {
                // The x position is 20 + (Num % 7) * 100, so a type with Num 9 is drawn at x =
                // 220; shapes are 60 wide, so types whose Num % 7 differ never overlap.
                RectShape shape = editor.DrawRectangle(20 + type.Num % 7 * 100, 20, 60, 40);
                var create = new CreateTagCommand(editor, ds, chain, string.Empty, shape, type, 0, null);
                editor.PushCommand(create);
                unit = create.CurrentTag;
            }
            // Gain gets the text "7", read under the constant's own type; this label is the one
            // the hash tests rename to "Gein".
            TemplConstant gain = pid.TemplConstants.Single(c => c.Label == "Gain");
            editor.PushCommand(new CreateConstantCommand(editor, ds, chain, string.Empty, unit, gain,
                new ConstantValue("7", gain.ConstantType.ConstantType), null));
            return (doc, unit);
        }

        /// <summary>
        /// Uses CreateExisting for a file to open and CreateNew for one to write; the presentation
        /// is chosen from the file name's extension.
        /// </summary>
        private static JsonStorage Storage(string fn, bool exists) => exists
            ? JsonStorage.CreateExisting(fn, null, TypeStoragePresentation.GetStoragePresentation(fn))
            : JsonStorage.CreateNew(fn, null, TypeStoragePresentation.GetStoragePresentation(fn));

        [Fact]
        public void ShippedCatalogue_CreatesProjectDatabaseForEachVersion()
        {
            var manifest = new ManifestAction(ShippedManifest);

            // The shipped catalogue lists exactly one device, and that device has exactly two
            // versions, in this order.
            Assert.Equal(new[] { DeviceType }, manifest.QueryDevices());
            Assert.Equal(new[] { "1.0", "1.1" }, manifest.QueryDeviceVersions(DeviceType));

            DatabaseService v10 = manifest.CreateProject(DeviceType, ManifestAction.ParseVersion("1.0"));
            DatabaseService v11 = manifest.CreateProject(DeviceType, ManifestAction.ParseVersion("1.1"));
            // Version "1.0" is stored as 0x00010000u, the same number the altered-template test
            // uses to find that version's .cfg file.
            Assert.Equal(0x00010000u, v10.Data.DeviceInfo.Version);
            // The stored hash must match one recomputed from the template and the device info;
            // editing a template breaks this match.
            Assert.Equal(TemplStreamOperation.ComputeHash(v10.Data.Template, v10.Data.DeviceInfo), v10.Data.DeviceInfo.Hash);
            Assert.Empty(v10.Data.MainChain.Tags);
            // What loading (DeviceLoaderViewModel) and unit creation (Editor) need from the template.
            Assert.Contains(v10.Data.Template.TemplTagTypes, t => t.Num == TemplTagType.SYSTEM_TAG && t.Label == TemplTagType.SYSTEM_LABEL);
            TemplTagType task = v10.Data.Template.TemplTagTypes.Single(t => t.Num == TemplTagType.TASK_TAG);
            Assert.Equal(TemplTagType.TASK_CONST_LABEL, task.TemplConstants.Single(c => c.Num == TemplTagType.CONSTANT_TASK_NUM).Label);
            TemplTagType pid = v10.Data.Template.TemplTagTypes.Single(t => t.Label == "Pid");
            Assert.NotNull(v10.GetPropertyViewCtrl(pid.TemplParams.Single(p => p.Label == "Set")).HasMaximumAttribute());
            // The Dir parameter owns exactly two enum entries.
            Assert.Equal(2, v10.Data.Template.Enums.Count(e => e.OwnerTempl == pid.TemplParams.Single(p => p.Label == "Dir")));
            // The second version is the one the version converter moves a project to.
            Assert.DoesNotContain(pid.TemplParams, p => p.Label == "Hyst");
            Assert.Contains(v11.Data.Template.TemplTagTypes.Single(t => t.Label == "Pid").TemplParams, p => p.Label == "Hyst");

            // A version the catalogue lacks fails with a plain Exception whose message is
            // formatted with the device, then the version text.
            Exception missing = Assert.Throws<Exception>(() => manifest.CreateProject(DeviceType, ManifestAction.ParseVersion("2.0")));
            Assert.Equal(string.Format(IxmeDex.Culture.Strings.MessageErrorDeviceVersionNotFind, DeviceType, "2.0"), missing.Message);
        }

        [Fact]
        public void ShippedCatalogue_EnglishDictionaryNamesTheTemplate()
        {
            var manifest = new ManifestAction(ShippedManifest);
            DatabaseService ds = manifest.CreateProject(DeviceType, ManifestAction.ParseVersion("1.0"));
            TemplTagType pid = ds.Data.Template.TemplTagTypes.Single(t => t.Label == "Pid");
            string globalName = pid.Name;

            // The UI culture is per thread; the finally block restores it even when localization
            // throws, so en-US does not leak into later tests.
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                manifest.LocalizationProject(ds.Data);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }

            // Localization replaces Name, while GlobalName keeps the name the template had before.
            Assert.Equal("PID controller", pid.Name);
            Assert.Equal(globalName, pid.GlobalName);
            Assert.Equal("Setpoint", pid.TemplParams.Single(p => p.Label == "Set").Name);
        }

        [Fact]
        public void AlteredTemplate_IsRefusedWithTheHashMessage()
        {
            // A copy of the shipped catalogue in which one name of version 1.0 was edited by hand.
            string shipped = Path.GetDirectoryName(ShippedManifest);
            // Rebuilds the catalogue layout in the temp folder: Manifest.cfg at the root and the
            // device folder with its version files.
            Directory.CreateDirectory(Path.Combine(dir, DeviceType));
            File.Copy(ShippedManifest, Path.Combine(dir, "Manifest.cfg"));
            foreach (string f in Directory.GetFiles(Path.Combine(shipped, DeviceType)))
                File.Copy(f, Path.Combine(dir, DeviceType, Path.GetFileName(f)));
            // A uint concatenated with a string is formatted in decimal, so the path ends in
            // "65536.cfg".
            string cfg = Path.Combine(dir, DeviceType, 0x00010000u + ".cfg");
            string text = File.ReadAllText(cfg);
            // Proves the replacement really changes the text; otherwise a refused project would
            // not show that the edit caused it.
            Assert.Contains("\"Label\": \"Gain\"", text);
            File.WriteAllText(cfg, text.Replace("\"Label\": \"Gain\"", "\"Label\": \"Gein\""));

            var manifest = new ManifestAction(Path.Combine(dir, "Manifest.cfg"));
            Exception e = Assert.Throws<Exception>(() => manifest.CreateProject(DeviceType, ManifestAction.ParseVersion("1.0")));
            Assert.Equal(IxmeDex.Culture.Strings.FileHashCorrupt, e.Message);
            // The untouched version still makes projects.
            Assert.NotNull(manifest.CreateProject(DeviceType, ManifestAction.ParseVersion("1.1")));
        }

        [Fact]
        public void ProjectWithAlteredTemplate_IsRefusedAndLeftUnlocked()
        {
            DatabaseService ds = new ManifestAction(ShippedManifest).CreateProject(DeviceType, ManifestAction.ParseVersion("1.0"));
            (Document doc, _) = NewDocument(ds);
            // Plain text presentation, so the saved project can be edited like a hand-edited file.
            string fn = Path.Combine(dir, "Plain.json");
            // Plain text output lets the string replacement below edit the saved JSON directly.
            JsonStorage.CreateNew(fn, null, new TextStoragePresentation()).SaveAs(doc, fn);
            File.WriteAllText(fn, File.ReadAllText(fn).Replace("\"Label\": \"Gain\"", "\"Label\": \"Gein\""));

            // No dialog service, as for the recent-files list (HomeOpenViewModel): the code's own message still comes.
            using (JsonStorage storage = JsonStorage.CreateExisting(fn, null, new TextStoragePresentation()))
            {
                Exception e = Assert.Throws<Exception>(() => storage.Open());
                // This message comes from IxmeDex.DOM.Culture, not from the IxmeDex.Culture
                // strings the catalogue test checks.
                Assert.Equal(IxmeDex.DOM.Culture.Strings.FileHashCorrupt, e.Message);
            }
            // An exclusive open succeeds only if nothing else holds the file, so it shows the
            // failed Open left no lock behind.
            using (File.Open(fn, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void OpenProject_IsLockedAgainstASecondOpenUntilClosed()
        {
            DatabaseService ds = new ManifestAction(ShippedManifest).CreateProject(DeviceType, ManifestAction.ParseVersion("1.0"));
            (Document doc, _) = NewDocument(ds);
            // The DIADEM_EXTENSION suffix is what GetStoragePresentation reads to pick the
            // presentation.
            string fn = Path.Combine(dir, "Locked" + TypeStoragePresentation.DIADEM_EXTENSION);

            using (JsonStorage first = Storage(fn, false))
            {
                doc.UpdateVersion();
                // Save keeps the file locked until the next save, Close or the end of the process.
                first.Save(doc);
                // A second storage on the same path fails with IOException while the first still
                // holds the file.
                using (JsonStorage second = Storage(fn, true))
                    Assert.Throws<IOException>(() => second.Open());

                // Close releases the lock, so the third storage can open the file.
                first.Close();
                using (JsonStorage third = Storage(fn, true))
                {
                    // The reopened project keeps the UniqueId the saved document had.
                    Assert.Equal(doc.UniqueId, third.Open().UniqueId);
                    // The opened project is locked in turn.
                    Assert.Throws<IOException>(() => Storage(fn, true).Open());
                }
            }
        }
    }
}
