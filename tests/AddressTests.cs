/*
 * xUnit tests of the postcode and mapping library: grid conversions between OSGB36 (code 1), the
 * Irish grid (code 2) and WGS84 longitude and latitude (code 5); postcode formatting and lookup in
 * the installed data file; the block decoder, read through files that LZEncoder writes; and the
 * licence and trial check made before a lookup. ReadBlock and TempFolder put each written file in
 * a new temporary folder, so no two tests share written data. OutlineTests uses TempFolder too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AddressUKNET;
using Xunit;

namespace Tests
{
	public class AddressTests
	{
		[Fact]
		public void ConvertsBetweenGridsAndWgs84AndRefusesBadCodesAndValues()
		{
			Mapping objMap = new Mapping();
			double x = 0, y = 0, e = 0, n = 0;
			// OSGB36 and the Irish grid to WGS84 and back
			// Cork lies south of the Irish grid's true origin
			foreach (int[] aGrid in new[] { new[] { 2, 167000, 72000 }, new[] { 1, 546500, 257700 }, new[] { 2, 333800, 374200 } })
			{
				// Each triple is grid code, easting and northing. The round trip through WGS84
				// must come back within a centimetre of where it started.
				Assert.True(objMap.GeoRefConvert(aGrid[0], aGrid[1], aGrid[2], 5, ref x, ref y));
				Assert.True(objMap.GeoRefConvert(5, x, y, aGrid[0], ref e, ref n));
				Assert.InRange(e - aGrid[1], -0.01, 0.01);
				Assert.InRange(n - aGrid[2], -0.01, 0.01);
			}
			// x and y still hold the WGS84 result for the last triple, the Irish grid reference of
			// BT1 5GS, which must fall in a box around -5.93, 54.60.
			Assert.InRange(x, -5.94, -5.92);
			Assert.InRange(y, 54.59, 54.61);

			// Between the British and Irish grids the datum shifts as it does through WGS84
			double e2 = 0, n2 = 0;
			// This result isn't checked. e and n become the OSGB36 reference of that same point,
			// which is the input to the direct conversion below.
			objMap.GeoRefConvert(5, x, y, 1, ref e, ref n);
			Assert.True(objMap.GeoRefConvert(1, e, n, 2, ref e2, ref n2));
			Assert.InRange(e2 - 333800, -0.01, 0.01);
			Assert.InRange(n2 - 374200, -0.01, 0.01);

			// Each call must return false: grid code 0 and output code 6, an easting of 0, a
			// northing of 1300001, and a longitude of -12.5 or a latitude of 70.5 taken to the
			// British grid.
			Assert.False(objMap.GeoRefConvert(0, 546500, 257700, 5, ref x, ref y));
			Assert.False(objMap.GeoRefConvert(1, 546500, 257700, 6, ref x, ref y));
			Assert.False(objMap.GeoRefConvert(1, 0, 257700, 5, ref x, ref y));
			Assert.False(objMap.GeoRefConvert(1, 546500, 1300001, 5, ref x, ref y));
			Assert.False(objMap.GeoRefConvert(5, -12.5, 52, 1, ref x, ref y));
			Assert.False(objMap.GeoRefConvert(5, 0.1, 70.5, 1, ref x, ref y));
		}

		[Fact]
		public void LooksUpPostcodesOfTheSampleData()
		{
			Address objAdr = new Address();
			string sPostcode = "";
			// Spaces anywhere and lower case are accepted. The outward code is padded to four
			// characters, so CB1 gets one trailing space.
			foreach (string sText in new[] { "cb13aa", "CB1 3AA", " cb1  3aa " })
			{
				Assert.True(objAdr.FormatPostcode(sText, ref sPostcode));
				Assert.Equal("CB1 3AA", sPostcode);
			}
			// Both are refused: text with no digits, and an inward code with one letter instead of
			// two.
			Assert.False(objAdr.FormatPostcode("Cambridge", ref sPostcode));
			Assert.False(objAdr.FormatPostcode("CB1 3A", ref sPostcode));

			int e = 0, n = 0;
			string sPC = "";
			// sDataPath defaults to the folder of the library assembly, so this reads the
			// installed AddressUK.dat. It is also the lookup that runs the licence check.
			Assert.Equal(0, objAdr.SeekPostcode("CB1 3AA"));
			objAdr.GetGridReference("CB1 3AA", ref e, ref n, ref sPC);
			Assert.Equal(new object[] { "CB1 3AA", 546170, 257620 }, new object[] { sPC, e, n });
			// BT postcodes are on the Irish grid; SW1A 1AA is in the last block of the file
			objAdr.FormatPostcode("BT1 5GS", ref sPostcode);
			objAdr.GetGridReference(sPostcode, ref e, ref n, ref sPC);
			Assert.Equal(new object[] { "BT1 5GS", 333800, 374200 }, new object[] { sPC, e, n });
			objAdr.FormatPostcode("SW1A 1AA", ref sPostcode);
			objAdr.GetGridReference(sPostcode, ref e, ref n, ref sPC);
			// The record's first field is returned as stored. A four-character outward code such
			// as SW1A needs no padding, so there is no space.
			Assert.Equal(new object[] { "SW1A1AA", 529090, 179645 }, new object[] { sPC, e, n });

			objAdr.FormatPostcode("ZZ9 9ZZ", ref sPostcode);
			// An unknown postcode gives a nonzero result and leaves both grid values at 0, which
			// is the value the example program tests for.
			Assert.NotEqual(0, objAdr.SeekPostcode(sPostcode));
			objAdr.GetGridReference(sPostcode, ref e, ref n, ref sPC);
			Assert.Equal(0, e + n);

			int nYear = 0, nQuarter = 0;
			// GetDateStamp calls Initialise and GetInfo directly, not OpenData, so it needs no
			// licence check.
			Assert.True(objAdr.GetDateStamp(ref nYear, ref nQuarter));
			Assert.Equal(2026, nYear);
			Assert.Equal(4, nQuarter);
		}

		[Fact]
		public void DateStampNeedsADataFile()
		{
			// First a folder with no data file, then one whose file isn't in the data format.
			// GetDateStamp must fail for both.
			string sFolder = TempFolder();
			Address objAdr = new Address { sDataPath = sFolder };
			int nYear = 0, nQuarter = 0;
			Assert.False(objAdr.GetDateStamp(ref nYear, ref nQuarter));
			File.WriteAllText(Path.Combine(sFolder, "AddressUK.dat"), "not postcode data");
			Assert.False(new Address { sDataPath = sFolder }.GetDateStamp(ref nYear, ref nQuarter));
		}

		[Fact]
		public void DecodesLiteralAndCopyRunsAndRefusesACorruptStream()
		{
			// "abc", then a copy of 6 from 3 back that overlaps its own output, then "X"
			CLZFile lz = ReadBlock(LZEncoder.MakeBlock(10, 3, 8, 'a', 7, 'b', 7, 'c', 7, 1, 8, 6, 6, 3, 10, 1, 8, 'X', 7));
			Assert.True(lz.ReadBlock());
			Assert.Equal("abcabcabcX", lz.Data.ToString());

			// A copy from further back than the text so far
			lz = ReadBlock(LZEncoder.MakeBlock(4, 1, 8, 'a', 7, 1, 8, 3, 6, 5, 10));
			// The copy asks for offset 5 from a position one character in. The decoder must refuse
			// it and stop with cbData 1, the one literal it wrote.
			Assert.False(lz.ReadBlock());
			Assert.Equal(1, lz.cbData);

			// Records encoded as the sample data is, read back and located
			lz = ReadBlock(LZEncoder.EncodeBlock("AB1 1AA,1,2\nAB1 1AB,1,3\nAB1 1AC,1,3"));
			// The three records repeat text such as AB1 1A, which EncodeBlock turns into copies,
			// so this checks copies inside real records.
			Assert.True(lz.ReadBlock());
			Assert.Equal("AB1 1AA,1,2\nAB1 1AB,1,3\nAB1 1AC,1,3", lz.Data.ToString());
			// Locate matches the key, and GetRecord then returns that record's whole line without
			// its newline. A key that isn't there gives false.
			Assert.True(lz.Locate("AB1 1AC"));
			Assert.Equal("AB1 1AC,1,3", lz.GetRecord());
			Assert.False(lz.Locate("AB1 1AD"));

			// Once closed, it opens another file
			lz.Close();
			// After Close, Initialise returns 0 for a different file, the installed data.
			Assert.Equal(0, lz.Initialise(Path.Combine(new Address().sDataPath, "AddressUK.dat")));
		}

		[Fact]
		public void EachLookupUsesATrialAndAnExpiredLicenceIsRefused()
		{
			CLicence licence = new CLicence();
			Address objAdr = new Address();
			// Ten trials until the first use makes the trial file
			int nBefore = 10, nAfter = 0;
			licence.LoadTrials(objAdr, ref nBefore);
			Assert.Equal(0, objAdr.SeekPostcode("CB1 3AA"));
			Assert.Equal(0, licence.LoadTrials(objAdr, ref nAfter));
			// The lookup must use exactly one trial, whatever count was left before it.
			Assert.Equal(nBefore - 1, nAfter);

			// A licence key whose year ran out long ago
			string sAlpha = "ACDEFGHJKLMNPRTUVWXY1234567890", sKey = "";
			int nYear = 0, nMonth, nDay = 0;
			Random rnd = new Random(1);
			// Draws random eight-character keys from the 30-character alphabet until one decodes
			// with code 0 to a day of 1 or more and a year at least two years back. The seed of 1
			// makes every run try the same keys.
			while (nYear == 0 || nYear > DateTime.Now.Year - 2 || nDay < 1)
			{
				sKey = "";
				while (sKey.Length < 8)
					sKey += sAlpha[rnd.Next(30)];
				if (licence.DecodeLicence(sKey, out nYear, out nMonth, out nDay) != 0)
					nYear = 0;
			}
			string sFolder = TempFolder();
			CLicence.WriteLicenceData(sFolder, sKey, "", "Outline", "", "", "");
			string sWarning = "";
			UI.AnswerBox(DialogResult.OK, s => sWarning = s);
			// LicenceOK returns 3 for the expired key and shows a warning, whose text ends up in
			// sWarning.
			Assert.Equal(3, licence.LicenceOK(new Address { sDataPath = sFolder }));
			Assert.Contains("licence to use the Royal Mail data has expired", sWarning);

			CLicence.WriteLicenceData(sFolder, sKey, "", "Outline", "", "", "");
			UI.AnswerBox(DialogResult.OK);
			Address objExpired = new Address { sDataPath = sFolder };
			// The data file is copied in, so that only the licence can make SeekPostcode fail.
			// OpenData returns false when LicenceOK gives 3, and so the lookup returns 2.
			File.Copy(Path.Combine(objAdr.sDataPath, "AddressUK.dat"), Path.Combine(sFolder, "AddressUK.dat"));
			Assert.Equal(2, objExpired.SeekPostcode("CB1 3AA"));
		}

		private static CLZFile ReadBlock(byte[] block)
		{
			// Writes the block as the only block of a new file and opens it. It then reads the
			// first block's offset from byte 8 of the header and loads from there, the same first
			// steps SeekPostcode takes. The caller still calls ReadBlock.
			string sFile = Path.Combine(TempFolder(), "test.dat");
			LZEncoder.WriteFile(sFile, "2026", 1, new List<byte[]> { block });
			CLZFile lz = new CLZFile();
			Assert.Equal(0, lz.Initialise(sFile));
			lz.Seek(8, SeekOrigin.Begin);
			lz.SeekAndLoad(lz.ReadUnbufferedInt(), SeekOrigin.Begin);
			return lz;
		}

		public static string TempFolder()
		{
			// Each call creates a new folder with a random name under the temporary path.
			string sFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(sFolder);
			return sFolder;
		}
	}
}
