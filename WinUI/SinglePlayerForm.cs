using CSInterface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using WinUI.Draw;

namespace WinUI
{
    /// <summary>
    /// Borderless player window. Its display panel is the surface an external player renders
    /// video into; overlays from Draw/ are painted on it and its mouse events go to the server.
    /// </summary>
    public class SinglePlayerForm : Form
    {
        private const int VK_LBUTTON = 0x01;
        /// <summary>
        /// Set by MainForm.DisposeWindow before Close; while false a destroyed handle is reported.
        /// </summary>
        public bool disposeBySelf = false;
        private ulong msgHandle = 0;
        private Panel display;
        private int enablePTZControl = 0;
        private bool transmitDown = false;
        private uint transmitXpPort = 0;

        /// <summary>
        /// Indexed by EnumPtzCtrl: eight directions clockwise from Top, then ZoomIn and ZoomOut.
        /// </summary>
        private static readonly Cursor[] ptzCursors = new Cursor[]
        {
            Cursors.PanNorth, Cursors.PanNE, Cursors.PanEast, Cursors.PanSE,
            Cursors.PanSouth, Cursors.PanSW, Cursors.PanWest, Cursors.PanNW,
            Cursors.Cross, Cursors.SizeAll
        };

        /// <summary>
        /// Drawings are kept by flag; a flag is painted once it has both its predef and its params.
        /// </summary>
        private Dictionary<string, PreDef> preDic = new Dictionary<string, PreDef>();
        private Dictionary<string, Params[]> paramsDic = new Dictionary<string, Params[]>();

        public SinglePlayerForm()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.BackColor = Color.Black;
            this.KeyPreview = true;
            display = new Panel();
            display.Dock = DockStyle.Fill;
            display.BackColor = Color.Black;
            display.Paint += display_Paint;
            display.MouseEnter += display_MouseEnter;
            display.MouseLeave += (s, e) => Send(EventType.InOut, display.PointToClient(MousePosition), 0);
            display.MouseMove += display_MouseMove;
            display.MouseDown += (s, e) => Send(EventType.Down, e.Location, PtzValue(e.Location));
            display.MouseUp += (s, e) => Send(EventType.Up, e.Location, PtzValue(e.Location));
            display.MouseClick += (s, e) => Send(EventType.Click, e.Location, 0);
            display.MouseDoubleClick += (s, e) => Send(EventType.DoubleClick, e.Location, 0);
            this.Controls.Add(display);
            MouseHook.GetInstance().AddMouseWheelHandler(hook_MouseWheel);
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// 0 turns PTZ control off, any other value on.
        /// </summary>
        public int EnablePTZControl
        {
            get { return enablePTZControl; }
            set
            {
                enablePTZControl = value;
                if (value == 0)
                {
                    SetMouseIconByPtzStatu(EnumPtzCtrl.None);
                }
            }
        }

        public bool EnableMouseMove { get; set; }

        public bool CheckDisplayHandle()
        {
            return display.Handle.ToInt64() < 0;
        }

        public void SetMsgHandle(ulong handle)
        {
            msgHandle = handle;
        }

        public ulong GetDisplay()
        {
            return WinApi.IntPtr2UInt64(display.Handle);
        }

        public void SetRegion(Region region, Rectangle? clip)
        {
            if (clip.HasValue)
            {
                region.Intersect(clip.Value);
            }
            this.Region = region;
        }

        /// <summary>
        /// The two points are the screen corners of the window.
        /// </summary>
        public void SetLimit(WindowPoint topLeft, WindowPoint bottomRight)
        {
            this.Bounds = Rectangle.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
            if (!this.Visible)
            {
                this.Show();
            }
        }

        public void SetMouseIconByPtzStatu(EnumPtzCtrl flag)
        {
            display.Cursor = flag == EnumPtzCtrl.None ? Cursors.Default : ptzCursors[(int)flag];
        }

        public void TransmitMouseDown(bool isDown, uint xpPort)
        {
            transmitDown = isDown;
            transmitXpPort = xpPort;
        }

        public void SetDrawPre(string flag, string text)
        {
            preDic[flag] = PreDefHelpers.FromString(text);
            display.Invalidate();
        }

        public void SetDrawParams(string flag, string json)
        {
            paramsDic[flag] = JsonConvert.DeserializeObject<Params[]>(json);
            display.Invalidate();
        }

