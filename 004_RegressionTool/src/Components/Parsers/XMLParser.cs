using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

/// <summary>
/// Important: 
/// CreatePagesMarkup should be called before methods which rely on the order of records within the file are invoked.
/// </summary>
namespace RegressionTool.Components.Parsers
{
    /// <summary>
    /// Provides functionality for parsing large XML files (record structure only) on a per-page basis and storing the record offsets.
    /// Allows easy construction of record preview lists, as well as simple access to the data for presentation.
    /// Differences to the DatasetParser instance:
    /// all record metadata is kept within memory, which results in faster record metadata retrieval and no need to reread data to create record preview.
    /// This however means that this object will have a higher memory usage regardless of the size of the dataset.
    /// </summary>
    class XMLParser
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filePath">Input file path</param>
        /// <param name="recordPath">recordPath - e.g. /records/record</param>
        public XMLParser(string filePath, string recordPath, bool renameXIDs)
        {
            this.filePath = filePath;
            this.recordPath = recordPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            this.renameXIDs = renameXIDs;
        }
        /// <summary>
        /// Filename of the input XML file
        /// </summary>
        private string filePath;
        /// <summary>
        /// Array containing the record xml nodes path
        /// </summary>
        private string[] recordPath;
        /// <summary>
        /// Shared read window over the StreamReader; currentBufferPosition always indexes into
        /// currentBuffer once readToNextCharacter has returned, and the window is refilled only
        /// there.
        /// </summary>
        private char[] currentBuffer;
        private int currentBufferSize = 0;
        private int currentBufferPosition = 0;
        private Dictionary<int, RecordInfo> recordsInfo = new Dictionary<int, RecordInfo>();
        private bool renameXIDs = false;
        private const int BUFFER_SIZE = 4096;

        private void readDataToBuffer(StreamReader sr)
        {
            // A fresh array per refill, so a caller must not hold a reference to the previous
            // buffer across a refill.
            currentBuffer = new char[BUFFER_SIZE];
            currentBufferSize = sr.Read(currentBuffer, 0, currentBuffer.Length);
            currentBufferPosition = 0;
            if (currentBufferSize == 0)
            {
                // End of input is reported only by this exception; CreatePagesMarkup catches it to
                // end the scan, and a truncated file surfaces as "Unexpected end of file" there.
                throw new Utils.EOFException();
            }
        }

        private long readXMLNodeName(StreamReader sr, out string nodeName)
        {
            StringBuilder sb = new StringBuilder();
            long readCharacters = 0;
            do
            {
                readCharacters += readToNextCharacter(sr, false, false);
                char currentChar = currentBuffer[currentBufferPosition];
                // Collects name characters until the first character outside this set, so the name
                // stops at whitespace, '>', '/' or an attribute. The terminating character is left
                // unconsumed.
                if ((currentChar >= 'a' && currentChar <= 'z') || (currentChar >= 'A' && currentChar <= 'Z') || (currentChar >= '0' && currentChar <= '9') || currentChar == '.' || currentChar == '-' || currentChar == '_' || currentChar == ':')
                {
                    sb.Append(currentChar);
                    currentBufferPosition++;
                    // Name characters are all single-byte ASCII, so adding 1 per character keeps
                    // the count equal to the UTF-8 byte length.
                    readCharacters++;
                    continue;
                }
                break;
            } while (true);
            nodeName = sb.ToString();
            return readCharacters;
        }
        private long readToNextCharacterSequence(StreamReader sr, char[] characterSequence, bool allowNewLines)
        {
            long readCharacters = 0;
            int characterIndex = 0;
            do
            {
                // Whitespace is skipped only while searching for the first character of the
                // sequence, and a newline is skipped only when allowNewLines is set. Once a
                // partial match has begun, any character breaks it.
                readCharacters += readToNextCharacter(sr, (characterIndex == 0), (characterIndex == 0 && allowNewLines));
                if (currentBuffer[currentBufferPosition] == characterSequence[characterIndex])
                {
                    characterIndex++;
                    if (characterIndex == characterSequence.Length)
                    {
                        // On a full match the position is left on the last character of the
                        // sequence, and that character is not counted. Every caller advances past
                        // it and adds 1 itself.
                        break;
                    }
                    else
                    {
                        currentBufferPosition++;
                        readCharacters++;
                    }
                }
                else
                {
                    // A mismatch after a partial match falls back to the longest matched prefix
                    // that is also a suffix of what was matched, and the current character is
                    // retried. With no partial match the current character is consumed.
                    if (characterIndex > 0)
                    {
                        characterIndex = TagvalueParser.longestBorder(characterSequence, characterIndex);
                        continue;
                    }
                    characterIndex = 0;
                    char currentChar = currentBuffer[currentBufferPosition];
                    currentBufferPosition++;
                    // Offsets are counted in UTF-8 bytes so that they can later be used with
                    // FileStream.Seek. A character outside the BMP arrives as two surrogate chars,
                    // and each half is counted as 2 bytes here.
                    readCharacters += char.IsSurrogate(currentChar) ? 2 : Encoding.UTF8.GetByteCount(new char[] { currentChar });
                }
            }
            while (true);
            return readCharacters;
        }

