/*
 * Declares delegates that load a stencil image, edit a stencil, ask for a book name and validate
 * one.
 */
using IxmeDex.DOM;
using System.Windows;

namespace IxmeDex.ViewModels
{
    public delegate object LoadImage(MacroStencil stencil);
    public delegate void EditStencil(MacroStencil stencil);
    public delegate string BookNameDialog();
    public delegate bool ValidateBookName(string bookName);
}
