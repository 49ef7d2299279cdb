/*
 * Manages licence activation and a counted trial. A licence key is eight characters from a
 * 30-character alphabet. It is normalised, unscrambled with alphabets that Scramble shuffles from
 * the seeded CRandom, and decoded into a date, and the licence runs one year from that date.
 * IsActivated reads LicenceData.xml, decodes the key and checks expiry. It then compares the
 * stored unlocking key with MergeKeys of the licence key and GetHardwareKey, a 12-character code
 * built from two registry values. The rnd generator and the alphaRand field are shared state:
 * after each stdRandomize, the order of the Scramble calls decides which alphabet each step sees.
 * Trial uses are counted in a fixed-layout binary file in the system directory.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Net;
using System.Management;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;

namespace AddressUKNET
{
	/// <summary>
	/// Summary description for CLicence.
	/// </summary>
	internal class CLicence
	{
        #region Definitions
    /// <summary>
    /// Predefined registry root handles passed as hKey to RegOpenKeyEx; the values are the standard
    /// Windows handles for HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER.
    /// </summary>
    public static class RegHive
    {
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
    }

    /// <summary>
    /// Returns 0 on success and writes the opened key handle to phkResult; a handle opened this way
    /// must be released with RegCloseKey.
    /// </summary>
    [DllImport("Advapi32.dll")]
    private static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out int phkResult);

    [DllImport("Advapi32.dll")]
    private static extern uint RegCloseKey(int hKey);

    /// <summary>
    /// Access-mask bits for RegOpenKeyEx; GetRegKey64 ORs QueryValue with WOW64_64Key or
    /// WOW64_32Key to choose the 64-bit or 32-bit registry view.
    /// </summary>
    public enum RegSAM
    {
        QueryValue = 1,
        SetValue = 2,
        CreateSubKey = 4,
        EnumerateSubKeys = 8,
        Notify = 16,
        CreateLink = 32,
        WOW64_32Key = 512,
        WOW64_64Key = 256,
        WOW64_Res = 768,
        Read = 0x20019,
        Write = 0x20006,
        Execute = 0x20019,
        AllAccess = 0xf003f
    }

    /// <summary>
    /// Fills lpData with the value's text; lpcbData carries the buffer size in bytes in and the
    /// data size out.
    /// </summary>
    [DllImport("advapi32.dll")]
    public static extern int RegQueryValueEx(int hKey, string lpValueName, int lpReserved, ref uint lpType, System.Text.StringBuilder lpData, ref uint lpcbData);

    #endregion
        #region Global data
        /// <summary>
        /// The 30-character key alphabet, which leaves out B, I, O, Q, S and Z because KeyNormalise
        /// maps those to digits. It is static but is only set by the constructor, so the static
        /// KeyNormalise needs some CLicence to have been constructed first.
        /// </summary>
        private static string alphaNorm;
		/// <summary>
		/// The latest permutation made by Scramble; GetChar indexes into it, so GetChar always
		/// reads whichever alphabet Scramble produced last.
		/// </summary>
		private string alphaRand;
		/// <summary>
		/// Shared repeatable generator; each algorithm reseeds it with its own fixed seed before
		/// scrambling, so the same permutations come out on every run.
		/// </summary>
		private CRandom rnd;
        #endregion

        #region Constants
        // number of trial uses allowed. We don't recommend changing this
        private int TRIALCOUNT = 10;
        #endregion

        #region Constructor
        /// <summary>
        /// Resets the static alphaNorm on every construction and starts alphaRand unshuffled until
        /// the first Scramble.
        /// </summary>
        public CLicence()
		{
			alphaNorm = "ACDEFGHJKLMNPRTUVWXY1234567890";
			alphaRand = alphaNorm;
			rnd = new CRandom();
		}
		#endregion

		#region CreateLicenceData
        /// <summary>
        /// Reads the XML file LicenceData.xml and retrieves the information in it
        /// </summary>
        /// <param name="sFolder"></param>
        /// <param name="sLicenceKey"></param>
        /// <param name="sUnlockingKey"></param>
        /// <param name="sProduct"></param>
        /// <param name="sOrganisation"></param>
        /// <param name="sPCName"></param>
        /// <param name="sUserName"></param>
        /// <returns></returns>
		public static bool ReadLicenceData(string sFolder,
             out string sLicenceKey, out string sUnlockingKey, out string sProduct,
             out string sOrganisation, out string sPCName, out string sUserName)
		{
			// Only a LicenceKey element whose raw text is exactly 8 characters makes the result
			// true; the other fields are filled when found and otherwise stay empty.
			bool bResult = false;
			sLicenceKey = "";
			sUnlockingKey = "";
			sProduct = "";
			sOrganisation = "";
            sPCName = "";
            sUserName = "";

			// A blank or missing folder returns false with every output empty.
			if (sFolder == "" || !Directory.Exists(sFolder))
			{
                return false;
			}
			string sContent = "";
			try
			{
                if( !sFolder.EndsWith("\\") ) sFolder+="\\";
				// Any failure to open or read the file also returns false with all outputs empty.
				StreamReader lr = File.OpenText(sFolder + "LicenceData.xml");
				sContent = lr.ReadToEnd();
                lr.Close();
			}
			catch (Exception)
			{
				return false;
			}

			// use less than perfect xml read techniques to get round the differences between versions
			int iStart;
			int iEnd;
			// Values are cut out by plain text search rather than parsed as XML: 12 is the length
			// of "<LicenceKey>", so "<LicenceKey>ABCD1234</LicenceKey>" yields "ABCD1234". Only
			// the first occurrence counts, a tag with attributes or inner spaces is not matched,
			// and entities are not unescaped.
			if ((iStart = sContent.IndexOf("<LicenceKey>")) >= 0)
			{
				if ((iEnd = sContent.IndexOf("</LicenceKey>", iStart + 1)) > 0)
				{
					sLicenceKey = sContent.Substring(iStart + 12, iEnd - iStart - 12);
					// The raw text must be exactly 8 characters, so a key stored as "ABCD-1234" is
					// still returned but the method reports false. DecodeLicence later removes the
					// dash.
					if( sLicenceKey.Length == 8 ) bResult = true;
				}
			}
			if ((iStart = sContent.IndexOf("<UnlockingKey>")) >= 0)
			{
				if ((iEnd = sContent.IndexOf("</UnlockingKey>", iStart + 1)) > 0)
				{
					// 14 is the length of "<UnlockingKey>"; each later offset is likewise the
					// length of its own opening tag.
					sUnlockingKey = sContent.Substring(iStart + 14, iEnd - iStart - 14);
				}
			}
			if ((iStart = sContent.IndexOf("<Product>")) >= 0)
			{
				if ((iEnd = sContent.IndexOf("</Product>", iStart + 1)) > 0)
				{
                    sProduct = sContent.Substring(iStart + 9, iEnd - iStart - 9);
				}
			} 
			if ((iStart = sContent.IndexOf("<Organisation>")) >= 0)
			{
				if ((iEnd = sContent.IndexOf("</Organisation>", iStart + 1)) > 0)
				{
					sOrganisation = sContent.Substring(iStart + 14, iEnd - iStart - 14);
				}
			}
			if ((iStart = sContent.IndexOf("<UserName>")) >= 0)
			{
				if ((iEnd = sContent.IndexOf("</UserName>", iStart + 1)) > 0)
				{
					sUserName = sContent.Substring(iStart + 10, iEnd - iStart - 10);
				}
			}
			if ((iStart = sContent.IndexOf("<Computer>")) >= 0)
			{
				if ((iEnd = sContent.IndexOf("</Computer>", iStart + 1)) > 0)
				{
					sPCName = sContent.Substring(iStart + 10, iEnd - iStart - 10);
				}
			}

			return bResult;
		}

        /// <summary>
        /// Writes the XML file LicenceData.xml with the information
        /// </summary>
        /// <param name="sFolder"></param>
        /// <param name="sLicenceKey"></param>
        /// <param name="sUnlockingKey"></param>
        /// <param name="sProduct"></param>
        /// <param name="sOrganisation"></param>
        /// <param name="sPCName"></param>
        /// <param name="sUserName"></param>
        /// <returns></returns>
		public static bool WriteLicenceData(string sFolder,
            string sLicenceKey, string sUnlockingKey, string sProduct,
            string sOrganisation, string sPCName, string sUserName)
		{
			// Overwrites any existing file. A null folder throws inside the try, so it ends in the
			// message box and a false result like any other write error.
			try
			{
                if (!sFolder.EndsWith("\\")) sFolder += "\\";
                if (!Directory.Exists(sFolder))
                {
                    Directory.CreateDirectory(sFolder);
                }
				XmlTextWriter xLicence = new XmlTextWriter(sFolder + "LicenceData.xml", Encoding.UTF8);
				xLicence.Formatting = Formatting.Indented;
				xLicence.WriteStartDocument();
				xLicence.WriteStartElement("Result");
				// Empty values are left out as elements, so ReadLicenceData returns "" for them;
				// IsActivated relies on this to clear the keys.
				if (sProduct != "") xLicence.WriteElementString("Product", sProduct);
				if (sLicenceKey != "") xLicence.WriteElementString("LicenceKey", sLicenceKey);
				if (sUnlockingKey != "") xLicence.WriteElementString("UnlockingKey", sUnlockingKey);
				if (sOrganisation != "") xLicence.WriteElementString("Organisation", sOrganisation);
				if (sPCName != "") xLicence.WriteElementString("Computer", sPCName);
                if (sUserName != "") xLicence.WriteElementString("UserName", sUserName);
                xLicence.WriteEndElement();
				xLicence.Flush();
				xLicence.Close();
			}
			catch (Exception e)
			{
                // Errors are shown to the user and reported as false; nothing is rethrown.
                MessageBox.Show(e.Message);
				return false;
			}
			return true;
		}

        #endregion
		#region Licence routines
        /// <summary>
        /// Returns:
        /// 0 OK
        /// 1 Licence invalid, nag?
        /// 2 Expired
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
		public int LicenceOK(Address adr)
		{
			// IsActivated result 0 maps to 0 and 2 maps to 3; any other result, including 1, also
			// maps to 0, so the only state callers see besides 0 is expiry.
			int activation = IsActivated( adr.sDataPath);
			if (activation ==0) return 0; // ok
			if( activation ==2) return 3; // expired
			return 0;
		}
        /// <summary>
        /// Evaluates the licence data to see if this is a valid install
        /// checks this machine and whether the licence has expired or not.
        /// </summary>
        /// <param name="sFolder"></param>
        /// <returns>
        /// 0 OK
        /// 1 Error or bad hash
        /// 2 Expired
        /// </returns>
        public int IsActivated(string sFolder ) {
			string sLicenceKey;
			string sClaimCode;
			string sProduct;
			string sOrganisation;
            string sPCName;
            string sUserName;

            // The return value is not needed: an absent key leaves sLicenceKey empty, and a key of
            // the wrong length is rejected by DecodeLicence.
            ReadLicenceData(sFolder, out sLicenceKey, out sClaimCode, out sProduct, out sOrganisation, out sPCName, out sUserName);
			if( sLicenceKey.Length == 0 ) return 1;

            int nYear, nMonth, nDay;
            if (DecodeLicence(sLicenceKey, out nYear, out nMonth, out nDay) != 0) return 1;

            // Days past the anniversary of the decoded date; 0 while the licence is still running.
            int nDaysOverdue = DaysOverdue(nYear, nMonth, nDay);

            // The warning appears for any overdue day, including days inside the grace period that
            // still return 0 below.
            if (nDaysOverdue > 0)
            {
                MessageBox.Show("Your licence to use the Royal Mail data has expired\r\n" +
                    "For renewal contact:\r\n\r\n" +
                    "Arc en Ciel Ltd\r\n1 Sample Street\r\nLONDON AB1 2CD\r\n\r\n" +
                    "Phone: (000) 0000 0000 eMail: info@welravex.com", "Registration",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Past 21 days the licence and unlocking keys are blanked while the other fields are
            // kept, so every later call stops at the empty-key check and returns 1 without this
            // message.
            if (nDaysOverdue > 21) // clear the unlocking key
            {
                WriteLicenceData(sFolder, "", "", sProduct, sOrganisation, sPCName, sUserName);
                return 2;
            }
            // Within the grace period a missing unlocking key still fails.
            if( sClaimCode == "" ) return 1;

			// GetHardwareKey throws NotSupportedException when the registry values cannot be read,
			// and it is not caught here.
			string sHardwareKey = GetHardwareKey();
			// The unlocking key must equal the merged code character for character, case included,
			// because it is not normalised.
			if (MergeKeys(sLicenceKey, sHardwareKey) != sClaimCode)
			{
				return 1;
			}
			return 0;
		}
        /// <summary>
        /// Calculates how many days the current date is after the expiry date.
        /// </summary>
        /// <param name="nLicenceYear"></param>
        /// <param name="nLicenceMonth"></param>
        /// <param name="nLicenceDay"></param>
        /// <returns></returns>
        private int DaysOverdue(int nLicenceYear, int nLicenceMonth, int nLicenceDay)
        {
            int iResult = 0;

            // Expiry falls one year after the decoded date. DateTime.AddYears moves 29 February to
            // 28 February in a non-leap year.
            DateTime d = new DateTime(nLicenceYear, nLicenceMonth, nLicenceDay).AddYears(1);
            DateTime dj = System.DateTime.Now;
            if (dj > d)
            {
                // TimeSpan.Days truncates, so being 23 hours past expiry still counts as 0 days
                // overdue.
                iResult = (dj - d).Days;
            }
            return iResult;
        }
        /// <summary>
        /// Online unlocking is not available; always returns false.
        /// </summary>
        /// <param name="keyLicence"></param>
        /// <param name="keyHardware"></param>
        /// <param name="sUserName"></param>
        /// <param name="keyUnlock"></param>
        /// <returns></returns>
        public static bool GetUnlockKeyOnline(string keyLicence, string keyHardware, string sUserName, out string keyUnlock)
        {
            // keyUnlock is always returned empty. A null sUserName throws at the Replace below
            // before false is reached.
            keyUnlock = "";

            // convert the user name - replace with two quotes where there is one
            sUserName = sUserName.Replace("'", "''");
            string escapedUserName = Uri.EscapeDataString(sUserName);

            return false;
        }

        public bool GetUnlockKeyOffline(out string keyLicence, string keyHardware, out string keyUnlock)
        {
            // Both outputs are always empty and the result is always false.
            keyLicence = "";
            keyUnlock = "";
            return false;
        }

        /// <summary>
        /// Builds the 12-character unlocking code from a licence key and a hardware key;
        /// UnmergeKeys inverts its first 8 positions.
        /// </summary>
        public string MergeKeys(string sLicence, string sHardware)
        {
            string sResult = string.Empty;
            int [] weighting = { 13, 7, 11, 67, 31, 29, 19, 43, 5, 23, 41, 37 };
            // make up some random key characters
            string newLicenceKey = "";
            // The KeyNormalise result is ignored. The normalised key must be at least 8
            // characters, or the Substring or the 12-position loop throws.
            KeyNormalise(sLicence, ref newLicenceKey);
            // key is 8 characters long but we need to double it (and pad it out for the sort loop)
            newLicenceKey += newLicenceKey.Substring(0, 4);

            // A fixed seed gives the same permutation on every call, and it matches the one in
            // UnmergeKeys.
            rnd.stdRandomize(890771171);
            string randomAlpha = Scramble();

            // Each output index is (licence position + 1) + (hardware position + 1) × weight,
            // taken mod 30. Example: licence position 4, hardware position 2 and weight 13 give 5
            // + 39 = 44, and 44 mod 30 = 14, so randomAlpha[14] is output. A character missing
            // from the alphabet has IndexOf -1 and adds 0. sHardware needs at least 12 characters.
            for (int j = 0; j < 12; j++)
            {
                char ch = newLicenceKey[j];
                Int32 idx = randomAlpha.IndexOf(ch) + 1;

                ch = sHardware[j];
                idx += ((Int32)randomAlpha.IndexOf(ch) + 1) * weighting[j];

                idx = idx % 30;
                sResult += randomAlpha[idx].ToString();
            }
            // AAAA BBBBB CC DDD EE FF
            return sResult;
        }

        /// <summary>
        /// Recovers the licence key from a hardware key and an unlocking key, then accepts it only
        /// if it decodes and its year is near the current one.
        /// </summary>
        public bool UnmergeKeys(string keyHardware, string keyUnlock, ref string keyLicence)
        {
            if (keyHardware.Length != 12) return false;
            if (keyUnlock.Length != 12) return false;
            keyLicence = "";

            int[] weighting = { 13, 7, 11, 67, 31, 29, 19, 43, 5, 23, 41, 37 };
            rnd.stdRandomize(890771171);
            string randomAlpha = Scramble();
            for (int j = 0; j < 8; j++)
            {
                char ch = keyUnlock[j];
                char ch2 = keyHardware[j];
                // Subtracts the hardware term from the unlocking index. Adding 3000 keeps the
                // value positive, since the largest term is 30 × 67 = 2010. ((idx - 1) % 30) + 1
                // then gives 1..30, which is the original licence position + 1. Example: index 14,
                // hardware position 2 and weight 13 give 14 - 39 = -25, then 2975, then 4 + 1 = 5,
                // so the licence position is 4.
                Int32 idx = (Int32)randomAlpha.IndexOf(ch);
                idx -= ((Int32)randomAlpha.IndexOf(ch2) + 1) * weighting[j];
                idx += 3000;
                idx = ((idx - 1) % 30) + 1;
                keyLicence += randomAlpha[idx - 1].ToString();
            }

            int nYear, nMonth, nDay;

            if (DecodeLicence(keyLicence, out nYear, out nMonth, out nDay) != 0)
            {
                return false;
            }

            DateTime dtNow = DateTime.Now;
            int nCurrentYear = dtNow.Year;

            // Accepts a licence year within one year either side of the current year.
            if (nCurrentYear < nYear - 1 || nCurrentYear > nYear + 1)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// determines how far along we are in the licence term
        /// </summary>
        /// <param name="sLicenceKey">The licence key to evaluate</param>
        /// <returns>
        /// 0 Valid-OK
        /// 1 Valid but expiring
        /// 2 Valid but expired
        /// 3 Invalid
        /// 4 Corrupt 
        /// </returns>
        public int IsExpired(string sLicenceKey)
        {
            int nYear, nMonth, nDay;
            if (DecodeLicence(sLicenceKey, out nYear, out nMonth, out nDay) != 0) return 4;

            // nDays is the number of days until the anniversary, truncated toward zero. Over 7
            // returns 0, 0 to 7 returns 1, -1 to -14 returns 2, and below -14 returns 3. A point
            // half a day past expiry truncates to 0 and still counts as expiring.
            DateTime d = new DateTime(nYear, nMonth, nDay).AddYears(1);
            TimeSpan ts = d - System.DateTime.Now;
            int nDays = (int)ts.TotalDays;
            if (nDays > 7) return 0;
            if (nDays < -14) return 3;
            if (nDays >= 0) return 1;
            return 2;
        }
        /// <summary>
        /// Normalises key by translating variant characters to default balues
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="strOut"></param>
        /// <returns></returns>
        public static bool KeyNormalise(string strIn, ref string strOut)
        {
            // Upper-cases the key, maps look-alike letters to digits and drops spaces and dashes.
            // Example: "ab-1o" becomes "A810". At the first character outside the alphabet it
            // returns false, and strOut keeps only the characters accepted before it.
            strOut = string.Empty;
            int j;
            strIn = strIn.ToUpper();
            strIn = strIn.Replace("B", "8");
            strIn = strIn.Replace("I", "1");
            strIn = strIn.Replace("O", "0");
            strIn = strIn.Replace("Q", "0");
            strIn = strIn.Replace("S", "5");
            strIn = strIn.Replace("Z", "2");
            bool bResult = true;
            int iLen = strIn.Length;
            for (int i = 0; i < iLen; i++)
            {
                char ch = strIn[i];
                switch (ch)
                {
                    case ' ':
                    case '-':
                        continue;
                }
                // Throws if no CLicence has been constructed yet, because alphaNorm is only set in
                // the constructor.
                j = alphaNorm.IndexOf(ch);
                if (j < 0)
                {
                    bResult = false;
                    break;
                }
                strOut += ch.ToString();
            }
            return bResult;
        }
        /// <summary>
        /// Converts a licence key into the original date split into integer parts
        /// </summary>
        /// <param name="sLicence"></param>
        /// <param name="nYear"></param>
        /// <param name="nMonth"></param>
        /// <param name="nDay"></param>
        /// <returns> 0 if updated else 1 or 2</returns>
        public int DecodeLicence(string sLicence, out int nYear, out int nMonth, out int nDay)
        {
            // The outputs stay 0 on any failure. The codes are 1 for a character outside the
            // alphabet, 2 for a length other than 8, 3 for a check-character mismatch, 4 for a day
            // of the year beyond the year's length, and 0 for success.
            nYear = 0;
            nMonth = 0;
            nDay = 0;

            string sNorm = "";
            if (!KeyNormalise(sLicence, ref sNorm)) return 1;
            sLicence = sNorm;
            if (sLicence.Length != 8) return 2;

            // Key character i moves to position indices[i]: character 0 goes to position 2 and
            // character 7 to position 0. Because indices is a permutation of 0..7, every
            // placeholder space is overwritten.
            int[] indices = {2,5,4,7,6,1,3,0 };
            //                 0 1 2 3 4 5 6 7
            string expanded = "        ";
            char[] tmp = expanded.ToCharArray();
            for (int i = 0; i < 8; i++)
            {
                char ch = sLicence[i];
                tmp[indices[i]] = ch;
            }
            sLicence = new string(tmp);

            // The first of three fixed seeds; each stage of the decode uses its own seeded
            // alphabets.
            rnd.stdRandomize(493257277);
            string randAlpha = Scramble();
            tmp = sLicence.ToCharArray();
            // Undoes a chained difference. Each of positions 0..6 becomes alphabet[(pos(c[i]) -
            // pos(c[i+1])) mod 30], where +1 and then +29 keep the value positive, and position 7
            // is left as it is. Example: positions 5 and 12 give -6, then 23. Reads come from the
            // unchanged sLicence, so the loop direction does not matter.
            for (int i = 6; i >= 0; i--)
            {
                Int32 j = randAlpha.IndexOf(sLicence[i]) - randAlpha.IndexOf(sLicence[i + 1]) + 1;
                j = (j + 29) % 30;
                tmp[i] = randAlpha[j];
            }
            sLicence = new string(tmp);

            // The eighth character must equal the check character computed from the first six.
            if (calc_parity(sLicence) != sLicence[7]) return 3;

            // Three consecutive Scramble calls give separate alphabets for the year, the high part
            // of the day and the low part, so their order must be kept.
            rnd.stdRandomize(179243365);
            string alphaRand = Scramble();

            // Year
            nYear = 2005 + alphaRand.IndexOf(sLicence[0]) + 1;
            // Day of year
            alphaRand = Scramble();
            // The day of the year is 30 × high + low, from 0 to 899. Example: high index 4 and low
            // index 7 give 127.
            Int32 nDayOf = 30 * alphaRand.IndexOf(sLicence[1]);
            alphaRand = Scramble();
            nDayOf += alphaRand.IndexOf(sLicence[2]);

            bool isLeapYear = DateTime.IsLeapYear(nYear);
            if (nDayOf > ((isLeapYear) ? 366 : 365)) return 4;

            int[] days = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            if (isLeapYear) days[1] = 29;  // February

            // Subtracts month lengths until the remainder fits. Example: 127 in a non-leap year
            // gives 127 - 31 - 28 - 31 - 30 = 7, which is month 5, day 7.
            for (int i = 0; i < 12; i++)
            {
                if (nDayOf <= days[i])
                {
                    nMonth = i + 1;
                    nDay = nDayOf;
                    break;
                }
                else nDayOf -= days[i];
            }
            return 0;
        }
       /// <summary>
        /// returns the html from the url contents. If there is an error, 
        /// it returns an empty string.
        /// </summary>
        /// <param name="Url">URL to download</param>
        public static string DownloadWebPage( string sURL )
        {
            // Returns the trimmed body of a 200 response. Any exception, including the
            // WebException that GetResponse throws for error statuses, yields an empty string.
            string strResult = string.Empty;
            try
            {

                // Create a request for the URL. 		
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURL);
                // Get the response.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                // Check the status of the response.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                

                    // Get the body.
                    StreamReader streamReader = new StreamReader(response.GetResponseStream(), false);
                    // Read to tend
                    strResult = streamReader.ReadToEnd();
                    strResult = strResult.Trim();
                    // Close everything.
                    streamReader.Close();
                    response.Close();
                }
            }
            catch (Exception)
            {
            }

            return strResult;
        }

        public bool IsRemoteExecution()
        {
            // local fixed disk
            string sLocalDrive = GetAppPath().Split(Path.DirectorySeparatorChar)[0];
            // HOMEDRIVE has the form "C:" and is compared with the first segment of the
            // application path. A match returns false without a WMI query.
            string sHomeDrive = Environment.GetEnvironmentVariable("HOMEDRIVE");
            if( sLocalDrive == sHomeDrive) return false;
            // get the type of volume
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + sLocalDrive + ":\"");
            disk.Get();

            // Otherwise asks WMI for the drive's description, and the case-insensitive "LOCAL
            // FIXED DISK" match decides the result.
            return ((disk.Properties["Description"].Value.ToString().ToUpper() == "LOCAL FIXED DISK"));
        }
        /// <summary>
        /// Get the current execution path
        /// </summary>
        /// <returns></returns>
        public string GetAppPath()
        {
            string strFullName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            strFullName = strFullName.Replace(@"file:\", "");
            // A UNC CodeBase leaves "server\share" with no drive colon, so the leading backslashes
            // are put back.
            if (strFullName.IndexOf(':') < 0)
            {
                strFullName = @"\\" + strFullName;
            }
            if( !strFullName.EndsWith(@"\") ) strFullName+=@"\";
            return strFullName;
        }
        /// <summary>
        /// Returns a 12 character key relating to this computer
        /// </summary>
        /// <returns></returns>
        public string GetHardwareKey()
        {
            // Builds 12 characters: one fixed first character, 7 base-30 digits from the machine
            // GUID, 3 from the processor revision and a check character. A chained mix and a fixed
            // reordering follow.
            string sResult = string.Empty;

            long biosNumber = 0;
            try
            {
                // The processor revision is read as hex. A missing value or bad text is rethrown
                // as NotSupportedException, which stops activation checks.
                biosNumber = long.Parse(GetRegKey64(RegHive.HKEY_LOCAL_MACHINE, @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", "PROCESSOR_REVISION"), NumberStyles.HexNumber);
            }
            catch
            {
                throw new NotSupportedException("Couldn't load processor details");
            }

            long serialNumber;
            try
            {
                // Only the first 7 hex digits of MachineGuid are used, at most 0xFFFFFFF, which
                // fits in 7 base-30 digits.
                serialNumber = long.Parse(GetRegKey64(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Cryptography", "MachineGuid").Substring(0, 7), NumberStyles.HexNumber); ;
            }
            catch
            {
                throw new NotSupportedException("Machine GUI inaccessible");
            }
            rnd.stdRandomize(7363569);

            // GetChar reads the field alphaRand that Scramble sets, not the local randomAlpha, so
            // this first call supplies the alphabet for GetChar(0).
            string randomAlpha = Scramble();

            int n = 0;
            sResult = GetChar(n)+"";

            // Emits base-30 digits, least significant first, each from a fresh permutation.
            // Example: 1000 gives digits 10, 3, 1, 0, 0, 0, 0.
            for (int i = 0; i < 7; i++)
            {
                randomAlpha = Scramble();
                sResult += GetChar(serialNumber);
                serialNumber /= 30;
            }

            // Three digits cover values below 27000, so only biosNumber mod 27000 affects the key.
            for (int i = 0; i < 3; i++)
            {
                randomAlpha = Scramble();
                sResult += GetChar(biosNumber);
                biosNumber /= 30;
            }
            // The check character depends only on the first six characters.
            sResult += calc_parity(sResult);

            rnd.stdRandomize(84557119);
            char[] tmp = sResult.ToCharArray();
            randomAlpha = Scramble();

            // From position 10 down to 0, each character becomes alphabet[(pos(self) + pos(right
            // neighbour)) mod 30]. The right neighbour has already been replaced, so a change
            // ripples leftward. The sum is at most 58, so it fits in a byte.
            for (int i = sResult.Length - 2; i >= 0; i--)
            {
                byte o = (byte)(randomAlpha.IndexOf(tmp[i]) + randomAlpha.IndexOf(tmp[i + 1]));
                o %= 30;
                tmp[i] = randomAlpha[o];
            }
            sResult = new string(tmp);
            // Output character i is taken from position indices[i], which visits each of the 12
            // positions once.
            int[] indices = { 6, 3, 5, 10, 9, 1, 2, 4, 7, 11, 0, 8 };
            string s = "";
            for (int i = 0; i < 12; i++)
            {
                int o = indices[i];
                s += sResult[o].ToString();
            }
            sResult = s;

            return sResult;
        }
        /// <summary>
        /// Computes modulus 30 weighting with "ACDEFGHJKLMNPRTUVWXY1234567890"
        /// </summary>
        /// <param name="mykey"></param>
        /// <returns></returns>
        private char calc_parity(string mykey)
        {
            // Weights the first six characters by (character code - 47), so '0'..'9' count as
            // 1..10 and 'A' counts as 18. Example: "AAAAAA" gives 18 × 65 = 1170, and 1170 mod 30
            // = 0 gives 'A'. The input needs at least six characters.
            int[] arWeight = { 7, 11, 23, 2, 17, 5 };
            long lTotal = 0;
            for (int i = 0; i < 6; i++)
            {
                char ch = mykey[i];
                lTotal += (ch - 48 + 1) * arWeight[i];
            }
            return (alphaNorm.Substring((int)(lTotal % 30), 1)[0]);
        }

        private string Scramble()
        {
            // Draws 30 numbers and sorts them with an exchange sort, swapping alphabet letters in
            // step. The result is a permutation fixed by the generator state. Each call consumes
            // 30 draws, so the k-th call after a given seed always returns the same alphabet.
            alphaRand = alphaNorm;
            double[] arValues = new double[30];
            for (int i = 0; i < 30; i++)
            {
                arValues[i] = rnd.stdRnd();
            }
            char[] tmp = alphaRand.ToCharArray();

            for (int i = 0; i < 29; i++)
            {
                for (int j = i + 1; j < 30; j++)
                {
                    if (arValues[i] > arValues[j])
                    {
                        double dt = arValues[i];
                        arValues[i] = arValues[j];
                        arValues[j] = dt;
                        char ch = tmp[i];
                        tmp[i] = tmp[j];
                        tmp[j] = ch;
                    }
                }
            }
            alphaRand = new string(tmp);
            return alphaRand;
        }

        private char GetChar(long iSub)
        {
            // Uses the alphabet from the most recent Scramble.
            return alphaRand[(int)(iSub % 30)];
        }

        public static long GetLowestFixedDrive()
        {
            // Walks from physical disks to partitions to logical disks through WMI associations
            // and keeps the smallest hex VolumeSerialNumber among local fixed disks. It returns 0
            // if none are found, and 0 also marks "none yet" during the search.
            long lResult = 0;
            ManagementClass disks = new ManagementClass("Win32_Diskdrive");

            foreach (ManagementObject disk in disks.GetInstances())
            {
                foreach (ManagementObject partition in disk.GetRelated("Win32_DiskPartition"))
                {
                    foreach (ManagementObject logical_disk in partition.GetRelated("Win32_LogicalDisk"))
                    {
                        if (logical_disk.Properties["Description"].Value.ToString().ToUpper().Equals("LOCAL FIXED DISK"))
                        {
                            string sName = logical_disk["Name"].ToString();
                            Int64 Serial = Convert.ToInt64(logical_disk["VolumeSerialNumber"].ToString(), 16);
                            if (Serial < lResult || lResult == 0) lResult = Serial;
                        }
                    }
                }
            }
            return lResult;
        }
        /// <summary>
        /// Retrieves a value from the 64 bit registry 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="KeyName"></param>
        /// <param name="PropertyName"></param>
        /// <returns></returns>
        public static string GetRegKey64(UIntPtr inHive, String inKeyName, string inPropertyName)
        {
            // Reads from the 64-bit registry view.
            return GetRegKey64(inHive, inKeyName, RegSAM.WOW64_64Key, inPropertyName);
        }
        /// <summary>
        /// Retrieves a value from the 32 bit WOW64 registry 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="KeyName"></param>
        /// <param name="PropertyName"></param>
        /// <returns></returns>
        public static string GetRegKey32(UIntPtr inHive, String inKeyName, string inPropertyName)
        {
            // Reads from the 32-bit registry view.
            return GetRegKey64(inHive, inKeyName, RegSAM.WOW64_32Key, inPropertyName);
        }
        /// <summary>
        /// supply either Wow64_32Key or Wow64_64Key as the SAM
        /// Retrives the value of a given sub key under a given properity
        /// </summary>
        /// <param name="key">Main key (e.g. HKLM)</param>
        /// <param name="KeyName">The sub parent sub key name</param>
        /// <param name="PropertyName">The properity to get the value from</param>
        /// <param name="in32or64key">RegSAM.Wow64xxKey</param>
        /// <returns></returns>
        private static string GetRegKey64(UIntPtr inHive, String inKeyName, RegSAM in32or64key, string inPropertyName)
        {
            int RegResult = 0;
            try
            {
                // Returns null if the key cannot be opened. The RegQueryValueEx status is not
                // checked, so a missing value gives the untouched empty buffer, "".
                uint op_result = RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out RegResult);
                if (op_result != 0) return null;

                uint lpType = 0;
                uint lpcbData = 1024;
                StringBuilder AgeBuffer = new StringBuilder(1024);
                RegQueryValueEx(RegResult, inPropertyName, 0, ref lpType, AgeBuffer, ref lpcbData);

                return AgeBuffer.ToString();
            }
            finally
            {
                // The handle is closed only when the open succeeded, and on every exit path.
                if (RegResult != 0) RegCloseKey(RegResult);
            }
        }

        /// <summary>
        /// Returns processor information
        /// </summary>
        /// <returns></returns>
        public static string GetProcessor(ref Int32 ProcType, ref Int32 ProcLevel, ref Int32 ProcRev)
        {
            // Reads only the first Win32_Processor instance. Missing type, level or revision
            // values fall back to 0, but a missing ProcessorId throws.
            ProcType = ProcLevel = ProcRev = 0;
            string sResult = string.Empty;
            ManagementClass mgmt = new ManagementClass("Win32_Processor");
            foreach (ManagementObject obj in mgmt.GetInstances())
            {
                if (sResult == string.Empty)
                {
                    // only return cpuInfo from first CPU
                    sResult = obj.Properties["ProcessorId"].Value.ToString();
                    string val1 = "0", val2 = "0", val3 = "0";
                    try { val1 = obj.Properties["ProcessorType"].Value.ToString(); }
                    catch { }
                    try { val2 = obj.Properties["Level"].Value.ToString(); }
                    catch { }
                    try { val3 = obj.Properties["Revision"].Value.ToString(); }
                    catch { }
                    ProcType = Int32.Parse(val1);
                    ProcLevel = Int32.Parse(val2);
                    ProcRev = Int32.Parse(val3);
                    break;
                }
            }
            return sResult;
        }
        /// <summary>
        /// Returns the BIOS serial number
        /// </summary>
        /// <returns></returns>
        public static string GetBIOSInfo()
        {
            string sKey = "";
            ManagementClass objMC = new ManagementClass("Win32_BIOS");
            ManagementObjectCollection objMOC = objMC.GetInstances();
            // With several BIOS instances, the last one's serial wins.
            foreach (ManagementObject objMO in objMOC) sKey = objMO.Properties["SerialNumber"].Value.ToString();
            return sKey;
        }
        #endregion

        #region Trialing
        public int GetTrialCount( Address adr )
		{
			// Returns the remaining uses, or 0. When the file holds 3, the result is 3 and the
			// file drops to 2. A stored 0, a failed decrement or a date-stamp error all give 0. A
			// missing file or a year mismatch creates a fresh file and returns TRIALCOUNT.
			int nTrials = 0;
			int nStatus = LoadTrials(adr, ref nTrials);
			if( nStatus == 0 )
			{
				if (nTrials == 0) return 0;
				if (!LowerTrialCount()) return 0;
				return nTrials;
			}
			if (nStatus == 2) return 0;
			if( !CreateTrialFile(adr )) return 0;
			return TRIALCOUNT;
		}

        /// <summary>
        /// Checks the "pyx.exe" file in the Windows directory to see if it's still kosher.
        /// </summary>
        /// <param name="nTrials"></param>
        /// <returns>
        /// 0=trials found
        /// 1=trial file corrupt (next stage)
        /// 2=time error (just quit)
        /// </returns>
        public int LoadTrials(Address adr, ref int nTrials)
        {
            string sWinDir = System.Environment.SystemDirectory;

            int nYear = 0;
            int nQuarter = 0;
            // Without a date stamp from adr the method returns 2, and the caller gives no trials.
            if (!adr.GetDateStamp(ref nYear, ref nQuarter)) return 2;

            FileStream fs;
            try
            {
                fs = new FileStream(sWinDir + "\\pyx.exe", FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                return 1;
            }
            byte[] buffer = new byte[3072];
            // A file shorter than 2052 bytes cannot hold the header and counts as a time error.
            if (fs.Read(buffer, 0, buffer.Length) < 2052) return 2;
            fs.Close();
            // Bytes 2048–2049 hold the year high byte first, 2050 the quarter and 2051 the
            // remaining count.
            byte bt1 = buffer[2048];
            int bt2 = buffer[2049];
            int nFileYear = bt1 * 256 + bt2;
            byte bt3 = buffer[2050];

            // A year mismatch makes the caller create a new file, so the count resets when the
            // stamp year changes.
            if (nYear != nFileYear) return 1;

            nTrials = buffer[2051];

            return 0;
        }

        public bool CreateTrialFile(Address adr)
        {
            string sWinDir = System.Environment.SystemDirectory;

            int nYear = 0;
            int nQuarter = 0;
            if (!adr.GetDateStamp(ref nYear, ref nQuarter)) return false;

            FileStream fs;
            try
            {
                // FileMode.Create replaces any existing trial file. If opening fails, the result
                // is false and no trials are granted.
                fs = new FileStream(sWinDir + "\\pyx.exe", FileMode.Create, FileAccess.Write);
            }
            catch (Exception)
            {
                return false;
            }
            byte[] buffer = new byte[3072];
            int nWritten = this.GenerateTrialFile(buffer, nYear, nQuarter);
            fs.Write(buffer, 0, nWritten);
            fs.Close();
            return true;
        }

        public int GenerateTrialFile(byte[] buffer, int nYear, int nQuarter)
        {
            // generate filler before trial data
            rnd.stdRandomize(42);
            // A fixed seed makes the filler bytes the same in every file. stdRnd stays below 1, so
            // each byte is 0..254.
            for (int i = 0; i < 2048; i++)
            {
                int n = (int)(rnd.stdRnd() * 255);
                buffer[i] = (byte)n;
            }
            // record year and quarter
            buffer[2048] = (byte)(nYear / 256);
            buffer[2049] = (byte)(nYear & 0xff);
            buffer[2050] = (byte)(nQuarter);
            // trial count
            buffer[2051] = (byte)(TRIALCOUNT - 1); 
            // some more filler for good luck
            for (int i = 2052; i < 2855; i++)
            {
                buffer[i] = (byte)( rnd.stdRnd() * 255);
            }
            // return total file length
            return 2855;
        }

        public bool LowerTrialCount()
        {
            string sWinDir = System.Environment.SystemDirectory;
            FileStream fs;
            try
            {
                fs = new FileStream(sWinDir + "\\pyx.exe", FileMode.Open, FileAccess.ReadWrite);
            }
            catch (Exception)
            {
                return false;
            }
            byte[] buffer = new byte[3072];
            if (fs.Read(buffer, 0, buffer.Length) < 2052) return false;
            // The count stops at 0 and never wraps.
            if (buffer[2051] != 0)
            {
                buffer[2051] = (byte)(buffer[2051] - 1);
            }
            // The whole 3072-byte buffer is written back, so a 2855-byte file grows to 3072 bytes
            // with zeros after the read data.
            fs.Seek(0, SeekOrigin.Begin);
            fs.Write(buffer, 0, buffer.Length);
            fs.Close();
            return true;
        }
        
          static void WriteErrorToEventLog(String ErrorMessage)
        {
            using (EventLog eventLog = new EventLog())
            {
                // Writes an Error-level entry under the "Application" source.
                eventLog.Source = "Application";
                eventLog.WriteEntry(ErrorMessage, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Not used, applicable to UK only
        /// </summary>
        /// <param name="sPCD"></param>
        /// <returns></returns>
        public string EncryptPostcode(string sPCD)
        {
            Int32[] tmp = new Int32[sPCD.Length];
            Int32 nMax = 0;
            // Digits map to 0–9 and letters to 10–35, case-insensitively; other characters are
            // skipped.
            for (int i = 0; i < sPCD.Length; i++)
            {
                char ch = sPCD[i];
                if (char.IsDigit(ch))
                {
                    tmp[nMax++] = (ch - '0');
                }
                else if (char.IsLetter(ch))
                {
                    tmp[nMax++] = (char.ToUpper(ch) - 'A') + 10;
                }
            }
            CRandom mrnd = new CRandom();
            mrnd.stdRandomize(692779);

            for (int i = 0; i < nMax; i++)
            {
                int s = (int)(mrnd.stdRnd() * 100);
                tmp[i] += s;
            }


            return "";
        }
        /// <summary>
        /// This returns a valid input check character for North America
        /// </summary>
        /// <param name="sIn"></param>
        /// <returns></returns>
        public char ISOCheckChar(string sIn)
        {
            // Uses the same mapping as EncryptPostcode. An empty input has total 0 and returns
            // '1'.
            char ch = ' ';
            Int32[] tmp = new Int32[sIn.Length];
            Int32 nMax = 0;
            for (int i = 0; i < sIn.Length; i++)
            {
                ch = sIn[i];
                if ( char.IsDigit(ch))
                {
                    tmp[nMax++] = (ch - '0');
                }
                else if (char.IsLetter(ch))
                {
                    tmp[nMax++] = (char.ToUpper(ch) - 'A') + 10;
                }
            }
            Int32 nTotal = 0;
            for (int i = 0; i < nMax; i++)
            {
                // The weight is 2^(nMax - i): the first character gets 2^nMax and the last gets 2.
                int s = (int)Math.Pow(2, nMax - i);
                nTotal += tmp[i] * s;
            }
            Int32 nMod37 = nTotal % 37;
            // The check value is (38 - total mod 37) mod 37. Example: "A1" maps to 10 and 1,
            // giving 10 × 4 + 1 × 2 = 42; 42 mod 37 = 5, and 38 - 5 = 33, which becomes 'X'.
            Int32 nCheck = 38 - nMod37;
            nCheck = nCheck % 37;
            if (nCheck < 10)
            {
                ch = (char)('0' + nCheck);
            }
            else if (nCheck < 36)
            {
                ch = (char)('A' + (nCheck - 10));
            }
            else ch = '*';
            return ch;
        }
        #endregion
	}
}
