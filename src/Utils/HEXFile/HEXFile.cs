namespace Utils.HEXFile {
	using System;
	using System.IO;
	using System.Text;
	using System.Collections.Generic;

	/// <summary>
	/// This class represents a data block of an Intel HEX file.
	/// </summary>
	public class HEXRecord {

		internal uint p_startAddress;
		internal byte[] p_data;

		/// <summary>
		/// Returns the start address of the data block.
		/// </summary>
		public uint startAddress {
			get {
				return p_startAddress;
			}
		}

		/// <summary>
		/// Returns the size, that is the number of bytes, of the data block.
		/// </summary>
		public int dataSize {
			get {
				return p_data.Length;
			}
		}

		/// <summary>
		/// Returns the index-th byte of the data block.
		/// <summary>
		public byte this[int index] {
			get {
				return p_data[index];
			}
		}

		/// <summary>
		/// Copies the specified number of bytes to the specified position in the destination array.
		/// </summary>
		/// <param name="srcIndex">The offset within the data block where the copy is started.</param>
		/// <param name="dstArray">The destination array.</param>
		/// <param name="dstIndex">The offset within the destination array to start the copy at.</param>
		/// <param name="length">The number of bytes to be copied.</param>
		public void CopyTo(int srcIndex, byte[] dstArray, int dstIndex, int length) {
			Array.Copy(p_data, srcIndex, dstArray, dstIndex, length);
		}
	}

	/// <summary>
	/// This class represents an Intel HEX file.
	/// </summary>
	public static class HEXFile {

		/// <summary>
		/// Converts a string of hexadecimal characters to a decimal integer.
		/// </summary>
		/// <param name="hex">The string containing the characters.</param>
		/// <param name="offset">The offset within the string to start the conversion at.</param>
		/// <param name="length">The number of characters to be converted.</param>
		/// <returns>The unsigned, 64 bit, decimal integer value of the string.</returns>
		private static ulong Hex2Dec(string hex, int offset, int length) {
			// digitWeight is the weight of the current digit; digits are read right to left, so it
			// grows 1, 16, 256, ... and at most 16 digits fit a ulong.
			ulong digitWeight = 1L;
			ulong ret = 0L;

			if(length < 0 || length > 16) {
				throw new ArgumentException("Number of characters must be between 0 and 16.");
			}

			if(offset + length > hex.Length) {
				throw new ArgumentException("Invalid string length.");
			}

			// Example: "1A" gives 0xA*1 + 0x1*16 = 26.
			for(int i = offset + length - 1;i >= offset;i--) {
				if(hex[i] >= '0' && hex[i] <= '9') {
					ret += (ulong)(hex[i] - '0') * digitWeight;
				} else if(hex[i] >= 'A' && hex[i] <= 'F') {
					ret += (ulong)((hex[i] - 'A') + 10) * digitWeight;
				} else if(hex[i] >= 'a' && hex[i] <= 'f') {
					ret += (ulong)((hex[i] - 'a') + 10) * digitWeight;
				} else {
					throw new Exception("Invalid hexadecimal characrer.");
				}

				digitWeight *= 16;
			}

			return ret;
		}

		/// <summary>
		/// Reads an Intel HEX file.
		/// </summary>
		/// <param name="filename">The name if the file to be read.</param>
		/// <returns>The list of the contained HEXRecords.</returns>
		/// <exception cref="HEXFileException">The file is invalid.</exception>
		public static List<HEXRecord> Load(string filename) {
			List<HEXRecord> ret = new List<HEXRecord>();
			List<byte> dataList = new List<byte>();
			bool isEOF = false;
			string line;
			int index;
			int i;
			int sum;
			int count;
			uint addr;
			int type;
			byte tempByte;
			uint upperAddr = 0;
			uint nextAddr = 0;
			bool isFirstDataRecord = true;
			HEXRecord hexRec = new HEXRecord();
			StreamReader streamReader = new StreamReader(filename, Encoding.ASCII);

			try {
				while(!isEOF) {
					line = streamReader.ReadLine();

					// Reaching the end of the stream before a type 1 record counts as an invalid
					// file.
					if(line == null) {
						throw new HEXFileException("Invalid HEX file.");
					}

					if(line.Length == 0 || line[0] != ':') {
						throw new HEXFileException("Invalid HEX file.");
					}

					// Record layout is ":" then count (2 chars), address (4), type (2), data from
					// index 9 on, then a 2-char checksum.
					count = (int)HEXFile.Hex2Dec(line, 1, 2);
					addr = (uint)HEXFile.Hex2Dec(line, 3, 4);
					type = (int)HEXFile.Hex2Dec(line, 7, 2);
					index = 9;
					// The running sum covers count, both address bytes, type and every data byte;
					// adding the checksum byte must make the low 8 bits zero.
					sum = (int)(count + type + (addr & 0xFF) + ((addr >> 8) & 0xFF));

					switch(type) {
						case 0:
							if(count <= 0) {
								throw new HEXFileException("Invalid HEX file.");
							}

							// isFirstDataRecord stays true until the first data record, so the first block
							// takes its start address from that record.
							if(isFirstDataRecord == true) {
								hexRec.p_startAddress = upperAddr + addr;
							}

							// A data record that does not continue exactly at nextAddr closes the
							// current block and starts a new one, so each HEXRecord holds one
							// contiguous address range.
							if(isFirstDataRecord == false && upperAddr + addr != nextAddr) {
								hexRec.p_data = dataList.ToArray();
								dataList.Clear();
								ret.Add(hexRec);
								hexRec = new HEXRecord(); 
								hexRec.p_startAddress = upperAddr + addr;
							}

							for(i = 0;i < count;i++) {
								tempByte = (byte)HEXFile.Hex2Dec(line, index, 2);
								dataList.Add(tempByte);
								index += 2;
								sum += tempByte;
							}

							isFirstDataRecord = false;
							// Example: upperAddr 0x00010000, addr 0x0100, count 16 gives nextAddr
							// 0x00010110.
							nextAddr = (uint)(upperAddr + addr + count);

							break;

						case 1:
							if(count != 0) {
								throw new HEXFileException("Invalid HEX file.");
							}

							isEOF = true;

							break;

						case 4:
							if(count != 2) {
								throw new HEXFileException("Invalid HEX file.");
							}

							// Type 4 sets the upper 16 address bits for all later data records;
							// e.g. "0800" makes upperAddr 0x08000000.
							upperAddr = (uint)HEXFile.Hex2Dec(line, index, 4);          index += 4;
							sum += (int)(upperAddr & 0xFF) + (int)((upperAddr >> 8) & 0xFF);
							upperAddr = (upperAddr << 16) & 0xFFFF0000;

							break;

						default:
							throw new HEXFileException("Invalid HEX file.");
					}

					// This runs for every record type, so the checksum is always checked,
					// including for the end-of-file record.
					sum = unchecked(sum + (int)HEXFile.Hex2Dec(line, index, 2));

					if((sum & 0xFF) != 0) {
						throw new HEXFileException("Invalid HEX file.");
					}
				}

				// The last open block is only stored once the end-of-file record is read; a file
				// with no data records yields an empty list.
				if(isFirstDataRecord == false) {
					hexRec.p_data = dataList.ToArray();
					dataList.Clear();
					ret.Add(hexRec);
				}
			} finally {
				if(streamReader != null) {
					streamReader.Dispose();
				}
			}

			return ret;
		}
	}
}
