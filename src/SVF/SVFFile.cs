/*
 * Reads an SVF text file into an in-memory DataBuffer and then replays it command by command on an
 * IJTAG cable. While loading, the text is upper-cased, comments are dropped, whitespace runs
 * become single spaces and line breaks are kept as '\n'. Load must finish before Process, which
 * throws while isLoaded is false. Process resets the cable and every stored length, matches each
 * command word through a WordTree built from svfKeywords, and hands it to a ProcessXXX method that
 * parses its operands from the shared buffer position and calls the cable. The header, trailer and
 * last SDR/SIR fields persist between commands, so a later command of the same length may omit
 * TDI, MASK or SMASK and reuse the previous values.
 */
using System;
using System.IO;

using CableInterface.JTAG;

using Utils.DataBuffer;
using Utils.WordTree;

namespace SVF
{
    /// <summary>
    /// Provides the loading and processing methods
    /// of an SVF file.
    /// </summary>
    public class SVFFile
    {
        // Keywords
        private enum Keyword
        {
            /// <summary>
            /// Values after InvalidKeyword count up from 0 in the same order as svfKeywords,
            /// because the constructor inserts each word under its array index and the parser casts
            /// that index back to Keyword; changing one list without the other mismatches every
            /// later keyword. RESET through IRUPDATE are the sixteen TAP states: ProcessSTATE
            /// checks that a word lies in this contiguous range and passes its offset from RESET to
            /// the cable, so those entries must stay adjacent and in this order.
            /// </summary>
            InvalidKeyword = -1,

            // svf commands
            ENDDR, ENDIR, FREQUENCY, HDR, HIR, PIO, PIOMAP,
            RUNTEST, SDR, SIR, STATE, TDR, TIR, TRST,

            // additional keywords
            RESET, IDLE, DRSELECT, DRCAPTURE, DRSHIFT, DREXIT1,
            DRPAUSE, DREXIT2, DRUPDATE, IRSELECT, IRCAPTURE, IRSHIFT,
            IREXIT1, IRPAUSE, IREXIT2, IRUPDATE, HZ, TDI, TDO, MASK,
            SMASK, TCK, SCK, SEC, MAXIMUM, ENDSTATE, ON, OFF, Z, ABSENT
        };

        // Words that are stored in the tree in capital letters.
        private string[] svfKeywords = new string[] {
            "ENDDR", "ENDIR", "FREQUENCY", "HDR", "HIR", "PIO", "PIOMAP",
            "RUNTEST", "SDR", "SIR", "STATE", "TDR", "TIR", "TRST", 
            
            "RESET", "IDLE", "DRSELECT", "DRCAPTURE", "DRSHIFT", "DREXIT1", 
            "DRPAUSE", "DREXIT2", "DRUPDATE", "IRSELECT", "IRCAPTURE", "IRSHIFT",
            "IREXIT1", "IRPAUSE", "IREXIT2", "IRUPDATE", "HZ", "TDI", "TDO", "MASK",
            "SMASK", "TCK", "SCK", "SEC", "MAXIMUM", "ENDSTATE", "ON", "OFF", "Z", "ABSENT"
        };

        // Stop characters while processing the SVF file
        private int[] endChars = new int[] {
            (int) ' ', -1, (int) ';', (int) '(', (int) '\n'
        };

        // Previous characters while comparing a word
        private int[] charsBefore = new int[] {
            (int) ' '
        };

        #region ProgressChanged Event

        /// <summary>
        /// Raised with a percentage: 0 when Load ends and when Process starts, then at steps of at
        /// least 5 percent of the buffer while commands and long hex data are read, and 100 when
        /// Process finishes. Handlers run synchronously inside Load and Process on the calling
        /// thread.
        /// </summary>
        public event SVFProgressEventDelegate ProgressChanged;

        #endregion
      
        // Jtag interface
        private IJTAG jtag;

        // For progress update
        private int previousPosition;
        /// <summary>
        /// Minimum move of the buffer position between two progress events; Load sets it to 5
        /// percent of the buffer length, so a buffer under 20 bytes gives 0 and every update raises
        /// an event.
        /// </summary>
        private int delta;
        /// <summary>
        /// Holds the text written by Load; every parser method reads and advances its single shared
        /// position, so the order of calls follows the order of the SVF text.
        /// </summary>
        private DataBuffer buffer;

        // Keyword tree
        private WordTree keywords;
        
        // File is loaded when the value of this variable is true
        private bool isLoaded;

        #region HDR variables

        /// <summary>
        /// Data header from the last HDR: its length in bits and whether its TDO is compared. The
        /// arrays are reused by a later HDR of the same length that omits a value, and are passed
        /// to the cable through SetHDR.
        /// </summary>
        private int dataHeaderLength;
        private bool dataHeaderCompare;
        private byte[] dataHeaderTDI;
        private byte[] dataHeaderTDO;
        private byte[] dataHeaderMASK;
        private byte[] dataHeaderSMASK;

        /// <summary>
        /// Instruction header from the last HIR, kept and reused the same way as the data header
        /// and passed through SetHIR.
        /// </summary>
        private int instructionHeaderLength;
        private bool instructionHeaderCompare;
        private byte[] instructionHeaderTDI;
        private byte[] instructionHeaderTDO;
        private byte[] instructionHeaderMASK;
        private byte[] instructionHeaderSMASK;

        #endregion

        #region TDR variables

        /// <summary>
        /// Data trailer from the last TDR, with the same reuse rules as the headers, passed through
        /// SetTDR.
        /// </summary>
        private int dataTrailerLength;
        private bool dataTrailerCompare;
        private byte[] dataTrailerTDI;
        private byte[] dataTrailerTDO;
        private byte[] dataTrailerMASK;
        private byte[] dataTrailerSMASK;

        /// <summary>
        /// Instruction trailer from the last TIR, with the same reuse rules, passed through SetTIR.
        /// </summary>
        private int instructionTrailerLength;
        private bool instructionTrailerCompare;
        private byte[] instructionTrailerTDI;
        private byte[] instructionTrailerTDO;
        private byte[] instructionTrailerMASK;
        private byte[] instructionTrailerSMASK;

        #endregion

        #region Last SDR/SIR

        /// <summary>
        /// Length and bit arrays of the last SDR. A following SDR of the same length may omit TDI,
        /// MASK or SMASK and the values kept here are shifted again; a length change forces a new
        /// TDI and resets any omitted mask to all ones.
        /// </summary>
        private int dataLength;
        private byte[] dataTDI;
        private byte[] dataTDO;
        private byte[] dataMASK;
        private byte[] dataSMASK;

        /// <summary>
        /// Length and bit arrays of the last SIR, reused by the next SIR under the same rules as
        /// the SDR fields.
        /// </summary>
        private int instructionLength;
        private byte[] instructionTDI;
        private byte[] instructionTDO;
        private byte[] instructionMASK;
        private byte[] instructionSMASK;

        #endregion

        /// <summary>
        /// Run and end states used by RUNTEST. A RUNTEST that names a run state sets both; one
        /// without it keeps the values of the previous RUNTEST. ProcessCommands resets both to
        /// RunTestIdle.
        /// </summary>
        private TAPControllerState runState = TAPControllerState.RunTestIdle;
        private TAPControllerState endState = TAPControllerState.RunTestIdle;

