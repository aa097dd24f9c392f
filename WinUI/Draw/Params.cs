/*
 * Per-draw arguments read from JSON with short keys: a function name, plus string, int and float
 * arrays that positions index into.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WinUI.Draw
{
    public struct Params
    {
        [JsonProperty("fn")]
        public string Function;
        [JsonProperty("s")]
        public string[] ParamString;
        [JsonProperty("i")]
        public int[] ParamInt;
        [JsonProperty("f")]
        public float[] ParamFloat;
        [JsonProperty("l")]
        public string[] ParamPre;
    }
}
