// A short example of the libraries: ZalleVo's helpers and dalvoNor's LPSmartClientUser.
// Run from its output folder: mono Example.exe
using System;
using System.IO;
using System.Text;
using dalvoNor;
using ZalleVo;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // dalvoNor: a configuration in this folder (LP_ClientCfg.xml) with one user, changed and saved.
            new LPSmartClientConfigBase(".", true);
            var config = new LPSmartClientConfig(".");
            var user = config.UserConfigs.FindByBrugerid(42) == null
                ? new LPSmartClientUser("Eksempel", "42", "hemmeligt", config)
                : new LPSmartClientUser(42, config);
            user.ServiceMailTo = "drift@example.com";
            user.Update();
            Console.WriteLine("Bruger {0} ({1}) gemt i {2}", user.BrugerId, user.ProfilNavn, config.ConfigFilnavn);

            // ZalleVo: an EAN-13 number, a zipped stream, and an XML log.
            string ean = EANnrFunctions.GetEannrFromVarenr("12345", false);
            Console.WriteLine("EAN {0} gyldig: {1}", ean, EANnrFunctions.ValidateEAN13(ean));

            MemoryStream zipped = LPSharpZipLibStreamUtils.ZipStreamToStream(new MemoryStream(Encoding.UTF8.GetBytes("Hej verden")), "hej.txt", ZipCompressionLevel.Low, "");
            zipped.Position = 0;
            Console.WriteLine("Zip på {0} bytes, en zip-fil: {1}", zipped.Length, LPSharpZipLib.IsZipFile(zipped, ""));

            var log = new Logutilities.LPXmlLogger(Path.Combine(LPFunctions.GetAppPath(), "ExampleLog", "example.xml"), true, false);
            log.WriteEntry("Eksemplet kørte");
            log.WriteLog();
            Console.WriteLine("Log med {0} linjer i {1}", log.Log.Log.Count, log.LogName);
        }
    }
}
