/*
 * Splits a text into tokens for an expression language with Pascal-style operators and comments,
 * and records where each token sits. SetText pads the text with NUL characters and reads the first
 * token. Each Next call then moves past the current token, skips whitespace and comments, and
 * stores the next token's kind, text, row and column. ParseToken does the character scanning and
 * reports only a kind and a length. Next decides what text to keep, and on a scanning error it
 * stops at EOF and raises ParserError. MacroProc and MacroVar are plain holders that pair a name
 * and its hash with either a handler and parameter count or a value.
 */
namespace BranoMex.DataAbstract.Server
{
    using BranoMex.DataAbstract;
    using System;
    
    
    /// <summary>
    /// The parser is a cursor into fText: fRealPosition is where the current token starts and
    /// fTokenLength is its length, so the next token starts at their sum. Until SetText has run,
    /// Next gives only EOF.
    /// </summary>
    internal class Parser
    {
        
        /// <summary>
        /// Line number, starting at 1. The scanner adds one for each CR, LF or CRLF pair it
        /// consumes, including those inside comments and whitespace.
        /// </summary>
        private uint fRow;
        
        /// <summary>
        /// Set only by Next, as fRealPosition minus fLastEnterPos, which makes it 1-based. For
        /// example, after a line break at index 9, a token at index 10 has Col 1.
        /// </summary>
        private uint fCol;
        
        /// <summary>
        /// Index of the last line-break character consumed; for CRLF this is the LF. SetText starts
        /// it at -1 so that first-line columns are also 1-based.
        /// </summary>
        private int fLastEnterPos;
        
        /// <summary>
        /// Source text followed by four NULs. A NUL marks the end, and the padding gives the one-
        /// and two-character lookaheads something to read at the end of the text.
        /// </summary>
        private char[] fText;
        
        private uint fRealPosition;
        
        /// <summary>
        /// Next adds this to fRealPosition before scanning, so setting it to 0 makes the next scan
        /// start at the same position again.
        /// </summary>
        private uint fTokenLength;
        
        private Token fTokenId;
        
        /// <summary>
        /// Upper-case text for identifiers, the exact text for numbers and strings, and empty for
        /// every other token kind.
        /// </summary>
        private string fToken;
        
        private string fOriginalToken;
        
        /// <summary>
        /// Delegate list built by the ParserError accessors and invoked by Next with the error
        /// kind.
        /// </summary>
        private ParserErrorEvent fParserError;
        
