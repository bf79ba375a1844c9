namespace Utils.HEXFile {
	using System;

	/// <summary>
	/// The exception that is thrown when an Intel HEX file is invalid.
	/// </summary>
	public class HEXFileException : Exception {

		/// <summary>
		/// Constructs a new instance of the HEXFileException class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public HEXFileException(string message)
			: base(message) {
		}
	}
}
