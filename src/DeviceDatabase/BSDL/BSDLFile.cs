/*
 * Parses a BSDL device description file into a BSDLData object in two passes. Load first runs
 * Preprocess, which reads the file byte by byte through a state machine that drops '--' comments,
 * compacts whitespace, removes spaces inside string constants and merges strings joined with '&',
 * writing the result into the shared buffer. Process then reads that buffer from its first byte
 * and walks the entity declaration section by section in a fixed order, matching keywords through
 * the WordTree built in the constructor and filling bsdlData with the device name, package, ports,
 * TAP details, instruction opcodes, capture pattern and IDCODE/USERCODE values. Optional sections
 * are probed by saving the buffer position and seeking back when they are absent, and sections
 * that are not decoded are skipped up to their terminating ';'. Any syntax or file error stops
 * parsing with a BSDLException, which carries a line number for syntax errors.
 */
using System;
using System.IO;

using Utils.DataBuffer;
using Utils.WordTree;

namespace DeviceDatabase.BSDL
{
    /// <summary>
    /// Parse state (bsdlData, fileName, buffer, portNames) lives in fields, so two Load calls
    /// running at once on one instance would share it; the keyword tree is built once in the
    /// constructor and reused by every load.
    /// </summary>
    public class BSDLFile
    {
        /// <summary>
        /// Result object created afresh by each Load call and filled in, piece by piece, by the
        /// section parsers that Process calls.
        /// </summary>
        private BSDLData bsdlData;
        /// <summary>
        /// Path given to Load; Preprocess opens it read-only while still letting other readers open
        /// it.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Preprocessed text of the file. Preprocess appends to it and Process seeks back to
        /// position 0, after which every parsing method reads from it; its Tell position is also
        /// what the optional-section probes save and restore.
        /// </summary>
        private DataBuffer buffer;
        /// <summary>
        /// Keyword lookup tree; each keyword is stored with its index in bsdlKeywords as value, and
        /// every match result is compared against a Keyword value cast to int.
        /// </summary>
        private WordTree keywords;
        /// <summary>
        /// Set only in ProcessGENERIC, from the default value of the PHYSICAL_PIN_MAP generic, and
        /// not cleared by Load.
        /// </summary>
        private string defaultPackageName;

        /// <summary>
        /// Keyword spellings in exactly the order of the Keyword enum: the constructor inserts
        /// entry i with value i, so adding, removing or reordering an entry here needs the same
        /// change in the enum, or later keyword comparisons will match the wrong word. Every entry
        /// uses only characters from the tree's alphabet, upper-case letters, digits and '_'.
        /// </summary>
        private string[] bsdlKeywords = new string[] {
            "ENTITY",
            "IS",
            "GENERIC",
            "PORT",
            "USE",
            "ATTRIBUTE",
            "OF",
            "CONSTANT",
            "END",
            "IN",
            "OUT",
            "BUFFER",
            "INOUT",
            "LINKAGE",
            "BIT",
            "BIT_VECTOR",
            "TO",
            "STRING",
            "SIGNAL",
            "TRUE",
            "LOW",
            "BOTH",
            "PHYSICAL_PIN_MAP",
            "PIN_MAP_STRING",
            "COMPONENT_CONFORMANCE",
            "PIN_MAP",
            "TAP_SCAN_IN",
            "TAP_SCAN_OUT",
            "TAP_SCAN_MODE",
            "TAP_SCAN_CLOCK",
            "TAP_SCAN_RESET",
            "COMPLIANCE_PATTERNS",
            "INSTRUCTION_LENGTH",
            "INSTRUCTION_OPCODE",
            "INSTRUCTION_CAPTURE",
            "INSTRUCTION_PRIVATE",
            "IDCODE_REGISTER",
            "USERCODE_REGISTER",
            "REGISTER_ACCESS",
            "BOUNDARY_LENGTH",
            "BOUNDARY_REGISTER",
            "DESIGN_WARNING",
            "BOUNDARY",
            "BYPASS",
            "DEVICE_ID",
            "BC_0",
            "BC_1",
            "BC_2",
            "BC_3",
            "BC_4",
            "BC_5",
            "BC_6",
            "BC_7",
            "BC_8",
            "BC_9",
            "BC_10",
            "INPUT",
            "OUTPUT2",
            "OUTPUT3",
            "CONTROL",
            "CONTROLR",
            "INTERNAL",
            "CLOCK",
            "BIDIR",
            "OBSERVE_ONLY",
            "Z",
            "WEAK0",
            "WEAK1",
            "PULL0",
            "PULL1"
        };

        /// <summary>
        /// Characters that end a word for GetNextWord and for keyword matching: space, end of data
        /// (-1), the punctuation ; , " ( ) : &amp;, and the newline Preprocess writes. Because '"'
        /// and ':' are included, a name directly followed by a quote or colon, such as a package
        /// name inside a string, ends there without needing a space.
        /// </summary>
        private int[] endChars = new int[] { ' ', -1, ';', ',', '\"', '(', ')', ':', '&', '\n' };
        /// <summary>
        /// Passed as the leading-character set to every word read; it holds only the space, which
        /// together with '\n' is the only whitespace Preprocess leaves outside strings.
        /// </summary>
        private int[] charsBefore = new int[] { ' ' };
        /// <summary>
        /// Scratch list for the names of one port group in ProcessPORT; it is emptied at the start
        /// of each group and again after the whole PORT clause.
        /// </summary>
        private System.Collections.Generic.List<string> portNames = new System.Collections.Generic.List<string>();
        
        /// <summary>
        /// Member values must stay equal to the positions in bsdlKeywords, because casting a
        /// Keyword to int must give the value the tree stored for that word.
        /// </summary>
        private enum Keyword
        {
            /// <summary>
            /// Lies below the index range that starts at 0, so it equals no stored keyword value.
            /// </summary>
            InvalidKeyword = -1,
            ENTITY,
            IS,
            GENERIC,
            PORT,
            USE,
            ATTRIBUTE,
            OF,
            CONSTANT,
            END,
            IN,
            OUT,
            BUFFER,
            INOUT,
            LINKAGE,
            BIT,
            BIT_VECTOR,
            TO,
            STRING,
            SIGNAL,
            TRUE,
            LOW,
            BOTH,
            PHYSICAL_PIN_MAP,
            PIN_MAP_STRING,
            COMPONENT_CONFORMANCE,
            PIN_MAP,
            TAP_SCAN_IN,
            TAP_SCAN_OUT,
            TAP_SCAN_MODE,
            TAP_SCAN_CLOCK,
            TAP_SCAN_RESET,
            COMPLIANCE_PATTERNS,
            INSTRUCTION_LENGTH,
            INSTRUCTION_OPCODE,
            INSTRUCTION_CAPTURE,
            INSTRUCTION_PRIVATE,
            IDCODE_REGISTER,
            USERCODE_REGISTER,
            REGISTER_ACCESS,
            BOUNDARY_LENGTH,
            BOUNDARY_REGISTER,
            DESIGN_WARNING,
            BOUNDARY,
            BYPASS,
            DEVICE_ID,
            BC_0,
            BC_1,
            BC_2,
            BC_3,
            BC_4,
            BC_5,
            BC_6,
            BC_7,
            BC_8,
            BC_9,
            BC_10,
            INPUT,
            OUTPUT2,
            OUTPUT3,
            CONTROL,
            CONTROLR,
            INTERNAL,
            CLOCK,
            BIDIR,
            OBSERVE_ONLY,
            Z,
            WEAK0,
            WEAK1,
            PULL0,
            PULL1
        }

