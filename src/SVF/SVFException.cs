using System;

namespace SVF
{
    /// <summary>
    /// SVF exception message class.
    /// </summary>
    public partial class SVFException : Exception
    {
        /// <summary>
        /// A value of -1 means no line is known, and the message then has no line suffix.
        /// </summary>
        private int errorLine;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SVF.SVFException class.
        /// </summary>
        public SVFException()
            : this("SVF error.", -1, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SVF.SVFException class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public SVFException(string message)
            : this(message, -1, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SVF.SVFException class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="errorLine">The error line in the SVF file.</param>
        public SVFException(string message, int errorLine)
            : this(message, errorLine, null)
        {
            // The chained constructor has already set this field, so this assignment has no
            // further effect.
            this.errorLine = errorLine;
        }  

        /// <summary>
        /// Initializes a new instance of the SVF.SVFException class.
        /// </summary>
        /// <param name="errorLine">The error line in the SVF file.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public SVFException(int errorLine, Exception innerException)
            : this("SVF error.", errorLine, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SVF.SVFException class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public SVFException(string message, Exception innerException)
            : this(message, -1, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SVF.SVFException class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="errorLine">The error line in the SVF file.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public SVFException(string message, int errorLine, Exception innerException)
            : base(message + ((errorLine >= 0) ? (" Error at line " + errorLine + ".") : ""), innerException)
        {
            this.errorLine = errorLine;
        }
        
        #endregion

        /// <summary>
        /// Gets the error line in the SVF file.
        /// </summary>
        public int ErrorLine
        {
            get
            { 
                return errorLine;
            }
        }
    }

    /// <summary>
    /// Problems found in a file, optionally tied to the line that caused them.
    /// </summary>
    public partial class SVFException
    {
        /// <summary>
        /// Gets the error line in the SVF file; the same value as ErrorLine.
        /// </summary>
        public int LineNumber
        {
            get { return errorLine; }
        }
        public bool IsLineNumberValid
        {
            get
            {
                // Zero or negative counts as no line number, so the constructors that take no line
                // number (-1) report invalid.
                if(errorLine > 0)
                    return true;
                else
                    return false;
            }
        }
    }
}
