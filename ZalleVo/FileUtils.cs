/*
 * Reads whole files into byte arrays, and maps or unmaps a network share by starting the Windows
 * net use command.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace ZalleVo
{
    public class FileUtils
    {
        public static byte[] LoadFileToByteArray(string pFilename)
        {
            return File.ReadAllBytes(pFilename);
        }

        public static void ConnectToShare(string path, string user, string password)
        {
            Process p = new Process();
            p.StartInfo = new ProcessStartInfo("net");
            p.StartInfo.Arguments = string.Format("use {0} /user:{1} {2}", QuoteArgument(path), QuoteArgument(user), QuoteArgument(password));
            // Start returns without waiting, so the command may still be running and its exit code
            // is never checked; Dispose only releases the process handle.
            p.Start();
            p.Dispose();
        }

        public static void Disconnect(string path)
        {
            Process p = new Process();
            p.StartInfo = new ProcessStartInfo("net");
            p.StartInfo.Arguments = string.Format("use /delete {0} ", QuoteArgument(path));
            p.Start();
            p.Dispose();
        }

        private static string QuoteArgument(string pValue)
        {
            // Wraps the value in double quotes after removing any it contains; null becomes an
            // empty quoted string.
            return "\"" + (pValue ?? "").Replace("\"", "") + "\"";
        }
    }
}
