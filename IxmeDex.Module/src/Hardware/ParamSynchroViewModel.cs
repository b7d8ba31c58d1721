/*
 * Compares one project parameter with the value read from the device and lets the user copy it in
 * either direction. The device value is read once in the constructor and again after every write.
 * In the communicator's trace mode the window becomes a write dialog: the device value turns into
 * editable input, both synchronize commands are disabled, and SetParameterCommand is shown. The
 * input control is a text box or a list, depending on the parameter's editor view.
 */
using IxmeDex.Core;
using IxmeDex.DbAccess;
using IxmeDex.Models;
using IxmeDex.ViewModels;
using System;
using System.Collections.ObjectModel;

namespace IxmeDex.Hardware
{
    public class ParamSynchroViewModel : ViewModel
    {
        #region Construction
        private readonly Communicator commDev;
        public readonly Editor editor;
        private readonly ParameterViewModel vmParameter;
        private readonly bool isDebugMode;

        public string WindowTittle
        {
            get
            {
                if (isDebugMode) return Culture.Strings.ParameterWriteTitleWindow;
                else return Culture.Strings.ParameterSynchroTitleWindow;

            }
        }
        public ParamSynchroViewModel(Editor editor, Communicator commDev, ParameterViewModel vmParameter)
        {
            if (editor == null) throw new ArgumentNullException(nameof(editor));           
            this.commDev = commDev ?? throw new ArgumentNullException(nameof(commDev));
            this.vmParameter = vmParameter ?? throw new ArgumentNullException(nameof(vmParameter));
            // Trace mode is captured once; later changes on the communicator do not affect this
            // window.
            isDebugMode = commDev.TraceMode;
            this.editor = editor;
            // The read happens during construction, so opening the window queries the device;
            // commDev and vmParameter must already be set.
            deviceValue = RequestValueFromDevice();         
        }
        #endregion

        public string ParameterName
        {
            get
            {
                // Label for the parameter, built from the same format string that names it in
                // communicator calls.
                return string.Format(Culture.Strings.ParameterFullFormat, vmParameter.Tag.UnitType.Label, 
                    vmParameter.Tag.ID, vmParameter.TemplProperty.Label);
            }
        }

        public String ProjectValue
        {
            get { return Convert.ToString(vmParameter.Value); }
        }
        object deviceValue;
        public object DeviceValue
        {
            get { return deviceValue; }
            set { deviceValue = value; }
        }

        public bool IsDeviceValueReadOnly
        {
            get { return !isDebugMode; }
        }

        /// <summary>
        /// Reads the value by tag ID and property number, converts it to the parameter's data type,
        /// and then to the form the parameter view model displays. Returns null when the device
        /// returns no item or the conversion throws; in the second case the message goes to the
        /// communicator's log.
        /// </summary>
        object RequestValueFromDevice()
        {
            var item = commDev.GetParameterValue(vmParameter.Tag.ID, (byte)(vmParameter.TemplProperty.Num), 
                string.Format(Culture.Strings.ParameterFullFormat, vmParameter.Tag.UnitType.Label,
                    vmParameter.Tag.ID, vmParameter.TemplProperty.Label));
            if (item == null) return null;
            DataValue dataValue = null;
            try
            {
                dataValue = new DataValue(item.Value, (vmParameter.ConnProperty as Parameter).Value.DataType);
            }
            catch (Exception ex)
            {
                commDev.LogService.Error(this, ex.Message);
                return null;
            }
            return vmParameter.ConvertDataValueToViewObject(dataValue);
        }

        public bool ToProjectSynchroEnabled
        {
            // Copying to the project needs a non-empty device value, so a failed read leaves this
            // disabled.
            get { return !isDebugMode && deviceValue != null && !deviceValue.Equals(String.Empty); }
        }
        public bool ToDeviceSynchroEnabled
        {
            get { return !isDebugMode; }
        }
        public bool SetParameterCommandVisible
        {
            get { return isDebugMode; }
        }
        public bool IsText
        {
            get
            {
                // Outside trace mode the device value is always shown as text; in trace mode the
                // control depends on the editor view.
                return !isDebugMode ||
                    (isDebugMode && vmParameter.GetEdititedView() == PropertyEdititedView.Simple);
            }
        }
        public bool IsList
        {
            get { return isDebugMode && vmParameter.GetEdititedView() == PropertyEdititedView.List; }
        }
        public ObservableCollection<ItemEnumView> Items
        {
            get { return vmParameter.Items; }
        }

