using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxmeDex.Culture;
using IxmeDex.DbAccess;
using IxmeDex.Models;
using System.ComponentModel;

namespace IxmeDex.ViewModels
{
    public class ConstantViewModel : PropertyViewModel
    {
        /// <summary>
        /// Перечисление значений для списка
        /// </summary>
        public ObservableCollection<ItemEnumView> Items { get; }

        /// <summary>
        /// Перечисление битов битовой маски
        /// </summary>
        public ObservableCollection<ItemCheckView> CheckList { get; }

        private void DoCheckedItem(object sender, CheckStateEventArgs e)
        {
            // The mask is rebuilt from all items. The sender's new state is taken from the event,
            // because its own field is not yet updated. For example, bits 0 and 3 checked give 9.
            uint bitMask = 0;
            foreach (var item in CheckList)
            {
                bool check;
                if (item.Equals(sender))
                {
                    check = e.Check;
                }
                else
                {
                    check = item.Checked;
                }
                if (check)
                {
                    // bitVal must be below 32. With larger values the shift count wraps, so the
                    // wrong bit would be set.
                    bitMask |= 1U << item.bitVal;
                }
            }
            // When every bit is cleared, the mask is 0, and the override turns that into deleting
            // the stored constant.
            SetPropertyValue(bitMask);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="tag"></param>
        /// <param name="templProperty"></param>
        /// <param name="connProperty"></param>
        public ConstantViewModel(UnitViewModel unitViewModel, Editor editor, Communicator commDevice, GenericTag tag, CustomTemplProperty templProperty, object connProperty)
                : base(unitViewModel, editor, commDevice, tag, templProperty, connProperty)
        {
            // Items and CheckList are only created for the matching view. In other views they stay
            // null.
            if (this.GetEdititedView() == PropertyEdititedView.List)
            {
                this.Items = new ObservableCollection<ItemEnumView>();
                List<EnumItem> list;

                // работаем с параметрами свойтсва, данные хранятся
                // в egTaskConsPar
                if (templProperty.Num == 1)
                { 
                    list = editor.GetTasksEnum(templProperty);
                }
                // работаем с константами отладчика тегами boolean
                // значения хранятся в TemplBoolConst
                else if (((TemplConstant)this.TemplProperty).ConstantType is TemplBoolConst)
                {
                    list = new List<EnumItem>
                    {
                        new EnumItem { OwnerTempl = templProperty, Descrition=Strings.False, Value="0" },
                        new EnumItem { OwnerTempl = templProperty, Descrition=Strings.True, Value="1" }
                    };
                }
                // работаем с другими константами
                else
                {
                    list = editor.GetEnumForProperty(templProperty);
                    // The list is sorted with EnumItemComparer2 before display.
                    list.Sort(new EnumItemComparer2());

                    // в случае если имеется тег ValueType то возможно не 
                    // будет перечисления, пример: тег inv_switch в схеме 
                    // .system, устройство N65_UG8_K10
                    if (((TemplConstant)this.TemplProperty).ConstantType is TemplValueTypeConst && list.Count == 0)
                    {
                        // When a value-type constant has no enum, a fixed list of four value types
                        // is used. The stored value is each type's byte code.
                        list = new List<EnumItem>
                        {
                            new EnumItem { OwnerTempl = templProperty, Descrition= Convert.ToString(ValueTypes.Discret), Value=Convert.ToString((byte) ValueTypes.Discret) },
                            new EnumItem { OwnerTempl = templProperty, Descrition= Convert.ToString(ValueTypes.Float), Value=Convert.ToString((byte)ValueTypes.Float) },
                            new EnumItem { OwnerTempl = templProperty, Descrition= Convert.ToString(ValueTypes.Integer), Value=Convert.ToString((byte)ValueTypes.Integer) },
                            new EnumItem { OwnerTempl = templProperty, Descrition= Convert.ToString(ValueTypes.Unsigned), Value=Convert.ToString((byte)ValueTypes.Unsigned) }
                        };
                    }
                }

                foreach (var item in list)
                {
                    Items.Add(new ItemEnumView(item));
                }
            }

            if (this.GetEdititedView() == PropertyEdititedView.CheckList)
            {
                this.CheckList = new ObservableCollection<ItemCheckView>();
                var list = editor.GetEnumForProperty(templProperty);
                if (list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        this.CheckList.Add(
                            new ItemCheckView(
                                Convert.ToByte(item.Value),
                                item.Descrition,
                                false, new EventHandler<CheckStateEventArgs>(DoCheckedItem))
                            );
                    }
                }
                else
                {
                    // Without an enum, one item per bit of the constant's type is offered.
                    for (byte i = 0; i < ConstantValue.GetBitCount(((TemplConstant)this.TemplProperty).ConstantType.ConstantType); i++)
                    {
                        this.CheckList.Add(
                            new ItemCheckView(
                                i,
                                string.Format(Strings.BitItem, i),
                                false, new EventHandler<CheckStateEventArgs>(DoCheckedItem))
                            );
                    }
                }
            }
        }

