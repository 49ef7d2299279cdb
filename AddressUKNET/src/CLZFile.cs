/*
 * Reads a compressed file: a 256-byte header that starts with "AD", then four canonical Huffman
 * tables at byte 256, then blocks that are each decoded into the Data StringBuilder as
 * newline-separated records. HuffDecode turns each table into a sorted array that can be binary
 * searched, and CLZFile pulls bits through a shared input buffer with a byte and bit cursor to
 * drive an alternating literal/back-reference LZ decoder. Initialise must run first to load the
 * tables. SeekAndLoad then positions the buffer at a block, and ReadBlock decodes it. GetRecord,
 * Locate, Skip and SkipBack then move nCurrent over the decoded records.
 */
using System;
using System.IO;
using System.Text;

namespace AddressUKNET
{
	/// <summary>
	/// Orders items ascending by iCode.
	/// </summary>
	class CHuffItem : IComparable
	{
		public int iCode, iValue;
		public CHuffItem(int iCode, int iValue)
		{
			this.iCode = iCode;
			this.iValue = iValue;
		}
		int IComparable.CompareTo(object obj)
		{
			// The sign of the difference gives the order, so codes are compared as plain ints.
			return iCode - ((CHuffItem)obj).iCode;
		}
	}
	class HuffDecode
	{
		/// <summary>
		/// Holds each code with a 1 bit set just above its length, sorted ascending, parallel to
		/// Values.
		/// </summary>
		private int[] Huffcodes;
		private int[] Values;
		private CHuffItem[] HuffItems;
		public HuffDecode()
		{
			Huffcodes = null;
			Values = null;
			HuffItems = null;
		}

		// Generate tables from array of canonical huffman encodings
		public void SetTree(int[] Values, int[] Huffcodes, int[] Lengths)
		{
			int nCount = Values.GetUpperBound(0) + 1;
			this.Values = new int[nCount];
			this.Huffcodes = new int[nCount];
			Array.Copy(Values, this.Values, nCount);

			// Populate the Binary Searchable values
			for (int i = 0; i < nCount; i++)
			{
				// The marker bit keeps codes of different lengths distinct: length 3 code 010
				// becomes 1010 (10), and length 2 code 10 becomes 110 (6).
				this.Huffcodes[i] = (1 << Lengths[i]) | Huffcodes[i];
			}

			// Sort them.
			for (int i = 0; i < nCount - 1; i++)
			{
				for (int j = i + 1; j < nCount; j++)
				{
					// Swapping both arrays together keeps each value beside its code, and the
					// ascending order is what Array.BinarySearch in IdentifyCode needs.
					if (this.Huffcodes[i] > this.Huffcodes[j])
					{
						int itemp = this.Huffcodes[i];
						this.Huffcodes[i] = this.Huffcodes[j];
						this.Huffcodes[j] = itemp;
						itemp = this.Values[i];
						this.Values[i] = this.Values[j];
						this.Values[j] = itemp;
					}
				}
			}
		}

		/// <summary>
		/// Returns the decoded value, -1 when the bits so far match no code and the caller should
		/// read another bit, or -2 when the length exceeds 31 and the marker bit would not fit in
		/// an int.
		/// </summary>
		public int IdentifyCode(int iCode, int nCodeLen)
		{
			// Must be a canonical huffman coding.
			if (nCodeLen > 31)
				return -2;
			// Add bits to indicate how big code to which tree.
			iCode |= ( 1 << nCodeLen );
			// A match needs both the same bits and the same length, because the marker bit encodes
			// the length.
			int index = Array.BinarySearch(Huffcodes, iCode);
			if (index < 0)
				return -1;
			return Values[index];
		}
	}

	class CLZFile
	{
		// Private attributes.
		private HuffDecode huffCount;
		private HuffDecode huffText;
		private HuffDecode huffOffset;
		private HuffDecode huffLenO;
		private FileStream fileLZ = null;
		private string sFileName = "";
		/// <summary>
		/// Input holds cbInput valid bytes; nInByte and nInBit form the read cursor, taking bits
		/// most-significant first.
		/// </summary>
		private byte[] Input = new byte[Constants.INPUTBUFSIZE];
		private int cbInput;
		private int nInByte;
		private int nInBit;
		/// <summary>
		/// cbData is the decoded length of the current block, and nCurrent is the offset in Data of
		/// the current record.
		/// </summary>
		public int cbData;
		public StringBuilder Data = new StringBuilder();
		private int nCurrent;
		
		public CLZFile()
		{
			huffCount = new HuffDecode();
			huffText = new HuffDecode();
			huffOffset = new HuffDecode();
			huffLenO = new HuffDecode();
			cbInput = 0;
			cbData = 0;
			nCurrent = 0;
		}

