/*
 * Runs profiles between two temp folders, one test per behaviour: each command-line rule, copy
 * once with its history, test runs, the Before and After handlers, OnError, and cancelling a batch
 * that runs in the background. Most tests check files and write times after Run, then the
 * profile's state and Diffgram.
 */
using System;
using System.IO;
using System.Threading;
using belravo.Mobile.RAPISync.Core;
using Xunit;

namespace belravo.Mobile.RAPISync.Tests
{
    /// <summary>
    /// Profiles between two local folders, run by rule, with their events and cancel.
    /// </summary>
    public class ProfileRunTests
    {
        /// <summary>
        /// Parses the arguments exactly as the command line would.
        /// </summary>
        private static Profile Load(params string[] i_Args)
        {
            return BatchProfile.LoadProfile(i_Args);
        }

        /// <summary>
        /// True when every Diffgram item ended Ignored, the sign that a run did nothing; an empty
        /// Diffgram counts too, since 0 equals 0.
        /// </summary>
        private static bool AllIgnored(Profile i_Profile)
        {
            return i_Profile.Diffgram.GetByResult(OperationResult.ResultStatus.Ignored).Count == i_Profile.Diffgram.Items.Count;
        }

        [Fact]
        public void SourceOverrides_CopiesNewItemsDeletesTheRestThenFindsThemUnchanged()
        {
            using (TempFolder temp = new TempFolder())
            {
                string source = temp.Folder("A"), destination = temp.Folder("B");
                TempFolder.Write(source, "a.txt", "a", TempFolder.OLD_TIME);
                TempFolder.Write(source, "sub/b.txt", "b", TempFolder.NEW_TIME);
                // only.txt exists only in the destination, so -o must delete it.
                TempFolder.Write(destination, "only.txt", "only", TempFolder.OLD_TIME);
                Profile profile = Load(source, destination, "-o", "P1");

                Assert.True(profile.Run());

                Assert.Equal(Profile.State.Completed, profile.ProfileState);
                // The copy keeps the source's write time, NEW_TIME, not the time of copying.
                Assert.Equal(TempFolder.NEW_TIME, File.GetLastWriteTime(Path.Combine(destination, "sub/b.txt")));
                Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "a.txt")));
                Assert.False(File.Exists(Path.Combine(destination, "only.txt")));

