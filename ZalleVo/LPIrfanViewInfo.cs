/*
 * Runs an external image program on a bitmap so that it writes the image's information to
 * davpicinfo.txt in the program's own folder. The constructor performs the whole run at once.
 * IndlæsInfo blocks until the program exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualBasic;
using File = System.IO.File;

namespace ZalleVo
{
    public class LPIrfanViewInfo
    {
        /// <summary>
        /// Sender bitmap med billedoplysninger ind til textfil med specielle tags som kan indlæses til et array
        /// som vist i koden der indlæses værdier.
        /// 'picinfo.txt':
        /// </summary>
        private const String PICINFO_FILNAVN = "davpicinfo.txt";

        private String g_sIrfanViewExe;
        private String g_sBitmapFil;

        public LPIrfanViewInfo(String p_sBitmapFil, String p_sIrfanViewExe)
        {
            g_sBitmapFil = p_sBitmapFil;
            g_sIrfanViewExe = p_sIrfanViewExe;
            IndlæsInfo();
        }

        public void IndlæsInfo()
        {
            var fInfo = new FileInfo(g_sIrfanViewExe);
            var fInfoPicInfo = new FileInfo(fInfo.DirectoryName + "\\" + PICINFO_FILNAVN);
            // The earlier info file is deleted first, so any file present afterwards was written
            // by this run.
            if (fInfoPicInfo.Exists)
                fInfoPicInfo.Delete();
            String ShellCommOptions = IndlæsInfo_OpbygShellParam(fInfoPicInfo.FullName);
            Process cProcess = System.Diagnostics.Process.Start(g_sIrfanViewExe, ShellCommOptions);
            cProcess.WaitForExit();
            cProcess.Close();
        }

        private String IndlæsInfo_OpbygShellParam(String p_sInfoFil)
        {
            // The bitmap path is quoted so a path with spaces stays a single argument. The result
            // looks like "a.bmp" /silent /closeslideshow /info="…\davpicinfo.txt".
            String ShellCommOptions = "\"" + g_sBitmapFil + "\" ";
            ShellCommOptions = ShellCommOptions + "/silent ";
            ShellCommOptions = ShellCommOptions + "/closeslideshow ";
            ShellCommOptions = ShellCommOptions + "/info=\"" + p_sInfoFil + "\"";
            return ShellCommOptions;
        }
    }
}