        /// <summary>
        /// Scans one token starting at fRealPosition and sets fTokenId and fTokenLength without
        /// moving fRealPosition. Line breaks it passes update fRow and fLastEnterPos, and the
        /// return value tells Next whether the scan failed.
        /// </summary>
        private ParserErrorKind ParseToken()
        {
            uint causeTokenLength;
            bool flag;
            ParserErrorKind result = ParserErrorKind.NoError;
            // Despite its name, this local is an absolute index into fText. Token lengths are
            // found by subtracting fRealPosition from it.
            causeTokenLength = fRealPosition;
            char fChar = fText[((int)(causeTokenLength))];
            switch (fChar) {
                case '(':
                    // "(*" opens a block comment, but "(*)" does not; line breaks inside are
                    // counted so Row and Col stay right after it. The terminating "*)" adds 2 to
                    // the length only when found; reaching NUL reports CommentError.
                    if (((fText[((int)((causeTokenLength + 1)))] == '*') 
                                && (fText[((int)((causeTokenLength + 2)))] != ')'))) {
                        causeTokenLength = (causeTokenLength + 1);
                        while ((fText[((int)(causeTokenLength))] != '\0')) {
                            if ((fText[((int)(causeTokenLength))] == '\r')) {
                                if ((fText[((int)((causeTokenLength + 1)))] == '\n')) {
                                    causeTokenLength = (causeTokenLength + 1);
                                }
                                fLastEnterPos = ((int)(causeTokenLength));
                                fRow = (fRow + 1);
                            }
                            else {
                                if ((fText[((int)(causeTokenLength))] == '\n')) {
                                    fLastEnterPos = ((int)(causeTokenLength));
                                    fRow = (fRow + 1);
                                }
                            }
                            if (((fText[((int)(causeTokenLength))] == '*') 
                                        && (fText[((int)((causeTokenLength + 1)))] == ')'))) {
                                break;
                            }
                            causeTokenLength = (causeTokenLength + 1);
                        }
                        if ((fText[((int)(causeTokenLength))] == '\0')) {
                            fTokenId = Token.Comment;
                            result = ParserErrorKind.CommentError;
                        }
                        else {
                            fTokenId = Token.Comment;
                            causeTokenLength = (causeTokenLength + 2);
                        }
                        fTokenLength = (causeTokenLength - fRealPosition);
                    }
                    else {
                        fTokenId = Token.OpenRound;
                        fTokenLength = 1;
                    }
                    break;
                case ')':
                    fTokenId = Token.CloseRound;
                    fTokenLength = 1;
                    break;
                case '*':
                    fTokenId = Token.Multiply;
                    fTokenLength = 1;
                    break;
                case '+':
                    fTokenId = Token.Plus;
                    fTokenLength = 1;
                    break;
                case ',':
                    fTokenId = Token.Comma;
                    fTokenLength = 1;
                    break;
                case '-':
                    fTokenId = Token.Minus;
                    fTokenLength = 1;
                    break;
                case '.':
                    fTokenId = Token.Period;
                    fTokenLength = 1;
                    break;
                case '/':
                    // A line comment takes in its line break. For "// x\r\n" at index 0, the scan
                    // stops at the CR at index 4, steps onto the LF at index 5, and the length is
                    // 5 - 0 + 1 = 6.
                    if ((fText[((int)((causeTokenLength + 1)))] == '/')) {
                        causeTokenLength = (causeTokenLength + 1);
                        while (((fText[((int)(causeTokenLength))] != '\0') 
                                    && ((fText[((int)(causeTokenLength))] != '\r') 
                                    && (fText[((int)(causeTokenLength))] != '\n')))) {
                            causeTokenLength = (causeTokenLength + 1);
                        }
                        // A line comment that runs into end of text ends there without error, since
                        // no closing mark exists for this comment style; the step back keeps the
                        // +1 below from taking in the NUL.
                        if ((fText[((int)(causeTokenLength))] == '\0')) {
                            fTokenId = Token.Comment;
                            causeTokenLength = (causeTokenLength - 1);
                        }
                        else {
                            if (((fText[((int)(causeTokenLength))] == '\r') 
                                        && (fText[((int)((causeTokenLength + 1)))] == '\n'))) {
                                causeTokenLength = (causeTokenLength + 1);
                            }
                            fRow = (fRow + 1);
                            fLastEnterPos = ((int)(causeTokenLength));
                            fTokenId = Token.Comment;
                        }
                        fTokenLength = ((causeTokenLength - fRealPosition) 
                                    + 1);
                    }
                    else {
                        fTokenId = Token.Divide;
                        fTokenLength = 1;
                    }
                    break;
                case ':':
                    // ":=" is read as one two-character token; any other colon stands alone.
                    if ((fText[((int)((causeTokenLength + 1)))] == '=')) {
                        fTokenId = Token.Assignment;
                        fTokenLength = 2;
                    }
                    else {
                        fTokenId = Token.Colon;
                        fTokenLength = 1;
                    }
                    break;
                case ';':
                    fTokenId = Token.Semicolon;
                    fTokenLength = 1;
                    break;
                case '<':
                    if ((fText[((int)((causeTokenLength + 1)))] == '=')) {
                        fTokenId = Token.SmallerEqual;
                        fTokenLength = 2;
                    }
                    else {
                        // "<=" and "<>" are two-character tokens; otherwise "<" is one character.
                        if ((fText[((int)((causeTokenLength + 1)))] == '>')) {
                            fTokenId = Token.NotEqual;
                            fTokenLength = 2;
                        }
                        else {
                            fTokenId = Token.Smaller;
                            fTokenLength = 1;
                        }
                    }
                    break;
                case '=':
                    fTokenId = Token.Equal;
                    fTokenLength = 1;
                    break;
                case '>':
                    if ((fText[((int)((causeTokenLength + 1)))] == '=')) {
                        fTokenId = Token.GreaterEqual;
                        fTokenLength = 2;
                    }
                    else {
                        fTokenId = Token.Greater;
                        fTokenLength = 1;
                    }
                    break;
                // Square brackets give the same token kinds as round parentheses, so later stages
                // cannot tell them apart.
                case '[':
                    fTokenId = Token.OpenRound;
                    fTokenLength = 1;
                    break;
                case ']':
                    fTokenId = Token.CloseRound;
                    fTokenLength = 1;
                    break;
                // End of text gives a length of 0, so repeated Next calls keep scanning the same
                // NUL and keep returning EOF.
                case '\0':
                    fTokenId = Token.EOF;
                    fTokenLength = 0;
                    break;
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                    // A leading space or tab is stepped over directly. A leading CR or LF is left
                    // for the loop so that it is counted as a new line.
                    if (((fChar == ' ') 
                                || (fChar == '\t'))) {
                        causeTokenLength = (causeTokenLength + 1);
                    }
                    while (((fText[((int)(causeTokenLength))] == ' ') 
                                || ((fText[((int)(causeTokenLength))] == '\t') 
                                || ((fText[((int)(causeTokenLength))] == '\r') 
                                || (fText[((int)(causeTokenLength))] == '\n'))))) {
                        // A CRLF pair counts as one line, and fLastEnterPos is set to the LF so
                        // the next character is column 1.
                        if ((fText[((int)(causeTokenLength))] == '\r')) {
                            if ((fText[((int)((causeTokenLength + 1)))] == '\n')) {
                                causeTokenLength = (causeTokenLength + 1);
                            }
                            fLastEnterPos = ((int)(causeTokenLength));
                            fRow = (fRow + 1);
                        }
                        else {
                            if ((fText[((int)(causeTokenLength))] == '\n')) {
                                fLastEnterPos = ((int)(causeTokenLength));
                                fRow = (fRow + 1);
                            }
                        }
                        causeTokenLength = (causeTokenLength + 1);
                    }
                    fTokenId = Token.Whitespace;
                    fTokenLength = (causeTokenLength - fRealPosition);
                    break;
                case '\'':
                    // The scan runs to the closing quote, or stops at a line break or NUL. The
                    // quotes themselves stay in the token text.
                    causeTokenLength = (causeTokenLength + 1);
                    while (((fText[((int)(causeTokenLength))] != '\0') 
                                && ((fText[((int)(causeTokenLength))] != '\r') 
                                && ((fText[((int)(causeTokenLength))] != '\n') 
                                && (fText[((int)(causeTokenLength))] != '\'')))))
                    {
                        causeTokenLength = (causeTokenLength + 1);
                        // A doubled quote inside a string is stepped over as an escaped quote. For
                        // 'a''b' the pair at indexes 2 and 3 is skipped, the scan ends on the
                        // quote at 5, and the length is 5 - 0 + 1 = 6.
                        while (((fText[((int)(causeTokenLength))] == '\'') 
                                    && (fText[((int)((causeTokenLength + 1)))] == '\'')))
                        {
                            causeTokenLength = (causeTokenLength + 2);
                        }
                    }
                    // When no closing quote is found, the token is still marked String, but
                    // StringError makes Next stop at EOF.
                    if ((fText[((int)(causeTokenLength))] == '\'')) {
                        fTokenId = Token.String;
                    }
                    else {
                        fTokenId = Token.String;
                        result = ParserErrorKind.StringError;
                    }
                    fTokenLength = ((causeTokenLength - fRealPosition) 
                                + 1);
                    break;
                case '{':
                    // A brace comment runs to the first '}' with no nesting, and its length
                    // includes that '}'. Reaching NUL instead reports CommentError.
                    causeTokenLength = (causeTokenLength + 1);
                    while (((fText[((int)(causeTokenLength))] != '\0') 
                                && (fText[((int)(causeTokenLength))] != '}'))) {
                        if ((fText[((int)(causeTokenLength))] == '\r')) {
                            if ((fText[((int)((causeTokenLength + 1)))] == '\n')) {
                                causeTokenLength = (causeTokenLength + 1);
                            }
                            fLastEnterPos = ((int)(causeTokenLength));
                            fRow = (fRow + 1);
                        }
                        else {
                            if ((fText[((int)(causeTokenLength))] == '\n')) {
                                fLastEnterPos = ((int)(causeTokenLength));
                                fRow = (fRow + 1);
                            }
                        }
                        causeTokenLength = (causeTokenLength + 1);
                    }
                    if ((fText[((int)(causeTokenLength))] == '\0')) {
                        fTokenId = Token.Comment;
                        result = ParserErrorKind.CommentError;
                    }
                    else {
                        fTokenId = Token.Comment;
                    }
                    fTokenLength = ((causeTokenLength - fRealPosition) 
                                + 1);
                    break;
                default:
                    // Words start with an ASCII letter or underscore and continue with letters,
                    // digits or underscores. Only ASCII is accepted, so other letters fall through
                    // to SyntaxError.
                    if ((((fChar >= 'A') 
                                && (fChar <= 'Z')) 
                                || (((fChar >= 'a') 
                                && (fChar <= 'z')) 
                                || (fChar == '_')))) {
                        causeTokenLength = (causeTokenLength + 1);
                        while ((((fText[((int)(causeTokenLength))] == '_') 
                                    || ((fText[((int)(causeTokenLength))] >= 'A') 
                                    && (fText[((int)(causeTokenLength))] <= 'Z'))) 
                                    || (((fText[((int)(causeTokenLength))] >= 'a') 
                                    && (fText[((int)(causeTokenLength))] <= 'z')) 
                                    || (((fText[((int)(causeTokenLength))] >= '0') 
                                    && (fText[((int)(causeTokenLength))] <= '9'))))))
                        {
                            causeTokenLength = (causeTokenLength + 1);
                        }
                        fTokenLength = (causeTokenLength - fRealPosition);
                        // fTokenLength is set before this call because IntGetToken copies exactly
                        // that many characters starting at fRealPosition.
                        fTokenId = KeywordToken(IntGetToken());
                        break;
                    }
                    if (((fChar >= '0') 
                                && (fChar <= '9'))) {
                        // The flag records that one decimal point has been taken. A second '.'
                        // ends the number at the digit check below.
                        flag = false;
                        causeTokenLength = fRealPosition;
                        while (true) {
                            causeTokenLength = (causeTokenLength + 1);
                            if (((fText[((int)(causeTokenLength))] == '.') 
                                        && (flag == false))) {
                                // A point followed by another point ends the number before the
                                // "..". For example, "1..5" gives Integer "1", while "1.5" gives
                                // Real with length 3, and "1." gives Real "1." with length 2.
                                if ((fText[((int)((causeTokenLength + 1)))] == '.')) {
                                    break;
                                }
                                flag = true;
                                causeTokenLength = (causeTokenLength + 1);
                            }
                            if (((fText[((int)(causeTokenLength))] < '0') 
                                        || (fText[((int)(causeTokenLength))] > '9'))) {
                                break;
                            }
                        }
                        if (flag) {
                            fTokenId = Token.Real;
                        }
                        else {
                            fTokenId = Token.Integer;
                        }
                        fTokenLength = (causeTokenLength - fRealPosition);
                        break;
                    }
                    // Any other character is a syntax error. The one-character length keeps
                    // fRealPosition on that character, so Col points at it.
                    result = ParserErrorKind.SyntaxError;
                    fTokenId = Token.Comment;
                    fTokenLength = 1;
                    break;
            }
            return result;
        }
        
