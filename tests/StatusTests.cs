/*
 * Checks what the program shows by itself as the status file changes: running jobs, robot errors,
 * a missing system status, idle dimming and the crash report after an unhandled exception. Each
 * test starts from StartWithStatus, which can write panel settings first. Tests then write new
 * status files and wait for the screens and printer lines that follow. Marks taken before a change
 * make sure the lines seen came after it.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace VelbeVio.Tests
{
    /// <summary>
    /// What the status monitor does by itself as the status file changes, idle dimming, and the
    /// crash report.
    /// </summary>
    public class StatusTests
    {
        /// <summary>
        /// Settings are written before Start so that they are read at startup. The status has no
        /// cartridges.
        /// </summary>
        private static ProgramRun StartWithStatus(string sRobot, string sJobs, string sSettings = null)
        {
            ProgramRun run = new ProgramRun();
            if (sSettings != null)
            {
                run.Write("LCDSettings.xml", "<LCD_SETTINGS>" + sSettings + "</LCD_SETTINGS>");
            }
            run.Write(ProgramRun.sStatusFile, ProgramRun.Status(sRobot, sJobs, ""));
            run.Start();
            return run;
        }

        private static string Error(uint nError)
        {
            // System state 2 with an error number.
            return "<SYSTEM_STATUS>Error</SYSTEM_STATUS><SYSTEM_STATE>2</SYSTEM_STATE><SYSTEM_ERROR>" + nError + "</SYSTEM_ERROR>";
        }

        [Fact]
        public void RunningJobsAreShownRedrawnAndLeftWhenDone()
        {
            using (ProgramRun run = StartWithStatus(ProgramRun.sIdle, ProgramRun.Job(5, "Disc", 10, 2)))
            {
                // 10 discs with 2 completed shows 8 left; after 6 are completed it shows 4.
                run.WaitForLCD("1 >Jobs running: 1", "2  Discs left: 8");
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(ProgramRun.sIdle, ProgramRun.Job(5, "Disc", 10, 6), ""));
                run.WaitForLCD("2  Discs left: 4");
                // Once no job is left, the program returns to the main menu.
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(ProgramRun.sIdle, "", ""));
                run.WaitForLCD("1 >Archived Jobs");
            }
        }

        [Fact]
        public void RobotErrorsShowTheirScreensAndTheScreenBeforeReturns()
        {
            using (ProgramRun run = StartWithStatus(ProgramRun.sIdle, "", "<CoverOpen_Timeout>4</CoverOpen_Timeout>"))
            {
                run.WaitForLCD("4 Enter: menu");
                // The mark shows that the printer line below follows the error.
                int nMark = run.Mark();
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(Error(1), "", ""));
                run.WaitForLCD("2 Tray movement error");
                run.WaitFor("printer: 27 4 9 0 0 0 0 40", nMark);

                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(Error(99), "", ""));
                // A number with no known screen shows the unknown-error screen with the number.
                run.WaitForLCD("2 Unknown error", "3 Error number: 99");

                // With bin selection enabled, types 1 and 3 are shown as DVD-R and BD-R on the
                // empty-bins screen.
                run.Write(@"c:\PTPJobs\PTAdminSettings.xml", "<PTP_ADMIN><SETTINGS_PAGE><BIN_SELECTION><ENABLED>True</ENABLED>"
                    + "<LEFTBIN_TYPE>1</LEFTBIN_TYPE><RIGHTBIN_TYPE>3</RIGHTBIN_TYPE></BIN_SELECTION></SETTINGS_PAGE></PTP_ADMIN>");
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(Error(3), "", ""));
                run.WaitForLCD("1 Input bins empty", "2 Left: DVD-R", "3 Right: BD-R");

                // Back to idle, the start screen that was shown before the errors returns.
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(ProgramRun.sIdle, "", ""));
                run.WaitForLCD("1 XRn Disc Publisher", "4 Enter: menu");

                // CoverOpen_Timeout is set to 4, so the cover-open screen comes no sooner than 4
                // seconds after this status is written.
                Stopwatch sinceOpened = Stopwatch.StartNew();
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(Error(15), ProgramRun.Job(5, "Disc", 10, 2), ""));
                run.WaitForLCD("1 Cover open");
                Assert.True(sinceOpened.Elapsed.TotalSeconds >= 4);
            }
        }

        [Fact]
        public void NoRobotStatusIsShown()
        {
            // The robot has a state but no SYSTEM_STATUS.
            using (ProgramRun run = StartWithStatus("<SYSTEM_STATE>0</SYSTEM_STATE>", ""))
            {
                run.WaitForLCD("1 No robot status");
            }
        }

        [Fact]
        public void IdlePanelIsDimmedUntilAButtonIsPressed()
        {
            // A dim timeout of 0 dims the panel at once. Backlight 0 and contrast 119 are searched
            // for from the start of output, since they can come before the start screen.
            using (ProgramRun run = StartWithStatus(ProgramRun.sIdle, "", "<Backlight_Dim_Timeout>0</Backlight_Dim_Timeout>"))
            {
                run.WaitForLCD("4 Enter: menu");
                run.WaitFor("LCD backlight 0", 0);
                run.WaitFor("LCD contrast 119", 0);
                int nMark = run.Mark();
                run.Press(5);
                // A key press restores the default backlight and contrast.
                run.WaitFor("LCD backlight 60", nMark);
                run.WaitFor("LCD contrast 101", nMark);
            }
        }

        [Fact]
        public void UnhandledExceptionWritesACrashReportAndEnds()
        {
            using (ProgramRun run = StartWithStatus(ProgramRun.sIdle, ""))
            {
                run.WaitForLCD("4 Enter: menu");
                // This opens the main menu and then Archived Jobs. No shared jobs folder was
                // written, so reading it raises the exception that ends the program.
                run.Press(5, 5);
                run.WaitForExit();
                // The pattern is one file name in which the wildcard stands for the part after
                // LCDCrash_.
                string sReport = Directory.GetFiles(run.sFolder, @"c:\PTPJobs\Log\LCDCrash_*\CrashReport.txt").Single();
                Assert.Contains("DirectoryNotFoundException", File.ReadAllText(sReport));
                // The crash folder also holds a copy of the status file, equal to the one the test
                // wrote.
                Assert.Equal(run.Read(ProgramRun.sStatusFile), File.ReadAllText(sReport.Replace("CrashReport.txt", "PTP_Status.xml")));
            }
        }
    }
}
