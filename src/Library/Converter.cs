using Newtonsoft.Json;

namespace IxreNex.Library
{
    public static class Converter
    {
        /// <summary>
        /// Dates stay the text the server sent, since the models hold them as strings.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None
        };
    }
}