        /// <summary>
        /// Returns the number of bytes skipped. The current character is never consumed, so the
        /// caller can inspect it at currentBuffer[currentBufferPosition].
        /// </summary>
        private long readToNextCharacter(StreamReader sr, bool skipWhitespaces, bool treatNewLineAsWhitespace)
        {
            long readCharacters = 0;
            do
            {
                if (currentBufferPosition >= currentBufferSize)
                {
                    readDataToBuffer(sr);
                }
                char currentChar = currentBuffer[currentBufferPosition];
                if (skipWhitespaces && char.IsWhiteSpace(currentChar) && (treatNewLineAsWhitespace || currentChar != '\n'))
                {
                    currentBufferPosition++;
                    readCharacters += Encoding.UTF8.GetByteCount(new char[] { currentChar });
                    continue;
                }
                else
                {
                    break;
                }
            }
            while (true);
            return readCharacters;
        }
        private class RecordInfo
        {
            /// <summary>
            /// Byte offset of the record's '&lt;'. EndPosition stays -1 until the matching close is
            /// seen, and GetRecordContent then reads to end of file.
            /// </summary>
            public long StartPosition { get; set; }
            public long EndPosition { get; set; }
            public string XPath { get; set; }
            public RecordInfo(long startPosition, long endPosition, string xPath)
            {
                this.StartPosition = startPosition;
                this.EndPosition = endPosition;
                this.XPath = xPath;
            }
        }

        /// <summary>
        /// Enum which represents the type of xml currently being read from the input FileStream.
        /// </summary>
        public enum EventType
        {
            /// <summary>
            /// Opening XML tag
            /// </summary>
            OPEN,
            /// <summary>
            /// Closing XML tag
            /// </summary>
            CLOSE,
            /// <summary>
            /// End of File
            /// </summary>
            EOF
        }

