namespace IxmeDex.DbAccess
{
    using System;
    using IxmeDex.DbAccess.Culture;

    /// <summary>
    /// Enum connection point type.
    /// </summary>
    public enum ConnectionPointType
    {
        /// <summary>
        /// Input.
        /// </summary>
        Input = 0,

        /// <summary>
        /// Output.
        /// </summary>
        Output = 1,

        /// <summary>
        /// Не определен.
        /// </summary>
        Undefine = 255
    }

    /// <summary>
    /// Enum kind entity.
    /// </summary>
    public enum EntityKinds
    {
        /// <summary>
        /// Constant.
        /// </summary>
        Constant = 0,

        /// <summary>
        /// TemplCharacter.
        /// </summary>
        Character = 1,

        /// <summary>
        /// Input.
        /// </summary>
        Input = 2,

        /// <summary>
        /// Output.
        /// </summary>
        Output = 3,

        /// <summary>
        /// Parameter.
        /// </summary>
        Parameter = 4,

        /// <summary>
        /// Tag.
        /// </summary>
        Tag = 254,

        /// <summary>
        /// Default value.
        /// </summary>
        None = 255       // по умолчанию
    }
}
