using System;
using System.IO;
using System.Reflection;

namespace Welnevel.Wpf.Core.Helpers
{
    public static class ApplicationDataDirectoryProvider
    {
        /// <summary>
        /// The running program's folder in the user's roaming application data, named after its
        /// entry assembly; it is created when missing.
        /// </summary>
        public static string GetUserAppDataPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    Assembly.GetEntryAssembly().GetName().Name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
