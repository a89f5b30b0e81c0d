namespace IxreNex.Library
{
    /// <summary>
    /// What the launcher holds for the signed-in account while it runs. The login fills the token,
    /// the account and the user id; the messages page fills the rest.
    /// </summary>
    public static class Cache
    {
        public static string AuthToken { get; set; }
        public static string UserId { get; set; }
        public static AccountModel AccountInfo { get; set; }
        public static string NodeApiUrl { get; set; }
        public static bool UseLegacyMessaging { get; set; }
        public static int TotalUnread { get; set; }
    }
}