        RelayCommand toProjectSynchroCommand;
        public RelayCommand ToProjectSynchroCommand
        {
            get
            {
                return toProjectSynchroCommand ??
                    (toProjectSynchroCommand = new RelayCommand((p) =>
                    {
                        // Nothing changes when the device value is missing or already equals the
                        // project value.
                        if (deviceValue != null && !vmParameter.Value.Equals(deviceValue))
                        {
                            vmParameter.Value = deviceValue;
                            OnPropertyChanged("ProjectValue");
                        }

                    }, null)
                );
            }
        }

        RelayCommand toDeviceSynchroCommand;
        public RelayCommand ToDeviceSynchroCommand
        {
            get
            {
                return toDeviceSynchroCommand ??
                    (toDeviceSynchroCommand = new RelayCommand((p) =>
                    {
                        // Sends the project parameter's own value, then reads the device again so
                        // DeviceValue shows what the device holds after the write.
                        if (deviceValue != null && !vmParameter.Value.Equals(deviceValue))
                        {
                            commDev.SetParameterValue(vmParameter.Tag.ID, (byte)(vmParameter.TemplProperty.Num), (vmParameter.ConnProperty as Parameter).Value, 
                                string.Format(Culture.Strings.ParameterFullFormat, vmParameter.Tag.UnitType.Label,
                                    vmParameter.Tag.ID, vmParameter.TemplProperty.Label));
                            deviceValue = RequestValueFromDevice();
                            OnPropertyChanged("DeviceValue");

                        }
                    }, null)
                );
            }
        }

        RelayCommand setParameterCommand;
        public RelayCommand SetParameterCommand
        {
            get
            {
                return setParameterCommand ??
                    (setParameterCommand = new RelayCommand((p) =>
                    {
                        // In trace mode deviceValue is the user's input: text for simple
                        // parameters, an ItemEnumView for list parameters. Blank or missing input is
                        // sent as 0.
                        object deviceAcceptvalue = null;
                        // If the editor view is neither Simple nor List, deviceAcceptvalue stays
                        // null.
                        if (vmParameter.GetEdititedView() == PropertyEdititedView.Simple)
                        {
                            if (deviceValue == null || deviceValue.ToString().Trim().Equals(String.Empty))
                                deviceAcceptvalue = 0;
                            else
                                deviceAcceptvalue = deviceValue;
                        }
                        if (vmParameter.GetEdititedView() == PropertyEdititedView.List)
                        {
                            // For lists, the value sent is the enum item's Value rather than the
                            // displayed item.
                            if (deviceValue == null || ((ItemEnumView)deviceValue).enumItem.Value.Equals(String.Empty))
                                deviceAcceptvalue = 0;
                            else
                                deviceAcceptvalue = ((ItemEnumView)deviceValue).enumItem.Value;
                        }
                        DataValue dataValue = null;
                        // A value that the data type cannot hold is logged, and nothing is sent.
                        try
                        {
                            dataValue = new DataValue(deviceAcceptvalue, (vmParameter.ConnProperty as Parameter).Value.DataType);
                        }
                        catch (Exception ex)
                        {
                            commDev.LogService.Error(this, ex.Message);
                            return;
                        }
                        commDev.SetParameterValue(vmParameter.Tag.ID, (byte)(vmParameter.TemplProperty.Num), dataValue,
                            string.Format(Culture.Strings.ParameterFullFormat, vmParameter.Tag.UnitType.Label,
                                vmParameter.Tag.ID, vmParameter.TemplProperty.Label));
                        // After the write the device is read back, and the project value follows
                        // it when they differ, so both sides end on the value the device accepted.
                        deviceValue = RequestValueFromDevice();
                        OnPropertyChanged("DeviceValue");

                        if (deviceValue != null && !vmParameter.Value.Equals(deviceValue))
                        {
                            vmParameter.Value = deviceValue;
                            OnPropertyChanged("ProjectValue");
                        }
                    }, null)
                );
            }
        }
    }
}
