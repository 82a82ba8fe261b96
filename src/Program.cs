using System;
using System.IO;
using System.Threading;
using belravo.Mobile.RAPISync.Core;

namespace belravo.Mobile.RAPISync
{
    /// <summary>
    /// The RAPISync console program: runs a profile given on the command line, 
    /// the profile lines of a batch file, or the profiles of the default profile file.
    /// </summary>
    public class Program
    {
        #region Constants

        /// <summary>Name of the default profile file in Configuration.DefaultProfilePath</summary>
        public const string DEFAULT_PROFILE_FILE = "DefaultProfile.xml";

        private const string USAGE =
            "Usage:\n" +
            "  RAPISync <source> <destination> -o|-b [name [-h] [-t]]\n" +
            "  RAPISync <batch file>\n" +
            "  RAPISync\n" +
            "A source or destination is a local folder or cefile:<path on the device>.";

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the batch, prints each profile's report.
        /// </summary>
        /// <returns>0 when every profile completed, else 1</returns>
        public static int Main(string[] i_Args)
        {
            string defaultProfileFile = Path.Combine(Configuration.DefaultProfilePath, DEFAULT_PROFILE_FILE);
            BatchProfile batch;
            BatchProfile saved = null;

            try
            {
                if (i_Args.Length == 0)
                {
                    if (!File.Exists(defaultProfileFile))
                    {
                        Console.Error.WriteLine(USAGE);
                        return 1;
                    }

                    batch = BatchProfile.LoadFromFile(defaultProfileFile);
                }
                else
                {
                    if (i_Args.Length == 1)
                    {
                        batch = new BatchProfile(File.ReadAllText(i_Args[0]));
                    }
                    else
                    {
                        batch = new BatchProfile();
                        batch.Profiles.Add(BatchProfile.LoadProfile(i_Args));
                    }

                    saved = KeepInDefaultProfile(batch, defaultProfileFile);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(USAGE);
                return 1;
            }

            // Ctrl+C cancels the batch instead of ending the process
            ConsoleCancelEventHandler cancelHandler = delegate(object i_Sender, ConsoleCancelEventArgs i_Event)
            {
                i_Event.Cancel = true;
                batch.CancelBatch();
            };
            Console.CancelKeyPress += cancelHandler;

            batch.ExecuteAllProfilesAsync();

            while (batch.IsRunning)
            {
                Thread.Sleep(100);
            }

            Console.CancelKeyPress -= cancelHandler;

            // written after the run: saving initializes the stores, which would keep what they saw before it
            if (saved != null)
            {
                saved.SaveToFile(defaultProfileFile);
            }

            int exitCode = 0;

            foreach (Profile profile in batch.Profiles)
            {
                Console.WriteLine(profile);

                if (profile.ProfileState != Profile.State.Completed)
                {
                    exitCode = 1;
                }
            }

            return exitCode;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Puts each named profile of the batch into the profiles of the default profile file, in place of 
        /// the saved profile of the same name, whose ProfileID it takes over (so its copy once history is found again).
        /// </summary>
        /// <returns>the profiles to write to the default profile file after the run</returns>
        private static BatchProfile KeepInDefaultProfile(BatchProfile i_Batch, string i_DefaultProfileFile)
        {
            BatchProfile saved = File.Exists(i_DefaultProfileFile) ? BatchProfile.LoadFromFile(i_DefaultProfileFile) : new BatchProfile();

            foreach (Profile profile in i_Batch.Profiles)
            {
                if (string.IsNullOrEmpty(profile.Name))
                {
                    continue;
                }

                Profile savedProfile = saved.GetProfileByName(profile.Name);

                if (savedProfile == null)
                {
                    saved.Profiles.Add(profile);
                }
                else
                {
                    profile.ProfileID = savedProfile.ProfileID;
                    saved.Profiles[saved.Profiles.IndexOf(savedProfile)] = profile;
                }
            }

            return saved;
        }

        #endregion
    }
}
