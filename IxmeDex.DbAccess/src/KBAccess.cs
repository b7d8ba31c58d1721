/*
 * Defines serializable records for template entities, view-control strings, enumeration values and
 * default values, plus comparers that sort them. A view-control string is split into typed command
 * items by ViewCtrlItem.ParseString. Each item is then checked against the runtime type of the
 * owning template, and only then stored, so the Has* queries read a list that has already passed
 * the rules. Outside deserialization, OwnerTempl must be assigned before CtrlString. The comparers
 * share one ordering: owner kind, then unit type number for CustomTemplProperty owners, then owner
 * number, then the record's own string.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxmeDex.DbAccess.Culture;

namespace IxmeDex.DbAccess
{
#region Device Info

    /// <summary>
    /// Data-contract record describing a device configuration: its type string, a numeric version
    /// and a hash string, all serialized.
    /// </summary>
    [DataContract]
    public class DeviceInfoCfg
    {
        [DataMember]
        public string DeviceType;
        [DataMember]
        public uint Version;
        [DataMember]
        public string Hash; // последняя заливка
    }

#endregion

#region Comparers

    // Сравнитель по номеру
    public class EntityNumComparer : IComparer<CommonEntity>
    {
        /// <summary>
        /// Orders entities by their ushort Num only, so entities with equal numbers compare as
        /// equal whatever their labels.
        /// </summary>
        public int Compare(CommonEntity x, CommonEntity y)
        {
            return x.Num.CompareTo(y.Num);
        }
    }

    // Сравнитель по имени
    public class EntityLabelComparer : IComparer<CommonEntity>
    {
        /// <summary>
        /// Uses string.CompareTo, which is culture-sensitive, so the order of labels can depend on
        /// the current culture.
        /// </summary>
        public int Compare(CommonEntity x, CommonEntity y)
        {
            return x.Label.CompareTo(y.Label);
        }
    }

    // Сравнитель по виду и номеру свойства
    public class ViewCtrlItemComparer : IComparer<ViewCtrlItem>
    {
        /// <summary>
        /// Orders view-control records in four steps, each used only to break ties in the one
        /// before: owner Kind, then the UnitType number if the owner is a CustomTemplProperty, then
        /// the owner's Num, then the raw CtrlString. For example, two records with the same kind
        /// and owner Num 4 and 7 sort by 4 before 7, whatever their control strings.
        /// </summary>
        public int Compare(ViewCtrlItem x, ViewCtrlItem y)
        {
            int retval = x.OwnerTempl.Kind.CompareTo(y.OwnerTempl.Kind);
            if (retval == 0) {
                // Only x's owner type is tested before both owners are cast, so this branch relies
                // on equal Kind implying the same owner class.
                if (x.OwnerTempl is CustomTemplProperty)
                    retval = ((CustomTemplProperty) x.OwnerTempl).UnitType.Num.CompareTo(((CustomTemplProperty) y.OwnerTempl).UnitType.Num);
            }
            if (retval == 0)
            {
                retval = x.OwnerTempl.Num.CompareTo(y.OwnerTempl.Num);
                if (retval == 0)
                    return x.CtrlString.CompareTo(y.CtrlString);
                else
                    return retval;
            }
            else
                return retval;
        }
    }

    // Сравнитель по виду, номеру свойства и номеру значения
    public class DefaultItemComparer : IComparer<DefaultItem>
    {
        /// <summary>
        /// Same ordering as the view-control comparer, except that the final tie-break is the
        /// default Value string rather than the control string.
        /// </summary>
        public int Compare(DefaultItem x, DefaultItem y)
        {
            int retval = x.OwnerTempl.Kind.CompareTo(y.OwnerTempl.Kind);
            if (retval == 0)
            {
                if (x.OwnerTempl is CustomTemplProperty)
                    retval = ((CustomTemplProperty) x.OwnerTempl).UnitType.Num.CompareTo(((CustomTemplProperty) y.OwnerTempl).UnitType.Num);
            }
            if (retval == 0)
            {
                retval = x.OwnerTempl.Num.CompareTo(y.OwnerTempl.Num);
                if (retval == 0)
                    return x.Value.CompareTo(y.Value);
                else
                    return retval;
            }
            else
                return retval;
        }
    }

    // Сравнитель по виду, номеру свойства и номеру значения
    public class EnumItemComparer : IComparer<EnumItem>
    {
        /// <summary>
        /// Sorts enumeration values by owner kind, unit type, owner number and finally the Value
        /// text as plain string order, so "10" sorts before "9".
        /// </summary>
        public int Compare(EnumItem x, EnumItem y)
        {
            int retval = x.OwnerTempl.Kind.CompareTo(y.OwnerTempl.Kind);
            if (retval == 0) {
                if (x.OwnerTempl is CustomTemplProperty)
                    retval = ((CustomTemplProperty) x.OwnerTempl).UnitType.Num.CompareTo(((CustomTemplProperty) y.OwnerTempl).UnitType.Num);
            }
            if (retval == 0)
            {
                retval = x.OwnerTempl.Num.CompareTo(y.OwnerTempl.Num);
                if (retval == 0)
                    return x.Value.CompareTo(y.Value);
                else
                    return retval;
            }
            else
                return retval;
        }
    }

    // Сравнитель по значениям
    public class EnumItemComparer2 : IComparer<EnumItem>
    {
        /// <summary>
        /// Same key order as EnumItemComparer, but for TemplConstant owners the final comparison
        /// goes through ConstantValue using the owner's constant type instead of comparing raw
        /// strings.
        /// </summary>
        public int Compare(EnumItem x, EnumItem y)
        {
            int retval = x.OwnerTempl.Kind.CompareTo(y.OwnerTempl.Kind);
            if (retval == 0)
            {
                if (x.OwnerTempl is CustomTemplProperty)
                    retval = ((CustomTemplProperty) x.OwnerTempl).UnitType.Num.CompareTo(((CustomTemplProperty) y.OwnerTempl).UnitType.Num);
            }
            if (retval == 0)
            {
                retval = x.OwnerTempl.Num.CompareTo(y.OwnerTempl.Num);
                if (retval == 0)
                {
                    if (x.OwnerTempl is TemplConstant)
                    {
                        // Both values are wrapped with their own owner's ConstantType; the owners
                        // have already compared equal on Kind and Num at this point.
                        ConstantValue valx = new ConstantValue(x.Value, ((TemplConstant) x.OwnerTempl).ConstantType.ConstantType);
                        ConstantValue valy = new ConstantValue(y.Value, ((TemplConstant) y.OwnerTempl).ConstantType.ConstantType);
                        retval = valx.CompareTo(valy);
                    }
                    else
                        retval = x.Value.CompareTo(y.Value);
                    return retval;
                }
                else
                    return retval;
            }
            else
                return retval;
        }
    }

#endregion

#region Common Entity
    // пользовательский класс представления примитивных сущностей
    [DataContract]
    public abstract class CommonEntity
    {
        /// <summary>
        /// Entity number; used as a sort key by EntityNumComparer and by the Num tie-breaks in the
        /// record comparers.
        /// </summary>
        [DataMember]
        public ushort Num;     // Номер константы
        [DataMember]
        public string Label;        // Имя
        /// <summary>
        /// Not a data member, so it is never serialized. During DataContract deserialization the
        /// field initializer does not run and this can be null; Name's IsNullOrEmpty test covers
        /// that case.
        /// </summary>
        public string LocalName = String.Empty;
        /// <summary>
        /// Serialized under the contract name "Name", so the persisted form uses that name rather
        /// than the field name.
        /// </summary>
        [DataMember(Name = "Name")]
        public string GlobalName;

        /// <summary>
        /// Computed on every read through the virtual hook below; subclasses override
        /// GetEntityKind, and the base returns EntityKinds.None.
        /// </summary>
        public EntityKinds Kind { get { return GetEntityKind(); } } // вид сущности
		    protected virtual EntityKinds GetEntityKind() { return EntityKinds.None; }

        /// <summary>
        /// Reading prefers the localized name and falls back to the global one. Writing always sets
        /// GlobalName, so after a write Name still returns LocalName if that is non-empty.
        /// </summary>
        public string Name
        {
            get { return string.IsNullOrEmpty(LocalName) ? GlobalName : LocalName; }
            set { GlobalName = value; }
        }

        public string EntityName { get { return GetEntityName(); } } // наименование сущности
        protected virtual string GetEntityName() { return ""; }
        /// <summary>
        /// Formats as "EntityName - Num:Label". With the base empty EntityName, Num 3 and Label
        /// "Speed", the result is " - 3:Speed".
        /// </summary>
        public override string ToString() { return string.Format("{0} - {1}:{2}", EntityName, Num, Label); }

		/// <summary>
		/// A label is accepted if it is one or more Latin letters followed by either an underscore
		/// plus one to three digits, or zero to three digits. "Temp", "Temp12" and "Temp_12" pass,
		/// while "Temp_", "Temp1234" and "12Temp" fail. Regex.IsMatch throws on a null label.
		/// </summary>
		public static bool IsAllowOnRuleLabel(string valLabel)
		{
			const string strLabelRegexp = @"^[a-zA-Z]+(_?[0-9]{1,3}|[0-9]{0,3})$";
		    return new System.Text.RegularExpressions.Regex(strLabelRegexp).IsMatch(valLabel);
		}
    }

    // Список значений
    public class ListEntities<T> : List<T>
    {
        /// <summary>
        /// Caption used by ToString; subclasses supply it through GetEntityName, and the base
        /// returns an empty string.
        /// </summary>
        public string EntityName { get { return GetEntityName(); } }
        protected virtual string GetEntityName() { return ""; }

        public override string ToString()
        {
            // Joins the caption with the localized count text filled in with the current number of
            // elements.
            return string.Format("{0}, {1}", EntityName, string.Format(Strings.CountEQ, this.Count));
        }
    }
#endregion

#region View Control Item
    // пользовательский запись визуального контроля
    [DataContract]
    public class ViewCtrlItem
    {
        /// <summary>
        /// Template the control string belongs to. Its runtime type decides which command items
        /// RuleCheck accepts, so it must be set before CtrlString is assigned.
        /// </summary>
        [DataMember]
        public CommonEntity OwnerTempl;           // шаблон
        /// <summary>
        /// Backing store for CtrlString. It is written only after the string has parsed and passed
        /// RuleCheck, except during deserialization, when it holds the raw string until
        /// OnDeserializedItem processes it.
        /// </summary>
        private string ctrlString;
        /// <summary>
        /// Parsed command items for the current control string. It is replaced as a whole by the
        /// setter and read by all the Has* queries.
        /// </summary>
        private List<ViewCtrlCmdItem> listCmdCtrl = new List<ViewCtrlCmdItem>(); // Список записей визуального контроля
        /// <summary>
        /// True only between the deserialization callbacks. It makes the CtrlString setter store
        /// the raw value without parsing or checking.
        /// </summary>
        private bool deserializing;

        /// <summary>
        /// DataContractSerializer does not run field initializers, so the item list is created
        /// here. The flag is set because members are read in alphabetical order, which puts
        /// CtrlString before OwnerTempl.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingItem(StreamingContext context)
        {
            deserializing = true;
            listCmdCtrl = new List<ViewCtrlCmdItem>();
        }

        /// <summary>
        /// Runs once OwnerTempl is populated and re-assigns the stored string through the property,
        /// so a serialized string is parsed and rule-checked just as a normal assignment would be.
        /// A null string is left unparsed and the item list stays empty.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedItem(StreamingContext context)
        {
            deserializing = false;
            if (ctrlString != null)
                CtrlString = ctrlString;
        }

        // Проверка логической зависимости
        private void RuleCheck(List<ViewCtrlCmdItem> pre_list_ctrl)
        {
            // Each command kind may only be attached to certain owner template classes. The first
            // item that breaks this throws TemplDatabaseException, naming the owner and the item's
            // ctrlChar, and the caller's list is left unchanged.
            foreach (ViewCtrlCmdItem view_item in pre_list_ctrl)
            {
                if ((view_item is ViewEnumCmdItem) && !((OwnerTempl is TemplConstant) || (OwnerTempl is TemplParam) || (OwnerTempl is TemplCharacter )))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewBitmaskCmdItem) && !((OwnerTempl is TemplConstant) || (OwnerTempl is TemplParam)))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewMandatoryCmdItem) && !((OwnerTempl is TemplInput) || (OwnerTempl is TemplOutput)))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewGroupCmdItem) && !((OwnerTempl is TemplInput) || (OwnerTempl is TemplOutput)))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewGroupExcludeCmdItem) && !((OwnerTempl is TemplInput) || (OwnerTempl is TemplOutput)))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewExclCmdItem) && !((OwnerTempl is TemplInput) || (OwnerTempl is TemplParam)))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewHeadUnitCmdItem) && !(OwnerTempl is TemplTagType))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewReadOnlyCmdItem) && !((OwnerTempl is TemplConstant) || (OwnerTempl is TemplParam) || (OwnerTempl is TemplCharacter)))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewSingletonCmdItem) && !(OwnerTempl is TemplTagType))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewGroupCmdItem) && !((OwnerTempl is TemplInput) || (OwnerTempl is TemplOutput)))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewMinimunCmdItem) || (view_item is ViewMaximinCmdItem))
                    if (!((OwnerTempl is TemplConstant) || (OwnerTempl is TemplParam)))
                        throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewTypeRefCmdItem) && !(OwnerTempl is TemplConstant || OwnerTempl is TemplParam))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewFileRefCmdItem) && !(OwnerTempl is TemplConstant))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                // The hex display item is valid only for a TemplConstant whose constant type is
                // UInt16 or UInt32; any other owner or constant type is rejected.
                if (view_item is ViewHexConstItem)
                    if (!((OwnerTempl is TemplConstant)
                          && ((((TemplConstant) OwnerTempl).ConstantType.ConstantType == ConstantTypes.UInt16)
                              || (((TemplConstant) OwnerTempl).ConstantType.ConstantType == ConstantTypes.UInt32))))
                        throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewImpureTypeItem) && !(OwnerTempl is TemplTagType))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
                if ((view_item is ViewInstanceMaxCmdItem) && !(OwnerTempl is TemplTagType))
                    throw new TemplDatabaseException(string.Format(Strings.ViewRuleError, OwnerTempl, view_item.ctrlChar));
            }
        }
        
        // Строка управления
        [DataMember]
        public string CtrlString
        {
            get { return ctrlString; }
            // The string is parsed into a temporary list and rule-checked before any field
            // changes, so an exception leaves both the previous string and its item list in place.
            set
            {
                if (deserializing)
                {
                    ctrlString = value;
                    return;
                }
                // Outside deserialization a missing owner is rejected before parsing, because
                // RuleCheck needs the owner's type.
                if (OwnerTempl == null)
                    throw new TemplDatabaseException(Strings.ViewOwnerError);
                List<ViewCtrlCmdItem> pre_list_ctrl = ParseString(value);
                RuleCheck(pre_list_ctrl);                
                listCmdCtrl = pre_list_ctrl; 
                ctrlString = value;
            }
        }

        /// <summary>
        /// Returns the first enumeration command item, or null if the control string has none. The
        /// other single-item Has* methods below follow the same first-or-null pattern for their own
        /// item type.
        /// </summary>
        public ViewEnumCmdItem HasEnum() { return (ViewEnumCmdItem) listCmdCtrl.FirstOrDefault(a => a is ViewEnumCmdItem); }
        public ViewBitmaskCmdItem HasBitMask() { return (ViewBitmaskCmdItem) listCmdCtrl.FirstOrDefault(a => a is ViewBitmaskCmdItem); }
        public ViewSingletonCmdItem HasSingletonAttribute() { return (ViewSingletonCmdItem) listCmdCtrl.FirstOrDefault(a => a is ViewSingletonCmdItem); }
        public ViewReadOnlyCmdItem HasReadOnlyAttrubite() { return (ViewReadOnlyCmdItem) listCmdCtrl.FirstOrDefault(a => a is ViewReadOnlyCmdItem); }
      	/// <summary>
      	/// Unlike the other queries, this returns every group item, because one "G:[...]" token can
      	/// yield several. It returns an empty list when there are none.
      	/// </summary>
      	public List<ViewGroupCmdItem> HasGroupAttribute() 
		{
			return listCmdCtrl.Where(item => item is ViewGroupCmdItem).Select(item => (ViewGroupCmdItem)item).ToList();
		}
        public ViewGroupExcludeCmdItem HasGroupExcludeAttribute() { return (ViewGroupExcludeCmdItem)listCmdCtrl.FirstOrDefault(a => a is ViewGroupExcludeCmdItem); }
        public ViewExclCmdItem HasExcludedAttribute() { return (ViewExclCmdItem) listCmdCtrl.FirstOrDefault(a => a is ViewExclCmdItem); }
        public ViewMinimunCmdItem HasMinimunAttribute() { return (ViewMinimunCmdItem) listCmdCtrl.FirstOrDefault(a => a is ViewMinimunCmdItem); }
        public ViewMaximinCmdItem HasMaximumAttribute() { return (ViewMaximinCmdItem) listCmdCtrl.FirstOrDefault(a => a is ViewMaximinCmdItem); }
        public ViewTypeRefCmdItem HasTypeRefCmdItem() { return (ViewTypeRefCmdItem) listCmdCtrl.FirstOrDefault(a => a is ViewTypeRefCmdItem); }
        public ViewFileRefCmdItem HasFileRefCmdItem() { return (ViewFileRefCmdItem) listCmdCtrl.FirstOrDefault(a => a is ViewFileRefCmdItem); }
        public ViewHexConstItem HasHexConstCtrlItem() { return (ViewHexConstItem)listCmdCtrl.FirstOrDefault(a => a is ViewHexConstItem); }
        public ViewImpureTypeItem HasImpureTypeItem() { return (ViewImpureTypeItem)listCmdCtrl.FirstOrDefault(a => a is ViewImpureTypeItem); }
        public ViewInstanceMaxCmdItem HasInstanceMaxAttribute() { return (ViewInstanceMaxCmdItem)listCmdCtrl.FirstOrDefault(a => a is ViewInstanceMaxCmdItem); }

        // преобразование строки в список записей
        public static List<ViewCtrlCmdItem> ParseString(string CtrlString)
        {
            List<ViewCtrlCmdItem> list_ctrl = new List<ViewCtrlCmdItem>();
            foreach (string ctrl in CtrlString.Split('|').Select(a => a.Trim()))
            {
                // Equals is exact and case-sensitive, so "e" or "IMax:[2]" do not match here and
                // fall through to the pattern checks.
                if (ctrl.Equals("E")) { list_ctrl.Add(new ViewEnumCmdItem() {ctrlChar = ctrl}); }
                else if (ctrl.Equals("B")) { list_ctrl.Add(new ViewBitmaskCmdItem() {ctrlChar = ctrl}); }
                else if (ctrl.Equals("M")) { list_ctrl.Add(new ViewMandatoryCmdItem() {ctrlChar = ctrl}); }
                else if (ctrl.Equals("H")) { list_ctrl.Add(new ViewHeadUnitCmdItem() { ctrlChar = ctrl }); }
                else if (ctrl.Equals("R")) { list_ctrl.Add(new ViewReadOnlyCmdItem() { ctrlChar = ctrl }); }
                else if (ctrl.Equals("S")) { list_ctrl.Add(new ViewSingletonCmdItem() { ctrlChar = ctrl }); }
                else if (ctrl.Equals("$")) { list_ctrl.Add(new ViewHexConstItem() { ctrlChar = ctrl }); }
                else if (ctrl.Equals("I")) { list_ctrl.Add(new ViewImpureTypeItem() { ctrlChar = ctrl }); }
                else if (ctrl.Equals("nG")) { list_ctrl.Add(new ViewGroupExcludeCmdItem() {ctrlChar = ctrl}); }
                else
                {
                    // Исключение
                    var exclusionRegex = new System.Text.RegularExpressions.Regex(@"^X\s*:\s*\[\s*(?<name>[IP])\s*:\s*(?<num>[0-9]+\s*)\]\s*");
                    // Matches "X:[I:n]" or "X:[P:n]" with optional spaces. The pattern is anchored
                    // only at the start, so text after the closing bracket is ignored. The number
                    // goes through Convert.ToByte, which throws OverflowException above 255.
                    System.Text.RegularExpressions.MatchCollection matches = exclusionRegex.Matches(ctrl);
                    if (matches.Count == 1)
                        list_ctrl.Add(new ViewExclCmdItem(matches[0].Groups["name"].Value, Convert.ToByte(matches[0].Groups["num"].Value)) { ctrlChar = "X" });
                    else
                    {
                        // Группа
                        var groupRegex = new System.Text.RegularExpressions.Regex(@"^G\s*:\s*\[(\s*(?<types>\d+)\s*\,?\s*)+\]\s*");
                        // The repeated "types" group records one capture per number, so "G:[1,
                        // 2,3]" adds three group items. Each number is converted with
                        // Convert.ToByte, limiting it to 0-255 even though the item stores a
                        // ushort.
                        matches = groupRegex.Matches(ctrl);
                        if (matches.Count > 0)
                            foreach (System.Text.RegularExpressions.Capture val in matches[0].Groups["types"].Captures)
                                list_ctrl.Add(new ViewGroupCmdItem(Convert.ToByte(val.Value)) { ctrlChar = "G" });
                        else
                        {
                            // Ссылка на тип (для констант)
                            var refTypeRegex = new System.Text.RegularExpressions.Regex(@"^T\s*:\s*\[\s*(?<ref>\d+)\s*\]\s*");
                            // "T:[n]" stores n through Convert.ToUInt16, so values above 65535
                            // throw OverflowException.
                            matches = refTypeRegex.Matches(ctrl);
                            if (matches.Count == 1)
                                list_ctrl.Add(new ViewTypeRefCmdItem(Convert.ToUInt16(matches[0].Groups["ref"].Value)) {ctrlChar = "T" });
                            else
                            {
                                // Ограничения
                                var minRegex = new System.Text.RegularExpressions.Regex(@"^Min\s*:\s*\[\s*(?<value>-?[0-9]+|.?)\s*\]\s*");
                                // The value is either an optionally signed integer or at most one
                                // other character, kept as a string. "Min:[-5]" stores "-5", and
                                // "Min:[]" stores an empty string.
                                matches = minRegex.Matches(ctrl);
                                if (matches.Count == 1)
                                    list_ctrl.Add(new ViewMinimunCmdItem(matches[0].Groups["value"].Value) {ctrlChar = "Min" });
                                else
                                {
                                    // Same value form as the minimum pattern, for the "Max:[...]"
                                    // prefix.
                                    var maxRegex = new System.Text.RegularExpressions.Regex(@"^Max\s*:\s*\[\s*(?<value>-?[0-9]+|.?)\s*\]\s*");
                                    matches = maxRegex.Matches(ctrl);
                                    if (matches.Count == 1)
                                        list_ctrl.Add(new ViewMaximinCmdItem(matches[0].Groups["value"].Value) { ctrlChar = "Max" });
                                    else // Ссылка на внешний файл данных (для таблиц с неограниченной длиной) 
                                    {
                                        // "F:[name]" accepts only Latin letters as the file type;
                                        // digits or other characters make the token match nothing.
                                        var refFileRegex = new System.Text.RegularExpressions.Regex(@"^F\s*:\s*\[\s*(?<file_type>[a-zA-Z]+)\s*\]\s*");
                                        matches = refFileRegex.Matches(ctrl);
                                        if (matches.Count == 1)
                                            list_ctrl.Add(new ViewFileRefCmdItem(matches[0].Groups["file_type"].Value) {ctrlChar = "F" });
                                        else
                                        {
                                            // Макс-ое кол-во инстансов 
                                            var instanceMaxRegex = new System.Text.RegularExpressions.Regex(@"^IMax\s*:\s*\[\s*(?<value>-?[0-9]+|.?)\s*\]\s*");
                                            // Checked last. Because the exact "I" test runs
                                            // earlier with Equals, a token like "IMax:[4]" reaches
                                            // this pattern and stores "4".
                                            matches = instanceMaxRegex.Matches(ctrl);
                                            if (matches.Count == 1)
                                                list_ctrl.Add(new ViewInstanceMaxCmdItem(matches[0].Groups["value"].Value) {ctrlChar = "IMax" });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The order of items follows their order in the string, and duplicates are kept. For
            // the single-item kinds, the Has* queries return the first occurrence.
            return list_ctrl;
        }

    }

    /// <summary>
    /// Base of all parsed command items. ctrlChar holds the code that produced the item (for
    /// example "X" or "Min") and is used in RuleCheck's error message.
    /// </summary>
    public class ViewCtrlCmdItem { public string ctrlChar; }

    /// <summary>
    /// Item for the "E" code; RuleCheck allows it only on constant, parameter or character
    /// templates.
    /// </summary>
    public class ViewEnumCmdItem : ViewCtrlCmdItem
    {
        public override string ToString() { return Strings.ViewEnum; }
    }

    /// <summary>
    /// Item for the "B" code; RuleCheck allows it only on constant or parameter templates.
    /// </summary>
    public class ViewBitmaskCmdItem : ViewCtrlCmdItem
    {
        public override string ToString() { return Strings.ViewMask; }
    }

    /// <summary>
    /// Item for the "M" code; RuleCheck allows it only on input or output templates.
    /// </summary>
    public class ViewMandatoryCmdItem : ViewCtrlCmdItem
    {
        public override string ToString() { return Strings.ViewMandatory; }
    }

    /// <summary>
    /// One item per number inside a "G:[...]" token. TypeNum holds that number after byte
    /// conversion.
    /// </summary>
    public class ViewGroupCmdItem : ViewCtrlCmdItem
    {
        public readonly ushort TypeNum;
        public ViewGroupCmdItem(ushort typeNum)
        {
            TypeNum = typeNum;
        }
        /// <summary>
        /// Fills the localized group text with the stored type number.
        /// </summary>
        public override string ToString() { return string.Format(Strings.ViewGroup, TypeNum); }
    }

    /// <summary>
    /// Item for the exact "nG" token; RuleCheck allows it only on input or output templates.
    /// </summary>
    public class ViewGroupExcludeCmdItem : ViewCtrlCmdItem
    {
		public override string ToString() { return Strings.ViewGroupExclude; }        
    }

    /// <summary>
    /// Holds the letter and number parsed from "X:[letter:number]". The letter is always "I" or
    /// "P", as the parse pattern allows no others.
    /// </summary>
    public class ViewExclCmdItem : ViewCtrlCmdItem
    {
        public readonly string PropName;
        public readonly byte PropNum;
        public ViewExclCmdItem(string propName, byte propNum)
        {
            PropName = propName;
            PropNum = propNum;
        }
        /// <summary>
        /// Fills the localized text with the letter first and the number second.
        /// </summary>
        public override string ToString() { return string.Format(Strings.ViewExcluding, PropName, PropNum); }
    }

    /// <summary>
    /// Item for the "H" code; RuleCheck allows it only on TemplTagType owners.
    /// </summary>
    public class ViewHeadUnitCmdItem : ViewCtrlCmdItem
    {
        public override string ToString() { return Strings.ViewHeadTag; }
    }

    /// <summary>
    /// Item for the "R" code; RuleCheck allows it only on constant, parameter or character
    /// templates.
    /// </summary>
    public class ViewReadOnlyCmdItem : ViewCtrlCmdItem
    {
        public override string ToString() { return Strings.ViewReadOnly; }
    }

    /// <summary>
    /// Item for the "S" code; RuleCheck allows it only on TemplTagType owners.
    /// </summary>
    public class ViewSingletonCmdItem : ViewCtrlCmdItem
    {
        public override string ToString() { return Strings.ViewSingleton; }
    }

    /// <summary>
    /// Keeps the bound as the raw matched text, not a number, so it may be empty or a single
    /// non-digit character.
    /// </summary>
    public class ViewMinimunCmdItem : ViewCtrlCmdItem
    {
        public readonly string Val;
        public ViewMinimunCmdItem(string val)
        {
            Val = val;
        }
        public override string ToString() { return string.Format(Strings.ViewMinimum, Val); }
    }

    /// <summary>
    /// Upper-bound counterpart of the minimum item, keeping the raw text matched inside
    /// "Max:[...]".
    /// </summary>
    public class ViewMaximinCmdItem : ViewCtrlCmdItem
    {
        public readonly string Val;
        public ViewMaximinCmdItem(string val)
        {
            Val = val;
        }
        public override string ToString() { return string.Format(Strings.ViewMaximum, Val); }
    }

    /// <summary>
    /// Number taken from "T:[n]". RuleCheck allows this item only on constant or parameter
    /// templates.
    /// </summary>
    public class ViewTypeRefCmdItem : ViewCtrlCmdItem
    {
        public readonly ushort ConstantNum;
        public ViewTypeRefCmdItem(ushort constantNum)
        {
            ConstantNum = constantNum;
        }
        public override string ToString() { return string.Format(Strings.ViewTypeRef, ConstantNum); }
    }
    /// <summary>
    /// File type name taken from "F:[name]". RuleCheck allows it only on TemplConstant owners.
    /// </summary>
    public class ViewFileRefCmdItem: ViewCtrlCmdItem
    {
        public readonly string FileType;
        public ViewFileRefCmdItem(string fileType)
        {
            FileType = fileType;
        }
        public override string ToString() { return string.Format(Strings.ViewFileRef, FileType); }
    }
    /// <summary>
    /// Item for the "$" code, limited by RuleCheck to UInt16 or UInt32 constants.
    /// </summary>
    public class ViewHexConstItem: ViewCtrlCmdItem
    {
        public override string ToString() { return Strings.ViewHex; }
    }

    /// <summary>
    /// Item for the "I" code; RuleCheck allows it only on TemplTagType owners.
    /// </summary>
    public class ViewImpureTypeItem: ViewCtrlCmdItem
    {
        public override string ToString() { return Strings.ViewImpure; }
    }

    /// <summary>
    /// Keeps the raw text from "IMax:[...]" in the same form as the minimum and maximum values.
    /// RuleCheck allows it only on TemplTagType owners.
    /// </summary>
    public class ViewInstanceMaxCmdItem : ViewCtrlCmdItem
    {
        public readonly string Val;
        public ViewInstanceMaxCmdItem(string val)
        {
            Val = val;
        }
        public override string ToString() { return string.Format(Strings.ViewInstanceMax, Val); }
    }

#endregion

    // Список значений визульного контроля
    [DataContract]
    public class ListViewCtrl : List<ViewCtrlItem>
    {
        /// <summary>
        /// Shows the localized list caption followed by the localized count text for the current
        /// number of elements.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}", Strings.ListViewCtrl, string.Format(Strings.CountEQ, this.Count));
        }
    }

#region Enum

    // пользовательский класс представления значения перечисления
    [DataContract]
    public class EnumItem
    {
        /// <summary>
        /// Template the value belongs to; the enum comparers read its Kind, Num and, for constants,
        /// its constant type.
        /// </summary>
        [DataMember]
        public CommonEntity OwnerTempl;             // шаблон
        /// <summary>
        /// Kept as a string. EnumItemComparer orders it as text, while EnumItemComparer2 orders it
        /// through ConstantValue when the owner is a constant.
        /// </summary>
        [DataMember]
        public string Value;                        // Значение
        /// <summary>
        /// Serialized under the contract name "Descrition". LocalDescrition is not a data member
        /// and so never persists.
        /// </summary>
        [DataMember(Name = "Descrition")]
        public string GlobalDescrition;             // Описание
        public string LocalDescrition;              // Описание (локальное)
        /// <summary>
        /// Same local-over-global rule as CommonEntity.Name: reads prefer a non-empty local text,
        /// and writes go only to the global field.
        /// </summary>
        public string Descrition
        {
           get { return string.IsNullOrEmpty(LocalDescrition) ? GlobalDescrition : LocalDescrition; }
           set { GlobalDescrition = value; }
        }
    }

    // Список значений перечисления
    public class ListEnums : List<EnumItem>
    {
        /// <summary>
        /// Localized caption for enumeration lists, followed by the element count.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}", Strings.ListEnums, string.Format(Strings.CountEQ, this.Count));
        }
    }

#endregion

#region Default

    // пользовательский класс представления значения по умолчанию
    [DataContract]
    public class DefaultItem
    {
        /// <summary>
        /// Template the default belongs to; DefaultItemComparer sorts by its Kind, unit type and
        /// Num before comparing Value.
        /// </summary>
        [DataMember]
        public CommonEntity OwnerTempl; // шаблон
        [DataMember]
        public string Value; // значение
    }

    // Список значений по умолчанию
    public class ListDefaults : List<DefaultItem>
    {
        /// <summary>
        /// Localized caption for default-value lists, followed by the element count.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}", Strings.ListDefaults, string.Format(Strings.CountEQ, this.Count));
        }
    }

#endregion

}
