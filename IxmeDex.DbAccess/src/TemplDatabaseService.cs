using System;
using System.Collections.Generic;
using System.Linq;

namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Holds the template repository and enforces its rules: unit types are unique by Num and by
    /// Label, and each property kind is unique by Num and by Label within its owning unit type.
    /// Most members throw TemplDatabaseException while TemplData is null, so CreateTemplateData or
    /// SetTemplDataRepository must run first.
    /// </summary>
    public class TemplDatabaseService
    {
        /// <summary>
        /// Свойство TemplateData преставляет ссылку
        /// на репозиторий данных шаблонов,
        ////к которым осуществляет доступ сервис
        ///TemplDatabaseService
        /// </summary>
        public TemplDataRepository TemplData { get; private set; }

        /// <summary>
        /// Общие методы сервиса TemplDatabaseService
        /// </summary>
        /// <summary>
        /// Создается новый репозиторий данных и наполняется списками
        /// сущностей классов-шаблонов
        /// </summary>
        public void CreateTemplateData()
        {
            // Replaces any existing repository outright, so every unit type, enumeration, default
            // and display rule held before is dropped.
            TemplData = new TemplDataRepository
            {
                TemplTagTypes = new List<TemplTagType>(),
                ViewCtrls = new List<ViewCtrlItem>(),
                Enums = new List<EnumItem>(),
                Defaults = new List<DefaultItem>()
            };
        }

        /// <summary>
        /// Устанавливается репозиторий данных шаблонов
        /// </summary>
        public void SetTemplDataRepository(TemplDataRepository TemplDataRep)
        {
            // A null repository is rejected here, so after this call TemplData is never null.
            TemplData = TemplDataRep ?? throw new TemplDatabaseException(Culture.Strings.TemplateRepositoryError);
        }

        /// <summary>
        /// Constant types and value types are looked up in this instance by number. An unknown
        /// number makes the Build and Create methods throw rather than store a property with no
        /// type.
        /// </summary>
        public TemplPredefined Predefined = new TemplPredefined();

        /// <summary>
        /// Методы для сущности "Тип управляющего модуля"
        /// </summary>
        ///<summary>
        ///Метод создает тип управляющего модуля, необходимо передать: 
        ///номер возможных значиний от 1 до 65536, при номерах 100-103 -
        /// используемые Diadem-ом типы для создания макромодуля; 
        ///системное наименование типа, имя применяемое для внутренней системы;
        ///отображаемое пользователю наименование;
        ///системное уникальное условно создаем папку в которой будет располагаться 
        ///данный тип
        ///</summary>
        public TemplTagType CreateUnitType(ushort NumType, string LabelType,
            string NameType, string DirectoryType)
        {
            // Both duplicate checks below scan the whole list, so creating a type costs time
            // linear in the number of types already held.
            if (TemplData == null) 
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            // Num must be unique across all unit types, including macro types, which all carry Num
            // 103.
            if (TemplData.TemplTagTypes.Find(a => a.Num == NumType) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.UntypeExistsError, NumType));
            // Label is unique across all unit types, so the same label cannot be reused with a
            // different number.
            if (TemplData.TemplTagTypes.Find(a => a.Label == LabelType) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.UntypeExistsError, LabelType));

            // Each property list starts empty rather than null, because the property Create
            // methods and DeleteUnitType read these lists without checking for null.
            TemplTagType newTagType = new TemplTagType
            {
                Num = NumType,
                Label = LabelType,
                Name = NameType,
                Directory = DirectoryType,
                TemplCharacters = new List<TemplCharacter>(),
                TemplConstants = new List<TemplConstant>(),
                TemplInputs = new List<TemplInput>(),
                TemplOutputs = new List<TemplOutput>(),
                TemplParams = new List<TemplParam>()
            };

            TemplData.TemplTagTypes.Add(newTagType);
            return newTagType;
        }

        /// <summary>
        /// Метод для создания типа управляющего модуля типа - макромодуль,
        /// необходимо передать: 
        ///номер пользовательского типа;
        ///системное наименование типа, имя применяемое для внутренней системы;
        ///отображаемое пользователю наименование;
        /// </summary>
        public TemplMacroTagType BuildMactoUnitType(byte UserType, string LabelType, string NameType)
        {
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            // Every macro type shares Num 103, so macro types are told apart by UserType. A second
            // macro with the same UserType is rejected.
            if (TemplData.TemplTagTypes.Find(a => (a is TemplMacroTagType) && a.Num == TemplTagType.MACRO_TAG && 
                (a as TemplMacroTagType).UserType == UserType) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.MacroTypeExistsError, UserType));

            // This check shares the label space with ordinary unit types, so a macro cannot reuse
            // any existing label.
            if (TemplData.TemplTagTypes.Find(a => a.Label == LabelType) != null)
                throw new TemplDatabaseException(string.Format(IxmeDex.DbAccess.Culture.Strings.LabelExistsError, LabelType));
            
            // The Num uniqueness check in CreateUnitType is not applied here, because Num is fixed
            // at 103 for every macro type.
            TemplMacroTagType newTagType = new TemplMacroTagType
            {
                Num = TemplTagType.MACRO_TAG,
                UserType = UserType,
                Label = LabelType,
                Name = NameType,
                GlobalDirectory = "Макромодули",
                LocalDirectory = IxmeDex.DbAccess.Culture.Strings.MacroDirectory,
                TemplCharacters = new List<TemplCharacter>(),
                TemplConstants = new List<TemplConstant>(),
                TemplInputs = new List<TemplInput>(),
                TemplOutputs = new List<TemplOutput>(),
                TemplParams = new List<TemplParam>()
            };

            // The new type is returned without being added to TemplTagTypes, so the caller decides
            // whether it is stored.
            return newTagType;
        }


        /// <summary>
        ///Метод для удаления типа управляющегоэмлемента и всех
        ///вложенных в него свойств - входов, выходов, констант, параметров, характеристик
        ///</summary>
        public void DeleteUnitType(TemplTagType UnitType)
        {
            // UnitType is not checked for null. A null argument fails when its property lists are
            // read.
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);

            //Удаляется все значения по умолчанию, перечисления и отображения управляющего модуля

            var TemplCnstColl = UnitType.TemplConstants.Select(item => item);
            // The list is copied first so the RemoveAll predicates below test membership against a
            // fixed snapshot.
            List<TemplConstant> TemplCnsts = TemplCnstColl.ToList();

            // Defaults, enumerations and display rules are cleared for each property kind in turn.
            // This leaves no item in TemplData whose OwnerTempl points at a property of the
            // removed type.
            TemplData.Defaults.RemoveAll(a => (TemplCnsts.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.Enums.RemoveAll(a => (TemplCnsts.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.ViewCtrls.RemoveAll(a => (TemplCnsts.Contains<CommonEntity>(a.OwnerTempl)));

            var TmplCharctColl = UnitType.TemplCharacters.Select(item => item);
            List<TemplCharacter> TemplCharcts = TmplCharctColl.ToList();

            TemplData.Defaults.RemoveAll(a => (TemplCharcts.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.Enums.RemoveAll(a => (TemplCharcts.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.ViewCtrls.RemoveAll(a => (TemplCharcts.Contains<CommonEntity>(a.OwnerTempl)));

            var TemplInptColl = UnitType.TemplInputs.Select(item => item);
            List<TemplInput> TemplInpts = TemplInptColl.ToList();

            TemplData.Defaults.RemoveAll(a => (TemplInpts.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.Enums.RemoveAll(a => (TemplInpts.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.ViewCtrls.RemoveAll(a => (TemplInpts.Contains<CommonEntity>(a.OwnerTempl)));

            var TemplOutptColl = UnitType.TemplOutputs.Select(item => item);
            List<TemplOutput> TemplOutpts = TemplOutptColl.ToList();

            TemplData.Defaults.RemoveAll(a => (TemplOutpts.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.Enums.RemoveAll(a => (TemplOutpts.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.ViewCtrls.RemoveAll(a => (TemplOutpts.Contains<CommonEntity>(a.OwnerTempl)));

            var TemplParamColl = UnitType.TemplParams.Select(item => item);
            List<TemplParam> TemplParams = TemplParamColl.ToList();

            TemplData.Defaults.RemoveAll(a => (TemplParams.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.Enums.RemoveAll(a => (TemplParams.Contains<CommonEntity>(a.OwnerTempl)));
            TemplData.ViewCtrls.RemoveAll(a => (TemplParams.Contains<CommonEntity>(a.OwnerTempl)));

            // This step also removes items owned directly by the unit type itself.
            TemplData.Defaults.RemoveAll(a => UnitType.Equals(a.OwnerTempl));
            TemplData.Enums.RemoveAll(a => UnitType.Equals(a.OwnerTempl));
            TemplData.ViewCtrls.RemoveAll(a => UnitType.Equals(a.OwnerTempl));

            // The type is removed last, after everything that referenced its properties is already
            // gone. Removing a type that is not in the list does nothing.
            TemplData.TemplTagTypes.Remove(UnitType);
        }

        ///<summary>
        ///Метод для удаления свойства управляющего модуля, удаляются из коллекции 
        ///в управляющем модуле все значения по умолчанию, перечисления и отображения 
        ///</summary>
        public void DeleteProperty(CustomTemplProperty TemplProperty)
        {
            // The UnitType back-reference on the property is used to find which owner list to
            // remove it from.
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            if (TemplProperty == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.PropertyError);

            // Dependent items are removed before the property itself, so no item is left pointing
            // at a property that no longer exists.
            TemplData.ViewCtrls.RemoveAll(a => a.OwnerTempl.Equals(TemplProperty));
            TemplData.Defaults.RemoveAll(a => a.OwnerTempl.Equals(TemplProperty));
            TemplData.Enums.RemoveAll(a => a.OwnerTempl.Equals(TemplProperty));

            // Only the list that matches the runtime type is changed. A property whose UnitType is
            // null throws at this point.
            if (TemplProperty is TemplCharacter) 
                TemplProperty.UnitType.TemplCharacters.Remove((TemplCharacter)TemplProperty);
            if (TemplProperty is TemplConstant) 
                TemplProperty.UnitType.TemplConstants.Remove((TemplConstant)TemplProperty);
            if (TemplProperty is TemplInput) 
                TemplProperty.UnitType.TemplInputs.Remove((TemplInput)TemplProperty);
            if (TemplProperty is TemplOutput) 
                TemplProperty.UnitType.TemplOutputs.Remove((TemplOutput)TemplProperty);
            if (TemplProperty is TemplParam) 
                TemplProperty.UnitType.TemplParams.Remove((TemplParam)TemplProperty);
        }

        ///<summary>
        ///Метод создает шаблон характеристики, максимальное число 
        ///которых 96.  Внутри одного типа это значения не должны повторяться
        ///</summary>
        public TemplCharacter CreateTemplCharacter(TemplTagType OwnerUnitType,
            ushort NumCharact, string LabelCharact, string NameCharact)
        {
            // Unlike the unit-type methods, the property methods do not check TemplData. They only
            // touch the owner's own lists.
            if (OwnerUnitType == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.OwnerUntypeError);
            // Num and Label are checked only within this owner, so other unit types can reuse the
            // same values.
            if (OwnerUnitType.TemplCharacters.Find(a => a.Num == NumCharact) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.CharacterExistsError, NumCharact));
            if (OwnerUnitType.TemplCharacters.Find(a => a.Label == LabelCharact) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.CharacterExistsError, LabelCharact));

            TemplCharacter newCharact = new TemplCharacter
            {
                UnitType = OwnerUnitType,
                Num = NumCharact,
                Label = LabelCharact,
                Name = NameCharact,
            };
            // The Character kind has no separate Build step, so the new item is always added to
            // the owner's list.
            OwnerUnitType.TemplCharacters.Add(newCharact);
            return newCharact;
        }

        ///<summary>
        ///Метод создает шаблон константы, максимальное число 
        ///которых 96.  Внутри одного типа это значения не должны повторяться
        ///</summary>
        public TemplConstant BuildTemplConstant(TemplTagType OwnerUnitType,
            ushort NumConst, string LabelConst, ConstantTypes ItemConstType, string NameConst)
        {
            // The Build methods validate input and return a new item without adding it to the
            // owner, so a caller can inspect it first. The Create methods add it afterwards.
            if (OwnerUnitType == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.OwnerUntypeError);
            if (OwnerUnitType.TemplConstants.Find(a => a.Num == NumConst) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.ConstantExistsError, NumConst));
            if (OwnerUnitType.TemplConstants.Find(a => a.Label == LabelConst) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.ConstantExistsError, LabelConst));

            // ItemConstType is mapped through Predefined, so an enum value with no predefined
            // entry throws here.
            TemplConstant newConst = new TemplConstant
            {
                UnitType = OwnerUnitType,
                Num = NumConst,
                Label = LabelConst,
                ConstantType = GetConstantType((ushort)ItemConstType),
                Name = NameConst
            };
            return newConst;
        }

        /// <summary>
        /// Adds the checked constant to the owner. A null owner has already thrown inside
        /// BuildTemplConstant before this Add runs.
        /// </summary>
        public TemplConstant CreateTemplConstant(TemplTagType OwnerUnitType,
            ushort NumConst, string LabelConst, ConstantTypes ItemConstType, string NameConst)
        {
            TemplConstant newConst = BuildTemplConstant(OwnerUnitType, NumConst, LabelConst, ItemConstType, NameConst);
            OwnerUnitType.TemplConstants.Add(newConst);
            return newConst;
        }

        ///<summary>
        ///Метод создает шаблон входа, максимальное число 
        ///которых 96.  Внутри одного типа это значения не должны повторяться
        ///</summary>
        public TemplInput BuildTemplInput(TemplTagType OwnerUnitType, ushort NumInput,
            string LabelInput, ValueTypes ItemValType, string NameInput)
        {
            if (OwnerUnitType == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.OwnerUntypeError);
            // Inputs are unique by Num and by Label within one owner, in the same way as the other
            // property kinds.
            if (OwnerUnitType.TemplInputs.Find(a => a.Num == NumInput) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.InputExistsError, NumInput));
            if (OwnerUnitType.TemplInputs.Find(a => a.Label == LabelInput) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.InputExistsError, LabelInput));

            // The input's value type comes from Predefined.ValueTypes, which is the same lookup
            // used for outputs and parameters.
            TemplInput newInput = new TemplInput
            {
                UnitType = OwnerUnitType,
                Num = NumInput,
                Label = LabelInput,
                InputType = GetValueType((ushort)ItemValType),
                Name = NameInput
            };
            return newInput;
        }

        /// <summary>
        /// Adds the checked input to the owner's list after BuildTemplInput has validated it.
        /// </summary>
        public TemplInput CreateTemplInput(TemplTagType OwnerUnitType, ushort NumInput,
            string LabelInput, ValueTypes ItemValType, string NameInput)
        {
            TemplInput newInput = BuildTemplInput(OwnerUnitType, NumInput, LabelInput, ItemValType, NameInput);
            OwnerUnitType.TemplInputs.Add(newInput);
            return newInput;
        }

        ///<summary>
        ///Метод создает шаблон выхода, максимальное число 
        ///которых 96.  Внутри одного типа это значения не должны повторяться
        ///</summary>
        public TemplOutput BuildTemplOutput(TemplTagType OwnerUnitType, ushort NumOutput, string LabelOutput,
            ValueTypes ItemValType, string NameOutput)
        {
            if (OwnerUnitType == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.OwnerUntypeError);
            if (OwnerUnitType.TemplOutputs.Find(a => a.Num == NumOutput) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.OutputExistsError, NumOutput));
            if (OwnerUnitType.TemplOutputs.Find(a => a.Label == LabelOutput) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.OutputExistsError, LabelOutput));

            TemplOutput newOutput = new TemplOutput
            {
                UnitType = OwnerUnitType,
                Num = NumOutput,
                Label = LabelOutput,
                OutputType = GetValueType((ushort)ItemValType),
                Name = NameOutput
            };
            return newOutput;
        }

        /// <summary>
        /// Adds the checked output to the owner's list after BuildTemplOutput has validated it.
        /// </summary>
        public TemplOutput CreateTemplOutput(TemplTagType OwnerUnitType, ushort NumOutput, string LabelOutput,
            ValueTypes ItemValType, string NameOutput)
        {
            TemplOutput newOutput = BuildTemplOutput(OwnerUnitType, NumOutput, 
                LabelOutput, ItemValType, NameOutput);
            OwnerUnitType.TemplOutputs.Add(newOutput);
            return newOutput;
        }

        ///<summary>
        ///Метод создает шаблон параметра, максимальное число 
        ///которых 768.  Внутри одного типа это значения не должны повторяться
        ///</summary>
        public TemplParam BuildTemplParam(TemplTagType OwnerUnitType, ushort NumParam, 
            string LabelParam, ValueTypes ItemValType, string NameParam)
        {
            if (OwnerUnitType == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.OwnerUntypeError);
            if (OwnerUnitType.TemplParams.Find(a => a.Num == NumParam) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.ParamExistsError, NumParam));
            if (OwnerUnitType.TemplParams.Find(a => a.Label == LabelParam) != null)
                throw new TemplDatabaseException(
                    string.Format(IxmeDex.DbAccess.Culture.Strings.ParamExistsError, LabelParam));

            TemplParam newParam = new TemplParam
            {
                UnitType = OwnerUnitType,
                Num = NumParam,
                Label = LabelParam,
                ParamType = GetValueType((ushort)ItemValType),
                Name = NameParam
            };
            return newParam;
        }

        /// <summary>
        /// Adds the checked parameter to the owner's list after BuildTemplParam has validated it.
        /// </summary>
        public TemplParam CreateTemplParam(TemplTagType OwnerUnitType, ushort NumParam,
            string LabelParam, ValueTypes ItemValType, string NameParam)
        {
            TemplParam newParam = BuildTemplParam(OwnerUnitType, NumParam, LabelParam, ItemValType, NameParam);
            OwnerUnitType.TemplParams.Add(newParam);
            return newParam;
        }

        ///<summary>
        ///Метод возвращает ссылку на доступный из списка
        ///типов констант, если list не определен, генерируется исключение
        ///</summary>
        public TemplConstantType GetConstantType(ushort constantType)
        {
            // The result is never null: a missing number throws instead.
            return Predefined.ConstantTypes.Find(a => a.Num == constantType) ??
                throw new TemplDatabaseException(string.Format(IxmeDex.DbAccess.Culture.Strings.ConstantTypeInvalidError, constantType));
        }

        ///<summary>
        ///Метод возвращает ссылку на доступный из list
        ///типа технологических данных, входов выходов, параметров, 
        ///если list не определен, 
        ///генерируется исключение
        ///</summary>
        public TemplValueType GetValueType(ushort valueType)
        {
            // The result is never null: a missing number throws instead.
            return Predefined.ValueTypes.Find(a => a.Num == valueType) ??
                throw new TemplDatabaseException(string.Format(IxmeDex.DbAccess.Culture.Strings.ValueTypeInvalidError, valueType));
        }

        /// <summary>
        /// Методы для сущности "Правила отображения значений свойств"
        /// </summary>
        ///<summary>
        ///Метод сохраняет правило отображения свойства УМ в коллекции.
        /// Принимает: шаблон свойства УМ - владелец и 
        ///строку, содержащую управляющий символ: "b" или "B" или "#", (см. класс CurrentViewTemplCtrl).
        /// </summary>
        public ViewCtrlItem CreateViewCtrlString(CommonEntity OwnerTemplate, string CtrlStr)
        {
            // No duplicate check is made here, so calling this twice for one owner adds two rules.
            // SetViewCtrlString avoids this by updating an existing rule instead.
            if (OwnerTemplate == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.ViewNoOwnerError);

            ViewCtrlItem NewRecord = new ViewCtrlItem
            {
                OwnerTempl = OwnerTemplate,
                CtrlString = CtrlStr
            };
            // TemplData is not checked here, so a missing repository fails on this line with a
            // null reference.
            TemplData.ViewCtrls.Add(NewRecord);
            return NewRecord;
        }

        ///<summary>
        ///Метод возвращает ссылку на правило отображения свойств из коллекции
        ///по ссылке на свойство управляющего модуля - владельца. 
        ///если владелец отсутствует, возвращает null
        ///</summary>
        public ViewCtrlItem GetViewCtrl(CommonEntity owner)
        {
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            // Returns only the first match. Owners are compared with Equals.
            return TemplData.ViewCtrls.Find(a => a.OwnerTempl.Equals(owner));
        }

        ///<summary>
        ///Метод устанавливает в правило отображения свойства УМ заданный в строке
        ///управляющий символ,если заданное правило отображения для
        ///владельца уже существует, правило изменяется на заданное, 
        ///иначе создается новое, Принимает: шаблон свойства УМ - владелец и 
        ///строку, содержащую управляющий символ: "b" или "B" или "#", (см. класс CurrentViewTemplCtrl).
        /// </summary>
        public void SetViewCtrlString(CommonEntity OwnerTemplate, string CtrlStr)
        {
            if (OwnerTemplate == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.ViewNoOwnerError);
            // An empty string means "remove the rule" and not "store an empty rule". A null
            // CtrlStr throws on this line.
            if (CtrlStr.Equals(String.Empty))
            {
                DeleteViewCtrlString(OwnerTemplate);
                return;
            }
            ViewCtrlItem ViewCtrling = GetViewCtrl(OwnerTemplate);
            if (ViewCtrling != null)
                ViewCtrling.CtrlString = CtrlStr;
            else
                CreateViewCtrlString(OwnerTemplate, CtrlStr);
        }

        ///<summary>
        ///Удаляет правило отображения свойства из коллекции.
        ///Принимает ссылку на свойство управляющего модуля
        /// </summary>
        public void DeleteViewCtrlString(CommonEntity OwnerTemplate)
        {
            // Removes only the first matching rule. Nothing happens if the owner has no rule.
            ViewCtrlItem OwnerView = GetViewCtrl(OwnerTemplate);
            if (OwnerView != null)
                TemplData.ViewCtrls.Remove(OwnerView);
        }

        /// <summary>
        /// Методы для сущности "Перечисление"
        /// </summary>
        ///<summary>
        ///Сохраняет элемент  перечисления в коллекции
        ///Принимает ссылку на свойство управляющего модуля и строку
        ///из перечисления и строковое описание значения свойства
        /// </summary>
        public EnumItem CreateEnumItem(CommonEntity OwnerTemplate, string strValue, string Descr)
        {
            if (OwnerTemplate == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.ViewOwnerEnumError);
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            // Inputs and outputs cannot take enumerations. Only constants, parameters and
            // characteristics can.
            if (!(OwnerTemplate is TemplConstant) 
                && !(OwnerTemplate is TemplParam) 
                && !(OwnerTemplate is TemplCharacter))
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.EnumPropertyNotAllowError);

            //Проверяется, можно ли для свойства применить перечисление
            ViewCtrlItem Vctrling = TemplData.ViewCtrls.Find(a => (a.OwnerTempl.Equals(OwnerTemplate)));
            // An enumeration is allowed only after the owner already has a display rule that
            // allows an enum or a bitmask. That rule must therefore be created first.
            if (Vctrling == null || ((Vctrling.HasEnum() == null) && (Vctrling.HasBitMask() == null)))
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.EnumViewNotAllowError);

            //Пробуем переконвертпровать строку в тип свойства, если не удалось генерируется исключение
            if (OwnerTemplate is TemplConstant)
            {
                // In bitmask mode strValue is a bit number, and it is the mask that is checked
                // against the type. For example "3" gives 1 << 3 = 8. The stored Value is still
                // "3".
                if (Vctrling.HasBitMask() != null)
                    ConstantValue.ConvertToType((1 << Convert.ToUInt16(strValue)), 
                        (ConstantTypes)(OwnerTemplate as TemplConstant).ConstantType.Num);
                else
                    ConstantValue.ConvertToType(strValue, (ConstantTypes)(OwnerTemplate as TemplConstant).ConstantType.Num);
            }
            // Characteristics get no conversion check, so any string is accepted for them.
            if (OwnerTemplate is TemplParam)
            {
                if (Vctrling.HasBitMask() != null)
                    DataValue.ConvertToType((1 << Convert.ToUInt16(strValue)), 
                        (ValueTypes)(OwnerTemplate as TemplParam).ParamType.Num);
                else
                    DataValue.ConvertToType(strValue, (ValueTypes)(OwnerTemplate as TemplParam).ParamType.Num);
            }

            //Проверяется уникальность создаваемого значения перечисления
            if (TemplData.Enums.Find(a => a.OwnerTempl.Equals(OwnerTemplate) 
            && a.Value.Equals(strValue)) != null)
                throw new TemplDatabaseException(
                    String.Format(IxmeDex.DbAccess.Culture.Strings.EnumValueExistsError, strValue));
            // Both the value and the description must be unique per owner, so one description
            // cannot label two values.
            if (TemplData.Enums.Find(a => a.OwnerTempl.Equals(OwnerTemplate) && 
            a.Descrition.Equals(Descr)) != null)
                throw new TemplDatabaseException(

                    String.Format(IxmeDex.DbAccess.Culture.Strings.EnumDescrExistsError, Descr));

            //Создается и заполняется новое значение перечисления
            EnumItem newEnum = new EnumItem
            {
                OwnerTempl = OwnerTemplate,
                Value = strValue,
                Descrition = Descr
            };

            //Сохраняется созданное перечисление в репозитории
            TemplData.Enums.Add(newEnum);

            // The enumeration item is stored in the repository before it is returned to the
            // caller.
            return newEnum;
        }

        ///<summary>
        ///Метод удаляет элемент  перечисления в коллекции
        ///Принимает ссылку на свойство управляющего модуля и строку
        ///из перечисления
        /// </summary>
        public void DeleteEnumItem(CommonEntity OwnerTemplate, string strValue)
        {
            if (OwnerTemplate == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.ViewOwnerEnumError);
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            if (!(OwnerTemplate is TemplConstant) && !(OwnerTemplate is TemplParam) && 
                !(OwnerTemplate is TemplCharacter))
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.EnumPropertyNotAllowError);

            // Removal matches on the owner and the value string. A missing value throws, unlike
            // DeleteDefaultItem, which ignores a missing item.
            EnumItem RemovingEnum = TemplData.Enums.Find(a => a.OwnerTempl.Equals(OwnerTemplate) && a.Value.Equals(strValue));
            if (RemovingEnum != null)
                TemplData.Enums.Remove(RemovingEnum);
            else
                throw new TemplDatabaseException(
                    String.Format(IxmeDex.DbAccess.Culture.Strings.EnumValueInvalidError, strValue));
        }

        /// <summary>
        /// Throws if the value cannot be converted to the owner's type. Characteristics are
        /// accepted without any conversion check.
        /// </summary>
        private void CheckCorrectDefault(CommonEntity OwnerTemplate, string strValue)
        {
            if (!(OwnerTemplate is TemplConstant) && !(OwnerTemplate is TemplParam) && 
                !(OwnerTemplate is TemplCharacter))
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.DefaultPropertyNotAllowError);

            //Пробуем переконвертировать строку в тип свойства, если не удалось - 
            //генерируется исключение
            if (OwnerTemplate is TemplConstant)
                ConstantValue.ConvertToType(strValue, (ConstantTypes)(OwnerTemplate as TemplConstant).ConstantType.Num);
            // For parameters the value is converted to the owner's ParamType, and a failed
            // conversion throws.
            if (OwnerTemplate is TemplParam)
                DataValue.ConvertToType(strValue, (ValueTypes)(OwnerTemplate as TemplParam).ParamType.Num);
        }

        /// <summary>
        /// Методы для сущности "Значение по умолчанию"
        /// </summary>
        ///<summary>
        ///Создать, но не добавлять в коллекцию значение свойства УМ по умолчанию
        ///</summary>
        public DefaultItem BuildDefaultItem(CommonEntity OwnerTemplate, string strValue)
        {
            // Nothing is added to the repository here, so a caller can validate a default without
            // storing it.
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            if (OwnerTemplate == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.ViewOwnerDefaultError);
            CheckCorrectDefault(OwnerTemplate, strValue);

            //Создается и заполняется новое значение по умолчанию для выбранного свойства
            DefaultItem newDefVal = new DefaultItem
            {
                OwnerTempl = OwnerTemplate,
                Value = strValue
            };
            return newDefVal;
        }

        ///<summary>
        ///Добавляет значение свойства УМ по умолчанию в коллекцию,
        ///Принимает ссылку на свойство управляющего модуля и строку
        /// </summary>
        public DefaultItem CreateDefaultItem(CommonEntity OwnerTemplate, string strValue)
        {
            //Создается и заполняется новое значение по умолчанию для выбранного свойства
            DefaultItem newDefVal = BuildDefaultItem(OwnerTemplate, strValue);
            //Сохраняется созданное значение по умолчанию в репозитории
            TemplData.Defaults.Add(newDefVal);
            // CreateDefaultItem does not check for an existing default, so calling it directly can
            // add a second one for the same owner. SetDefaultItem prevents this.
            return newDefVal;
        }

        ///<summary>
        ///Метод Возвращает ссылку на значение по умолчанию, если владелец
        /// OwnerTemplate отсутствует, возвращает null
        ///</summary>
        public DefaultItem GetDefaultItem(CommonEntity owner)
        {
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);

            // Returns only the first default that matches the owner.
            return TemplData.Defaults.Find(a => a.OwnerTempl.Equals(owner));
        }

        ///<summary>
        ///Метод удаляет значение по умолчанию, если владелец
        /// OwnerTemplate не владелец не определен, ничего не происходит
        ///</summary>
        public void DeleteDefaultItem(CommonEntity OwnerTemplate)
        {
            // Nothing happens when the owner has no default.
            DefaultItem DelItem = GetDefaultItem(OwnerTemplate);
            if (DelItem != null)
                TemplData.Defaults.Remove(DelItem);
        }

        ///<summary>
        ///Метод Устанавливает значение свойства по умолчанию.
        /// если ранее значение для владельца OwnerTemplate не было определено - 
        /// создает новое, в противном случае старое значение перезаписывается
        ///</summary>
        public void SetDefaultItem(CommonEntity OwnerTemplate, string strValue)
        {
            if (OwnerTemplate == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.ViewOwnerDefaultError);
            // An empty string clears the default. A null strValue throws on this line.
            if (strValue.Equals(String.Empty))
            {
                DeleteDefaultItem(OwnerTemplate);
                return;
            }

            //Проверяется наличие записи о значении по умолчанию для данного свойства
            DefaultItem DefalutItm = GetDefaultItem(OwnerTemplate);
            // The new value is validated before the old one is overwritten, so a bad value leaves
            // the previous default in place.
            if (DefalutItm != null)
            {
                //Пробуем переконвертпровать строку в тип свойства, если не удалось - 
                //генерируется исключение
                CheckCorrectDefault(OwnerTemplate, strValue);
                // The existing item is changed in place, so it keeps its position in Defaults.
                DefalutItm.Value = strValue;
            }
            else
                CreateDefaultItem(OwnerTemplate, strValue);
        }

        /// <summary>
        /// Геттеры для заявок в сервис-связи с пользователем
        /// </summary> 
        public List<TemplTagType> GetUnitTypes()
        {
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            // Returns the live list and not a copy. Changes made by the caller go straight into
            // the repository and skip the uniqueness checks.
            return TemplData.TemplTagTypes;
        }

        /// <summary>
        /// The byte parameter limits lookups to numbers 0 to 255, even though Num itself is a
        /// ushort.
        /// </summary>
        public TemplTagType GetUnitType(byte NumType)
        {
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            // Returns null if no type has this number.
            return TemplData.TemplTagTypes.Find(a => a.Num.Equals(NumType));
        }

        public List<EnumItem> GetEnums(CommonEntity owver)
        {
            if (TemplData == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.TemplateRepositoryError);
            // This uses reference equality (==), while the other lookups use Equals.
            return TemplData.Enums.Where(item => item.OwnerTempl == owver).ToList();
        }

        /// <summary>
        /// Метод GetTemplProperty возвращает ссылку на свойство шаблонов
        /// управляющих модулей по типу свойства и номеру
        /// </summary>
        public CustomTemplProperty GetTemplProperty(TemplTagType UnitType, byte NumProp, EntityKinds PropKind)
        {
            // Returns null when no property of this kind has the given number.
            if (UnitType == null)
                throw new TemplDatabaseException(IxmeDex.DbAccess.Culture.Strings.OwnerUntypeError);

            switch (PropKind)
            {
                case EntityKinds.Constant:
                    return UnitType.TemplConstants.Find(a => a.Num.Equals(NumProp));
                case EntityKinds.Character:
                    return UnitType.TemplCharacters.Find(a => a.Num.Equals(NumProp));
                case EntityKinds.Input:
                    return UnitType.TemplInputs.Find(a => a.Num.Equals(NumProp));
                case EntityKinds.Output:
                    return UnitType.TemplOutputs.Find(a => a.Num.Equals(NumProp));
                case EntityKinds.Parameter:
                    return UnitType.TemplParams.Find(a => a.Num.Equals(NumProp));
                default:
                    // Any EntityKinds value without a case here throws a plain Exception rather
                    // than TemplDatabaseException.
                    throw new Exception();
            }
        }
    }
}
