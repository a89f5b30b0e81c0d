using System;

namespace IxreNex.Library
{
    public static class Extensions
    {
        /// <summary>
        /// The API's address, from the API_URL setting, else the local stand-in's.
        /// </summary>
        public static string BreakDownApiUrl()
        {
            return Environment.GetEnvironmentVariable("API_URL") ?? "http://127.0.0.1:5000/api";
        }
    }
}