        /// <summary>
        /// Copies the current token's fTokenLength characters from fText, starting at
        /// fRealPosition.
        /// </summary>
        private string IntGetToken()
        {
            char[] k = new char[fTokenLength];
            int causePos = ((int)(fRealPosition));
            int i;
            // For a length of 0 the unsigned subtraction wraps, and the cast back to int gives -1,
            // so the loop does not run and the result is an empty string.
            int loopTo = ((int)((fTokenLength - 1)));
            for (i = 0; (i <= loopTo); i++) {
                k[i] = fText[causePos];
                causePos++;
            }
            return new string(k);
        }

        /// <summary>
        /// Called for every scanned word. A derived class can return another token kind for
        /// particular words, but Next fills CurrentToken only for Identifier, Integer, Real and
        /// String, so other kinds leave it empty.
        /// </summary>
        protected virtual Token KeywordToken(string s)
        {
            return Token.Identifier;
        }
        
        /// <summary>
        /// Moves to the next token that is neither whitespace nor a comment, and updates
        /// CurrentToken, OriginalToken, CurrTokenId and Col.
        /// </summary>
        public void Next()
        {
            // If SetText was never called, the parser reports EOF at position 0 and leaves fCol as
            // it was.
            if ((fText == null)) {
                fTokenLength = 0;
                fRealPosition = 0;
                fRow = 1;
                fLastEnterPos = 0;
                fTokenId = Token.EOF;
                return;
            }
            ParserErrorKind OnException;
            while (true) {
                // Tokens are adjacent, so adding the previous length gives the start of the next
                // token.
                fRealPosition = (fRealPosition + fTokenLength);
                OnException = ParseToken();
                if ((OnException != ParserErrorKind.NoError)) {
                    // On error fRealPosition stays at the start of the bad token, and a length of
                    // 0 means a further Next scans it again and reports the same error.
                    fTokenLength = 0;
                    fTokenId = Token.EOF;
                    fToken = "";
                    fOriginalToken = "";
                    // Assigned before the handler runs, so a ParserError handler can read Row and
                    // Col of the bad token.
                    fCol = (fRealPosition - ((uint)(fLastEnterPos)));
                    if ((fParserError != null)) {
                        fParserError(this, OnException);
                    }
                    return;
                }
                // Whitespace and comment tokens loop back and are skipped. Any other kind,
                // including EOF, ends the loop.
                if (((fTokenId != Token.Whitespace) 
                            && (fTokenId != Token.Comment))) {
                    if ((fTokenId == Token.Identifier)) {
                        fOriginalToken = IntGetToken();
                        // CurrentToken holds the upper-case form of a word, while OriginalToken
                        // keeps its original spelling.
                        fToken = fOriginalToken.ToUpperInvariant();
                    }
                    else {
                        if (((fTokenId == Token.Integer) 
                                    || ((fTokenId == Token.Real) 
                                    || (fTokenId == Token.String)))) {
                            fOriginalToken = IntGetToken();
                            fToken = fOriginalToken;
                        }
                        else {
                            fOriginalToken = "";
                            fToken = "";
                        }
                    }
                    break;
                }
            }
            fCol = (fRealPosition - ((uint)(fLastEnterPos)));
        }
        