		/// <summary>
		/// Returns 0 on success, or when the same file is already open (its tables are kept), 1 if
		/// the file cannot be opened, and 2 if the Huffman tables are invalid.
		/// </summary>
		public int Initialise(string sName)
		{
			if (sFileName.Length > 0)
			{
				if (sFileName == sName)
					return 0; // all done
				fileLZ.Close();
			}
			try
			{
				fileLZ = new FileStream(sName, 
										FileMode.Open,
										FileAccess.Read,
										FileShare.Read);
			}
			catch
			{
				return 1;
			}
			sFileName = sName;

			if (LoadHuffman(ref huffCount,
							ref huffText,
							ref huffLenO,
							ref huffOffset) == false)
			{
				Close();
				return 2;
			}

			return 0; // Success
		}

		// Low level reads and seeks.
		
		public int Read(byte[] buffer, int cbBytes)
		{
			return fileLZ.Read(buffer, 0, cbBytes);
		}

		public long Seek(long offset, SeekOrigin origin)
		{
			return fileLZ.Seek(offset, origin);
		}

		public long Length
		{
			get
			{
				// This leaves the stream at its end, so later reads need a seek first.
				return fileLZ.Seek(0, SeekOrigin.End);
			}
		}

		public bool EOB()
		{
			return (nCurrent >= cbData) ? true : false;
		}

		public bool IsEmpty()
		{
			return (Data.Length < 1) ? true : false;
		}

		/// <summary>
		/// Reads the header directly from the stream without touching Input: bytes 2 to 5 become
		/// the version text and the 16-bit value at byte 6 becomes the quarter. The caller's stream
		/// position is restored afterwards.
		/// </summary>
		public bool GetInfo(ref string sVersion, ref int nQuarter)
		{
			long lCurrent = Seek(0, SeekOrigin.Current);
			Seek(0, SeekOrigin.Begin);
			byte[] info = new byte[256];
			Read(info, 256);
			if (info[0] != 'A' || info[1] != 'D')
			{
				Seek(lCurrent, SeekOrigin.Begin);
				return false;
			}

			sVersion = "";
			for (int i = 2; i < 6; i++)
				sVersion += ((char)info[i]).ToString();
			nQuarter = BitConverter.ToInt16(info, 6);

            if (lCurrent >= 0 && lCurrent <= fileLZ.Length)
    			Seek(lCurrent, SeekOrigin.Begin);
			return true;
		}

		public int CurrentPosition
		{
			get {return nCurrent;}
			set {nCurrent = value;}
		}

		/// <summary>
		/// Goes through the bit buffer, so any partly read byte is dropped first.
		/// </summary>
		public int ReadInt()
		{
			byte[] buff = new byte[4];
			GetInputBytes(buff, 4);
			return BitConverter.ToInt32(buff, 0);
		}

		/// <summary>
		/// Bypasses Input and the bit cursor, reading at the stream's own position.
		/// </summary>
		public int ReadUnbufferedInt()
		{
			byte[] b = new byte[4];
			fileLZ.Read(b, 0, 4);
			return BitConverter.ToInt32(b, 0);
		}

		public void Close()
		{
			if (fileLZ != null)
			{
				fileLZ.Close(); 
				fileLZ = null;
			}
			sFileName = "";
		}

		/// <summary>
		/// Refills Input and resets the bit cursor; bit and buffered reads after any direct seek
		/// depend on this.
		/// </summary>
		public long SeekAndLoad(long offset, SeekOrigin origin)
		{
			long lPosn = Seek(offset, origin);
			cbInput = Read(Input, Constants.INPUTBUFSIZE);
			nInByte = 0;
			nInBit = 0;
			return lPosn;
		}

		/// <summary>
		/// Returns the number of bytes copied, which is less than cbBytes only when the file runs
		/// out.
		/// </summary>
		public int GetInputBytes(byte[] buffer, int cbBytes)
		{
			// Ensure next read starts on a byte boundary.
			if (nInBit != 0)
			{
				nInByte++;
				nInBit = 0;
			}
			int cbFetched; // number of bytes actually read
			int cbRemaining = cbInput - nInByte;
			if (cbBytes <= cbRemaining) // already in buffer
			{
				Array.Copy(Input, nInByte, buffer, 0, cbBytes);
				nInByte += cbBytes;
				cbFetched = cbBytes;
			}
			else // more to be read
			{
				// Fill first part of buffer with remainder
				// of existing information in input buffer.
				if (cbRemaining > 0)
					Array.Copy(Input, nInByte, buffer, 0, cbRemaining);
				// The shortfall is read from the stream straight after the buffered bytes, and the
				// refill continues from there, so byte order is kept.
				cbFetched = cbRemaining;
				// Satisfy any remainder directly from file.
				cbFetched += fileLZ.Read(buffer, cbRemaining, cbBytes - cbRemaining);
				// Reload input buffer. 
				cbInput = Read(Input, Constants.INPUTBUFSIZE);
				nInByte = 0;
			}
			return cbFetched;
		}

