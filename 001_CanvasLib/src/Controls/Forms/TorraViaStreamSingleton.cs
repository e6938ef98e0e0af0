/*
 * Keeps shared collections and an integer filter in static fields, reached through one lazily
 * created instance. Getters hand out the live collection objects, and setters replace them
 * outright. Because the fields are static, every caller of getInstance reads and writes the same
 * state. After a setter runs, any collection fetched earlier is no longer the one the getters
 * return.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CanvasLib.Controls.Forms
{
    internal class TorraViaStreamSingleton
    {
        #region "Singleton definitions"

        static Dictionary<int, string> _listE = new Dictionary<int, string>();
        static List<KeyValuePair<string, int>> _listN = new List<KeyValuePair<string, int>>();
        static ObservableCollection<string> _listS = new ObservableCollection<string>();
        static ObservableCollection<string> _listStreams = new ObservableCollection<string>();
        /// <summary>
        /// Holds -1 until SetEventNameFilter stores another value.
        /// </summary>
        static int _eventNameFilter = -1;

        static TorraViaStreamSingleton instance;

        private TorraViaStreamSingleton()
        {
            
        }

        /// <summary>
        /// The first call creates the instance, and every later call returns that same object.
        /// </summary>
        public static TorraViaStreamSingleton getInstance()
        {
            if (instance == null)
            {
                instance = new TorraViaStreamSingleton();
                return instance;
            }
            else
                return instance;
        }

        public List<KeyValuePair<string, int>> GetlistN()
        {
            return _listN;
        }

        public Dictionary<int, string> GetlistE()
        {
            return _listE;
        }

        public ObservableCollection<string> GetlistS()
        {
            return _listS;
        }

        public ObservableCollection<string> GetlistStreams()
        {
            return _listStreams;
        }


        public void SetlistN(List<KeyValuePair<string, int>> col)
        {
             _listN = col;
        }

        public void SetlistE(Dictionary<int, string> col)
        {
            _listE = col;
        }

        public void SetlistS(ObservableCollection<string> col)
        {
            // Swaps the reference. CollectionChanged handlers attached to the previous collection
            // stay on that old object, so they do not see the new one.
            _listS = col;
        }
        public void SetlistStreams(ObservableCollection<string> col)
        {
            _listStreams = col;
        }

        public void SetEventNameFilter(int val)
        {
            _eventNameFilter = val;
        }
        public int GetEventNameFilter()
        {
            return _eventNameFilter;
        }

        #endregion


    }
}
