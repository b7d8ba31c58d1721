namespace IxmeDex.DbAccess
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    //-------------------------------------------------------------------------------------------
    /// <summary>
    /// Содержимое репозитария в целом
    /// </summary>
    [DataContract]
    public class TemplDataRepository
    {
        /// <summary>
        /// Список типов макромодулей.
        /// </summary>
        [DataMember] public List<TemplTagType> TemplTagTypes;
        /// <summary>
        /// Список групп контролов репозитария
        /// </summary>
        [DataMember] public List<ViewCtrlItem> ViewCtrls;
        /// <summary>
        /// Список списков перечислимого в зависимости от типа репозитария
        /// </summary>
        [DataMember] public List<EnumItem> Enums;
        /// <summary>
        /// Список умолчательных значений в зависимости от типа репозитария
        /// </summary>
        [DataMember] public List<DefaultItem> Defaults;
    }
}
