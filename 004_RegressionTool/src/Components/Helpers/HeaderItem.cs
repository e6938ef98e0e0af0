using System;
using System.Collections.Generic;

namespace RegressionTool.Components.Helpers
{
    /// <summary>
    /// A compared column: its left and right names, the names it takes in the dataset, in the
    /// mismatches profile and in the parsed records. Two items are the same column when their left
    /// and right names are equal; items sort by left then right name.
    /// </summary>
    public class HeaderItem : IComparable<HeaderItem>
    {
        public string LeftHeader { get; private set; }
        public string RightHeader { get; private set; }
        public string LeftHeaderForDataset { get; private set; }
        public string RightHeaderForDataset { get; private set; }
        public string LeftHeaderForMismatchesProfile { get; private set; }
        public string RightHeaderForMismatchesProfile { get; private set; }
        public string LeftDisplayHeader { get; private set; }
        public string RightDisplayHeader { get; private set; }
        public string LeftPhysicalHeader { get; private set; }
        public string RightPhysicalHeader { get; private set; }
        /// <summary>Position of the column in the grid as built.</summary>
        public int OriginalRank { get; set; }
        /// <summary>Position of the element in the given element order.</summary>
        public int OrderedRank { get; set; }

        public HeaderItem(string leftHeader, string rightHeader)
            : this(leftHeader, rightHeader, leftHeader, rightHeader, leftHeader, rightHeader, leftHeader, rightHeader, leftHeader, rightHeader)
        {
        }

        public HeaderItem(string header, int rank) : this(header, header)
        {
            OrderedRank = rank;
        }

        /// <summary>
        /// The ordered rank is the left element's place in the left order, or for a right-only
        /// element its place in the right order.
        /// </summary>
        public HeaderItem(string leftHeader, string rightHeader, Dictionary<string, int> leftElementsOrder, Dictionary<string, int> rightElementsOrder)
            : this(leftHeader, rightHeader)
        {
            int rank;
            if (leftHeader != null && leftElementsOrder != null && leftElementsOrder.TryGetValue(leftHeader, out rank))
                OrderedRank = rank;
            else if (rightHeader != null && rightElementsOrder != null && rightElementsOrder.TryGetValue(rightHeader, out rank))
                OrderedRank = rank;
        }

        public HeaderItem(string leftHeader, string rightHeader, string leftHeaderForDataset, string rightHeaderForDataset,
            string leftHeaderForMismatchesProfile, string rightHeaderForMismatchesProfile, string leftDisplayHeader, string rightDisplayHeader,
            string leftPhysicalHeader, string rightPhysicalHeader)
        {
            LeftHeader = leftHeader;
            RightHeader = rightHeader;
            LeftHeaderForDataset = leftHeaderForDataset;
            RightHeaderForDataset = rightHeaderForDataset;
            LeftHeaderForMismatchesProfile = leftHeaderForMismatchesProfile;
            RightHeaderForMismatchesProfile = rightHeaderForMismatchesProfile;
            LeftDisplayHeader = leftDisplayHeader;
            RightDisplayHeader = rightDisplayHeader;
            LeftPhysicalHeader = leftPhysicalHeader;
            RightPhysicalHeader = rightPhysicalHeader;
        }

        public int CompareTo(HeaderItem other)
        {
            if (other == null)
                return 1;
            int result = string.CompareOrdinal(LeftHeader, other.LeftHeader);
            return result != 0 ? result : string.CompareOrdinal(RightHeader, other.RightHeader);
        }

        public override bool Equals(object obj)
        {
            HeaderItem other = obj as HeaderItem;
            return other != null && LeftHeader == other.LeftHeader && RightHeader == other.RightHeader;
        }

        public override int GetHashCode()
        {
            return ((LeftHeader?.GetHashCode() ?? 0) * 397) ^ (RightHeader?.GetHashCode() ?? 0);
        }
    }
}
