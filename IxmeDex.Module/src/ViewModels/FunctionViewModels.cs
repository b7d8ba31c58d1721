/*
 * Declares log item severities, from None to Error, and the view kinds used to edit a property
 * value.
 */
using System.Windows;
using IxmeDex.DOM;
using System.Collections.Generic;
using IxmeDex.Models;

namespace IxmeDex.ViewModels
{
    public enum LogItemType
    {
        None,
        Info,
        Success,
        Warning,
        Error
    }

    public enum PropertyEdititedView
    {
        Simple,
        List,
        CheckList,
        Complex,
        FileName
    }
}
