/*
 * Mutable holder for a string key, an untyped value and a description. The parameterless
 * constructor leaves all three null, while the other constructor defaults the description to an
 * empty string.
 */
namespace ZalleVo
{
	/// <summary>
	/// Summary description for KeyValuePair.
	/// </summary>
	public class LP_KeyValuePair
	{
		//
		protected string  g_sKey;
		/// <summary>
		/// Typed as object, so value types are boxed and callers cast them back when reading.
		/// </summary>
		protected object g_sValue;
		protected string g_sDescription;
		//
		public LP_KeyValuePair()
		{
			
		}
		//
		public LP_KeyValuePair( string p_sKey, object p_sValue, string p_sDescription = "" )
		{
			g_sKey = p_sKey;
			g_sValue = p_sValue;
			g_sDescription = p_sDescription;
		}
		//
		public string Key
		{
			get
			{
				return g_sKey;
			}
			set
			{
				g_sKey = value;
			}
		}
		public object Value
		{
			get
			{
				return g_sValue;
			}
			set
			{
				g_sValue = value;
			}
		}

		/// <summary>
		/// Tilføj beskrivelse til keys og værdier.
		/// </summary>
		public string Description
		{
			get
			{
				return g_sDescription;
			}
			set
			{
				g_sDescription = value;
			}
		}
		
	}
}
