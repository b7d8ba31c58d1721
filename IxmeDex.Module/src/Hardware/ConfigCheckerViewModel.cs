/*
 * Exposes only a page title, read from the MessageFilterPageTitle resource string each time it is
 * requested; the class keeps no state and needs no setup.
 */
using System;

using IxmeDex.Culture;
using IxmeDex.Models;

namespace IxmeDex.Hardware
{
    public class ConfigCheckerViewModel
    {
        #region Class Constructor

        public ConfigCheckerViewModel()
        {
        }

        #endregion // Class Constructor

        #region Class Properties

        /// <summary>
        /// Заголовок страницы
        /// </summary>
        public String PageTitle => Strings.MessageFilterPageTitle;

        #endregion // Class Properties
    }
}
