using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace WinUI.Tests
{
    public class LinkTests
    {
        [Fact]
        public void CreateWindowGivesAHandleThatDisposeWindowEmpties()
        {
            using (Rig rig = new Rig())
            {
                ulong h = (ulong)rig.Call("CreateWindow");
                // A live window has a nonzero display, and the same handle gives 0 once disposed.
                Assert.NotEqual(0UL, (ulong)rig.Call("GetDisplay", h));
                rig.Call("DisposeWindow", h);
                Assert.Equal(0UL, (ulong)rig.Call("GetDisplay", h));
            }
        }

        [Fact]
        public void BadCommandsGetErrAndTheLinkGoesOn()
        {
            using (Rig rig = new Rig())
            {
                var reply = rig.Send("{\"id\":7,\"cmd\":\"NoSuchCommand\",\"args\":[]}");
                Assert.Equal(7, (int)reply["id"]);
                Assert.NotNull(reply["err"]);
                // "x" cannot convert to ulong, so the command fails with err.
                Assert.NotNull(rig.Send("{\"id\":9,\"cmd\":\"GetDisplay\",\"args\":[\"x\"]}")["err"]);
                reply = rig.Send("not a command");
                // No id could be read from the line, so the reply uses 0.
                Assert.Equal(0, (int)reply["id"]);
                Assert.NotNull(reply["err"]);
                Assert.NotEqual(0UL, (ulong)rig.Call("CreateWindow"));
            }
        }

        [Fact]
        public void ClosingTheServerEndsRun()
        {
            Assert.True(new Rig().Close());
        }

        [Fact]
        public void RunEndsWhenNoServerListens()
        {
            // Port 0 picks a free port; stopping the listener leaves nothing there, so the connect
            // is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Thread ui = new Thread(() => new Entry().Run("{\"ip\":\"127.0.0.1\",\"port\":" + port + "}"));
            // Windows Forms needs an STA thread for its UI.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(10000));
        }
    }
}
