/*
 * Calls Program.Main in each of its three forms (no arguments, a batch file, a single profile) and
 * checks the exit code, the files synced and what ends up in the default profile file.
 */
using System;
using System.IO;
using belravo.Mobile.RAPISync.Core;
using Xunit;

namespace belravo.Mobile.RAPISync.Tests
{
    /// <summary>
    /// The program's three forms, through Main.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The same path Main uses for the saved profiles.
        /// </summary>
        private static string DefaultProfileFile
        {
            get { return Path.Combine(Configuration.DefaultProfilePath, Program.DEFAULT_PROFILE_FILE); }
        }

        [Fact]
        public void CommandLine_CopyOnce_KeepsTheProfileAndDoesNotCopyAgain()
        {
            using (TempFolder temp = new TempFolder())
            {
                string source = temp.Folder("A"), destination = temp.Folder("B");
                TempFolder.Write(source, "a.txt", "a", TempFolder.OLD_TIME);
                string[] args = new string[] { source, destination, "-o", "P1", "-h" };

                // The first run saves P1 in the default profile file; the second finds it by name,
                // reuses its ProfileID and with it the copy-once history, and so does not copy
                // a.txt again.
                Assert.Equal(0, Program.Main(args));
                File.Delete(Path.Combine(destination, "a.txt"));
                Assert.Equal(0, Program.Main(args));

                Assert.False(File.Exists(Path.Combine(destination, "a.txt")));
                BatchProfile saved = BatchProfile.LoadFromFile(DefaultProfileFile);
                // A single profile: the second run replaced the saved P1 instead of adding another
                // one.
                Assert.Single(saved.Profiles);
                Assert.Single(Directory.GetFiles(Path.Combine(temp.Folder("config"), "BeyondSync")));
            }
        }

        [Fact]
        public void BatchFile_RunsEachLine()
        {
            using (TempFolder temp = new TempFolder())
            {
                string source = temp.Folder("A"), created = Path.Combine(temp.Folder("batch"), "C");
                TempFolder.Write(source, "a.txt", "a", TempFolder.OLD_TIME);
                // The middle line has no name, so KeepInDefaultProfile skips it. C does not exist
                // beforehand, so the P2 line only finds a.txt if the lines run in order.
                string batchFile = TempFolder.Write(temp.Folder("batch"), "batch.txt",
                    "rem the second profile reads what the first creates\n" + source + "," + created + ",-o\n" + created + "," + temp.Folder("B") + ",-b,P2\n",
                    TempFolder.OLD_TIME);

                Assert.Equal(0, Program.Main(new string[] { batchFile }));

                Assert.True(File.Exists(Path.Combine(created, "a.txt")));
                Assert.True(File.Exists(Path.Combine(temp.Folder("B"), "a.txt")));
                // Only the named P2 was saved.
                Assert.Single(BatchProfile.LoadFromFile(DefaultProfileFile).Profiles);
            }
        }

        [Fact]
        public void NoArguments_RunsTheSavedProfiles()
        {
            using (TempFolder temp = new TempFolder())
            {
                // With no arguments and no default profile file, Main prints the usage and exits
                // with 1.
                Assert.Equal(1, Program.Main(new string[0]));

                string source = temp.Folder("A");
                TempFolder.Write(source, "a.txt", "a", TempFolder.OLD_TIME);
                BatchProfile batch = new BatchProfile();
                batch.Profiles.Add(BatchProfile.LoadProfile(new string[] { source, temp.Folder("B"), "-o", "Saved" }));
                // Saved where Main looks when it gets no arguments.
                batch.SaveToFile(DefaultProfileFile);

                Assert.Equal(0, Program.Main(new string[0]));

                Assert.True(File.Exists(Path.Combine(temp.Folder("B"), "a.txt")));
            }
        }

        [Fact]
        public void WrongArgumentsOrFailedProfile_ExitWithOne()
        {
            using (TempFolder temp = new TempFolder())
            {
                // Two arguments make LoadProfile throw; one argument names a missing batch file
                // that ReadAllText cannot read; the last profile parses but fails at run time
                // because its source is missing. Each case exits with 1.
                Assert.Equal(1, Program.Main(new string[] { "/a", "/b" }));
                Assert.Equal(1, Program.Main(new string[] { Path.Combine(temp.Folder("A"), "missing.txt") }));
                Assert.Equal(1, Program.Main(new string[] { Path.Combine(temp.Folder("A"), "missing"), temp.Folder("B"), "-o" }));
            }
        }
    }
}
