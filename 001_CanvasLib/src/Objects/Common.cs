/*
 * Holds the event argument types for canvas events and serialized_connection, a flat record of a
 * connection between two objects: their UIDs and the slot index at each end. serialized_connection
 * is built either from a live connection_t or from a CustomSerializationInfo. GetObjectData writes
 * the same four keys that the second constructor reads, plus "InternalType".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CanvasLib.Objects
{
    // Event handlers
    public class SynchroChangesEventArgs : EventArgs
    {
        public SynchroChangesEventArgs()
        {
        }
    }
    public class DrawAreaClickEventArgs : EventArgs
    {
        /// <summary>
        /// Canvas point of the click; it stays (0,0) when the parameterless constructor is used.
        /// </summary>
        public Point Position;
        /// <summary>
        /// Optional payload, null unless the code raising the event sets it.
        /// </summary>
        public object data = null;
        public DrawAreaClickEventArgs()
        {
        }

        public DrawAreaClickEventArgs(Point position)
        {
            Position = position;
        }
    }



    //END Event handlers


    // Helper classes 
    public class serialized_connection
    {
        public string fromUID, toUID;
        public int fromIDX, toIDX;



        public serialized_connection(connection_t obj)
        {
            // Dereferences fromObj, toObj and conn, so all three must be non-null.
            this.fromUID = obj.fromObj.UID;
            this.toUID = obj.toObj.UID;
            this.fromIDX = obj.conn.fromIDX;
            this.toIDX = obj.conn.toIDX;
        }


        public serialized_connection(SolmeNex.Serialization.CustomSerializationInfo info)
        {
            this.fromUID = info.GetString("fromUID");
            this.toUID = info.GetString("toUID");
            this.fromIDX = info.GetInt32("fromIDX");
            this.toIDX = info.GetInt32("toIDX");
        }

        public void GetObjectData(SolmeNex.Serialization.CustomSerializationInfo info)
        {
            // Written in addition to the four keys the info constructor reads; it records the full
            // type name.
            info.Add("InternalType", GetType().FullName);
            info.Add("fromUID", fromUID);
            info.Add("toUID", toUID);
            info.Add("fromIDX", fromIDX);
            info.Add("toIDX", toIDX);
        }
    }

    //END Helper classes

}
