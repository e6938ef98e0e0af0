/*
 * Reports a fixed width and height and whether one is set now, and raises FixedSizeChanged.
 */
namespace SolmeNex.Interfaces
{
    using System;

    public interface IFixedSizeElement
    {
        double GetFixedHeight();

        double GetFixedWidth();

        bool IsFixedSizeCurrentlySet();

        event EventHandler FixedSizeChanged;
    }
}
