using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using IxmeDex.Culture;
using IxmeDex.Hardware;
using IxmeDex.Models;
using IxmeDex.Translator;
using IxmeDex.ViewModels;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Исходные данные для просмотра и синхронизации признаков подготовки связи между устройством и проектом.
    /// Слой данных в соответствии с паттерном MVVM
    /// </summary>
    public class AssociationSynchroViewModel : ViewModel
    {
        #region Fields

        private readonly Communicator commDev; // директор для связи с контроллером
        public readonly Editor editor;
        private readonly ViewModels.AssociationViewModel vmAssociation; // ModelView по связям

        /// <summary>
        /// Taken once from commDev.TraceMode in the constructor; changing the device mode later
        /// does not update this screen.
        /// </summary>
        private bool isDebugMode; // признак режима работы DEBUG - 1 в EEPROM контроллера

        // считанные значения из контроллера
        private PrepConValue deviceValue; // получаемое из контроллера значения

        private RelayCommand qualityToProjectSynchroCommand; // синхронизация для маски качества из устройства
        private RelayCommand prepmaskToProjectSynchroCommand; // синхронизация для битовых флагов подготовки из устройства
        private RelayCommand qualityToDeviceSynchroCommand; // синхронизация для маски качества для устройства
        private RelayCommand prepmaskToDeviceSynchroCommand; // синхронизация для битовых флагов подготовки для устройства
        private RelayCommand setParameterCommand; // Установить значения из панели в контроллер

        #endregion // Fields

        #region class AssociationSynchroViewModel

        /// <summary>
        /// Инициализация ModelView по квалити и битовым флагам подготоки связи устройства и проекта
        /// </summary>
        /// <param name="editor">связь с редактором запроса пользователя</param>
        /// <param name="commDev">связь с менеждером взаимодействия с контроллером</param>
        /// <param name="vmAssociation">связь с ModelView по выбранной связи</param>
        public AssociationSynchroViewModel(Editor editor, Communicator commDev, ViewModels.AssociationViewModel vmAssociation)
        {
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
            this.commDev = commDev ?? throw new ArgumentNullException(nameof(commDev)); // проверка сторонних данных
            this.vmAssociation = vmAssociation ?? throw new ArgumentNullException(nameof(vmAssociation));

            isDebugMode = commDev.TraceMode;
            // May be null when the device gives no answer; every view and command checks for that
            // before using it.
            deviceValue = commDev.GetPrepConValue(vmAssociation.SelectedConn.ID);
            DoUpdateDeviceView();
        }

        #endregion // class AssociationSynchroViewModel

        #region Class Properties

        /// <summary>
        /// Заголовок окна в зависимости от режима работы
        /// </summary>
        public String WindowTitle => isDebugMode ? Culture.Strings.AssociationWritePrepTitleWindow :
                                                   Culture.Strings.AssociationSynchroPrepTitleWindow;

        /// <summary>
        /// Квалити устройства
        /// </summary>
        public ObservableCollection<ItemCheckView> QualityDeviceMaskCheckList { get; } = new ObservableCollection<ItemCheckView>();

        /// <summary>
        /// Битовые признаки считанные из контроллера
        /// </summary>
        public ObservableCollection<ItemCheckView> PrepFlagsDeviceCheckList { get; } = new ObservableCollection<ItemCheckView>();

        /// <summary>
        /// Доступность кнопки Синхронизации квалити для проекта
        /// </summary>
        public bool QualityToProjectSynchroEnabled => !isDebugMode && deviceValue != null;

        /// <summary>
        /// Доступность кнопки Синхронизации квалити для устройства
        /// </summary>
        public bool QualityToDeviceSynchroEnabled => !isDebugMode;

        /// <summary>
        /// Доступность кнопки Синхронизации маски для проекта
        /// </summary>
        public bool PrepMaskToProjectSynchroEnabled => !isDebugMode && deviceValue != null;

        /// <summary>
        /// Доступность кнопки Синхронизации маски для устройства
        /// </summary>
        public bool PrepMaskToDeviceSynchroEnabled => !isDebugMode;

        /// <summary>
        /// Доступность кнопки Установить для устройства
        /// </summary>
        public bool SetParameterCommandVisible => isDebugMode;

        #endregion // Class Properties

        #region Support functions

        /// <summary>
        /// Quality and preparation flags are refreshed together because every device write sends
        /// both values.
        /// </summary>
        private void DoUpdateDeviceView()
        {
            DoUpdateQualityDeviceView();
            DoUpdatePrepMaskDeviceView();
        }

        private void DoUpdateQualityDeviceView()
        {
            if (deviceValue != null)
            {
                // у нас есть исходные данные квалити устройства и проекта
                // Если список квалити пустой, то заполнить списки признаками
                if (QualityDeviceMaskCheckList.Count == 0)
                    vmAssociation.FillQualityMaskList(QualityDeviceMaskCheckList, DoCheckedQualityDeviceMaskItem);

                // теперь обновить состояние признаков чтения и записи
                foreach (ItemCheckView item in QualityDeviceMaskCheckList)
                    item.UpdateChackState((deviceValue.QualityMask & (1 << item.bitVal)) != 0);
            }
            else
            {
                // у нас нет данных из устройства
                QualityDeviceMaskCheckList.Clear();
            }

            // QualityDeviceValue is computed from deviceValue, so it is raised here along with the
            // list.
            OnPropertyChanged("QualityDeviceValue");
            OnPropertyChanged("QualityDeviceMaskCheckList");
        }

        private void DoUpdatePrepMaskDeviceView()
        {
            if (deviceValue != null)
            {
                // у нас есть исходные данные битовые флаги подготовки устройства и проекта
                // Если список флагов пустой, то заполнить списки признаками
                if (PrepFlagsDeviceCheckList.Count == 0)
                    vmAssociation.FillPrepFlagsList(PrepFlagsDeviceCheckList, DoCheckedPrepFlagsDeviceItem);

                // теперь обновить состояние признаков чтения и записи
                foreach (ItemCheckView item in PrepFlagsDeviceCheckList)
                    item.UpdateChackState((deviceValue.PrepFlags & (1 << item.bitVal)) != 0);
            }
            else
            {
                // у нас нет данных из устройства
                PrepFlagsDeviceCheckList.Clear();
            }

            OnPropertyChanged("PrepMaskDeviceValue");
            OnPropertyChanged("PrepFlagsDeviceCheckList");
        }


        public String QualityProjectValue
                                => vmAssociation.SelectedConn == null ? String.Empty :
                                                      String.Format("0x{0:X4}", vmAssociation.SelectedConn.QualityMask);

        /// <summary>
        /// Four hex digits cover the whole 16-bit quality mask, for example 0x0005.
        /// </summary>
        public String QualityDeviceValue => deviceValue == null ? String.Empty : String.Format("0x{0:X4}", deviceValue.QualityMask);

        /// <summary>
        /// The event arrives before the sender's Checked state changes, so the sender's new state
        /// is taken from e.Check and the other items from Checked.
        /// </summary>
        private void DoCheckedQualityDeviceMaskItem(object sender, CheckStateEventArgs e)
        {
            // получим состояние битовых флагов квалити устройства
            UInt16 quality = 0;
            foreach (ItemCheckView item in QualityDeviceMaskCheckList)
            {
                if(item.Equals(sender))
                {
                    if (e.Check)
                        quality = (UInt16)(quality | (1 << item.bitVal));
                } else if (item.Checked)
                    quality = (UInt16)(quality | (1 << item.bitVal));
            }

            // Outside debug mode a click does not change deviceValue, and the next refresh brings
            // the checkbox back to the device value.
            if(isDebugMode)
            {
                deviceValue.QualityMask = quality;
                DoUpdateQualityDeviceView();
            }
        }

        public String PrepMaskProjectValue
                                => vmAssociation.SelectedConn == null ? String.Empty :
                                                      String.Format("0x{0:X2}", vmAssociation.SelectedConn.PrepFlags);

        /// <summary>
        /// Preparation flags are one byte, so two hex digits are shown, for example 0x81.
        /// </summary>
        public String PrepMaskDeviceValue => deviceValue == null ? String.Empty : String.Format("0x{0:X2}", deviceValue.PrepFlags);

        private void DoCheckedPrepFlagsDeviceItem(object sender, CheckStateEventArgs e)
        {
            // получим состояние битовых флагов подготовки устройства
            Byte prepFlags = 0;
            // Same rule as for quality: the sender uses e.Check, the other items use their current
            // Checked state.
            foreach (ItemCheckView item in PrepFlagsDeviceCheckList)
            {
                if (item.Equals(sender))
                {
                    if (e.Check)
                        prepFlags = (Byte)(prepFlags | (1 << item.bitVal));
                }
                else if (item.Checked)
                    prepFlags = (Byte)(prepFlags | (1 << item.bitVal));
            }

            if (isDebugMode)
            {
                deviceValue.PrepFlags = prepFlags;
                DoUpdatePrepMaskDeviceView();
            }
        }

        #endregion // Support functions

        #region Control Functions

        public RelayCommand QualityToProjectSynchroCommand
        {
            get
            {
                return qualityToProjectSynchroCommand ?? (qualityToProjectSynchroCommand = new RelayCommand(p =>
                {
                    // Copies the device mask into the project through the editor; nothing happens
                    // when the two values already match.
                    if (deviceValue != null && vmAssociation.SelectedConn.QualityMask != deviceValue.QualityMask)
                    {
                        editor.ChangeQualityMask(vmAssociation.SelectedConn, deviceValue.QualityMask);
                        OnPropertyChanged("QualityProjectValue");
                    }
                }));
            }

        }

        public RelayCommand PrepMaskToProjectSynchroCommand
        {
            get
            {
                return prepmaskToProjectSynchroCommand ?? (prepmaskToProjectSynchroCommand = new RelayCommand(p =>
                {
                    if (deviceValue != null && vmAssociation.SelectedConn.PrepFlags != deviceValue.PrepFlags)
                    {
                        editor.ChangePrepFlags(vmAssociation.SelectedConn, deviceValue.PrepFlags);
                        OnPropertyChanged("PrepMaskProjectValue");
                    }
                }));
            }

        }

        public RelayCommand QualityToDeviceSynchroCommand
        {
            get
            {
                return qualityToDeviceSynchroCommand ?? (qualityToDeviceSynchroCommand = new RelayCommand(p =>
                {
                    if (deviceValue != null && vmAssociation.SelectedConn.QualityMask != deviceValue.QualityMask)
                    {
                        // Only the quality mask comes from the project; the preparation flags are
                        // sent back as the device holds them, so they stay unchanged.
                        commDev.SetPrepConValue(vmAssociation.SelectedConn.ID, deviceValue.PrepFlags, vmAssociation.SelectedConn.QualityMask);
                        // Reads the device again because the call does not return what was stored;
                        // if the read gives null, the lists are cleared.
                        deviceValue = commDev.GetPrepConValue(vmAssociation.SelectedConn.ID);
                        DoUpdateDeviceView();
                    }
                }));
            }

        }

        public RelayCommand PrepMaskToDeviceSynchroCommand
        {
            get
            {
                return prepmaskToDeviceSynchroCommand ?? (prepmaskToDeviceSynchroCommand = new RelayCommand(p =>
                {
                    if (deviceValue != null && vmAssociation.SelectedConn.PrepFlags != deviceValue.PrepFlags)
                    {
                        // The opposite case: project preparation flags are sent with the quality
                        // mask the device already holds.
                        commDev.SetPrepConValue(vmAssociation.SelectedConn.ID, vmAssociation.SelectedConn.PrepFlags, deviceValue.QualityMask);
                        deviceValue = commDev.GetPrepConValue(vmAssociation.SelectedConn.ID);
                        DoUpdateDeviceView();
                   }
                }));
            }

        }

        public RelayCommand SetParameterCommand
        {
            get
            {
                return setParameterCommand ?? (setParameterCommand = new RelayCommand(p =>
                {
                    // Sends the values edited through the checkboxes in debug mode. The predicate
                    // guarantees deviceValue is not null here, but it can be null after the
                    // re-read below.
                    commDev.SetPrepConValue(vmAssociation.SelectedConn.ID, deviceValue.PrepFlags, deviceValue.QualityMask);
                    deviceValue = commDev.GetPrepConValue(vmAssociation.SelectedConn.ID);
                    DoUpdateDeviceView();

                    // After the write the project is brought into line with whatever the device
                    // now reports, so both sides end up with the same values.
                    if (deviceValue != null && vmAssociation.SelectedConn.QualityMask != deviceValue.QualityMask)
                    {
                        editor.ChangeQualityMask(vmAssociation.SelectedConn, deviceValue.QualityMask);
                        OnPropertyChanged("QualityProjectValue");
                    }

                    if (deviceValue != null && vmAssociation.SelectedConn.PrepFlags != deviceValue.PrepFlags)
                    {
                        editor.ChangePrepFlags(vmAssociation.SelectedConn, deviceValue.PrepFlags);
                        OnPropertyChanged("PrepMaskProjectValue");
                    }

                }, p=> (deviceValue != null && isDebugMode))); // Доступность команд установки параметров для контроллера
            }

        }

        #endregion // Control Functions
    }
}
