namespace Utils.WordTree {
	using System;

	using Utils.DataBuffer;

	/// <summary>
	/// This class represents an element of a word tree.
	/// </summary>
	internal class WordTreeNode {
		/// <summary>
		/// One child slot per valid character, indexed by that character's position in the sorted
		/// validChars array.
		/// </summary>
		public WordTreeNode[] nodes;
		public int index;

		/// <summary>
		/// Constructs a new instance of the WordTreeNode class.
		/// </summary>
		/// <param name="charNum">The number of valid chars in the word tree.</param>
		public WordTreeNode(int charNum) {
			nodes = new WordTreeNode[charNum];

			for(int i = 0;i < charNum;i++) {
				nodes[i] = null;
			}

			// -1 marks a node that ends no inserted word; Contains returns it unchanged for
			// prefixes.
			index = -1;
		}
	}

	/// <summary>
	/// This class implements a data structure called word tree.
	/// <summary>
	public class WordTree {
		private WordTreeNode root;
		private char[] validChars;

		/// <summary>
		/// Constructs a new instance of the WordTree class.
		/// </summary>
		/// <param name="validChars">Valid chars of the words to be contained in the word tree.</param>
		public WordTree(char[] validChars) {
			this.validChars = new char[validChars.Length];
			Array.Copy(validChars, this.validChars , validChars.Length);
			// The copy is sorted because lookups use Array.BinarySearch, which needs ascending
			// order.
			Array.Sort(this.validChars);
			root = new WordTreeNode(this.validChars.Length);
		}

		/// <summary>
		/// Inserts a new word to the word tree.
		/// </summary>
		/// <param name="word">The word to be inserted.</param>
		/// <param name="index">The index number which will be returned when the word is found in the word tree.</param>
		/// <exception cref="ArgumentNullException">The specified word is null reference.</exception>
		/// <exception cref="ArgumentException">The reference or any character of the word contains something invalid.</exception>
		/// <exception cref="ArgumentOutOfRangeException">The specified index is out of range.</exception>
		public void Insert(string word, int index) {
			if(word == null) {
				throw new ArgumentNullException("word");
			}

			if(index < 0) {
				throw new ArgumentException("Index must be non-negative.", "index");
			}

			WordTreeNode tmp = root;
			int charIndex = -1;

			for(int i = 0;i < word.Length;i++) {
				charIndex = Array.BinarySearch(validChars, word[i]);
				
				if(charIndex < 0) {
					throw new ArgumentException("The word contains invalid characrers.", "word");
				}
				
				if(tmp.nodes[charIndex] == null) {
					tmp.nodes[charIndex] = new WordTreeNode(validChars.Length);
				}

				tmp = tmp.nodes[charIndex];
			}

			// Inserting the same word again overwrites its index; an empty word sets the index on
			// the root.
			tmp.index = index;
		}

		/// <summary>
		/// Searches the specified word in the word tree.
		/// </summary>
		/// <param name="word">The word to be searched.</param>
		/// <returns>Index of the word if it was found; -1 otherwise.</returns>
		/// <exception cref="ArgumentException">The word contains something wrong.</exception>
		public int Contains(string word) {
			WordTreeNode tmp = root;
			int charIndex = -1;

			// A null word throws here, as this overload has no null check; a character outside
			// validChars returns -1 instead of throwing.
			for(int i = 0;i < word.Length;i++) {
				charIndex = Array.BinarySearch(validChars, word[i]);

				if(charIndex < 0) {
					return -1;
				}
				
				if(tmp.nodes[charIndex] == null) {
					return -1;
				}

				tmp = tmp.nodes[charIndex];
			}

			return tmp.index;
		}

		/// <summary>
		/// Searches a word in a stream.
		/// </summary>
		/// <param name="buffer">The buffer to be searched.</param>
		/// <param name="charsBefore">The sequence of characters which must exist before starting to search the word in the stream.</param>
		/// <param name="endChars">The sequence of characters which can be recognized as the end of the word.</param>
		/// <returns>Index of the word if it was found; -1 otherwise.</returns>
		/// <exception cref="ArgumentNullException">Any argument is null.</exception>
		/// <exception cref="ArgumentException">Invalid argument is specified.</exception>
		public int Contains(DataBuffer buffer, int[] charsBefore, int[] endChars) {
			if(buffer == null) {
				throw new ArgumentNullException("buffer");
			}

			if(charsBefore == null) {
				throw new ArgumentNullException("charsBefore");
			}
			
			if(endChars == null) {
				throw new ArgumentNullException("endChars");;
			}
			
			if(endChars.Length == 0) {
				throw new ArgumentException("Length of the endChars[] array must be greater than zero.", "endChars");
			}

			WordTreeNode tmp = root;
			int charIndex = -1;
			int nextChar = -1;
			bool isFound = false;

			// Leading characters listed in charsBefore are consumed; the search starts at the
			// first byte not in that list, or fails on end of data.
			if(charsBefore.Length > 0) {
				while(true) {
					nextChar = buffer.Peek();
					
					if(nextChar == -1) {
						return -1;
					}

					isFound = true;

					for(int i = 0;i < charsBefore.Length;i++) {
						if(nextChar == charsBefore[i]) {
							isFound = false;
							break;
						}
					}

					if(isFound == true) {
						break;
					}

					buffer.GetByte();
				}
			}

			isFound = false;
			
			// Reading stops at the first end character, which stays in the buffer; each other byte
			// is consumed and must follow the tree, else -1.
			while(true) {
				nextChar = buffer.Peek();
				
				for(int i = 0;i < endChars.Length;i++) {
					if(endChars[i] == nextChar) {
						isFound = true;
						break;
					}
				}

				if(isFound == true) {
					break;
				}

				buffer.GetByte();
				// If Peek returned -1 and -1 is not an end character, the cast yields a character
				// outside validChars and the search returns -1.
				charIndex = Array.BinarySearch(validChars, (char)nextChar);
				
				if(charIndex < 0) {
					return -1;
				}
				
				if(tmp.nodes[charIndex] == null) {
					return -1;
				}

				tmp = tmp.nodes[charIndex];
			}

			return tmp.index;
		}
	}
}
