namespace SolmeNex.Serialization
{
    /// <summary>
    /// Defines interface for serializing object to and from array 
    /// </summary>
    public interface ISerializeObject
    {
        /// <summary>
        /// Serialize object
        /// </summary>
        /// <param name="target">Target object to serialize</param>
        /// <returns>Array of data</returns>
        object[] Serialize(object target);

        /// <summary>
        /// Deserialize object
        /// </summary>
        /// <param name="data">Array of data for deserialization</param>
        /// <returns></returns>
        object Deserialize(object[] data);
    }
}