        /// <summary>
        /// Initializes a new instance of the SVFFile class.
        /// </summary>
        public SVFFile()
        {
            // Initialize keyword tree
            // There are 26 English letters and 2 numbers
            char[] alphabet = new char[26 + 2];

            // The tree alphabet covers 'A' to 'Z' at indices 0 to 25, which is enough for letters
            // because Load upper-cases them before they are stored.
            for (int i = 0; i < 26; i++)
            {
                alphabet[i] = (char) ((int) 'A' + i);
            }

            // '1' and '2' are the only digits any keyword contains, in DREXIT1, DREXIT2, IREXIT1
            // and IREXIT2.
            alphabet[26] = '1';
            alphabet[27] = '2';

            keywords = new WordTree(alphabet);

            // Each word is stored with its array index, which equals its Keyword value.
            for (int i = 0; i < svfKeywords.Length; i++)
            {
                keywords.Insert(svfKeywords[i], i);
            }
        }

        // Updates the progress indication during the file processing.
        private void UpdateProgress(int pos)
        {
            // Nothing is reported until Load has finished and set delta for the current buffer.
            if (!isLoaded)
            {
                return;
            }

            // An event fires only after the position has moved by at least delta since the last
            // one. With 1000 buffered bytes delta is 50, so moving from 60 to 120 raises 12
            // percent and records 120 as the new starting point.
            if (pos - previousPosition >= delta)
            {
                // The product is taken in double so that pos * 100 cannot overflow int on large
                // buffers.
                int percent = (int) (pos * 100.0 / buffer.Count);
                previousPosition = pos;
                RaiseProgressChangedEvent(percent);
            }
        }

        // Performs the actual raising of the ProgressChanged event.
        private void RaiseProgressChangedEvent(int percent)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot leave a null to invoke.
            SVFProgressEventDelegate handler = ProgressChanged;

            if (handler != null)
            {
                handler(this, new SVFProgressEventArgs(percent));
            }
        }

