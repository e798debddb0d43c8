using System;
using System.IO;

namespace VelbeVio.Tests
{
    /// <summary>
    /// Fresh working folders and the input files that the program reads under their Windows names.
    /// </summary>
    public class ProgramRun
    {
        public const string sSharedJobs = @"c:\PTPJobs\SharedJobs";

        public static string NewFolder()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "VelbeVio_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        public static string Status(string sRobot, string sJobs, string sCartridges)
        {
            return "<PTRECORD_STATUS><ROBOTS><ROBOT>" + sRobot + "<JOBS>" + sJobs + "</JOBS><CARTRIDGES>"
                + sCartridges + "</CARTRIDGES></ROBOT></ROBOTS></PTRECORD_STATUS>";
        }

        public static string Job(uint nJobID, string sName, uint nDiscs, uint nCompleted)
        {
            return String.Format("<JOB><JOB_ID>{0}</JOB_ID><NAME>{1}</NAME><DISCS>{2}</DISCS>"
                + "<STATISTICS><COMPLETED>{3}</COMPLETED></STATISTICS></JOB>", nJobID, sName, nDiscs, nCompleted);
        }

        public static string Cartridges(uint nColor, uint nBlack)
        {
            return String.Format("<CARTRIDGE><TYPE>Color</TYPE><FILL>{0}</FILL></CARTRIDGE>"
                + "<CARTRIDGE><TYPE>Black</TYPE><FILL>{1}</FILL></CARTRIDGE>", nColor, nBlack);
        }

        /// <summary>Writes name/copies pairs as job files; a count of 0 leaves COPIES out.</summary>
        public static void WriteArchiveJobs(string sFolder, params object[] nameCopies)
        {
            string sJobs = Path.Combine(sFolder, sSharedJobs);
            Directory.CreateDirectory(sJobs);
            for (int i = 0; i < nameCopies.Length; i += 2)
            {
                string sCopies = ((int)nameCopies[i + 1] == 0) ? "" : "<COPIES>" + nameCopies[i + 1] + "</COPIES>";
                File.WriteAllText(Path.Combine(sJobs, nameCopies[i] + ".ptpt"),
                    "<PTJOB><JOB_PROPERTIES><JOB_NAME>" + nameCopies[i] + "</JOB_NAME>" + sCopies + "</JOB_PROPERTIES></PTJOB>");
            }
        }
    }
}
