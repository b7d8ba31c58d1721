using System;
using System.ComponentModel;

using IxmeDex.DbAccess;
using IxmeDex.Models;
using IxmeDex.Translator;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Исходные данные для просмотра и принудительной записи принудительных значений связи (устройства и проекта)
    /// </summary>
    public class AssociationForceViewModel : ViewModel
    {
        #region Fields

        private readonly Communicator commDev; // директор для связи с контроллером
        public readonly Editor editor;
        private readonly ViewModels.AssociationViewModel vmAssociation; // ModelView по связям
        private ForcedValue forcedValue; // считанные принудительные значения из контроллера
        private bool forceValueReady; // готовность обработанных значений для визуализации
        private ViewModels.RelayCommand setForcedCommand; // команда на запись принудительного значения в контроллер
        private ViewModels.RelayCommand resetForcedCommand; // команда на сброс принудительного значения в контроллере

        #endregion // Fields

        #region class AssociationForceViewModel

        /// <summary>
        /// Инициализация ModelView по принудительным значениям связи
        /// </summary>
        /// <param name="editor">связь с редактором запроса пользователя</param>
        /// <param name="commDev">связь с менеждером взаимодействия с контроллером</param>
        /// <param name="vmAssociation">связь с ModelView по выбранной связи</param>
        public AssociationForceViewModel(Editor editor, Communicator commDev, ViewModels.AssociationViewModel vmAssociation)
        {
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
            this.commDev = commDev ?? throw new ArgumentNullException(nameof(commDev)); // проверка сторонних данных
            this.vmAssociation = vmAssociation ?? throw new ArgumentNullException(nameof(vmAssociation));

            // Reads the device at once, so the screen opens with the current forced value and
            // button states; the read is synchronous and blocks the caller until the device
            // answers.
            DoUpdateView();
        }

        #endregion // class AssociationForceViewModel

        #region Class Properties

        /// <summary>
        /// Доступность кнопки сбросить принудительное значение
        /// </summary>
        public bool IsResetButtonEnabled => forceValueReady && forcedValue.SetForcedFlag;

        /// <summary>
        /// Доступность кнопки установить принудительное значение
        /// </summary>
        public bool IsSetButtonEnabled => forceValueReady;

        /// <summary>
        /// Принудительное значение
        /// </summary>
        public String ForcedValue { get; set; }

        #endregion // Class Properties

        #region Support Function

        private void DoUpdateButtonState()
        {
            OnPropertyChanged("IsSetButtonEnabled");
            OnPropertyChanged("IsResetButtonEnabled");
        }

        private void DoUpdateView()
        {
            forceValueReady = false;
            // A null result means nothing could be read; both buttons then stay disabled and the
            // text box is blank.
            forcedValue = commDev.GetForceConValueSync(vmAssociation.SelectedConn.ID);

            if(forcedValue != null)
            {
                var dv = new DataValue(forcedValue.DeviceValue.Value, forcedValue.DeviceValue.DataType);
                // The text is shown only while the device reports a forced value, so an unforced
                // connection shows an empty box rather than its current value.
                ForcedValue = forcedValue.SetForcedFlag ? Convert.ToString(dv) : String.Empty;
                forceValueReady = true;
            } else
            {
                ForcedValue = String.Empty;
            }

            OnPropertyChanged("ForcedValue");
            // Button states depend on forceValueReady and forcedValue, so they are raised after
            // both have been set.
            DoUpdateButtonState();
        }

        #endregion // Support Function

        #region Control Functions

        public ViewModels.RelayCommand SetForcedCommand
        {
            get
            {
                return setForcedCommand ?? (setForcedCommand = new ViewModels.RelayCommand(p =>
                {
                  DataValue dv = null;
                  try
                  {
                      // The typed text is parsed with the data type last read from the device; bad
                      // input is logged and nothing is written. The button is enabled only when
                      // forceValueReady, so forcedValue is not null here.
                      dv = new DataValue(ForcedValue, forcedValue.DeviceValue.DataType);
                  }
                  catch (Exception ex)
                  {
                      commDev.LogService.Error(this, ex.Message);
                      return;
                  }

                    var pv = ProcessValueFactory.CreateProcessValue(dv);
                    commDev.SetForceConValueSync(vmAssociation.SelectedConn.ID, pv);
                    // Reads the device again so the view shows what it actually holds after the
                    // write, not what was typed.
                    DoUpdateView();
                }));
            }

        }

        public ViewModels.RelayCommand ResetForcedCommand
        {
            get
            {
                return resetForcedCommand ?? (resetForcedCommand = new ViewModels.RelayCommand(p =>
                {
                    // Reset is enabled only while the device reports a forced value; the view is
                    // re-read afterwards so both buttons follow the new state.
                    commDev.ResetForceConValueSync(vmAssociation.SelectedConn.ID);
                    DoUpdateView();
                }));
            }

        }

        #endregion // Control Functions

    }
}
