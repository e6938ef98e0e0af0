using System;

namespace CanvasLib
{
    /// <summary>
    /// Marks a shape property that the property panel binds, with its place in the panel.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class BindablePropertyAttribute : Attribute
    {
        public int Order { get; private set; }

        public BindablePropertyAttribute(int order)
        {
            Order = order;
        }
    }
}
