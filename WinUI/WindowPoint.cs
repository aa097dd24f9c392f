namespace WinUI
{
    /// <summary>
    /// A point in screen or window coordinates as the server sends it: {"X":..,"Y":..}.
    /// </summary>
    public struct WindowPoint
    {
        public int X;
        public int Y;
    }
}
