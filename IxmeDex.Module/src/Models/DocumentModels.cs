/*
 * Declares two delegates: one builds a Document, the other sets hint text.
 */
using System.Windows;
using IxmeDex.DOM;

namespace IxmeDex.Models
{
    public delegate Document MakeDocument();
    public delegate void SetHint(string text);
}
