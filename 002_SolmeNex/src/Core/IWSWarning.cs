namespace SolmeNex.Core
{
    /// <summary>A problem found in an object (by name) that does not stop the operation.</summary>
    public class IWSWarning
    {
        public string Object { get; set; }
        public string Message { get; set; }
    }
}
