using System;
using IxmeDex.Culture;
using IxmeDex.DbAccess;
using IxmeDex.Models;

namespace IxmeDex.ViewModels
{
    /// <summary>
    /// Класс предназначен для загрузки свойства сформированного редактором. Этот 
    /// класс формирует определенный вид свойства, для вида "project information"
    /// в редакторе.
    /// </summary>
    public class PropertyViewModel : ViewModel
    {
        /// <summary>
        /// Редактор, для формирования
        /// </summary>
        protected readonly Editor editor;

        /// <summary>
        /// Устройство связи 
        /// </summary>
        protected readonly Communicator commDevice;

        /// <summary>
        /// Модель вида для отображения свойства
        /// </summary>
        protected readonly UnitViewModel unitViewModel;

        /// <summary>
        /// Команда выбора файла из файловой 
        /// системе.
        /// </summary>
        private RelayCommand selectFileCommand;

        /// <summary>
        /// Тег владелец свойства
        /// </summary>
        public GenericTag Tag { get; }

        /// <summary>
        /// Свойство
        /// </summary>
        public CustomTemplProperty TemplProperty { get; }

        /// <summary>
        /// Реализация свойств тега из шаблона
        /// </summary>
        public object ConnProperty { get; set; }

        /// <summary>
        /// Способ отображения свойства
        /// </summary>
        public ushort Num { get => this.GetPropNum(); }

        /// <summary>
        /// Получить способ отображения свойства
        /// </summary>
        /// <returns></returns>
        protected virtual ushort GetPropNum() => TemplProperty.Num;

        /// <summary>
        /// Имя свойства
        /// </summary>
        public string Label { get => this.GetPropLabel(); }

        /// <summary>
        /// Получить имя свойства
        /// </summary>
        /// <returns></returns>
        protected virtual string GetPropLabel() => TemplProperty.Label;

        /// <summary>
        /// Имя свойства
        /// </summary>
        public virtual string Name { get => this.GetPropName(); }

        /// <summary>
        /// Получить имя свойства
        /// </summary>
        /// <returns></returns>
        protected virtual string GetPropName() => TemplProperty.Name;

        /// <summary>
        /// Признак только для чтения
        /// </summary>
        public bool ReadOnly { get => this.GetReadOnly(); }

        /// <summary>
        /// Получить признак только для чтения
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetReadOnly() => this.editor.CheckReadOnlyProperty(TemplProperty);

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="editor"></param>
        /// /// <param name="commDevice"></param>
        /// <param name="tag"></param>
        /// <param name="templProperty"></param>
        /// <param name="connProperty"></param>
        public PropertyViewModel(UnitViewModel unitViewModel, Editor editor, Communicator commDevice, GenericTag tag, CustomTemplProperty templProperty, object connProperty)
        {
            // commDevice is dereferenced later in this constructor to subscribe to events, so it
            // must not be null.
            this.commDevice = commDevice ?? throw new ArgumentNullException(nameof(commDevice));
            this.unitViewModel = unitViewModel ?? throw new ArgumentNullException(nameof(unitViewModel));
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));

            Tag = tag ?? throw new ArgumentNullException(nameof(tag));
            TemplProperty = templProperty ?? throw new ArgumentNullException(nameof(templProperty));
            // A null ConnProperty means the tag has no stored value for this property yet.
            // SetPropertyValue then creates the value instead of updating it.
            ConnProperty = connProperty;

