/*
 * Holds one disposable at a time: assigning Content disposes the previous one first, and Dispose
 * clears it, disposing whatever it held.
 */
using System;

namespace SolmeNex.Controls
{
    sealed class SerialDisposable : IDisposable
    {
        IDisposable content;

        public IDisposable Content
        {
            get
            {
                return content;
            }
            set
            {
                if (content != null)
                {
                    content.Dispose();
                }
                content = value;
            }
        }

        public void Dispose()
        {
            Content = null;
        }
    }
}
