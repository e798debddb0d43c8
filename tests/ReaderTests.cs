/*
 * Calls the program's readers directly: robot status, running jobs, archive jobs, panel settings
 * and the trace log listener. Each test sets the current directory to a new temporary folder, and
 * Dispose restores it, so the Windows paths the readers use turn into plain file names there.
 * Because the current directory is shared by the whole process, the assembly attribute runs tests
 * one at a time. The checks trace how counts, defaults and limits come out of the files the tests
 * write.
 */
using System;
using System.Diagnostics;
using System.IO;
using VelbeVio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelbeVio.Tests
{
    /// <summary>
    /// The readers that the status and job screens rest on, run in a fresh working folder where
    /// the program's Windows paths are plain file names.
    /// </summary>
    public class ReaderTests : IDisposable
    {
        private readonly string m_sOldFolder = Environment.CurrentDirectory;
        /// <summary>
        /// Passed to every reader the tests build.
        /// </summary>
        private readonly TraceSource trace = new TraceSource("ReaderTests");

        public ReaderTests()
        {
            Environment.CurrentDirectory = ProgramRun.NewFolder();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_sOldFolder;
        }

        [Fact]
        public void RobotStatusCountsJobsDiscsAndInk()
        {
            // The second job has no JOB_ID, so only one job counts as running. Its 5 discs still
            // add to the total: 10 - 4 = 6, plus 5, gives 11.
            File.WriteAllText("status.xml", ProgramRun.Status("<SYSTEM_STATUS>Idle</SYSTEM_STATUS>",
                ProgramRun.Job(7, "First", 10, 4) + "<JOB><NAME>NoId</NAME><DISCS>5</DISCS></JOB>",
                ProgramRun.Cartridges(40, 70)));
            RobotStatus myStatus = new RobotStatus();

            Assert.True(new XML_RobotStatus("status.xml", trace).GetRobotStatusFromXML(ref myStatus));
            Assert.Equal(1u, myStatus.nNumJobsRunning);
            Assert.Equal(11u, myStatus.nDiscsRemainingTotal);
            Assert.Equal(40u, myStatus.nInkColorRemain);
            Assert.Equal(70u, myStatus.nInkBlackRemain);
            Assert.Equal("Idle", myStatus.sSystemStatus);

            // A missing file makes the read fail.
            Assert.False(new XML_RobotStatus("missing.xml", trace).GetRobotStatusFromXML(ref myStatus));
        }

        [Fact]
        public void RunningJobsListAllJobsFirstOnlyForTwoOrMore()
        {
            // Built before the file exists; each EnumRunningJobs call reads the file again.
            XML_RunningJobs myJobs = new XML_RunningJobs("status.xml", trace);
            // The job with id 5 and no name and the job with no id are both left out. The list is
            // then All Jobs, One and Two, which is the count of 3 and puts id 4 at index 2.
            File.WriteAllText("status.xml", ProgramRun.Status("", ProgramRun.Job(3, "One", 1, 0) + ProgramRun.Job(4, "Two", 1, 0)
                + "<JOB><JOB_ID>5</JOB_ID></JOB><JOB><NAME>NoId</NAME></JOB>", ""));
            myJobs.EnumRunningJobs();
            Assert.Equal(3u, myJobs.RunningJobsCount());
            Assert.Equal("* All Jobs *", ((JobInfo)myJobs.RunningJobList()[0]).sFileName);
            Assert.Equal(4u, ((JobInfo)myJobs.RunningJobList()[2]).nJobID);

            // With only one listed job, no All Jobs entry comes first.
            File.WriteAllText("status.xml", ProgramRun.Status("", ProgramRun.Job(3, "One", 1, 0) + "<JOB><NAME>NoId</NAME></JOB>", ""));
            myJobs.EnumRunningJobs();
            Assert.Equal(1u, myJobs.RunningJobsCount());
            Assert.Equal("One", ((JobInfo)myJobs.RunningJobList()[0]).sFileName);
        }

        [Fact]
        public void ArchiveJobCopiesDefaultToOneAndStopAt999()
        {
            // Files go under "./c:\PTPJobs\SharedJobs". A count of 0 means no COPIES element and
            // reads as 1, and 5000 is held to 999.
            ProgramRun.WriteArchiveJobs(".", "a", 3, "b", 0, "c", 5000);
            ArchiveJobs myJobs = new ArchiveJobs(trace);
            myJobs.EnumArchiveJobs();

            Assert.Equal(3u, myJobs.ArchiveJobCount());
            foreach (JobInfo myJob in myJobs.ArchiveJobList())
            {
                uint nExpected = myJob.sFileName.EndsWith("a.ptpt") ? 3u : myJob.sFileName.EndsWith("b.ptpt") ? 1u : 999u;
                Assert.Equal(nExpected, myJob.nCopies);
            }
        }

        [Fact]
        public void LCDSettingsKeepDefaultsUnlessTheFileGivesValues()
        {
            // Given an empty name and no settings file, the read fails and the built-in defaults
            // stay.
            XML_LCDSettings mySettings = new XML_LCDSettings("", trace);
            Assert.False(mySettings.GetLCDXMLSettings());
            Assert.Equal(101u, mySettings.nContrastDefault);
            Assert.Equal(300u, mySettings.nBacklightDimTimeout);
            Assert.Equal("XRn Disc Publisher", mySettings.sPowerUp_Line1);

            // The same reader, still given an empty name, now reads LCDSettings.xml from the
            // working folder. The value "x" does not parse, so the cover-open timeout keeps its
            // default of 60, and missing elements such as PowerUp_Line4 keep theirs.
            File.WriteAllText("LCDSettings.xml", "<LCD_SETTINGS><Contrast_Default>90</Contrast_Default>"
                + "<CoverOpen_Timeout>x</CoverOpen_Timeout><BOOT_STATE><PowerUp_Line1>Hello</PowerUp_Line1></BOOT_STATE></LCD_SETTINGS>");
            Assert.True(mySettings.GetLCDXMLSettings());
            Assert.Equal(90u, mySettings.nContrastDefault);
            Assert.Equal(60u, mySettings.nCoverOpenTimeout);
            Assert.Equal("Hello", mySettings.sPowerUp_Line1);
            Assert.Equal("Inititializing...", mySettings.sPowerUp_Line4);
        }

        [Fact]
        public void TraceLogIsEmptiedOncePast1024KB()
        {
            string sLog = Path.GetFullPath("trace.log");
            // The file is 1,049,599 bytes, one byte under 1025 × 1024. The first line is appended
            // to it.
            File.WriteAllBytes(sLog, new byte[1024 * 1025 - 1]);
            MyTraceListener myListener = new MyTraceListener(sLog);
            myListener.WriteLine("kept");
            myListener.Close();
            Assert.Equal(1024 * 1025 - 1 + "kept".Length + Environment.NewLine.Length, new FileInfo(sLog).Length);

            // "kept", the newline and this "x" take the file past 1025 × 1024 bytes, so the next
            // line replaces the whole contents.
            File.AppendAllText(sLog, "x");
            myListener.WriteLine("after");
            myListener.Close();
            Assert.Equal("after" + Environment.NewLine, File.ReadAllText(sLog));

            // A log folder that is missing leaves the log unwritten, and the trace goes on.
            new MyTraceListener(Path.GetFullPath("missing/trace.log")).WriteLine("first");
        }
    }
}