        /// <summary>
        /// Loads a new text and resets the row and the line start. The final Next call leaves the
        /// first real token ready, or reports an error at once through ParserError.
        /// </summary>
        public void SetText(string Data)
        {
            // Four NULs are appended so the scanner's lookaheads at the end of the text read NUL.
            fText = (Data + "\0\0\0\0").ToCharArray();
            fTokenLength = 0;
            fRealPosition = 0;
            fRow = 1;
            fLastEnterPos = -1;
            fTokenId = Token.EOF;
            Next();
        }
        
        public string CurrentToken {
            get {
                return fToken;
            }
        }
        
        public string OriginalToken {
            get {
                return fOriginalToken;
            }
        }
        
        /// <summary>
        /// Setting a position clears the length, so Next scans exactly from that index. Row and
        /// fLastEnterPos are not recomputed, so Col is measured from the last line break scanned
        /// before the jump.
        /// </summary>
        public uint CurrTokenPos {
            get {
                return fRealPosition;
            }
            set {
                fRealPosition = value;
                fTokenLength = 0;
                Next();
            }
        }
        
        public Token CurrTokenId {
            get {
                return fTokenId;
            }
        }
        
        public uint Row {
            get {
                return fRow;
            }
        }
        
        public uint Col {
            get {
                return fCol;
            }
        }
        
