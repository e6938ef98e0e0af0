/*
 * Builds a 256-entry lookup table from a polynomial, then folds bytes into a running register. The
 * result is inverted on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RegressionTool.Editors.TestCaseTemplates.PythonTransform
{
	public class Crc32
	{
		private readonly uint[] m_checksumTable;
		private uint crc = uint.MaxValue;

		public void ComputeChecksum(IEnumerable<byte> byteStream)
		{
			// Calls accumulate, so data can be fed in chunks until RefreshCRCValue resets the
			// register.
			crc = byteStream.Aggregate(crc, (checksumRegister, currentByte) => (m_checksumTable[(checksumRegister & 0xFF) ^ currentByte]) ^ (checksumRegister >> 8));
		}

		public uint GetResult()
		{
			return ~crc;
		}

		public void RefreshCRCValue()
		{
			crc = uint.MaxValue;
		}

		public Crc32(uint poly = 0xedb88320)
		{
			m_checksumTable = Enumerable.Range(0, 256).Select(i =>
			{
				var tableEntry = (uint)i;

				for (var j = 0; j < 8; j++)
				{
					// Runs one shift per bit, applying the polynomial when the low bit is set.
					tableEntry = ((tableEntry & 1) != 0) ? (poly ^ (tableEntry >> 1)) : (tableEntry >> 1);
				}

				return tableEntry;
			}).ToArray();
		}
	}
}
