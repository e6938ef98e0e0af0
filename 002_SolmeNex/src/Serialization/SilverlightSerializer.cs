// Stands in for the SilverlightSerializer library, which no registry serves: it reads back drawings
// saved in the old binary form (the .NET binary serialization of the object, kept as hex text).
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SolmeNex.Serialization
{
    public static class SilverlightSerializer
    {
        public static T Deserialize<T>(byte[] data)
        {
            using (var ms = new MemoryStream(data))
                return (T)new BinaryFormatter().Deserialize(ms);
        }
    }
}
