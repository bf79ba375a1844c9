/*
 * An exception for BSDL errors that can carry a source line number. Constructors without a line
 * number leave it at 0, and IsLineNumberValid is true only for positive values, so 0 or a negative
 * number means no line was recorded.
 */
using System;

namespace DeviceDatabase.BSDL
{
	public class BSDLException : ApplicationException
	{
		#region public プロパティ

		// 発生した行を表す整数値
		public int LineNumber
		{
			get { return lineNumber; }
		}

		// BSDLファイルの構文としてエラーならばtrue
		public bool IsLineNumberValid
		{
			get {
				if(lineNumber > 0) return true;
				return false;
			}
		}
		#endregion

		protected int lineNumber;

		public BSDLException()
		{
		}

		public BSDLException(string message) : base(message)
		{
		}

		public BSDLException(string message, int lineNumber) : base(message)
		{
			this.lineNumber = lineNumber;
		}

		public BSDLException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public BSDLException(string message, int lineNumber, Exception innerException)
			: base(message, innerException)
		{
			this.lineNumber = lineNumber;
		}
	}
}
