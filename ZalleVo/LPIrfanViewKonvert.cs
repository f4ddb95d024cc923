/*
 * Converts an image file by running an external program with switches built from this object's
 * settings, then waiting for it to exit. Set the properties before calling Konverter; each call
 * builds the command line afresh from the current values. The defaults are no resizing, no DPI
 * change, JPEG quality 100, aspect ratio kept and JPG format.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualBasic;
using File = System.IO.File;

namespace ZalleVo
{
    public class
        LPIrfanViewKonvert
    {
        private String g_sIrfanViewExe;
        private Int32 g_iDPI;
        private Int32 g_iHPixels;
        private Int32 g_iBPixels;
        private Int32 g_iJPGKvalitet;
        private Boolean g_bBevarStørrelsesforhold;
        private EBitmapFormater g_eBitmapFormat;
        public enum EBitmapFormater
        {
            JPG = 10,
            TIF = 20,
            GIF = 30,
            BMP = 40
        }

        public LPIrfanViewKonvert(String p_sIrfanViewExe)
        {
            g_sIrfanViewExe = p_sIrfanViewExe;
            g_iDPI = 0;
            g_iHPixels = 0;
            g_iBPixels = 0;
            g_iJPGKvalitet = 100;
            g_bBevarStørrelsesforhold = true;
            g_eBitmapFormat = EBitmapFormater.JPG;
        }

        public Int32 HPixels
        {
            get { return g_iHPixels; }
            set { g_iHPixels = value; }
        }

        /// <summary>
        /// Pixels holds the width (g_iBPixels) and HPixels the height; SætPixels sets both to one
        /// value.
        /// </summary>
        public Int32 Pixels
        {
            get { return g_iBPixels; }
            set { g_iBPixels = value; }
        }

        public Int32 DPI
        {
            get { return g_iDPI; }
            set { g_iDPI = value; }
        }

        public Int32 JPGKvalitet
        {
            get { return g_iJPGKvalitet; }
            set { g_iJPGKvalitet = value; }
        }

        public void SætPixels(Int32 p_iPixels)
        {
            g_iHPixels = p_iPixels;
            g_iBPixels = p_iPixels;
        }

        public EBitmapFormater BitmapFormat
        {
            get { return g_eBitmapFormat; }
            set { g_eBitmapFormat = value; }
        }

        public Boolean BevarStørrelsesforhold
        {
            get { return g_bBevarStørrelsesforhold; }
            set { g_bBevarStørrelsesforhold = value; }
        }

        // Repræsenteret af Path til Irfanview og den fulde filesti til imagefilen der skal konverteres
        public void Konverter(String p_sKildeBitmap, String p_sDestinationBitmap)
        {
            String ShellCommOptions = Konverter_OpbygShellParam(p_sKildeBitmap, p_sDestinationBitmap);
            Process cProcess = System.Diagnostics.Process.Start(g_sIrfanViewExe, ShellCommOptions);
            // Konverter returns only after the program has exited.
            cProcess.WaitForExit();
            cProcess.Close();
        }

        private String Konverter_OpbygShellParam(String p_sKildeBitmap, String p_sDestinationBitmap)
        {
            String ShellCommOptions = "\"" + p_sKildeBitmap + "\" ";
            // Resampling is requested when either size is above 0, width first. For example,
            // Pixels 800 with HPixels 0 gives /resample=(800,0).
            if (g_iHPixels > 0 || g_iBPixels > 0)
                ShellCommOptions = ShellCommOptions + "/resample=(" + g_iBPixels + "," + g_iHPixels + ") ";
            if (g_iDPI > 0)
                ShellCommOptions = ShellCommOptions + "/dpi=(" + g_iDPI + "," + g_iDPI + ") ";
            // BitmapFormat is read only here, to decide whether to add the quality switch. The
            // destination path is passed on as given.
            if (g_eBitmapFormat == EBitmapFormater.JPG & g_iJPGKvalitet > 0)
                ShellCommOptions = ShellCommOptions + "/jpgq=" + g_iJPGKvalitet + " ";
            if (g_bBevarStørrelsesforhold)
                ShellCommOptions = ShellCommOptions + "/aspectratio ";
            ShellCommOptions = ShellCommOptions + "/silent ";
            // With the default settings, source a.tif and destination b.jpg give "a.tif" /jpgq=100
            // /aspectratio /silent /convert="b.jpg".
            ShellCommOptions = ShellCommOptions + "/convert=\"" + p_sDestinationBitmap + "\"";
            return ShellCommOptions;
        }
    }
}