                // A second run over identical folders must find nothing to do: every item Ignored
                // and MadeChanges false.
                profile.Run();
                Assert.True(AllIgnored(profile));
                Assert.False(profile.MadeChanges);
            }
        }

        [Fact]
        public void BothWays_NewerCopyWinsAndMissingItemsGoToEachSide()
        {
            using (TempFolder temp = new TempFolder())
            {
                string source = temp.Folder("A"), destination = temp.Folder("B");
                // x.txt is newer in A and y.txt is newer in B, so each direction wins once; a.txt
                // and b/b.txt exist on one side only, the latter in a subfolder.
                TempFolder.Write(source, "x.txt", "new A", TempFolder.NEW_TIME);
                TempFolder.Write(destination, "x.txt", "old B", TempFolder.OLD_TIME);
                TempFolder.Write(source, "y.txt", "old A", TempFolder.OLD_TIME);
                TempFolder.Write(destination, "y.txt", "new B", TempFolder.NEW_TIME);
                TempFolder.Write(source, "a.txt", "a", TempFolder.OLD_TIME);
                TempFolder.Write(destination, "b/b.txt", "b", TempFolder.OLD_TIME);

                Assert.True(Load(source, destination, "-b", "P2").Run());

                Assert.Equal("new A", File.ReadAllText(Path.Combine(destination, "x.txt")));
                Assert.Equal("new B", File.ReadAllText(Path.Combine(source, "y.txt")));
                Assert.True(File.Exists(Path.Combine(destination, "a.txt")));
                Assert.True(File.Exists(Path.Combine(source, "b/b.txt")));
            }
        }

        [Fact]
        public void CopyOnce_DoesNotCopyAgainUntilTheHistoryIsCleaned()
        {
            using (TempFolder temp = new TempFolder())
            {
                string source = temp.Folder("A"), destination = temp.Folder("B");
                TempFolder.Write(source, "a.txt", "a", TempFolder.OLD_TIME);
                // The comma in this name checks that copy-once history still recognises the file,
                // so the second run must not bring it back either.
                TempFolder.Write(source, "b, c.txt", "b", TempFolder.OLD_TIME);
                string copied = Path.Combine(destination, "a.txt"), comma = Path.Combine(destination, "b, c.txt");
                Profile profile = Load(source, destination, "-o", "P3", "-h");

                // With -h the first run records its copies; deleting them afterwards must not make
                // the second run copy them again.
                profile.Run();
                File.Delete(copied);
                File.Delete(comma);
                profile.Run();
                Assert.False(File.Exists(copied));
                Assert.False(File.Exists(comma));
                // AreEqual treats write times 0.5 seconds apart as equal.
                Assert.True(Utilities.AreEqual(TempFolder.OLD_TIME, TempFolder.OLD_TIME.AddSeconds(0.5)));

                // Only after CleanHistory does the next run copy a.txt again.
                profile.CleanHistory();
                profile.Run();
                Assert.True(File.Exists(copied));
            }
        }

        [Fact]
        public void TestRun_ChangesNothing()
        {
            using (TempFolder temp = new TempFolder())
            {
                string source = temp.Folder("A"), destination = temp.Folder("B");
                TempFolder.Write(source, "a.txt", "a", TempFolder.OLD_TIME);
                TempFolder.Write(destination, "only.txt", "only", TempFolder.OLD_TIME);
                // -t marks a test run: every item ends Ignored, nothing is copied and nothing is
                // deleted.
                Profile profile = Load(source, destination, "-o", "P4", "-t");

                profile.Run();

                Assert.True(AllIgnored(profile));
                Assert.False(File.Exists(Path.Combine(destination, "a.txt")));
                Assert.True(File.Exists(Path.Combine(destination, "only.txt")));
            }
        }

        [Fact]
        public void BeforeHandlers_ThatReturnFalse_LeaveItemsAndRunAlone()
        {
            using (TempFolder temp = new TempFolder())
            {
                string source = temp.Folder("A"), destination = temp.Folder("B");
                TempFolder.Write(source, "a.txt", "a", TempFolder.OLD_TIME);
                TempFolder.Write(destination, "only.txt", "only", TempFolder.OLD_TIME);
                Profile profile = Load(source, destination, "-o", "P5");

                // BeforeExecute returning false makes Run return false before any item is touched.
                profile.BeforeExecute += delegate(Profile i_Profile) { return false; };
                Assert.False(profile.Run());
                Assert.True(File.Exists(Path.Combine(destination, "only.txt")));

                // A fresh profile, so the BeforeExecute handler above no longer applies.
                profile = Load(source, destination, "-o", "P5");
                // False from BeforeCopy and BeforeDelete leaves that copy and that delete undone.
                profile.BeforeCopy += delegate(IFileStore i_Store, StoreItem i_Source, StoreItem i_Destination) { return false; };
                profile.BeforeDelete += delegate(IFileStore i_Store, StoreItem i_Item) { return false; };
                profile.Run();

                Assert.False(File.Exists(Path.Combine(destination, "a.txt")));
                Assert.True(File.Exists(Path.Combine(destination, "only.txt")));
            }
        }

        [Fact]
        public void DeleteDeniedAccess_FailsTheItemAndTellsAfterDelete()
        {
            using (TempFolder temp = new TempFolder())
            {
                string destination = temp.Folder("B");
                TempFolder.Write(destination, "only.txt", "only", TempFolder.OLD_TIME);
                Profile profile = Load(temp.Folder("A"), destination, "-o", "P8");
                Exception told = null;
                // An exception from BeforeDelete fails that item and the whole profile, and the
                // same exception reaches AfterDelete.
                profile.BeforeDelete += delegate(IFileStore i_Store, StoreItem i_Item) { throw new UnauthorizedAccessException("denied"); };
                profile.AfterDelete += delegate(IFileStore i_Store, StoreItem i_Item, Exception i_Exception) { told = i_Exception; };

                profile.Run();

                Assert.Equal(Profile.State.Failed, profile.ProfileState);
                Assert.IsType<UnauthorizedAccessException>(told);
            }
        }

        [Fact]
        public void MissingSource_FailsAndRaisesOnError()
        {
            using (TempFolder temp = new TempFolder())
            {
                // The source folder does not exist: Run returns false, OnError receives the
                // profile itself, and LastException describes the problem.
                Profile profile = Load(Path.Combine(temp.Folder("A"), "missing"), temp.Folder("B"), "-o", "P6");
                Profile failed = null;
                profile.OnError += delegate(Profile i_Profile) { failed = i_Profile; };

                Assert.False(profile.Run());

                Assert.Same(profile, failed);
                Assert.Equal(Profile.State.Failed, profile.ProfileState);
                Assert.Contains("does not exist", profile.LastException.Message);
            }
        }

        [Fact]
        public void CancelBatch_StopsTheRunningProfile()
        {
            using (TempFolder temp = new TempFolder())
            {
                string source = temp.Folder("A");
                TempFolder.Write(source, "a.txt", "a", TempFolder.OLD_TIME);
                TempFolder.Write(source, "b.txt", "b", TempFolder.OLD_TIME);
                TempFolder.Write(source, "c.txt", "c", TempFolder.OLD_TIME);
                // A batch built from one text line that has no line ending.
                BatchProfile batch = new BatchProfile(source + "," + temp.Folder("B") + ",-o,P7");
                Profile profile = batch.Profiles[0];
                // Cancels from inside the first AfterCopy, so with three files at least one item
                // must still be NotStarted.
                profile.AfterCopy += delegate(IFileStore i_Store, StoreItem i_Source, StoreItem i_Destination, Exception i_Exception) { batch.CancelBatch(); };

                // Waits by polling IsRunning, the same way Program.Main does.
                batch.ExecuteAllProfilesAsync();
                while (batch.IsRunning)
                {
                    Thread.Sleep(10);
                }

                Assert.Equal(Profile.State.Canceled, profile.ProfileState);
                // NotStarted items show that the cancel stopped the remaining work instead of
                // letting it finish.
                Assert.NotEmpty(profile.Diffgram.GetByResult(OperationResult.ResultStatus.NotStarted));
            }
        }
    }
}
