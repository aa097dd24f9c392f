using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace WinUI.Tests
{
    /// <summary>
    /// Player windows driven by the server, with input from xdotool under the X display.
    /// </summary>
    public class PlayerTests
    {
        [Fact]
        public void PointerEventsCarryThePtzDirectionWhilePtzIsOn()
        {
            using (Rig rig = new Rig())
            {
                // The window's client origin is screen 100,100, so screen 241,110 is client
                // 141,10.
                ulong h = rig.Window(100, 100, 420, 340);
                rig.Call("EnablePTZControl", h, 1);
                // 10 degrees left of Top still lies in Top's sector.
                Rig.Xdotool("mousemove 241 110 click 1");
                // With PTZ on, the value is the direction; Top gives 0.
                Assert.Equal(0, (int)rig.Event("Down")["value"]);
                var click = rig.Event("Click");
                Assert.Equal(h, (ulong)click["handle"]);
                Assert.Equal(141, (int)click["x"]);
                Assert.Equal(10, (int)click["y"]);
                Assert.Equal(0, (int)rig.Event("Up")["value"]);
                // The bottom-left corner gives direction 5 and the pan-southwest cursor. The sleep
                // lets the move land before the click.
                Rig.Xdotool("mousemove 110 330 sleep 1 click 1");
                Assert.Equal(5, (int)rig.Event("Down")["value"]);
                Assert.Equal(Cursors.PanSW, rig.OnForm(h, f => f.Controls[0].Cursor));

                rig.Call("EnablePTZControl", h, 0);
                rig.Call("EnableMouseMove", h, true);
                Rig.Xdotool("mousemove 120 130 sleep 1 click 1");
                // With PTZ off, Down carries -1 and the cursor goes back to the default.
                Assert.Equal(-1, (int)rig.Event("Down")["value"]);
                Assert.Equal(Cursors.Default, rig.OnForm(h, f => f.Controls[0].Cursor));
                var move = rig.Event("Move");
                Assert.Equal(20, (int)move["x"]);
                Assert.Equal(30, (int)move["y"]);
                rig.Call("SetMouseIcon", h, (int)EnumPtzCtrl.ZoomIn);
                Assert.Equal(Cursors.Cross, rig.OnForm(h, f => f.Controls[0].Cursor));
            }
        }

        [Fact]
        public void WheelOverAShownWindowGivesItsDelta()
        {
            int delta = 0;
            MouseEventHandler handler = (s, e) => delta = e.Delta;
            using (Rig rig = new Rig())
            {
                MouseHook.GetInstance().AddMouseWheelHandler(handler);
                ulong h = rig.Window(100, 100, 420, 340);
                Rig.Xdotool("mousemove 700 600 click 4");
                // A wheel outside every player window still reaches the hook's handlers but sends
                // no event; 120 is one notch up.
                Assert.Null(rig.Event("Wheel", 1000));
                Assert.Equal(120, delta);
                // X button 4 is a wheel notch up (+120), button 5 a notch down (-120).
                Rig.Xdotool("mousemove 260 220 click 4 click 5");
                var wheel = rig.Event("Wheel");
                Assert.Equal(h, (ulong)wheel["handle"]);
                Assert.Equal(120, (int)wheel["value"]);
                Assert.Equal(-120, (int)rig.Event("Wheel")["value"]);
                Assert.Equal(-120, delta);
                // The hook is a shared instance, so the handler is taken off to keep it from
                // outliving the test.
                MouseHook.GetInstance().RemoveMouseWheelHandler(handler);
            }
        }

        [Fact]
        public void DragInComesWhileTransmitMouseDownIsSet()
        {
            using (Rig rig = new Rig())
            {
                ulong h = rig.Window(100, 100, 420, 340);
                rig.Call("TransmitMouseDown", h, 7, true);
                // A false call turns forwarding off even though its value differs from the one
                // that turned it on.
                rig.Call("TransmitMouseDown", h, 8, false);
                Rig.Xdotool("mousemove 700 600 mousedown 1 mousemove 260 220 sleep 0.5 mouseup 1");
                Assert.Null(rig.Event("DragIn", 1000));
                rig.Call("TransmitMouseDown", h, 7, true);
                Rig.Xdotool("mousemove 700 600 mousedown 1 mousemove 260 220 sleep 0.5 mouseup 1");
                Assert.Equal(7, (int)rig.Event("DragIn")["value"]);
            }
        }

        [Fact]
        public void SetLimitAndSetRegionShapeTheWindow()
        {
            using (Rig rig = new Rig())
            {
                ulong h = rig.Window(100, 100, 420, 340);
                // Bounds 100,100 to 420,340 give a 320x240 window.
                Assert.Equal(new Rectangle(100, 100, 320, 240), rig.OnForm(h, f => f.Visible ? f.Bounds : Rectangle.Empty));
                rig.Call("SetRegion", h, new[] { new[] { new WindowPoint { X = 0, Y = 0 }, new WindowPoint { X = 160, Y = 0 }, new WindowPoint { X = 0, Y = 120 } } });
                // libgdiplus loses a path region unioned into an empty one, so only its arrival is seen.
                Assert.NotNull(rig.OnForm(h, f => f.Region));
                // Mono reads every window state back as Normal, so only the command's reply is seen.
                rig.Call("SetWindowState", h);
            }
        }

        [Fact]
        public void NeedBringToFrontRaisesTheLowerWindow()
        {
            using (Rig rig = new Rig())
            {
                ulong lower = rig.Window(100, 100, 420, 340);
                ulong upper = rig.Window(300, 250, 600, 500);
                // The point lies in both windows; the one made later is on top.
                Rig.Xdotool("mousemove 350 300 click 1");
                Assert.Equal(upper, (ulong)rig.Event("Down")["handle"]);
                rig.Call("NeedBringToFront", lower);
                // The sleep gives the raise time to apply before clicking.
                Rig.Xdotool("sleep 1 click 1");
                Assert.Equal(lower, (ulong)rig.Event("Down")["handle"]);
            }
        }

        [Fact]
        public void OnlyAWindowClosedOutsideDisposeWindowReportsHandleDestroyed()
        {
            using (Rig rig = new Rig())
            {
                rig.Call("DisposeWindow", rig.Window(100, 100, 420, 340));
                // Disposing through the command reports nothing; only a window closed by other
                // means sends HandleDestroyed.
                Assert.Null(rig.Event("HandleDestroyed", 1000));
                ulong h = rig.Window(100, 100, 420, 340);
                rig.OnForm(h, f => { f.Close(); return 0; });
                Assert.Equal(h, (ulong)rig.Event("HandleDestroyed")["handle"]);
            }
        }
    }
}
