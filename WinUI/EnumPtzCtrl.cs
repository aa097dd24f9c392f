/*
 * Eight directions numbered clockwise from Top = 0, then ZoomIn and ZoomOut; None is -1.
 */
using Newtonsoft.Json;
using System.Windows.Forms;

namespace WinUI
{
    public enum EnumPtzCtrl
    {
        None = -1, Top = 0, TopRight, Right, BottomRight, Bottom, BottomLeft, Left, TopLeft, ZoomIn, ZoomOut
    }
}
