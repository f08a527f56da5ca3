namespace ESPlus
{
    public static class GlobalUtil
    {
        private static string authorizedUser = null;

        /// <summary>
        /// Records the user the library is authorized to. No licence code is among these files.
        /// </summary>
        public static void SetAuthorizedUser(string user, string password)
        {
            authorizedUser = user;
        }
    }
}
