/*
 * Gets and sets data settings as one string; TryToUpdateTaskSettings reports success as a bool.
 */
namespace SolmeNex.Interfaces
{
    public interface IDataSourceFormSource
    {
        string GetDataSettings();

        void SetDataSettings(string settings);

        bool TryToUpdateTaskSettings(string settings);
    }
}
