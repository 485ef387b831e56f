using System;
using System.Reflection;

namespace Server
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Version of the running application: the entry assembly, or this library when there is
        /// none.
        /// </summary>
        public static Version GetAppVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version;
        }
    }
}
