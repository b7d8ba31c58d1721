using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using IxmeDex.Culture;
using IxmeDex.DbAccess;
using IxmeDex.Hardware;
using IxmeDex.Models;

namespace IxmeDex.ViewModels
{
    public class ParameterViewModel : PropertyViewModel
    {
        /// <summary>
        /// Команда синхронизации
        /// </summary>
        private RelayCommand synchroCommand;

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
                    bitMask |= 1U << item.bitVal;
                }
            }
            SetPropertyValue(bitMask);
        }

        /// <summary>
        /// Конструктор свойства с выбором из списка
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="tag"></param>
        /// <param name="templProperty"></param>
        /// <param name="connProperty"></param>
        public ParameterViewModel(UnitViewModel unitViewModel, Editor editor, Communicator commDevice, GenericTag tag, CustomTemplProperty templProperty, object connProperty) 
            :base(unitViewModel, editor, commDevice, tag, templProperty, connProperty)
        {
            if (GetEdititedView() == PropertyEdititedView.List )
            {
                this.Items = new ObservableCollection<ItemEnumView>();
                foreach (var item in editor.GetEnumForProperty(templProperty))
                {
                    Items.Add(new ItemEnumView(item));
                }
            }
            
            if (GetEdititedView() == PropertyEdititedView.CheckList)
            {
                CheckList = new ObservableCollection<ItemCheckView>();
                var list = editor.GetEnumForProperty(templProperty);
                if (list.Count > 0 )
                {
                    foreach (var item in list)
                    {
                        CheckList.Add(
                            new ItemCheckView(
                                Convert.ToByte(item.Value),
                                item.Descrition,
                                false, new EventHandler< CheckStateEventArgs>(DoCheckedItem))
                            );
                    }
                }
                else
                {
                    // Without an enum, all 32 bits are offered, whatever the parameter type.
                    for (byte i = 0; i < 32; i++)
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
            // Unsubscribe removes these subscriptions when the unit panel drops the row.
            commDevice.OnDeviceHeartbeat += new EventHandler(DoDeviceHeartbeat);
            commDevice.OnCommunicatorEvent += new EventHandler<CommunicatorEventArgs>(DoCommunicatorEvent);
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            commDevice.OnDeviceHeartbeat -= DoDeviceHeartbeat;
            commDevice.OnCommunicatorEvent -= DoCommunicatorEvent;
        }

        /// <summary>
        /// Обработчик события изменения состояния соединения.
        /// 1. Соединение либо разорвано либо сдохло, работать нельзя.
        /// 2. Устройство вошло (обратно) в онлайн, можно работать.
        /// Обработчик вызывается из потока чтения источника события. Обработчик
        /// это обработка сенсорных элементов, поэтому вызов перекидываю в 
        /// главный поток.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoCommunicatorEvent(object sender, CommunicatorEventArgs e)
        {
            DeviceStateDispatch();
        }

        /// <summary>
        /// Обработчик события изменения состояния устройства.
        /// Обработчик вызывается из потока чтения источника события. Обработчик 
        /// отображает состояния устройства через UI элементы, поэтому 
        /// вызов перекидываю для выполнения в главный поток.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoDeviceHeartbeat(object sender, EventArgs e)
        {
            DeviceStateDispatch();
        }

        /// <summary>
        /// Используется классом для переключения вызова с чтеиия
        /// устройства на главный поток.
        /// </summary>
        private void DeviceStateDispatch()
        {
            // The events come from the reading thread. The button state is raised on the UI
            // thread, so the call redispatches itself once and then runs there.
            if (Application.Current.Dispatcher.CheckAccess())
                OnPropertyChanged("IsControlButtonEnabled");
            else
                Application.Current.Dispatcher.Invoke(() => DeviceStateDispatch());
        }

        /// <summary>
        /// Конверитровать данное переменного из базы в значение
        /// для отображения в UI (необходимо для переменных бит-флагов
        /// синхронизация с устройством)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object ConvertDataValueToViewObject(DataValue value)
        {
            // создаем буферную переменную в которую запишем
            // значение свойства в зависимости от вида редактирования
            object prop_value = null;

            if (GetEdititedView() == PropertyEdititedView.Simple)
            {
                if (value == null)
                {
                    prop_value = null;
                }
                else
                {
                    prop_value = Convert.ToString(value);
                }
            }

            // The list view matches by the text of the device value. A value with no matching item
            // selects nothing.
            if (GetEdititedView() == PropertyEdititedView.List)
            {
                if (value == null)
                {
                    // получили перечисление для диплома, согласно правилам
                    // set_numval на текущем устройстве значения в перечислениях начинаются с 1
                    // значение получаемое с устройства отменяется на 1, поэтому по не ссылочным
                    // свойствам у нас да перечисление может начиеться с 2  03.2021 ВАЖНО !!!!
                    prop_value = this.Items.FirstOrDefault(a => a.enumItem.Value.Equals("0"));
                }
                else
                {
                    prop_value = this.Items.FirstOrDefault(a => a.enumItem.Value.Equals(Convert.ToString(value)));
                }
            }

            if (GetEdititedView() == PropertyEdititedView.CheckList)
            {
                if (value == null)
                {
                    foreach (var item in this.CheckList)
                    {
                        item.UpdateChackState(false);
                    }
                }
                else
                {
                    var val = Convert.ToUInt32(value);
                    foreach (var item in this.CheckList)
                    {
                        // Check states are updated in place. The method returns null in this view.
                        item.UpdateChackState((val & (1 << item.bitVal)) != 0);
                    }
                }
            }

            return prop_value;
        }

        /// <summary>
        /// Получить значение свойства
        /// </summary>
        /// <returns></returns>
        protected override object GetPropertyValue()
        {
            object value = null;
            if (GetEdititedView() == PropertyEdititedView.Simple)
            {
                if (ConnProperty == null)
                {
                    value = string.Empty;
                }
                else
                {
                    value = Convert.ToString((ConnProperty as Parameter).Value);
                }
            }
            if (GetEdititedView() == PropertyEdititedView.List)
            {
                if (ConnProperty == null)
                {
                    // получили перечисление для диплома, согласно правилам
                    // set_numval на текущем устройстве значения в перечислениях начинаются с 1
                    // значение получаемое с устройства отменяется на 1, поэтому по не ссылочным
                    // свойствам у нас да перечисление может начиеться с 2  03.2021 ВАЖНО !!!!
                    value = Items.FirstOrDefault(a => a.enumItem.Value.Equals("0"));
                }
                else
                {
                    value = Items.FirstOrDefault(a => a.enumItem.Value.Equals(Convert.ToString((ConnProperty as Parameter).Value)));
                }
            }

            if (GetEdititedView() == PropertyEdititedView.CheckList)
            {
                if (ConnProperty == null)
                {
                    foreach (var item in this.CheckList)
                    {
                        item.UpdateChackState(false);
                    }
                }
                else
                {
                    var val = Convert.ToUInt32((ConnProperty as Parameter).Value);
                    foreach (var item in CheckList)
                    {
                        item.UpdateChackState((val & (1 << item.bitVal)) != 0);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Сохранить значение свойства
        /// </summary>
        /// <param name="value"></param>
        protected override void SetPropertyValue(object value)
        {
            object temp = null;

            if (GetEdititedView() == PropertyEdititedView.Simple)
            {
                if (value.ToString().Trim().Equals(String.Empty))
                {
                    // Parameters are never deleted here. Blank text or an empty enum item stores
                    // 0, so an existing parameter is updated rather than removed.
                    temp = 0;
                }
                else
                {
                    temp = value;
                }
            }

            if (GetEdititedView() == PropertyEdititedView.List)
            {
                if ((value as ItemEnumView).enumItem.Value.Equals(String.Empty))
                {
                    temp = 0;
                }
                else
                {
                    temp = (value as ItemEnumView).enumItem.Value;
                }
            }
            
            if (GetEdititedView() == PropertyEdititedView.CheckList)
            {
                // The mask is passed through as is, including 0, so clearing all bits still keeps
                // a stored parameter.
                temp = value;
            }

            base.SetPropertyValue(temp);
        }

        /// <summary>
        /// Получить признак наличия элемента управления
        /// </summary>
        /// <returns></returns>
        protected override bool GetControlButtonView() => true;

        /// <summary>
        /// Получить доступность кнопки. Кнопка прелваряющая
        /// становиться активной при следующих условиях:
        /// 1. установлено соединение по CAN сети
        /// 2. выполняется алгоритм в плк
        /// 3. схемная сборка юнита открытая в редакторе является
        ///    родительской сборкой проекта.
        /// </summary>
        /// <returns></returns>
        protected override bool GetControlButtonEnabled()
        {
            // The button needs an active connection, a ready algorithm, and the open document
            // matching the project on the device. It must also be the main document.
            if (commDevice.AlgoritmReady && commDevice.CommState == StateCommExsys.Connected)
            {
                if (commDevice.ProjectUniqueID.Equals(editor.Document.UniqueId.ToString()) && editor.IsMainDoc)
                {
                    return ReadOnly ? false : true;
                }
            }
            return false;
        }

        /// <summary>
        /// Получить доступность обычного свойства 
        /// </summary>
        /// <returns></returns>
        protected override bool GetEnabledSimpleProp() => this.editor.CheckExcludedProperty(this.Tag, this.TemplProperty);

        /// <summary>
        /// Команда синхронизации значения свойства с загруженным ПО
        /// </summary>
        public RelayCommand SynchroCommand
        {
            // The dialog is modal and owned by the main window. It is created anew on each
            // execution, but the command is cached.
            get => synchroCommand ?? (synchroCommand = new RelayCommand(
             obj =>
             {
                 var modelView = new ParamSynchroViewModel(editor, commDevice, this);
                 var view = new ParamSynchroView() { DataContext = modelView, Owner = Application.Current.MainWindow };
                 view.ShowDialog();
             }));
        }
    }
}
