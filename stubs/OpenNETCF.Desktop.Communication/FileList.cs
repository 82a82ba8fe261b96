// Stand-in for the ActiveSync RAPI library OpenNETCF.Desktop.Communication:
// a folder of this machine (RAPI_DEVICE_ROOT) plays the Windows CE device.
using System.Collections.Generic;

namespace OpenNETCF.Desktop.Communication
{
    /// <summary>
    /// The files and folders that EnumFiles found.
    /// </summary>
    public class FileList : List<FileInformation>
    {
    }
}
