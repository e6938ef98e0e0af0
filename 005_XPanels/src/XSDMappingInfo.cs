using System;

namespace XPanels
{
    /// <summary>
    /// Holds how one schema node maps to the panel. Instances start with empty strings and
    /// isKey false, so unset fields are "" rather than null.
    /// </summary>
    public class XSDMappingInfo : Object
    {
        public string nodeName = "";
        public string nodeType = "";
        public string nodeMap = "";
        public bool isKey = false;
        
        public XSDMappingInfo()
        {
            
        }
    }
}
