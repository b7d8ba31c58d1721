/*
 * Holds small support types for the drawing editor: event arguments, two plain holders that pair a
 * page with a shape or connector, and a holder for the text of a failed data operation. Also
 * defines the editor's pen, font and shape policies, which answer per shape whether it may be
 * restyled, have its font changed or be rotated. The holders expose public fields with no checks.
 */
using System;
using IxmeDex.Core;
using IxmeDex.DbAccess;
using IxmeDex.DOM;
using Drawio;
using Drawio.Shapes;
using IxmeDex.Translator;

namespace IxmeDex.Models
{
    public class CheckStateEventArgs : EventArgs
    {
        /// <summary>
        /// The field is readonly, so it is fixed by the constructor.
        /// </summary>
        public readonly bool Check;

        public CheckStateEventArgs(bool check)
        {
            Check = check;
        }
    }

    public class ShapePage
    {
        public Drawio.Shape shape;
        public Drawio.Page page;
    }

    /// <summary>
    /// Pairs a page and a connector with a flag value.
    /// </summary>
    public class DelayedGraphInversion
    {
        public Drawio.Page page;
        public ConnShape conn;
        public bool value;
    }      
                
    /// <summary>
    /// Класс, который управляет тем, каким может быть изменен вид тенев на схеме.
    /// </summary>
    public class PenPolicyLogic : Drawio.IPenPolicy
    {
        /// <summary>
        /// Every shape except a text shape may have its pen colored.
        /// </summary>
        public bool ColoredShapes(Drawio.Shape s)
        {
            return !(s is Drawio.Shapes.TextShape);
        }


        /// <summary>
        /// Connectors, hubs, jacks, jump sources, jump destinations and text shapes cannot get a
        /// pen style. All other shapes can.
        /// </summary>
        public bool StyledShapes(Drawio.Shape s)
        {
            return !(s is ConnShape) && !(s is HubShape) &&
                   !(s is JackShape) && !(s is JumpSrcShape) &&
                   !(s is JumpDstShape) && !(s is TextShape);
        }


        /// <summary>
        /// The same exclusions as for styles apply to pen thickness.
        /// </summary>
        public bool ThicknessedShapes(Drawio.Shape s)
        {
            return !(s is ConnShape) && !(s is HubShape) &&
                   !(s is JackShape) && !(s is JumpSrcShape) &&
                   !(s is JumpDstShape) && !(s is TextShape);
        }
    }

    /// <summary>
    /// Класс, который управляет тем, каким может быть изменен
    /// управление шрифтом объектов на чертеже на схеме.
    /// </summary>
    public class FontPolicyLogic : Drawio.IFontPolicy
    {
        #region IFontPolicy
        /// <summary>
        /// Every font property is allowed for every shape.
        /// </summary>
        bool IFontPolicy.FamilyShapes(Shape s)
        {
            return true;
        }

        bool IFontPolicy.ForegroundShapes(Shape s)
        {
            return true;
        }

        bool IFontPolicy.SizeShapes(Shape s)
        {
            return true;
        }

        bool IFontPolicy.StyleShapes(Shape s)
        {
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Класс, который управляет тем, какими действиям подлежит фигура.
    /// </summary>
    public class ShapePolicyLogic : Drawio.IShapePolicy
    {
        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsScaleGroupInGroup
        {
            get { return false; }
        }

        public bool CanChangeFillColor(Shape s)
        {
            return true;
        }

        public bool CanChangePenColor(Shape s)
        {
            return true;
        }

        public bool CanChangePenThickness(Shape s)
        {
            return true;
        }

        public bool CanChangePenStyle(Shape s)
        {
            return true;
        }

        /// <summary>
        /// Only shapes with no Data object attached may be rotated.
        /// </summary>
        public bool RoateShapes(Shape s)
        {
            return s.Data == null;
        }
    }

    /// <summary>
    /// Класс, который содержит сообщение о причине неудачного действия с базой.
    /// </summary>
    public class ReasonFailureMessage : IDataOperationReasonFailure
    {
        /// <summary>
        /// Stays null until SetReason is called, and each later call replaces the earlier message.
        /// </summary>
        private string message;

        #region IDataOperationReasonFailure
        public void SetReason(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return message; }
        }
        #endregion
    }
}
