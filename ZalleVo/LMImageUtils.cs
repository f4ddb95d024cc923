using System;
using System.Drawing;

namespace ZalleVo
{

    public class LMImageUtils
    {

        public enum QualityMode
        {
            HighSpeed,
            HighQuality
        }

        public static double ConvertMm2Inch(double pMm)
        {
            return pMm / 25.4;
        }

        /// <summary>
        /// Lav et tal omformet til pixels inden for en cm eller mm angivelse - omformet til inches
        /// </summary>
        public static int GetPixelByMm(double pMM, double pDotPerInch)
        {
            // The dpi is multiplied in before the mm-to-inch step, which gives the same result.
            // Example: 10 mm at 300 dpi gives 3000 / 25.4 = 118.1, rounded to 118. Results above
            // 32767 throw OverflowException.
            return Convert.ToInt16(LMImageUtils.ConvertMm2Inch(pMM * pDotPerInch));
        }

        /// <summary>
        /// Ændrer ppi på et bilede abaseret på en fast ppi og det højeste mål ud fra en fast størrelse i Inches
        /// </summary>
        public static void SetNewDPIByImageSize(System.Drawing.Bitmap poImage, double pdNewSizeInInches)
        {
            // Zero or negative sizes leave the resolution unchanged. The longer side decides the
            // ppi. Example: 3000x2000 px at 10 inches gives 300 ppi.
            if (pdNewSizeInInches > 0)
            {
                int li_PixPerInch;
                int li_PixUsed = poImage.Size.Width > poImage.Size.Height ? poImage.Size.Width : poImage.Size.Height;
                // The division is truncated toward zero by the int cast.
                li_PixPerInch = (int)Math.Abs(li_PixUsed / pdNewSizeInInches);
                poImage.SetResolution(li_PixPerInch, li_PixPerInch);
            }
        }

        /// <summary>
        /// Ændrer ppi på et bilede abaseret på en fast ppi og det højeste mål ud fra en fast størrelse i Inches
        /// </summary>
        /// <param name="p_oImage">Fil ind</param>
        /// <param name="p_dNewSizeInInches">Hvor mange px op/ned i forhold til det oprindelige mål skal vi bruge, hvis ppi er standard 96</param>
        public static void SetNewFixedHDPI(Bitmap p_oImage, double p_dNewSizeInInches)
        {
            // Uses the height only, and the size is truncated to a whole inch before dividing.
            // Example: 1200 px at 4.9 inches gives 1200 / 4 = 300 ppi. A size below 1 divides by
            // zero and throws DivideByZeroException.
            int li_PixPerInch, liPixUsed;
            liPixUsed = p_oImage.Size.Height;
            li_PixPerInch = liPixUsed / (int)p_dNewSizeInInches;

            p_oImage.SetResolution(li_PixPerInch, li_PixPerInch);

        }

        public static void ResizeImage(string pSrcFile, string pDstFile, int pMaxWidth, int pMaxHeight, double pNewDPI, long pJpegQuality, QualityMode pQualityMode)
        {
            // The source, the inner resize result and its copy are all released, also on an error.
            using (System.Drawing.Bitmap loBmp = new System.Drawing.Bitmap(pSrcFile))
            using (System.Drawing.Image loResized = LMImageUtils.ResizeImage(loBmp, pMaxWidth, pMaxHeight, (float)pNewDPI, pQualityMode))
            using (System.Drawing.Bitmap loResizedImage = new System.Drawing.Bitmap(loResized))
            {
                LMImageUtils.SaveJpeg(loResizedImage, pJpegQuality, pDstFile);
            }
        }

