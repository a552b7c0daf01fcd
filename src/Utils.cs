/*
 * Gathers helpers for an aggregate and asphalt lab program. It does sieve-mass arithmetic and the
 * fineness modulus over the three-block Fdata layout, and mix-type limit checks that return a
 * message string or flag. It loads, parses and saves TestData as XML in a company/test folder
 * tree, packs a fixed-order byte record for a web upload, checks text-file CRC lines, and offers
 * WPF helpers for the logo, numeric text entry and dispatcher pumping. SaveTestData depends on
 * GetPath to pick, sanitize and de-duplicate the file name and to recycle the old file when that
 * name changes. GetTd, OpenXml and ParseFile are the paths by which a TestData is read back in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using Microsoft.VisualBasic.FileIO;
using PdfSharp.Pdf;
using DordeVan;
using Properties = DordeVan.Properties;

namespace DordeVan
{
    /// <summary>
    /// Instance helper holding the limit tables, file locations and the last upload reply; every
    /// method reads these fields and none of them change after construction except gResult.
    /// </summary>
    class Utils
    {
        #region Global Defines
        /// <summary>
        /// Sieve sizes from largest to smallest; each value is the row index of that sieve, and END
        /// (29) is both the sieve count and the stride between the three mass blocks in Fdata.
        /// </summary>
        public enum SVMM
        {
            s125 = 0,
            s100,
            s90_0,
            s75_0,
            s63_0,
            s50_0,
            s37_5,
            s25_0,
            s19_0,
            s16_0,
            s12_5,
            s9_50,
            s6_30,
            s4_75,//13
            s3_35,
            s2_36,//15
            s2_00,
            s1_180,//17
            s0_850,
            s0_600,
            s0_425,
            s0_300,
            s0_250,
            s0_180,
            s0_150,
            s0_106,
            s0_088,
            s0_075,//27
            s0_053,
            END,//29
        }

        /// <summary>
        /// Tolerance limits read only by Table609_1Tolerance, compared against the absolute value
        /// of the deviation; a deviation equal to the limit still passes.
        /// </summary>
        private readonly decimal s12_5ILimit = 8.0M;//4.5-11.0//AashtoT27 3.2.6.2.2 Category B
        private readonly decimal s4_75ILimit = 8.0M;//Table 2, AASHTO T 27
        private readonly decimal s2_36ILimit = 8.0M;//Table 2, AASHTO T 27
        private readonly decimal s1_180ILimit = 8.0M;//Table 2, AASHTO T 27
        private readonly decimal s0_075ILimit = 2.5M;//0.5-4.5

        /// <summary>
        /// Millimetre labels, parallel to SVMM and Svin: entry i names sieve SVMM i, so all three
        /// must keep the same 29-entry order.
        /// </summary>
        public readonly string[] Svmm = {"125","100","90.0","75.0","63.0","50.0","37.5","25.0","19.0","16.0","12.5",
        "9.50","6.30","4.75","3.35","2.36","2.00","1.180","0.850","0.600","0.425","0.300",
        "0.250","0.180","0.150","0.106","0.088","0.075","0.053"};
        /// <summary>
        /// Inch or number labels for the same 29 sieves, joined with Svmm by GetSieveStr.
        /// </summary>
        readonly string[] Svin = {"5\"","4\"","3\u00BD\"","3\"","2\u00BD\"","2\"","1\u00BD\"","1\"","\u00BE\"","\u215D\"","\u00BD\"",
        "\u215C\"","\u00BC\"","#4","#6","#8","#10","#16","#20","#30","#40","#50",
        "#60","#80","#100","#140","#170","#200","#270"};

        #endregion

        /// <summary>
        /// Holds the reply string from the last SaveCloudAsync upload; it is overwritten on each
        /// upload.
        /// </summary>
        private string gResult = "";

        /// <summary>
        /// Bit mask over SVMM indexes; FinenessModulus computes a value only when every bit in this
        /// mask is also set in the caller's sieve check boxes.
        /// </summary>
        private readonly uint FineNessCkbx = 0x12AA940; // the sieves FinenessModulus sums, 37.5 mm to 0.150 mm

        /// <summary>
        /// The three file locations all sit in the configured AppDir, so CreateDirectories must run
        /// before they are written.
        /// </summary>
        private readonly string logoPath = Path.Combine(Properties.Settings1.Default.AppDir, "CoLogo.jpg");
        private readonly string prevLogo = Path.Combine(Properties.Settings1.Default.AppDir, "PrevCoLogo.jpg");
        private readonly string ScaleList = Path.Combine(Properties.Settings1.Default.AppDir, "KnownScales.jpg");

        /// <summary>
        /// Passed as the application id argument of UploadByteArrayAsync.
        /// </summary>
        private const int CloudAppId = 0; //application id at the upload service

        /// <summary>
        /// VTM targets per mix type; Table610_3Vtm accepts a value within VtmRange on either side,
        /// so 4.0 becomes the band 3-5.
        /// </summary>
        private readonly decimal VtmLimitS475A = 5M;//5.0% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VtmLimitS9_5B = 4M;//4.0% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VtmLimitS9_5C = 4M;//4.0% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VtmLimitS9_5D = 4M;//4.0% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VtmLimitI19_0C = 4M;//4.0% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VtmLimitB25_0C = 4M;//4.0% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VtmRange = 1M;

        /// <summary>
        /// VMA minimums per mix type for Table610_3Vma; a value equal to the minimum passes.
        /// </summary>
        private readonly decimal VmaLimitS4_75A = 16M;//Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VmaLimitS9_5B= 16M;//Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VmaLimitS9_5C= 15.5M;//Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VmaLimitS9_5D= 15.5M;//Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VmaLimitI9_0C= 13.5M;//Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VmaLimitB25_0C= 12.5M;//Table 3, Requirements for Asphalt Concrete Mixtures

        /// <summary>
        /// VFA lower bounds, paired with the upper bounds below to form the inclusive band
        /// Table610_3Vfa checks.
        /// </summary>
        private readonly decimal VfaLimitS4_75ALow = 65M;//65% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitS9_5BLow = 70M;//70% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitS9_5CLow = 65M;//65% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitS9_5DLow = 65M;//65% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitI9_0CLow= 65M;//65% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitB25_0CLow= 65M;//65% Table 3, Requirements for Asphalt Concrete Mixtures
         
        private readonly decimal VfaLimitS4_75AHi = 80M;//80% Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitS9_5BHi = 80M;//80 Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitS9_5CHi = 78M;//78 Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitS9_5DHi = 78M;//78 Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitI9_0CHi = 78M;//78 Table 3, Requirements for Asphalt Concrete Mixtures
        private readonly decimal VfaLimitB25_0CHi = 78M;//78 Table 3, Requirements for Asphalt Concrete Mixtures

        /// <summary>
        /// Gmm at Nini bases; Table610_3GmmNini adds 2 before comparing, so 91.5 allows up to 93.5.
        /// </summary>
        private readonly decimal GmmNiniS4_75A = 91.5M;//91.5 % Table 3
        private readonly decimal GmmNiniS9_5B = 91.5M;//91.5 % Table 3
        private readonly decimal GmmNiniS9_5C = 90.5M;//90.5 % Table 3
        private readonly decimal GmmNiniS9_5D = 90.0M;//90.0 % Table 3
        private readonly decimal GmmNiniI9_0C = 90.5M;//90.5 % Table 3
        private readonly decimal GmmNiniB25_0C= 90.5M;//90.5 % Table 3

        /// <summary>
        /// Inclusive VMA bands for SP and SMA mix types, used by Table610_3Vma when none of the
        /// fixed mix types match.
        /// </summary>
        private readonly decimal SP250Low = 11.5M;//11.5 Table 6
        private readonly decimal SP250High = 14.0M;//14.0 Table 6
        private readonly decimal SP190Low = 12.5M;//12.5 Table 6
        private readonly decimal SP190High = 15.0M;//15.0 Table 6
        private readonly decimal SP125Low = 13.5M;//13.5 Table 6
        private readonly decimal SP125High = 16.0M;//16.0 Table 6
        private readonly decimal SP095Low = 15.5M;//15.5 Table 6
        private readonly decimal SP095High = 17.0M;//17.0 Table 6
        private readonly decimal SP048Low = 15.5M;//15.5 Table 6
        private readonly decimal SP048High = 18.0M;//18.0 Table 6
        private readonly decimal SMALow = 16.5M;//16.5 Table 6
        private readonly decimal SMAHigh = 19.0M;//19.0 Table 6

        /// <summary>
        /// Win32 imports used only by IsInternetConnected; InternetAttemptConnect returns zero on
        /// success, matching ERROR_SUCCESS.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern int InternetAttemptConnect(uint res);
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetConnectedState(out int flags, int reserved);

        /// <summary>
        /// Returns the total mass of the specified sieve row
        /// </summary>
        /// <param name="i">SVMM</param>
        /// <param name="td"></param>
        /// <returns></returns>
        private decimal GetTotalMass(int i, TestData td)
        {
            // Fdata holds four leading values, then three blocks of 29 sieve masses; sieve 13
            // (4.75 mm) reads Fdata 17, 46 and 75 and returns their sum.
            i += 4; //the first index of D-0, because the data is stored as an array [All of D-0][All of D-1][All of D-2]
            return  (decimal)td.Fdata[i] + (decimal)td.Fdata[i + 29] + (decimal)td.Fdata[i + 58];
        }
        //T27.3.5.1 page 11
        public decimal CalPerRetT27(decimal mass, TestData td)
        {
            // Idata[8] picks which base mass to divide by: 1 selects Fdata[0], any other value
            // selects Fdata[1]. A zero base returns 0 so no division by zero occurs; for example
            // mass 250 over base 1000 gives 25 percent.
            float den = (td.Idata[8] == 1) ? td.Fdata[0] : td.Fdata[1];
            if (den == 0)
            {
                return 0;
            }
            mass /= (decimal)den; //T27 3.5.1.1
            mass *= 100.0M; //T 27 3.5.1.2
            return mass;
        }
        #region Table 610-3 limits
        /// <summary>
        /// Normalizes a mix type by removing spaces and upper-casing it, so " s 9.5b " becomes
        /// "S9.5B"; null becomes an empty string. The Table610 methods compare with case-sensitive
        /// Contains, so callers pass strings through this first.
        /// </summary>
        public string CorrectType(string m)
        {
            if (m == null)
            {
                return "";
            }
            m = m.Replace(" ", "");
            m = m.Trim();
            m = m.ToUpper();
            return m;
        }
        /// <summary>
        /// Fills the target and limit slots of fa for mix type m, starting from shared defaults and
        /// overriding per type. The first matching Contains wins, so the else-if order matters when
        /// one name holds another.
        /// </summary>
        public void TargetsLimits(string m, ref float[] fa)
        {
            fa[(int)TestData.RESULTS.VTM] = 5;
            fa[(int)TestData.RESULTS.VTM2] = 5;
            fa[(int)TestData.RESULTS.VTM3] = 4;
            fa[(int)TestData.RESULTS.VTM4] = 4;
            fa[(int)TestData.RESULTS.VTM5] = 1.5F; //3M Lab
            fa[(int)TestData.RESULTS.VTM6] = 0.3F; //MI999.2 QC
            fa[(int)TestData.RESULTS.VTM8] = 1.0F;
            fa[(int)TestData.RESULTS.VTM10] = 0.4F;
            fa[(int)TestData.RESULTS.VMA] = 4;
            fa[(int)TestData.RESULTS.VFA] = 1;
            fa[(int)TestData.RESULTS.MIN_VFA] = 65;
            fa[(int)TestData.RESULTS.MAX_VFA] = 78;
            // S4.75A also replaces the VMA target with 5, unlike the other types, which keep 4.
            if (m.Contains("S4.75A"))
            {
                fa[(int)TestData.RESULTS.VMA_MIN] = 16; //low 
                fa[(int)TestData.RESULTS.VMA] = 5; //target
                fa[(int)TestData.RESULTS.MAX_VFA] = 80;
            }
            else if (m.Contains("S9.5B"))
            {
                fa[(int)TestData.RESULTS.VMA_MIN] = 16;
                fa[(int)TestData.RESULTS.MIN_VFA] = 70;
                fa[(int)TestData.RESULTS.MAX_VFA] = 80;
            }
            else if (m.Contains("S9.5C"))
            {
                fa[(int)TestData.RESULTS.VMA_MIN] = 15.5F;
            }
            else if (m.Contains("S9.5D"))
            {
                fa[(int)TestData.RESULTS.VMA_MIN] = 15.5F;
            }
            else if (m.Contains("I19.0C"))
            {
                fa[(int)TestData.RESULTS.VMA_MIN] = 13.5F;
            }
            else if (m.Contains("B25.0C"))
            {
                fa[(int)TestData.RESULTS.VMA_MIN] = 12.5F;
            }
            else
            {
                // For an unrecognized mix type the type-dependent slots are set to -1 and the
                // method returns early, so VTM7 and VTM9 never get the values computed below.
                fa[(int)TestData.RESULTS.VMA_MIN] = fa[(int)TestData.RESULTS.VMA] = fa[(int)TestData.RESULTS.MIN_VFA] = fa[(int)TestData.RESULTS.MAX_VFA] =
                fa[(int)TestData.RESULTS.VTM7] = fa[(int)TestData.RESULTS.VTM9] = -1;
                return;
            }
            // VTM9 is half the VFA band width: S9.5B gives (70 + 80) / 2 - 70 = 5, and the default
            // band 65-78 gives 71.5 - 65 = 6.5.
            fa[(int)TestData.RESULTS.VTM9] = (fa[(int)TestData.RESULTS.MIN_VFA] + fa[(int)TestData.RESULTS.MAX_VFA]) / 2F - fa[(int)TestData.RESULTS.MIN_VFA];
            fa[(int)TestData.RESULTS.VTM7] = 0;
        }
        /// <summary>
        /// Returns an empty string when v passes or the mix type is unknown, otherwise the message
        /// text; the caller cannot tell those two empty cases apart.
        /// </summary>
        public string Table610_3GmmNini(string m, decimal v)
        {
            string s = "";
            decimal limit = -1;
            if (m.Contains("S4.75A"))
            {
                limit = GmmNiniS4_75A;
            }
            else if (m.Contains("S9.5B"))
            {
                limit = GmmNiniS9_5B;
            }
            else if (m.Contains("S9.5C"))
            {
                limit = GmmNiniS9_5C;
            }
            else if (m.Contains("S9.5D"))
            {
                limit = GmmNiniS9_5D;
            }
            else if (m.Contains("I19.0C"))
            {
                limit = GmmNiniI9_0C;
            }
            else if (m.Contains("B25.0C"))
            {
                limit = GmmNiniB25_0C;
            }
            else
            {
                return s;
            }
            // The stored base plus 2 is the allowed maximum: for S9.5D, 90.0 becomes 92.0, so 92.0
            // passes and 92.1 yields the message.
            limit += 2;
            if (v <= limit)
            {
                s = "";
            }
            else
            {
                s = "Should be less than or equal to " + limit.ToString(); ;
            }
            return s;
        }
        /// <summary>
        /// Checks VFA against an inclusive low-high band for the mix type; an unknown type returns
        /// an empty string as if it passed.
        /// </summary>
        public string Table610_3Vfa(string m, decimal v)
        {
            string s = "";
            decimal limitHi = -1;
            decimal limitLow = -1;
            if (m.Contains("S4.75A"))
            {
                limitHi = VfaLimitS4_75AHi;
                limitLow = VfaLimitS4_75ALow;
            }
            else if (m.Contains("S9.5B"))
            {
                limitHi = VfaLimitS9_5BHi;
                limitLow = VfaLimitS9_5BLow;
            }
            else if (m.Contains("S9.5C"))
            {
                limitHi = VfaLimitS9_5CHi;
                limitLow = VfaLimitS9_5CLow;
            }
            else if (m.Contains("S9.5D"))
            {
                limitHi = VfaLimitS9_5DHi;
                limitLow = VfaLimitS9_5DLow;
            }
            else if (m.Contains("I19.0C"))
            {
                limitHi = VfaLimitI9_0CHi;
                limitLow = VfaLimitI9_0CLow;
            }
            else if (m.Contains("B25.0C"))
            {
                limitHi = VfaLimitB25_0CHi;
                limitLow = VfaLimitB25_0CLow;
            }
            else
            {
                return s;
            }
            // Both ends are inclusive: for S9.5C the band is 65-78, so 78 passes and 78.1 returns
            // "VFA should be 65-78".
            if (v > limitHi || v < limitLow)
            {
                s = "VFA should be " + limitLow.ToString() + "-" + limitHi.ToString();
            }
            else
            {
                s = "";
            }

            return s;
        }
        /// <summary>
        /// Checks VMA. The six fixed mix types use a single minimum; otherwise the SP and SMA names
        /// select an inclusive band; any other type returns an empty string.
        /// </summary>
        public string Table610_3Vma(string m, decimal v)
        {
            decimal limitMin = -1;
            if (m.Contains("S4.75A"))    
            {
                limitMin = VmaLimitS4_75A;
            }
            else if (m.Contains("S9.5B"))
            {
                limitMin = VmaLimitS9_5B;
            }
            else if (m.Contains("S9.5C"))
            {
                limitMin = VmaLimitS9_5C;
            }
            else if (m.Contains("S9.5D"))
            {
                limitMin = VmaLimitS9_5D;
            }
            else if (m.Contains("I19.0C"))
            {
                limitMin = VmaLimitI9_0C;
            }
            else if (m.Contains("B25.0C"))
            {
                limitMin = VmaLimitB25_0C;
            }
            else
            {
                // Reached only when none of the fixed types matched; SMA is tested last, so a name
                // holding both an SP code and SMA uses the SP band.
                decimal low, hi;
                if (m.Contains("SP250"))
                {
                    low = SP250Low;
                    hi = SP250High;
                }
                else if (m.Contains("SP190"))
                {
                    low = SP190Low;
                    hi = SP190High;
                }
                else if (m.Contains("SP125"))
                {
                    low = SP125Low;
                    hi = SP125High;
                }
                else if (m.Contains("SP095"))
                {
                    low = SP095Low;
                    hi = SP095High;
                }
                else if (m.Contains("SP048"))
                {
                    low = SP048Low;
                    hi = SP048High;
                }
                else if (m.Contains("SMA"))
                {
                    low = SMALow;
                    hi = SMAHigh;
                }
                else
                {
                    return "";
                }
                if (v > hi || v < low)
                {
                   return "VMA should be " + low.ToString() + "-" + hi.ToString();
                }
                return "";
            }
            // Fixed types have no upper bound: for I19.0C, 13.4 fails and any value from 13.5
            // upward passes.
            if (v < limitMin)
            {
                return "VMA should be greater than or equal to " + limitMin.ToString();
            }
            return "";
        }

        /// <summary>
        /// Unlike the other Table610 checks, this one normalizes m itself and returns true when the
        /// value is out of range, setting s to the message; an unknown type returns false with an
        /// empty s.
        /// </summary>
        public bool Table610_3Vtm(string m, decimal v, out string s)
        {
            s = "";
            m = CorrectType(m);
            decimal limit = -1;
            if (m.Contains("S4.75A"))
            {
                limit = VtmLimitS475A;
            }
            else if (m.Contains("S9.5B"))
            {
                limit = VtmLimitS9_5B;
            }
            else if (m.Contains("S9.5C"))
            {
                limit = VtmLimitS9_5C;
            }
            else if (m.Contains("S9.5D"))
            {
                limit = VtmLimitS9_5D;
            }
            else if (m.Contains("I19.0C"))
            {
                limit = VtmLimitI19_0C;
            }
            else if (m.Contains("B25.0C"))
            {
                limit = VtmLimitB25_0C;
            }
            else
            {
                return false;
            }
            bool b;
            // Allowed band is limit ± VtmRange inclusive: for S4.75A (limit 5), 6.0 passes and 6.1
            // fails with "VTM should be 4-6".
            decimal dif = Math.Abs(v - limit);
            if (dif <= VtmRange)
            {
                s = "";
                b = false;
            }
            else
            {
                s = "VTM should be " + (limit - VtmRange).ToString() + "-" + (limit + VtmRange).ToString(); 
                b = true;
            }
            return b;
        }
        /// <summary>
        /// Checks the value against the tolerance limit of the specified sieve
        /// </summary>
        /// <param name="mixType"></param>
        /// <param name="sieveIndex"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Table609_1Tolerance(string mixType, int sieveIndex, decimal value)
        {
            // Returns true when value is within tolerance for this sieve or the sieve has no limit
            // for this mix type; the sign of value is ignored.
            mixType = CorrectType(mixType);
            decimal limit = 1000; //return value over the limit
            value = Math.Abs(value);
            
            bool isP57 = mixType.Contains("P-57");
            bool is4_75A = mixType.Contains("S4.75A");
            string mmSize = "";
            int x = -1;
            char c;
            // Finds the first digit or dot in the mix type, collects the run of digits and dots
            // after it, and finds the letter just before it; "S9.5B" gives x = 1, mmSize "9.5", c
            // 'S' and mm 9.5.
            for (int i = 0; i < mixType.Length; i++)
            {
                c = mixType[i];
                if (c == '.' || char.IsDigit(c))
                {
                    x = i;
                    break;
                }
            }
            // The x >= 0 test makes this loop and the next skip entirely when no digit or dot was
            // found, leaving mmSize empty.
            for (int i = x; i >= 0 && i < mixType.Length; i++)
            {
                c = mixType[i];
                if (c != '.' && !char.IsDigit(c))
                {
                    break;
                }
                mmSize += c;
            }
            c = '\0';
            for (int i = x; i >= 0; i--)
            {
                if (char.IsLetter(mixType[i]))
                {
                    c = mixType[i];
                    break;
                }
            }
            // TryParse leaves mm at 0 when mmSize is empty or not a valid number.
            _ = decimal.TryParse(mmSize, out decimal mm); //get the max aggregate size
            
            switch (sieveIndex)
            {
                #region Tolerance Limits
                // Sieve indexes are SVMM values; 12.5 mm and 4.75 mm are limited only for P-57
                // mixes and pass for every other type.
                case 10:  //12.5
                    if (isP57)
                    {
                        limit = s12_5ILimit;
                    }
                    else
                    {
                        return true;
                    }
                    break;
                case 13: // 4.75 mm
                    if (isP57)
                    {
                        limit = s4_75ILimit;
                    }
                    else
                    {
                        return true;
                    }
                    break;
                // 2.36 mm and 0.075 mm are limited for every mix type, while 1.18 mm is limited
                // only for S4.75A.
                case 15: // 2.36 mm
                    limit = s2_36ILimit;
                    break;
                case 17: // 1.18 mm (#16)
                    if (is4_75A)
                    {
                        limit = s1_180ILimit;
                    }
                    else
                    {
                        return true;
                    }
                    break;
                case 27: // 0.075 mm (#200)
                    limit = s0_075ILimit;
                    break;
                #endregion
                default: return true;
            }
            return value <= limit;
        }
        #endregion
        /// <summary>
        /// Converts the summed mass on one sieve row into a percent of the base mass via
        /// CalPerRetT27; used when the rows already hold cumulative masses.
        /// </summary>
        private decimal GetPerRetCum(int i, TestData td)
        {
            decimal mass = GetTotalMass(i, td); //get total mass in cell
            return CalPerRetT27(mass, td);  // return cumulative percent
        }

        /// <summary>
        /// Adds masses from sieveIndexes[start] onward until it reaches the sieve end, then
        /// advances start past it and adds the slice to the running initialMass, so each call
        /// continues where the previous one stopped. Entries in sieveIndexes are Fdata offsets, so
        /// subtracting 4 yields the SVMM index. If end is not found, it returns 0 and leaves start
        /// and initialMass unchanged.
        /// </summary>
        private decimal GetCumMassPerRet(ref int start, int end,ref decimal initialMass, TestData td, List<int> sieveIndexes)
        { // calc app percent; iniT27 3.5.1.2
            decimal appMass = 0;
            for (int j = start; j < sieveIndexes.Count; j++)
            {
                int i = sieveIndexes[j] - 4;
                appMass += GetTotalMass(i, td);
                if (i == end)
                {
                    start = j + 1;
                    initialMass += appMass; //T27 3.5.1.3
                    return CalPerRetT27(initialMass, td);
                }
            }
            return 0;
        }

        //AASTHO T 27-21
        //Fineness Modulus: sum of the cumulative percent retained on the 150-μm (No. 100), 300-μm (No. 50), 600-μm (No. 30), 1.18-mm (No. 16), 2.36-mm (No. 8), 4.75-mm (No. 4), 9.5-mm (3/8 in.), 19.0-mm (3/4 in.), 37.5-mm (1 1/2 in.) and, when used, 75-mm (3 in.) sieves, divided by 100.
        public decimal FinenessModulus(TestData td, uint SieveCheckBoxes, bool isCumulative, List<int> sieveIndexes)
        {
            decimal fm = 0; //Fineness Modulus
            // Without every required sieve selected, the result stays 0.
            if ((SieveCheckBoxes & FineNessCkbx) == FineNessCkbx)
            {
                if (isCumulative)
                {
                   // 75 mm is the optional sieve; its bit is tested on its own and added only when
                   // selected.
                   if((SieveCheckBoxes & (1 << (int)SVMM.s75_0)) != 0) //75.0mm, 3in
                   {
                        fm += GetPerRetCum((int)SVMM.s75_0, td);
                    }
                    // Each term is already a cumulative percent retained, so the sum is direct; a
                    // total of 275 gives a modulus of 2.75.
                    fm += GetPerRetCum((int)SVMM.s37_5, td);
                    fm += GetPerRetCum((int)SVMM.s19_0, td);
                    fm += GetPerRetCum((int)SVMM.s9_50, td);
                    fm += GetPerRetCum((int)SVMM.s4_75, td);
                    fm += GetPerRetCum((int)SVMM.s2_36, td);
                    fm += GetPerRetCum((int)SVMM.s1_180, td);
                    fm += GetPerRetCum((int)SVMM.s0_600, td);
                    fm += GetPerRetCum((int)SVMM.s0_300, td);
                    fm += GetPerRetCum((int)SVMM.s0_150, td);
                }
                else//AggCombinedGrad 3.5.1.3
                {
                    // start and initialMass carry state between the calls below, so these calls
                    // must stay in descending sieve order, matching the order of sieveIndexes.
                    int start = 0; 
                    decimal initialMass = 0.0M;
                    if ((SieveCheckBoxes & (1 << (int)SVMM.s75_0)) != 0) //75.0mm, 3in
                    {
                        fm += GetCumMassPerRet(ref start, (int)SVMM.s75_0, ref initialMass, td, sieveIndexes);
                    }
                    fm += GetCumMassPerRet(ref start, (int)SVMM.s37_5, ref initialMass, td, sieveIndexes);
                    fm += GetCumMassPerRet(ref start, (int)SVMM.s19_0, ref initialMass, td, sieveIndexes);
                    fm += GetCumMassPerRet(ref start, (int)SVMM.s9_50, ref initialMass, td, sieveIndexes);
                    fm += GetCumMassPerRet(ref start, (int)SVMM.s4_75, ref initialMass, td, sieveIndexes);
                    fm += GetCumMassPerRet(ref start, (int)SVMM.s2_36, ref initialMass, td, sieveIndexes);
                    fm += GetCumMassPerRet(ref start, (int)SVMM.s1_180, ref initialMass, td, sieveIndexes);
                    fm += GetCumMassPerRet(ref start, (int)SVMM.s0_600, ref initialMass, td, sieveIndexes);
                    fm += GetCumMassPerRet(ref start, (int)SVMM.s0_300, ref initialMass, td, sieveIndexes);
                    fm += GetCumMassPerRet(ref start, (int)SVMM.s0_150, ref initialMass, td, sieveIndexes);
                }
                // Dividing by 100 turns the summed percentages into the modulus, for example 312.0
                // into 3.12.
                fm /= 100.0M;
            }
            return fm;
        }

        /// <summary>
        /// Returns true only when WinINet reports a connected state and the connection attempt
        /// returns ERROR_SUCCESS.
        /// </summary>
        public bool IsInternetConnected()
        {
            int state = 0;
            if (!InternetGetConnectedState(out state, 0))
            {
                //no connection
                return false;
            }
            else if (InternetAttemptConnect(0) != ERROR_SUCCESS)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts to ASCII, keeps at most max bytes and appends a zero terminator, so each result
        /// is 1 to max + 1 bytes long; an empty string gives the single byte 0. Characters outside
        /// ASCII are encoded as '?'.
        /// </summary>
        byte[] GetBytesNull(string s, int max)
        {
            s = s.Trim();
            List<byte> b = new List<byte>();
            if (s != null && s.Length > 0)
            {
                byte[] sb = Encoding.ASCII.GetBytes(s);
                if (sb.Length > max)
                {
                    byte[] msb = new byte[max];
                    Array.Copy(sb, msb, max);
                    b.AddRange(msb);
                }
                else
                {
                    b.AddRange(sb);
                }
            }
            b.Add(0);
            return b.ToArray();
        }
        /// <summary>
        /// Reads only the TEST_TYPE entry from a saved XML file; a missing, unreadable or
        /// non-TestData file returns -1 because every exception is caught and the placeholder
        /// object is kept.
        /// </summary>
        public int GetTdTestType(string path)
        {
            TestData td = new(0);
            td.Idata[(int)TestData.INDATAS.TEST_TYPE] = -1;
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(TestData));
                object obj = null;
                using (Stream reader = new FileStream(path, FileMode.Open))
                {
                    // Call the Deserialize method to restore the object's state.
                    obj = deserializer.Deserialize(reader);
                    if (obj != null)
                    {
                        td = (TestData)obj;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is discarded; the -1 placeholder set above is the failure signal.
                e.ToString();
            }
            return td.Idata[(int)TestData.INDATAS.TEST_TYPE];
        }
        /// <summary>
        /// Deserializes a TestData from XML and grows its arrays to the current enum sizes; on any
        /// failure it returns a new TestData(0) whose TEST_TYPE is -1.
        /// </summary>
        public TestData GetTd(string path)
        {
            TestData td = new(0);
            td.Idata[(int)TestData.INDATAS.TEST_TYPE] = -1;
            try
            {

                XmlSerializer deserializer = new XmlSerializer(typeof(TestData));
                object obj = null;
                using (Stream reader = new FileStream(path, FileMode.Open))
                {
                    // Call the Deserialize method to restore the object's state.
                    obj = deserializer.Deserialize(reader);
                    if (obj != null)
                    {
                        td = (TestData)obj;
                    }
                    // Files written with shorter arrays are padded here, so indexes up to each
                    // enum's END can be used safely after loading.
                    ResizeTestData(ref td);
                }

            }
            catch (Exception e)
            {
                e.ToString();
            }
            return td;
        }

        /// <summary>
        /// Shows an open dialog filtered to the named test. path is set only when the chosen file's
        /// TEST_TYPE matches type; on a mismatch the loaded data is still returned with an empty
        /// path, so callers check path rather than td.
        /// </summary>
        public TestData OpenXml(int type, out string path)
        {
            path = "";
            TestData td = new(0);
            td.Idata[(int)TestData.INDATAS.TEST_TYPE] = -1;
            string selection;
            switch ((TESTS)type)
            {
                case TESTS.T27:
                    selection = "T 27";
                    break;
                case TESTS.T30:
                    selection = "T 30";
                    break;
                case TESTS.T166:
                    selection = "T 166";
                    break;
                case TESTS.T209:
                    selection = "T 209";
                    break;
                case TESTS.T255:
                    selection = "T 255";
                    break;
                case TESTS.T269:
                    selection = "T 269";
                    break;
                case TESTS.T308:
                    selection = "T 308";
                    break;
                case TESTS.T329:
                    selection = "T 329";
                    break;
                case TESTS.D2041:
                    selection = "D 2041";
                    break;
                case TESTS.D2726:
                    selection = "D 2726";
                    break;
                case TESTS.D6752:
                    selection = "D 6752";
                    break;
                case TESTS.QAQC:
                    selection = "QAQC";
                    break;
                // Any type not listed, such as QCMA or the mixture test, falls back to the T 331
                // label.
                default:
                    selection = "T 331";
                    break;
            }
            // Create OpenFileDialog 
            OpenFileDialog dlg = new()
            {
                Title = "I2 EMMA - Select a " + selection + "  Project",
                InitialDirectory = Properties.Settings1.Default.AppDir,
                FileName = selection.Replace(" ", String.Empty) + "*.xml",
                Multiselect = false
            };
            // ShowDialog returns a nullable bool, so the comparison with true also treats a
            // dismissed dialog as no selection.
            if (dlg.ShowDialog() == true)
            {
                // Open document
                if (dlg.FileName.ToLower().EndsWith(".xml"))
                {
                    td = GetTd(dlg.FileName);
                    // Because TEST_TYPE is -1 after a failed load, a file that could not be read
                    // never matches and path stays empty.
                    if (type == td.Idata[(int)TestData.INDATAS.TEST_TYPE])
                    {
                        path = dlg.FileName;
                    }
                }
            }
            return td;
        }

        /// <summary>
        /// Grows the array to size when it is shorter and never shrinks it; Array.Resize copies the
        /// old items and leaves the new slots at their default value.
        /// </summary>
        void ResizeArray<T>(ref T[] array, int size)
        {
            if (array.Length < size)
            {
                Array.Resize(ref array, size);
            }
        }
        public void ResizeTestData(ref TestData td)
        {
            ResizeArray(ref td.DtData, (int)TestData.DATE_DATA.END);
            ResizeArray(ref td.Fdata, (int)TestData.RESULTS.END);
            ResizeArray(ref td.Idata, (int)TestData.INDATAS.END);
            int startSpot = td.Sdata.Length;
            ResizeArray(ref td.Sdata, (int)TestData.STRINGS.END);
            // Array.Resize fills new string slots with null, so they are set to "" here; for
            // example, a 20-entry Sdata grown to 25 gets entries 20 to 24 emptied.
            for (int i = startSpot; i < (int)TestData.STRINGS.END; i++)
            {
                td.Sdata[i] = "";
            }
        }
        //read from test file 
        public TestData ParseFile(string[] fa, string path, ref TabControl tc, ref Button b, ref Button Skip)
        {
            // The first line's second tab field holds the report title, whose test code sets the
            // type; every later line is a "key<tab>value" pair matched without regard to case or
            // outer spaces.
            TestData td = new(GetTestTypeFromString(fa[0].Split('\t')[1], out _));
            for (int i = 1; i < fa.Length; i++)
            {
                string[] ssa = fa[i].Split('\t');
                if (ssa.Length > 1)
                {
                    // Unknown keys are ignored; on a failed numeric or date parse, TryParse stores
                    // zero or the default date in the target slot.
                    switch (ssa[0].Trim().ToLower())
                    {
                        case "wsid":
                            _ = int.TryParse(ssa[1], out td.Idata[(int)TestData.INDATAS.WSID]);
                            break;
                        case "% voids":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.PERCENT_VOIDS]);
                            break;
                        case "% water":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.PERCENT_H2O]);
                            break;
                        case "company information":
                            // GetInfoString also consumes the following continuation lines and
                            // moves i to the last one, so the for loop resumes on the next key.
                            td.Sdata[(int)TestData.STRINGS.COMPANY_INFO] = GetInfoString(fa, ref i);
                            break;
                        case "customer information":
                         td.customer.Sdata[0] = GetInfoString(fa, ref i);
                            break;
                        case "container type":
                            td.Sdata[(int)TestData.STRINGS.TEST_CONTAINER_TYPE] = ssa[1];
                            break;
                        case "diameter":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.SAM_DIA]);
                            break;
                        case "bag type":
                            _ = int.TryParse(ssa[1], out td.Idata[(int)TestData.INDATAS.BAG_TYPE]);
                            break;
                        case "density":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.DENSITY]);
                            break;
                        case "gm":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.GM]);
                            break;
                        case "gmm":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.GM]);
                            break;
                        case "gmb":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.GM]);
                            break;
                        case "lab number":
                            td.Sdata[(int)TestData.STRINGS.TEST_LAB_NUMBER] = ssa[1];
                            break;
                        case "mass a":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_A]);
                            break;
                        case "mass b":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_B]);
                            break;
                        case "mass c":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_C]);
                            break;
                        case "mass d":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_D]);
                            break;
                        case "mass d1":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_D1]);
                            break;
                        case "mass d2":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_D2]);
                            break;
                        case "mass d3":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_D3]);
                            break;
                        case "mass e":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_E]);
                            break;
                        case "mass e1":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_E1]);
                            break;
                        case "mass e2":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_E2]);
                            break;
                        case "mass f":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.MASS_F]);
                            break;
                        case "method":
                            td.Sdata[(int)TestData.STRINGS.METHOD] = ssa[1];
                            break;
                        case "mix type":
                            td.Sdata[(int)TestData.STRINGS.MIX_TYPE] = ssa[1];
                            break;
                        case "number of samples":
                            _ = int.TryParse(ssa[1], out td.Idata[(int)TestData.INDATAS.NUMBER_OF_SAMPLES]);
                            break;
                        case "proj id":
                            td.Sdata[(int)TestData.STRINGS.JOB_ID] = ssa[1];
                            break;
                        case "source":
                            td.Sdata[(int)TestData.STRINGS.AGG_SOURCE] = ssa[1];
                            break;
                        case "sampled by":
                            td.Sdata[(int)TestData.STRINGS.SAMPLED_BY] = ssa[1];
                            break;
                        case "sample date":
                            _ = DateTime.TryParse(ssa[1], out td.DtData[(int)TestData.DATE_DATA.SAMPLE_DATE]);
                            break;
                        case "sample number":
                            td.Sdata[(int)TestData.STRINGS.SAMPLE_NUMBER] = ssa[1];
                            break;
                        case "sample size":
                            td.Sdata[(int)TestData.STRINGS.NO_ID_STRING] = ssa[1];
                            break;
                        case "tab index":
                            _ = int.TryParse(ssa[1], out td.Idata[(int)TestData.INDATAS.TAB_SAVE_COUNT]);
                            break;
                        case "technician":
                            td.Sdata[(int)TestData.STRINGS.TECH_NAME] = ssa[1];
                            break;
                        case "test date":
                            _ = DateTime.TryParse(ssa[1], out td.DtData[(int)TestData.DATE_DATA.TEST_DATE]);
                            break;
                        case "test type":
                            _ = int.TryParse(ssa[1], out td.Idata[(int)TestData.INDATAS.TEST_TYPE]);
                            break;
                        case "thickness":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.THICKNESS]);
                            break;
                        case "percent water":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.PERCENT_H2O]);
                            break;
                        case "water temperature":
                            _ = float.TryParse(ssa[1], out td.Fdata[(int)TestData.RESULTS.WATER_TEMP_C]);
                            break;
                        case "corfactinoven":
                            _ = int.TryParse(ssa[1], out td.Idata[(int)TestData.INDATAS.OVEN_FACTOR]);
                            break;
                        default:
                            break;
                    }
                }
            } // for each line
            // The saved tab index restores the wizard step; the last tab shows FINISHED, and Skip
            // is hidden on the first and last tabs.
            tc.SelectedIndex = td.Idata[(int)TestData.INDATAS.TAB_SAVE_COUNT];//back to current tab
            b.Content = td.Idata[(int)TestData.INDATAS.TAB_SAVE_COUNT] == tc.Items.Count - 1 ? "FINISHED" : "Guided Mode";
            Skip.Visibility = td.Idata[(int)TestData.INDATAS.TAB_SAVE_COUNT] == tc.Items.Count - 1 || td.Idata[(int)TestData.INDATAS.TAB_SAVE_COUNT] == 0
                ? Visibility.Collapsed : Visibility.Visible;

            // Records where the file came from so a later save can reuse or replace that path.
            td.Sdata[(int)TestData.STRINGS.TEST_PATH] = path;
            return td;
        }



        /// <summary>
        /// Builds a fixed-decimals format of d zeros after the point and rounds half away from
        /// zero: Rf(2.345, 2) gives "2.35" and Rf(2.5, 1) gives "2.5".
        /// </summary>
        public string Rf(decimal f, int d)
        {
            string dStr = "0.";
            for (int i = 0; i < d; i++)
            {
                dStr += "0";
            }
            return Math.Round(f, d, MidpointRounding.AwayFromZero).ToString(dStr);
        }


        /// <summary>
        /// Same as Rf, but negative inputs, such as the -1 written by TargetsLimits, become an
        /// empty string so unused limits show blank.
        /// </summary>
        public string Rfb(decimal f, int d)
        {
            if(f < 0)
            {
                return "";
            }
            string dStr = "0.";
            for (int i = 0; i < d; i++)
            {
                dStr += "0";
            }
            return Math.Round(f, d, MidpointRounding.AwayFromZero).ToString(dStr);
        }

        /// <summary>
        /// Called with the typed text; a true return rejects that input. Signs are never inserted
        /// as typed: '+' and '-' edit the leading minus directly and move the caret to stay on the
        /// same character.
        /// </summary>
        public static bool TextBoxFloat_PreviewTextInput(object sender,string txt)
        {
            TextBox txtBx = (TextBox)sender;
            int locationOfChar = txtBx.SelectionStart;
            switch (txt[0])
            {
                case '.':
                    if (txtBx.Text.Contains('.'))
                    {
                        // A second decimal point is rejected.
                        return true; //can only have 1 decimal place
                    }
                    break;
                // '+' removes a leading minus if present and is itself always rejected.
                case '+':
                    if (txtBx.Text.StartsWith('-')) //remove - sign
                    {
                        txtBx.Text = txtBx.Text.Substring(1);
                        if (locationOfChar > 0)
                        {
                            txtBx.SelectionStart = locationOfChar -1;
                        }
                    }
                    return true;
                // When a minus exists anywhere, a typed '-' removes it only if it is leading;
                // either way the key is rejected.
                case '-':
                    if (txtBx.Text.Contains('-')) //remove - sign
                    {
                        if (txtBx.Text[0] == '-')
                        {
                            txtBx.Text = txtBx.Text.Substring(1);
                            if (locationOfChar > 0)
                            {
                                txtBx.SelectionStart = locationOfChar - 1;
                            }
                        }
                        return true;
                    }
                    else if (locationOfChar == 0)
                    {
                        // At the start of the text the typed '-' is accepted as ordinary input.
                        return false;
                    }
                    // Elsewhere the minus is put in front of the text and the caret is shifted
                    // right by one to stay beside the same digit.
                    txtBx.Text = '-' + txtBx.Text;
                    txtBx.SelectionStart = locationOfChar + 1;
                    return true;
            }

            // Any other text is rejected when it holds a character other than a digit, a dot or a
            // minus.
            Regex regex = new(@"[^0-9.-]+");
            return regex.IsMatch(txt);
        }

        /// <summary>
        /// Computes GSE from masses A, B, D1 and D2 together with MAX_PER_H2O and WATER_BASE, and
        /// stores it in Fdata.
        /// </summary>
        void CalculateGSE(TestData td)
        {
            float Al = td.Fdata[(int)TestData.RESULTS.MASS_A];
            float CeSsd = td.Fdata[(int)TestData.RESULTS.MASS_B];
            float B = td.Fdata[(int)TestData.RESULTS.MASS_D1];
            float Bsd = td.Fdata[(int)TestData.RESULTS.MASS_D2];
            float a = CeSsd - Al + Bsd - B;//HMA 4
            float j = td.Fdata[(int)TestData.RESULTS.MAX_PER_H2O];//None of these are plot points; Max % water
            float k = td.Fdata[(int)TestData.RESULTS.WATER_BASE];

            // When a, j or k is zero, GSE is stored as 0; for example a = 50, j = 5, k = 10 gives
            // 95 / (2 - 0.5) = 63.33.
            if ((a != 0) && (k != 0) && (j != 0))
            {
                td.Fdata[(int)TestData.RESULTS.GSE] = (100 - j) / ((100 / a) - (j / k)); // EQ 16-100(R21)/(100/R14-R21/R15)
            }
            else
            {
                td.Fdata[(int)TestData.RESULTS.GSE] = 0;
            }
        }

        void CalculateGsb(TestData td)
        {
            float a = td.Fdata[(int)TestData.RESULTS.GSE];
            float j = 0;
            float k = 0;
            if (j != 0)
            {
                td.Fdata[(int)TestData.RESULTS.GSB] = (a * k) / j;//EQ 17 (R19 * R22)/R16
            }
            else
            { 
                td.Fdata[(int)TestData.RESULTS.GSB] = 0;
            }
        }

        /// <summary>
        /// Adds the entries whose bit i is set in ck, each first rounded to one decimal, then
        /// always adds the last entry unrounded; fa {10.04, 20.06, 0.123} with ck 1 and dec 2 gives
        /// 10.0 + 0.123, shown as "10.12".
        /// </summary>
        public string Gs(decimal[] fa, uint ck, int dec)
        {
            decimal gsb = 0;
            for (int i = 0; i < fa.Length - 1; i++)
            {
                if ((ck & (1 << i)) != 0)
                {
                    gsb += Math.Round(fa[i], 1, MidpointRounding.AwayFromZero);
                }
            }
            gsb += fa[fa.Length - 1];
            return Rf(gsb, dec);
        }

        /// <summary>
        /// Same sum as the masked overload but with every entry except the last included.
        /// </summary>
        public string Gs(decimal[] fa, int dec)
        {
            decimal gsb = 0;
            for (int i = 0; i < fa.Length - 1; i++)
            {
                gsb += Math.Round(fa[i], 1, MidpointRounding.AwayFromZero); //T239 5.3.1.2 round to nearest 1/10 precision
            }
            gsb += fa[fa.Length - 1];
            return Rf(gsb, dec);
        }

        /// <summary>
        /// Index 13 gives "4.75mm (#4)"; i must be 0 to 28 to stay inside both label arrays.
        /// </summary>
        public string GetSieveStr(int i)
        {
            return Svmm[i] + "mm (" + Svin[i] + ')';
        }

        /// <summary>
        /// baseIndex is a raw Fdata offset (sieve index + 4), and the same slot in each of the
        /// three 29-entry blocks is summed.
        /// </summary>
        public decimal GetSumSieves(float[] Fdata,int baseIndex)
        {
            return (decimal)Fdata[baseIndex] + (decimal)Fdata[baseIndex + 29] + (decimal)Fdata[baseIndex + 58];
        }

        /// <summary>
        /// Saves td as XML, computing a new path when none is stored or when checkForDuplicates is
        /// set. GetPath may rewrite JOB_ID through ref, so td is changed by saving. Returns false
        /// when no path could be made or the write fails.
        /// </summary>
        public bool SaveTestData(ref TestData td, bool checkForDuplicates)
        {
            string comment = "";
            bool isProject = false;
            // A TEST_TYPE with no TESTS name is filed as T331, matching the default branch below.
            string testStr = Enum.GetName(typeof(TESTS),td.Idata[(int)TestData.INDATAS.TEST_TYPE]);
            if(testStr == null)
            {
                testStr = "T331"; //assume a mixture test
            }
            // comment becomes the test folder name under the company folder; isProject makes
            // GetPath use the PN- prefix instead of SN-.
            switch ((TESTS)td.Idata[(int)TestData.INDATAS.TEST_TYPE])
            {
                case TESTS.T27:
                    comment = "AASHTO T 27";
                    break;
                case TESTS.T30:
                    comment = "AASHTO T 30";
                    break;
                case TESTS.T166:
                    comment = "AASHTO T 166";
                    break;
                case TESTS.T209:
                    comment = "AASHTO T 209";
                    break;
                case TESTS.T255:
                    comment = "AASHTO T 255";
                    break;
                case TESTS.T269:
                    comment = "AASHTO T 269";
                    isProject = true;
                    break;
                case TESTS.T308:
                    comment = "AASHTO T 308";
                    break;
                case TESTS.T329:
                    comment = "AASHTO T 329";
                    break;
                case TESTS.D6752:
                    comment = "ASTM D6752";
                    break;
                case TESTS.D2041:
                    comment = "ASTM D2041";
                    break;
                case TESTS.D2726:
                   comment = "ASTM D2726";
                    break;
                case TESTS.QAQC:
                    isProject = true;
                    comment = "QA QC";
                    break;
                default:
                    comment = "AASHTO T 331";
                    break;
            }
            if ((td.Sdata[(int)TestData.STRINGS.TEST_PATH] == null || td.Sdata[(int)TestData.STRINGS.TEST_PATH].Length == 0) || checkForDuplicates)
            {
                td.Sdata[(int)TestData.STRINGS.TEST_PATH] = GetPath(td.customer.Sdata[0], ref td.Sdata[(int)TestData.STRINGS.JOB_ID],
                    td.Sdata[(int)TestData.STRINGS.SAMPLE_NUMBER],
                    testStr, checkForDuplicates, td.Sdata[(int)TestData.STRINGS.TEST_PATH], isProject, comment);
            }

            // An empty path means GetPath could not create the folder, and nothing is saved.
            if (td.Sdata[(int)TestData.STRINGS.TEST_PATH].Length == 0)
            {
                return false;
            }
            // The last three characters are replaced by "xml", so an older ".txt" path is saved as
            // ".xml" and a path from GetPath stays the same.
            string path = td.Sdata[(int)TestData.STRINGS.TEST_PATH].Substring(0, td.Sdata[(int)TestData.STRINGS.TEST_PATH].Length - 3) + "xml";
            XmlSerializer writer = new XmlSerializer(typeof(TestData));
            StringWriter ss = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = true
            };
            using XmlWriter sw = XmlWriter.Create(ss, settings);
            // Serialization runs outside the try, so only failures of the file write are turned
            // into a false return.
            writer.Serialize(sw, td);
            try
            {
                File.WriteAllText(path, ss.ToString());
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs an empty delegate at Background priority, so the dispatcher first handles pending
        /// work of higher priority, such as input and rendering. It does nothing when there is no
        /// current Application, and exceptions are ignored.
        /// </summary>
        public static void DoEvents()
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the UI responsive during a wait by pumping the dispatcher repeatedly until the
        /// delay task finishes; a delay of zero or less pumps once.
        /// </summary>
        public static void DoEvents(int delayMs)
        {
            DoEvents();
            if (delayMs > 0)
            {
                Task delay = Task.Delay(delayMs).ContinueWith((_) => { });
                while (!delay.IsCompleted)
                {
                    DoEvents();
                }
            }
        }

        /// <summary>
        /// Packs td into one byte record in a fixed order: flags and ids, five date slots, company
        /// lines, strings, a 400-byte numeric area, then a customer block. The reader relies on
        /// this order and on each string ending in a zero byte. The upload reply is kept in
        /// gResult.
        /// </summary>
        public async Task SaveCloudAsync(TestData td)
        {
            List<byte> bytes = new();
            //Is Data Deleted
            bytes.AddRange(BitConverter.GetBytes(td.IsDeleted));
            // These four ints are stored first and are skipped later in the numeric area.
            bytes.AddRange(BitConverter.GetBytes(td.Idata[(int)TestData.INDATAS.WSID])); //4 bytes
            bytes.AddRange(BitConverter.GetBytes(td.Idata[(int)TestData.INDATAS.TEST_LAB_NUMBER])); //4 bytes
            bytes.AddRange(BitConverter.GetBytes(td.Idata[(int)TestData.INDATAS.MAX_AGGREGATE_SIZE])); //4 bytes
            bytes.AddRange(BitConverter.GetBytes(td.Idata[(int)TestData.INDATAS.TEST_TYPE])); //4 bytes

            int i;
            //Date Time data
            for (i = 0; i < td.DtData.Length; i++)
            {
                // Each date is stored as its 8-byte Ticks; fewer than five dates are padded with
                // DateTime.MinValue so five slots are always written.
                bytes.AddRange(BitConverter.GetBytes(td.DtData[i].Ticks));  //8 bytes each
            }
            //fill the remaining space so everything else starts on the correct byte
            for (; i < 5; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(DateTime.MinValue.Ticks));  //8 bytes each
            }

            //Company Name 10 lines
            string[] sa = td.Sdata[0].Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            int min = sa.Length > 10 ? 10 : sa.Length;
            for (i = 0; i < min; i++)
            {
                bytes.AddRange(GetBytesNull(sa[i], 255));  //up to 255 bytes each
            }
            //fill the remaining space so everything else starts on the correct byte
            for (; i < 10; i++)
            {
                bytes.Add(0); //empty string fillers each add 1 byte
            }

            //Strings 1 - 10
            min = 11; 
            // Writes each string from TECH_NAME up to, but not including, TEST_PATH, each capped
            // at 100 bytes plus its terminator.
            for (i = (int)TestData.STRINGS.TECH_NAME; i < (int)TestData.STRINGS.TEST_PATH; i++)
            {
                bytes.AddRange(GetBytesNull(td.Sdata[i], 100));  //up to 100 bytes each
            }
            //fill the remaining space so everything else starts on the correct byte
            for (; i < min; i++)
            {
                bytes.Add(0); //empty string fillers each add 1 byte
            }
            // total counts the numeric bytes written; ints go first, then floats, four bytes each.
            int total = 0;
            //Fill with data that will fit in the remaining space (no more than 400 bytes)
            for (i = 0; i < (int)TestData.INDATAS.END; i++)
            {
                if (i == (int)TestData.INDATAS.WSID || i == (int)TestData.INDATAS.TEST_LAB_NUMBER || i == (int)TestData.INDATAS.MAX_AGGREGATE_SIZE
                    || i == (int)TestData.INDATAS.TEST_TYPE)
                {
                    continue; //we have already stored those
                }
                bytes.AddRange(BitConverter.GetBytes(td.Idata[i]));
                total += 4;
                // The int loop stops once total passes 400; the float loop below then adds
                // nothing.
                if (total > 400)
                {
                    break;
                }
            }
            for (i = 0; i < (int)TestData.RESULTS.END; i++)
            {
                // Floats are added only while total is below 400.
                if (total >= 400)
                {
                    break;
                }
                bytes.AddRange(BitConverter.GetBytes(td.Fdata[i])); //4 bytes each
                total += 4;
            }
            //fill the remaining space so everything else starts on the correct byte
            for (i = total; i < 400; i++)
            {
                bytes.Add(0); //empty string fillers each add 1 byte
            }

            //Now do the Customer data which we will display on the certificates if present
            bytes.AddRange(BitConverter.GetBytes(td.customer.IsDeleted)); //is deleted if 1 we delete it from the server

            // WSID and the lab number are written again so the customer block can be matched to
            // its test record.
            bytes.AddRange(BitConverter.GetBytes(td.Idata[(int)TestData.INDATAS.WSID])); //4
            bytes.AddRange(BitConverter.GetBytes(td.Idata[(int)TestData.INDATAS.TEST_LAB_NUMBER])); //4

            //SO WE CAN VERIFY THAT IT IS A MATCH
            //fill with the same data
            sa = td.customer.Sdata[0].Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // The customer block keeps at most eight non-empty lines and pads the rest with zero
            // bytes, as the company block does.
            min = sa.Length > 8 ? 8 : sa.Length;
            for (i = 0; i < min; i++)
            {
                bytes.AddRange(GetBytesNull(sa[i], 255));  //up to 255 bytes each
            }
            //fill the remaining space so everything else starts on the correct byte
            for (; i < 8; i++)
            {
                bytes.Add(0); //empty string fillers each add 1 byte
            }
            gResult = await new WismgWebService().UploadByteArrayAsync(bytes.ToArray(), CloudAppId, Properties.Settings1.Default.Password, Properties.Settings1.Default.Username);
        }

        /// <summary>
        /// Returns false only when the last line is a CRC line whose text differs from the one
        /// computed over the other lines; files without a CRC line return true.
        /// </summary>
        public bool CheckCRC(string[] sa)
        {
            // The prefix test ignores case, but the comparison below is exact, so the line must
            // read "CRC=", a tab, then uppercase hex.
            if (sa[sa.Length - 1].ToLower().StartsWith("crc="))
            {
                List<string> ls = new List<string>(sa);
                ls.RemoveAt(ls.Count - 1); //remove crc line
                StringBuilder sb = new StringBuilder();
                foreach (var line in ls)
                {
                    // Lines are joined with no separators before hashing, so the checksum covers
                    // the line contents but not the line breaks.
                    sb.Append(line);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                string crc = GetCheckSum(bytes);
                if (crc != sa[sa.Length - 1])
                {
                    return false;//file is corrupt
                }
            }
            return true;
        }
        /// <summary>
        /// Table-driven CRC with the reflected 0xEDB88320 polynomial, starting from all ones; the
        /// register after the last byte is written in uppercase hex without leading zeros.
        /// </summary>
        private string GetCheckSum(byte[] ba)
        {
            // The 256-entry table is rebuilt on each call.
            uint[] crc_tab32 = new uint[256];
            initCRCtable32(ref crc_tab32, 0xEDB88320);
            uint crc;
            crc = 0xFFFFFFFF;
            for (int i = 0; i < ba.Length; i++)
            {
                crc = crc_tab32[(crc ^ ba[i]) & 0xFF] ^ (crc >> 8);
            }
            return "CRC=" + "\t" + crc.ToString("X");
        }

        /// <summary>
        /// For each byte value, shifts right eight times and XORs in the polynomial whenever the
        /// bit shifted out is 1.
        /// </summary>
        private void initCRCtable32(ref uint[] crc_tab32, uint CRC_32_POLY)
        {
            for (uint i = 0; i < 256; i++)
            {
                uint crcTable = i;
                for (int j = 0; j < 8; j++)
                    if ((crcTable & 1) == 1)
                        crcTable = CRC_32_POLY ^ (crcTable >> 1);
                    else
                        crcTable = crcTable >> 1;
                crc_tab32[i] = crcTable;
            }
        }

        /// <summary>
        /// Takes the first line of a multi-line info block as a folder-safe name; a first line of
        /// exactly one character becomes "Unknown".
        /// </summary>
        private string GetInfoName(string companyInfo)
        {
            string[] strings = companyInfo.Split('\n');
            if (strings[0].Length == 1) //dont add empty project and customer names
            {
                strings[0] = "Unknown";
            }
            return RemoveIllegalChars(strings[0].Trim());
        }

        /// <summary>
        /// True when any part that GetPath builds into the file name would differ: the project id,
        /// an empty stored job id, the customer name or the sample number.
        /// </summary>
        public bool CheckIfPathChanged(string p1, string ci, string sn, TestData td)
        {
            string c1 = GetInfoName(ci);
            string c2 = GetInfoName(td.customer.Sdata[0]);
            return !p1.Equals(td.Sdata[(int)TestData.STRINGS.JOB_ID])
                || td.Sdata[(int)TestData.STRINGS.JOB_ID].Length == 0 ||
                !c1.Equals(c2) ||
                !sn.Equals(td.Sdata[(int)TestData.STRINGS.SAMPLE_NUMBER]);
        }


        /// <summary>
        /// Builds "Test cust id date.pdf" in the folder of p, or in AppDir when p has no directory,
        /// writes the full path back into p and returns only the file name.
        /// </summary>
        public string GetTestPdfFileName(ref string p, string cust, string id, string Test)
        {
            string path = Path.GetDirectoryName(p);
            if (path == null)
            {
                path = Properties.Settings1.Default.AppDir; 
            }
            string filename = RemoveIllegalChars(Test + " " + cust.Trim() + " " + id.Trim() + " " + GetDate() + ".pdf");
            p = Path.Combine(path, filename);
            return filename;
        }

        private string GetDate()
        {
            // Month abbreviation, year and hour.minute, with dots rather than colons so the time
            // remains readable after RemoveIllegalChars.
            return DateTime.Now.ToString("MMM yyyy HH.mm");
        }

        /// <summary>
        /// Replaces each character that Windows forbids in a file name, path separators included,
        /// with '-'; "A/B" becomes "A-B". It is applied to single names only, never to whole paths.
        /// </summary>
        public string RemoveIllegalChars(string path)
        {
            var invalids = Path.GetInvalidFileNameChars();
            return invalids.Aggregate(path, (current, c) => current.Replace(c.ToString(), "-"));
        }
        /// <summary>
        /// Gets the full path to the file.  it MUST be .xml
        /// </summary>
        /// <param name="CustInfo"></param>
        /// <param name="ProjID"></param>
        /// <param name="samNo"></param>
        /// <param name="test"></param>
        /// <param name="CheckForDuplicates"></param>
        /// <param name="testPath"></param>
        /// <returns></returns>
        public string GetPath(string CustInfo, ref string ProjID, string samNo, string test, bool CheckForDuplicates,string testPath, bool isProject, string testFolder)
        {
            // An empty project id becomes "No Project ID", and ids and sample numbers are cut to
            // 50 characters before cleaning; the cleaned id is written back through ProjID.
            if (ProjID.Length == 0)
            {
                ProjID = "No Project ID";
            }
            else if (ProjID.Length > 50)
            {
                ProjID = ProjID[..50];
            }
            if (samNo.Length > 50)
            {
                samNo = samNo[..50];
            }
            samNo = RemoveIllegalChars(samNo);
            string id = ProjID = RemoveIllegalChars(ProjID);
            test = RemoveIllegalChars(test);
            // The sample number is added with PN- for project tests or SN- otherwise: test "T27",
            // id "Road 5", sample "12" gives "T27 Road 5 SN-12.xml".
            if (samNo.Length > 0)
            {
                if (isProject)
                {
                    id += " PN-" + samNo; //project number
                }
                else
                {
                    id += " SN-" + samNo;
                }
            }
            // Files go under AppDir, then the company name from the first info line (at most 50
            // characters), then the test folder name.
            string CompanyName = GetInfoName(CustInfo);
            string ending = id;
            string newPath = "";
            if (CompanyName.Length > 50)
            {
                CompanyName = CompanyName[..50];
            }
            string dPath = Path.Combine(Properties.Settings1.Default.AppDir, CompanyName, testFolder);
            if (CreateDirectory(dPath))
            {
                int count = 1;

                if (ending.Length == 0)
                {
                    ending = "(1)";
                }
                newPath = Path.Combine(dPath, test + ' ' + ending + ".xml");
                // " (2)", " (3)" and so on are added until a free name, or the test's own, is found.
                if (CheckForDuplicates)
                {
                    // A file found at the test's own current path does not count as a duplicate,
                    // so saving again keeps the same name; a second distinct test becomes "T27
                    // Road 5 SN-12 (2).xml".
                    while (File.Exists(newPath) && !newPath.Equals(testPath))
                    {
                        count++;
                        if (id.Length == 0)
                        {
                            ending = "(" + count.ToString() + ")";
                        }
                        else
                        {
                            ending = id + " (" + count.ToString() + ")";
                        }
                        newPath = Path.Combine(dPath, test + ' ' + ending + ".xml");
                    }
                }
            }
            else
            {
                // newPath stays empty here, which makes SaveTestData return false and stops the
                // old file from being recycled below.
                _ = MessageBox.Show("Unable to Create Project Directory!\n\n" + dPath + "\n\nData has NOT been saved.", "Create Directory Error!");
            }

            // When the name has changed, the previous file is moved to the Recycle Bin, so
            // renaming a test moves its data instead of leaving a copy.
            if (testPath != null && testPath.Length > 0 && newPath.Length > 0 && !testPath.Equals(newPath) && File.Exists(testPath))
            {
                //moves old projectID.txt to the Recycle Bin
                FileSystem.DeleteFile(testPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
            return newPath;
        }

        /// <summary>
        /// Returns true when the folder already exists or is created, intermediate folders
        /// included; any failure shows a message box and returns false.
        /// </summary>
        public bool CreateDirectory(string path)
        {
            bool ret = true;
            try
            {
                if (Directory.Exists(path))
                {
                    return true;
                }
                DirectoryInfo di = Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                e.ToString();
                _ = MessageBox.Show("Unable to Create Directory: " + path, "Create Directory Error!");
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Reads the scale names as text lines; a missing, unreadable or empty file is replaced by
        /// a default list, which is also written to disk.
        /// </summary>
        public string[] GetScaleList()
        {
            CreateDirectories();
            string[] sa;
            try
            {
                sa = File.ReadAllLines(ScaleList);
            }
            catch
            {
                sa = new string[] { };
            }
            if (sa.Length < 1)
            {
                sa = new string[]
                {
                    "You can add new scales here as long as the firmware keeps them sequential and is aware of them.",
                    "Ohaus",
                    "A & D",
                };
                File.WriteAllLines(ScaleList, sa);
            }
            return sa;
        }

        /// <summary>
        /// 0 based
        /// </summary>
        /// <param name="ComboBoxScaleIndx"></param>
        /// <returns></returns>
        public int GetScaleCode(int ComboBoxScaleIndx)
        {
            // Combo index 0 maps to Ohaus. Any result outside Ohaus to end - 1 falls back to
            // Ohaus.
            int scale = ComboBoxScaleIndx + (int)ScaleModels.Ohaus;
            if (scale < (int)ScaleModels.Ohaus || scale >= (int)ScaleModels.end)
            {
                scale = (int)ScaleModels.Ohaus;
            }
            return scale;
        }
        /// <summary>
        /// Returns the file's bytes with res true, or an empty array with res false after a message
        /// when the file does not exist; read errors on an existing file are not caught.
        /// </summary>
        public byte[] GetFirmware(string path, out bool res)
        {
            res = false;
            byte[]? ba = Array.Empty<byte>();
            if (File.Exists(path))
            {
                ba = File.ReadAllBytes(path);
                res = true;
            }
            else
            {
                _ = MessageBox.Show("Cannot not find the file\n\n" + path, "File Open Error!");
            }
            return ba;
        }
        /// <summary>
        /// Ensures the folders exist and, when no logo file is present, writes the embedded Logo
        /// resource there. A write failure is only logged, and the path is returned either way.
        /// </summary>
        public string GetLogoPath()
        {
            CreateDirectories();
            if (File.Exists(logoPath))
            {
                return logoPath;
            }
            else // Create the file.
            {
                byte[] ba = Properties.Resources.Logo;
                try
                {
                    using (FileStream f = new(logoPath, FileMode.Create, FileAccess.Write))
                    {
                        f.Write(ba, 0, ba.Length);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception caught in process: {0}", e);
                }
            }
            return logoPath;
        }
        /// <summary>
        /// Loads the logo to be displayed and placed on certificates.
        /// </summary>
        public BitmapImage LoadLogo()
        {
            return GetImage(GetLogoPath());
        }
        /// <summary>
        /// Replaces the logo that is displayed and placed on certificates.
        /// </summary>
        public BitmapImage ChangeLogo(string path)
        {
            // Order matters: the current logo is backed up and removed, the new image is loaded
            // from its source, then the source is copied over logoPath.
            DeleteLogo();
            BitmapImage bmi = GetImage(path);
            CopyLogo(path);
            return bmi;
        }

        /// <summary>
        /// returns a bitmap image from the specified path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private BitmapImage GetImage(string path)
        {
            // OnLoad reads the whole file at EndInit so the file is not left open, and
            // IgnoreImageCache makes a file replaced at the same path load fresh instead of from
            // the cache; ChangeLogo depends on both.
            var uri = new Uri(path);
            BitmapImage bi = new();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bi.UriSource = uri;
            bi.EndInit();
            return bi;
        }

        public bool CheckLogoEquals(string FileName)
        {
            // Case-insensitive, matching Windows path comparison, so picking the current logo file
            // again can be spotted before ChangeLogo deletes it.
            return FileName.ToLower().Equals(logoPath.ToLower());
        }
        public void CopyLogo(string FileName)
        {
            File.Copy(FileName, logoPath, true);
        }
        /// <summary>
        /// Needs an existing logo file, because File.Copy throws when its source is missing; the
        /// copy kept in prevLogo is overwritten each time.
        /// </summary>
        private void DeleteLogo()
        {
            File.Copy(logoPath, prevLogo, true);
            File.Delete(logoPath);
        }

        private void CreateDirectories()
        {
            _ = CreateDirectory(Properties.Settings1.Default.RootDir);
            _ = CreateDirectory(Properties.Settings1.Default.AppDir);
        }
        /// <summary>
        /// Formats v with at least d digits by adding decimals one at a time: d = 3 and v = 3.14159
        /// give "3", then "3.1", then "3.14"; 123.4 with d = 3 stays "123".
        /// </summary>
        public string SigDig(int d, float v)
        {
            int r = 0; //round to zero
            string rdb = Math.Round(v, r, MidpointRounding.AwayFromZero).ToString("0");
            string rd = "0.0";
            int df;
            df = d;
            while (rdb.Length < df)
            {
                r++;
                // From the first added decimal the target length includes the decimal point, plus
                // the minus sign for negative values.
                df = v < 0 ? d + 2 : d + 1; //negative needs the -
                rdb = Math.Round(v, r, MidpointRounding.AwayFromZero).ToString(rd);
                rd += "0";
                // Limits the loop so a value that never reaches the target length still ends.
                if (r > df)
                {
                    break;
                }
            }
            return rdb;
        }
    

        /// <summary>
        /// Writes a multi-line block as a titled first row followed by rows whose key is a single
        /// space, the layout GetInfoString reads back; an empty block becomes the title, a tab and
        /// a space.
        /// </summary>
        private void AddInfoStrings(string s, ref List<string> ls, string title)
        {
            string[] ssa = s.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (ssa == null || ssa.Length < 1)
            {
                ssa = Array.Empty<string>();
                ls.Add(title + '\t' + ' ');
            }
            else
            {
                ls.Add(title + '\t' + ssa[0].Trim());
            }
            for (int i = 1; i < ssa.Length; i++)
            {
                ls.Add(" " + '\t' + ssa[i].Trim());
            }
        }
        /// <summary>
        /// The spaces around each code stop partial matches, so " T 27 " does not match inside "T
        /// 270"; the first match wins, QC MOVING must start the text, and anything else returns 0.
        /// </summary>
        public int GetTestTypeFromString(string s, out string testStr)
        {
            s = s.ToUpper();
            int testType;
            if (s.Contains(" T 27 "))
            {
                testType = (int)TESTS.T27;
            }
            else if (s.Contains(" T 30 "))
            {
                testType = (int)TESTS.T30;
            }
            else if (s.Contains(" T 166 "))
            {
                testType = (int)TESTS.T166;
            }
            else if (s.Contains(" T 209 "))
            {
                testType = (int)TESTS.T209;
            }
            else if (s.Contains(" T 255 "))
            {
                testType = (int)TESTS.T255;
            }
            else if (s.Contains(" T 269 "))
            {
                testType = (int)TESTS.T269;
            }
            else if (s.Contains(" T 308 "))
            {
                testType = (int)TESTS.T308;
            }
            else if (s.Contains(" T 329 "))
            {
                testType = (int)TESTS.T329;
            }
            else if (s.Contains(" D2041 "))
            {
                testType = (int)TESTS.D2041;
            }
            else if (s.Contains(" D2726 "))
            {
                testType = (int)TESTS.D2726;
            }
            else if (s.Contains(" D6752 "))
            {
                testType = (int)TESTS.D6752;
            }
            else if (s.StartsWith("QC MOVING"))
            {
                testType = (int)TESTS.QCMA;
            }
            else if (s.Contains("QA/QC"))
            {
                testType = (int)TESTS.QAQC;
            }
            else
            {
                testType = 0;// 331;
            }
            // testStr is the TESTS member name plus a trailing space, for example "T209 " for a
            // title containing " T 209 ".
            testStr = Enum.GetName(typeof(TESTS), testType) + ' ';
            return testType;
        }

        /// <summary>
        /// Success code compared with the result of InternetAttemptConnect.
        /// </summary>
        int ERROR_SUCCESS = 0;

        /// <summary>
        /// Reads the value on line i, then appends each following line whose key field is blank,
        /// one value per line with '\n'. For lines "company information&lt;tab&gt;L1",
        /// "&lt;tab&gt;L2", "mix type&lt;tab&gt;X" starting at 0, it returns "L1\nL2\n" and leaves
        /// i at 1.
        /// </summary>
        public string GetInfoString(string[] fa, ref int i)
        {
            string s = "";
            string[] ssa;
            ssa = fa[i].Split('\t');
            if (ssa.Length != 0)
            {
                s = ssa[1] + '\n';
            }
            while (++i < fa.Length)
            {
                ssa = fa[i].Split('\t');
                if (ssa[0].Trim().Length != 0)//if preceding string is 0 length then it is more info
                {
                    // i is stepped back so the caller's loop increment lands on this line with a
                    // new key, rather than skipping it.
                    i--;//move back because its next may be a string for something else
                    break;
                }
                else if (ssa.Length > 1)
                {
                    s += ssa[1] + '\n';
                }
            }
            return s;
        }

        /// <summary>
        /// Asks before deleting. Yes sends the file and its .xml sibling to the Recycle Bin,
        /// ignoring failures of either delete; No keeps them; both return true. Cancel returns
        /// false. An empty path returns true without asking.
        /// </summary>
        public bool DeleteFile(string path)
        {
            if (path != null && path.Length > 0)
            {
                MessageBoxResult dr = MessageBox.Show("Do you wish to delete all the data?\r\n\r\nDeleted files are moved to the Recycle Bin.", "Canceling Test",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (dr)
                {
                    case MessageBoxResult.Yes:
                        try
                        {
                            FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                        }
                        catch
                        {

                        }
                        try
                        {
                            // The sibling path is the same path with its last three characters
                            // replaced by "xml", matching how SaveTestData names the XML file.
                            FileSystem.DeleteFile(path[..(path.Length - 3)] + "xml", UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                        }
                        catch
                        {

                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Cancel:
                        return false; //dont cancel
                }
            }
            return true;
        }

        public float RemoveUnwantedChars(string s)
        {
            return 0.0f;
        }
    }
}
