/*
 * Wraps one ConnectionPoint of a unit as a checkbox row whose number, label and name come from the
 * point's template property. Checking takes two steps: the Checked setter only reports the
 * requested value through CheckHandler, and the stored state changes only when UpdateCheckState is
 * called. Enabled combines an external enable flag with the debugger state, which is tracked
 * through a Communicator subscription that Unsubscribe removes.
 */
namespace IxmeDex.ViewModels
{
    using System;

    using IxmeDex.DbAccess;
    using IxmeDex.Hardware;
    using IxmeDex.Culture;
    using IxmeDex.Models;

    public class ConnectionPointViewModel : ViewModel
    {
        protected readonly Editor editor;
        protected readonly Communicator commDevice;
        protected readonly UnitViewModel unitViewModel;

        public readonly ConnectionPoint connectionPoint;

        private bool check;

        /// <summary>
        /// The setter stores nothing; if the handler never calls UpdateCheckState, the getter keeps
        /// returning the old value.
        /// </summary>
        public bool Checked
        {
            get { return check; }
            set
            {
                CheckHandler?.Invoke(this, new CheckStateEventArgs(value));
            }
        }

        /// <summary>
        /// Raises a notification only on a real change, so repeated calls with the same value raise
        /// nothing.
        /// </summary>
        public void UpdateCheckState(bool check)
        {
            if (this.check != check)
            {
                this.check = check;
                OnPropertyChanged(nameof(Checked));
            }
        }

        private bool isEnabled;

        /// <summary>
        /// True only when the row has been enabled and no debug session is active; if either
        /// condition becomes false, the row is disabled.
        /// </summary>
        public bool Enabled => this.isEnabled && isValueEdited;

        public void SetEnabled()
        {
            isEnabled = true;
            OnPropertyChanged(nameof(Enabled));
        }

        public void SetDisabled()
        {
            isEnabled = false;
            OnPropertyChanged(nameof(Enabled));
        }

        private void DoDebugerStateEvent(object sender, DebugerStateEventArgs e)
        {
            isValueEdited = !e.ActiveFlag;
            OnPropertyChanged(nameof(Enabled));
        }

        /// <summary>
        /// Detaches the debugger handler; until then commDevice keeps a reference to this row.
        /// </summary>
        public void Unsubscribe() => commDevice.OnDebugerState -= DoDebugerStateEvent;

        public ConnectionPointViewModel(UnitViewModel unitViewModel, Editor editor, Communicator commDevice,
                                                        ConnectionPoint connectionPoint, bool check, bool enabled, EventHandler<CheckStateEventArgs> handler)
        {
            this.unitViewModel = unitViewModel ?? throw new ArgumentNullException(nameof(unitViewModel));
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
            this.commDevice = commDevice ?? throw new ArgumentNullException(nameof(commDevice));
            this.connectionPoint = connectionPoint ?? throw new ArgumentException(nameof(connectionPoint));
            this.check = check;
            this.isEnabled = enabled;
            // The initial debug state is read from commDevice, so a row created during debugging
            // starts disabled.
            this.isValueEdited = !commDevice.IsActiveDebug;
            this.CheckHandler += handler;
            commDevice.OnDebugerState += DoDebugerStateEvent;
        }

        public UInt16 Num => connectionPoint.TemplProperty.Num;

        public string Label => connectionPoint.TemplProperty.Label;

        public string Name => connectionPoint.TemplProperty.Name;

        public bool isValueEdited = true;

        private event EventHandler<CheckStateEventArgs> CheckHandler;
    }
}