        /// <summary>
        /// Skalerer et bilede
        /// </summary>
        /// <param name="pOriginalImage">billedet</param>
        /// <param name="pMaxWidth">Største bredde</param>
        /// <param name="pMaxHeight">Største højde</param>
        public static System.Drawing.Image ResizeImage(System.Drawing.Image pOriginalImage, int pMaxWidth, int pMaxHeight, float pNewDPI, QualityMode pQualityMode)
        {
            // The target size always fills pMaxWidth or pMaxHeight, so smaller images are enlarged
            // as well as larger ones shrunk. A zero height makes the ratio infinite or NaN.
            int lDestHeight = pOriginalImage.Height;
            int lDestWidth = pOriginalImage.Width;

            double lImageRatio = (double)lDestWidth / (double)lDestHeight;

            int lNewWidth = pMaxWidth;
            // Height follows the aspect ratio of the fitted width. Example: 4000x3000 into 800x800
            // gives ratio 1.333, height 600, which fits. Convert.ToInt16 rounds and throws
            // OverflowException above 32767.
            int lNewHeight = Convert.ToInt16(lNewWidth / lImageRatio);

            // When the width-driven height is too tall, height is pinned instead. Example:
            // 3000x4000 into 800x800 gives height 1067, so height becomes 800 and width 600.
            if (lNewHeight > pMaxHeight)
            {
                lNewHeight = pMaxHeight;
                lNewWidth = Convert.ToInt16(lNewHeight * lImageRatio);
            }
            // The new bitmap keeps the source pixel format; Graphics.FromImage throws for indexed
            // formats such as 8-bit palette images.
            System.Drawing.Bitmap oBitmap = new System.Drawing.Bitmap(lNewWidth, lNewHeight, pOriginalImage.PixelFormat);
            oBitmap.SetResolution(pNewDPI, pNewDPI);
            System.Drawing.Graphics oGraphic = System.Drawing.Graphics.FromImage(oBitmap);
            System.Drawing.Rectangle oRectangle = new System.Drawing.Rectangle(0, 0, lNewWidth, lNewHeight);

            if (pQualityMode == QualityMode.HighQuality)
            {
                oGraphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                oGraphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                oGraphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            }
            else
            {
                oGraphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                oGraphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                oGraphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
            }

            oGraphic.DrawImage(pOriginalImage, oRectangle);
            oGraphic.Dispose();
            return oBitmap;
        }

        /// <summary>
        /// gemmer som jpeg billede
        /// </summary>
        public static void SaveJpeg(System.Drawing.Bitmap pImage, long pJpegQuality, string pTargetFilename)
        {
            // Checks the 0..100 range that the JPEG quality encoder parameter accepts.
            if ((pJpegQuality < 0) | (pJpegQuality > 100))
            {
                Exception ex = new ArgumentOutOfRangeException("Quality skal være mellem 0 og 100");

                throw ex;
            }

            //definere quality parameter
            System.Drawing.Imaging.EncoderParameter myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, pJpegQuality);
            // Returns null if no JPEG encoder is installed.
            System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo = LMImageUtils.GetEncoderInfo("image/jpeg");
            System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

            //sætter parameteret
            myEncoderParameters.Param[0] = myEncoderParameter;

            //opret directory hvis ej eksisterende
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(pTargetFilename)));

            //gemmer billedet som en jpeg med quality settings
            pImage.Save(pTargetFilename, myImageCodecInfo, myEncoderParameters);
        }

        /// <summary>
        /// Finder encoderinfoobjektet som knytter sig til aangivne image-format
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int i;
            System.Drawing.Imaging.ImageCodecInfo[] encoders;

            //undersøger alle encodere
            encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

            //finder rigtig encoder
            for (i = 0; i <= encoders.Length - 1; i++)
            {
                if (encoders[i].MimeType == mimeType)
                {
                    return encoders[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Load Image (JPEG / PNG / GIF / ANY IMAGE FORMAT) FROM URL
        /// </summary>
        public static System.Drawing.Bitmap LoadBitmapFromUri(Uri pUri)
        {
            System.Net.HttpWebRequest oWebRequest;
            System.Net.HttpWebResponse oWebResponse;
            System.Drawing.Bitmap oImage = null;

            oWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(pUri.AbsoluteUri);
            // The response is fetched before the try, so an HTTP error status throws WebException
            // here and nothing needs closing yet.
            oWebResponse = (System.Net.HttpWebResponse)oWebRequest.GetResponse();

            try
            {
                // This is set after GetResponse has already been called.
                oWebRequest.AllowWriteStreamBuffering = true;


                using (System.IO.Stream stream = oWebResponse.GetResponseStream())
                {
                    if (stream != null)
                    {
                        // The bitmap keeps reading its stream, so it gets a copy that stays open.
                        System.IO.MemoryStream loCopy = new System.IO.MemoryStream();
                        stream.CopyTo(loCopy);
                        oImage = new System.Drawing.Bitmap(loCopy);
                    }
                }
            }
            finally
            {
                oWebResponse.Close();
            }

            if (oImage != null)
            {
                // Images at most 10 px wide or high are discarded and null is returned, so callers
                // must handle null.
                if (oImage.Width <= 10 | oImage.Height <= 10)
                {
                    oImage.Dispose();
                    oImage = null;
                }
            }

            return oImage;
        }
    }
}
