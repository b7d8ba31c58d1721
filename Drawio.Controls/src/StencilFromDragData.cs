/*
 * Delegate type that builds a Stencil from drag-and-drop data.
 */
using Drawio.Stencils;
using System.Windows;

namespace Drawio
{
    public delegate Stencil StencilFromDragData(IDataObject dataObject);
}