        /// <summary>
        /// Builds the keyword tree once per instance; Load can then be called for each file to
        /// parse.
        /// </summary>
        public BSDLFile()
        {
            // Alphabet accepted by the tree, 37 characters: 'A'-'Z' in slots 0-25, '0'-'9' in
            // slots 26-35 and '_' in slot 36.
            char[] valueChars = new char[37];
            for (int i = 0; i < 26; i++)
                valueChars[i] = (char)('A' + i);
            for (int i = 0; i < 10; i++)
                valueChars[26 + i] = (char)('0' + i);
            valueChars[36] = '_';
            keywords = new WordTree(valueChars);

            // Each keyword is inserted with its array index as value, which ties the tree to the
            // Keyword enum order.
            for (int i = 0; i < bsdlKeywords.Length; i++)
                keywords.Insert(bsdlKeywords[i], i);
        }

        /// <summary>
        /// Parses one file and returns a new BSDLData. Preprocess must run before Process, since
        /// Process reads only the buffer Preprocess builds; if either throws a BSDLException, the
        /// partly filled data is not returned.
        /// </summary>
        public BSDLData Load(string fileName)
        {
            bsdlData = new BSDLData();
            this.fileName = fileName;

            Preprocess();
            Process();

            return bsdlData;
        }
        
        /// <summary>
        /// States of the preprocessing machine. Comment1 means one '-' has been seen and is held
        /// until the next byte shows whether a '--' comment starts; Newline1 follows a CR and
        /// Newline2 an LF; StringEnd holds a closing quote until it is known whether '&amp;'
        /// follows; StringContinue waits for the opening quote of the next joined piece.
        /// </summary>
        private enum PreprocessState
        {
            Start,
            UnnecessaryChar,
            Comment1,
            Comment2,
            Newline1,
            Newline2,
            String,
            StringEnd,
            StringContinue
        }

        /// <summary>
        /// Reads the file one byte at a time and writes a compacted copy into buffer. Outside
        /// strings, a run of spaces and tabs becomes one space and each line break becomes '\n'
        /// followed by a space; '--' comments are dropped up to the end of the line. Inside
        /// strings, spaces and tabs are removed and line breaks are rejected. For example, "0 1"
        /// &amp; "10"; comes out as "0110";.
        /// </summary>
        private void Preprocess()
        {
            FileStream fs = null;

            try
            {
                fs = new FileStream(
                    fileName,
                    FileMode.Open,
                    System.IO.FileAccess.Read,
                    FileShare.Read
                );
            }
            catch (Exception ex)
            {
                // Any failure while opening, such as a missing file, is rethrown as a
                // BSDLException with the original error as inner exception.
                throw new BSDLException("Unable to open the BSDL file.", ex);
            }

            try
            {
                // The file length is found by seeking to the end, then the stream is moved back to
                // the start before the byte loop.
                fs.Seek(0, SeekOrigin.End);
                int fileLength = (int)fs.Position;
                fs.Seek(0, SeekOrigin.Begin);
                // Initial capacity is a quarter of the file size rounded up and each growth step
                // an eighth rounded up; a 1000-byte file gives 250 and 125.
                int capacity = (fileLength + 3) / 4;
                int growBy = (fileLength + 7) / 8;

                buffer = new DataBuffer(capacity, growBy, DataBufferMode.AppendAtEnd);
                // Every line break, whether CR, LF or CR LF, is written as a single '\n', so the
                // buffer's newline character is set to that same byte.
                buffer.NewLineChar = '\n';
                // Process sets its own read mode before its first read, so this value only holds
                // until then.
                buffer.ReadMode = DataBufferReadMode.MoveToNextWord;

                PreprocessState state = PreprocessState.Start;
                // Line count for the error messages of this pass only; it is raised when a newline
                // state handles the byte after the break.
                int lineCounter = 1;
                // True from an '&' after a closing quote until the next opening quote; it makes
                // the newline states return to StringContinue instead of Start, so line breaks
                // between joined string pieces are allowed.
                bool inString = false;

                while (true)
                {
                    // ReadByte returns -1 at end of file and the loop ends at once, so a state
                    // still waiting on its next byte, such as a held '-' in Comment1, a held quote
                    // in StringEnd or a pending line break, writes nothing more.
                    int dataByte = fs.ReadByte();
                    if (dataByte == -1)
                        break;

                    // Each byte is cast straight to a char in the range 0-255; no text encoding is
                    // applied.
                    char ch = (char)dataByte;

                    switch (state)
                    {
                        // In Start, a '-' and whitespace are not written at once: the '-' may open
                        // a comment, and the whitespace is dropped if a line break follows it.
                        case PreprocessState.Start:
                            switch (ch)
                            {
                                case '\r':
                                    state = PreprocessState.Newline1;
                                    break;

                                case '\n':
                                    state = PreprocessState.Newline2;
                                    break;

                                case '\t':
                                case ' ':
                                    state = PreprocessState.UnnecessaryChar;
                                    break;

                                case '-':
                                    state = PreprocessState.Comment1;
                                    break;

                                case '\"':
                                    buffer.PutByte((byte)ch);
                                    state = PreprocessState.String;
                                    break;

                                default:
                                    buffer.PutByte((byte)ch);
                                    break;
                            }
                            break;

                        // A pending space is written only when another token character or a quote
                        // follows; it is dropped before a line break and before '-', so "A -B"
                        // comes out as "A-B".
                        case PreprocessState.UnnecessaryChar:
                            switch (ch)
                            {
                                case '\t':
                                case ' ':
                                    break;

                                case '\n':
                                    state = PreprocessState.Newline2;
                                    break;

                                case '\r':
                                    state = PreprocessState.Newline1;
                                    break;

                                case '-':
                                    state = PreprocessState.Comment1;
                                    break;

                                case '\"':
                                    buffer.PutByte((byte)' ');
                                    buffer.PutByte((byte)ch);
                                    state = PreprocessState.String;
                                    break;

                                default:
                                    buffer.PutByte((byte)' ');
                                    buffer.PutByte((byte)ch);
                                    state = PreprocessState.Start;
                                    break;
                            }
                            break;

                        // A single '-' not followed by another '-' is written back first, and the
                        // current byte is then handled the way Start would handle it.
                        case PreprocessState.Comment1:
                            switch (ch)
                            {
                                case '\r':
                                    buffer.PutByte((byte)'-');
                                    state = PreprocessState.Newline1;
                                    break;

                                case '\n':
                                    buffer.PutByte((byte)'-');
                                    state = PreprocessState.Newline2;
                                    break;

                                case '\t':
                                case ' ':
                                    buffer.PutByte((byte)'-');
                                    state = PreprocessState.UnnecessaryChar;
                                    break;

                                // Second '-': the rest of the line is a comment and nothing is
                                // written for it.
                                case '-':
                                    state = PreprocessState.Comment2;
                                    break;

                                case '\"':
                                    buffer.PutByte((byte)'-');
                                    buffer.PutByte((byte)ch);
                                    state = PreprocessState.String;
                                    break;

                                default:
                                    buffer.PutByte((byte)'-');
                                    buffer.PutByte((byte)ch);
                                    state = PreprocessState.Start;
                                    break;
                            }
                            break;

                        // Everything up to the line break is discarded, quotes included; only CR
                        // and LF leave this state.
                        case PreprocessState.Comment2:
                            switch (ch)
                            {
                                case '\r':
                                    state = PreprocessState.Newline1;
                                    break;

                                case '\n':
                                    state = PreprocessState.Newline2;
                                    break;
                            }
                            break;
                        
                        // Entered on a CR and run on the byte after it. If that byte is the LF of
                        // a CR LF pair it is consumed here, otherwise the stream is moved back one
                        // byte so the byte is read again in the next state; either way one '\n' is
                        // written per line break.
                        case PreprocessState.Newline1:
                            lineCounter++;
                            if (ch != '\n')
                                // we need to process this character in another iteration
                                fs.Seek(-1, SeekOrigin.Current);
                            buffer.PutByte((byte)'\n');
                            // Outside strings the '\n' is followed by a space; inside a joined
                            // string only the '\n' is written and the machine goes back to waiting
                            // for the next quoted piece.
                            if (!inString)
                            {
                                buffer.PutByte((byte)' ');
                                state = PreprocessState.Start;
                            }
                            else
                                state = PreprocessState.StringContinue;
                            break;

                        // Entered on an LF; the byte after it always belongs to the next line, so
                        // it is always pushed back and read again.
                        case PreprocessState.Newline2:
                            lineCounter++;
                            // we need to process this character in another iteration
                            fs.Seek(-1, SeekOrigin.Current);
                            buffer.PutByte((byte)'\n');
                            if (!inString)
                            {
                                buffer.PutByte((byte)' ');
                                state = PreprocessState.Start;
                            }
                            else
                                state = PreprocessState.StringContinue;
                            break;

                        // Bytes between quotes are copied except spaces and tabs, which are
                        // dropped, so "0 1 X" becomes "01X"; the opening quote was already written
                        // by the state that saw it.
                        case PreprocessState.String:
                            switch (ch)
                            {
                                case '\t':
                                    break;

                                // A string must close on the line it opens; a longer value has to
                                // be written as several strings joined with '&'.
                                case '\n':
                                case '\r':
                                    throw new BSDLException(
                                        "Newline characters not allowed within strings.",
                                        lineCounter
                                    );

                                case ' ':
                                    break;

                                // The closing quote is held back rather than written, because an
                                // '&' may follow and merge the next string into this one.
                                case '\"':
                                    state = PreprocessState.StringEnd;
                                    break;

                                default:
                                    buffer.PutByte((byte)ch);
                                    break;
                            }
                            break;

                        // Whitespace after a closing quote is skipped. Any byte other than
                        // whitespace or '&' writes the held quote first, so the string is closed
                        // in the output before the following text.
                        case PreprocessState.StringEnd:
                            switch (ch)
                            {
                                case '\t':
                                case ' ':
                                    break;

                                case '\n':
                                    buffer.PutByte((byte)'\"');
                                    state = PreprocessState.Newline2;
                                    break;

                                case '\r':
                                    buffer.PutByte((byte)'\"');
                                    state = PreprocessState.Newline1;
                                    break;

                                // For '&' the held quote is never written, and StringContinue also
                                // drops the next opening quote, so the two strings' contents end
                                // up adjacent in one output string.
                                case '&':
                                    inString = true;
                                    state = PreprocessState.StringContinue;
                                    break;

                                default:
                                    buffer.PutByte((byte)'\"');
                                    buffer.PutByte((byte)ch);
                                    state = PreprocessState.Start;
                                    break;
                            }
                            break;
                        
                        // Between joined pieces only whitespace, line breaks, '--' comments and
                        // the next opening quote may appear; any other byte raises "Invalid
                        // character.".
                        case PreprocessState.StringContinue:
                            switch (ch)
                            {
                                case '\t':
                                case ' ':
                                    break;

                                case '\n':
                                    state = PreprocessState.Newline2;
                                    break;

                                case '\r':
                                    state = PreprocessState.Newline1;
                                    break;

                                case '-':
                                    {
                                        // The '-' must start a '--' comment, checked by reading
                                        // one byte ahead straight from the stream; if the file
                                        // ends there nothing happens and the loop then stops.
                                        int data = fs.ReadByte();
                                        if (data != -1 && data != '-')
                                            throw new BSDLException(
                                                "Invalid character.",
                                                lineCounter
                                            );
                                        else if(data == '-')
                                            state = PreprocessState.Comment2;
                                    }
                                    break;

                                case '\"':
                                    // The opening quote of the next piece is not written and
                                    // inString is cleared, so String keeps appending to the same
                                    // output string.
                                    inString = false;
                                    state = PreprocessState.String;
                                    break;

                                default:
                                    throw new BSDLException(
                                        "Invalid character.",
                                        lineCounter
                                    );
                            }
                            break;
                    }
                }
            }
            finally
            {
                // The stream is closed both after the loop ends normally and when the state
                // machine throws.
                fs.Close();
            }
        }
        
