using System;
using System.IO;

namespace Server
{
    /// <summary>
    /// Local folders of the Robotools client. Paths carry no trailing separator.
    /// </summary>
    public static class DirectoryHelper
    {
        /// <summary>
        /// The shared program data folder on Windows; elsewhere the user's local data folder,
        /// since the shared one is not writable there.
        /// </summary>
        public static string ProgramDataPath
        {
            get
            {
                Environment.SpecialFolder root = Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? Environment.SpecialFolder.CommonApplicationData
                    : Environment.SpecialFolder.LocalApplicationData;
                return Path.Combine(Environment.GetFolderPath(root), "RenbeLio", "Robotools");
            }
        }

        public static string LocalDataBasePath
        {
            get { return Path.Combine(ProgramDataPath, "Local DB"); }
        }

        public static string TempPath
        {
            get { return Path.Combine(ProgramDataPath, "Temp"); }
        }

        public static string IconsPath
        {
            get { return Path.Combine(ProgramDataPath, "Button Icons"); }
        }

        public static void CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
    }
}
