namespace Utils.DataBuffer {
	using System;
	using System.IO;
	using System.Text;

	using Utils.WordTree;

	/// <summary>
	/// Character case options for reading a data buffer.
	/// </summary>
	public enum DataBufferReadMode {
		DontChange,
		ToUpperCase,
		ToLowerCase,
		/// <summary>
		/// Used while keywords and binary constants are read: letters are read in upper case.
		/// </summary>
		StopOnWhiteSpace = ToUpperCase,
		/// <summary>
		/// Used while names are read: letters are read as they are.
		/// </summary>
		MoveToNextWord = DontChange
	}

	public enum DataBufferMode {
		Binary,
		Text,
		/// <summary>
		/// A full buffer grows by its whole size.
		/// </summary>
		WholeBuffer,
		/// <summary>
		/// A full buffer grows by the number of bytes given to the constructor.
		/// </summary>
		AppendAtEnd
	}

	/// <summary>
	/// A growing byte buffer that is read like a stream. Peek and GetByte step over the new line
	/// character and count the lines; the indexer returns the raw bytes.
	/// </summary>
	public class DataBuffer {
		private byte[] data;
		private int count;
		private int position;
		private int lineNumber = 1;
		private int growBy;
		private DataBufferMode mode;
		private char newLineChar = '\n';
		private DataBufferReadMode readMode = DataBufferReadMode.DontChange;

		/// <summary>
		/// Constructs a new instance of the DataBuffer class.
		/// </summary>
		/// <param name="capacity">The initial size of the buffer in bytes.</param>
		/// <param name="growBy">The number of bytes a full buffer grows by (AppendAtEnd).</param>
		/// <param name="mode">How a full buffer grows.</param>
		public DataBuffer(int capacity, int growBy, DataBufferMode mode) {
			data = new byte[Math.Max(capacity, 1)];
			this.growBy = Math.Max(growBy, 1);
			this.mode = mode;
		}

		/// <summary>
		/// Gets or sets the character that ends a line. Reads step over it and count it.
		/// </summary>
		public char NewLineChar {
			get {
				return newLineChar;
			}
			set {
				newLineChar = value;
			}
		}

		/// <summary>
		/// Gets or sets the case of the letters that Peek, GetByte and GetNextWord return.
		/// </summary>
		public DataBufferReadMode ReadMode {
			get {
				return readMode;
			}
			set {
				readMode = value;
			}
		}

		/// <summary>
		/// Returns the number of bytes stored.
		/// </summary>
		public int Count {
			get {
				return count;
			}
		}

		/// <summary>
		/// Returns the read position, an index usable with the indexer and Seek.
		/// </summary>
		public int Tell {
			get {
				return position;
			}
		}

		/// <summary>
		/// Returns the line of the read position, counted from 1.
		/// </summary>
		public int LineNumber {
			get {
				return lineNumber;
			}
		}

		/// <summary>
		/// Returns the index-th byte as it is stored.
		/// </summary>
		public byte this[int index] {
			get {
				if(index < 0 || index >= count) {
					throw new ArgumentOutOfRangeException("index");
				}

				return data[index];
			}
		}

		/// <summary>
		/// Appends a byte to the end of the buffer.
		/// </summary>
		/// <param name="value">The byte to be appended.</param>
		public void PutByte(byte value) {
			if(count == data.Length) {
				byte[] newData = new byte[data.Length + ((mode == DataBufferMode.WholeBuffer) ? data.Length : growBy)];
				Array.Copy(data, newData, count);
				data = newData;
			}

			data[count++] = value;
		}

		/// <summary>
		/// Returns the next byte without reading it.
		/// </summary>
		/// <returns>The next byte; -1 at the end of the buffer.</returns>
		public int Peek() {
			while(position < count && data[position] == newLineChar) {
				position++;
				lineNumber++;
			}

			if(position == count) {
				return -1;
			}

			int c = data[position];

			if(readMode == DataBufferReadMode.ToUpperCase && c >= 'a' && c <= 'z') {
				return c - 'a' + 'A';
			}

			if(readMode == DataBufferReadMode.ToLowerCase && c >= 'A' && c <= 'Z') {
				return c - 'A' + 'a';
			}

			return c;
		}

		/// <summary>
		/// Reads the next byte.
		/// </summary>
		/// <returns>The byte read; -1 at the end of the buffer.</returns>
		public int GetByte() {
			int c = Peek();

			if(c != -1) {
				position++;
			}

			return c;
		}

		/// <summary>
		/// Sets the read position and recounts the line number.
		/// </summary>
		/// <param name="offset">The position relative to the origin.</param>
		/// <param name="origin">The origin of the offset.</param>
		public void Seek(int offset, SeekOrigin origin) {
			int newPosition = offset + ((origin == SeekOrigin.Begin) ? 0 : ((origin == SeekOrigin.Current) ? position : count));

			if(newPosition < 0 || newPosition > count) {
				throw new ArgumentOutOfRangeException("offset");
			}

			for(;position > newPosition;position--) {
				if(data[position - 1] == newLineChar) {
					lineNumber--;
				}
			}

			for(;position < newPosition;position++) {
				if(data[position] == newLineChar) {
					lineNumber++;
				}
			}
		}

		/// <summary>
		/// Reads a word.
		/// </summary>
		/// <param name="charsBefore">The characters skipped before the word.</param>
		/// <param name="endChars">The characters that end the word; the end character is not read.</param>
		/// <returns>The word; an empty string if an end character or the end of the buffer comes first.</returns>
		public string GetNextWord(int[] charsBefore, int[] endChars) {
			StringBuilder word = new StringBuilder();

			while(Peek() != -1 && Array.IndexOf(charsBefore, Peek()) >= 0) {
				GetByte();
			}

			while(Peek() != -1 && Array.IndexOf(endChars, Peek()) < 0) {
				word.Append((char)GetByte());
			}

			return word.ToString();
		}
	}
}