        // Checks whether the character is a valid character.
        private bool IsValidChar(char ch)
        {
            // Only upper-case letters are tested because Load converts 'a' to 'z' before calling
            // this. Any other character, such as ',' or '=', makes Load throw.
            if ((ch >= 'A') && (ch <= 'Z') || (ch >= '0') && (ch <= '9') ||
               (ch == '(') || (ch == ')') || (ch == ';') || (ch == '.') ||
               (ch == '+') || (ch == '-'))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads and pre-processes the SVF file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public void Load(string fileName)
        {
            // Cleared first so that if anything below throws, Process refuses to run on a
            // half-built buffer.
            isLoaded = false;
            FileStream file = null;

            try
            {
                // Open failures such as a missing file or denied access come back as SVFException
                // with the original exception inside.
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception e)
            {
                throw new SVFException("Unable to open the SVF file.", e);
            }

            try
            {
                file.Seek(0, SeekOrigin.End);
                // The length is found by seeking to the end; it only sizes the buffer, and the
                // reading below goes byte by byte until ReadByte returns -1.
                int fileLength = (int) file.Position;
                file.Seek(0, SeekOrigin.Begin);

                // Initial capacity is a quarter of the file length and the growth step an eighth,
                // both rounded up; a 1000-byte file gives 250 and 125.
                int capacity = (fileLength + 3) / 4;
                int growBy = (fileLength + 7) / 8;

                buffer = new DataBuffer(capacity, growBy, DataBufferMode.WholeBuffer);
                // GetHexData compares raw buffer bytes with NewLineChar to step over line breaks
                // that Load keeps inside hex data.
                buffer.NewLineChar = '\n';

                // The loader is a small state machine over single bytes; the meaning of each state
                // is given with the LoadState enum.
                LoadState state = LoadState.Start;
                // A value above zero means the reader is inside a '( ... )' group, where no
                // separating spaces are written, so hex data is stored as an unbroken run of
                // digits apart from line breaks.
                int parenthesesCounter = 0;
                // Counts lines from 1 for errors thrown while loading; once loading is done,
                // errors use buffer.LineNumber instead.
                int lineNumber = 1;

                while (true)
                {
                    int ch = file.ReadByte();

                    // A line break or CR that is the last byte of the file writes nothing, because
                    // the loop ends here before the pending Newline state runs.
                    if (ch == -1)
                    {
                        break;
                    }

                    // Upper-casing here lets IsValidChar, the keyword tree and the hex parser deal
                    // only with capitals; it also turns lower-case hex digits and the exponent
                    // mark 'e' into capitals.
                    if ((ch >= 'a') && (ch <= 'z'))
                    {
                        ch = ch - 'a' + 'A';
                    }

                    // Bytes are taken one at a time as characters, so any byte above 127 is not a
                    // valid character and makes Load throw.
                    char c = (char) ch;

                    switch (state)
                    {
                        case LoadState.Start:

                            switch (c)
                            {
                                // A CR may be followed by LF or stand alone; Newline1 handles both
                                // so either form counts as one line.
                                case '\r':
                                    state = LoadState.Newline1;
                                    break;

                                case '\n':
                                    state = LoadState.Newline2;
                                    break;

                                // Whitespace is not copied yet; UnnecessaryChar decides whether
                                // one space is needed once the next real character arrives.
                                case '\t':
                                case ' ':
                                    state = LoadState.UnnecessaryChar;
                                    break;

                                // Only '//' starts a comment here; Comment1 throws if the next
                                // character is anything else.
                                case '/':
                                    // First character beginning a comment
                                    state = LoadState.Comment1;
                                    break;

                                case '!':
                                    // Character beginning a comment
                                    state = LoadState.Comment2;
                                    break;

                                default:
                                    // Characters are copied as they are with no space inserted, so
                                    // 'TDI(' stays joined; the keyword tree stops a word at '('
                                    // through endChars.
                                    if (!IsValidChar(c))
                                    {
                                        throw new SVFException("Invalid character.", lineNumber);
                                    }

                                    buffer.PutByte((byte) c);

                                    if (c == '(')
                                    {
                                        parenthesesCounter++;
                                    }

                                    // An unmatched ')' leaves the counter at zero rather than
                                    // going negative, so a stray closer does not suppress later
                                    // spaces.
                                    if (c == ')')
                                    {
                                        if (parenthesesCounter > 0)
                                        {
                                            parenthesesCounter--;
                                        }
                                    }
                                    break;
                            }
                            break;

                        case LoadState.UnnecessaryChar:

                            // Further blanks in the run are dropped; a run that ends in a line
                            // break or a comment writes no space at all.
                            switch (c)
                            {
                                case '\t':
                                case ' ':
                                    break;

                                case '\r':
                                    state = LoadState.Newline1;
                                    break;

                                case '\n':
                                    state = LoadState.Newline2;
                                    break;

                                case '/':
                                    state = LoadState.Comment1;
                                    break;

                                case '!':
                                    state = LoadState.Comment2;
                                    break;

                                default:
                                    if (!IsValidChar(c))
                                    {
                                        throw new SVFException("Invalid character.", lineNumber);
                                    }

                                    // Outside parentheses the whole run becomes one space, so 'SDR
                                    // \t 8' is stored as 'SDR 8'; inside parentheses nothing is
                                    // written, so '( 0F )' becomes '(0F)'.
                                    if (parenthesesCounter == 0)
                                    {
                                        buffer.PutByte((byte) ' ');
                                    }

                                    buffer.PutByte((byte) c);

                                    if (c == '(')
                                    {
                                        parenthesesCounter++;
                                    }

                                    if (c == ')')
                                    {
                                        if (parenthesesCounter > 0)
                                        {
                                            parenthesesCounter--;
                                        }
                                    }

                                    state = LoadState.Start;
                                    break;
                            }
                            break;

                        case LoadState.Comment1:
                            // The second character is a '/' character - comment
                            if (c == '/')
                            {
                                state = LoadState.Comment2;
                            }
                            else
                            {
                                throw new SVFException("Invalid comment.", lineNumber);
                            }
                            break;

                        // Comment text is skipped without any character check; only CR or LF ends
                        // the comment.
                        case LoadState.Comment2:

                            switch (c)
                            {
                                case '\n':
                                    state = LoadState.Newline2;
                                    break;

                                case '\r':
                                    state = LoadState.Newline1;
                                    break;
                            }
                            break;

                        case LoadState.Newline1:

                            // For a lone CR the byte just read belongs to the next line, so the
                            // stream is stepped back one byte and that byte is read again in
                            // Start.
                            if (c != '\n')
                            {
                                // Return the pointer to the previous character.
                                file.Seek(-1, SeekOrigin.Current);
                            }

                            // Every line break is stored as one '\n', even inside parentheses,
                            // whether the file used CR, LF or CR LF.
                            buffer.PutByte((byte) '\n');
                            lineNumber++;

                            // Outside parentheses a space follows the break, so a command split
                            // over two lines still has its words separated and the keyword tree
                            // finds the space it expects before the next word.
                            if (parenthesesCounter == 0)
                            {
                                buffer.PutByte((byte) ' ');
                            }

                            state = LoadState.Start;
                            break;

                        // This state is entered on '\n', so the byte read now already belongs to
                        // the next line and is pushed back with a seek.
                        case LoadState.Newline2:

                            // Return the pointer to the previous character.
                            file.Seek(-1, SeekOrigin.Current);
                            buffer.PutByte((byte) '\n');
                            lineNumber++;

                            if (parenthesesCounter == 0)
                            {
                                buffer.PutByte((byte) ' ');
                            }

                            state = LoadState.Start;
                            break;
                    }
                }

                // Set only after the whole file has been read without an exception.
                isLoaded = true;
                delta = (int) (buffer.Count * 0.05); // 5 percent

            }

            finally
            {
                // The file is closed and a 0 percent event is raised whether loading succeeded or
                // threw.
                file.Close();
                RaiseProgressChangedEvent(0);
            }
        }

        // From this point, the SVF file has a well-known orderly structure.
        #region Integer and Double Number

        private int GetIntegerNumber()
        {
            // Leading spaces are skipped so callers can start reading right after a keyword.
            while (buffer.Peek() == ' ')
            {
                buffer.GetByte();
            }

            // Start of the digits; reading returns here after the counting pass, and on failure
            // the caller is left at this point.
            int pos = buffer.Tell;

            int digitCount = 0;
            int deg = 1;

            try
            {
                // The first pass only counts digits and builds the place value of the leading
                // digit, so "345" gives digitCount = 3 and deg = 100.
                while (true)
                {
                    int c = buffer.GetByte();

                    if ((c < '0') || (c > '9'))
                    {
                        break;
                    }

                    digitCount++;

                    if (digitCount > 1)
                    {
                        // checked makes an eleventh digit throw, because deg would reach 10^10,
                        // which does not fit in int; at most ten digits get through.
                        deg = checked(deg * 10);
                    }
                }
            }
            catch (OverflowException e)
            {
                buffer.Seek(pos, SeekOrigin.Begin);
                throw new SVFException("Invalid integer number.", buffer.LineNumber, e);
            }

            // The counting pass also consumed the first non-digit, so reading restarts at the
            // first digit.
            buffer.Seek(pos, SeekOrigin.Begin);

            // No digits at all, for example a leading '+', '-' or '.', is an error; the buffer is
            // already back at the start of the token.
            if (digitCount == 0)
            {
                throw new SVFException("Invalid integer number.", buffer.LineNumber);
            }

            long number = 0;

            // Second pass: '345' gives 3*100 + 4*10 + 5*1 = 345. It reads exactly digitCount
            // bytes, leaving the position on the character after the number.
            for (int i = 0; i < digitCount; i++)
            {
                number += (long) (buffer.GetByte() - '0') * deg;
                deg = deg / 10;
            }

            // A ten-digit value above Int32.MaxValue is refused rather than wrapped.
            if (number > Int32.MaxValue)
            {
                throw new SVFException("Invalid integer number.", buffer.LineNumber);
            }

            return (int) number;
        }

        /// <summary>
        /// Parses an unsigned number of the form digits, optional '.digits', optional 'E' with sign
        /// and digits. The integer part must exist and fit in an int, and a failure in either
        /// integer part is rethrown as an invalid real number, which RUNTEST relies on to tell a
        /// number from a state name.
        /// </summary>
        private double GetRealNumber()
        {
            double realNumber = 0.0;
            double deg = 0.0;
            int exponent = 0;

            try
            {
                realNumber = GetIntegerNumber();
            }
            catch (SVFException ex)
            {
                throw new SVFException("Invalid real number.", buffer.LineNumber, ex);
            }

            // The decimal point exists in the real number
            if (buffer.Peek() == '.')
            {
                // Each fraction digit is weighted by the next power of ten below one: '2.25' adds
                // 2*0.1 and 5*0.01 to 2.
                buffer.GetByte();
                deg = 0.1;

                while (true)
                {
                    int c = buffer.Peek();

                    if ((c < '0') || (c > '9'))
                    {
                        break;
                    }

                    buffer.GetByte();

                    // A zero digit adds nothing, but deg still shrinks so the digits after it keep
                    // their place.
                    if (c != '0')
                    {
                        realNumber += ((c - '0') * deg);
                    }

                    deg *= 0.1;
                }
            }

            int e = buffer.Peek();

            // The real number has an exponent
            if ((e == 'e') || (e == 'E'))
            {
                buffer.GetByte();

                // deg is reused as the factor applied once per exponent step: 10 for a positive
                // exponent and 0.1 after '-'.
                switch (buffer.Peek())
                {
                    case '+':
                        buffer.GetByte();
                        deg = 10.0;
                        break;

                    case '-':
                        buffer.GetByte();
                        deg = 0.1;
                        break;

                    case ',':
                        deg = 10.0;
                        break;

                    default:
                        deg = 10.0;
                        break;
                }

                try
                {
                    exponent = GetIntegerNumber();
                }
                catch (SVFException ex)
                {
                    throw new SVFException("Invalid real number.", buffer.LineNumber, ex);
                }

                // '1.5E-3' multiplies 1.5 by 0.1 three times, giving 0.0015; an exponent of 0
                // leaves the value unchanged.
                for (int i = 0; i < exponent; i++)
                {
                    realNumber *= deg;
                }
            }

            return realNumber;
        }
        #endregion

        #region Hexadecimal Data

        /// <summary>
        /// Reads '(hex)' into data for a field of bitLength bits, least significant byte first.
        /// data is passed by ref so the caller's field is reused when its size matches and replaced
        /// otherwise; for a length of 0 it is left as it was.
        /// </summary>
        private void GetHexData(ref byte[] data, int bitLength)
        {
            if (bitLength < 0)
            {
                throw new ArgumentException("Length must be non-negative.", "bitLength");
            }

            while (buffer.Peek() == ' ')
            {
                buffer.GetByte();
            }

            // The opening parenthesis may follow the keyword directly or after spaces.
            if (buffer.GetByte() != '(')
            {
                throw new SVFException("Missing '(' before hexadecimal data.", buffer.LineNumber);
            }

            // Byte array length
            int byteCount = (bitLength + 7) / 8;
            // Each hex digit carries four bits: 10 bits need 2 bytes and 3 digits.
            int charCount = (bitLength + 3) / 4;

            // Position just after '(', used only for progress reporting.
            int oldPos = buffer.Tell;

            // Allocates the byte array if needed
            if (byteCount > 0)
            {
                if (data == null)
                {
                    data = new byte[byteCount];
                }
                else if (data.Length != byteCount)
                {
                    data = new byte[byteCount];
                }
            }

            int digitCount = 0;
            int ch;

            // The forward pass only counts digits; it stops at the first non-hex byte, which must
            // be ')'.
            while (true)
            {
                ch = buffer.GetByte();

                if (((ch < '0') || (ch > '9')) && ((ch < 'a') || (ch > 'f')) && ((ch < 'A') || (ch > 'F')))
                {
                    break;
                }

                digitCount++;
            }

            if (ch != ')')
            {
                throw new SVFException("Invalid character in the hexadecimal data.", buffer.LineNumber);
            }

            // More digits than needed are accepted; only the charCount digits nearest ')' are
            // converted, so extra leading digits are ignored.
            if (charCount > digitCount)
            {
                throw new SVFException("Size of the hexadecimal data is too small.", buffer.LineNumber);
            }

            // Tell is now past ')', so Tell - 1 is ')' and Tell - 2 is the last, least significant
            // digit.
            int pointer = buffer.Tell - 2;
            int posPointer = pointer;
            // state 0 expects a low nibble and 1 a high nibble; val builds the current byte.
            int state = 0;
            int temp = 0;
            int val = 0;
            int byteIndex = 0;

            if (byteCount > 0)
            {
                for (int i = 0; i < charCount; i++)
                {
                    // The indexer reads raw bytes, so line-break characters kept by Load inside
                    // the parentheses are stepped over here.
                    temp = buffer[pointer];

                    while (temp == buffer.NewLineChar)
                    {
                        pointer--;
                        temp = buffer[pointer];
                    }

                    pointer--;

                    if ((temp >= '0') && (temp <= '9'))
                    {
                        temp -= '0';
                    }
                    else if ((temp >= 'A') && (temp <= 'F'))
                    {
                        temp = temp - 'A' + 10;
                    }
                    else
                    {
                        temp = temp - 'a' + 10;
                    }

                    // Digits are taken from right to left: for '(1A3)' with 12 bits, '3' and 'A'
                    // make data[0] = 0xA3, and '1' is left pending and stored as data[1] = 0x01
                    // after the loop.
                    switch (state)
                    {
                        case 0:
                            val = temp & 0xf;
                            state = 1;
                            break;
                        case 1:
                            val += (temp << 4) & 0xf0;
                            data[byteIndex] = (byte) val;
                            byteIndex++;
                            state = 0;
                            break;
                    }

                    // As pointer moves back from the last digit, this value rises from oldPos by
                    // the number of bytes read, so long hex strings report progress as if read
                    // forward.
                    UpdateProgress(oldPos - pointer + posPointer);
                }

                // An odd digit count leaves the top nibble alone in the last byte.
                if (state == 1)
                {
                    data[byteIndex] = (byte) val;
                }
            }
        }
        #endregion

        // Works for the SVF commands HDR, HIR, SDR, SIR, TDR and TIR
        private void FillMaskWithAllCares(ref byte[] data, int bitLength)
        {
            // Callers reach this only with a positive length, since header and trailer commands
            // test length > 0 and SDR and SIR refuse 0 before it.
            if (bitLength <= 0)
            {
                throw new ArgumentException("Length must be greater than zero.", "bitLength");
            }

            // Sizing matches GetHexData, so a mask lines up byte for byte with its data.
            int byteCount = (bitLength + 7) / 8;

            if (data == null)
            {
                data = new byte[byteCount];
            }
            else if (data.Length != byteCount)
            {
                data = new byte[byteCount];
            }

            for (int i = 0; i < bitLength / 8; i++)
            {
                data[i] = 0xff;
            }

            // The remaining bits go into the low end of the last byte: 12 bits give data[0] = 0xFF
            // and data[1] = 0x0F, matching the least-significant-first order of GetHexData.
            if ((bitLength % 8) != 0)
            {
                int temp = 0;

                for (int i = 0; i < (bitLength % 8); i++)
                {
                    temp <<= 1;
                    temp |= 1;
                }

                data[byteCount - 1] = (byte) temp;
            }
        }

        /// <summary>
        /// Used by commands whose operands are fixed; commands with optional clauses consume ';'
        /// themselves in their clause loop.
        /// </summary>
        private void CheckSemicolon()
        {
            while (buffer.Peek() == ' ')
            {
                buffer.GetByte();
            }

            if (buffer.GetByte() != ';')
            {
                throw new SVFException("Missing ';' after the SVF command.", buffer.LineNumber);
            }
        }

        /// <summary>
        /// Processes the SVF file.
        /// </summary>
        /// <param name="jtag">A CableInterface.JTAG.IJTAG object.</param>
        /// <exception cref="SVFException">The file is invalid or the cable failed, for example on a TDO mismatch.</exception>
        public void Process(IJTAG jtag)
        {
            // Only JTAGException is translated; SVFException from parsing and any other exception
            // pass through as thrown.
            try
            {
                ProcessCommands(jtag);
            }
            catch (JTAGException e)
            {
                // A cable error is reported at the line of the command that caused it.
                throw new SVFException(e.Message, buffer.LineNumber, e);
            }
        }

        // Plays the commands through the cable.
        private void ProcessCommands(IJTAG jtag)
        {
            // Needs a completed Load; a failed load or no load leaves isLoaded false.
            if (!isLoaded)
            {
                throw new SVFException("The SVF file is not loaded.");
            }

            if (jtag == null)
            {
                throw new ArgumentNullException("jtag");
            }
            
            // Kept in a field because every ProcessXXX method calls the cable directly.
            this.jtag = jtag;
            this.jtag.SetDefaultTCKFrequency();
            // Each run starts from a reset TAP controller, the default clock and RunTestIdle end
            // states, so running Process twice on one loaded file repeats the same sequence.
            this.jtag.ResetTAPController();
            this.jtag.DREndState = TAPControllerState.RunTestIdle;
            this.jtag.IREndState = TAPControllerState.RunTestIdle;
            runState = TAPControllerState.RunTestIdle;
            endState = TAPControllerState.RunTestIdle;

            // Zero lengths switch the headers and trailers off and make the first SDR and SIR of
            // this run supply TDI, since a stored length of 0 never equals a real one; the old
            // arrays only serve as storage.
            dataHeaderLength = 0;
            dataHeaderCompare = false;

            instructionHeaderLength = 0;
            instructionHeaderCompare = false;

            dataTrailerLength = 0;
            dataTrailerCompare = false;

            instructionTrailerLength = 0;
            instructionTrailerCompare = false;

            dataLength = 0;
            instructionLength = 0;

            // Parsing restarts at the first byte of the buffer.
            buffer.Seek(0, SeekOrigin.Begin);

            // Initializes progress events
            previousPosition = 0;
            RaiseProgressChangedEvent(0);

            while (true)
            {
                while (buffer.Peek() == ' ')
                {
                    buffer.GetByte();
                }

                // -1 from Peek marks the end of the buffer and of the program.
                if (buffer.Peek() == -1)
                {
                    break;
                }

                // The command word is matched through the keyword tree, with charsBefore and
                // endChars giving the characters allowed around it, and the result is cast to
                // Keyword. Operands follow at the current position; keywords that are not
                // commands, such as TDI, fall to default.
                switch((Keyword) keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.ENDDR:
                        ProcessENDDR();
                        break;

                    case Keyword.ENDIR:
                        ProcessENDIR();
                        break;

                    case Keyword.FREQUENCY:
                        ProcessFREQUENCY();
                        break;

                    case Keyword.HDR:
                        ProcessHDR();
                        break;

                    case Keyword.HIR:
                        ProcessHIR();
                        break;

                    case Keyword.PIO:
                        ProcessPIO();
                        break;

                    case Keyword.PIOMAP:
                        ProcessPIOMAP();
                        break;

                    case Keyword.RUNTEST:
                        ProcessRUNTEST();
                        break;

                    case Keyword.SDR:
                        ProcessSDR();
                        break;

                    case Keyword.SIR:
                        ProcessSIR();
                        break;

                    case Keyword.STATE:
                        ProcessSTATE();
                        break;

                    case Keyword.TDR:
                        ProcessTDR();
                        break;

                    case Keyword.TIR:
                        ProcessTIR();
                        break;

                    case Keyword.TRST:
                        ProcessTRST();
                        break;

                    default:
                        throw new SVFException("Invalid SVF command.", buffer.LineNumber);
                }

                // Progress follows the buffer position after each whole command.
                UpdateProgress(buffer.Tell);
            }

            RaiseProgressChangedEvent(100);
        }

        // Works for the SVF command ENDDR
        private void ProcessENDDR()
        {
            // Only the four stable states are accepted. The value is stored on the cable and stays
            // until the next ENDDR or the next Process call.
            switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
            {
                case Keyword.RESET:
                    jtag.DREndState = TAPControllerState.TestLogicReset;
                    break;

                case Keyword.IDLE:
                    jtag.DREndState = TAPControllerState.RunTestIdle;
                    break;

                case Keyword.DRPAUSE:
                    jtag.DREndState = TAPControllerState.DRPause;
                    break;

                case Keyword.IRPAUSE:
                    jtag.DREndState = TAPControllerState.IRPause;
                    break;

                default:
                    throw new SVFException("ENDDR - The end state must be a stable state.", buffer.LineNumber);
            }

            CheckSemicolon();
        }

        // Works for the SVF command ENDIR
        private void ProcessENDIR()
        {
            // Same rule as ENDDR, applied to the cable's IR end state.
            switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
            {
                case Keyword.RESET:
                    jtag.IREndState = TAPControllerState.TestLogicReset;
                    break;

                case Keyword.IDLE:
                    jtag.IREndState = TAPControllerState.RunTestIdle;
                    break;

                case Keyword.DRPAUSE:
                    jtag.IREndState = TAPControllerState.DRPause;
                    break;

                case Keyword.IRPAUSE:
                    jtag.IREndState = TAPControllerState.IRPause;
                    break;

                default:
                    throw new SVFException("ENDIR - The end state must be a stable state.", buffer.LineNumber);
            }

            CheckSemicolon();
        }

        // Works for the SVF command FREQUENCY
        private void ProcessFREQUENCY()
        {
            while (buffer.Peek() == ' ')
            {
                buffer.GetByte();
            }

            // 'FREQUENCY;' with no value restores the cable default instead of setting a number.
            if (buffer.Peek() == ';')
            {
                buffer.GetByte();
                // Set the TCK frequency with the default value
                jtag.SetDefaultTCKFrequency();
                return;
            }

            double frequency = GetRealNumber();

            // A negative value cannot reach here because GetIntegerNumber accepts no sign, so only
            // zero needs refusing.
            if (frequency == 0.0)
            {
                throw new SVFException("FREQUENCY - Frequency value must be positive.", buffer.LineNumber);
            }

            // The unit must be HZ, and the frequency is set only after it is confirmed; 'FREQUENCY
            // 1E6 HZ;' sets 1000000.
            if (keywords.Contains(buffer, charsBefore, endChars) != (int) Keyword.HZ)
            {
                throw new SVFException("FREQUENCY - Invalid keyword.", buffer.LineNumber);
            }

            jtag.TCKFrequency = frequency;
            CheckSemicolon();
        }

        // Works for the SVF command HDR
        private void ProcessHDR()
        {
            // A length of 0 is allowed and switches the data header off.
            int length = GetIntegerNumber();
            bool isTDIDefined = false, isTDODefined = false,
                isMASKdefined = false, isSMASKdefined = false;

            // TDI, TDO, MASK and SMASK may come in any order, each at most once, and the loop ends
            // at ';'.
            while(true)
            {
                while (buffer.Peek() == ' ')
                {
                    buffer.GetByte();
                }

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.TDI:
                        if (isTDIDefined)
                        {
                            throw new SVFException("HDR - TDI value has been already specified.", buffer.LineNumber);
                        }

                        isTDIDefined = true;
                        GetHexData(ref dataHeaderTDI, length);
                        break;

                    case Keyword.TDO:
                        if (isTDODefined)
                        {
                            throw new SVFException("HDR - TDO value has been already specified.", buffer.LineNumber);
                        }

                        isTDODefined = true;
                        GetHexData(ref dataHeaderTDO, length);
                        break;

                    case Keyword.MASK:
                        if (isMASKdefined)
                        {
                            throw new SVFException("HDR - MASK value has been already specified.", buffer.LineNumber);
                        }

                        isMASKdefined = true;
                        GetHexData(ref dataHeaderMASK, length);
                        break;

                    case Keyword.SMASK:
                        if (isSMASKdefined)
                        {
                            throw new SVFException("HDR - SMASK value has been already specified.", buffer.LineNumber);
                        }

                        isSMASKdefined = true;
                        GetHexData(ref dataHeaderSMASK, length);
                        break;

                    default:
                        throw new SVFException("HDR - Invalid keyword.", buffer.LineNumber);
                }
            }

            // The compare flag changes only for a nonzero length, and then it is true exactly when
            // this command gave TDO, so a TDO from an earlier HDR is not compared again.
            if (length > 0)
            {
                dataHeaderCompare = isTDODefined;
            }

            // A new nonzero length makes the stored arrays unusable, so TDI must be given and
            // missing masks become all ones. With the same length, omitted values keep their
            // contents: 'HDR 8 TDI(FF);' followed by 'HDR 8;' shifts FF again without comparing.
            if ((length > 0) && (length != dataHeaderLength))
            {
                if (!isTDIDefined)
                {
                    throw new SVFException("HDR - TDI value must be specified when the length has been changed.", buffer.LineNumber);
                }

                if (!isMASKdefined)
                {
                    FillMaskWithAllCares(ref dataHeaderMASK, length);
                }

                if (!isSMASKdefined)
                {
                    FillMaskWithAllCares(ref dataHeaderSMASK, length);
                }
            }

            // Stored even when 0, so the next nonzero HDR counts as a length change.
            dataHeaderLength = length;

            // Set the data header
            if (dataHeaderLength > 0)
            {
                if (dataHeaderCompare)
                {
                    jtag.SetHDR(dataHeaderTDI, dataHeaderTDO, dataHeaderMASK, dataHeaderSMASK, dataHeaderLength);
                }
                else
                {
                    jtag.SetHDR(dataHeaderTDI, null, dataHeaderMASK, dataHeaderSMASK, dataHeaderLength);
                }
            }
            else
            {
                jtag.SetHDR(null, null, null, null, dataHeaderLength);
            }
        }

