using System.Collections.Generic;


namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Сравнение иденитификаторов тегов
    /// </summary>
    public class TagIDComparer : IComparer<GenericTag>
    {
        /// <summary>
        /// No null check: passing a null tag throws. Tags with equal IDs compare as 0, so sort
        /// order among them is not fixed.
        /// </summary>
        public int Compare(GenericTag x, GenericTag y)
        {
            return x.ID.CompareTo(y.ID);
        }
    }

    /// <summary>
    /// Сравнение иденитификаторов связей
    /// </summary>
    public class AssociationIDComparer : IComparer<Association>
    {
        public int Compare(Association x, Association y)
        {
            return x.ID.CompareTo(y.ID);
        }
    }

    /// <summary>
    /// Сравнение идентификаторов констант
    /// </summary>
    public class ConstantIDComparer : IComparer<Constant>
    {
        public int Compare(Constant x, Constant y)
        {
            return x.ID.CompareTo(y.ID);
        }
    }

    /// <summary>
    /// Сравнение идентификаторов символов
    /// </summary>
    public class CharacterIDComparer : IComparer<Character>
    {
        public int Compare(Character x, Character y)
        {
            return x.ID.CompareTo(y.ID);
        }
    }

    /// <summary>
    /// Сравнение идентификаторов параметров
    /// </summary>
    public class ParameterIDComparer : IComparer<Parameter>
    {
        public int Compare(Parameter x, Parameter y)
        {
            return x.ID.CompareTo(y.ID);
        }
    }

    /// <summary>
    /// Сравнение порядка выполнения тегов
    /// </summary>
    public class TagOrderComrarer : IComparer<GenericTag>
    {
        /// <summary>
        /// Sorts tags by execution order for the logic processor. Equal Order values compare as 0
        /// and stay in no guaranteed relative order.
        /// </summary>
        public int Compare(GenericTag x, GenericTag y)
        {
            return x.Order.CompareTo(y.Order);
        }
    }
}
