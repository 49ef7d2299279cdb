using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Tests
{
	// Writes files in the format CLZFile reads: the sample postcode data and the tests' own files.
	// Every table uses codes of one fixed length, a plain case of a canonical Huffman code.
	public static class LZEncoder
	{
		// Code lengths of the tables in file order: count, text, offset, length
		private static readonly int[] aTableBits = { 8, 7, 10, 6 };
		private const int MAXRUN = 255, MAXOFFSET = 1023, MAXLENGTH = 63;

		// Sorts the records by their key, nPerBlock a block, and writes the data file
		public static void WriteRecords(string sFile, string sYear, short nQuarter, string[] aRecords, int nPerBlock)
		{
			string[] aSorted = (string[])aRecords.Clone();
			Array.Sort(aSorted, (a, b) => a.CompareTo(b));
			List<byte[]> aBlocks = new List<byte[]>();
			for (int i = 0; i < aSorted.Length; i += nPerBlock)
				aBlocks.Add(EncodeBlock(string.Join("\n", aSorted, i, Math.Min(nPerBlock, aSorted.Length - i))));
			WriteFile(sFile, sYear, nQuarter, aBlocks);
		}

		public static void WriteFile(string sFile, string sYear, short nQuarter, List<byte[]> aBlocks)
		{
			using (BinaryWriter bw = new BinaryWriter(File.Create(sFile)))
			{
				byte[] header = new byte[256];
				Encoding.ASCII.GetBytes("AD" + sYear).CopyTo(header, 0);
				BitConverter.GetBytes(nQuarter).CopyTo(header, 6);
				int nFirstBlock = 256;
				foreach (int nBits in aTableBits)
					nFirstBlock += 4 + 12 * (1 << nBits);
				BitConverter.GetBytes(nFirstBlock).CopyTo(header, 8);
				BitConverter.GetBytes(aBlocks.Count).CopyTo(header, 12);
				bw.Write(header);
				foreach (int nBits in aTableBits)
				{
					bw.Write(1 << nBits);
					for (int nValue = 0; nValue < (1 << nBits); nValue++)
					{
						bw.Write(nBits);	// length
						bw.Write(nValue);	// code
						bw.Write(nValue);	// value
					}
				}
				foreach (byte[] block in aBlocks)
					bw.Write(block);
			}
		}

		// Greedy LZ77: runs of literals alternate with runs of copies of 3 or more characters
		public static byte[] EncodeBlock(string sText)
		{
			List<int> aCodes = new List<int>();
			int i = 0;
			while (i < sText.Length)
			{
				int nOffset;
				int nStart = i;
				while (i < sText.Length && i - nStart < MAXRUN && LongestMatch(sText, i, out nOffset) < 3)
					i++;
				aCodes.AddRange(new[] { i - nStart, 8 });
				for (int j = nStart; j < i; j++)
					aCodes.AddRange(new[] { sText[j], 7 });
				if (i >= sText.Length)
					break;
				List<int> aCopies = new List<int>();
				int nLength;
				while (aCopies.Count < 4 * MAXRUN && i < sText.Length && (nLength = LongestMatch(sText, i, out nOffset)) >= 3)
				{
					aCopies.AddRange(new[] { nLength, 6, nOffset, 10 });
					i += nLength;
				}
				aCodes.AddRange(new[] { aCopies.Count / 4, 8 });
				aCodes.AddRange(aCopies);
			}
			return MakeBlock(sText.Length, aCodes.ToArray());
		}

		// A block of nChars characters from pairs of code value and code length
		public static byte[] MakeBlock(int nChars, params int[] aCodes)
		{
			List<byte> aBytes = new List<byte>(BitConverter.GetBytes(nChars));
			aBytes.AddRange(BitConverter.GetBytes(nChars));
			int nBit = 0;
			for (int i = 0; i < aCodes.Length; i += 2)
			{
				for (int b = aCodes[i + 1] - 1; b >= 0; b--, nBit++)
				{
					if (nBit % 8 == 0)
						aBytes.Add(0);
					if (((aCodes[i] >> b) & 1) != 0)
						aBytes[aBytes.Count - 1] |= (byte)(0x80 >> (nBit % 8));
				}
			}
			return aBytes.ToArray();
		}

		private static int LongestMatch(string sText, int iPos, out int nBestOffset)
		{
			int nBest = 0;
			nBestOffset = 0;
			for (int nOffset = 1; nOffset <= Math.Min(iPos, MAXOFFSET); nOffset++)
			{
				int n = 0;
				while (n < MAXLENGTH && iPos + n < sText.Length && sText[iPos + n] == sText[iPos + n - nOffset])
					n++;
				if (n > nBest)
				{
					nBest = n;
					nBestOffset = nOffset;
				}
			}
			return nBest;
		}
	}
}