        // Works for the SVF command HIR
        private void ProcessHIR()
        {
            // Mirrors ProcessHDR for the instruction header: zero length allowed, each clause once
            // in any order, TDI required and missing masks filled with ones when the length
            // changes, and the arrays passed through SetHIR.
            int length = GetIntegerNumber();
            bool isTDIDefined = false, isTDODefined = false,
                isMASKdefined = false, isSMASKdefined = false;

            while (true)
            {
                while (buffer.Peek() == ' ')
                {
                    buffer.GetByte();
                }

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.TDI:
                        if (isTDIDefined)
                        {
                            throw new SVFException("HIR - TDI value has been already specified.", buffer.LineNumber);
                        }

                        isTDIDefined = true;
                        GetHexData(ref instructionHeaderTDI, length);
                        break;

                    case Keyword.TDO:
                        if (isTDODefined)
                        {
                            throw new SVFException("HIR - TDO value has been already specified.", buffer.LineNumber);
                        }

                        isTDODefined = true;
                        GetHexData(ref instructionHeaderTDO, length);
                        break;

                    case Keyword.MASK:
                        if (isMASKdefined)
                        {
                            throw new SVFException("HIR - MASK value has been already specified.", buffer.LineNumber);
                        }

                        isMASKdefined = true;
                        GetHexData(ref instructionHeaderMASK, length);
                        break;

                    case Keyword.SMASK:
                        if (isSMASKdefined)
                        {
                            throw new SVFException("HIR - SMASK value has been already specified.", buffer.LineNumber);
                        }

                        isSMASKdefined = true;
                        GetHexData(ref instructionHeaderSMASK, length);
                        break;

                    default:
                        throw new SVFException("HIR - Invalid keyword.", buffer.LineNumber);
                }
            }

