/*
 * Loads a profile file whose syncPoint selects SourceContributesToDestination and checks that only
 * files missing from the destination are copied.
 */
using System;
using System.IO;
using belravo.Mobile.RAPISync.Core;
using Xunit;

namespace belravo.Mobile.RAPISync.Tests
{
    /// <summary>
    /// SourceContributesToDestination, the rule that only a profile file gives.
    /// </summary>
    public class SyncRuleTests
    {
        [Fact]
        public void SourceContributes_CopiesMissingFilesOnly()
        {
            using (TempFolder temp = new TempFolder())
            {
                string source = temp.Folder("A"), destination = temp.Folder("B");
                TempFolder.Write(source, "new.txt", "new", TempFolder.OLD_TIME);
                TempFolder.Write(source, "both.txt", "source", TempFolder.NEW_TIME);
                TempFolder.Write(destination, "both.txt", "destination", TempFolder.OLD_TIME);
                TempFolder.Write(destination, "only.txt", "only", TempFolder.OLD_TIME);
                // The command line offers only -o and -b, so this rule is set through the rule
                // attribute of a syncPoint element.
                string file = TempFolder.Write(temp.Folder("profiles"), "Profiles.xml",
                    "<tracks><syncPoint sourcePath=\"" + source + "\" destinationPath=\"" + destination + "\" rule=\"2\" name=\"C\" copyOnce=\"0\" /></tracks>",
                    TempFolder.OLD_TIME);

                BatchProfile batch = BatchProfile.LoadFromFile(file);
                // The non-async form; the asserts follow it directly, with no IsRunning polling.
                batch.ExecuteAllProfiles();

                Assert.Equal(Profile.State.Completed, batch.Profiles[0].ProfileState);
                Assert.True(File.Exists(Path.Combine(destination, "new.txt")));
                // both.txt is newer in the source, yet it keeps the destination's content and
                // write time, and only.txt is not deleted.
                Assert.Equal("destination", File.ReadAllText(Path.Combine(destination, "both.txt")));
                Assert.Equal(TempFolder.OLD_TIME, File.GetLastWriteTime(Path.Combine(destination, "both.txt")));
                Assert.True(File.Exists(Path.Combine(destination, "only.txt")));
            }
        }
    }
}
