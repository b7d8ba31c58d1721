using System;
using IxmeDex.DbAccess;

namespace IxmeDex.Models
{
    /// <summary>
    /// Данные события выбора юнита; SelectedTag равен null, когда выбор снят.
    /// </summary>
    public class SelectedUnitEventArgs : EventArgs
    {
        public SelectedUnitEventArgs(GenericTag selectedTag)
        {
            SelectedTag = selectedTag;
        }

        public GenericTag SelectedTag { get; }
    }

    /// <summary>
    /// Данные события изменения свойства юнита; SelectedProperty равен null, когда свойство удалено.
    /// </summary>
    public class SelectedPropertyEventArgs : EventArgs
    {
        public SelectedPropertyEventArgs(GenericTag tag, CustomTemplProperty templProperty, object selectedProperty)
        {
            Tag = tag;
            TemplProperty = templProperty;
            SelectedProperty = selectedProperty;
        }

        public GenericTag Tag { get; }
        public CustomTemplProperty TemplProperty { get; }
        public object SelectedProperty { get; }
    }

    /// <summary>
    /// Данные события выбора связи; SelectedAssociation равен null, когда выбор снят.
    /// </summary>
    public class SelectedAssociationEventArgs : EventArgs
    {
        public SelectedAssociationEventArgs(Association selectedAssociation)
        {
            SelectedAssociation = selectedAssociation;
        }

        public Association SelectedAssociation { get; }
    }
}
