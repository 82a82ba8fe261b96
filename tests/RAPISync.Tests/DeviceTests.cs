/*
 * Runs profiles with a cefile: end, pointing RAPI_DEVICE_ROOT at a temp folder so that device
 * paths map into it: once with -o from the PC to the device, and once with -b between the device
 * and the PC.
 */
using System;
using System.IO;
using belravo.Mobile.RAPISync.Core;
using Xunit;

namespace belravo.Mobile.RAPISync.Tests
{
    /// <summary>
    /// Profiles with a device folder (cefile:) at either end; a temp folder plays the device.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void LocalFolderToDevice_SourceOverrides()
        {
            using (TempFolder temp = new TempFolder())
            {
                string device = temp.Folder("device");
                // RAPI reads this variable on every path mapping and presence check, so it must be
                // set before Run; it stays set for the rest of the process.
                Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", device);
                string source = temp.Folder("A");
                TempFolder.Write(source, "sub/a.txt", "a", TempFolder.NEW_TIME);
                // This folder is under Out but not in the source, so -o must remove the whole old
                // folder.
                TempFolder.Write(device, "Out/old/old.txt", "old", TempFolder.OLD_TIME);

                // cefile:/Out maps to device/Out, because MapPath splits the device path on both
                // '\' and '/'.
                Profile profile = BatchProfile.LoadProfile(new string[] { source, "cefile:/Out", "-o", "P8" });
                Assert.True(profile.Run());

                Assert.Equal(Profile.State.Completed, profile.ProfileState);
                Assert.Equal(TempFolder.NEW_TIME, File.GetLastWriteTime(Path.Combine(device, "Out/sub/a.txt")));
                Assert.False(Directory.Exists(Path.Combine(device, "Out/old")));
            }
        }

        [Fact]
        public void DeviceToLocalFolder_BothWays()
        {
            using (TempFolder temp = new TempFolder())
            {
                string device = temp.Folder("device");
                Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", device);
                string local = temp.Folder("L");
                // Cases: a device-only file in a subfolder, n.txt newer on the device than on the
                // PC, and a PC-only file.
                TempFolder.Write(device, "Docs/s/a.txt", "device only", TempFolder.OLD_TIME);
                TempFolder.Write(device, "Docs/n.txt", "new on device", TempFolder.NEW_TIME);
                TempFolder.Write(local, "n.txt", "old on PC", TempFolder.OLD_TIME);
                TempFolder.Write(local, "pc.txt", "PC only", TempFolder.OLD_TIME);

                Profile profile = BatchProfile.LoadProfile(new string[] { "cefile:/Docs", local, "-b", "P9" });
                Assert.True(profile.Run());

                Assert.Equal(Profile.State.Completed, profile.ProfileState);
                Assert.Equal("device only", File.ReadAllText(Path.Combine(local, "s/a.txt")));
                Assert.Equal("new on device", File.ReadAllText(Path.Combine(local, "n.txt")));
                // The newer copy's write time comes along with its content.
                Assert.Equal(TempFolder.NEW_TIME, File.GetLastWriteTime(Path.Combine(local, "n.txt")));
                // The PC-only file lands under the device's Docs folder.
                Assert.Equal("PC only", File.ReadAllText(Path.Combine(device, "Docs/pc.txt")));
            }
        }
    }
}
