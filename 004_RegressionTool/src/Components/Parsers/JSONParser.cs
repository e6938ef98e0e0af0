/*
 * Indexes and reads records from a JSON file without loading the whole file. CreatePagesMarkup
 * streams the file through a hand-written tokenizer and a recursive-descent parser. For each value
 * whose chain of property names matches the record path, it stores that value's start and end byte
 * offsets under a sequential index. GetParsedRecord copies one record's bytes back out of the
 * file, parses them again as a document of their own in storing mode, and returns a map from
 * slash-joined, index-suffixed leaf paths to leaf text. Both passes share one lookahead token and
 * one read buffer held in fields, so they cannot run at the same time on one instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RegressionTool.Components.Parsers
{
    public class JSONParser
    {
        /// <summary>
        /// One lexical unit. TokenByteLength counts only the token's own bytes and never the
        /// whitespace skipped before it, so callers subtract it from their running offset to find
        /// where the token began. Content is filled for strings (without the surrounding quotes,
        /// with escapes left as written), numbers, booleans and null. Punctuation tokens keep the
        /// empty string.
        /// </summary>
        private class Token
        {
            public enum TokenTypeEnum
            {
                STRING,
                NUMBER,
                BOOLEAN,
                NULL,
                OPEN_SQUARE_BRACKET,
                CLOSE_SQUARE_BRACKET,
                OPEN_CURVE_BRACKET,
                CLOSE_CURVE_BRACKET,
                COLON,
                COMMA
            }

            public TokenTypeEnum TokenType { get; private set; }

            public string Content { get; private set; } = String.Empty;

            public long TokenByteLength { get; private set; }

            public Token(TokenTypeEnum tokenType, long tokenByteLength)
            {
                TokenType = tokenType;
                TokenByteLength = tokenByteLength;
            }

            public Token(TokenTypeEnum tokenType, string content, long tokenByteLength)
            {
                TokenType = tokenType;
                Content = content;
                TokenByteLength = tokenByteLength;
            }
        }

        /// <summary>
        /// Byte range of one record in the file. StartPosition is the offset of its first byte and
        /// EndPosition the offset just past its last byte, so the record's length is their
        /// difference.
        /// </summary>
        private class JSONDataRecordInfo
        {
            public long StartPosition { get; set; }

            public long EndPosition { get; set; }

            public JSONDataRecordInfo(long startPosition, long endPosition)
            {
                StartPosition = startPosition;
                EndPosition = endPosition;
            }
        }

        private string filePath;

        private string[] recordPath;

        private const int BUFFER_SIZE = 4096;

        /// <summary>
        /// One-token lookahead shared by all parse methods. Each readNextToken call overwrites it.
        /// parseValue expects it to hold the value's first token, and after parseObject or
        /// parseArray returns it holds the closing bracket.
        /// </summary>
        private Token currentToken;

        /// <summary>
        /// Holds the latest block read from the stream. currentBufferPosition is the next
        /// unconsumed byte in it and currentBufferSize the count of valid bytes; once the position
        /// reaches the size, the next read refills the buffer.
        /// </summary>
        private byte[] currentBuffer;

        private int currentBufferSize = 0;

        private int currentBufferPosition = 0;

        /// <summary>
        /// Index given to the next record found, so records are numbered 0, 1, 2 and on in the
        /// order their values finish parsing.
        /// </summary>
        private int dataRecordsCounter = 0;

        /// <summary>
        /// Maps a record index to its byte range. CreatePagesMarkup fills it and getRecordContent
        /// reads it.
        /// </summary>
        private Dictionary<int, JSONDataRecordInfo> recordsInfo = new Dictionary<int, JSONDataRecordInfo>();

        public JSONParser(string filePath, string recordPath)
        {
            this.filePath = filePath;
            // Split on '/'. parseValue compares each segment with the property name pushed for each nesting
            // level. The root value pushes an empty name, so a recordPath such as "/items" gives
            // segments "" and "items" and matches the values of the root's "items" property.
            this.recordPath = recordPath.Split('/');
        }

        /// <summary>
        /// Replaces the buffer with the next block of up to BUFFER_SIZE bytes and rewinds the
        /// position to its start.
        /// </summary>
        private void readDataToBuffer(Stream stream)
        {
            currentBuffer = new byte[BUFFER_SIZE];
            currentBufferSize = stream.Read(currentBuffer, 0, currentBuffer.Length);
            currentBufferPosition = 0;
            // End of stream is signalled with EOFException rather than a return value. Callers
            // that can legitimately hit the end (parseDocument, readNumericValue, the tag/value record reader)
            // catch it.
            if (currentBufferSize == 0)
            {
                throw new Utils.EOFException();
            }
        }

        /// <summary>
        /// Makes sure a byte is available at currentBufferPosition, refilling the buffer when the
        /// old block is used up, and returns the number of bytes skipped. With skipWhitespaces
        /// false it skips nothing and returns 0; the value readers call it this way just to cross
        /// block boundaries. With both flags true it skips every whitespace byte, line feeds
        /// included. With treatNewLineAsWhitespace false it stops at '\n'.
        /// </summary>
        private long readToNextCharacter(Stream stream, bool skipWhitespaces, bool treatNewLineAsWhitespace)
        {
            long readBytes = 0;
            while (true)
            {
                if (currentBufferPosition >= currentBufferSize)
                {
                    readDataToBuffer(stream);
                }
                char c = (char)currentBuffer[currentBufferPosition];
                if (skipWhitespaces && char.IsWhiteSpace(c) && (treatNewLineAsWhitespace || (c != '\n')))
                {
                    currentBufferPosition++;
                    readBytes++;
                }
                else
                {
                    break;
                }
            }
            return readBytes;
        }

        private long readStringValue(Stream stream, out string stringValue)
        {
            List<byte> stringBytesList = new List<byte>();
            char? prevChar = null;
            long readBytes = 0;
            long backslashCounter = 0;
            //Skip the qoutation
            readBytes++;
            currentBufferPosition++;
            while (true)
            {
                readBytes += readToNextCharacter(stream, false, false);
                byte currentByte = currentBuffer[currentBufferPosition];
                // Bytes of multi-byte UTF-8 characters are all 0x80 or higher, so this cast never
                // turns one of them into a quote or a backslash, and such characters pass whole
                // into the byte list.
                char c = (char)currentByte;
                readBytes++;
                currentBufferPosition++;
                // A quote ends the string unless it follows an odd run of backslashes. In a\"b the
                // run is one backslash, so the quote is kept in the value. In a\\" the run is two,
                // so that quote closes the string.
                if ((c == '"') && ((!prevChar.HasValue) || (prevChar.Value != '\\') || backslashCounter % 2 == 0))
                {
                    break;
                }
                stringBytesList.Add(currentByte);
                // backslashCounter is the length of the current run of backslashes and resets on
                // any other byte, so only the parity of the run just before a quote matters.
                if (c == '\\')
                {
                    backslashCounter++;
                }
                else
                {
                    backslashCounter = 0;
                }
                prevChar = c;
            }
            stringValue = Encoding.UTF8.GetString(stringBytesList.ToArray());
            return readBytes;
        }

        /// <summary>
        /// Reads a number of this shape: an optional '-', then either a lone '0' or a digit 1-9
        /// followed by more digits, then an optional '.' fraction and an optional 'e' or 'E'
        /// exponent with an optional sign. It stops at the first byte outside that shape without
        /// consuming it, so that byte becomes the next token. For -12.5e3 followed by a comma it
        /// returns 7 and leaves the comma in place. initialPosition is used only in the error
        /// message.
        /// </summary>
        private long readNumericValue(Stream stream, long initialPosition, out string numericValue)
        {
            List<byte> numericBytesList = new List<byte>();
            long readBytes = 0;
            try
            {
                //read next character and check if it is '-'
                readBytes += readToNextCharacter(stream, false, false);
                char c = (char)currentBuffer[currentBufferPosition];
                if (c == '-')
                {
                    numericBytesList.Add(currentBuffer[currentBufferPosition]);
                    readBytes++;
                    currentBufferPosition++;
                    //read next character
                    readBytes += readToNextCharacter(stream, false, false);
                    c = (char)currentBuffer[currentBufferPosition];
                }
                if (c >= '1' && c <= '9')
                {
                    while (c >= '0' && c <= '9')
                    {
                        numericBytesList.Add(currentBuffer[currentBufferPosition]);
                        readBytes++;
                        currentBufferPosition++;
                        readBytes += readToNextCharacter(stream, false, false);
                        c = (char)currentBuffer[currentBufferPosition];
                    }
                }
                else if (c == '0')
                {
                    numericBytesList.Add(currentBuffer[currentBufferPosition]);
                    readBytes++;
                    currentBufferPosition++;
                    readBytes += readToNextCharacter(stream, false, false);
                    c = (char)currentBuffer[currentBufferPosition];
                }
                else
                {
                    throw new Exception(string.Concat("Invalid numeric value at position: ", initialPosition));
                }
                //check for decimal part
                if (c == '.')
                {
                    numericBytesList.Add(currentBuffer[currentBufferPosition]);
                    readBytes++;
                    currentBufferPosition++;
                    readBytes += readToNextCharacter(stream, false, false);
                    c = (char)currentBuffer[currentBufferPosition];
                    while (c >= '0' && c <= '9')
                    {
                        numericBytesList.Add(currentBuffer[currentBufferPosition]);
                        readBytes++;
                        currentBufferPosition++;
                        readBytes += readToNextCharacter(stream, false, false);
                        c = (char)currentBuffer[currentBufferPosition];
                    }
                }
                //check for exponent part
                if ((c == 'e') || (c == 'E'))
                {
                    numericBytesList.Add(currentBuffer[currentBufferPosition]);
                    readBytes++;
                    currentBufferPosition++;
                    readBytes += readToNextCharacter(stream, false, false);
                    c = (char)currentBuffer[currentBufferPosition];
                    if ((c == '-') || (c == '+'))
                    {
                        numericBytesList.Add(currentBuffer[currentBufferPosition]);
                        readBytes++;
                        currentBufferPosition++;
                        readBytes += readToNextCharacter(stream, false, false);
                        c = (char)currentBuffer[currentBufferPosition];
                    }
                    while (c >= '0' && c <= '9')
                    {
                        numericBytesList.Add(currentBuffer[currentBufferPosition]);
                        readBytes++;
                        currentBufferPosition++;
                        readBytes += readToNextCharacter(stream, false, false);
                        c = (char)currentBuffer[currentBufferPosition];
                    }
                }
            }
            catch (Utils.EOFException)
            {
                //We reached the EOF, so we can finish the loop
            }
            // Reaching the end of input while reading digits, as for a document that is just 42,
            // lands in the catch above and keeps the digits already collected.
            numericValue = Encoding.UTF8.GetString(numericBytesList.ToArray());

            return readBytes;
        }

        /// <summary>
        /// Matches the literal true or false byte by byte from the current position and consumes
        /// all of it, returning 4 or 5. The first byte picks the literal, and any later byte that
        /// differs throws with the position where the literal began. The byte after the literal is
        /// not checked here; it is left for the next token read, so in truex the x is handled as
        /// the next token.
        /// </summary>
        private long readBooleanValue(Stream stream, long initialPosition, out string booleanValue)
        {
            long readBytes = readToNextCharacter(stream, false, false);
            char c = (char)currentBuffer[currentBufferPosition];
            char[] charactersToRead;
            if (c == 't')
            {
                charactersToRead = "true".ToCharArray();
                booleanValue = "true";
            }
            else if (c == 'f')
            {
                charactersToRead = "false".ToCharArray();
                booleanValue = "false";
            }
            else
            {
                throw new Exception(string.Concat("Invalid boolean value at position: ", initialPosition));
            }

            for (int i = 1; i < charactersToRead.Length; i++)
            {
                readBytes++;
                currentBufferPosition++;
                readBytes += readToNextCharacter(stream, false, false);
                c = (char)currentBuffer[currentBufferPosition];
                if (c != charactersToRead[i])
                {
                    throw new Exception(string.Concat("Invalid boolean value at position: ", initialPosition));
                }
            }
            readBytes++;
            currentBufferPosition++;
            return readBytes;
        }
        /// <summary>
        /// Uses the same scheme as readBooleanValue for the single literal null and returns 4.
        /// </summary>
        private long readNullvalue(Stream stream, long initialPosition, out string nullValue)
        {
            long readBytes = readToNextCharacter(stream, false, false);
            char c = (char)currentBuffer[currentBufferPosition];
            char[] charactersToRead = "null".ToCharArray();

            if (c != 'n')
            {
                throw new Exception(string.Concat("Invalid null value at position: ", initialPosition));
            }

            nullValue = "null";
            for (int i = 1; i < charactersToRead.Length; i++)
            {
                readBytes++;
                currentBufferPosition++;
                readBytes += readToNextCharacter(stream, false, false);
                c = (char)currentBuffer[currentBufferPosition];
                if (c != charactersToRead[i])
                {
                    throw new Exception(string.Concat("Invalid null value at position: ", initialPosition));
                }
            }
            readBytes++;
            currentBufferPosition++;
            return readBytes;
        }


        /// <summary>
        /// Skips whitespace, line breaks included, then reads exactly one token into currentToken
        /// and returns the skipped bytes plus the token's length. With two spaces before a comma it
        /// returns 3 while the token's length stays 1. The first byte decides the kind: punctuation
        /// is consumed here, and a quote, '-' or a digit, t or f, and n go to the matching value
        /// reader. At the end of input the refill throws EOFException.
        /// </summary>
        private long readNextToken(Stream stream, long initialPosition)
        {
            long readBytes = readToNextCharacter(stream, true, true);
            char c = (char)currentBuffer[currentBufferPosition];
            if (c == '[')
            {
                currentToken = new Token(Token.TokenTypeEnum.OPEN_SQUARE_BRACKET, 1);
                readBytes++;
                currentBufferPosition++;
            }
            else if (c == ']')
            {
                currentToken = new Token(Token.TokenTypeEnum.CLOSE_SQUARE_BRACKET, 1);
                readBytes++;
                currentBufferPosition++;
            }
            else if (c == '{')
            {
                currentToken = new Token(Token.TokenTypeEnum.OPEN_CURVE_BRACKET, 1);
                readBytes++;
                currentBufferPosition++;
            }
            else if (c == '}')
            {
                currentToken = new Token(Token.TokenTypeEnum.CLOSE_CURVE_BRACKET, 1);
                readBytes++;
                currentBufferPosition++;
            }
            else if (c == ':')
            {
                currentToken = new Token(Token.TokenTypeEnum.COLON, 1);
                readBytes++;
                currentBufferPosition++;
            }
            else if (c == ',')
            {
                currentToken = new Token(Token.TokenTypeEnum.COMMA, 1);
                readBytes++;
                currentBufferPosition++;
            }
            else if (c == '"')
            {
                string stringValue;
                long tokenByteLength = readStringValue(stream, out stringValue);
                currentToken = new Token(Token.TokenTypeEnum.STRING, stringValue, tokenByteLength);
                readBytes += tokenByteLength;
            }
            else if ((c == '-') || (c >= '0' && c <= '9'))
            {
                string numericValue;
                long tokenByteLength = readNumericValue(stream, initialPosition + readBytes, out numericValue);
                currentToken = new Token(Token.TokenTypeEnum.NUMBER, numericValue, tokenByteLength);
                readBytes += tokenByteLength;
            }
            else if ((c == 't') || (c == 'f'))
            {
                string booleanValue;
                long tokenByteLength = readBooleanValue(stream, initialPosition + readBytes, out booleanValue);
                currentToken = new Token(Token.TokenTypeEnum.BOOLEAN, booleanValue, tokenByteLength);
                readBytes += tokenByteLength;
            }
            else if (c == 'n')
            {
                string nullValue;
                long tokenByteLength = readNullvalue(stream, initialPosition + readBytes, out nullValue);
                currentToken = new Token(Token.TokenTypeEnum.NULL, nullValue, tokenByteLength);
                readBytes += tokenByteLength;
            }
            else
            {
                throw new Exception(string.Concat("Invalid JSON token at position: ", initialPosition + readBytes));
            }
            return readBytes;
        }

        private long parseProperty(Stream stream, long initialPosition, string propertyName, Stack<string> path, Stack<string> xPath, HashSet<string> keys, bool storeData, Dictionary<string, string> keyValues)
        {
            // Parses the ': value' part of an object member whose name token has already been
            // read, and returns the bytes consumed through the end of the value.
            long readBytes = readNextToken(stream, initialPosition);
            if (currentToken.TokenType != Token.TokenTypeEnum.COLON)
            {
                throw new Exception(string.Concat("Unexpected token at position: ", initialPosition + readBytes - currentToken.TokenByteLength));
            }
            // The value's first token is read here, before parseValue is called. parseValue expects currentToken to
            // already be the value's first token.
            readBytes += readNextToken(stream, initialPosition);
            // Each parseProperty call receives only the offset at which it starts, so parseValue gets initialPosition +
            // readBytes. Record ranges found inside the value are measured from that offset.
            readBytes += parseValue(stream, initialPosition + readBytes, path, xPath, keys, storeData, keyValues, 0, propertyName);
            return readBytes;
        }
        /// <summary>
        /// It parses JSON object
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private long parseObject(Stream stream, long initialPosition, Stack<string> path, Stack<string> xPath, HashSet<string> keys, bool storeData, Dictionary<string, string> keyValues, out bool isEmpty)
        {
            // Called with currentToken on '{', reading from the byte after it, and returns the
            // bytes consumed through the closing '}'. The first token must be a string name, or
            // '}' for an empty object. After each member only ',' plus another string name, or
            // '}', is accepted, so {"a":1,} throws at the '}'. isEmpty lets parseValue store an
            // empty object as a leaf.
            long readBytes = readNextToken(stream, initialPosition);
            isEmpty = true;
            if (currentToken.TokenType == Token.TokenTypeEnum.STRING)
            {
                isEmpty = false;
                //it is not empty, first property is property name
                readBytes += parseProperty(stream, initialPosition + readBytes, currentToken.Content, path, xPath, keys, storeData, keyValues);
                while (true)
                {
                    readBytes += readNextToken(stream, initialPosition);
                    if (currentToken.TokenType == Token.TokenTypeEnum.COMMA)
                    {
                        readBytes += readNextToken(stream, initialPosition);
                        if (currentToken.TokenType != Token.TokenTypeEnum.STRING)
                        {
                            throw new Exception(string.Concat("Unexpected token at position: ", initialPosition + readBytes - currentToken.TokenByteLength));
                        }
                        // A name repeated in the same object is parsed twice and gets the same
                        // key, so in storing mode the later value overwrites the earlier one.
                        readBytes += parseProperty(stream, initialPosition + readBytes, currentToken.Content, path, xPath, keys, storeData, keyValues);
                    }
                    else if (currentToken.TokenType == Token.TokenTypeEnum.CLOSE_CURVE_BRACKET)
                    {
                        break;
                    }
                    else
                    {
                        throw new Exception(string.Concat("Unexpected token at position: ", initialPosition + readBytes - currentToken.TokenByteLength));
                    }
                }
            }
            else if (currentToken.TokenType != Token.TokenTypeEnum.CLOSE_CURVE_BRACKET)
            {
                throw new Exception(string.Concat("Unexpected token at position: ", initialPosition + readBytes - currentToken.TokenByteLength));
            }
            return readBytes;
        }
        /// <summary>
        /// It parses JSON array
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private long parseArray(Stream stream, long initialPosition, Stack<string> path, Stack<string> xPath, HashSet<string> keys, bool storeData, Dictionary<string, string> keyValues, out bool isEmpty)
        {
            // Array counterpart of parseObject: called with currentToken on '[' and returns the
            // bytes consumed through ']'. Each element gets its zero-based position as
            // elementCounter and, having no name, pushes an empty path segment. Under a property
            // tags, the elements of ["x","y"] are stored as tags[0]/[0] and tags[0]/[1]. isEmpty
            // is true only for [].
            long readBytes = readNextToken(stream, initialPosition);
            int elementCounter = 0;
            if ((currentToken.TokenType == Token.TokenTypeEnum.OPEN_CURVE_BRACKET) ||
                (currentToken.TokenType == Token.TokenTypeEnum.OPEN_SQUARE_BRACKET) ||
                (currentToken.TokenType == Token.TokenTypeEnum.STRING) ||
                (currentToken.TokenType == Token.TokenTypeEnum.NUMBER) ||
                (currentToken.TokenType == Token.TokenTypeEnum.BOOLEAN) ||
                (currentToken.TokenType == Token.TokenTypeEnum.NULL))
            {
                readBytes += parseValue(stream, initialPosition + readBytes, path, xPath, keys, storeData, keyValues, elementCounter);
                elementCounter++;
                while (true)
                {
                    readBytes += readNextToken(stream, initialPosition);
                    if (currentToken.TokenType == Token.TokenTypeEnum.COMMA)
                    {
                        readBytes += readNextToken(stream, initialPosition);
                        if ((currentToken.TokenType == Token.TokenTypeEnum.OPEN_CURVE_BRACKET) ||
                            (currentToken.TokenType == Token.TokenTypeEnum.OPEN_SQUARE_BRACKET) ||
                            (currentToken.TokenType == Token.TokenTypeEnum.STRING) ||
                            (currentToken.TokenType == Token.TokenTypeEnum.NUMBER) ||
                            (currentToken.TokenType == Token.TokenTypeEnum.BOOLEAN) ||
                            (currentToken.TokenType == Token.TokenTypeEnum.NULL))
                        {
                            readBytes += parseValue(stream, initialPosition + readBytes, path, xPath, keys, storeData, keyValues, elementCounter);
                            elementCounter++;
                        }
                        else
                        {
                            throw new Exception(string.Concat("Unexpected token at position: ", initialPosition + readBytes - currentToken.TokenByteLength));
                        }
                    }
                    else if (currentToken.TokenType == Token.TokenTypeEnum.CLOSE_SQUARE_BRACKET)
                    {
                        break;
                    }
                    else
                    {
                        throw new Exception(string.Concat("Unexpected token at position: ", initialPosition + readBytes - currentToken.TokenByteLength));
                    }
                }

            }
            else if (currentToken.TokenType != Token.TokenTypeEnum.CLOSE_SQUARE_BRACKET)
            {
                throw new Exception(string.Concat("Unexpected token at position: ", initialPosition + readBytes - currentToken.TokenByteLength));
            }
            isEmpty = elementCounter == 0;
            return readBytes;
        }

        /// <summary>
        /// It parses JSON value. Value can be simple type * | number | string | true | false | null * or can be object or array.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private long parseValue(Stream stream, long initialPosition, Stack<string> path, Stack<string> xPath, HashSet<string> keys, bool storeData, Dictionary<string, string> keyValues, int elementCounter = 0, string propertyName = "")
        {
            // A name such as a/b becomes a\b, so it stays one segment in the '/'-joined keys built
            // below.
            propertyName = propertyName.Replace('/', '\\');
            // path holds bare names and is matched against recordPath during indexing. xPath holds
            // the same names with an index suffix and gives the stored keys. The root value and
            // every array element push an empty name, and every value that is not an array element
            // gets index 0, so {"id":5} yields the key id[0].
            path.Push(propertyName);
            xPath.Push(propertyName + "[" + elementCounter + "]");
            bool isSimpleValue = true;
            bool isEmptyObject = false;

            long readBytes = 0;
            if (currentToken.TokenType == Token.TokenTypeEnum.OPEN_CURVE_BRACKET)
            {
                readBytes += parseObject(stream, initialPosition, path, xPath, keys, storeData, keyValues, out isEmptyObject);
                isSimpleValue = false;
            }
            else if (currentToken.TokenType == Token.TokenTypeEnum.OPEN_SQUARE_BRACKET)
            {
                readBytes += parseArray(stream, initialPosition, path, xPath, keys, storeData, keyValues, out isEmptyObject);
                isSimpleValue = false;
            }
            else if (!((currentToken.TokenType == Token.TokenTypeEnum.STRING) ||
                (currentToken.TokenType == Token.TokenTypeEnum.NUMBER) ||
                (currentToken.TokenType == Token.TokenTypeEnum.BOOLEAN) ||
                (currentToken.TokenType == Token.TokenTypeEnum.NULL)))
            {
                throw new Exception(string.Concat("Unexpected token at position: ", initialPosition + readBytes - currentToken.TokenByteLength));
            }

            // The indexing check runs after the value's children have been parsed, so the offsets
            // are final. Only values at exactly recordPath's depth can match, so one record never
            // contains another and records are numbered in document order.
            if (!storeData)
            {
                if (path.Count == recordPath.Length)
                {
                    // Stack.ToArray lists the innermost name first, so pathA is read from its end
                    // to compare the outermost name first. With recordPath "/items/", split into
                    // "", "items" and "", each element of {"items":[{...},{...}]} has the path "",
                    // "items", "", which gives two records.
                    string[] pathA = path.ToArray();
                    bool recordFound = true;
                    for (int i = 0, length = pathA.Length; i < length; i++)
                    {
                        if (pathA[length - i - 1] != recordPath[i])
                        {
                            recordFound = false;
                            break;
                        }
                    }
                    if (recordFound)
                    {
                        // We found whole record
                        recordsInfo.Add(dataRecordsCounter, new JSONDataRecordInfo(isSimpleValue ? initialPosition - currentToken.TokenByteLength : initialPosition - 1, initialPosition + readBytes));
                        dataRecordsCounter++;
                    }
                }
            }
            else
            {
                // Only leaves are stored: simple values and empty objects or arrays. A non-empty
                // container appears only through the keys of its leaves.
                if (isSimpleValue || isEmptyObject)
                {
                    string[] pathA = xPath.ToArray();
                    Array.Reverse(pathA);
                    // Reversed, xPath runs from the root outward. The root's own [0] entry is
                    // skipped and the rest are joined with '/'. If the record itself is a simple
                    // value, nothing is left to join and the key is the empty string.
                    string pathStr = string.Join("/", pathA, 1, pathA.Length - 1);
                    // A null keys set keeps every leaf. Otherwise only keys listed exactly are
                    // kept.
                    if (keys == null || keys.Contains(pathStr))
                    {
                        if (isSimpleValue)
                        {
                            // Strings are stored without their quotes, and numbers, booleans and
                            // null as their literal text. An empty object or array stores the
                            // empty string.
                            keyValues[pathStr] = currentToken.Content;
                        }
                        else
                        {
                            keyValues[pathStr] = string.Empty;
                        }
                    }
                }
            }
            // Pops must mirror the pushes at the top, including on the non-throwing paths. An
            // exception leaves the stacks unbalanced, but they are local to each parseDocument call.
            xPath.Pop();
            path.Pop();
            return readBytes;
        }


        /// <summary>
        /// It parses whole JSON
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private long parseDocument(Stream stream, HashSet<string> keys, bool storeData, Dictionary<string, string> keyValues)
        {
            // Reads the first token, with offset 0 at the start of the stream, and parses one
            // value; bytes after that value are never read. An empty or whitespace-only stream
            // ends at the first refill and returns 0 with nothing recorded.
            long readBytes = 0;
            try
            {
                readBytes += readNextToken(stream, 0);
            }
            catch (Utils.EOFException)
            {
                //We reached the EOF, so we can finish the loop
                return readBytes;
            }
            readBytes += parseValue(stream, readBytes, new Stack<string>(), new Stack<string>(), keys, storeData, keyValues);
            return readBytes;
        }

        /// <summary>
        /// It creates data records markup
        /// </summary>
        public void CreatePagesMarkup()
        {
            // Runs the indexing pass over the whole file. The key filter and value map are not
            // used in this mode, so null is passed. RecordCount stays 0 and GetParsedRecord finds
            // no record until this has run.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                parseDocument(fs, null, false, null);
            }
        }

        private string getRecordContent(int recordIndex)
        {
            // Copies the file's bytes from StartPosition up to EndPosition in BUFFER_SIZE blocks
            // and decodes them as UTF-8. An unknown recordIndex throws KeyNotFoundException from
            // the dictionary.
            JSONDataRecordInfo info = recordsInfo[recordIndex];
            MemoryStream ms = null;
            using (ms = new MemoryStream())
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    long readingPosition = info.StartPosition;
                    long endingPosition = info.EndPosition;
                    fs.Seek(readingPosition, SeekOrigin.Begin);
                    long readBytes = 0;
                    byte[] buffer = new byte[BUFFER_SIZE];
                    int bytesInBuffer = 0;
                    while (true)
                    {
                        bytesInBuffer = Math.Max(fs.Read(buffer, 0, buffer.Length), 0);
                        if (bytesInBuffer <= 0)
                        {
                            break;
                        }
                        // Trims the block that crosses the record's end. For a record from 100 to
                        // 5000, the first 4096 bytes are written whole and the second block only
                        // 4900 - 4096 = 804 bytes, after which the loop stops.
                        long bytesToWrite = (endingPosition > 0) && (readBytes + bytesInBuffer > endingPosition - readingPosition) ? endingPosition - readingPosition - readBytes : bytesInBuffer;
                        ms.Write(buffer, 0, (int)bytesToWrite);
                        readBytes += bytesInBuffer;
                        if (readBytes >= endingPosition - readingPosition)
                        {
                            break;
                        }
                    }
                }
            }
            // A MemoryStream keeps its contents after disposal, so ToArray still returns them
            // here.
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        private Dictionary<string, string> getValuesFromRecord(int recordIndex, HashSet<string> keys)
        {
            Dictionary<string, string> parsedRecord = new Dictionary<string, string>();
            string content = getRecordContent(recordIndex);
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                // The shared buffer fields still describe the last stream read, so they are reset
                // to force a refill from the new stream; otherwise parsing would consume stale
                // bytes. The record is then parsed as a document of its own, so its keys are
                // relative to the record value.
                currentBufferSize = 0;
                currentBufferPosition = 0;
                parseDocument(ms, keys, true, parsedRecord);
            }
            return parsedRecord;
        }

        public Dictionary<string, string> GetParsedRecord(int recordIndex)
        {
            // No key filter is passed, so every leaf of the record is returned.
            return getValuesFromRecord(recordIndex, null);
        }

        public int RecordCount
        {
            get
            {
                // Number of entries in recordsInfo, which CreatePagesMarkup fills.
                return recordsInfo.Count;
            }
        }
    }
}
