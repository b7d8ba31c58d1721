/*
 * Property row for character values, shown either as free text or as a drop-down, depending on
 * GetEdititedView. In list mode the constructor fills Items from the editor's enumeration for the
 * template property. GetPropertyValue maps the stored ConnProperty onto the text or the matching
 * item. SetPropertyValue turns empty input into null before handing it to the base class. The base
 * class then deletes, creates or updates the stored property depending on whether ConnProperty and
 * the value are null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxmeDex.DbAccess;
using IxmeDex.Models;

namespace IxmeDex.ViewModels
{
    public class CharacterViewModel : PropertyViewModel
    {
        /// <summary>
        /// Перечисление значений для списка
        /// </summary>
        public ObservableCollection<ItemEnumView> Items { get; }

        /// <summary>
        /// Конструктор свойства с выбором из списка
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="tag"></param>
        /// <param name="templProperty"></param>
        /// <param name="connProperty"></param>
        public CharacterViewModel(UnitViewModel unitViewModel, Editor editor, Communicator commDevice, GenericTag tag, CustomTemplProperty templProperty, object connProperty)
            : base(unitViewModel, editor, commDevice, tag, templProperty, connProperty)
        {
            // Items is created only in List view and stays null otherwise. The list branches below
            // depend on this.
            if (GetEdititedView() == PropertyEdititedView.List)
            {
                Items = new ObservableCollection<ItemEnumView>();
                foreach (var item in editor.GetEnumForProperty(templProperty))
                {
                    Items.Add(new ItemEnumView(item));
                }
            }
        }

        /// <summary>
        /// Получить значение свойства
        /// </summary>
        /// <returns></returns>
        protected override object GetPropertyValue()
        {
            // Views other than Simple and List leave this null.
            object value = null;
            if (GetEdititedView() == PropertyEdititedView.Simple)
            {
                if (ConnProperty == null)
                {
                    // With no stored property the text box shows an empty string.
                    value = string.Empty;
                }
                else
                {
                    value = (ConnProperty as Character).Value;
                }
            }
            if (GetEdititedView() == PropertyEdititedView.List)
            {
                if (ConnProperty == null)
                {
                    // With nothing stored, the item whose Value is an empty string is selected, or
                    // null if there is none.
                    value = Items.FirstOrDefault(a => a.enumItem.Value.Equals(String.Empty));
                }
                else
                {
                    // Matching is by string. For example, a stored 5 becomes "5" and selects the
                    // item whose Value is "5"; with no match, nothing is selected.
                    value = Items.FirstOrDefault(a => a.enumItem.Value.Equals(Convert.ToString((ConnProperty as Constant).Value)));
                }
            }
            return value;
        }

        /// <summary>
        /// Сохранить значение свойства
        /// </summary>
        /// <param name="value"></param>
        protected override void SetPropertyValue (object value)
        {
            object temp = null;
            
            if (GetEdititedView() == PropertyEdititedView.Simple)
            {
                // Blank or whitespace-only input such as "  " becomes null. The base then deletes
                // an existing property, or does nothing if none exists.
                if (value.ToString().Trim().Equals(String.Empty))
                {
                    temp = null;
                }

                else
                {
                    temp = value;
                }
            }

            if (GetEdititedView() == PropertyEdititedView.List)
            {
                // Picking the item whose Value is empty also maps to null, which mirrors the read
                // side at the empty-value lookup.
                if ((value as ItemEnumView).enumItem.Value.Equals(String.Empty))
                {
                    temp = null;
                }
                else
                {
                    temp = (value as ItemEnumView).enumItem.Value;
                }
            }
            // The base chooses delete, create or update from the null state of ConnProperty and
            // temp.
            base.SetPropertyValue(temp);
        }
    }
}
