using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CanvasLib
{
    public static partial class EShapeTypes
    {
        // 16x16 grey box, the icon of every kind that has no picture of its own
        const string DefaultIcon = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAIklEQVR42mMoKCj4TwlmABEvXrwgC48aMGrAqAHUNoASDABzgGLOfqci6AAAAABJRU5ErkJggg==";
        const string GatewayPath = "M8,0 L16,8 L8,16 L0,8 Z";
        const string EventPath = "M8,1 A7,7 0 1 1 7.99,1 Z";
        const string TaskPath = "M3,1 H13 A2,2 0 0 1 15,3 V13 A2,2 0 0 1 13,15 H3 A2,2 0 0 1 1,13 V3 A2,2 0 0 1 3,1 Z";
        const string ItemPath = "M2,0 H11 L15,4 V16 H2 Z";

        static readonly Dictionary<SubType, EShapeTypeInfo> typeInfos = new Dictionary<SubType, EShapeTypeInfo>();

        /// <summary>
        /// Title, name base, hint and icons of a shape kind. The title is the kind's name without its
        /// "x" prefix, split into words ("xTaskXSLT" is "Task XSLT"); the name base is the title without
        /// spaces, from which new shapes get their unique titles. shape is not used by the catalogue.
        /// </summary>
        public static EShapeTypeInfo GetTypeInfo(SubType type, Shape shape = null)
        {
            EShapeTypeInfo info;
            if (typeInfos.TryGetValue(type, out info)) return info;

            // The first name declared for the code; other names of a kind come after it.
            string name = typeof(SubType).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => (SubType)f.GetValue(null) == type).Select(f => f.Name).FirstOrDefault() ?? type.ToString();
            if (name.Length > 1 && name[0] == 'x' && char.IsUpper(name[1])) name = name.Substring(1);
            string title = Regex.Replace(name.Replace('_', ' '), "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ").Trim();
            title = Regex.Replace(title, " +", " ");

            string path = ItemPath;
            if (name.StartsWith("Gateway")) path = GatewayPath;
            else if (name.Contains("Event") || name.StartsWith("Workflow")) path = EventPath;
            else if (IsWorkFlowItem(type)) path = TaskPath;

            info = new EShapeTypeInfo()
            {
                Title = title,
                NameBase = title.Replace(" ", ""),
                Hint = title,
                Icon_base64String = DefaultIcon,
                Icon_pathString = path
            };
            typeInfos[type] = info;
            return info;
        }
    }
}
