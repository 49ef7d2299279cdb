using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AddressUKNET
{
    // ##SUMMARY Postcode lookup over the compressed postcode data file, with the co-ordinate conversions of Mapping.
    public class Address : Mapping
    {
        // ##SUMMARY Folder of the postcode data file and of LicenceData.xml
        public string sDataPath;

        private CLZFile lzData = new CLZFile();
        // -1 until the licence and trial check has run, then 0 when lookups are allowed, 1 when refused
        private int nLicence = -1;

        public Address()
        {
            sDataPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private string DataFile
        {
            get { return Path.Combine(sDataPath, "AddressUK.dat"); }
        }

        // ##SUMMARY Checks sText is a UK postcode and returns it in sPostcode as the data's keys hold it:
        // ##SUMMARY capitals, the outward code padded with spaces to four characters, then the inward code.
        public bool FormatPostcode(string sText, ref string sPostcode)
        {
            Match m = Regex.Match(Regex.Replace(sText, @"\s", "").ToUpper(), "^([A-Z]{1,2}[0-9][0-9A-Z]?)([0-9][A-Z]{2})$");
            if (!m.Success)
                return false;
            sPostcode = m.Groups[1].Value.PadRight(4) + m.Groups[2].Value;
            return true;
        }

        // ##SUMMARY Finds sPostcode in the data, block by block. Returns 0 when found, 1 when unknown,
        // ##SUMMARY 2 when the data can't be opened or the lookup is refused, 3 when a block is corrupt.
        public int SeekPostcode(string sPostcode)
        {
            if (!OpenData())
                return 2;
            // The header holds the offset of the first block at byte 8 and the number of blocks at byte 12.
            lzData.Seek(8, SeekOrigin.Begin);
            int nFirstBlock = lzData.ReadUnbufferedInt();
            int nBlocks = lzData.ReadUnbufferedInt();
            lzData.SeekAndLoad(nFirstBlock, SeekOrigin.Begin);
            for (int i = 0; i < nBlocks; i++)
            {
                if (!lzData.ReadBlock())
                    return 3;
                if (lzData.Locate(sPostcode))
                    return 0;
                // Stopped before the end of the block, so the postcode would have been here.
                if (!lzData.EOB())
                    return 1;
            }
            return 1;
        }

        // ##SUMMARY Easting and northing of sPostcode (Irish grid for BT postcodes), and the postcode as the data holds it.
        // ##SUMMARY Both are 0 when there is none.
        public void GetGridReference(string sPostcode, ref int nEasting, ref int nNorthing, ref string sPC)
        {
            nEasting = 0;
            nNorthing = 0;
            if (SeekPostcode(sPostcode) != 0)
                return;
            string[] aFields = lzData.GetRecord().Split(',');
            sPC = aFields[0];
            if (aFields.Length < 3 || !int.TryParse(aFields[1], out nEasting) || !int.TryParse(aFields[2], out nNorthing))
                nEasting = nNorthing = 0;
        }

        // ##SUMMARY Year and quarter of the postcode data; false when the data file can't be opened or isn't one.
        public bool GetDateStamp(ref int nYear, ref int nQuarter)
        {
            string sVersion = "";
            if (lzData.Initialise(DataFile) != 0 || !lzData.GetInfo(ref sVersion, ref nQuarter))
                return false;
            return int.TryParse(sVersion, out nYear);
        }

        // The licence and trial check runs once, when the data is first opened for a lookup.
        private bool OpenData()
        {
            if (nLicence < 0)
            {
                CLicence licence = new CLicence();
                nLicence = 1;
                if (licence.LicenceOK(this) == 3)
                    return false;
                if (licence.IsActivated(sDataPath) != 0 && licence.GetTrialCount(this) == 0)
                {
                    new dlgExpired().ShowDialog();
                    return false;
                }
                nLicence = 0;
            }
            return nLicence == 0 && lzData.Initialise(DataFile) == 0;
        }
    }
}
