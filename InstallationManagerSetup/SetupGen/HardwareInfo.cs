using System;
using System.IO;

namespace torneTec.SetupGen.Helpers.SystemInfo
{
    /// <summary>
    /// Information about the hardware of this computer.
    /// </summary>
    public static class HardwareInfo
    {
        /// <summary>
        /// Gets the free and total space of the drive that holds the given directory.
        /// </summary>
        /// <param name="directoryName">A directory on the drive.</param>
        /// <param name="freeBytesAvailable">Free bytes available to the current user.</param>
        /// <param name="totalNumberOfBytes">Size of the drive.</param>
        /// <param name="totalNumberOfFreeBytes">Free bytes of the drive.</param>
        /// <returns>True if the drive could be read; otherwise false and all sizes 0.</returns>
        public static bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes)
        {
            // Out parameters must be set on every path, so all sizes are zeroed first and a failed
            // read leaves them at 0.
            freeBytesAvailable = totalNumberOfBytes = totalNumberOfFreeBytes = 0;
            try
            {
                DriveInfo drive = new DriveInfo(directoryName);
                freeBytesAvailable = (ulong)drive.AvailableFreeSpace;
                totalNumberOfBytes = (ulong)drive.TotalSize;
                totalNumberOfFreeBytes = (ulong)drive.TotalFreeSpace;
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as an invalid name or a drive that is not ready, is reported
                // as false instead of being thrown.
                return false;
            }
        }
    }
}
