/*
 * Reads a JSON device manifest once, at construction, and answers queries about the device types
 * and firmware versions it lists. Versions are packed into a uint, with the major part in the high
 * 16 bits and the minor part in the low 16 bits; ParseVersion and ConvertVersion translate between
 * that form and text. CreateProject looks up one manifest entry, loads its template repository
 * from files beside the manifest, checks the template hash and wraps the result in a
 * DatabaseService. LocalizationProject fills the local names of a loaded template from an English
 * dictionary, and only when the UI culture is en-US.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;


using Newtonsoft.Json;
using IxmeDex.Files;

using IxmeDex.DbAccess;

using IxmeDex.Culture;
using IxmeDex.ViewModels;

namespace IxmeDex
{
    public class ManifestAction
    {
        #region Constants
        private const string DevicePicFileName = "Image.jpg";
        #endregion

        #region Private Members
        /// <summary>
        /// Path of the manifest; its directory is also the root for device images, repositories and
        /// dictionaries.
        /// </summary>
        private readonly string filename;

        /// <summary>
        /// Filled once by the constructor; every query and lookup works on this cached list, so
        /// manifest changes on disk are not seen later.
        /// </summary>
        private readonly List<DeviceInfoCfg> lst_devices;
        #endregion

        #region Constructor

        public ManifestAction(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentNullException("filename");

            if (!File.Exists(filename))
                throw new Exception(Strings.ManifestErrorNotFind);

            this.filename = filename;

            // Loading eagerly means a malformed manifest fails here rather than at the first
            // query.
            lst_devices=LoadManifest();
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Each device type appears once even when the manifest has several versions of it.
        /// </summary>
        public List<string> QueryDevices()
        {
            List<string> Result = lst_devices.Select(dev_item => dev_item.DeviceType).Distinct().ToList();
            Result.Sort();
            return Result;
        }

        public List<string> QueryDeviceVersions(string strDevice)
        {
            // Versions are sorted as numbers before being turned into text, so for example 1.10
            // (65546) comes after 1.9 (65545).
            List<uint> VersionList = lst_devices.Where(dev_item => dev_item.DeviceType.Equals(strDevice)).Select(dev_item => dev_item.Version).ToList();
            VersionList.Sort(delegate(uint a, uint b)
                {
                    return a.CompareTo(b);
                });

            return VersionList.Select(item=>ConvertVersion(item)).ToList();
        }

        /// <summary>
        /// Expects exactly "major.minor", each part fitting in 16 bits; for example "1.2" gives (1
        /// &lt;&lt; 16) | 2 = 65538.
        /// </summary>
        public static uint ParseVersion(string StringVersion)
        {
            string[] Nums = StringVersion.Split('.');
            if(Nums.Length!=2)
                throw new Exception(Strings.MessageNotCorrectVersionFormat);

            return ((uint)Convert.ToUInt16(Nums[0])<<16) |Convert.ToUInt16(Nums[1]);
        }

        /// <summary>
        /// Reverses ParseVersion: 65538 splits into 1 and 2, which are then formatted through the
        /// localized version string.
        /// </summary>
        public static string ConvertVersion(uint Version)
        {
            uint HighWord = Version & 0XFFFF0000;
            uint LowWord = Version & 0XFFFF;
            return string.Format(Strings.FirmwareVersionNumber, HighWord>>16,LowWord);
        }

        public DatabaseService CreateProject(string strDevice, uint uiVersion)
        {
            // Takes the first entry matching both type and packed version.
            DeviceInfoCfg device = lst_devices.Find(a => a.DeviceType==strDevice && a.Version==uiVersion);
            if(device==null)
                throw new Exception(string.Format(Strings.MessageErrorDeviceVersionNotFind, strDevice, ConvertVersion(uiVersion)));

            TemplDatabaseService templateService = new TemplDatabaseService();

            LoadRepository(templateService, device);

            // The loaded template is compared with the hash stored in the manifest entry, so
            // altered template files are rejected before a project is built.
            if (!TemplStreamOperation.ComputeHash(templateService.TemplData, device).Equals(device.Hash))
                throw new Exception(Strings.FileHashCorrupt);

            return new DatabaseService(device, templateService.TemplData);
        }

        public string GetDeviceImageFileName(string deviceType)
        {
            string directory = Path.GetDirectoryName(filename);
            // The image is expected in a subfolder named after the device type, next to the
            // manifest.
            return string.Format("{0}\\{1}\\{2}", directory, deviceType, DevicePicFileName);
        }

        #endregion

        #region File Manipulations
        private List<DeviceInfoCfg> LoadManifest()
        {
            List<DeviceInfoCfg> devices;
            JsonSerializer serializer = new JsonSerializer();
            using (StreamReader sr = new StreamReader(filename))
            using (JsonReader reader = new JsonTextReader(sr))
            {
                // Lets the manifest use JSON object references so shared objects are rebuilt as
                // shared instances.
                serializer.PreserveReferencesHandling = PreserveReferencesHandling.All;
                devices = (List<DeviceInfoCfg>)serializer.Deserialize(sr, typeof(List<DeviceInfoCfg>));
            }
            return devices;
        }

        private void LoadRepository(TemplDatabaseService databaseService, DeviceInfoCfg DevCfg)
        {
            JsonStorage.LoadRepository(databaseService, Path.GetDirectoryName(filename), DevCfg, Path.DirectorySeparatorChar.ToString());
        }

        private TemplDataLanguage LoadEnglishDictionary(DeviceInfoCfg DevCfg)
        {
            return JsonStorage.LoadEnglishDictionary(DevCfg, Path.GetDirectoryName(filename), Path.DirectorySeparatorChar.ToString());
        }

        private string TranslateLangName(string Name, TemplDataLanguage dataLanguage)
        {
            TemplNameTranslate name = dataLanguage.Names.Find(a => a.SourceName.Equals(Name));
            if (name != null)
                return name.TargetName;
            // With no matching entry the local name becomes empty rather than falling back to the
            // source name.
            return string.Empty;
        }

        private void TranslateLangNames(TemplDataRepository dataRepository, TemplDataLanguage dataLanguage)
        {
            foreach (EnumItem EnumItem in dataRepository.Enums)
                EnumItem.LocalDescrition = TranslateLangName(EnumItem.Descrition, dataLanguage);

            foreach (TemplTagType tagType in dataRepository.TemplTagTypes)
            {
                tagType.LocalName = TranslateLangName(tagType.Name, dataLanguage);
                tagType.LocalDirectory = TranslateLangName(tagType.Directory, dataLanguage);

                foreach (TemplCharacter character in tagType.TemplCharacters)
                    character.LocalName = TranslateLangName(character.Name, dataLanguage);

                foreach (TemplConstant constant in tagType.TemplConstants)
                    constant.LocalName = TranslateLangName(constant.Name, dataLanguage);

                foreach (TemplInput input in tagType.TemplInputs)
                    input.LocalName = TranslateLangName(input.Name, dataLanguage);

                foreach (TemplOutput output in tagType.TemplOutputs)
                    output.LocalName = TranslateLangName(output.Name, dataLanguage);

                foreach (TemplParam param in tagType.TemplParams)
                    param.LocalName = TranslateLangName(param.Name, dataLanguage);
            }
        }
        #endregion

        public void LocalizationProject(DataRepository dataRepository)
        {
            // For any other UI culture the template's local names are left unchanged.
            if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
            {
                TemplDataLanguage dataLanguage = LoadEnglishDictionary(dataRepository.DeviceInfo);
                // The dictionary's own hash is checked before any name is translated, so a corrupt
                // dictionary leaves the template untouched.
                if (!TemplStreamOperation.ComputeLanguageHash(dataLanguage).Equals(dataLanguage.Hash))
                    throw new Exception(Strings.FileLangHashCorrupt);

                TranslateLangNames(dataRepository.Template, dataLanguage);
            }
        }
    }
}
