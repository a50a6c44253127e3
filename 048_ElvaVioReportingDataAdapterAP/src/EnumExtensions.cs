/*
 * Translates between the adapter's EntityType and the planning client's ElementType by mapping ten
 * members of the same name each way: None, Account, AccountAttribute, Currency, Dimension,
 * DimensionAttribute, Level, LevelAttribute, Time and Version. The two methods list the same ten
 * pairs, so converting one of these values one way and back returns it unchanged.
 */
using System;

using ElementType = ElvaVio.Planning.Client.ElementType;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Maps by name, for example EntityType.Level gives ElementType.Level. Any EntityType value
        /// outside the ten cases, including an undefined value cast from an integer, throws
        /// ArgumentException.
        /// </summary>
        public static ElementType GetElementType(this EntityType type)
        {
            switch (type)
            {
                case EntityType.None:
                    return ElementType.None;
                case EntityType.Account:
                    return ElementType.Account;
                case EntityType.AccountAttribute:
                    return ElementType.AccountAttribute;
                case EntityType.Currency:
                    return ElementType.Currency;
                case EntityType.Dimension:
                    return ElementType.Dimension;
                case EntityType.DimensionAttribute:
                    return ElementType.DimensionAttribute;
                case EntityType.Level:
                    return ElementType.Level;
                case EntityType.LevelAttribute:
                    return ElementType.LevelAttribute;
                case EntityType.Time:
                    return ElementType.Time;
                case EntityType.Version:
                    return ElementType.Version;
                default:
                    // Unlike the same case in ToEntityType, this exception carries no parameter
                    // name.
                    throw new ArgumentException("Entity Type does not translate to a valid Element Type");
            }
        }

        /// <summary>
        /// Reverse of GetElementType over the same ten pairs. An ElementType value outside them
        /// throws ArgumentException naming the elementType parameter.
        /// </summary>
        public static EntityType ToEntityType(this ElementType elementType)
        {
            switch (elementType)
            {
                case ElementType.None:
                    return EntityType.None;
                case ElementType.Account:
                    return EntityType.Account;
                case ElementType.AccountAttribute:
                    return EntityType.AccountAttribute;
                case ElementType.Currency:
                    return EntityType.Currency;
                case ElementType.Dimension:
                    return EntityType.Dimension;
                case ElementType.DimensionAttribute:
                    return EntityType.DimensionAttribute;
                case ElementType.Level:
                    return EntityType.Level;
                case ElementType.LevelAttribute:
                    return EntityType.LevelAttribute;
                case ElementType.Time:
                    return EntityType.Time;
                case ElementType.Version:
                    return EntityType.Version;
                default:
                    throw new ArgumentException("Unexpected ElementType value.", "elementType");
            }
        }
    }
}
