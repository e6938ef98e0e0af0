/*
 * Splits a delimited text file into records, and each record into tag/value pairs.
 * CreateRecordsMarkup scans the file once for the record separator with a partial-match search
 * that can back up inside the separator. It stores each record's byte range under a sequential
 * index and then drops the empty records at the end of the file. GetRecord rereads one range from
 * disk and splits it by the column separator. It pairs tags with values either inside each column,
 * or across neighbouring columns when the two separators are equal. The read buffer and its
 * position are fields shared by the scanning methods, and the markup scan keeps its file offsets
 * in step with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RegressionTool.Components.Parsers
{
    public class TagvalueParser
    {
        /// <summary>
        /// Byte range of one record: startPosition is its first byte and endPosition the byte just
        /// past it, with the separator excluded. Equal values mean an empty record.
        /// </summary>
        public class TagvalueRecordInfo
        {
            public long startPosition;
            public long endPosition;
            public TagvalueRecordInfo(long startPosition, long endPosition)
            {
                this.startPosition = startPosition;
                this.endPosition = endPosition;
            }
        }
        /// <summary>
        /// Result of one separator search. readBytes is the distance from the search start to the
        /// separator's last byte. It is 0 when isEOF is set because the end of the file came first.
        /// </summary>
        private class TagvalueRecordState
        {

            public long readBytes = 0;
            public bool isEOF = false;
            public TagvalueRecordState(long readBytes, bool isEOF)
            {
                this.readBytes = readBytes;
                this.isEOF = isEOF;
            }
        }

        private FileInfo file;
        private byte[] currentBuffer;
        private int currentBufferSize = 0;
        private int currentBufferPosition = 0;

        private string recordSeparator;
        private string columnSeparator;
        private string tagvalueSeparator;
        /// <summary>
        /// When true, a record alternates tag and value columns, as in a;1;b;2 with both separators
        /// ';', instead of holding tag=value in each column.
        /// </summary>
        private bool columnSeparatorEqualsToTagvalueSeparator;


        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// Maps a record index to its byte range. The keys stay contiguous from 0 because only a
        /// trailing run of records is ever removed.
        /// </summary>
        private Dictionary<int, TagvalueRecordInfo> recordsInfo = new Dictionary<int, TagvalueRecordInfo>();

        public TagvalueParser(FileInfo file, string recordSeparator, string columnSeparator, string tagvalueSeparator)
        {
            this.file = file;
            this.recordSeparator = recordSeparator;
            this.columnSeparator = columnSeparator;
            this.tagvalueSeparator = tagvalueSeparator;
            columnSeparatorEqualsToTagvalueSeparator = columnSeparator == tagvalueSeparator;
        }

        public TagvalueParser(string filePath, string recordSeparator, string columnSeparator, string tagvalueSeparator)
        {
            this.file = new FileInfo(filePath);
            this.recordSeparator = recordSeparator;
            this.columnSeparator = columnSeparator;
            this.tagvalueSeparator = tagvalueSeparator;
            columnSeparatorEqualsToTagvalueSeparator = columnSeparator == tagvalueSeparator;
        }
        /// <summary>
        /// It reads new data to internal buffer
        /// </summary>
        /// <param name="stream"></param>
        private void readDataToBuffer(Stream stream)
        {
            // Refills the buffer with the next block and rewinds the position. At the end of the
            // stream it throws EOFException, which readTagvalueRecord turns into an EOF result.
            currentBuffer = new byte[BUFFER_SIZE];
            currentBufferSize = stream.Read(currentBuffer, 0, currentBuffer.Length);
            currentBufferPosition = 0;
            if (currentBufferSize == 0)
            {
                throw new Utils.EOFException();
            }
        }

        /// <summary>
        /// Reads to next character that is not whitespace. It returns number of bytes that were read.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="skipWhitespaces"></param>
        /// <param name="treatNewLineAsWhitespace"></param>
        /// <returns></returns>
        private long readToNextCharacter(Stream stream, bool skipWhitespaces, bool treatNewLineAsWhitespace)
        {
            // Every call in this class passes false for both flags, so it only refills the buffer
            // when the block is used up and returns 0.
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

        /// <summary>
        /// Consumes bytes up to the last character of the sequence, but not including it. The
        /// returned count therefore stops one byte short of the end of the match. A mismatch falls
        /// back to the longest matched prefix that can still begin the sequence and re-checks the
        /// current byte, so a sequence such as "aab" is found inside "aaab".
        /// </summary>
        private long readToNextCharacterSequence(Stream stream, char[] characterSequence)
        {
            // With a CR LF separator and data ab followed by CR LF, it consumes a, b and CR, stops
            // on LF with characterSequenceIndex at 2, and returns 3. EOFException from a refill
            // passes through to the caller.
            long readBytes = 0;
            int characterSequenceIndex = 0;
            while (true)
            {
                readBytes += readToNextCharacter(stream, false, false);
                // Each byte is compared with one char of the separator, so the separator's Length
                // is taken as its byte count.
                char c = (char)currentBuffer[currentBufferPosition];
                if (c == characterSequence[characterSequenceIndex])
                {
                    //Current character is equal to looking one. We read character sequence if we already looked at all of them
                    characterSequenceIndex++;
                    if (characterSequenceIndex == characterSequence.Length)
                    {
                        break;
                    }
                    currentBufferPosition++;
                    readBytes++;
                }
                else if (characterSequenceIndex > 0)
                {
                    // The position is not advanced, so the same byte is tested again against the
                    // shorter prefix. For separator aab over aaab, the mismatch at the third a
                    // drops the index from 2 to 1, and that a then matches.
                    characterSequenceIndex = longestBorder(characterSequence, characterSequenceIndex);
                }
                else
                {
                    currentBufferPosition++;
                    readBytes++;
                }
            }
            return readBytes;
        }

        /// <summary>
        /// The length of the longest proper prefix of the first length characters of sequence
        /// that is also their suffix: where a partial match goes on after a mismatch.
        /// </summary>
        internal static int longestBorder(char[] sequence, int length)
        {
            // Tries each border from length - 1 down to 1 and returns the first whose prefix
            // equals its suffix, so the longest one wins. For aab with length 2, prefix a equals
            // suffix a and the result is 1. For ab with length 2 no border fits and the result is
            // 0.
            for (int border = length - 1; border > 0; border--)
            {
                bool matches = true;
                for (int i = 0; i < border && matches; i++)
                {
                    matches = sequence[i] == sequence[length - border + i];
                }
                if (matches)
                {
                    return border;
                }
            }
            return 0;
        }


        /// <summary>
        /// It reads Tagvalue data record
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private TagvalueRecordState readTagvalueRecord(Stream stream, char[] recordSeparator)
        {
            try
            {
                // On EOF the count of bytes scanned so far is not kept; the caller takes the last
                // record's end from the file length instead.
                long readBytes = readToNextCharacterSequence(stream, recordSeparator);
                return new TagvalueRecordState(readBytes, false);
            }
            catch (Utils.EOFException)
            {
                //We reached the EOF, so we can finish the loop
                return new TagvalueRecordState(0, true);
            }
        }



        /// <summary>
        /// It creates tagvalue records markup
        /// </summary>
        public void CreateRecordsMarkup()
        {
            long recordStartingPosition = 0;
            int recordCounter = 0;
            char[] recordSeparatorA = recordSeparator.ToCharArray();
            using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                while (true)
                {
                    TagvalueRecordState state = readTagvalueRecord(fs, recordSeparatorA);
                    // When a separator is found, the end is start + readBytes - separator length +
                    // 1, which is the separator's first byte. For ab CR LF cd the first search
                    // returns 3, giving the range 0 to 2. At EOF the end is the file length, so cd
                    // gets 4 to 6, and a file that ends with the separator yields a last record of
                    // zero length.
                    recordsInfo.Add(recordCounter, new TagvalueRecordInfo(recordStartingPosition, recordStartingPosition + (state.isEOF ? file.Length - recordStartingPosition : state.readBytes - this.recordSeparator.Length + 1)));
                    recordCounter++;
                    recordStartingPosition += state.readBytes;
                    if (state.isEOF)
                    {
                        break;
                    }
                    // readToNextCharacterSequence leaves the separator's last byte unconsumed. The
                    // offset and the buffer position step over it together, so the next record
                    // starts after it and file offsets stay aligned with the buffer.
                    recordStartingPosition++;
                    currentBufferPosition++;
                }
            }
            //Sometimes file ends with many record separators. For next code sometimes this can cause bugs. Therefore, let's remove these record separators and treat them as ending
            //Beware, this step slowdowns process!
            int newCounterStartingIndex = 0;
            bool newCounterEndingFound = false;
            // After this loop, newCounterEndingFound is true only when the last record is empty,
            // and newCounterStartingIndex then marks the first record of that final empty run. For
            // record lengths 5, 0, 3, 0, 0 it removes indices 3 and 4 and keeps the empty record
            // at 1.
            for (int i = 0, length = recordsInfo.Count; i < length; i++)
            {
                TagvalueRecordInfo info = recordsInfo[i];
                if (info.startPosition == info.endPosition)
                {
                    if (!newCounterEndingFound)
                    {
                        newCounterEndingFound = true;
                        newCounterStartingIndex = i;
                    }
                }
                else
                {
                    newCounterEndingFound = false;
                }
            }
            if (newCounterEndingFound)
            {
                for (int i = newCounterStartingIndex, length = recordsInfo.Count; i < length; i++)
                {
                    recordsInfo.Remove(i);
                }
            }
        }

        private string getRecordContent(int recordIndex)
        {
            // Copies the file's bytes from startPosition up to endPosition and decodes them as
            // UTF-8. An unknown index throws KeyNotFoundException.
            TagvalueRecordInfo info = recordsInfo[recordIndex];
            MemoryStream ms = null;
            using (ms = new MemoryStream())
            {
                using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                {
                    long readingPosition = info.startPosition;
                    long endingPosition = info.endPosition;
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
                        // The last block is trimmed so the copy stops exactly at endPosition. An
                        // empty record has zero length and copies nothing.
                        long bytesToWrite = (readBytes + bytesInBuffer > endingPosition - readingPosition) ? endingPosition - readingPosition - readBytes : bytesInBuffer;
                        ms.Write(buffer, 0, (int)bytesToWrite);
                        readBytes += bytesInBuffer;
                        if (readBytes >= endingPosition - readingPosition)
                        {
                            break;
                        }
                    }
                }
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public IDictionary<string, string> GetRecord(int recordIndex)
        {
            Dictionary<string, string> parsedRecord = new Dictionary<string, string>();
            string recordStr = getRecordContent(recordIndex);
            // Empty columns are kept here, including a trailing one after a final column
            // separator.
            string[] columns = recordStr.Split(new string[] { columnSeparator }, StringSplitOptions.None);
            if (!columnSeparatorEqualsToTagvalueSeparator)
            {
                // With distinct separators, trailing empty columns are dropped, so a=1;b=2; gives
                // two columns. An empty column before the last non-empty one stays and then fails
                // the split below. An empty record leaves no columns and returns an empty
                // dictionary.
                int lastNotEmptyColumn = -1;
                for (int i = 0; i < columns.Length;i++)
                {
                    if (!string.IsNullOrEmpty(columns[i]))
                    {
                        lastNotEmptyColumn = i;
                    }
                }
                columns = columns.Take(lastNotEmptyColumn + 1).ToArray();
            }
            if (columnSeparatorEqualsToTagvalueSeparator)
            {
                // Columns are taken in pairs, tag then value. Integer division drops an unpaired
                // last column, so a;1;b gives only tag a with value 1.
                for (int i = 0, length = columns.Length / 2; i < length; i++)
                {
                    // Dictionary.Add throws ArgumentException when a tag repeats within the
                    // record, in this mode and in the other one below.
                    parsedRecord.Add(columns[2 * i], columns[2 * i + 1]);
                }
            }
            else
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    // Each column must contain the tag-value separator exactly once. A column
                    // without it, or a value that contains it, gives a split length other than 2
                    // and throws.
                    string[] parsedColumn = columns[i].Split(new string[] { tagvalueSeparator }, StringSplitOptions.None);
                    if (parsedColumn.Length != 2)
                    {
                        throw new Exception("'" + columns[i] + "' can not be split in tag name and tag value using '" + tagvalueSeparator + "' separator");
                    }
                    parsedRecord.Add(parsedColumn[0], parsedColumn[1]);
                }
            }

            return parsedRecord;
        }

        public int RecordCount
        {
            get
            {
                // Counts the records left after the trailing empty ones were removed. It is 0
                // until CreateRecordsMarkup has run.
                return recordsInfo.Count;
            }
        }
    }
}
