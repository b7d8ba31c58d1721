using System.Runtime.Serialization;

namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Serialisable catalogue entry for a constant type. Its Num is read as a ConstantTypes value.
    /// </summary>
    [DataContract]
    public class TemplConstantType:CommonEntity
    {
        /// <summary>
        /// Свойство Description представляет ссылку
        /// на описание типа техонлогических данных для отображения 
        /// или null в случае его отсутствия
        /// </summary>
        [DataMember]
        public string Description;

        protected override string GetEntityName()
        {
            // The display name is built from Description and may be null.
            return (string.Format(IxmeDex.DbAccess.Culture.Strings.ConstantTypeHas, Description));
        }

        ///<summary>
        ///Свойство ConstantType возвращает типа технологических данных для константы
        ///</summary>
        public ConstantTypes ConstantType => (ConstantTypes)Num;
    }
}
