/*
 * Wraps a StreamReader opened on a file path, so callers loop while hasNext() reports a character
 * left, take each line with ReadLine and then call Close.
 */
using System.IO;

namespace SolmeNex.Export
{
    /// <summary>Reads a text file line by line.</summary>
    public class Scanner
    {
        private readonly StreamReader _reader;

        public Scanner(string file)
        {
            _reader = new StreamReader(file);
        }

        public bool hasNext()
        {
            return _reader.Peek() >= 0;
        }

        public string ReadLine()
        {
            return _reader.ReadLine();
        }

        public void Close()
        {
            _reader.Dispose();
        }
    }
}
