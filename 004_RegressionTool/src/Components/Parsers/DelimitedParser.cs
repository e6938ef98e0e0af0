/*
 * Indexes a delimited text file by the byte range of each record, then reads single records back
 * as lists of fields. CreateRecordsMarkup streams the file once through a shared buffer. It uses
 * readDelimitedRecord to find where each record ends, ignoring separators inside double-quoted
 * fields, and stores the ranges in recordsInfo. GetRecord reads one stored range, decodes it as
 * UTF-8 and splits it with the same quote and separator rules, unquoting each field through
 * processElement. GetRecord and RecordCount only read recordsInfo, so CreateRecordsMarkup has to
 * run first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using static RegressionTool.Utils;

namespace RegressionTool.Components.Parsers
{
    public class DelimitedParser
    {
        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// Result of one record scan. readBytes counts the consumed bytes but leaves out the last
        /// byte of a completed record separator, because the scan stops on it. isEOF is set when
        /// the stream ended first.
        /// </summary>
        private class DelimitedRecordState
        {
            public long readBytes = 0;
            public bool isEOF = false;
            public DelimitedRecordState(long readBytes, bool isEOF)
            {
                this.readBytes = readBytes;
                this.isEOF = isEOF;
            }
        }
        /// <summary>
        /// Byte range of one record. startPosition is its first byte; endPosition is exclusive and
        /// sits on the first byte of the record separator, or at end of file for the last record.
        /// </summary>
        public class DelimitedRecordInfo
        {
            public long startPosition;
            public long endPosition;
            public DelimitedRecordInfo(long startPosition, long endPosition)
            {
                this.startPosition = startPosition;
                this.endPosition = endPosition;
            }
        }

        /// <summary>
        /// Cursor shared by the scanning methods and CreateRecordsMarkup; it carries over between
        /// record scans, so each scan starts where the previous one stopped.
        /// </summary>
        private byte[] currentBuffer;
        private int currentBufferSize = 0;
        private int currentBufferPosition = 0;
        private FileInfo file;
        /// <summary>
        /// Separators must be non-empty, since matching indexes element 0 without a check. File
        /// bytes are cast to char, so each separator char is compared with a single byte.
        /// </summary>
        private char[] recordSeparator;
        private char[] columnSeparator;
        /// <summary>
        /// Keys run from 0 without gaps, because only a trailing run of empty records is ever
        /// removed; GetRecord looks records up by that key.
        /// </summary>
        private Dictionary<int, DelimitedRecordInfo> recordsInfo = new Dictionary<int, DelimitedRecordInfo>();

        #region initialization
        public DelimitedParser(FileInfo file, string recordSeparator, string columnSeparator)
        {
            this.file = file;
            this.recordSeparator = recordSeparator.ToCharArray();
            this.columnSeparator = columnSeparator.ToCharArray();
        }

        public DelimitedParser(string filePath, string recordSeparator, string columnSeparator)
        {
            this.file = new FileInfo(filePath);
            this.recordSeparator = recordSeparator.ToCharArray();
            this.columnSeparator = columnSeparator.ToCharArray();
        }
        #endregion

        #region stream-level parsing
        /// <summary>
        /// Replaces the whole buffer and resets the cursor, so the previous contents must already
        /// be consumed. A 0-byte read throws EOFException, which readDelimitedRecord catches to
        /// mark end of file.
        /// </summary>
        private void readDataToBuffer(Stream stream)
        {
            currentBuffer = new byte[BUFFER_SIZE];
            currentBufferSize = stream.Read(currentBuffer, 0, currentBuffer.Length);
            currentBufferPosition = 0;
            if (currentBufferSize == 0)
            {
                throw new EOFException();
            }
        }
        /// <summary>
        /// Makes sure currentBuffer[currentBufferPosition] is an unread byte, refilling when the
        /// cursor reaches currentBufferSize, and returns how many whitespace bytes it skipped.
        /// Every call here passes false, so it only refills and returns 0.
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
                if (skipWhitespaces && char.IsWhiteSpace(c) && (treatNewLineAsWhitespace || c != '\n'))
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
        /// <summary>
        /// Outside quotes, each byte advances two independent partial matches, one per separator. A
        /// completed column separator re-arms field start, the only point where a quote opens a
        /// quoted section. A completed record separator stops the scan with the cursor still on its
        /// last byte.
        /// </summary>
        private DelimitedRecordState readDelimitedRecord(Stream stream, char[] recordSeparator, char[] columnSeparator)
        {
            long readBytes = 0;
            int columnSeparatorPosition = 0, recordSeparatorPosition = 0;
            bool fieldStart = true;
            bool isQuotesStarted = false;
            bool isEOF = false;

            while (true)
            {
                try
                {
                    readBytes += readToNextCharacter(stream, false, false);
                }
                catch (EOFException)
                {
                    isEOF = true;
                    break;
                }
                char c = (char)currentBuffer[currentBufferPosition];
                if (c == '"' && (isQuotesStarted || fieldStart))
                {
                    fieldStart = false;
                    currentBufferPosition++;
                    readBytes++;
                    if (!isQuotesStarted)
                    {
                        isQuotesStarted = true;
                    }
                    else
                    {
                        // Inside quotes, a quote followed by another quote is an escaped quote and
                        // both are consumed. Any other byte ends the quoted section and stays
                        // under the cursor for the next pass.
                        try
                        {
                            readBytes += readToNextCharacter(stream, false, false);
                            c = (char)currentBuffer[currentBufferPosition];
                            if (c != '"')
                            {
                                isQuotesStarted = false;
                            }
                            else
                            {
                                currentBufferPosition++;
                                readBytes++;
                            }
                        }
                        catch (EOFException)
                        {
                            isEOF = true;
                            break;
                        }
                    }
                }
                else if (isQuotesStarted)
                {
                    fieldStart = false;
                    currentBufferPosition++;
                    readBytes++;
                }
                else
                {
                    fieldStart = false;
                    // A mismatch after a partial match of a multi-character separator falls back
                    // to the longest matched prefix that the byte still extends.
                    if (c == columnSeparator[columnSeparatorPosition])
                    {
                        columnSeparatorPosition++;
                        if (columnSeparatorPosition == columnSeparator.Length)
                        {
                            fieldStart = true;
                            columnSeparatorPosition = 0;
                        }
                    }
                    else
                    {
                        columnSeparatorPosition = fallbackPosition(columnSeparator, columnSeparatorPosition, c);
                    }
                    if (c == recordSeparator[recordSeparatorPosition])
                    {
                        recordSeparatorPosition++;
                        if (recordSeparatorPosition == recordSeparator.Length)
                        {
                            break;
                        }
                    }
                    else
                    {
                        recordSeparatorPosition = fallbackPosition(recordSeparator, recordSeparatorPosition, c);
                    }
                    currentBufferPosition++;
                    readBytes++;
                }
            }
            return new DelimitedRecordState(readBytes, isEOF);
        }

        /// <summary>
        /// The new partial match length when c does not continue the first matched characters of
        /// separator: the longest matched suffix that is also a prefix and that c extends, so
        /// "\r\r\n" still ends with the separator "\r\n".
        /// </summary>
        private static int fallbackPosition(char[] separator, int matched, char c)
        {
            do
            {
                matched = TagvalueParser.longestBorder(separator, matched);
            }
            while (matched > 0 && separator[matched] != c);
            return separator[matched] == c ? matched + 1 : 0;
        }
        #endregion

        /// <summary>
        /// Strips at most one leading and one trailing quote, each independently, then turns every
        /// doubled quote into one, so "a""b" becomes a"b.
        /// </summary>
        private string processElement(string elementContent)
        {
            string result = elementContent;
            if (result.StartsWith("\""))
            {
                result = result.Substring(1);
            }
            if (result.EndsWith("\""))
            {
                result = result.Substring(0, result.Length - 1);
            }
            result = result.Replace("\"\"", "\"");
            return result;
        }

        /// <summary>
        /// recordsInfo is not cleared first, so a second call on the same parser reaches
        /// Dictionary.Add with an existing key and throws.
        /// </summary>
        public void CreateRecordsMarkup()
        {
            long currentPosition = 0;
            int record = 0;
            using (FileStream stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                while (true)
                {
                    DelimitedRecordState state = readDelimitedRecord(stream, recordSeparator, columnSeparator);
                    // For a,b\r\nc with separator \r\n, the first scan consumes a , b \r and stops
                    // on \n with readBytes 4, so its range is 0 to 4 - 1 = 3. The second record
                    // starts at 5 and, ending at EOF, spans 5 to 6.
                    recordsInfo.Add(record, new DelimitedRecordInfo(currentPosition, currentPosition + state.readBytes - (state.isEOF ? 0 : recordSeparator.Length - 1)));
                    record++;
                    currentPosition += state.readBytes;
                    if (state.isEOF)
                    {
                        break;
                    }
                    // Steps both the file offset and the buffer cursor over the separator byte the
                    // scan left in place; if the cursor reaches currentBufferSize, the next scan
                    // refills the buffer.
                    currentPosition++;
                    currentBufferPosition++;
                }
            }
            // Finds where the final run of empty records begins, such as the one a trailing record
            // separator or an empty file leaves, and removes that run; empty records earlier in
            // the file stay.
            int firstIndexForRemove = 0;
            bool removingTail = false;
            for (int recordIndex = 0, count = recordsInfo.Count; recordIndex < count; recordIndex++)
            {
                var value = recordsInfo[recordIndex];
                if (value.startPosition == value.endPosition)
                {
                    if (!removingTail)
                    {
                        removingTail = true;
                        firstIndexForRemove = recordIndex;
                    }
                }
                else
                {
                    removingTail = false;
                }
            }
            if (removingTail)
            {
                for (int recordIndex = firstIndexForRemove, count = recordsInfo.Count; recordIndex < count; recordIndex++)
                {
                    recordsInfo.Remove(recordIndex);
                }
            }
        }
        /// <summary>
        /// Opens the file again on every call and copies only the record's byte range into memory
        /// before decoding it as UTF-8.
        /// </summary>
        private string getRecordContent(int recordIndex)
        {
            DelimitedRecordInfo recordInfo = recordsInfo[recordIndex];

            // Declared outside the using because ToArray still works on a disposed MemoryStream.
            MemoryStream ms = null;
            using (ms = new MemoryStream())
            {
                using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                {
                    long recordLength = recordInfo.endPosition - recordInfo.startPosition;
                    long startPosition = recordInfo.startPosition;
                    long endPosition = recordInfo.endPosition;
                    fs.Seek(startPosition, SeekOrigin.Begin);
                    long readBytes = 0;
                    byte[] readBuffer = new byte[BUFFER_SIZE];

                    int readLength = 0;
                    while (true)
                    {
                        readLength = Math.Max(fs.Read(readBuffer, 0, readBuffer.Length), 0);
                        if (readLength == 0)
                        {
                            break;
                        }
                        // Trims the last chunk so no bytes past endPosition are written.
                        long writeLength = readBytes + readLength > endPosition - startPosition
                                            ? endPosition - startPosition - readBytes
                                            : readLength;
                        ms.Write(readBuffer, 0, (int)writeLength);
                        readBytes += readLength;
                        // For a 5000-byte record, the first read writes 4096 bytes and the second
                        // is cut to 904, after which readBytes is 8192 and the loop ends.
                        if (readBytes >= recordLength)
                        {
                            break;
                        }
                    }
                }
            }
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }
        /// <summary>
        /// Repeats readDelimitedRecord's quote and column-separator rules on the decoded string,
        /// cutting raw field text, quotes included, at each separator. The tail is always added, so
        /// an empty record yields one empty field. An index missing from recordsInfo makes the
        /// lookup in getRecordContent throw KeyNotFoundException.
        /// </summary>
        public IList<string> GetRecord(int recordIndex)
        {
            List<string> values = new List<string>();
            string content = getRecordContent(recordIndex);

            //split content
            int columnSeparatorPosition = 0;
            bool fieldStart = true;
            bool isQuotesStarted = false;
            int position = 0;
            int prevPosition = 0;
            int length = content.Length;

            while (position < length)
            {
                char c = content[position];
                if (c == '"' && (isQuotesStarted || fieldStart))
                {
                    position++;
                    fieldStart = false;
                    if (!isQuotesStarted)
                    {
                        isQuotesStarted = true;
                    }
                    else
                    {
                        if (position < length)
                        {
                            c = content[position];
                            if (c != '"')
                            {
                                isQuotesStarted = false;
                            }
                            else
                            {
                                position++;
                            }
                        }
                        else
                        {
                            // A quote at the end of the content stops the loop; the tail substring
                            // keeps it for processElement to strip.
                            break;
                        }
                    }
                }
                else if (isQuotesStarted)
                {
                    fieldStart = false;
                    position++;
                }
                else
                {
                    fieldStart = false;
                    if (c == columnSeparator[columnSeparatorPosition])
                    {
                        columnSeparatorPosition++;
                        if (columnSeparatorPosition == columnSeparator.Length)
                        {
                            fieldStart = true;
                            // position is on the separator's last char. For ab,;cd with separator
                            // ,; the match ends at 3, giving length 3 - 2 + 1 - 0 = 2 for ab, and
                            // prevPosition becomes 4.
                            string value = content.Substring(prevPosition, position - columnSeparator.Length - prevPosition + 1);
                            values.Add(processElement(value));
                            prevPosition = position + 1;
                            columnSeparatorPosition = 0;
                        }
                    }
                    else
                    {
                        columnSeparatorPosition = fallbackPosition(columnSeparator, columnSeparatorPosition, c);
                    }
                    position++;
                }
            }
            string tailValue = content.Substring(prevPosition);
            values.Add(processElement(tailValue));

            return values;
        }

        public int RecordCount
        {
            get
            {
                return recordsInfo.Count;
            }
        }

    }
}
