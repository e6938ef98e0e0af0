/*
 * A column/row pair with value equality: Equals, == and != all compare both coordinates, and the
 * hash is built from the same two fields.
 */
using System.Windows;
using System.Xaml;


namespace XSpreadSheet.Grid
{
    public struct SPoint
    {
        public int column;
        public int row;

        public SPoint(int column, int row)
        {
            this.column = column;
            this.row = row;
        }

        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }
            else if (GetType() == o.GetType())
            {
                // The type check has already confirmed that o is a boxed SPoint, so this unboxing
                // cast cannot throw.
                SPoint other = (SPoint)o;
                return column == other.column && row == other.row;
            }
            else return false;
        }

        public override int GetHashCode()
        {
            // XOR makes mirrored points collide, for example (2,3) and (3,2) both hash to 1; equal
            // points still get equal hashes.
            return column ^ row;
        }

        public static bool operator ==(SPoint left, SPoint right)
        {
            // Compares the fields directly without boxing, giving the same result as Equals.
            if (left.column == right.column)
                if (left.row == right.row)
                    return true;
            return false;
        }

        public static bool operator !=(SPoint left, SPoint right)
        {
            return !(left == right);
        }
    }
}
