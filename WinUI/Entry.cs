/*
 * Plugin entry that runs MainForm's message loop on the calling thread, passing it the JSON start
 * parameters.
 */
using System.Windows.Forms;
using CSInterface;

namespace WinUI
{
    public class Entry : PluginClass
    {
        public override void Run(string json)
        {
            Application.Run(new MainForm(json));
        }
    }
}
