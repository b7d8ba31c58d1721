using IxmeDex.Culture;
using System;

namespace IxmeDex.ViewModels
{
    /// <summary>
    /// Данные окна "О программе"
    /// </summary>
    public class AboutWindowViewModel
    {
        /// <summary>
        /// Версия программы
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Текст "О программе" с версией и авторскими правами
        /// </summary>
        public string AboutText
        {
            get { return AppStrings.AboutText1.Replace("%version%", ApplicationVersion).Replace("%copyright%", Copyright); }
        }

        /// <summary>
        /// Строка авторских прав с текущим годом
        /// </summary>
        public string Copyright
        {
            get { return AppStrings.Copyright.Replace("%Year%", DateTime.Now.Year.ToString()); }
        }

        /// <summary>
        /// Сборки программы с их версиями
        /// </summary>
        public string[] Components
        {
            get
            {
                return new[]
                {
                    IxmeDex.Module.ModuleAssemblyName(),
                    IxmeDex.Module.DOMAssemblyName(),
                    IxmeDex.Module.DbAccessAssemblyName(),
                    IxmeDex.Module.TranslatorAssemblyName(),
                    IxmeDex.Module.DrawioAssemblyName(),
                    IxmeDex.Module.DrawioControlsAssemblyName()
                };
            }
        }
    }
}
