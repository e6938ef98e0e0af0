// Stand-in for the outside CodeBoxControl library: a range of text (start and length).
namespace CodeBoxControl.Decorations
{
    public class Pair
    {
        public int Start { get; set; }
        public int Length { get; set; }
        public int End => Start + Length;
    }
}