        /// <summary>
        /// Locates the first opening or closing XML tag within the StreamReader's current position and returns its name if present, as well 
        /// as the length of the data read within the StreamReader during this method call.
        /// </summary>
        /// <param name="sr">Input StreamReader instance</param>
        /// <param name="nodeName">Current node name</param>
        /// <param name="readCharacters">Read character count within the StreamReader</param>
        /// <returns></returns>
        private EventType readToFirstOpenOrCloseNode(StreamReader sr, out string nodeName, out long readCharacters)
        {
            nodeName = null;
            readCharacters = 0;
            do
            {
                readCharacters += readToNextCharacter(sr, false, false);
                char currentChar = currentBuffer[currentBufferPosition];
                currentBufferPosition++;
                readCharacters += char.IsSurrogate(currentChar) ? 2 : Encoding.UTF8.GetByteCount(new char[] { currentChar });
                // A '/' directly followed by '>' is a self-closing tag, reported as CLOSE. The
                // OPEN event for that element was returned earlier when its name was read, and the
                // scan resumes inside its attributes.
                if (currentChar == '/')
                {
                    readCharacters += readToNextCharacter(sr, false, false);
                    currentChar = currentBuffer[currentBufferPosition];
                    if (currentChar == '>')
                    {
                        currentBufferPosition++;
                        // The close is counted as one byte and the count rests on '>' being ASCII.
                        // Any other '/' (for example in text or attribute values) is simply passed
                        // over.
                        readCharacters++;
                        return EventType.CLOSE;
                    }
                }
                else if (currentChar == '<')
                {
                    readCharacters += readToNextCharacter(sr, false, false);
                    currentChar = currentBuffer[currentBufferPosition];
                    if (currentChar == '/')
                    {
                        currentBufferPosition++;
                        readCharacters++;
                        // End tags are not checked against the open name; nesting is tracked
                        // purely by the count of OPEN and CLOSE events.
                        readCharacters += readToNextCharacterSequence(sr, new char[] { '>' }, false);
                        currentBufferPosition++;
                        readCharacters++;
                        return EventType.CLOSE;
                    }
                    if (currentChar == '?')
                    {
                        currentBufferPosition++;
                        readCharacters++;
                        // Processing instructions and the XML declaration are skipped entirely and
                        // produce no event.
                        readCharacters += readToNextCharacterSequence(sr, "?>".ToCharArray(), false);
                        currentBufferPosition++;
                        readCharacters++;
                    }
                    else if (currentChar == '!')
                    {
                        currentBufferPosition++;
                        readCharacters++;
                        readCharacters += readToNextCharacter(sr, false, false);
                        currentChar = currentBuffer[currentBufferPosition];
                        if (currentChar == '-')
                        {
                            currentBufferPosition++;
                            readCharacters++;
                            readCharacters += readToNextCharacter(sr, false, false);
                            currentChar = currentBuffer[currentBufferPosition];
                            if (currentChar == '-')
                            {
                                currentBufferPosition++;
                                readCharacters++;
                                readCharacters += readToNextCharacterSequence(sr, "-->".ToCharArray(), true);
                                currentBufferPosition++;
                                readCharacters++;
                            }
                            else
                            {
                                throw new Exception("Invalid comment character sequence");
                            }
                        }
                        else if (currentChar == '[')
                        {
                            currentBufferPosition++;
                            readCharacters++;
                            // Skips a "<![" construct such as CDATA up to the first "]]>", so
                            // markup-like text inside it is not seen as tags.
                            readCharacters += readToNextCharacterSequence(sr, "]]>".ToCharArray(), true);
                            currentBufferPosition++;
                            readCharacters++;
                        }
                        else
                        {
                            currentBufferPosition++;
                            readCharacters++;
                            // Any other "<!" declaration, such as DOCTYPE, is skipped to the first
                            // '>'. An internal subset that contains '>' would end it early.
                            readCharacters += readToNextCharacterSequence(sr, new char[] { '>' }, false);
                            currentBufferPosition++;
                            readCharacters++;
                        }
                    }
                    else
                    {
                        // Returns with the position just past the name, so the attributes are
                        // scanned by later calls. A '<' or "/>" inside an attribute value would be
                        // taken as markup.
                        readCharacters += readXMLNodeName(sr, out nodeName);
                        return EventType.OPEN;
                    }
                }
            } while (true);
        }
        /// <summary>
        /// Method responsible for populating this instance's recordsInfo dictionary object,
        /// which contains the start position, the end position and the XPath of each retrieved record within the XML file.
        /// This method must be called at least once to allow this instance to retrieve records within the input XML file.
        /// </summary>
        public void CreatePagesMarkup()
        {
            long fileIndex = 0;
            int currentLevel = 0;
            int recordsCount = 0;
            Stack<string> currentXMLPath = new Stack<string>();
            Stack<string> currentXPath = new Stack<string>();
            // Per-depth counters of sibling names used to build the indices in the XPath. The
            // counters for a depth are dropped when the parent closes, so numbering restarts under
            // each new parent.
            Dictionary<int, Dictionary<string, int>> currentLevelsDictionary = new Dictionary<int, Dictionary<string, int>>();
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (StreamReader sr = new StreamReader(fs))
            {
                byte[] bom = new byte[3];
                if (fs.Read(bom, 0, bom.Length) == 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF)
                {
                    fileIndex = 3;
                }
                fs.Seek(0, SeekOrigin.Begin);
                do
                {
                    try
                    {
                        string nodeName;
                        long localReadCharacters;
                        EventType eventType = readToFirstOpenOrCloseNode(sr, out nodeName, out localReadCharacters);
                        fileIndex += localReadCharacters;

                        if (eventType == EventType.OPEN)
                        {
                            currentLevel++;
                            // XPath segments are tracked only down to the record's depth. Deeper
                            // elements change currentLevel but not currentXPath.
                            if (currentLevel <= recordPath.Length + 1)
                            {
                                Dictionary<string, int> currentLevelDictionary = new Dictionary<string, int>();
                                if (currentLevelsDictionary.ContainsKey(currentLevel))
                                {
                                    currentLevelDictionary = currentLevelsDictionary[currentLevel];
                                }
                                else
                                {
                                    currentLevelsDictionary[currentLevel] = currentLevelDictionary;
                                }
                                int nodeNameIndex = (currentLevelDictionary.ContainsKey(nodeName) ? currentLevelDictionary[nodeName] + 1 : 1);
                                currentLevelDictionary[nodeName] = nodeNameIndex;
                                // The index is zero-based. For example, the third <record> under
                                // the same parent becomes "record[2]".
                                string xPathNode = nodeName + "[" + (nodeNameIndex - 1) + "]";
                                currentXPath.Push(xPathNode);
                            }
                            currentXMLPath.Push(nodeName);
                            // A record is an element exactly one level below the path in
                            // recordPath, such as <record> inside /records when recordPath is
                            // "records". Stack.ToArray returns the innermost element first, which
                            // is why recordPath is compared from its end.
                            if (currentXMLPath.Count == recordPath.Length + 1)
                            {
                                bool matchingRecord = true;
                                string[] currentXMLPathArray = currentXMLPath.ToArray();
                                for (int i = 0; i < recordPath.Length; i++)
                                {
                                    matchingRecord &= (currentXMLPathArray[i] == recordPath[recordPath.Length - i - 1]);
                                }
                                if (matchingRecord)
                                {
                                    string[] currentXPathArray = currentXPath.ToArray();
                                    Array.Reverse(currentXPathArray);
                                    // fileIndex points just past the name, so subtracting the name
                                    // length and 1 for '<' gives the tag's starting byte. Names
                                    // are ASCII, so chars equal bytes. The root segment is left
                                    // out of the stored XPath.
                                    recordsInfo.Add(recordsCount, new RecordInfo(fileIndex - nodeName.Length - 1, -1, string.Join("/", currentXPathArray, 1, currentXPathArray.Length - 1)));
                                }
                            }
                        }
                        else
                        {
                            if (currentXMLPath.Count == recordPath.Length + 1)
                            {
                                bool matchingRecordEnd = true;
                                string[] currentXMLPathArray = currentXMLPath.ToArray();
                                for (int i = 0; i < recordPath.Length; i++)
                                {
                                    matchingRecordEnd &= (currentXMLPathArray[i] == recordPath[recordPath.Length - i - 1]);
                                }
                                if (matchingRecordEnd)
                                {
                                    // recordsCount moves only on the record's close, which keeps
                                    // keys contiguous from 0 in document order. A "/>" record
                                    // closes in the event straight after its own open.
                                    recordsInfo[recordsCount].EndPosition = fileIndex;
                                    recordsCount++;
                                }
                            }
                            currentXMLPath.Pop();
                            if (currentLevel <= recordPath.Length + 1)
                            {
                                currentXPath.Pop();
                            }
                            // Drops the sibling counters of the children of the element being
                            // closed, so the next element at this depth counts its children from
                            // 0.
                            currentLevelsDictionary.Remove(currentLevel + 1);
                            currentLevel--;
                        }
                    }
                    catch (Utils.EOFException)
                    {
                        if (currentXMLPath.Count > 0)
                            throw new Exception("Unexpected end of file");
                        break;
                    }
                } while (true);
            }
        }
        /// <summary>
        /// Retrieves the record path of the specified record in a format such as /root[0]/data_page[0]/data_page_measurements[0]/dp_mea[0]
        /// where each node of the record path is postfixed by [{nodeIndex}], where nodeIndex is the index of the current node relative to its siblings with the same name.
        /// </summary>
        /// <param name="recordIndex">Record index</param>
        /// <returns></returns>
        public string GetRecordXPath(int recordIndex)
        {
            return recordsInfo[recordIndex].XPath;
        }
        /// <summary>
        /// Retrieves the content of the specified record as an XML string.
        /// </summary>
        /// <param name="recordIndex">Record index</param>
        /// <returns></returns>
        public string GetRecordContent(int recordIndex)
        {
            RecordInfo recordInfo = recordsInfo[recordIndex];
            byte[] dataBuffer;
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (MemoryStream ms = new MemoryStream())
            {
                long recordStart = recordInfo.StartPosition;
                long recordEnd = recordInfo.EndPosition;
                fs.Seek(recordStart, SeekOrigin.Begin);
                long readCharacters = 0;
                byte[] buffer = new byte[BUFFER_SIZE];
                int localReadCount = 0;
                do
                {
                    localReadCount = fs.Read(buffer, 0, buffer.Length);
                    if (localReadCount == 0)
                        break;
                    // Stops output at EndPosition - StartPosition bytes. With EndPosition -1 the
                    // whole rest of the file is copied.
                    long toRead = (recordEnd > 0 && readCharacters + localReadCount > recordEnd - recordStart) ? recordEnd - recordStart - readCharacters : localReadCount;
                    ms.Write(buffer, 0, (int)toRead);
                    readCharacters += localReadCount;
                    if (readCharacters >= (recordEnd - recordStart))
                        break;
                }
                while (true);
                dataBuffer = ms.ToArray();
            }
            // Assumes the file is UTF-8, matching how the offsets were counted.
            return Encoding.UTF8.GetString(dataBuffer);
        }
        /// <summary>
        /// Retrieves specified record as a dictionary object containing the XPath as a key with the parsed value as the dictionary value.
        /// </summary>
        /// <param name="recordIndex">Record index</param>
        /// <returns></returns>
        public Dictionary<string, string> GetParsedRecord(int recordIndex)
        {
            return getValuesFromRecord(recordIndex, null);
        }
        private Dictionary<string, string> getValuesFromRecord(int recordIndex, HashSet<string> keys)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string xmlData = GetRecordContent(recordIndex);
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xmlData)))
            using (XmlReader xmlReader = XmlReader.Create(ms))
            {
                Stack<string> currentXPath = new Stack<string>();
                int currentLevel = 0;
                Dictionary<int, Dictionary<string, int>> currentLevelsDictionary = new Dictionary<int, Dictionary<string, int>>();
                currentLevelsDictionary[currentLevel] = new Dictionary<string, int>();
                StringBuilder nodeValue = new StringBuilder();
                // True while the current element has seen no child element. Only such leaf
                // elements get an entry, so parent elements yield no key.
                bool elementsOnly = true;
                xmlReader.MoveToContent();
                do
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        string localName = xmlReader.LocalName;
                        if (renameXIDs && localName.StartsWith("xId"))
                        {
                            bool isInt = true;
                            // "xId" followed by digits, or "xId" alone, is folded to "xId" when
                            // renameXIDs is set, so sibling numbering treats them as one name.
                            for (int i = 3; i < localName.Length; i++)
                            {
                                if (localName[i] < '0' || localName[i] > '9')
                                {
                                    isInt = false;
                                    break;
                                }
                            }
                            if (isInt)
                                localName = "xId";
                        }
                        int localNameIndex;
                        if (!currentLevelsDictionary[currentLevel].TryGetValue(localName, out localNameIndex))
                        {
                            localNameIndex = 0;
                        }
                        currentLevelsDictionary[currentLevel][localName] = localNameIndex + 1;
                        currentLevel += 1;
                        currentXPath.Push(localName + "[" + localNameIndex + "]");
                        currentLevelsDictionary[currentLevel] = new Dictionary<string, int>();
                        nodeValue = new StringBuilder();
                        elementsOnly = true;
                    }
                    // An empty element has no EndElement, so it is finished here straight after it
                    // was opened and yields an empty value.
                    if (xmlReader.IsEmptyElement || xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (elementsOnly)
                        {
                            string[] currentXPathArr = currentXPath.ToArray();
                            Array.Reverse(currentXPathArr);
                            // The first segment is left out, as in the stored record XPath. A key
                            // that repeats overwrites the earlier value.
                            string currentXPathStr = string.Join("/", currentXPathArr, 1, currentXPathArr.Length - 1);
                            if (keys == null || keys.Contains(currentXPathStr))
                            {
                                values[currentXPathStr] = nodeValue.ToString();
                            }
                        }
                        currentLevel--;
                        currentXPath.Pop();
                        // After any close the parent is no longer a leaf, so text after a child
                        // element is never gathered into the parent's value.
                        elementsOnly = false;
                    }
                    else if ((xmlReader.NodeType == XmlNodeType.Text || xmlReader.NodeType == XmlNodeType.CDATA) && elementsOnly)
                    {
                        if (elementsOnly)
                        {
                            nodeValue.Append(xmlReader.Value);
                        }
                    }
                } while (xmlReader.Read());
            }
            return values;
        }
        /// <summary>
        /// Retrieves the count of retrievable records within the input XML file.
        /// </summary>
        public int RecordCount { get { return recordsInfo.Count; } }


    }
}