        /// <summary>
        /// Reads an unsigned decimal integer in two passes. The first pass counts digits and builds
        /// placeValue = 10^(digits-1); the second rewinds and sums digit times placeValue, dividing
        /// placeValue by 10 each step. For "123" the count is 3, placeValue 100, and the sum 100 +
        /// 20 + 3 = 123. Leading spaces are skipped, no sign is accepted, and no digits or a value
        /// above int.MaxValue raise BSDLException; on success the buffer is left just after the
        /// last digit.
        /// </summary>
        private int GetIntegerNumber()
        {
            int placeValue = 1, digitCount = 0;

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            // Start of the digits, used to rewind after counting and on overflow.
            int pos = buffer.Tell;

            int ch;
            try
            {
                while (true)
                {
                    // The loop also consumes the first non-digit, or -1 at the end of data; the
                    // Seek back to pos undoes that.
                    ch = buffer.GetByte();
                    if ((ch < '0') || (ch > '9'))
                        break;
                    digitCount++;
                    // checked makes 11 or more digits fail, since 10^10 does not fit in an int;
                    // the overflow is turned into a BSDLException after rewinding.
                    if (digitCount > 1)
                        placeValue = checked(placeValue * 10);
                }
            }
            catch (OverflowException ex)
            {
                buffer.Seek(pos, SeekOrigin.Begin);
                throw new BSDLException("Invalid integer number.", buffer.LineNumber, ex);
            }

            buffer.Seek(pos, SeekOrigin.Begin);

            if (digitCount == 0)
                throw new BSDLException("Invalid integer number.", buffer.LineNumber);

            // Summed in a long so that a 10-digit value such as 4000000000, 4 times 10^9, is
            // computed without wrapping and then rejected by the int.MaxValue check.
            long r = 0;

            for (int q = 0; q < digitCount; q++)
            {
                r += ((long)(buffer.GetByte() - '0') * placeValue);
                placeValue /= 10;
            }

            if (r > int.MaxValue)
                throw new BSDLException("Invalid integer number.", buffer.LineNumber);

            return (int)r;
        }

        /// <summary>
        /// Parses digits[.digits][e|E[+|-]digits]. The integer part comes from GetIntegerNumber, so
        /// a digit must come first and no sign is read; each fraction digit is added times 0.1,
        /// 0.01 and so on; the exponent multiplies or divides by 10 once per unit. For "2.5e6" the
        /// integer part is 2, the fraction makes 2.5, and six multiplications by 10 give 2500000.
        /// </summary>
        private double GetRealNumber()
        {
            double r = 0.0;
            double factor = 0.0;
            int exponent = 0;

            try
            {
                r = GetIntegerNumber();
            }
            catch (BSDLException ex)
            {
                throw new BSDLException("Invalid real number.", buffer.LineNumber, ex);
            }

            // No spaces are skipped before '.', so the fraction must follow the integer part
            // directly.
            if (buffer.Peek() == '.')
            {
                // skip the '.'
                buffer.GetByte();
                factor = 0.1;
                while (true)
                {
                    int ch = buffer.Peek();
                    if ((ch < '0') || (ch > '9'))
                        break;
                    // skip the digit
                    buffer.GetByte();
                    // A zero digit adds nothing, but factor still moves down one decimal place.
                    if (ch != '0')
                        r += ((ch - '0') * factor);
                    factor *= 0.1;
                }
            }

            // The exponent marker, like '.', must follow the number without spaces.
            int nextChar = buffer.Peek();
            if ((nextChar == 'e') || (nextChar == 'E'))
            {
                // skip the 'e' or 'E'
                buffer.GetByte();
                switch (buffer.Peek())
                {
                    case '+':
                        // skip the '+'
                        buffer.GetByte();
                        factor = 10.0;
                        break;

                    case '-':
                        // skip the '-'
                        buffer.GetByte();
                        factor = 0.1;
                        break;

                    // Without a sign the exponent is positive.
                    default:
                        factor = 10;
                        break;
                }

                try
                {
                    // GetIntegerNumber skips spaces first, so spaces between the sign and the
                    // exponent digits are accepted.
                    exponent = GetIntegerNumber();
                }
                catch (BSDLException ex)
                {
                    throw new BSDLException("Invalid real number.", buffer.LineNumber, ex);
                }

                // Repeated multiplication applies 10^exponent or 10^-exponent; an exponent of 0
                // leaves r unchanged.
                for (int l = 0; l < exponent; l++)
                    r *= factor;
            }

            return r;
        }