		/// <summary>
		/// Returns 0 or 1, or -1 when the file is exhausted.
		/// </summary>
		public int GetInputBit()
		{
			// Reload input buffer if required.
			if (nInByte >= cbInput)
			{
				cbInput = Read(Input, Constants.INPUTBUFSIZE);
				nInByte = 0;
				nInBit = 0;
				if (cbInput <= 0)
					return -1; // no more input
			}
			int ibit;
			ibit = (Input[nInByte] >> (7-nInBit)) & 1;
			nInBit++;
			if (nInBit > 7)
			{
				nInByte++;
				nInBit = 0;
			}
			return ibit;
		}

		// Higher level reads, seeks and scans.

		public bool ReadBlock()
		{
			// The first header int is read only to move the cursor past it. If decoding fails,
			// cbData is trimmed to what was actually decoded.
			Data.Length = 0; // Fast reset for StringBuilder;
			ReadInt(); // NINFLATED
			cbData = ReadInt(); // CBDEFLATED
			bool bFetched = DecodeLZ(cbData, ref Data);
			if (!bFetched)
				cbData = Data.Length;
			nCurrent = 0;
			return bFetched;
		}

		public string Substring(int iStart, int nLength)
		{
			return Data.ToString(iStart, nLength);
		}

		/// <summary>
		/// Scans Data itself rather than stopping at cbData.
		/// </summary>
		public int IndexOf(char cChar, int iStart)
		{
			for (int i = iStart; i < Data.Length; i++)
			{
				if (Data[i] == cChar) return i;
			}
			return -1; // none exist
		}

		public int LastIndexOf(char cChar, int iStart)
		{
			for (int i = iStart; i >= 0; i--)
			{
				if (Data[i] == cChar) return i;
			}
			return -1; // none exist
		}

		/// <summary>
		/// Starting with literals, each round reads a count and then that many literals or that
		/// many (length, offset) copies, switching kind every round. A count of zero simply
		/// switches kind.
		/// </summary>
		private bool DecodeLZ (int cbInflated, ref StringBuilder Output)
		{
			bool bSuccess = true;

			if (cbInflated < 0)
				return false;
			int nOutput = 0;
			bool bLiteral = true;
			while (nOutput < cbInflated)
			{
				int nCountCode = GetInputHuffCode(huffCount);
				if (nCountCode < 0)
				{
					// an error occurred.
					bSuccess = false;
					break;
				}
				if (bLiteral == false)
				{
					for (int i = 0; i < nCountCode; i++)
					{
						// retrieve LenO, offset
						int nLenO = GetInputHuffCode(huffLenO);
						int nOffset = GetInputHuffCode(huffOffset);
						// The offset must point inside the output so far, and the copy must not go
						// past cbInflated.
						if (nLenO < 0 || nOffset < 1 || nOffset > nOutput ||
							nLenO > cbInflated - nOutput)
						{
							// an error occurred.
							bSuccess = false;
							break;
						}
						// repeat extraction
						for (int j = 0; j < nLenO; j++)
						{
							// Copying one character at a time lets a copy overlap itself: with
							// "ab" output, offset 2 and length 4 give "ababab".
							Output.Append(Output[nOutput - nOffset]);
							nOutput++;
						}
					}
					if (!bSuccess)
						break;
				}
				else
				{
					for (int i = 0; i < nCountCode; i++)
					{
						// extract the next literal
						int nTextChar = GetInputHuffCode(huffText);
						if (nTextChar < 0)
						{
							// an error occurred.
							bSuccess = false;
							break;
						}
						Output.Append((char)nTextChar);
						nOutput++;
					}
					if (!bSuccess)
						break;
				}
				// alternate literal bits and the rest
				bLiteral = !bLiteral;
			}
			return bSuccess;
		}

		/// <summary>
		/// Builds the code one bit at a time and tries a match after each bit. Any negative result
		/// means failure to the caller.
		/// </summary>
		private int GetInputHuffCode(HuffDecode Huff)
		{
			int iCode = 0;
			int nLength = 0;
			int iResult = -1;
			do
			{
				int iBit = GetInputBit();
				if (iBit < 0)
					return -2; // input exhausted
				iCode <<= 1;
				iCode |= iBit;
				nLength++;
				iResult = Huff.IdentifyCode(iCode, nLength);
			} while (iResult == -1);
			return iResult;
		}

