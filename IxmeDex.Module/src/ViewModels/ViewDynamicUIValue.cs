using System;
using System.Globalization;

namespace IxmeDex.ViewModels
{
    /// <summary>
    /// Задачей этого класса является проверка соответствия
    /// вводимых в компонент UI значений по заданным параметрам: 
    /// требуемому типу значения. Обеспечивает работу числового
    /// компонента UI на вводе как НЕХ значений так и DEC.
    /// </summary>
    public class ViewDynamicUIValue
    {
        /// <summary>
        /// Максимальное значение для типа
        /// </summary>
        readonly uint max_value;

        /// <summary>
        /// Формат НЕХ числа
        /// </summary>
        readonly string hex_dig;

        /// <summary>
        /// Если свойство выставлено в true то работаем c HEX 
        /// значениями для UI, в противном случси с DEC.
        /// </summary>
        public bool IsHexForm { get; private set; }

        /// <summary>
        /// Конструктор if 32bit values
        /// </summary>
        /// <param name="InitValue"></param>
        public ViewDynamicUIValue(uint InitValue, bool HexForm)
        {
            // 32-bit form: any uint is accepted, and hex text is shown as "$" plus eight digits,
            // e.g. 255 becomes "$000000FF".
            UIValue = InitValue;
            IsHexForm = HexForm;
            max_value = UInt32.MaxValue;
            hex_dig = "${0:X8}";
        }

        /// <summary>
        /// Конструктор if 16bit values
        /// </summary>
        /// <param name="InitValue"></param>
        public ViewDynamicUIValue(ushort InitValue, bool HexForm)
        {
            // 16-bit form: input above 65535 is ignored, and hex text has four digits, e.g. 255
            // becomes "$00FF".
            UIValue = InitValue;
            IsHexForm = HexForm;
            max_value = UInt16.MaxValue;
            hex_dig = "${0:X4}";
        }

        /// <summary>
        /// Конструктор if 32bit values
        /// </summary>
        /// <param name="InitValue"></param>
        public ViewDynamicUIValue(uint InitValue, string StrValue, bool HexForm)
        {
            UIValue = InitValue;
            max_value = UInt32.MaxValue;
            IsHexForm = HexForm;

            // Assigning StrValue reparses the text. When the text is a valid number within range,
            // it replaces InitValue. An empty string sets the value to 0. The assignment also
            // resets IsHexForm from the "$" prefix, so the HexForm argument only holds when the
            // text does not decide.
            this.StrValue = StrValue;
            hex_dig = "${0:X8}";
        }

        /// <summary>
        /// Конструктор ifr 16bit values
        /// </summary>
        /// <param name="InitValue"></param>
        public ViewDynamicUIValue(ushort InitValue, string StrValue, bool HexForm)
        {
            UIValue = InitValue;
            max_value = UInt16.MaxValue;
            IsHexForm = HexForm;

            this.StrValue = StrValue;
            hex_dig = "${0:X4}";
        }

        /// <summary>
        /// Конструктор if 32bit values
        /// </summary>
        /// <param name="InitValue"></param>
        public ViewDynamicUIValue(uint InitValue, string StrValue, bool HexForm, uint MaxValue)
        {
            UIValue = InitValue;
            // The caller sets the upper limit here, but the hex width still comes from the
            // constructor overload.
            max_value = MaxValue;
            IsHexForm = HexForm;

            this.StrValue = StrValue;
            hex_dig = "${0:X8}";
        }

        /// <summary>
        /// Конструктор ifr 16bit values
        /// </summary>
        /// <param name="InitValue"></param>
        public ViewDynamicUIValue(ushort InitValue, string StrValue, bool HexForm, uint MaxValue)
        {
            // The ushort overload with a caller limit can still accept values above 65535 when
            // MaxValue allows it. Such values are then printed with more than four hex digits.
            UIValue = InitValue;
            max_value = MaxValue;
            IsHexForm = HexForm;

            this.StrValue = StrValue;
            hex_dig = "${0:X4}";
        }

        /// <summary>
        /// Текущее значение сформированное при вводе
        /// значения в компонент. Если введено было ошибочное
        /// значение то будет установлено ноль. Если значение
        /// не поддерживается типом к этому свойству не
        /// получить доступ и вставить в базу.
        /// </summary>
        public uint UIValue { get; private set; }

        /// <summary>
        /// Строковое представление. Строка, которая должна
        /// быть значением UI компнента, перед ее присвоением
        /// корректируется.
        /// </summary>
        public string StrValue
        {
            get
            {
                // The "$" prefix in the hex format is what the setter uses to recognise hex input.
                // This makes the text round-trip.
                if (IsHexForm)
                    return String.Format(this.hex_dig, this.UIValue);
                else
                    return String.Format("{0}", this.UIValue);
            }
            set
            {
                var Temp = value.Trim();

                // Empty or blank input always resets the value to 0. It does not keep the previous
                // value.
                if (Temp.Length == 0)
                {
                    UIValue = 0;
                    return;
                }

                // строка начинается с $ - значит HEX
                if (Temp.Substring(0, 1).Equals("$"))
                {
                    try
                    {
                        // The untrimmed value is parsed, but HexNumber allows leading and trailing
                        // white space. For example, "$1A" parses as 26.
                        var TempVal = UInt32.Parse(value.Replace("$", ""), NumberStyles.HexNumber);
                        // Out-of-range or unparsable input leaves UIValue unchanged. Only the
                        // display mode switches.
                        if (TempVal >= 0 && TempVal <= max_value)
                            UIValue = TempVal;
                    }
                    catch
                    {

                    }
                    // The mode follows the last input, so later reads format the value in the same
                    // base the user typed.
                    IsHexForm = true;
                }
                // в другом случае DEC
                else
                {
                    try
                    {
                        // Decimal parsing uses the current culture's integer rules. Negative
                        // numbers or numbers above uint.MaxValue throw an exception and are
                        // ignored.
                        var TempVal = UInt32.Parse(value);
                        if (TempVal >= 0 && TempVal <= max_value)
                            UIValue = TempVal;
                    }
                    catch
                    {

                    }
                    IsHexForm = false;
                }
            }
        }
    }
}
