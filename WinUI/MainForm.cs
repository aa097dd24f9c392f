/*
 * A hidden host form creates, tracks and drives SinglePlayerForm windows, keyed by each window's
 * native handle as a ulong. Every public operation first checks InvokeRequired and, if it is set,
 * re-enters itself through a blocking Invoke, so fDic is only read or changed on the UI thread. An
 * operation on a handle that is not in fDic does nothing, and most failures inside a form call are
 * logged rather than thrown. The JSON constructor installs the process-wide MouseHook, and Dispose
 * removes it. On load, the deserialized start parameters and this form go to ServerLink.LinkStart,
 * which then calls back into the methods here.
 */
using CSInterface;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WinUI
{
    public class MainForm : Form
    {
        private string json;
        private IContainer components = null;

        /// <summary>
        /// The key is the value WinApi.IntPtr2UInt64 returned for the form's Handle in
        /// CreateWindow, and it is the same value callers pass back as handle.
        /// </summary>
        System.Collections.Generic.Dictionary<ulong, SinglePlayerForm> fDic = new  System.Collections.Generic.Dictionary<ulong, SinglePlayerForm>();
        public MainForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The hook is started here, before Entry's Application.Run pumps messages on this same
        /// thread; low-level mouse hook callbacks are delivered through the installing thread's
        /// message loop.
        /// </summary>
        public MainForm(string json)
        {
            this.json = json;
            this.InitializeComponent();
            MouseHook.GetInstance().Start();
        }

    

        private void MainForm_Load(object sender, EventArgs e)
        {
            this.Visible = false;
            // With a null or empty json no link is started, and the form just stays hidden with
            // its message loop running.
            if (!String.IsNullOrEmpty(json))
            {
                ServerLink.LinkStart(JsonConvert.DeserializeObject<StartParams>(json), this);
            }
        }

        /// <summary>
        /// 创建窗体，这个窗体可以用来显示视频
        /// </summary>
        /// <returns></returns>
        public ulong CreateWindow()
        {
            ulong handle = 0;
            // Invoke blocks until the UI thread has run the lambda, so handle already holds the
            // result when it is returned below.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    handle = CreateWindow();
                }));
            }
            else
            {
                bool first = true;
                SinglePlayerForm form = new SinglePlayerForm();
                int count = 0;
                // Reading form.Handle forces the native window to be created. A form whose handle
                // is negative as an Int64, or for which CheckDisplayHandle returns true, is
                // closed, disposed and replaced, up to 10 times. For example, if the first two
                // forms fail and the third passes, count ends at 2 and the third form is kept; at
                // most 11 forms are built in total.
                while (count < 10 && (form.Handle.ToInt64() < 0 || form.CheckDisplayHandle()))
                {
                    if (first)
                    {
                        first = false;
                        UILog.Debug("create <0 handle");
                    }
                    form.Close();
                    form.Dispose();
                    form = new SinglePlayerForm();
                    count++;
                }
                // Once the retries are used up, the last form is kept and registered anyway; this
                // branch only logs.
                if (form.Handle.ToInt64() < 0 || form.CheckDisplayHandle())
                {
                    UILog.Debug("always create <0 handle");
                }
                handle = WinApi.IntPtr2UInt64(form.Handle);
                form.SetMsgHandle(handle);
                // Dictionary.Add throws if the same handle value is already registered.
                fDic.Add(handle, form);
            }

            return handle;
        }
        /// <summary>
        /// 释放窗体
        /// </summary>
        /// <param name="handle"></param>
        public void DisposeWindow(ulong handle)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    DisposeWindow(handle);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                SinglePlayerForm form = fDic[handle];
                try
                {
                    // The flag is set before Close so it is already true while the form handles
                    // its own closing.
                    form.disposeBySelf = true;
                    form.Close();
                }
                catch (Exception ex1)
                {
                    UILog.Error(ex1);
                    UILog.Error(String.Format("DisposeWindow Error {0}", handle));
                }

                // Close and Dispose have separate try blocks, so a failing Close still lets
                // Dispose run, and the entry is removed whatever either call throws.
                try
                {
                    form.Dispose();
                }
                catch (Exception ex1)
                {
                    UILog.Error(ex1);
                    UILog.Error(String.Format("DisposeWindow Error {0}", handle));
                }
                fDic.Remove(handle);
            }
        }
        /// <summary>
        /// 设置窗体形状
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="pPoint"></param>
        public void SetRegion(ulong handle, WindowPoint[][] pPoint)
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    SetRegion(handle, pPoint);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                try
                {
                    SinglePlayerForm form = fDic[handle];
                    Region reg = new Region();
                    reg.MakeEmpty();
                    // Each inner array is one polygon, and the region is the union of all of them,
                    // starting from empty. For example, two separate triangles give a region
                    // covering both. An empty pPoint gives an empty region, and a null pPoint
                    // throws in this foreach and is only logged.
                    foreach (WindowPoint[] wpa in pPoint)
                    {
                        byte[] bytes = new byte[wpa.Length];
                        Point[] points = new Point[wpa.Length];
                        for (int i = 0; i < wpa.Length; ++i)
                        {
                            points[i] = new Point(wpa[i].X, wpa[i].Y);
                            // Every point is typed as a line segment, so each polygon is built
                            // from straight edges only.
                            bytes[i] = (byte)PathPointType.Line;
                        }
                        using (GraphicsPath gp = new GraphicsPath(points, bytes))
                        {
                            using (Region r1 = new Region(gp))
                            {
                                reg.Union(r1);
                            }
                        }
                    }
                    form.SetRegion(reg, null);
                }catch(Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        internal ulong GetDisplay(ulong handle)
        {
            ulong ret = 0;
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    ret = GetDisplay(handle);
                }));
                // Invoke has finished by this point, so ret holds the UI-thread result. An unknown
                // handle or a failed call yields 0 on either path.
                return ret;
            }
            if (fDic.ContainsKey(handle))
            {
                try
                {
                    SinglePlayerForm form = fDic[handle];
                    ret = form.GetDisplay();
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
            return ret;
        }

        public void SetLimit(ulong handle, WindowPoint[] windowPoint)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    SetLimit(handle, windowPoint);
                }));
                return;
            }
            // The call is skipped unless exactly two points are given; they are passed in array
            // order.
            if (fDic.ContainsKey(handle) && windowPoint != null && windowPoint.Length == 2)
            {
                try
                {
                    SinglePlayerForm form = fDic[handle];
                    form.SetLimit(windowPoint[0], windowPoint[1]);
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        internal void SetWindowState(ulong handle)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    SetWindowState(handle);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                try
                {
                    SinglePlayerForm form = fDic[handle];
                    // Only a minimized or maximized form is changed; one that is already Normal is
                    // left untouched.
                    if (form.WindowState != FormWindowState.Normal)
                    {
                        form.WindowState = FormWindowState.Normal;
                    }
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        /// <summary>
        /// 设置有无云台控制
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="ptzType"></param>
        public void EnablePTZControl(ulong handle, int ptzType)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    EnablePTZControl(handle, ptzType);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                try
                {
                    SinglePlayerForm form = fDic[handle];
                    // The integer is stored as given; no range check happens at this level.
                    form.EnablePTZControl = ptzType;
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        /// <summary>
        /// 设置是否是观察鼠标移动模式
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="isSpyMouseMove"></param>
        public void EnableMouseMove(ulong handle, bool isSpyMouseMove)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    EnableMouseMove(handle, isSpyMouseMove);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                try
                {
                    SinglePlayerForm form = fDic[handle];
                    form.EnableMouseMove = isSpyMouseMove;
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        public void SetDrawPre(ulong handle, string flag, string drawPre)
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    SetDrawPre(handle,flag,drawPre);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                SinglePlayerForm form = fDic[handle];
                try
                {
                    form.SetDrawPre(flag, drawPre);
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        public void SetDrawParams(ulong handle, string flag, string drawParams)
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    SetDrawParams(handle, flag, drawParams);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                SinglePlayerForm form = fDic[handle];
                try
                {
                    form.SetDrawParams(flag, drawParams);
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }
        public void CloseDraw(ulong handle, string flag)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    CloseDraw(handle, flag);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                SinglePlayerForm form = fDic[handle];
                try
                {
                    form.CloseDraw(flag);
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        public void NeedBringToFront(ulong handle)
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    NeedBringToFront(handle);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                SinglePlayerForm form = fDic[handle];
                try
                {
                    // An entry whose form is already disposed or disposing is dropped from fDic
                    // here, instead of being brought to the front.
                    if (form.Disposing || form.IsDisposed)
                    {
                        fDic.Remove(handle);
                        return;
                    }
                    // The raw handle value goes to the Win32 call, not the form object.
                    WinApi.BringWindowToTop(new UIntPtr(handle));
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        public void SetMouseIcon(ulong handle, EnumPtzCtrl flag)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    SetMouseIcon(handle, flag);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                SinglePlayerForm form = fDic[handle];
                try
                {
                    form.SetMouseIconByPtzStatu(flag);
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        public void TransmitMouseDown(ulong handle, uint xpPort, bool isDown)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    TransmitMouseDown(handle, xpPort,isDown);
                }));
                return;
            }
            if (fDic.ContainsKey(handle))
            {
                SinglePlayerForm form = fDic[handle];
                try
                {
                    // The form takes isDown first and xpPort second, the reverse of this method's
                    // parameters.
                    form.TransmitMouseDown(isDown, xpPort);
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The hook is stopped even when disposing is false, so a finalizer-driven dispose also
            // unhooks.
            MouseHook.GetInstance().Stop();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Minimized, kept out of the taskbar, and set invisible in MainForm_Load, this form is
        /// never shown to the user; it exists for its handle and message loop.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(389, 276);
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.WindowState = FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }


    }

    /// <summary>
    /// Singleton that installs one global low-level mouse hook and turns only wheel messages into
    /// MouseEventArgs for subscribed handlers. Start and Stop share the static _hMouseHook, which
    /// is nonzero exactly while a hook installed by Start is held.
    /// </summary>
    class MouseHook
    {
        #region Consts...
        private const int WM_MOUSEMOVE = 0x200;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_RBUTTONDOWN = 0x204;
        private const int WM_MBUTTONDOWN = 0x207;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_RBUTTONUP = 0x205;
        private const int WM_MBUTTONUP = 0x208;
        private const int WM_LBUTTONDBLCLK = 0x203;
        private const int WM_RBUTTONDBLCLK = 0x206;
        private const int WM_MOUSEWHEEL = 0x020A;
        #endregion
        /// <summary>
        /// Win32 hook id for low-level mouse input, which sees mouse messages system-wide.
        /// </summary>
        public const int WH_MOUSE_LL = 14;    //鼠标 

        //动态创建委托： 
        public delegate int HookProc(int nCode, Int32 wParam, IntPtr lParam);

        //声明委托变量 
        private HookProc _mouseHookProcedure;
        static int _hMouseHook = 0; //鼠标句柄 

        static readonly MouseHook instance = new MouseHook();
        /// <summary>
        /// The event is private; handlers can only be attached or detached through
        /// AddMouseWheelHandler and RemoveMouseWheelHandler.
        /// </summary>
        private event MouseEventHandler OnMouseWheel;

        #region Interops
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        //卸载钩子的函数 
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        //延续下一个钩子的函数 
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, Int32 wParam, IntPtr lParam);
        #endregion

        [StructLayout(LayoutKind.Sequential)]
        public class POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Sequential layout lets Marshal.PtrToStructure fill these fields in declaration order
        /// from the memory lParam points to.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]

        public class MouseHookStruct
        {
            public POINT Point;
            public int MouseData;
            public int Flags;
            public int ExtraInfo;
        }

        private MouseHook()
        {
        }

        /// <summary>
        /// The finalizer unhooks too, in case Stop was never called.
        /// </summary>
        ~MouseHook()
        {
            Stop();
        }

        public static MouseHook GetInstance()
        {
            return instance;
        }

        public void AddMouseWheelHandler(MouseEventHandler h)
        {
            OnMouseWheel += h;
        }

        public void RemoveMouseWheelHandler(MouseEventHandler h)
        {
            OnMouseWheel -= h;
        }

        /// <summary>
        /// This is set only when Start actually tries to install a hook; a call that finds a hook
        /// already installed leaves it unchanged.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Start capturing the mouse events
        /// </summary>
        ///
        public void Start()
        {

            // Repeat calls while a hook is installed do nothing, so only one hook exists at a
            // time.
            if (_hMouseHook == 0)
            {

                // The delegate is held in a field so the garbage collector cannot reclaim it while
                // native code still holds the callback pointer.
                _mouseHookProcedure = new HookProc(MouseHookProc);
                //install Mouse hook 

                //window version problem see 
                //https://www.experts-exchange.com/questions/26344592/WH-MOUSE-LL-SetWindowsHookEx-fails.html
                _hMouseHook = SetWindowsHookEx(WH_MOUSE_LL, _mouseHookProcedure, Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]), 0);
                //If SetWindowsHookEx fails.
                if (_hMouseHook == 0)
                {
                    // Stop sees a zero handle here, so it calls no unhook API and only logs.
                    Stop();
                    UILog.Debug("SetWindowsHookEx failed.");
                    Success = false;
                    return;
                }
                UILog.Debug("SetWindowsHookEx success.");
                Success = true;
            }
        }

        public void Stop()
        {
            bool mouseUnhooked = true;
            if (_hMouseHook != 0)
            {
                mouseUnhooked = UnhookWindowsHookEx(_hMouseHook);
                _hMouseHook = 0;
            }
            // mouseUnhooked stays true when no hook was held, so calling Stop with nothing
            // installed logs the success message.
            if (mouseUnhooked)
            {
                UILog.Debug("UnhookWindowsHookEx success.");
            }
            else
            {
                UILog.Debug("UnhookWindowsHookEx failed.");
            }
        }

        private int MouseHookProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            // A negative nCode means the hook must not process the message; it goes straight to
            // CallNextHookEx below.
            if (nCode >= 0)
            {
                if (OnMouseWheel != null && wParam == WM_MOUSEWHEEL)
                {
                    MouseHookStruct mouseInfo = (MouseHookStruct)Marshal.PtrToStructure(lParam, typeof(MouseHookStruct));
                    // Only Point and MouseData are read. MouseData's high word, the wheel delta,
                    // goes in as the delta argument.
                    MouseEventArgs e = new MouseEventArgs(MouseButtons.Middle, 0, mouseInfo.Point.x, mouseInfo.Point.y, mouseInfo.MouseData >> 16);
                    // For example, one backward notch puts -120 in the high word of MouseData.
                    // Because >> on an int is an arithmetic shift, the sign survives and handlers
                    // receive Delta = -120.
                    OnMouseWheel(this, e);
                }
            }

            // Every message, wheel or not, is passed on to the next hook, and that hook's result
            // is returned.
            return CallNextHookEx(_hMouseHook, nCode, wParam, lParam);
        }
    }

    /// <summary>
    /// Named integer codes 0, 1 and 2 for the mouse, keyboard and hardware input kinds.
    /// </summary>
    class InputType
    {
        public const int MOUSE = 0;
        public const int KEYBOARD = 1;
        public const int HARDWARE = 2;
    }
}
