// Stand-in for the outside CodeBoxControl library: how a decoration marks its text.
namespace CodeBoxControl.Decorations
{
    public enum EDecorationType { Foreground, Background, Underline, Immediate }
}
