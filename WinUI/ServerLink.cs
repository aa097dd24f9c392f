using CSInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace WinUI
{
    /// <summary>
    /// The link to the server: one JSON object a line each way, UTF-8. Commands come in and each
    /// gets one reply; player windows send their events on the same socket.
    /// </summary>
    public static class ServerLink
    {
        private static StreamWriter writer;
        private static readonly object writeLock = new object();

        public static void LinkStart(StartParams startParams, MainForm form)
        {
            // The link runs on its own thread so the UI thread stays free to handle the commands
            // it invokes. Background so it never keeps the process alive after the main form
            // closes.
            Thread thread = new Thread(() => Link(startParams, form));
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Link(StartParams startParams, MainForm form)
        {
            try
            {
                using (TcpClient client = new TcpClient(startParams.Ip, startParams.Port))
                {
                    // No byte-order mark, so the first line the server reads starts with the JSON
                    // itself.
                    UTF8Encoding utf8 = new UTF8Encoding(false);
                    StreamReader reader = new StreamReader(client.GetStream(), utf8);
                    // Each reply and event goes out as soon as it is written instead of waiting in
                    // the buffer.
                    writer = new StreamWriter(client.GetStream(), utf8) { AutoFlush = true };
                    string line;
                    // ReadLine gives null once the server closes its end, which ends the link
                    // normally.
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Commands are handled one at a time, and each reply is sent before the
                        // next line is read, so replies keep the order of the commands.
                        Write(Execute(line, form));
                    }
                }
                UILog.Debug("ServerLink closed");
            }
            catch (Exception ex)
            {
                UILog.Error(ex);
                UILog.Error("ServerLink failed");
            }
            // After this no reply or event is written, since Write skips a null writer.
            lock (writeLock)
            {
                writer = null;
            }
            // Runs both after a normal close and after a failure, including a failed connect.
            // BeginInvoke is needed because this is not the UI thread.
            form.BeginInvoke(new MethodInvoker(form.Close));
        }

        /// <summary>
        /// Runs one command line on the form and returns its reply line.
        /// </summary>
        private static string Execute(string line, MainForm form)
        {
            // Declared outside the try so an error reply still carries the id if it was read; a
            // line that is not JSON gets id 0.
            long id = 0;
            try
            {
                JObject o = JObject.Parse(line);
                id = (long?)o["id"] ?? 0;
                JArray a = (JArray)o["args"];
                // Stays null for commands that return nothing, so their reply is
                // {"id":n,"ret":null}.
                object ret = null;
                switch ((string)o["cmd"])
                {
                    case "CreateWindow":
                        ret = form.CreateWindow();
                        break;
                    case "DisposeWindow":
                        form.DisposeWindow(a[0].ToObject<ulong>());
                        break;
                    case "SetRegion":
                        form.SetRegion(a[0].ToObject<ulong>(), a[1].ToObject<WindowPoint[][]>());
                        break;
                    case "GetDisplay":
                        ret = form.GetDisplay(a[0].ToObject<ulong>());
                        break;
                    case "SetLimit":
                        form.SetLimit(a[0].ToObject<ulong>(), a[1].ToObject<WindowPoint[]>());
                        break;
                    case "SetWindowState":
                        form.SetWindowState(a[0].ToObject<ulong>());
                        break;
                    case "EnablePTZControl":
                        form.EnablePTZControl(a[0].ToObject<ulong>(), a[1].ToObject<int>());
                        break;
                    case "EnableMouseMove":
                        form.EnableMouseMove(a[0].ToObject<ulong>(), a[1].ToObject<bool>());
                        break;
                    case "SetDrawPre":
                        form.SetDrawPre(a[0].ToObject<ulong>(), a[1].ToObject<string>(), a[2].ToObject<string>());
                        break;
                    case "SetDrawParams":
                        form.SetDrawParams(a[0].ToObject<ulong>(), a[1].ToObject<string>(), a[2].ToObject<string>());
                        break;
                    case "CloseDraw":
                        form.CloseDraw(a[0].ToObject<ulong>(), a[1].ToObject<string>());
                        break;
                    case "NeedBringToFront":
                        form.NeedBringToFront(a[0].ToObject<ulong>());
                        break;
                    case "SetMouseIcon":
                        form.SetMouseIcon(a[0].ToObject<ulong>(), a[1].ToObject<EnumPtzCtrl>());
                        break;
                    case "TransmitMouseDown":
                        form.TransmitMouseDown(a[0].ToObject<ulong>(), a[1].ToObject<uint>(), a[2].ToObject<bool>());
                        break;
                    default:
                        // Ends in an err reply like any other failure, so the link keeps running.
                        throw new ArgumentException("unknown cmd: " + o["cmd"]);
                }
                return JsonConvert.SerializeObject(new { id, ret });
            }
            catch (Exception ex)
            {
                UILog.Error(ex);
                return JsonConvert.SerializeObject(new { id, err = ex.Message });
            }
        }

        /// <summary>
        /// Sends one event of a player window; called on the UI thread while replies are written
        /// from the link's thread.
        /// </summary>
        internal static void SendMouseEvent(ulong handle, EventType type, int x, int y, int value)
        {
            Write(JsonConvert.SerializeObject(new { cb = (int)MultiCBEnum.MCBMouseEvent, handle, type = (int)type, x, y, value }));
        }

        private static void Write(string line)
        {
            // Replies come from the link's thread and events from the UI thread; the lock keeps
            // their lines from interleaving.
            lock (writeLock)
            {
                try
                {
                    if (writer != null)
                    {
                        writer.WriteLine(line);
                    }
                }
                catch (Exception ex)
                {
                    UILog.Error(ex);
                }
            }
        }
    }
}