        /// <summary>
        /// Matches the attribute header ATTRIBUTE &lt;attributeName&gt; OF &lt;entityName&gt; :
        /// &lt;type&gt; IS and leaves the buffer just after IS in StopOnWhiteSpace mode, ready for
        /// the attribute value. The entity name must equal entityName exactly; each mismatch throws
        /// a BSDLException naming the expected token.
        /// </summary>
        private void CheckAttribute(Keyword attributeName, string entityName, Keyword type)
        {
            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.ATTRIBUTE)
                throw new BSDLException("'ATTRIBUTE' expected.", buffer.LineNumber);

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)attributeName)
                throw new BSDLException("'" + attributeName.ToString() + "' expected.", buffer.LineNumber);

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.OF)
                throw new BSDLException("'OF' expected.", buffer.LineNumber);

            buffer.ReadMode = DataBufferReadMode.MoveToNextWord;
            // The entity name is read as a plain word rather than a keyword, so MoveToNextWord is
            // used for this one read and StopOnWhiteSpace restored afterwards.
            string name = buffer.GetNextWord(charsBefore, endChars);
            if (name != entityName)
                throw new BSDLException("Invalid entity name. '" + entityName + "' expected.", buffer.LineNumber);

            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ':')
                throw new BSDLException("':' expected.", buffer.LineNumber);

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)type)
                throw new BSDLException("'" + type.ToString() + "' expected.", buffer.LineNumber);

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.IS)
                throw new BSDLException("'IS' expected.", buffer.LineNumber);
        }

        /// <summary>
        /// Same header match as the other overload, but isExpected becomes true as soon as
        /// ATTRIBUTE and the attribute name have both matched. Because it is an out parameter, the
        /// caller sees that value even when a later step throws: false means the next statement is
        /// another attribute or not an attribute at all, true means this attribute is present but
        /// malformed.
        /// </summary>
        private void CheckAttribute(Keyword attributeName, string entityName, Keyword type, out bool isExpected)
        {
            // Cleared first so that a throw before the name check reports the attribute as absent.
            isExpected = false;

            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.ATTRIBUTE)
                throw new BSDLException("'ATTRIBUTE' expected.", buffer.LineNumber);

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)attributeName)
                throw new BSDLException("'" + attributeName.ToString() + "' expected.", buffer.LineNumber);

            isExpected = true;

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.OF)
                throw new BSDLException("'OF' expected.", buffer.LineNumber);

            buffer.ReadMode = DataBufferReadMode.MoveToNextWord;
            string name = buffer.GetNextWord(charsBefore, endChars);
            if (name != entityName)
                throw new BSDLException("Invalid entity name. '" + entityName + "' expected.", buffer.LineNumber);

            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ':')
                throw new BSDLException("':' expected.", buffer.LineNumber);

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)type)
                throw new BSDLException("'" + type.ToString() + "' expected.", buffer.LineNumber);

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.IS)
                throw new BSDLException("'IS' expected.", buffer.LineNumber);
        }

        /// <summary>
        /// The imput stream must be preprocessed.
        /// </summary>
        private void Process()
        {
            // Parsing starts from the first preprocessed byte.
            buffer.Seek(0, SeekOrigin.Begin);

            // <entity_declaration             > ::=
            //   ENTITY <logical_name> IS
            //     <entity_generic_part>
            //     <logical_port_description>
            //     <use_statement_part>
            //     <component_conformance_part>
            //     <pin_map_part>
            //     <scan_port_identification_part>
            //     <compliance_patterns_part>
            //     <instruction_register_identification_part>
            //     <instruction_opcode_description_part>
            //     <register_access_portion>
            //     <boundary_scan_register_description_part>
            //     <optional_design_warning_part>
            //     <optional_binary_description_part>
            //   END [ENTITY] [<WORD>logical_name][SEMICOLON]

            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.ENTITY)
                throw new BSDLException("'ENTITY' expected.", buffer.LineNumber);

            buffer.ReadMode = DataBufferReadMode.MoveToNextWord;
            // The entity name is kept as the device name; every later attribute header and the
            // closing END must repeat it exactly.
            bsdlData.deviceName = buffer.GetNextWord(charsBefore, endChars);

            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.IS)
                throw new BSDLException("'IS' expected.", buffer.LineNumber);

            // The sections are read strictly in this order, each starting where the previous one
            // stopped. Compliance patterns, private instructions, IDCODE/USERCODE, register access
            // and design warning rewind when absent; the others throw if their statement is not
            // next. Instruction length comes before opcodes and capture because both check their
            // bit strings against it, and opcodes come before private instructions because those
            // names must already be known.
            ProcessGENERIC();
            ProcessPORT();
            ProcessUSE();
            GetComponentConformance();
            GetPinMaps();
            GetTestAccessPortDescription();
            GetCompliancePatterns();
            GetInstructionRegisterLength();
            GetInstructionCodes();
            GetInstructionCapture();
            GetPrivateInstructions();
            GetOptionalRegisters();
            GetRegisterAccessDescription();
            GetBoundaryScanRegisterDescription();
            GetDesignWarning();

            // entity end
            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            // END must be followed directly by the entity name read at the start and then ';'.
            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.END)
                throw new BSDLException("'END' expected.", buffer.LineNumber);
            buffer.ReadMode = DataBufferReadMode.MoveToNextWord;
            string name = buffer.GetNextWord(charsBefore, endChars);
            if (name != bsdlData.deviceName)
                throw new BSDLException("Invalid entity name. '" + bsdlData.deviceName + "' expected.", buffer.LineNumber);
            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            while (buffer.Peek() == ' ')
                buffer.GetByte();
            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);
        }

        #region BSDL declaration processing methods
        /// <summary>
        /// Parses GENERIC ( PHYSICAL_PIN_MAP : STRING [:= "name"] ) ; where the default value may
        /// be left out. When present, the quoted name becomes both bsdlData.packageName and
        /// defaultPackageName; without it neither is set.
        /// </summary>
        private void ProcessGENERIC()
        {
            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            
            // <entity_generic_part> ::=
            //   GENERIC (<WORD>PHYSICAL_PIN_MAP: string := "<WORD>name"
            //   [, <optional_generics>]);
            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.GENERIC)
                throw new BSDLException("'GENERIC' expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != '(')
                throw new BSDLException("'(' expected.", buffer.LineNumber);

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.PHYSICAL_PIN_MAP)
                throw new BSDLException("'PHYSICAL_PIN_MAP' expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ':')
                throw new BSDLException("':' expected.", buffer.LineNumber);

            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.STRING)
                throw new BSDLException("'string' expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            // A ':' here can only start ':=', and the two characters must be adjacent.
            if (buffer.Peek() == ':')
            {
                buffer.GetByte();
                if (buffer.GetByte() != '=')
                    throw new BSDLException("':=' expected.", buffer.LineNumber);

                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.GetByte() != '\"')
                    throw new BSDLException("String constant expected.", buffer.LineNumber);

                buffer.ReadMode = DataBufferReadMode.MoveToNextWord;
                // The name ends at the closing quote because '"' is in endChars.
                bsdlData.packageName = defaultPackageName = buffer.GetNextWord(charsBefore, endChars);

                buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.GetByte() != '\"')
                    throw new BSDLException("String constant expected.", buffer.LineNumber);
            }

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ')')
                throw new BSDLException("')' expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);
        }

        /*
        <logical_port_description     > ::= PORT ( <logical_port_list> ) ;
        <logical_port_list            > ::= <logical_port_1>
                                         | <logical_port_list> ; <logical_port_1>
        <logical_port_1               > ::= 
                                          <port_pin_list> : <port_dimension>
        <port_pin_list                > ::= <logical_pin>
                                         | <port_pin_list> , <logical_pin>
        <port_dimension               > ::= BIT
                                         | BIT_VECTOR ( <bit_vec_range> )
        <bit_vec_range                > ::=
                                          <number1> TO <number1>
        */
        private void ProcessPORT()
        {
            char ch;
            bool isEndFound = false;
            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.PORT)
                throw new BSDLException("'PORT' expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();
            if (buffer.GetByte() != '(')
                throw new BSDLException("'(' expected.", buffer.LineNumber);

            // Each pass reads one group "name, name : direction type" and ends at ';', meaning
            // another group follows, or ')', meaning it was the last.
            while (true)
            {
                // portNames is shared across groups, so it is emptied before collecting this
                // group's names.
                portNames.Clear();
                bool isVectorPort = false;
                // For a BIT port both indices stay 0, which gives a width of 0 - 0 + 1 = 1 below.
                int lowerIndex = 0, upperIndex = 0;
                buffer.ReadMode = DataBufferReadMode.MoveToNextWord;
                while (true)
                {
                    // An empty word, for example from ",," or ", :", means a name is missing.
                    string portName = buffer.GetNextWord(charsBefore, endChars);
                    if (portName == "")
                        throw new BSDLException("Port name expected.", buffer.LineNumber);

                    portNames.Add(portName);

                    while (buffer.Peek() == ' ')
                        buffer.GetByte();

                    ch = (char)buffer.GetByte();
                    if (ch == ':') break;
                    if (ch != ',')
                        throw new BSDLException("':' or ',' expected.", buffer.LineNumber);
                }

                buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
                PortType portType;
                // The direction keyword maps one to one onto PortType; any other word in this
                // place is rejected.
                switch ((Keyword)keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.IN:
                        portType = PortType.In;
                        break;
                    case Keyword.OUT:
                        portType = PortType.Out;
                        break;
                    case Keyword.BUFFER:
                        portType = PortType.Buffer;
                        break;
                    case Keyword.INOUT:
                        portType = PortType.InOut;
                        break;
                    case Keyword.LINKAGE:
                        portType = PortType.Linkage;
                        break;
                    default:
                        throw new BSDLException("Invalid port type.", buffer.LineNumber);
                }

                switch ((Keyword)keywords.Contains(buffer, charsBefore, endChars))
                {
                    // Only ascending ranges written with TO are read, and lowerIndex must not
                    // exceed upperIndex; (0 TO 7) gives a width of 8.
                    case Keyword.BIT_VECTOR:
                        isVectorPort = true;

                        while (buffer.Peek() == ' ')
                            buffer.GetByte();

                        if (buffer.GetByte() != '(')
                            throw new BSDLException("Invalid bit_vector dimension. '(' expected.",
                                buffer.LineNumber);

                        try
                        {
                            lowerIndex = GetIntegerNumber();
                        }
                        catch (BSDLException ex)
                        {
                            throw new BSDLException("Invalid bit_vector dimension. Invalid lower index.",
                                buffer.LineNumber, ex);
                        }

                        if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.TO)
                            throw new BSDLException("Invalid bit_vector dimension. 'TO' expected.",
                                buffer.LineNumber);

                        try
                        {
                            upperIndex = GetIntegerNumber();
                        }
                        catch (BSDLException ex)
                        {
                            throw new BSDLException("Invalid bit_vector dimension. Invalid upper index.",
                                buffer.LineNumber, ex);
                        }

                        if (lowerIndex > upperIndex)
                            throw new BSDLException("Invalid bit_vector dimension. " +
                                "Upper index must be grater than lower index.", buffer.LineNumber);

                        while (buffer.Peek() == ' ')
                            buffer.GetByte();

                        if (buffer.GetByte() != ')')
                            throw new BSDLException("Invalid bit_vector dimension. ')' expected.",
                                buffer.LineNumber);
                        break;

                    case Keyword.BIT:
                        break;

                    default:
                        throw new BSDLException("Invalid port dimension.", buffer.LineNumber);
                }

                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                // ')' closes the whole port list and ';' separates groups; the group's names are
                // registered only after this terminator is read.
                ch = (char)buffer.GetByte();
                if (ch == ')')
                    isEndFound = true;
                else if (ch != ';')
                    throw new BSDLException("')' or ';' expected.", buffer.LineNumber);

                for (int i = 0; i < portNames.Count; i++)
                {
                    // Names must be unique across all groups; a name repeated within one group
                    // also fails, because the first copy is added before the second is checked.
                    if (bsdlData.logicalPorts.ContainsKey(portNames[i]))
                        throw new BSDLException("Port name '" + portNames[i] + "' is already in the list.", buffer.LineNumber);

                    // Every name in the group gets its own PortData with the group's direction and
                    // width; FirstIndex and LastIndex are only set for vectors. The same object
                    // goes into the dictionary for lookup by name and into the list, which keeps
                    // declaration order.
                    PortData port = new PortData(upperIndex - lowerIndex + 1);
                    port.PortName = portNames[i];
                    port.PortType = portType;
                    port.IsVector = isVectorPort;
                    if (isVectorPort)
                    {
                        port.FirstIndex = lowerIndex;
                        port.LastIndex = upperIndex;
                    }
                    bsdlData.logicalPorts.Add(portNames[i], port);
                    bsdlData.logicalPortList.Add(port);
                }

                if (isEndFound) break;
            }

            // After ')' the PORT clause must still end with ';'.
            portNames.Clear();

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);
        }

        private void ProcessUSE()
        {
            // <use_statment_part> ::= <use_statement>
            //                      | <use_statement_part> <use_statement>
            // <use_statement> ::= <use_clause> ;

            // A <use_statement> is a <use_clause> with a terminating semicolon.
            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            // At least one USE statement is required; its contents are skipped up to ';' without
            // being parsed.
            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.USE)
                throw new BSDLException("'USE' expected.", buffer.LineNumber);
            SkipStatement();

            while (true)
            {
                // Further USE statements are skipped while they appear. The position is saved
                // first because the keyword read consumes a word; on any other word the buffer is
                // put back so the next section starts there.
                int filePosition = buffer.Tell;
                if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.USE)
                {
                    buffer.Seek(filePosition, SeekOrigin.Begin);
                    break;
                }
                SkipStatement();
            }
        }

        /// <summary>
        /// Reads ATTRIBUTE COMPONENT_CONFORMANCE OF &lt;device&gt; : ENTITY IS "value"; and keeps
        /// the quoted text, already stripped of spaces by Preprocess, as
        /// bsdlData.componentConformance.
        /// </summary>
        private void GetComponentConformance()
        {
            CheckAttribute(Keyword.COMPONENT_CONFORMANCE, bsdlData.deviceName, Keyword.ENTITY);

            while (buffer.Peek() == ' ')
                buffer.GetByte();
            if (buffer.GetByte() != '\"')
                throw new BSDLException("String constant expected.", buffer.LineNumber);
            bsdlData.componentConformance = buffer.GetNextWord(charsBefore, endChars);
            while (buffer.Peek() == ' ')
                buffer.GetByte();
            if (buffer.GetByte() != '\"')
                throw new BSDLException("String constant expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();
            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);
        }

        /*
        <pin_map_part                 > ::= 
                                            <pin_map_attribute_declaration>
                                            <pin_map_constant_list>
        <pin_map_attribute_declaration> ::= 
                                            ATTRIBUTE PIN_MAP OF <WORD>logical_name :
                                            ENTITY IS PHYSICAL_PIN_MAP ;
        <pin_map_constant_list        > ::= 
                                            <pin_map_constant>
                                           | <pin_map_constant_list> <pin_map_constant>
        <pin_map_constant             > ::= 
                                            CONSTANT <WORD>package_name : PIN_MAP_STRING := <pin_map_string> ;
        */
        private void GetPinMaps()
        {
            // The PIN_MAP header is followed by PHYSICAL_PIN_MAP ; and then any number of CONSTANT
            // statements, possibly none; the constants are skipped whole, so no pin mapping is
            // stored here.
            CheckAttribute(Keyword.PIN_MAP, bsdlData.deviceName, Keyword.ENTITY);

            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.PHYSICAL_PIN_MAP)
                throw new BSDLException("'PHYSICAL_PIN_MAP' expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();
            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);

            while (true)
            {
                // Same save-and-rewind probe as in ProcessUSE: the CONSTANT check consumes a word,
                // so any other word is put back for the TAP section.
                int filePosition = buffer.Tell;
                if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.CONSTANT)
                {
                    buffer.Seek(filePosition, SeekOrigin.Begin);
                    break;
                }
                SkipStatement();
            }
        }

        /*
        <optional_tap_description     > ::= 
                                            TAP_SCAN_IN_definition
                                            TAP_SCAN_OUT_definition
                                            TAP_SCAN_MODE_definition
                                            optional_TAP_SCAN_RESET_definition
                                            TCK_signal_definition
        <TAP_SCAN_IN definition       > ::= 
                                            ATTRIBUTE TAP_SCAN_IN OF <WORD>logical_name : SIGNAL IS TRUE ;
        <TAP_SCAN_OUT definition      > ::= 
                                            ATTRIBUTE TAP_SCAN_OUT OF <WORD>logical_name : SIGNAL IS TRUE ;
        <TAP_SCAN_MODE definition     > ::= 
                                            ATTRIBUTE TAP_SCAN_MODE OF <WORD>logical_name : SIGNAL IS TRUE ;
        <optional_TAP_SCAN_RESET definition > ::= 
                                            <TAP_SCAN_RESET definition>
                                            | 
        <TAP_SCAN_RESET definition    > ::= 
                                            ATTRIBUTE TAP_SCAN_RESET OF <WORD>logical_name : SIGNAL IS TRUE ;
        <TCK_signal_identification    > ::= 
                                            ATTRIBUTE TAP_SCAN_CLOCK OF <WORD>logical_name : SIGNAL IS
                                            "(" MAXTCK_number "," MAXTCK_TYPE ")" ;
        <MAXTCK_number                > ::= <<FREQUENCY   >>
        <MAXTCK_TYPE                  > ::= LOW | BOTH
        */
        private void GetTestAccessPortDescription()
        {
            // One flag per TAP attribute, so a second occurrence is rejected and the required ones
            // can be checked after the loop.
            bool tapScanInFound = false;
            bool tapScanOutFound = false;
            bool tapScanModeFound = false;
            bool tapScanClockFound = false;
            bool tapScanResetFound = false;
            bool loopBreak = false;
            int filePosition = 0;
            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;

            // Reads ATTRIBUTE statements, in any order, for as long as they name a TAP_SCAN_*
            // attribute. The loop ends on the first statement that is not an ATTRIBUTE or names
            // another attribute, and in both cases the buffer is rewound to that statement's
            // start.
            do
            {
                filePosition = buffer.Tell;
                if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.ATTRIBUTE)
                {
                    buffer.Seek(filePosition, SeekOrigin.Begin);
                    break;
                }

                bool mustBeTCK = false;
                switch ((Keyword)keywords.Contains(buffer, charsBefore, endChars))
                {
                    case Keyword.TAP_SCAN_IN:
                        if (tapScanInFound)
                            throw new BSDLException("'TAP_SCAN_IN' is already defined.", buffer.LineNumber);
                        tapScanInFound = true;
                        break;

                    case Keyword.TAP_SCAN_OUT:
                        if (tapScanOutFound)
                            throw new BSDLException("'TAP_SCAN_OUT' is already defined.", buffer.LineNumber);
                        tapScanOutFound = true;
                        break;

                    case Keyword.TAP_SCAN_MODE:
                        if (tapScanModeFound)
                            throw new BSDLException("'TAP_SCAN_MODE' is already defined.", buffer.LineNumber);
                        tapScanModeFound = true;
                        break;

                    case Keyword.TAP_SCAN_CLOCK:
                        if (tapScanClockFound)
                            throw new BSDLException("'TAP_SCAN_CLOCK' is already defined.", buffer.LineNumber);
                        tapScanClockFound = true;
                        mustBeTCK = true;
                        break;

                    case Keyword.TAP_SCAN_RESET:
                        if (tapScanResetFound)
                            throw new BSDLException("'TAP_SCAN_RESET' is already defined.", buffer.LineNumber);
                        tapScanResetFound = true;
                        // TAP_SCAN_RESET may be left out; its presence alone sets
                        // bsdlData.trstAvailable.
                        bsdlData.trstAvailable = true;
                        break;

                    default:
                        buffer.Seek(filePosition, SeekOrigin.Begin);
                        loopBreak = true;
                        break;
                }

                if (loopBreak)
                    break;

                if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.OF)
                    throw new BSDLException("'OF' expected.", buffer.LineNumber);

                // The port name after OF is read past without being compared with the declared
                // ports.
                buffer.GetNextWord(charsBefore, endChars);
                while (buffer.Peek() == ' ')
                    buffer.GetByte();
                if (buffer.GetByte() != ':')
                    throw new BSDLException("':' expected.", buffer.LineNumber);

                if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.SIGNAL)
                    throw new BSDLException("'SIGNAL' expected.", buffer.LineNumber);
                if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.IS)
                    throw new BSDLException("'IS' expected.", buffer.LineNumber);

                // IN, OUT, MODE and RESET take the value TRUE; TAP_SCAN_CLOCK instead takes
                // (frequency, LOW|BOTH).
                if (!mustBeTCK)
                {
                    if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.TRUE)
                        throw new BSDLException("'TRUE' expected.", buffer.LineNumber);
                }
                else
                {
                    while (buffer.Peek() == ' ')
                        buffer.GetByte();
                    if (buffer.GetByte() != '(')
                        throw new BSDLException("'(' expected.", buffer.LineNumber);

                    // For example (20.0e6, BOTH) stores 20000000 here and TCKHaltStateValue.Both
                    // below.
                    bsdlData.maxTCKFrequency = GetRealNumber();

                    while (buffer.Peek() == ' ')
                        buffer.GetByte();
                    if (buffer.GetByte() != ',')
                        throw new BSDLException("',' expected.", buffer.LineNumber);

                    switch ((Keyword)keywords.Contains(buffer, charsBefore, endChars))
                    {
                        case Keyword.LOW:
                            bsdlData.tckHaltStateValue = TCKHaltStateValue.Low;
                            break;

                        case Keyword.BOTH:
                            bsdlData.tckHaltStateValue = TCKHaltStateValue.Both;
                            break;

                        default:
                            throw new BSDLException("'LOW' or 'BOTH' expected.", buffer.LineNumber);
                    }

                    while (buffer.Peek() == ' ')
                        buffer.GetByte();
                    if (buffer.GetByte() != ')')
                        throw new BSDLException("')' expected.", buffer.LineNumber);
                }

                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.GetByte() != ';')
                    throw new BSDLException("';' expected.", buffer.LineNumber);

            } while (true);

            // IN, OUT, MODE and CLOCK must all have appeared; RESET may be missing.
            if (!tapScanInFound || !tapScanOutFound || !tapScanModeFound || !tapScanClockFound)
                throw new BSDLException("Invalid test access port definition.", buffer.LineNumber);
        }

        private void GetInstructionRegisterLength()
        {
            CheckAttribute(Keyword.INSTRUCTION_LENGTH, bsdlData.deviceName, Keyword.ENTITY);

            // Stored before any opcode is read; GetInstructionCodes and GetInstructionCapture
            // compare each bit string's length with it and size their byte arrays from it.
            bsdlData.instructionRegisterLength = GetIntegerNumber();

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);
        }

        private void GetInstructionCodes()
        {
            CheckAttribute(Keyword.INSTRUCTION_OPCODE, bsdlData.deviceName, Keyword.ENTITY);

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            // The whole opcode table is one string constant, with spaces removed and '&'-joined
            // pieces merged by Preprocess, so entries arrive as NAME(0101),NAME(1111) up to the
            // closing quote.
            if (buffer.GetByte() != '\"')
                throw new BSDLException("String constant expected.", buffer.LineNumber);

            bool isLastInstruction = false;
            buffer.ReadMode = DataBufferReadMode.MoveToNextWord;

            while (!isLastInstruction)
            {
                string instructionName = buffer.GetNextWord(charsBefore, endChars);
                if (instructionName == "")
                    throw new BSDLException("Instruction name expected.", buffer.LineNumber);

                // Instruction names must be unique; the check is made before the entry is parsed.
                if (bsdlData.instructions.ContainsKey(instructionName))
                    throw new BSDLException("Instruction name '" + instructionName + "' is already in the list.", buffer.LineNumber);

                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.GetByte() != '(')
                    throw new BSDLException("'(' expected.", buffer.LineNumber);

                string codeName = buffer.GetNextWord(charsBefore, endChars);
                if (codeName == "")
                    throw new BSDLException("Instruction code expected.", buffer.LineNumber);

                // Each opcode must have exactly instructionRegisterLength characters, so it fills
                // the array with no bits left over.
                if (codeName.Length != bsdlData.instructionRegisterLength)
                    throw new BSDLException("Invalid instruction code length.", buffer.LineNumber);

                // Bytes needed, rounded up: a 10-bit register gives (10 + 7) / 8 = 2.
                byte[] code = new byte[(bsdlData.instructionRegisterLength + 7) / 8];

                int codeByte = 0;
                int bitIndex = 1;
                int bitCounter = 0;
                int byteCounter = 0;
                char ch;
                // Packs the string least significant bit first: the last character becomes bit 0
                // of code[0], and each group of 8 fills one byte. For length 10 and "1000000011",
                // code[0] is 0x03 and code[1] is 0x02.
                for (int j = codeName.Length - 1; j >= 0; j--)
                {
                    bitCounter++;
                    ch = codeName[j];

                    // Only '0' and '1' are accepted in opcodes; 'X' is allowed only in capture and
                    // register values.
                    if ((ch != '0') && (ch != '1'))
                        throw new BSDLException("Invalid binary constant.", buffer.LineNumber);

                    if (ch == '1')
                        codeByte |= bitIndex;
                    bitIndex <<= 1;
                    if (bitCounter == 8)
                    {
                        code[byteCounter++] = (byte)(codeByte & 0xff);
                        codeByte = 0;
                        bitIndex = 1;
                        bitCounter = 0;
                    }
                }

                // Stores the last, partly filled byte when the length is not a multiple of 8.
                if (bitCounter > 0)
                    code[byteCounter] = (byte)(codeByte & 0xff);

                // An instruction may list further opcodes; the first one is used.
                while (buffer.Peek() == ',')
                {
                    // The ',' is consumed and the following opcode word read past; only the first
                    // opcode is converted and length-checked.
                    buffer.GetByte();
                    buffer.GetNextWord(charsBefore, endChars);
                }

                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.GetByte() != ')')
                    throw new BSDLException("')' expected.", buffer.LineNumber);

                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                // ',' means another instruction follows in the same string, '"' closes the table.
                ch = (char)buffer.GetByte();
                if (ch == '\"')
                    isLastInstruction = true;
                else if (ch != ',')
                    throw new BSDLException("',' or '\"' expected.", buffer.LineNumber);

                // The instruction is added only after its entry is fully read, to both the name
                // lookup and the ordered list.
                JTAGInstructionData instruction = new JTAGInstructionData();
                instruction.InstructionName = instructionName;
                instruction.InstructionCode = code;
                instruction.BitLength = bsdlData.instructionRegisterLength;
                bsdlData.instructions.Add(instructionName, instruction);
                bsdlData.instructionList.Add(instruction);
            }

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);
        }

        private void GetInstructionCapture()
        {
            CheckAttribute(Keyword.INSTRUCTION_CAPTURE, bsdlData.deviceName, Keyword.ENTITY);

            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != '\"')
                throw new BSDLException("String constant expected.", buffer.LineNumber);

            string codeName = buffer.GetNextWord(charsBefore, endChars);
            if (codeName == "")
                throw new BSDLException("Instruction code expected.", buffer.LineNumber);

            if (codeName.Length != bsdlData.instructionRegisterLength)
                throw new BSDLException("Invalid instruction code length.", buffer.LineNumber);

            // value and mask are built from the capture string least significant bit first: '1'
            // sets both bits, '0' sets only the mask bit, and 'X' leaves both clear. For "0X01",
            // value is 0x01 and mask is 0x0B.
            byte[] value = new byte[(bsdlData.instructionRegisterLength + 7) / 8];
            byte[] mask = new byte[(bsdlData.instructionRegisterLength + 7) / 8];

            int valueByte = 0;
            int maskByte = 0;
            int bitIndex = 1;
            int bitCounter = 0;
            int byteCounter = 0;

            for (int j = codeName.Length - 1; j >= 0; j--)
            {
                bitCounter++;
                char ch = codeName[j];

                if ((ch != '0') && (ch != '1') && (ch != 'X'))
                    throw new BSDLException("Invalid binary constant.", buffer.LineNumber);

                if (ch == '1')
                {
                    valueByte |= bitIndex;
                    maskByte |= bitIndex;
                }
                else if (ch == '0')
                {
                    maskByte |= bitIndex;
                }

                bitIndex <<= 1;
                if (bitCounter == 8)
                {
                    value[byteCounter] = (byte)(valueByte & 0xff);
                    mask[byteCounter++] = (byte)(maskByte & 0xff);

                    valueByte = 0;
                    maskByte = 0;
                    bitIndex = 1;
                    bitCounter = 0;
                }
            }

            if (bitCounter > 0)
            {
                value[byteCounter] = (byte)(valueByte & 0xff);
                mask[byteCounter] = (byte)(maskByte & 0xff);
            }

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != '\"')
                throw new BSDLException("'\"' expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);

            // The results are stored only after the closing quote and ';' are found, so a
            // malformed capture statement leaves bsdlData's capture fields untouched.
            bsdlData.instructionCaptureValue = value;
            bsdlData.instructionCaptureMask = mask;
        }

        private void GetPrivateInstructions()
        {
            // The start position is saved so the buffer can be put back when the next statement is
            // not INSTRUCTION_PRIVATE.
            int filePosition = buffer.Tell;
            bool isExpected = false;

            try { CheckAttribute(Keyword.INSTRUCTION_PRIVATE, bsdlData.deviceName, Keyword.ENTITY, out isExpected); }
            catch (BSDLException)
            {
                // isExpected is false when the failure came before the attribute name matched,
                // meaning the section is absent; after that point the error is real and is
                // rethrown.
                if (!isExpected)
                {
                    buffer.Seek(filePosition, SeekOrigin.Begin);
                    return;
                }
                else
                    throw;
            }

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != '\"')
                throw new BSDLException("String constant expected.", buffer.LineNumber);

            bool isLastInstruction = false;
            buffer.ReadMode = DataBufferReadMode.MoveToNextWord;
            while (!isLastInstruction)
            {
                string instructionName = buffer.GetNextWord(charsBefore, endChars);
                if (instructionName == "")
                    throw new BSDLException("Instruction name expected.", buffer.LineNumber);
                // Only names already defined by INSTRUCTION_OPCODE are accepted, which is why this
                // runs after GetInstructionCodes.
                if (!bsdlData.instructions.ContainsKey(instructionName))
                    throw new BSDLException("Unknown instruction name '" + instructionName + "'.", buffer.LineNumber);

                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                char ch = (char)buffer.GetByte();
                if (ch == '\"')
                    isLastInstruction = true;
                else if (ch != ',')
                    throw new BSDLException("',' or '\"' expected.", buffer.LineNumber);

                // The same JTAGInstructionData object sits in both the dictionary and the list, so
                // marking it here is visible through either; naming an instruction twice just sets
                // the flag again.
                bsdlData.instructions[instructionName].IsPrivate = true;
            }

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);
        }

        private void GetCompliancePatterns()
        {
            // Probed like the private instructions; when present, the statement is skipped to its
            // ';' after the header.
            int filePosition = buffer.Tell;
            bool isExpected = false;

            try { CheckAttribute(Keyword.COMPLIANCE_PATTERNS, bsdlData.deviceName, Keyword.ENTITY, out isExpected); }
            catch (BSDLException)
            {
                if (!isExpected)
                {
                    buffer.Seek(filePosition, SeekOrigin.Begin);
                    return;
                }
                else
                    throw;
            }
            SkipStatement();
        }

        private void GetOptionalRegisters()
        {
            // IDCODE_REGISTER and USERCODE_REGISTER are both optional, and USERCODE is only looked
            // for after an IDCODE statement: when IDCODE is absent the method returns at once.
            int filePosition = buffer.Tell;
            bool isExpected = false;

            // Same encoding as the capture pattern, one uint bit per character: '1' sets both
            // bits, '0' only the mask bit, 'X' neither.
            uint value = 0, mask = 0;
            uint bitIndex = 1;

            #region IDCODE Register

            try { CheckAttribute(Keyword.IDCODE_REGISTER, bsdlData.deviceName, Keyword.ENTITY, out isExpected); }
            catch (BSDLException)
            {
                if (!isExpected)
                {
                    buffer.Seek(filePosition, SeekOrigin.Begin);
                    return;
                }
                else
                    throw;
            }

            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != '\"')
                throw new BSDLException("String constant expected.", buffer.LineNumber);

            string codeName = buffer.GetNextWord(charsBefore, endChars);
            // The constant must be exactly 32 characters, one per bit of the uint.
            if ((codeName == "") || (codeName.Length != 32))
                throw new BSDLException("32 bit binary constant expected.", buffer.LineNumber);

            // The last character is bit 0, so a string ending in "X1" sets bit 0 in value and mask
            // and leaves bit 1 clear in both.
            for (int i = codeName.Length - 1; i >= 0; i--)
            {
                char ch = codeName[i];
                if ((ch != '0') && (ch != '1') && (ch != 'X'))
                    throw new BSDLException("Invalid binary constant.", buffer.LineNumber);
                if (ch == '1')
                {
                    value |= bitIndex;
                    mask |= bitIndex;
                }
                else if (ch == '0')
                {
                    mask |= bitIndex;
                }

                bitIndex <<= 1;
            }

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != '\"')
                throw new BSDLException("'\"' expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);

            // The availability flag and codes are set only once the whole statement has been read.
            bsdlData.idcodeRegisterAvailable = true;
            bsdlData.deviceIDCode = value;
            bsdlData.deviceIDMask = mask;

            #endregion

            #region USERCODE Register

            // A new start position is saved so a missing USERCODE statement rewinds to just after
            // the IDCODE statement.
            filePosition = buffer.Tell;

            try { CheckAttribute(Keyword.USERCODE_REGISTER, bsdlData.deviceName, Keyword.ENTITY, out isExpected); }
            catch (BSDLException)
            {
                if (!isExpected)
                {
                    buffer.Seek(filePosition, SeekOrigin.Begin);
                    return;
                }
                else
                    throw;
            }

            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != '\"')
                throw new BSDLException("String constant expected.", buffer.LineNumber);

            codeName = buffer.GetNextWord(charsBefore, endChars);
            if ((codeName == "") || (codeName.Length != 32))
                throw new BSDLException("32 bit binary constant expected.", buffer.LineNumber);

            // Reset before reuse; otherwise IDCODE bits would carry over into the user code value
            // and mask.
            value = 0;
            mask = 0;
            bitIndex = 1;
            for (int i = codeName.Length - 1; i >= 0; i--)
            {
                char ch = codeName[i];
                if ((ch != '0') && (ch != '1') && (ch != 'X'))
                    throw new BSDLException("Invalid binary constant.", buffer.LineNumber);
                if (ch == '1')
                {
                    value |= bitIndex;
                    mask |= bitIndex;
                }
                else if (ch == '0')
                {
                    mask |= bitIndex;
                }

                bitIndex <<= 1;
            }

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != '\"')
                throw new BSDLException("'\"' expected.", buffer.LineNumber);

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            if (buffer.GetByte() != ';')
                throw new BSDLException("';' expected.", buffer.LineNumber);

            bsdlData.userCodeRegisterAvailable = true;
            bsdlData.userCodeRegisterValue = value;
            bsdlData.userCodeRegisterMask = mask;

            #endregion
        }

        private void GetRegisterAccessDescription()
        {
            // Looks ahead two words without a try/catch: the buffer is always rewound, and the
            // statement is skipped whole only when it starts with ATTRIBUTE REGISTER_ACCESS.
            // Because of &&, the second word is read only when the first was ATTRIBUTE.
            int filePosition = buffer.Tell;
            buffer.ReadMode = DataBufferReadMode.StopOnWhiteSpace;
            bool isRegisterAccess = (keywords.Contains(buffer, charsBefore, endChars) == (int)Keyword.ATTRIBUTE)
                && (keywords.Contains(buffer, charsBefore, endChars) == (int)Keyword.REGISTER_ACCESS);
            buffer.Seek(filePosition, SeekOrigin.Begin);
            if (isRegisterAccess)
                SkipStatement();
        }

        private void GetBoundaryScanRegisterDescription()
        {
            // Skips the next two ';'-terminated statements without looking at their keywords, so
            // whatever two statements follow are consumed.
            SkipStatement();
            SkipStatement();
        }

        /// <summary>
        /// Consumes bytes up to and including the next ';', so the first ';' found ends the
        /// statement; reaching the end of data (-1) first throws.
        /// </summary>
        private void SkipStatement()
        {
            int c;
            while ((c = buffer.GetByte()) != ';')
                if (c == -1)
                    throw new BSDLException("';' expected.", buffer.LineNumber);
        }

        private void GetDesignWarning()
        {
            // The last section before END, probed the same way as the private instructions and
            // skipped whole when present.
            int filePosition = buffer.Tell;
            bool isExpected = false;

            try { CheckAttribute(Keyword.DESIGN_WARNING, bsdlData.deviceName, Keyword.ENTITY, out isExpected); }
            catch (BSDLException)
            {
                if (!isExpected)
                {
                    buffer.Seek(filePosition, SeekOrigin.Begin);
                    return;
                }
                else
                    throw;
            }

            SkipStatement();
        }
        #endregion

    }
}
