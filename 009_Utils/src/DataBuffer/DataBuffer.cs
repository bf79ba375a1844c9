namespace Utils.DataBuffer {
	using Utils.WordTree;

	/// <summary>
	/// Character case options for reading a data buffer.
	/// </summary>
	public enum DataBufferReadMode {
		DontChange,
		ToUpperCase,
		ToLowerCase
	}

	public enum DataBufferMode {
		Binary,
		Text
	}
}
