namespace Server.API
{
    /// <summary>
    /// Server database synchronisation.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Which data Get_data_from_server_database takes from the server.
        /// </summary>
        public enum DataBaseSyncOption
        {
            all
        }
    }

    /// <summary>
    /// Server side set-up.
    /// </summary>
    public static class API
    {
        /// <summary>
        /// The local application folder of the current client.
        /// </summary>
        public static string Server_setup()
        {
            return Manager.Application_local_folder_path;
        }
    }
}
