/*
 * Pairs a tag with a template property that must be an output or an input, so the pair can mark
 * where a logic chain enters or leaves a tag. The constructor rejects nulls and any other property
 * kind. The point type is derived from the property, and equality and hashing use both members, so
 * the pair can serve as a dictionary or set key.
 */
using System;

namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Пара "тэг-шаблонное свойство", представляющая входную или выходную точку логической цепочки
    /// </summary>
    public class ConnectionPoint
    {
        public GenericTag         Tag           { get; }
        public CustomTemplProperty TemplProperty { get; }

        /// <summary>
        /// Тип точки связи (входная или выходная). Определяется типом шаблонного свойства
        /// </summary>
        public ConnectionPointType PointType
        {
            // Only TemplOutput or TemplInput get past the constructor, so anything that is not an
            // output is an input.
            get { return TemplProperty is TemplOutput ? ConnectionPointType.Output : ConnectionPointType.Input; }
        }

        public ConnectionPoint(GenericTag tag, CustomTemplProperty templProperty)
        {
            Tag           = tag           ?? throw new ArgumentNullException(nameof(tag));
            TemplProperty = templProperty ?? throw new ArgumentNullException(nameof(templProperty));

            if (!(TemplProperty is TemplOutput) && !(TemplProperty is TemplInput))
                throw new ArgumentException(nameof(templProperty));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is ConnectionPoint))
                return false;

            // Both members are compared with their own Equals, so the pair is equal only when the
            // tag and the property both match.
            return (Tag.Equals(((ConnectionPoint)obj).Tag) &&
                    TemplProperty.Equals(((ConnectionPoint)obj).TemplProperty));
        }

        public override int GetHashCode()
        {
            int result = Tag.GetHashCode();
            // Multiplying by 31 keeps the order of the members significant: a tag hash of 2 and a
            // property hash of 5 give 2*31+5 = 67.
            result = 31 * result + TemplProperty.GetHashCode();
            return result;
        }
    }
}
