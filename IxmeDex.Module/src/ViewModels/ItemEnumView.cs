/*
 * Small items bound by list controls. ItemEnumView wraps an EnumItem and formats its label text.
 * ItemCheckView stands for one bit of a mask. Its Checked setter does not store anything; it only
 * forwards the requested state to the owner's handler. The owner later pushes the real state back
 * through UpdateChackState when it reloads the value.
 */
using System;
using System.Windows.Automation.Peers;
using IxmeDex.Culture;
using IxmeDex.DbAccess;
using IxmeDex.Models;

namespace IxmeDex.ViewModels
{
    public class ItemEnumView
    {
        public readonly EnumItem enumItem;

        public ItemEnumView(EnumItem enumItem)
        {
            this.enumItem = enumItem;
        }

        /// <summary>
        /// Gives an empty label for a null item. Otherwise Value and Descrition are formatted in
        /// that order.
        /// </summary>
        public override string ToString()
        {
            if (enumItem == null)
            {
                return string.Empty;
            }
            return string.Format(Strings.EnumItemFormat, enumItem.Value, enumItem.Descrition);
        }
    }

    public class ItemCheckView: ViewModel
    {
        /// <summary>
        /// Bit position; owners build the mask as 1U shifted by this value.
        /// </summary>
        public readonly byte bitVal;

        private event EventHandler<CheckStateEventArgs> Handler;

        private bool check;

        public bool Checked
        {
            get => this.check;
            // A click only reports the wanted state; without a handler it has no effect.
            set
            {
                if (this.Handler != null) Handler(this, new CheckStateEventArgs(value));
            }
        }

        public string Name { get; }

        public void UpdateChackState(bool check)
        {
            // Notifies only on a real change, so reloading the same mask raises no events.
            if (this.check != check)
            {
                this.check = check;
                OnPropertyChanged("Checked");
            }
        }

        public ItemCheckView(byte bitVal, string name, bool check, EventHandler<CheckStateEventArgs> handler)
        {
            this.bitVal = bitVal;
            this.Name = name;
            // The initial state is set without notification.
            this.check = check;
            this.Handler = handler;
        }
    }
}
