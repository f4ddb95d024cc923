using System;

namespace ZalleVo.Utilities
{
	/// <summary> 
	/// <para>This class is here to offer an alternative to using Enum.Parse methods and drop the double parse code (int parse and enum.parse) that is usually required when parsing an enum. </para>
	/// <para>This will allow seemless integration and drop in replacement for Enum.Parse().</para>
	/// </summary>
	public abstract class Enums<TEnumBase> where TEnumBase : class
	{
		#region Methods
		/// <summary>
		/// <para>Simple method that replaces the use of Enum.Parse() while providing strongly typed enums.  Providing an additional alternative to using the Enum.Parse() method and even Enum.Parse(typeof(EnumType), 5)) 1 line of code, as opposed to 2-4!</para>
		/// </summary>
		/// <typeparam name="TEnum">The Enumeration object</typeparam>
		/// <param name="pName">the key of the item in the enum being parsed</param>
		/// <returns>The Parsed Enum</returns>
		public static TEnum ParseStringToEnum<TEnum>(string pName) where TEnum : struct, TEnumBase
		{
			// Enum.Parse accepts names and numeric strings, is case-sensitive and throws
			// ArgumentException for an unknown name. A number not defined in the enum is still
			// returned.
			return (TEnum)Enum.Parse(typeof (TEnum), pName);
		}

		/// <summary>
		/// Passing an object, parse the id of the string to its corrisponding enum.
		/// </summary>
		/// <param name="pKey">the perspective ID for the enum.</param>
		/// <returns>TEnum, the enum type is returned from the recast</returns>
		/// <typeparam name="TEnum"></typeparam>
		public static TEnum ParseIntObjTo<TEnum>(object pKey) where TEnum : struct, TEnumBase
		{
			TEnum result;
			int outValue;
			// Goes through ToString, so boxed ints and numeric strings both work. A null pKey
			// throws NullReferenceException, and values outside int range end in
			// InvalidCastException.
			bool tryParse = Int32.TryParse(pKey.ToString(), out outValue);
			if (tryParse){
				// Unlike ParseStringToEnum, undefined values are rejected: with members 1 and 2, a
				// key of 3 throws ArgumentException.
				if (Enum.IsDefined(typeof (TEnum), outValue)){
					result = (TEnum) Enum.ToObject(typeof (TEnum), outValue);
				}
				else{
					throw new ArgumentException(
						"Supplied enum id does not have a corrisponding enum");
				}
			}
			else{
				throw new InvalidCastException(
					"Cound not cast the parameter to a valid Int");
			}

			return result;
		}
		#endregion
	}

	/// <summary>See Enums</summary>
	/// <remarks>The ZalleVo.Utilities.Enums class</remarks>
	public abstract class Enums : Enums<Enum>
	{
	}
}
