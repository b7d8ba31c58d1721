/*
 * Builds the fixed catalogue of built-in types: each new instance fills one list with the nine
 * constant-type objects and another with the five value-type objects, each object setting its own
 * number, label and localized description in its constructor.
 */
namespace IxmeDex.DbAccess
{
    using System.Collections.Generic;

    /// <summary>
    /// TemplPredefined.
    /// </summary>
    public class TemplPredefined
    {
        /// <summary>
        /// ConstantTypes.
        /// </summary>
        public List<TemplConstantType> ConstantTypes = new List<TemplConstantType>();

        /// <summary>
        /// ValueTypes.
        /// </summary>
        public List<TemplValueType> ValueTypes = new List<TemplValueType>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplPredefined"/> class.
        /// </summary>
        public TemplPredefined()
        {
            // Constants are added in ascending Num order, 1 through 9, so a list index here equals
            // Num minus 1.
            ConstantTypes.Add(new TemplBoolConst());
            ConstantTypes.Add(new TemplFloatConst());
            ConstantTypes.Add(new TemplInt32Const());
            ConstantTypes.Add(new TemplUInt32Const());
            ConstantTypes.Add(new TemplUInt16Const());
            ConstantTypes.Add(new TemplInt16Const());
            ConstantTypes.Add(new TemplByteConst());
            ConstantTypes.Add(new TemplStringConst());
            ConstantTypes.Add(new TemplValueTypeConst());

            // Value types follow the ValueTypes enum order, Num 0 through 4, so here the index
            // equals Num.
            ValueTypes.Add(new TemplDiscretVal());
            ValueTypes.Add(new TemplFloatVal());
            ValueTypes.Add(new TemplIntegerVal());
            ValueTypes.Add(new TemplUnsignedVal());
            ValueTypes.Add(new TemplVariantVal());
        }
    }
}
