// Stands in for the SilverlightSerializer library, which no registry serves. Drawings saved in its old
// binary form cannot be read here (no writer or reader of that form exists in this code): Deserialize
// gives nothing, so callers take their path for data that did not load.
namespace SolmeNex.Serialization
{
    public static class SilverlightSerializer
    {
        public static T Deserialize<T>(byte[] data)
        {
            return default(T);
        }
    }
}
