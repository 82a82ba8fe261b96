using System;
using System.IO;
using Xunit;

// the tests point process-wide environment variables at their own folders
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace belravo.Mobile.RAPISync.Tests
{
    /// <summary>
    /// A test's temp folder: the user's application data (XDG_CONFIG_HOME) points into it 
    /// and no device is connected until a test sets RAPI_DEVICE_ROOT.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// Whole-second times a year apart, well beyond the half second that AreEqual treats as
        /// equal.
        /// </summary>
        public static readonly DateTime OLD_TIME = new DateTime(2020, 1, 1, 10, 0, 0);
        public static readonly DateTime NEW_TIME = new DateTime(2021, 1, 1, 10, 0, 0);

        /// <summary>
        /// A new GUID for each instance keeps tests from sharing a folder.
        /// </summary>
        private string m_Root = Path.Combine(Path.GetTempPath(), "RAPISync.Tests", Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            // Saved profiles go into this folder, so one test never sees another's profiles or the
            // user's own.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder("config"));
            // Clears a device root left by an earlier test, so cefile: paths fail until a test
            // sets one.
            Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", null);
        }

        /// <summary>Creates the folder under the temp folder and returns its path</summary>
        public string Folder(string i_RelativePath)
        {
            // CreateDirectory also accepts an existing folder, so the same name always gives the
            // same path.
            return Directory.CreateDirectory(Path.Combine(m_Root, i_RelativePath)).FullName;
        }

        /// <summary>Writes a file with the given content and write time, returns its path</summary>
        public static string Write(string i_Folder, string i_RelativePath, string i_Content, DateTime i_WriteTime)
        {
            string path = Path.Combine(i_Folder, i_RelativePath);
            // This creates the parent folders for nested paths such as "sub/a.txt".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, i_Content);
            // Set after writing, because writing the file resets the write time.
            File.SetLastWriteTime(path, i_WriteTime);
            return path;
        }

        public void Dispose()
        {
            // Cleared before the delete, so the next test never finds this device root.
            Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", null);
            Directory.Delete(m_Root, true);
        }
    }
}
