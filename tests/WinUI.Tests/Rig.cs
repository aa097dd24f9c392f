using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinUI.Tests
{
    /// <summary>
    /// The server's side: a TcpListener on a free loopback port, and the plug-in started through
    /// Entry.Run on an STA thread, as the loading program does.
    /// </summary>
    sealed class Rig : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread ui;
        private readonly TcpClient client;
        private readonly StreamWriter writer;
        private readonly BlockingCollection<JObject> replies = new BlockingCollection<JObject>();
        private readonly BlockingCollection<JObject> events = new BlockingCollection<JObject>();
        private int id;

        public Rig()
        {
            listener.Start();
            string json = "{\"ip\":\"127.0.0.1\",\"port\":" + ((IPEndPoint)listener.LocalEndpoint).Port + "}";
            ui = new Thread(() => new Entry().Run(json));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(10000), "the plug-in did not connect");
            client = accept.Result;
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            StreamReader reader = new StreamReader(client.GetStream());
            new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JObject o = JObject.Parse(line);
                    (o["cb"] != null ? events : replies).Add(o);
                }
            }) { IsBackground = true }.Start();
        }

        public JObject Send(string line)
        {
            writer.WriteLine(line);
            JObject reply;
            Assert.True(replies.TryTake(out reply, 5000), "no reply to " + line);
            return reply;
        }

        public JToken Call(string cmd, params object[] args)
        {
            JObject reply = Send(JsonConvert.SerializeObject(new { id = ++id, cmd, args }));
            Assert.Equal(id, (int)reply["id"]);
            Assert.Null(reply["err"]);
            return reply["ret"];
        }

        /// <summary>
        /// A shown player window whose screen bounds are (x1, y1)-(x2, y2).
        /// </summary>
        public ulong Window(int x1, int y1, int x2, int y2)
        {
            ulong h = (ulong)Call("CreateWindow");
            Call("SetLimit", h, new[] { new WindowPoint { X = x1, Y = y1 }, new WindowPoint { X = x2, Y = y2 } });
            Thread.Sleep(300);
            return h;
        }

        /// <summary>
        /// The next event of the EventType named type, or null when none comes within the time.
        /// </summary>
        public JObject Event(string type, int ms = 5000)
        {
            int code = (int)Enum.Parse(typeof(Entry).Assembly.GetType("WinUI.EventType"), type);
            Stopwatch watch = Stopwatch.StartNew();
            JObject e;
            while (events.TryTake(out e, Math.Max(0, ms - (int)watch.ElapsedMilliseconds)))
            {
                if ((int)e["type"] == code)
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs f on the UI thread with the player window of handle h.
        /// </summary>
        public T OnForm<T>(ulong h, Func<SinglePlayerForm, T> f)
        {
            SinglePlayerForm form = Application.OpenForms.OfType<SinglePlayerForm>().Single(x => (ulong)x.Handle.ToInt64() == h);
            return (T)form.Invoke(f, form);
        }

        public static void Xdotool(string args)
        {
            Process.Start("xdotool", args).WaitForExit();
            Thread.Sleep(300);
        }

        /// <summary>
        /// What the screen shows from its top left corner to (600, 500).
        /// </summary>
        public static Bitmap Screen()
        {
            Bitmap bmp = new Bitmap(600, 500);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(0, 0, 0, 0, bmp.Size);
            }
            return bmp;
        }

        /// <summary>
        /// Closes the server's end; true when Entry.Run returns then.
        /// </summary>
        public bool Close()
        {
            client.Close();
            listener.Stop();
            return ui.Join(10000);
        }

        public void Dispose()
        {
            Close();
        }
    }
}
