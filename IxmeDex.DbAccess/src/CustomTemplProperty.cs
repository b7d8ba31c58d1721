namespace IxmeDex.DbAccess
{
    using System.Runtime.Serialization;
    //-------------------------------------------------------------------------------------------
    /// <summary>
    /// Свойства макромодулей: входы, выходы, параметры и характеристики (кроме констант)
    /// для консоли - аналог TaskCustomProperty
    /// </summary>
    [DataContract]
    public class CustomTemplProperty: CommonEntity
    {
        /// <summary>
        /// Тип общепромышленного параметра, соответствуюший данному Входу, Выходу, Характеристике или Параметру
        /// </summary>
        [DataMember] public TemplTagType UnitType;
        //---------------------------------------------------------------------------------------
    }
    //---------------------------------------------------------------------------------------
    /// <summary>
    /// Шаблонная характиристика макромодуля
    /// </summary>
    [DataContract]
    public class TemplCharacter: CustomTemplProperty
    {
        /// <summary>
        /// Вид элемента
        /// </summary>                                                    
        protected override EntityKinds GetEntityKind()
        {
            // Each template property subclass maps to exactly one entity kind. This is what tells
            // characteristics apart from inputs, outputs, parameters and constants, since all of
            // them share the UnitType field.
            return EntityKinds.Character;
        }
        /// <summary>
        /// Наименование модели
        /// </summary>
        protected override string GetEntityName()
        {
            // The label is read from the culture resources at call time, so switching the UI
            // language changes it without touching serialized data.
            return Culture.Strings.Characteristic;
        }
        //---------------------------------------------------------------------------------------
    }
    //---------------------------------------------------------------------------------------
    /// <summary>
    /// Шаблонная константа макромодуля
    /// </summary>
    [DataContract]
    public class TemplConstant: CustomTemplProperty
    {
        /// <summary>
        /// Тип, который может выставляться в макромодуле в качестве констант
        /// </summary>
        [DataMember] public TemplConstantType ConstantType;
        /// <summary>
        /// Вид элемента
        /// </summary>                                                    
        protected override EntityKinds GetEntityKind()
        {
            // Constants carry ConstantType in addition to the inherited UnitType. The kind
            // returned here is how callers know to read that extra field.
            return EntityKinds.Constant;
        }
        /// <summary>
        /// Наименование модели
        /// </summary>
        protected override string GetEntityName()
        {
            // The localized name for constants comes from the same resource table as the other
            // property kinds.
            return Culture.Strings.Constant;
        }
        //---------------------------------------------------------------------------------------
    }
    //---------------------------------------------------------------------------------------
    /// <summary>
    /// Шаблонный вход макромодуля
    /// </summary>
    [DataContract]
    public class TemplInput: CustomTemplProperty
    {
        /// <summary>
        /// Тип входа, который выставляется в макромодуле
        /// </summary>
        [DataMember] public TemplValueType InputType;
        /// <summary>
        /// Вид элемента
        /// </summary>                                                    
        protected override EntityKinds GetEntityKind()
        {
            // Inputs add InputType, of type TemplValueType. Outputs and parameters use that same
            // value type, so only this kind distinguishes them.
            return EntityKinds.Input;
        }
        /// <summary>
        /// Наименование модели
        /// </summary>
        protected override string GetEntityName()
        {
            // The localized input label is resolved at call time.
            return Culture.Strings.Input;
        }
        //---------------------------------------------------------------------------------------
    }
    //---------------------------------------------------------------------------------------
    /// <summary>
    /// Шаблонный выход макромодуля
    /// </summary>
    [DataContract]
    public class TemplOutput: CustomTemplProperty
    {
        /// <summary>
        /// Тип выхода, который выставляется в макромодуле
        /// </summary>
        [DataMember] public TemplValueType OutputType;
        /// <summary>
        /// Вид элемента
        /// </summary>                                                    
        protected override EntityKinds GetEntityKind()
        {
            // Outputs share TemplValueType with inputs and parameters, so the kind returned here
            // is the only way to tell an output apart from them.
            return EntityKinds.Output;
        }
        /// <summary>
        /// Наименование модели
        /// </summary>
        protected override string GetEntityName()
        {
            // The localized output label is resolved at call time.
            return Culture.Strings.Output;
        }
        //---------------------------------------------------------------------------------------
    }
    /// <summary>
    /// Шаблонный параметр макромодуля
    /// </summary>
    [DataContract]
    public class TemplParam: CustomTemplProperty
    {
        /// <summary>
        /// Тип параметра, который выставляется в макромодуле
        /// </summary>
        [DataMember] public TemplValueType ParamType;
        /// <summary>
        /// Вид элемента
        /// </summary>                                                    
        protected override EntityKinds GetEntityKind()
        {
            // Parameters also use TemplValueType, so code that dispatches on the entity kind has
            // to treat Parameter separately from Input and Output.
            return EntityKinds.Parameter;
        }
        /// <summary>
        /// Наименование модели
        /// </summary>
        protected override string GetEntityName()
        {
            // The localized parameter label is resolved at call time.
            return Culture.Strings.Parameter;
        }
        //---------------------------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------------------------
}
