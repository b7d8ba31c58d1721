using System;
using System.IO;
using Newtonsoft.Json;

namespace IxmeDex
{
    /// <summary>
    /// Файл настроек программы: объект настроек модуля, сохраняемый в JSON
    /// </summary>
    static class Settings
    {
        /// <summary>
        /// Полное имя файла настроек
        /// </summary>
        public static string FileName { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxmeDex", "Settings.json");

        /// <summary>
        /// Объект настроек, переданный модулю; модуль меняет его, Save записывает его
        /// </summary>
        public static object Current { get; set; }

        /// <summary>
        /// Читает настройки из файла
        /// </summary>
        /// <param name="type">Тип объекта настроек модуля</param>
        /// <returns>Возвращает прочитанные настройки или null, если файла нет или он не читается</returns>
        public static object Read(Type type)
        {
            if (!File.Exists(FileName))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject(File.ReadAllText(FileName), type);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Сохраняет текущие настройки в файл
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllText(FileName, JsonConvert.SerializeObject(Current, Formatting.Indented));
        }
    }
}
