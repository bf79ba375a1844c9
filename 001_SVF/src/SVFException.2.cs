using System;

namespace SVF
{

	/// <summary>
	/// Problems found in a file, optionally tied to the line that caused them.
	/// </summary>
	public class SVFException : System.ApplicationException
	{
		protected int lineNumber;
		public int LineNumber
		{
			get { return lineNumber; }
		}
		public bool IsLineNumberValid
		{
			get
			{
				// Zero or negative counts as no line number, so the constructors that take no line
				// number leave the default of zero and report invalid.
				if(lineNumber > 0)
					return true;
				else
					return false;
			}
		}

		public SVFException()
			:
			base()
		{
		}

		public SVFException(string message)
			:
			base(message)
		{
		}

		public SVFException(string message, int lineNumber)
			:
			base(message)
		{
			this.lineNumber = lineNumber;
		}

		public SVFException(string message, Exception innerException)
			:
			base(message, innerException)
		{
		}

		public SVFException(string message, int lineNumber, Exception innerException)
			:
			base(message, innerException)
		{
			this.lineNumber = lineNumber;
		}
	}

}