        public void CloseDraw(string flag)
        {
            preDic.Remove(flag);
            paramsDic.Remove(flag);
            display.Invalidate();
        }

        /// <summary>
        /// Direction of p from the display's centre: 8 sectors of 45 degrees clockwise from Top.
        /// </summary>
        private EnumPtzCtrl PtzDirection(Point p)
        {
            double angle = Math.Atan2(p.X - display.Width / 2.0, display.Height / 2.0 - p.Y) * 180 / Math.PI;
            return (EnumPtzCtrl)((int)((angle + 360 + 22.5) / 45) % 8);
        }

        /// <summary>
        /// The value of Down and Up: the PTZ direction while PTZ control is on, else -1.
        /// </summary>
        private int PtzValue(Point p)
        {
            return enablePTZControl != 0 ? (int)PtzDirection(p) : -1;
        }

        private void Send(EventType type, Point p, int value)
        {
            ServerLink.SendMouseEvent(msgHandle, type, p.X, p.Y, value);
        }

        private void display_MouseEnter(object sender, EventArgs e)
        {
            Point p = display.PointToClient(MousePosition);
            Send(EventType.InOut, p, 1);
            // GetKeyState sees a button pressed outside this process too, as Control.MouseButtons
            // does not on every platform.
            if (transmitDown && NativeMethods.GetKeyState(VK_LBUTTON) < 0)
            {
                Send(EventType.DragIn, p, (int)transmitXpPort);
            }
        }

        private void display_MouseMove(object sender, MouseEventArgs e)
        {
            if (EnableMouseMove)
            {
                Send(EventType.Move, e.Location, 0);
            }
            if (enablePTZControl != 0)
            {
                SetMouseIconByPtzStatu(PtzDirection(e.Location));
            }
            if (preDic.Count > 0)
            {
                display.Invalidate();
            }
        }

        /// <summary>
        /// Runs on the hook's thread; e holds the screen point and the wheel delta.
        /// </summary>
        private void hook_MouseWheel(object sender, MouseEventArgs e)
        {
            if (!this.IsHandleCreated || this.IsDisposed)
            {
                return;
            }
            this.BeginInvoke(new MethodInvoker(() =>
            {
                if (this.Visible && this.Bounds.Contains(e.X, e.Y))
                {
                    Send(EventType.Wheel, display.PointToClient(new Point(e.X, e.Y)), e.Delta);
                }
            }));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Send(EventType.KeyEscape, display.PointToClient(MousePosition), 0);
            }
            base.OnKeyDown(e);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (!disposeBySelf)
            {
                Send(EventType.HandleDestroyed, Point.Empty, 0);
            }
            base.OnHandleDestroyed(e);
        }

        protected override void Dispose(bool disposing)
        {
            MouseHook.GetInstance().RemoveMouseWheelHandler(hook_MouseWheel);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each layer of a flag that has both predef and params is drawn into its own bitmap, then
        /// onto the display with the layer's Opacity as alpha. A layer that throws is marked IsErr
        /// and skipped from then on.
        /// </summary>
        private void display_Paint(object sender, PaintEventArgs e)
        {
            Point mouse = display.PointToClient(MousePosition);
            foreach (KeyValuePair<string, PreDef> item in preDic)
            {
                Params[] pas;
                if (!paramsDic.TryGetValue(item.Key, out pas) || pas == null)
                {
                    continue;
                }
                foreach (SLayer layer in item.Value.SLayers)
                {
                    if (layer.IsErr)
                    {
                        continue;
                    }
                    try
                    {
                        using (Bitmap bmp = new Bitmap(display.Width, display.Height))
                        {
                            using (Graphics g = Graphics.FromImage(bmp))
                            {
                                foreach (Params pa in pas)
                                {
                                    if (layer.FuncList.Exists(f => f.Name == pa.Function))
                                    {
                                        layer.Draw(g, pa, mouse, display.Width, display.Height);
                                    }
                                }
                            }
                            using (ImageAttributes attr = new ImageAttributes())
                            {
                                attr.SetColorMatrix(new ColorMatrix() { Matrix33 = layer.Opacity });
                                e.Graphics.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attr);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        UILog.Error(ex);
                        layer.IsErr = true;
                    }
                }
            }
        }
    }
}
