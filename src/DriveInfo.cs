/*
 * Holds a drive's name, firmware string and numeric ID, all starting empty or zero.
 */
using System.IO;


namespace VelbeVio
{
    public class DriveInfo
    {
        public string sName;
        public string sFirmware;
        public uint nDriveID;

        public DriveInfo()
        {
            sName = "";
            sFirmware = "";
            nDriveID = 0;
        }
    }
}