        /// <summary>
        /// Handlers are combined and removed as multicast delegates. Next invokes the combined list
        /// once for each error, passing this parser and the error kind.
        /// </summary>
        public event ParserErrorEvent ParserError {
            add {
                fParserError = ((ParserErrorEvent)(System.Delegate.Combine(fParserError, value)));
            }
            remove {
                fParserError = ((ParserErrorEvent)(System.Delegate.Remove(fParserError, value)));
            }
        }
    }
    
    /// <summary>
    /// Holds a name, its hash, a handler and a parameter count, all set by the caller. Nothing here
    /// computes ExternalNameHash from ExternalName, so whoever sets the name must also keep the
    /// hash matching.
    /// </summary>
    public class MacroProc
    {
        private string fExternalName;
        private int fExternalNameHash;
        private ExternalProcEventHandler fExternalProc;
        private int fParamCount;

        public string ExternalName {
            get {
                return this.fExternalName;
            }
            set {
                this.fExternalName = value;
            }
        }

        public int ExternalNameHash {
            get {
                return this.fExternalNameHash;
            }
            set {
                this.fExternalNameHash = value;
            }
        }

        public ExternalProcEventHandler ExternalProc {
            get {
                return this.fExternalProc;
            }
            set {
                this.fExternalProc = value;
            }
        }

        public int ParamCount {
            get {
                return this.fParamCount;
            }
            set {
                this.fParamCount = value;
            }
        }
    }

    /// <summary>
    /// Holds a named value. The name and its hash are fixed when the object is created, and only
    /// Value can change afterwards.
    /// </summary>
    public class MacroVar
    {
        private string fName;
        private int fNameHash;
        private string fValue;

        public MacroVar(string aName)
        {
            // The name is stored in upper case, so two variables whose names differ only in case
            // get the same Name and NameHash. A null name throws when ToUpperInvariant is called.
            this.fName = aName.ToUpperInvariant();
            // The hash is taken from the upper-case name. string.GetHashCode can differ from one
            // process to another in .NET Core, so this hash fits in-memory comparisons only.
            this.fNameHash = this.fName.GetHashCode();
        }

        public string Name {
            get {
                return this.fName;
            }
            private set {
                this.fName = value;
            }
        }

        public int NameHash {
            get {
                return this.fNameHash;
            }
            private set {
                this.fNameHash = value;
            }
        }

        public string Value {
            get {
                return this.fValue;
            }
            set {
                this.fValue = value;
            }
        }
    }
}
