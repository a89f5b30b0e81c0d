using System;
using System.Security.Cryptography;
using System.Text;

namespace IxreNex.Library
{
    public static class Codex_Standard
    {
        /// <summary>
        /// The username's MD5 as lowercase hex, which the API takes as md5username.
        /// </summary>
        public static string ToMD5(string username)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(username)));
        }
    }
}
