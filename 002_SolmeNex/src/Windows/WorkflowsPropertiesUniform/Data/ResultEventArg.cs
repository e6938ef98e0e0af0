/*
 * Event data holding a success flag and a message text.
 */
using System;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform.Data
{
    public class ResultEventArg : EventArgs
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