        /// <summary>
        /// Получить представление
        /// </summary>
        /// <returns></returns>
        public override PropertyEdititedView GetEdititedView()
        {
            // имя эмерации параметра равно единичке, получается что
            // свойство является переменной которая есть в перечислении defopt
            // свойства 
            if (Num == 1)
            {
                // Num 1 is shown as a list only when it is editable. Read-only Num 1 is shown as
                // plain text.
                if (ReadOnly == false)
                {
                    return PropertyEdititedView.List;
                }
                // теперь особенность в случае если для StandartLimitedConstant
                // свойства тег был выбран через браузер и сформирована ссылка
                // на другое устройство, то список enumerate для этого переменного
                // параметра будет отсутствовать. Т.е. если короче тег был везде
                // выбран через диалог a принажатии OK в диалоге был добавлен путь
                // сформированный диалогом и...
                else
                {
                    // было решено сделать его в простой форме. по умолчанию запись
                    // установил в ноль
                    return PropertyEdititedView.Simple;
                }
            }
            else
            {
                // Пользователь добавил в файл сборки дополнительные значения
                var base_data = base.GetEdititedView();
                if (base_data == PropertyEdititedView.Simple)
                {
                    // Bool and value-type constants fall back to a list, even when the database
                    // defines no enum control for them.
                    if
                        (
                            ((TemplConstant)this.TemplProperty).ConstantType is TemplBoolConst ||
                            ((TemplConstant)this.TemplProperty).ConstantType is TemplValueTypeConst
                        )
                    {
                        base_data = PropertyEdititedView.List;
                    }
                }
                return base_data;
            }
        }

        /// <summary>
        /// Получить значение свойства
        /// </summary>
        /// <returns></returns>
        protected override object GetPropertyValue()
        {
            // создаем буферную переменную в которую запишем
            // значение свойства в зависимости от вида редактирования
            object prop_value = null;

            if (this.GetEdititedView() == PropertyEdititedView.Simple ||
                   this.GetEdititedView() == PropertyEdititedView.FileName)
            {
                if (this.ConnProperty == null)
                {
                    prop_value = string.Empty;
                }
                else
                {
                    // если выставлен флаг hexView_ for_prop то выводить параметр в шестнадцатиричном формате
                    if (editor.IsHexViewConstant((TemplConstant)TemplProperty))
                    {
                        // Only UInt16 uses the 16-bit form, which shows four hex digits. All
                        // other types use eight.
                        if (((TemplConstant)TemplProperty).ConstantType.ConstantType == ConstantTypes.UInt16)
                        {
                            prop_value = new ViewDynamicUIValue(Convert.ToUInt16((this.ConnProperty as Constant).Value), true).StrValue;
                        }
                        else
                        {
                            prop_value = new ViewDynamicUIValue(Convert.ToUInt32((this.ConnProperty as Constant).Value), true).StrValue;
                        }
                    }
                    else
                    {
                        prop_value = Convert.ToString((this.ConnProperty as Constant).Value);
                    }
                }
            }

            if (this.GetEdititedView() == PropertyEdititedView.List)
            {
                if (this.ConnProperty == null)
                {
                    // получили перечисление для диплома, согласно правилам
                    // set_numval на текущем устройстве значения в перечислениях начинаются с 1
                    // значение получаемое с устройства отменяется на 1, поэтому по не ссылочным
                    // свойствам у нас да перечисление может начиеться с 2  03.2021 ВАЖНО !!!!
                    prop_value = this.Items.FirstOrDefault(a => a.enumItem.Value.Equals("0"));
                }
                else
                {
                    prop_value = this.Items.FirstOrDefault(a => a.enumItem.Value.Equals(Convert.ToString((ConnProperty as Constant).Value)));
                }
            }

            if (this.GetEdititedView() == PropertyEdititedView.CheckList)
            {
                if (this.ConnProperty == null)
                {
                    foreach (var item in this.CheckList)
                    {
                        item.UpdateChackState(false);
                    }
                }
                else
                {
                    var value = Convert.ToUInt32((ConnProperty as Constant).Value);
                    foreach (var item in this.CheckList)
                    {
                        // The signed shift uses only the low five bits of the count, so bit 31
                        // still tests correctly against the uint value.
                        item.UpdateChackState((value & (1 << item.bitVal)) != 0);
                    }
                }
            }
            // In CheckList view this returns null. The check items carry the state themselves.
            return prop_value;
        }

        /// <summary>
        /// Сохранить значение свойства
        /// </summary>
        /// <param name="value"></param>
        protected override void SetPropertyValue(object value)
        {
            object newTempVar = null;

            // Это поле будет обработано для всех полей Simple и полей FileName.
            if (this.GetEdititedView() == PropertyEdititedView.Simple ||
                   this.GetEdititedView() == PropertyEdititedView.FileName)
            {
                if (editor.IsHexViewConstant((TemplConstant)this.TemplProperty))
                {
                    var temp = new ViewDynamicUIValue(0, String.Empty, true) { StrValue = value.ToString() };
                    // In hex mode, 0 or unparsable text is stored as deletion. Otherwise the
                    // decimal text is stored, e.g. "$1A" is saved as "26".
                    newTempVar = temp.UIValue == 0 ? null : temp.UIValue.ToString();
                }
                else
                {
                    // In decimal mode, empty text or "0" removes the constant rather than storing
                    // zero. Other text is stored unparsed.
                    if (value.ToString().Trim().Equals(String.Empty) || value.ToString().Trim().Equals("0"))
                    {
                        newTempVar = null;
                    }
                    else
                    {
                        newTempVar = value;
                    }
                }
            }

            if (this.GetEdititedView() == PropertyEdititedView.List)
            {
                // An enum value that is empty or "0" deletes the stored constant, so "0" is the
                // default.
                if ((value as ItemEnumView).enumItem.Value.Equals(String.Empty) || (value as ItemEnumView).enumItem.Value.Equals("0"))
                {
                    newTempVar = null;
                }
                else
                {
                    newTempVar = (value as ItemEnumView).enumItem.Value;
                }
            }

            if (this.GetEdititedView() == PropertyEdititedView.CheckList)
            {
                if (Convert.ToUInt32(value) == 0)
                {
                    newTempVar = null;
                }
                else
                {
                    newTempVar = value;
                }
            }
            // A null result deletes an existing property and does nothing when none exists.
            base.SetPropertyValue(newTempVar);
        }
    }
}
