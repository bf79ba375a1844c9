using System;

namespace SVF
{
    /// <summary>
    /// Contains the arguments for the progress event of the SVFFile class.
    /// </summary>
    public class SVFProgressEventArgs : EventArgs
    {
        private int progress;

        /// <summary>
        /// Initializes a new instance of the SVF.SVFProgressEventArgs class.
        /// </summary>
        public SVFProgressEventArgs()
            : this(0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SVF.SVFProgressEventArgs class.
        /// </summary>
        /// <param name="percent">The progress percent.</param>
        public SVFProgressEventArgs(int percent)
        {
            Progress = percent;
        }
    
        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                if ((value < 0) || (value > 100))
                {
                    throw new ArgumentOutOfRangeException("value", "The progress percent value must be between 0 and 100.");
                }

                progress = value;
            }
        }

        /// <summary>
        /// Gets the progress percent.
        /// </summary>
        public int Percent
        {
            get
            {
                return progress;
            }
        }
    }
}