		/// <summary>
		/// Does not move nCurrent; the newline is excluded.
		/// </summary>
		public string GetRecord()
		{
			if (cbData < 1)
				return "";
			int iNext = IndexOf('\n', nCurrent);
			int nLength;
			if (iNext >= 0)
				nLength = iNext - nCurrent;
			else
				nLength = cbData - nCurrent;
			return Data.ToString(nCurrent, nLength);
		}

		/// <summary>
		/// Relies on records being in ascending key order. It checks the current record first,
		/// restarts from 0 if the key sorts before it, and otherwise sweeps forward. nCurrent is
		/// left at the first record not less than the key, and the result is true only on an exact
		/// prefix match.
		/// </summary>
		public bool Locate(string sField0)
		{
			int cbField0 = sField0.Length;
			int iCompare;
			int iNext, iLength;
			if (Data.Length < cbField0)
				return false;
			if ((nCurrent + cbField0) <= cbData)
			{
				iCompare = sField0.CompareTo(Data.ToString(nCurrent, cbField0));
				if (iCompare == 0) // bingo
					return true;
				if (iCompare < 0) // then sField0 < Data, so start at beginning
					nCurrent = 0;
			}
			else
			{
				// Not in current block, must be later one
				nCurrent = 0;
			}
			// Sweep through remainder.
			while (!EOB())
			{
				// Near the end of the block the compared prefix is shortened to the characters
				// that remain.
				if (sField0.CompareTo(Data.ToString(nCurrent, Math.Min(cbField0, cbData - nCurrent))) <= 0)
					break;
				// Skip the current record by locating
				// the next line feed.
				iNext = IndexOf('\n', nCurrent);
				if (iNext >= 0)
					iLength = iNext - nCurrent + 1;
				else
					iLength = cbData - nCurrent;
				nCurrent += iLength;
			}
			return (EOB()) ? false : sField0.CompareTo(Data.ToString(nCurrent, Math.Min(cbField0, cbData - nCurrent))) == 0;
		}

		/// <summary>
		/// Moves past the next newline, or to cbData after the last record.
		/// </summary>
		public bool Skip()
		{
			if (cbData < 1)
				return false;
			if (EOB())
				return false;
			int iNext = IndexOf('\n', nCurrent);
			if (iNext >= 0)
				nCurrent = iNext + 1;
			else
				nCurrent = cbData;
			return true;
		}

		/// <summary>
		/// Searching from nCurrent - 2 skips the newline that ends the previous record: with
		/// "aa\nbb\ncc" and nCurrent 6, the search finds the newline at 2 and nCurrent becomes 3.
		/// </summary>
		public bool SkipBack()
		{
			if (cbData < 1)
				return false;
			if (nCurrent < 2)
				return false;
			int iPrev = LastIndexOf('\n', (nCurrent - 2));
			if (iPrev >= 0)
				nCurrent = iPrev + 1;
			else
				nCurrent = 0;
			return true;
		}

		/// <summary>
		/// Each of the four tables is an int count from 1 to 10000 followed by (length, code,
		/// value) int triples. They are read in the order count, text, offset, length.
		/// </summary>
		private bool LoadHuffman(ref HuffDecode huffCount,
								 ref HuffDecode huffText,
								 ref HuffDecode huffLenO,
								 ref HuffDecode huffOffset)
		{
			int IHUFF = 256; // byte offset of the huffman table info.

			SeekAndLoad(IHUFF, SeekOrigin.Begin);
			for (int nLoop = 0; nLoop < 4; nLoop++)
			{
				int nValues = ReadInt();
				if (nValues < 1 || nValues > 10000)
					return false;
				int[] Values = new int[nValues];
				int[] Huffcodes = new int[nValues];
				int[] Lengths = new int[nValues];
				for (int i = 0; i < nValues; i++)
				{
					Lengths[i] = ReadInt();
					Huffcodes[i] = ReadInt();
					Values[i] = ReadInt();
				}
				switch (nLoop)
				{
				case 0:
					huffCount.SetTree(Values, Huffcodes, Lengths);
					break;
				case 1:
					huffText.SetTree(Values, Huffcodes, Lengths);
					break;
				case 2:
					huffOffset.SetTree(Values, Huffcodes, Lengths);
					break;
				case 3:
					huffLenO.SetTree(Values, Huffcodes, Lengths);
					break;
				}
			}
			return true;
		}
	}
}
