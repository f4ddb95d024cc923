using System;
using System.Collections.Generic;

namespace ZalleVo.Extenters
{
    public static class EnumExtender
    {
        /// <summary>
        /// Converts the enum's underlying value to int and then to T, so T must be convertible from
        /// int.
        /// </summary>
        public static T ToKey<T>(this Enum pEnum)
        {
            int vValue = Convert.ToInt32(pEnum);
            return (T)Convert.ChangeType(vValue, typeof(T));
        }

        public static string ToValue(this Enum pEnum)
        {
            return Convert.ToString(pEnum);
        }

        /// <summary>
        /// Matching is case-sensitive and throws ArgumentException when pName is not a name or
        /// value of TEnum.
        /// </summary>
        public static TEnum ParseToEnum<TEnum>(this string pName)
        {
            return (TEnum)Enum.Parse(typeof(TEnum), pName);
        }


        /// <summary>
        ///  Gets a <see cref="System.Collections.Generic.IDictionary{Int32,String}"/>  containing all enum int values as the key and the enum name as the value.
        /// </summary>
        /// <typeparam name="T">the enum type</typeparam>
        /// <returns>a dictionary with the enum's values as it's key ands names and value</returns>
        /// <exception cref="System.ArgumentException">is thrown if the type parameter is note an enum.</exception>
        public static IDictionary<int, string> GetAll<T>(this Enum aenum)
        {
            Type vEnumType = typeof(T);
            if (!vEnumType.IsEnum)
            {
                throw new ArgumentException("Enumeration type is expected.");
            }
            Dictionary<int, string> vDictionary;
            vDictionary = new Dictionary<int, string>();
            foreach (object vItem in Enum.GetValues(vEnumType))
            {
                // Unboxing to int throws InvalidCastException for enums whose underlying type is
                // not int. Add throws when two names share one value.
                int key = (int)vItem;
                string value = Enum.GetName(vEnumType, key);
                vDictionary.Add(key, value);
            }
            return vDictionary;
        }
    }
}
