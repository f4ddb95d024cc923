/*
 * Compares two objects by one public property named in a sort expression, read through reflection,
 * for use as a sort comparison. The property type on pThisObject decides the method. Strings use a
 * case-insensitive text compare, the three integer sizes compare as Int64, and decimal, double and
 * DateTime values use IComparable. Anything else compares by lower-cased ToString text.
 * SortDescending returns SortAscending's results negated.
 */
using System;
using Microsoft.VisualBasic;

namespace ZalleVo
{
    public class ObjectSorting
    {
        public static Int32 SortDescending(object pCompareObject, object pThisObject, string pSortExpression)
        {
            // Objekter der skal sammenlignes
            object ValueThisObject = null;
            object ValueCompareObject = null;
            System.Reflection.PropertyInfo propInfoSource;
            System.Reflection.PropertyInfo propInfoTarget;
            // If either object lacks a property of that name, the method returns 0, so such
            // objects compare as equal.
            string sSortExpression = pSortExpression;

            // The trailing " desc" is found case-insensitively, but the remaining name keeps its
            // case. Brackets are removed next, so "[Price] DESC" looks up Price. GetProperty
            // matches that name case-sensitively.
            if (pSortExpression.ToLower().Contains(" desc"))
                sSortExpression = sSortExpression.Substring(0, sSortExpression.ToLower().IndexOf(" desc"));
            sSortExpression = sSortExpression.Replace("[", "");
            sSortExpression = sSortExpression.Replace("]", "");
            // Find kilde objekt egenskab
            propInfoSource = pCompareObject.GetType().GetProperty(sSortExpression);
            // Hvis Ikke fundet så sig det
            if (propInfoSource == null)
                return 0;
            else
                ValueCompareObject = propInfoSource.GetValue(pCompareObject, null);

            // Find destination objekt egenskab
            propInfoTarget = pThisObject.GetType().GetProperty(sSortExpression);
            // Hvis Ikke fundet siger vi noget
            if (propInfoTarget == null)
                return 0;
            else
            {
                // Ellers sammenligner vi
                ValueThisObject = propInfoTarget.GetValue(pThisObject, null);
                // Hvis typen er ren tekst
                if (propInfoTarget.PropertyType == typeof (System.String))
                    return -1*Strings.StrComp((string)ValueThisObject, (string)ValueCompareObject, CompareMethod.Text);
                else
                {
                    // Hvis typen er numerisk
                    if (propInfoTarget.PropertyType == typeof (System.Int16) ||
                        propInfoTarget.PropertyType == typeof (System.Int32) ||
                        propInfoTarget.PropertyType == typeof (System.Int64))
                    {
                        // Both values pass through Convert.ToInt64, so any of the three integer
                        // sizes compares numerically. The result is −1 when pThisObject's value is
                        // larger.
                        if (Convert.ToInt64(ValueThisObject) > Convert.ToInt64(ValueCompareObject))
                            return -1;
                        else if (Convert.ToInt64(ValueThisObject) == Convert.ToInt64(ValueCompareObject))
                            return 0;
                        else
                            return 1;
                    }
                        // Prøvesand expression er tekst
                    else
                    {
                        // Decimals, doubles and dates compare by value; any other type by its
                        // lower-cased ToString text.
                        if (ValueThisObject is decimal || ValueThisObject is double || ValueThisObject is DateTime)
                            return -1*((IComparable)ValueThisObject).CompareTo(ValueCompareObject);
                        // Each value is converted to the property type and the lower-cased texts
                        // are compared, so for a bool "false" sorts below "true" before the result
                        // is negated.
                        var typeChanged1 = Convert.ChangeType(ValueThisObject, propInfoTarget.PropertyType).ToString().ToLower();
                        var typeChanged2 = Convert.ChangeType(ValueCompareObject, propInfoTarget.PropertyType).ToString().ToLower();
                        return -1*typeChanged1.CompareTo(typeChanged2);
                    }
                }
            }
        }
        // Sorter med at angive modsatrettet
        // Compare 2 objects, but compare only property indicated by expression
        public static Int32 SortAscending(object pCompareObject, object pThisObject, string pSortExpression)
        {
            object ValueThisObject = null;
            object ValueCompareObject = null;
            System.Reflection.PropertyInfo propInfoSource;
            System.Reflection.PropertyInfo propInfoTarget;
            string sSortExpression = pSortExpression;

            // Only a trailing " asc" is stripped here. An expression ending in " desc" keeps that
            // suffix, finds no property and returns 0.
            if (pSortExpression.ToLower().Contains(" asc"))
                sSortExpression = sSortExpression.Substring(0, sSortExpression.ToLower().IndexOf(" asc"));
            sSortExpression = sSortExpression.Replace("[", "");
            sSortExpression = sSortExpression.Replace("]", "");
            // Find kilde objekt egenskab
            propInfoSource = pCompareObject.GetType().GetProperty(sSortExpression);
            // Hvis Ikke fundet så sig det
            if (propInfoSource == null)
                return 0;
            else
                ValueCompareObject = propInfoSource.GetValue(pCompareObject, null);

            // Find destination objekt egenskab
            propInfoTarget = pThisObject.GetType().GetProperty(sSortExpression);
            // Hvis Ikke fundet siger vi noget
            if (propInfoTarget == null)
                return 0;
            else
            {
                // Ellers sammenligner vi
                ValueThisObject = propInfoTarget.GetValue(pThisObject, null);
                // Hvis typen er ren tekst
                if (propInfoTarget.PropertyType == typeof (System.String))
                    return Strings.StrComp((string)ValueThisObject, (string)ValueCompareObject,
                        CompareMethod.Text);
                else
                {
                    // Hvis typen er numerisk
                    if (propInfoTarget.PropertyType == typeof (System.Int16) ||
                        propInfoTarget.PropertyType == typeof (System.Int32) ||
                        propInfoTarget.PropertyType == typeof (System.Int64))
                    {
                        // Positive when pThisObject's value is larger: 5 against 3 gives 1, and
                        // equal values give 0.
                        if (Convert.ToInt64(ValueThisObject) > Convert.ToInt64(ValueCompareObject))
                            return 1;
                        else if (Convert.ToInt64(ValueThisObject) == Convert.ToInt64(ValueCompareObject))
                            return 0;
                        else
                            return -1;
                    }
                    else
                    {
                        // Prøver dent er dato
                        if (ValueThisObject is decimal || ValueThisObject is double || ValueThisObject is DateTime)
                            return ((IComparable)ValueThisObject).CompareTo(ValueCompareObject);
                        // Reached for types such as float, bool or enums. Lower-casing both texts
                        // makes the comparison ignore case.
                        var typeChanged1 = Convert.ChangeType(ValueThisObject, propInfoTarget.PropertyType).ToString().ToLower();
                        var typeChanged2 = Convert.ChangeType(ValueCompareObject, propInfoTarget.PropertyType).ToString().ToLower();
                        return typeChanged1.CompareTo(typeChanged2);
                    }
                }
            }
        }
    }
}
