/*
 * Kinds of input and window events, numbered implicitly from InOut = 0.
 */
namespace WinUI
{
    internal enum EventType
    {
        InOut, Click, DoubleClick, Wheel, Down, Up, DragIn, KeyEscape, HandleDestroyed, Move,
    }
}
