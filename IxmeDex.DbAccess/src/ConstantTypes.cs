namespace IxmeDex.DbAccess
{
    using System.Runtime.Serialization;
    using IxmeDex.DbAccess.Culture;

    /// <summary>
    /// Enum for constant types.
    /// </summary>
    public enum ConstantTypes
    {
        /// <summary>
        /// Bool constant.
        /// </summary>
        Bool = 1,

        /// <summary>
        /// Float constant.
        /// </summary>
        Float = 2,

        /// <summary>
        /// Int32 constant.
        /// </summary>
        Int32 = 3,

        /// <summary>
        /// UInt32 constant.
        /// </summary>
        UInt32 = 4,

        /// <summary>
        /// UInt16 constant.
        /// </summary>
        UInt16 = 5,

        /// <summary>
        /// Int16 constant.
        /// </summary>
        Int16 = 6,

        /// <summary>
        /// Byte constant.
        /// </summary>
        Byte = 7,

        /// <summary>
        /// String constant.
        /// </summary>
        String = 8,

        /// <summary>
        /// ValueType constant.
        /// </summary>
        ValueType = 9
    }

    /// <summary>
    /// Constant bool.
    /// </summary>
    [DataContract]
    public class TemplBoolConst : TemplConstantType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplBoolConst"/> class.
        /// </summary>
        public TemplBoolConst()
        {
            // Num comes from the ConstantTypes enum, which starts at 1, so no predefined constant
            // type has Num 0. The Num of a constant's ConstantType is written into the hashed
            // template stream, so renumbering these values changes every stored hash.
            this.Num = (ushort)ConstantTypes.Bool;
            this.Label = "bool";
            // The description is looked up when the object is built. It uses Strings.Culture, or
            // the current UI culture when that is null, and later culture changes do not update
            // it.
            this.Description = Strings.Boolean;
        }
    }

    /// <summary>
    /// Constant float.
    /// </summary>
    [DataContract]
    public class TemplFloatConst : TemplConstantType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplFloatConst"/> class.
        /// </summary>
        public TemplFloatConst()
        {
            this.Num = (ushort)ConstantTypes.Float;
            this.Label = "float";
            this.Description = Strings.ConstFloat;
        }
    }

    /// <summary>
    /// Constant int32.
    /// </summary>
    [DataContract]
    public class TemplInt32Const : TemplConstantType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplInt32Const"/> class.
        /// </summary>
        public TemplInt32Const()
        {
            this.Num = (ushort)ConstantTypes.Int32;
            this.Label = "int32";
            this.Description = Strings.ConstInt32;
        }
    }

    /// <summary>
    /// Constant uint32.
    /// </summary>
    [DataContract]
    public class TemplUInt32Const : TemplConstantType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplUInt32Const"/> class.
        /// </summary>
        public TemplUInt32Const()
        {
            this.Num = (ushort)ConstantTypes.UInt32;
            this.Label = "uint32";
            this.Description = Strings.ConstUInt32;
        }
    }

    /// <summary>
    /// Constant uint16.
    /// </summary>
    [DataContract]
    public class TemplUInt16Const : TemplConstantType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplUInt16Const"/> class.
        /// </summary>
        public TemplUInt16Const()
        {
            this.Num = (ushort)ConstantTypes.UInt16;
            this.Label = "uint16";
            this.Description = Strings.ConstUInt16;
        }
    }

    /// <summary>
    /// Constant int16.
    /// </summary>
    [DataContract]
    public class TemplInt16Const : TemplConstantType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplInt16Const"/> class.
        /// </summary>
        public TemplInt16Const()
        {
            this.Num = (ushort)ConstantTypes.Int16;
            this.Label = "int16";
            this.Description = Strings.ConstInt16;
        }
    }

    /// <summary>
    /// Constant byte.
    /// </summary>
    [DataContract]
    public class TemplByteConst : TemplConstantType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplByteConst"/> class.
        /// </summary>
        public TemplByteConst()
        {
            this.Num = (ushort)ConstantTypes.Byte;
            this.Label = "byte";
            this.Description = Strings.ConstByte;
        }
    }

    /// <summary>
    /// Constant string.
    /// </summary>
    [DataContract]
    public class TemplStringConst : TemplConstantType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplStringConst"/> class.
        /// </summary>
        public TemplStringConst()
        {
            // Label is the short lowercase token for the type, while Description holds the
            // localized text shown to the user.
            this.Num = (ushort)ConstantTypes.String;
            this.Label = "string";
            this.Description = Strings.ConstString;
        }
    }

    /// <summary>
    /// Constant valueType.
    /// </summary>
    [DataContract]
    public class TemplValueTypeConst : TemplConstantType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplValueTypeConst"/> class.
        /// </summary>
        public TemplValueTypeConst()
        {
            // ValueType is the last enum member, 9. A new constant type needs a new enum value and
            // its own class here.
            this.Num = (ushort)ConstantTypes.ValueType;
            this.Label = "valueType";
            this.Description = Strings.ValueTypeTiltle;
        }
    }
}