            // Editing starts disabled when the device is already debugging. After that, it follows
            // the debugger state events.
            isValueEdited = !commDevice.IsActiveDebug;
            // Unsubscribe removes this subscription when the unit panel drops the row.
            commDevice.OnDebugerState += DoDebugerStateEvent;
        }

        /// <summary>
        /// Отписка от событий коммуникатора, когда строка свойства больше не показывается.
        /// </summary>
        public virtual void Unsubscribe()
        {
            commDevice.OnDebugerState -= DoDebugerStateEvent;
        }

        public bool IsText { get => this.GetEdititedView() == PropertyEdititedView.Simple && !GetControlButtonView(); }

        public bool IsButtonText { get => this.GetEdititedView() == PropertyEdititedView.Simple && GetControlButtonView(); }

        public bool IsList { get => this.GetEdititedView() == PropertyEdititedView.List && !GetControlButtonView(); }

        public bool IsButtonList { get => this.GetEdititedView() == PropertyEdititedView.List && GetControlButtonView(); }

        public bool IsCheckList { get => this.GetEdititedView() == PropertyEdititedView.CheckList; }

        public bool IsForm { get => this.GetEdititedView() == PropertyEdititedView.Complex; }

        public bool IsFileNameText { get => this.GetEdititedView() == PropertyEdititedView.FileName; }

        /// <summary>
        /// Кнопка ассоциированная с свойством
        /// </summary>
        public bool IsControlButtonEnabled { get => GetControlButtonEnabled(); }

        public bool IsHintControlButton { get => true; }

        /// <summary>
        /// Видимость элемента управления
        /// </summary>
        /// <returns></returns>
        public virtual PropertyEdititedView GetEdititedView()
        {
            // The checks run in a fixed order. A control with both an enum and a bit mask is shown
            // as a list.
            var f = editor.DBService.GetPropertyViewCtrl(TemplProperty);
            if (f != null)
            {
                if (f.HasEnum() != null)
                    return PropertyEdititedView.List;

                if (f.HasBitMask() != null)
                    return PropertyEdititedView.CheckList;

                if (f.HasFileRefCmdItem() != null)
                    return PropertyEdititedView.FileName;
            }

            return PropertyEdititedView.Simple;
        }

        /// <summary>
        /// Показывать элемент управления или нет
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetControlButtonView() => false;

        /// <summary>
        /// Получить доступность кнопки
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetControlButtonEnabled() => false;

        /// <summary>
        /// Значение свойства
        /// </summary>
        public object Value { get => GetPropertyValue(); set => SetPropertyValue(value); }

        /// <summary>
        /// Получить значение свойства
        /// </summary>
        /// <returns></returns>
        protected virtual object GetPropertyValue() => null;


        /// <summary>
        /// Записать свойство
        /// </summary>
        /// <param name="value"></param>
        protected virtual void SetPropertyValue(object value)
        {
            // A null value with a stored property deletes it, and a non-null value with no stored
            // property creates it. A null value with no stored property does nothing.
            if (ConnProperty != null && value == null)
                editor.DeleteProperty(TemplProperty, ConnProperty);
            else if (ConnProperty == null && value != null)
                editor.CreateProperty(this.Tag, TemplProperty, value);
            else if (ConnProperty != null && value != null)
                editor.UpdateProperty(TemplProperty, ConnProperty, value);
        }

        /// <summary>
        /// Обновить состояния модели представления
        /// </summary>
        public void UpdateViewState()
        {
            OnPropertyChanged("Value");
        }

        public bool IsEnabledSimpleProp { get => GetEnabledSimpleProp(); }

        protected virtual bool GetEnabledSimpleProp() => true;

        /// <summary>
        /// Поле разрешения изменения значений параметров
        /// </summary>
        private bool isValueEdited = true;

        /// <summary>
        /// Признак что значение свойства доступно для редактирования
        /// Если устройство в режиме выполнения алгоритма, то признак 
        /// доступности - запрещено редактировать значение параметра.
        /// </summary>
        public bool IsValueEdited
        {
            // The debugger state and the read-only template flag must both allow editing.
            get => this.isValueEdited && (!ReadOnly);
            private set => this.isValueEdited = value;
        }

        /// <summary>
        /// Обработчик события о смене режима отладки 
        /// устройства.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoDebugerStateEvent(object sender, DebugerStateEventArgs e)
        {
            // The event can arrive with the device in any state. While the algorithm is active,
            // editing is blocked.
            IsValueEdited = !e.ActiveFlag;
            OnPropertyChanged("IsValueEdited");
        }

        /// <summary>
        /// Команда выбора файла из файловой системы
        /// </summary>
        public RelayCommand SelectFileCommand
        {
            // The command is created on first use and then reused.
            get => selectFileCommand ?? (selectFileCommand = new RelayCommand(obj =>
            {
                string file = editor.DialogService.GetFile(string.Empty, string.Format(Strings.CertificateFilesTemplate, Module.CERTIFICATE_FILE_TEMPLATE), string.Empty);
                // A cancelled dialog returns an empty result and leaves the value untouched.
                if (!string.IsNullOrEmpty(file))
                {
                    Value = file;
                }
            }));
        }
    }
}
