using Microsoft.Win32;

namespace ZalleVo
{
    public class LPRegistry {

        /// <summary>
        /// Stores the value as a string under HKLM\Software\LP, creating the key first if it is
        /// absent.
        /// </summary>
        public static void Write(string p_sName, string p_sValue) {
            //Opens the Software\\LP-keyet for write
            var rk = Registry.LocalMachine.OpenSubKey(@"Software\\LP", true);
            try {
                // CreateSubKey returns the key opened for writing, so the new key can take
                // SetValue directly.
                if(rk == null) {
                    //If the key not exists, create it...
                    rk = Registry.LocalMachine.CreateSubKey(@"Software\\LP");
                }

                //Saves the p_sValue for the p_sName value...
                rk.SetValue(p_sName, p_sValue);
            } finally {
                //Closes the subkey...
                if(rk != null) {
                    rk.Close();
                }
                rk = null;
            }
        }

        /// <summary>
        /// Returns an empty string when the name is not set, because that is the default passed to
        /// GetValue.
        /// </summary>
        public static string Read(string p_sName) {
            //Opens the Software\\LP-keyet
            var rk = Registry.LocalMachine.OpenSubKey(@"Software\\LP", false);
            try {
                // A missing key is not created, so reading needs no write access to HKLM.
                if(rk == null) {
                    //If the key not exists, the name is not set either...
                    return "";
                }

                //Get the p_sValue for the p_sName value...
                var v_sValue = (string) rk.GetValue(p_sName, "");
                return v_sValue;
            } finally {
                //Closes the subkey...
                if(rk != null) {
                    rk.Close();
                }
                rk = null;
            }
        }


    }
}
