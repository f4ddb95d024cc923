/*
 * Reads and writes string values under a subkey named after the software in the local machine
 * registry hive. Write opens the key for writing and creates it when missing. Read returns an
 * empty string when the key or the value is absent. Both methods close the key in finally.
 */
using Microsoft.Win32;

namespace ZalleVo
{
	/// <summary>
	/// Summary description for LP_Registry.
	/// </summary>
	public class LP_Registry
	{
		//
		public	static void Write( string p_sSoftwareName , string p_sName , string p_sValue)
		{
			RegistryKey oRegKey;
			//
			string sKeyPath = @"Software\\" + p_sSoftwareName;
            
			oRegKey = Registry.LocalMachine.OpenSubKey(sKeyPath, true);
			try
			{
				if(oRegKey == null)
				{
					oRegKey = Registry.LocalMachine.CreateSubKey(sKeyPath);
				}
				//
				oRegKey.SetValue( p_sName , p_sValue);
			}
			finally
			{
				if(oRegKey != null)
				{
					oRegKey.Close();
				}
				oRegKey = null;
			}
			//
		}
		//
		//
		//
		public static string Read( string p_sSoftwareName , string p_sName ) 
		{
			RegistryKey oRegKey;
			string retval; 
			//
			string sKeyPath = @"Software\\" + p_sSoftwareName;
			//
			oRegKey = Registry.LocalMachine.OpenSubKey( sKeyPath, false);	
			try
			{
				if(oRegKey==null)
				{
					// This return still runs the finally block, which skips Close because the key
					// is null.
					return "";
				}
				//
				retval = (string)oRegKey.GetValue( p_sName, "" );
				//
			}
			finally
			{
				if(oRegKey != null)
				{
					oRegKey.Close();
				}
				oRegKey = null;
			}
			//
			return retval;
		}
		//

	}
}
