using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalleVo.Extenters;

namespace ZalleVo
{
    /// <summary>
    /// Udfylder EDI segmenter, som mangler i outputtet fra eksportfunktionen - Genegisk funktionalitet
    /// </summary>
    public class LMEDIUtility
    {
        private bool gResult;

        /// <summary>
        /// Går alle rækkergennem, og kontrollere om der mangler UNZ segmenter og anden brugbar indpakning, som manger i længden
        /// og ender med at være irgarende EDI, som hverken irsappen eller irconnect kan åbne 
        /// </summary>
        public string[] ParseArray(string[] pArray)
        {
            return Validate(pArray);
        }

        /// <summary>
        /// true hvis ok, false hvis ikke ok
        /// </summary>
        public bool GetResult
        {
            get
            {
                return gResult;
            }
        }

        public void ParseFile(string pInputFilename)
        {
            //Arrays er nemme at processere
            string[] ledi = LPFunctions.LoadFileToStringArray(pInputFilename, Encoding.GetEncoding(1252));

            string[] resultat = Validate(ledi);
            LPFunctions.SaveStringArray2Disk(pInputFilename, resultat, Encoding.GetEncoding(1252));
        }

        /// <summary>
        /// Validerer en EDI og fikser den, så den er validering (ganske kraftigt)
        /// </summary>
        private string[] Validate(string[] pInput)
        {
            // Reset first, so a thrown validation error or an untouched pass leaves GetResult
            // false.
            gResult = false;
            int i = 0;
            int loUNACnt = 0;
            int loUNHCount = 0;

            List<string> loOutput = new List<string>();

            foreach (string loRow in pInput)
            {
                if (loRow.StartsWith("UNA"))
                {
                    loUNACnt = loUNACnt + 1;
                }
                if (loRow.StartsWith("UNH"))
                {
                    loUNHCount = loUNHCount + 1;
                }
            }
            // The non-short-circuit & still evaluates both sides, but both are plain counts.
            if (loUNACnt > 1 & loUNHCount > 1)
            {
                for (i = 0; i <= pInput.Length - 1; i++)
                {
                    string loline = pInput[i];
                    string loSeg = loline.Left(3);


                    switch (loSeg)
                    {
                        // All existing UNZ lines and empty lines are dropped. One UNZ is appended
                        // after the loop, so the output ends with exactly one trailer.
                        case "UNZ":
                            {
                                break;
                            }

                        case "":
                            {
                                break;
                            }

                        case "UNA":
                        case "UNB":
                            {
                                // Keeps only the first UNA and UNB, and only while fewer than two
                                // lines are collected. Later duplicates are dropped, so many
                                // interchanges merge into one envelope.
                                if (loOutput.Count < 2)
                                {
                                    loOutput.Add(loline);
                                }
                                break;
                            }

                        default:

                            loOutput.Add(loline);
                            break;
                    }
                }

                //fix en evt manglende UNZ

                string[] loUNBElements = loOutput[1].Split("+".ToCharArray());
                // The UNZ count is the number of UNH lines in the input. Example: 3 UNH lines give
                // UNZ+3+<ref>'.
                loOutput.Add(string.Format("UNZ+{0}+{1}'", loUNHCount, loUNBElements[5].TrimEnd('\'')));

                //Nu skal vi kontrollere output
                if (loOutput[0].StartsWith("UNA") & loOutput[1].StartsWith("UNB") & loOutput[loOutput.Count - 1].StartsWith("UNZ"))
                {
                    int nEdiMes = 0;
                    int nEdiMesSlut = 0;
                    foreach (string loRow in loOutput)
                    {
                        if (loRow.StartsWith("UNH"))
                        {
                            nEdiMes = nEdiMes + 1;
                        }
                        if (loRow.StartsWith("UNT"))
                        {
                            nEdiMesSlut = nEdiMesSlut + 1;
                        }
                    }

                    // The output is only accepted when it holds at least one message and every UNH
                    // has a matching UNT.
                    if (nEdiMes > 0 && nEdiMes == nEdiMesSlut)
                    {
                        //Validering er ok
                        gResult = true;
                        return loOutput.ToArray();
                    }
                    else
                    {
                        throw new Exception("Validering af behandlet fil fejlede. Antal UNH segmenter=0 eller antal UNH segmenter <> antal UNT segmenter");
                    }
                }
                else
                {
                    throw new Exception("Validering af behandlet fil fejlede. Første segment <> UNA eller andet segment <> UNB eller sidste segment <> UNZ");
                }
            }
            else
            {
                return pInput;
            }
        }
    }
}
