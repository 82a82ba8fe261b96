/*
 * Checks how BatchProfile builds profiles: LoadProfile parses a command-line array, the text
 * constructor parses comma-separated lines, and SaveToFile with LoadFromFile carries a profile
 * through a file and back. The last test runs profiles whose cefile: end has no device and expects
 * each to fail with a connect message naming the end it could not reach.
 */
using System;
using System.IO;
using belravo.Mobile.RAPISync.Core;
using Xunit;

namespace belravo.Mobile.RAPISync.Tests
{
    /// <summary>
    /// Profiles from the command line, from batch text and from profile files.
    /// </summary>
    public class BatchProfileTests
    {
        [Fact]
        public void CommandLine_GivesRuleNameCopyOnceAndTestRun()
        {
            // Fields in order: source, destination, rule flag, name, then optional -h for copy
            // once and -t for a test run.
            Profile overrides = BatchProfile.LoadProfile(new string[] { "/A", "/B", "-o", "P1", "-h", "-t" });
            Assert.Equal(SyncRule.RuleType.SourceOverridesDestination, overrides.Rule.Rule);
            Assert.Equal("P1", overrides.Name);
            Assert.True(overrides.CopyOnce);
            Assert.True(overrides.Rule.IsTestRun);

            // Without -h or -t, both flags stay false.
            Profile bothWays = BatchProfile.LoadProfile(new string[] { "/A", "/B", "-b", "P2" });
            Assert.Equal(SyncRule.RuleType.SyncBothWays, bothWays.Rule.Rule);
            Assert.False(bothWays.CopyOnce);
            Assert.False(bothWays.Rule.IsTestRun);

            // Two arguments lack the rule flag; Program catches this exception and prints the
            // usage.
            ArgumentException ex = Assert.Throws<ArgumentException>(() => BatchProfile.LoadProfile(new string[] { "/A", "/B" }));
            Assert.Equal("Not enough Arguments specified!", ex.Message);
        }

        [Fact]
        public void BatchText_SkipsRemarksAndShortLines()
        {
            // Four lines with mixed \n and \r\n endings; only the last two become profiles, and
            // the spaces around the fields of the last one are trimmed.
            BatchProfile batch = new BatchProfile("rem /A,/B,-o,Skipped\nA,B,-o\r\n/A,/B,-o,P1\r\n cefile:/Docs , /B ,-b,P2,-h\n");

            Assert.Equal(2, batch.Profiles.Count);
            // Looking up "p1" finds P1, so GetProfileByName ignores case.
            Assert.Equal(SyncRule.RuleType.SourceOverridesDestination, batch.GetProfileByName("p1").Rule.Rule);
            Profile second = batch.GetProfileByName("P2");
            Assert.Equal(SyncRule.RuleType.SyncBothWays, second.Rule.Rule);
            Assert.True(second.CopyOnce);
            Assert.Equal("cefile:/Docs", second.Source.SerializedData);
        }

        [Fact]
        public void SaveToFile_ThenLoadFromFile_KeepsTheProfile()
        {
            using (TempFolder temp = new TempFolder())
            {
                string file = Path.Combine(temp.Folder("profiles"), "Profiles.xml");
                BatchProfile batch = new BatchProfile();
                Profile saved = BatchProfile.LoadProfile(new string[] { "cefile:/Docs", temp.Folder("B"), "-b", "Docs", "-h" });
                batch.Profiles.Add(saved);
                batch.SaveToFile(file);

                Profile loaded = BatchProfile.LoadFromFile(file).GetProfileByName("Docs");

                // ProfileID survives the file, which KeepInDefaultProfile in Program relies on to
                // give a saved profile's ID to a new profile of the same name.
                Assert.Equal(saved.ProfileID, loaded.ProfileID);
                Assert.Equal(SyncRule.RuleType.SyncBothWays, loaded.Rule.Rule);
                Assert.True(loaded.CopyOnce);
                Assert.Equal("cefile:/Docs", loaded.Source.SerializedData);
                Assert.Equal(temp.Folder("B"), loaded.Destination.SerializedData);
                // A missing file throws, which is why Program checks File.Exists before loading
                // the default profile file.
                Assert.Throws<FileNotFoundException>(() => BatchProfile.LoadFromFile(file + ".missing"));
            }
        }

        [Fact]
        public void DeviceProfile_WithoutDevice_Fails()
        {
            using (TempFolder temp = new TempFolder())
            {
                Profile fromDevice = BatchProfile.LoadProfile(new string[] { "cefile:/Docs", temp.Folder("B"), "-o" });
                Profile toDevice = BatchProfile.LoadProfile(new string[] { temp.Folder("B"), "cefile:/Docs", "-o" });

                // Both directions fail while RAPI finds no device, that is while RAPI_DEVICE_ROOT
                // is unset, empty or names no existing folder.
                Assert.False(fromDevice.Run());
                Assert.False(toDevice.Run());

                Assert.Equal(Profile.State.Failed, fromDevice.ProfileState);
                Assert.Equal("Unable to connect to the Source folder!", fromDevice.LastException.Message);
                Assert.Equal("Unable to connect to the Destination folder!", toDevice.LastException.Message);
            }
        }
    }
}
