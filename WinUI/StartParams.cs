using Newtonsoft.Json;

namespace WinUI
{
    /// <summary>
    /// Address of the server, handed to Entry.Run as JSON.
    /// </summary>
    public class StartParams
    {
        [JsonProperty("ip")]
        public string Ip;
        [JsonProperty("port")]
        public int Port;
    }
}