            if (length > 0)
            {
                instructionHeaderCompare = isTDODefined;
            }

            if ((length > 0) && (length != instructionHeaderLength))
            {
                if (!isTDIDefined)
                {
                    throw new SVFException("HIR - TDI value must be specified when the length has been changed.", buffer.LineNumber);
                }

                if (!isMASKdefined)
                {
                    FillMaskWithAllCares(ref instructionHeaderMASK, length);
                }

                if (!isSMASKdefined)
                {
                    FillMaskWithAllCares(ref instructionHeaderSMASK, length);
                }
            }

            // Stored even when 0, so the next nonzero HIR must give TDI.
            instructionHeaderLength = length;

            // Set the instruction header
            if (instructionHeaderLength > 0)
            {
                if (instructionHeaderCompare)
                {
                    jtag.SetHIR(instructionHeaderTDI, instructionHeaderTDO, instructionHeaderMASK, instructionHeaderSMASK, instructionHeaderLength);
                }
                else
                {
                    jtag.SetHIR(instructionHeaderTDI, null, instructionHeaderMASK, instructionHeaderSMASK, instructionHeaderLength);
                }
            }
            else
            {
                jtag.SetHIR(null, null, null, null, instructionHeaderLength);
            }
        }

        // Works for the SVF command PIO
        private void ProcessPIO()
        {
            // The command is refused before any of its operands are read.
            throw new SVFException("PIO - PIO command is not supported.", buffer.LineNumber);
        }

        // Works for the SVF command PIOMAP
        private void ProcessPIOMAP()
        {
            throw new SVFException("PIOMAP - PIOMAP command is not supported.", buffer.LineNumber);
        }

        // Works for the SVF command RUNTEST
        private void ProcessRUNTEST()
        {
            // time holds a TCK count while minTime and maxTime hold seconds; they are combined at
            // the end into one pulse count.
            double time = 0.0, minTime = 0.0, maxTime = 0.0;
            // Starts true because the time-only form such as 'RUNTEST 1 SEC;' may also take
            // MAXIMUM; it is cleared only when a TCK count has no time after it.
            bool isSecDefined = true;
            bool isMaxTimeDefined = false;
            // Saved so the buffer can go back to the first operand when it turns out to be a state
            // name.
            int oldPos = buffer.Tell;

            try
            {
                // Get run_count
                time = GetRealNumber();
            }
            catch (SVFException)
            {
                // In this point,
                // These conditions must be satisfied.
                // buffer.Peek() != ';'
                // buffer.Peek() != ' '
                // buffer.Peek() != '\n'
                // buffer.Peek() != '('
                // EOF (-1) isn't checked.

                buffer.Seek(oldPos, SeekOrigin.Begin);

                // Get run_state
                switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
                {
                    // Naming a run state also sets the end state to it; a later ENDSTATE clause
                    // can still change the end state.
                    case Keyword.RESET:
                        runState = TAPControllerState.TestLogicReset;
                        endState = TAPControllerState.TestLogicReset;
                        break;

                    case Keyword.IDLE:
                        runState = TAPControllerState.RunTestIdle;
                        endState = TAPControllerState.RunTestIdle;
                        break;

                    case Keyword.DRPAUSE:
                        runState = TAPControllerState.DRPause;
                        endState = TAPControllerState.DRPause;
                        break;

                    case Keyword.IRPAUSE:
                        runState = TAPControllerState.IRPause;
                        endState = TAPControllerState.IRPause;
                        break;

                    default:
                        throw new SVFException("RUNTEST - Invalid run state.", buffer.LineNumber);
                }

                // Get run_count
                time = GetRealNumber();
            }

            // Get state_or_time
            switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
            {
                case Keyword.TCK:
                    // The cast truncates, so counts below 1, such as 0.5, are refused as well.
                    if ((long) time == 0)
                    {
                        throw new SVFException("RUNTEST - Number of TCK pulses must be greater than zero.", buffer.LineNumber);
                    }

                    // An optional minimum time may follow the count; if no number is there, the
                    // buffer is restored and MAXIMUM is not looked for.
                    oldPos = buffer.Tell;

                    try
                    {
                        minTime = GetRealNumber();
                    }

                    catch (SVFException)
                    {
                        buffer.Seek(oldPos, SeekOrigin.Begin);
                        isSecDefined = false;
                        break;
                    }

                    // In this point, the next word must be SEC
                    if (keywords.Contains(buffer, charsBefore, endChars) != (int) Keyword.SEC)
                    {
                        throw new SVFException("RUNTEST - Invalid keyword.", buffer.LineNumber);
                    }
                    break;

                // With SEC the only number was a time, so it becomes the minimum and the pulse
                // count starts at zero.
                case Keyword.SEC:
                    minTime = time;
                    time = 0.0;
                    break;

                default:
                    throw new SVFException("RUNTEST - Invalid keyword.", buffer.LineNumber);
            }

            // In this point, the word SEC has been specified.
            // Check the MAXIMUM keyword.
            if (isSecDefined)
            {
                // If the next word is not MAXIMUM, the position is restored so the word can be
                // read again as ENDSTATE.
                oldPos = buffer.Tell;

                // Is MAXIMUM defined?
                if (keywords.Contains(buffer, charsBefore, endChars) == (int) Keyword.MAXIMUM)
                {
                    // The maximum time must be followed by SEC.
                    maxTime = GetRealNumber();
                    isMaxTimeDefined = true;

                    if (keywords.Contains(buffer, charsBefore, endChars) != (int) Keyword.SEC)
                    {
                        throw new SVFException("RUNTEST - Invalid keyword.", buffer.LineNumber);
                    }
                }

                else
                {
                    buffer.Seek(oldPos, SeekOrigin.Begin);
                }
            }

            while (buffer.Peek() == ' ')
            {
                buffer.GetByte();
            }

            // Anything left before ';' must be ENDSTATE followed by a stable state.
            if (buffer.Peek() != ';')
            {
                // In this point, the word ENDSTATE must be specified.
                if (keywords.Contains(buffer, charsBefore, endChars) != (int) Keyword.ENDSTATE)
                {
                    throw new SVFException("RUNTEST - Invalid keyword.", buffer.LineNumber);
                }

                switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.RESET:
                        endState = TAPControllerState.TestLogicReset;
                        break;

                    case Keyword.IDLE:
                        endState = TAPControllerState.RunTestIdle;
                        break;

                    case Keyword.DRPAUSE:
                        endState = TAPControllerState.DRPause;
                        break;

                    case Keyword.IRPAUSE:
                        endState = TAPControllerState.IRPause;
                        break;

                    default:
                        throw new SVFException("RUNTEST - Invalid end state.", buffer.LineNumber);
                }
            }
   
            CheckSemicolon();

            // Seconds become pulses at the cable's current TCK frequency: the count is raised to
            // minTime * frequency and then cut to maxTime * frequency. At 1000 Hz, 'RUNTEST 100
            // TCK 1 SEC;' runs 1000 pulses, and adding 'MAXIMUM 0.5 SEC' caps it at 500.
            double frequency = jtag.TCKFrequency;
            
            if (time < (minTime * frequency))
            {
                time = minTime * frequency;
            }

            if (isMaxTimeDefined && time > (maxTime * frequency))
            {
                time = maxTime * frequency;
            }

            // The count is a double and must fit in a long before it is passed to the cable.
            if (time > Int64.MaxValue)
            {
                throw new SVFException("Number of TCK pulses is greater than the maximum allowed value.", buffer.LineNumber);
            }
            
            // runState and endState carry over to the next RUNTEST that omits them.
            jtag.RunTest(runState, (long) time, endState);
        }

        // Works for the SVF command SDR
        private void ProcessSDR()
        {
            // Unlike HDR, a zero length is refused here because an SDR always shifts bits.
            int length = GetIntegerNumber();

            if (length == 0)
            {
                throw new SVFException("SDR - Lengh must be greater than zero.", buffer.LineNumber);
            }
            
            bool isTDIDefined = false, isTDODefined = false,
                isMASKdefined = false, isSMASKdefined = false;

            while (true)
            {
                while (buffer.Peek() == ' ')
                {
                    buffer.GetByte();
                }

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.TDI:
                        if (isTDIDefined)
                        {
                            throw new SVFException("SDR - TDI value has been already specified.", buffer.LineNumber);
                        }

                        isTDIDefined = true;
                        GetHexData(ref dataTDI, length);
                        break;

                    case Keyword.TDO:
                        if (isTDODefined)
                        {
                            throw new SVFException("SDR - TDO value has been already specified.", buffer.LineNumber);
                        }

                        isTDODefined = true;
                        GetHexData(ref dataTDO, length);
                        break;

                    case Keyword.MASK:
                        if (isMASKdefined)
                        {
                            throw new SVFException("SDR - MASK value has been already specified.", buffer.LineNumber);
                        }

                        isMASKdefined = true;
                        GetHexData(ref dataMASK, length);
                        break;

                    case Keyword.SMASK:
                        if (isSMASKdefined)
                        {
                            throw new SVFException("SDR - SMASK value has been already specified.", buffer.LineNumber);
                        }

                        isSMASKdefined = true;
                        GetHexData(ref dataSMASK, length);
                        break;

                    default:
                        throw new SVFException("SDR - Invalid keyword.", buffer.LineNumber);
                }
            }

            // A changed length requires TDI and resets any omitted mask to all ones; with the same
            // length, omitted TDI, MASK and SMASK repeat the previous SDR's values. The first SDR
            // of a run always counts as a change because dataLength starts at 0.
            if (length != dataLength)
            {
                if (!isTDIDefined)
                {
                    throw new SVFException("SDR - TDI value must be specified when the length has been changed.", buffer.LineNumber);
                }

                if (!isMASKdefined)
                {
                    FillMaskWithAllCares(ref dataMASK, length);
                }

                if (!isSMASKdefined)
                {
                    FillMaskWithAllCares(ref dataSMASK, length);
                }
            }
            
            dataLength = length;

            // TDO is compared only when this SDR gives it; an earlier TDO is passed as null rather
            // than reused.
            if (isTDODefined)
            {
                jtag.ScanDR(dataTDI, 0, dataTDO, 0, dataMASK, 0, dataSMASK, 0, dataLength, ScanDRMode.Header);
            }
            else
            {
                jtag.ScanDR(dataTDI, 0, null, 0, dataMASK, 0, dataSMASK, 0, dataLength, ScanDRMode.Header);
            }
        }

        // Works for the SVF command SIR
        private void ProcessSIR()
        {
            // Same rules as ProcessSDR, using the instruction fields and ScanIR.
            int length = GetIntegerNumber();

            if (length == 0)
            {
                throw new SVFException("SIR - Length must be greater than zero.", buffer.LineNumber);
            }

            bool isTDIDefined = false, isTDODefined = false,
                isMASKdefined = false, isSMASKdefined = false;

            while (true)
            {
                while (buffer.Peek() == ' ')
                {
                    buffer.GetByte();
                }

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.TDI:
                        if (isTDIDefined)
                        {
                            throw new SVFException("SIR - TDI value has been already specified.", buffer.LineNumber);
                        }

                        isTDIDefined = true;
                        GetHexData(ref instructionTDI, length);
                        break;

                    case Keyword.TDO:
                        if (isTDODefined)
                        {
                            throw new SVFException("SIR - TDO value has been already specified.", buffer.LineNumber);
                        }

                        isTDODefined = true;
                        GetHexData(ref instructionTDO, length);
                        break;

                    case Keyword.MASK:
                        if (isMASKdefined)
                        {
                            throw new SVFException("SIR - MASK value has been already specified.", buffer.LineNumber);
                        }

                        isMASKdefined = true;
                        GetHexData(ref instructionMASK, length);
                        break;

                    case Keyword.SMASK:
                        if (isSMASKdefined)
                        {
                            throw new SVFException("SIR - SMASK value has been already specified.", buffer.LineNumber);
                        }

                        isSMASKdefined = true;
                        GetHexData(ref instructionSMASK, length);
                        break;

                    default:
                        throw new SVFException("SIR - Invalid keyword.", buffer.LineNumber);
                }
            }

            if (length != instructionLength)
            {
                if (!isTDIDefined)
                {
                    throw new SVFException("SIR - TDI value must be specified when the length has been changed.", buffer.LineNumber);
                }

                if (!isMASKdefined)
                {
                    FillMaskWithAllCares(ref instructionMASK, length);
                }

                if (!isSMASKdefined)
                {
                    FillMaskWithAllCares(ref instructionSMASK, length);
                }
            }

            instructionLength = length;

            if (isTDODefined)
            {
                jtag.ScanIR(instructionTDI, 0, instructionTDO, 0, instructionMASK, 0, instructionSMASK, 0, instructionLength);
            }
            else
            {
                jtag.ScanIR(instructionTDI, 0, null, 0, instructionMASK, 0, instructionSMASK, 0, instructionLength);
            }
        }

        // Works for the SVF command STATE
        private void ProcessSTATE()
        {
            // The first pass checks and counts the state words and remembers the last one; the
            // start is saved so a second pass can read them again.
            int oldPos = buffer.Tell;
            int i, stateCount = 0, id = 0;

            while (true)
            {
                // A line break followed by an indented ';' leaves two spaces in a row.
                while (buffer.Peek() == ' ')
                {
                    buffer.GetByte();
                }
                
                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();

                    // 'STATE;' with no states is refused, and the path must end in one of the four
                    // stable states.
                    if (stateCount < 1)
                    {
                        throw new SVFException("STATE - At least one state is required.", buffer.LineNumber);
                    }

                    switch ((Keyword) id)
                    {
                        case Keyword.RESET:
                        case Keyword.IDLE:
                        case Keyword.DRPAUSE:
                        case Keyword.IRPAUSE:
                            break;
                        default:
                            throw new SVFException("STATE - The last state must be a stable state.", buffer.LineNumber);
                    }

                    break;
                }

                id = keywords.Contains(buffer, charsBefore, endChars);

                // Only the sixteen TAP state keywords are accepted; command words, other keywords
                // and unmatched words fall outside RESET to IRUPDATE.
                if ((id < (int) Keyword.RESET) || (id > (int) Keyword.IRUPDATE))
                {
                    throw new SVFException("STATE - Invalid TAP controller state.", buffer.LineNumber);
                }

                stateCount++;
            }

            if (stateCount == 1)
            {
                // For a single state the ';' is already consumed and the offset from RESET is
                // passed, so 'STATE DRPAUSE;' passes 20 - 14 = 6.
                jtag.SetTAPControllerState(id - (int) Keyword.RESET);
            }
            else
            {
                int[] states = new int[stateCount];
                // For several states the buffer goes back to the first word and the already
                // checked words are read again into the array, so CheckSemicolon then reads the
                // closing ';' a second time.
                buffer.Seek(oldPos, SeekOrigin.Begin);

                for (i = 0; i < stateCount; i++)
                {
                    states[i] = keywords.Contains(buffer, charsBefore, endChars) - (int) Keyword.RESET;
                }

                CheckSemicolon();
                // There are multiple TAP states.
                jtag.SetTAPControllerState(states);
            }
        }

        // Works for the SVF commands TDR
        private void ProcessTDR()
        {
            // Same rules as ProcessHDR, applied to the data trailer and SetTDR.
            int length = GetIntegerNumber();
            bool isTDIDefined = false, isTDODefined = false,
                isMASKdefined = false, isSMASKdefined = false;

            while (true)
            {
                while (buffer.Peek() == ' ')
                {
                    buffer.GetByte();
                }

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.TDI:
                        if (isTDIDefined)
                        {
                            throw new SVFException("TDR - TDI value has been already specified.", buffer.LineNumber);
                        }

                        isTDIDefined = true;
                        GetHexData(ref dataTrailerTDI, length);
                        break;

                    case Keyword.TDO:
                        if (isTDODefined)
                        {
                            throw new SVFException("TDR - TDO value has been already specified.", buffer.LineNumber);
                        }

                        isTDODefined = true;
                        GetHexData(ref dataTrailerTDO, length);
                        break;

                    case Keyword.MASK:
                        if (isMASKdefined)
                        {
                            throw new SVFException("TDR - MASK value has been already specified.", buffer.LineNumber);
                        }

                        isMASKdefined = true;
                        GetHexData(ref dataTrailerMASK, length);
                        break;

                    case Keyword.SMASK:
                        if (isSMASKdefined)
                        {
                            throw new SVFException("TDR - SMASK value has been already specified.", buffer.LineNumber);
                        }

                        isSMASKdefined = true;
                        GetHexData(ref dataTrailerSMASK, length);
                        break;

                    default:
                        throw new SVFException("TDR - Invalid keyword.", buffer.LineNumber);
                }
            }

            if (length > 0)
            {
                dataTrailerCompare = isTDODefined;
            }

            if ((length > 0) && (length != dataTrailerLength))
            {
                if (!isTDIDefined)
                {
                    throw new SVFException("TDR - TDI value must be specified when the length has been changed.", buffer.LineNumber);
                }

                if (!isMASKdefined)
                {
                    FillMaskWithAllCares(ref dataTrailerMASK, length);
                }

                if (!isSMASKdefined)
                {
                    FillMaskWithAllCares(ref dataTrailerSMASK, length);
                }
            }

            dataTrailerLength = length;

            // Set the Data Trailer
            if (dataTrailerLength > 0)
            {
                if (dataTrailerCompare)
                {
                    jtag.SetTDR(dataTrailerTDI, dataTrailerTDO, dataTrailerMASK, dataTrailerSMASK, dataTrailerLength);
                }
                else
                {
                    jtag.SetTDR(dataTrailerTDI, null, dataTrailerMASK, dataTrailerSMASK, dataTrailerLength);
                }
            }
            else
            {
                jtag.SetTDR(null, null, null, null, dataTrailerLength);
            }
        }

        // Works for the SVF commands TIR
        private void ProcessTIR()
        {
            // Same rules as ProcessHDR, applied to the instruction trailer and SetTIR.
            int length = GetIntegerNumber();
            bool isTDIDefined = false, isTDODefined = false,
                isMASKdefined = false, isSMASKdefined = false;

            while (true)
            {
                while (buffer.Peek() == ' ')
                {
                    buffer.GetByte();
                }

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.TDI:
                        if (isTDIDefined)
                        {
                            throw new SVFException("TIR - TDI value has been already specified.", buffer.LineNumber);
                        }

                        isTDIDefined = true;
                        GetHexData(ref instructionTrailerTDI, length);
                        break;

                    case Keyword.TDO:
                        if (isTDODefined)
                        {
                            throw new SVFException("TIR - TDO value has been already specified.", buffer.LineNumber);
                        }

                        isTDODefined = true;
                        GetHexData(ref instructionTrailerTDO, length);
                        break;

                    case Keyword.MASK:
                        if (isMASKdefined)
                        {
                            throw new SVFException("TIR - MASK value has been already specified.", buffer.LineNumber);
                        }

                        isMASKdefined = true;
                        GetHexData(ref instructionTrailerMASK, length);
                        break;

                    case Keyword.SMASK:
                        if (isSMASKdefined)
                        {
                            throw new SVFException("TIR - SMASK value has been already specified.", buffer.LineNumber);
                        }

                        isSMASKdefined = true;
                        GetHexData(ref instructionTrailerSMASK, length);
                        break;

                    default:
                        throw new SVFException("TIR - Invalid keyword.", buffer.LineNumber);
                }
            }

            if (length > 0)
            {
                instructionTrailerCompare = isTDODefined;
            }

            if ((length > 0) && (length != instructionTrailerLength))
            {
                if (!isTDIDefined)
                {
                    throw new SVFException("TIR - TDI value must be specified when the length has been changed.", buffer.LineNumber);
                }

                if (!isMASKdefined)
                {
                    FillMaskWithAllCares(ref instructionTrailerMASK, length);
                }

                if (!isSMASKdefined)
                {
                    FillMaskWithAllCares(ref instructionTrailerSMASK, length);
                }
            }

            instructionTrailerLength = length;

            // Set the Instruction Trailer
            if (instructionTrailerLength > 0)
            {
                if (instructionTrailerCompare)
                {
                    jtag.SetTIR(instructionTrailerTDI, instructionTrailerTDO, instructionTrailerMASK, instructionTrailerSMASK, instructionTrailerLength);
                }
                else
                {
                    jtag.SetTIR(instructionTrailerTDI, null, instructionTrailerMASK, instructionTrailerSMASK, instructionTrailerLength);
                }
            }
            else
            {
                jtag.SetTIR(null, null, null, null, instructionTrailerLength);
            }
        }

        // Works for the SVF commands TRST
        private void ProcessTRST()
        {
            // The four signal values are checked and the command ends there; the cable is not
            // called.
            switch ((Keyword) keywords.Contains(buffer, charsBefore, endChars))
            {
                case Keyword.ON:
                case Keyword.OFF:
                case Keyword.Z:
                case Keyword.ABSENT:
                    CheckSemicolon();
                    // Nothing additional processing
                    return;

                default:
                    throw new SVFException("TRST - Invalid test reset signal state.", buffer.LineNumber);
            }
        }

        // States that the SVF loader uses.
        enum LoadState
        {
            /// <summary>
            /// Start copies real characters, UnnecessaryChar is inside a whitespace run, Comment1
            /// has seen one '/', Comment2 skips to the end of a line, Newline1 follows a CR and
            /// Newline2 follows an LF.
            /// </summary>
            Start, UnnecessaryChar, Comment1, Comment2, Newline1, Newline2
        }       
    }
}
