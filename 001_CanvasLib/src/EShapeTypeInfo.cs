/*
 * Display data for a shape type: title, name base, hint, an icon as base64 or path, plus extra and
 * keyed icons.
 */
using System.Collections.Generic;


namespace CanvasLib
{
    public struct EShapeTypeInfo
    {
        public string Title;
        public string Icon_base64String;
        public string NameBase;
        public string Hint;
        public IconField[] extraIcons;
        public string Icon_pathString;
        public Dictionary<object, IconField> CustomIcons;
    }
}
