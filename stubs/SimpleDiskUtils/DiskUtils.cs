// Stand-in for SimpleDiskUtils.DiskUtils (Dikra Prasetya's storage plug-in): the real free space of the drive holding Application.persistentDataPath.
using System;
using System.IO;
using UnityEngine;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        /// <summary>Free megabytes on the drive of the data folder; there is only one storage here, so the flag changes nothing.</summary>
        public static int CheckAvailableSpace(bool isExternalStorage = true)
        {
            string path = Path.GetFullPath(Application.persistentDataPath);
            long bytes = new DriveInfo(path).AvailableFreeSpace;
            return (int)Math.Min(int.MaxValue, bytes / (1024L * 1024L));
        }
    }
}
