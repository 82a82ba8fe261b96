using System;
using System.IO;

namespace belravo.Mobile.RAPISync.Core
{
    /// <summary>
    /// Represents the configuration used for storing profiles on Desktom PC.
    /// </summary>
    public class Configuration
    {
        public static string DefaultProfilePath
        {
            get
            {
                // Read again on every access, so it resolves under the current user's roaming
                // application data folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RAPISync");
            }
        }
    }
}
