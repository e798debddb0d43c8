/*
 * Runs the whole program and checks its start and its menus. The console start is checked for
 * panel settings, the boot screen, the first printer line and the stored boot file, including a
 * second start that leaves that file untouched. The service start is checked for starting and
 * stopping under the service host. The menu test changes the state machine file so that some lines
 * cannot be selected, then walks the selector, submenus and status screen.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VelbeVio.Tests
{
    /// <summary>Starting the program as a console program and as a service, and its menus.</summary>
    public class StartTests
    {
        [Fact]
        public void ConsoleStartStoresTheBootScreenOnceAndDrawsTheStartState()
        {
            using (ProgramRun run = new ProgramRun())
            {
                run.Start();
                // These match the defaults that the settings reader keeps when no settings file
                // exists.
                run.WaitFor("LCD backlight 60");
                run.WaitFor("LCD contrast 101");
                run.WaitForLCD("1 XRn Disc Publisher", "2 ", "3 ", "4 Inititializing...", "2 Loading states", "3 Please wait...");
                run.WaitForLCD("2 PC: " + Environment.MachineName, "4 Enter: menu");
                // With nFrom 0 the whole output is searched, since this line can come before the
                // screen lines waited for above.
                run.WaitFor("printer: 27 4 14 8 0 0 0 53", 0);
                Assert.Equal(new[] { "XRn Disc Publisher", "", "", "Inititializing..." }, File.ReadAllLines(run.File("PTXR_LCD.boot")));
                run.Stop();

                // An unchanged write time after the second start shows the boot file was left
                // alone when its screen matched.
                DateTime stored = File.GetLastWriteTimeUtc(run.File("PTXR_LCD.boot"));
                run.Start();
                run.WaitForLCD("4 Enter: menu");
                run.WaitForLog("Boot state matched");
                Assert.Equal(stored, File.GetLastWriteTimeUtc(run.File("PTXR_LCD.boot")));
            }
        }

        [Fact]
        public void ServiceStartsAndStops()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // --no-daemon keeps the process attached, so its output is captured. The test
                // reads the lock file as the process id to signal.
                run.Start("mono-service", "--no-daemon -l:VelbeVio.lock VelbeVio.exe");
                run.WaitForLCD("4 Enter: menu");
                run.WaitForLog("In OnStart");
                // Waiting for a newline makes sure the id has been written in full before it is
                // read.
                run.WaitForFile("VelbeVio.lock", "\n");
                // kill sends its default signal; the program then logs that it is stopping and
                // ends.
                Process.Start("kill", run.Read("VelbeVio.lock").Trim()).WaitForExit();
                run.WaitForLog("Stopping VelbeVio...");
                run.WaitForExit();
            }
        }

        [Fact]
        public void MenusMoveTheSelectorOpenSubMenusAndShowValues()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // The firmware version sits inside ROBOT. The job has no JOB_ID, so it counts for
                // discs but not as a job.
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(ProgramRun.sIdle + "<FW>2.07</FW>",
                    "<JOB><NAME>Done</NAME><DISCS>12</DISCS><STATISTICS><COMPLETED>5</COMPLETED></STATISTICS></JOB>",
                    ProgramRun.Cartridges(35, 65)));
                // A menu whose first and last lines are not selectable.
                run.Write("LCDStateMachine.xml", run.Read("LCDStateMachine.xml")
                    .Replace("<LCD text=\"{0}Reset Service\" arg1=\"selector\" next_state=\"ST_idle_state\" action=\"act_reset_ptp\"/>", "<LCD text=\"Service\"/>")
                    .Replace("<LCD text=\"{0}Back\" arg1=\"selector\" next_state=\"ST_system\"/>", "<LCD text=\"X: back\"/>"));
                run.Write(@"c:\PTPJobs\PTServiceSettings.xml",
                    "<SERVER_SETTINGS><LCD_SERVICE_VER>1.2.3</LCD_SERVICE_VER><PTPUBLISHER_SERVICE_VER>4.5.6</PTPUBLISHER_SERVICE_VER></SERVER_SETTINGS>");
                run.Start();
                run.WaitForLCD("4 Enter: menu");
                run.WaitForInkRedraw();
                run.Press(5);
                run.WaitForLCD("1 >Archived Jobs", "2  Cancel Jobs", "3  Maintenance", "4  System");
                // Key 2 moves the selector down one line, and key 1 moves it back up.
                run.Press(2);
                run.WaitForLCD("1  Archived Jobs", "2 >Cancel Jobs");
                run.Press(1);
                run.WaitForLCD("1 >Archived Jobs", "2  Cancel Jobs");
                run.Press(2, 2, 2, 5);
                run.WaitForLCD("1 >Versions");
                run.Press(5);
                run.WaitForLCD("1 PC: " + Environment.MachineName, "2 LCD ver: 1.2.3", "3 PTP ver: 4.5.6", "4 Robot FW: 2.07");
                // Key 6 leaves the version screen for the menu it came from.
                run.Press(6);
                run.WaitForLCD("1 >Versions");
                run.Press(2, 5);
                run.WaitForLCD("1 Service", "2 >Stop Service");
                run.Press(1, 2);
                run.WaitForLCD("3 >Start Service");
                run.Press(2, 1);
                run.WaitForLCD("2 >Stop Service");
                run.Press(6, 6);
                run.WaitForLCD("1 >Archived Jobs");
                run.Press(2, 2, 5);
                run.WaitForLCD("1 >Clean Print");
                run.Press(2, 2, 2, 5, 2, 2, 5);
                // No job has an id, which gives 0 jobs. The discs left are 12 - 5 = 7, and the ink
                // shows the cartridge fills.
                run.WaitForLCD("1 Jobs:0 Waiting:0", "2 Jobs left: 0", "3 Discs left: 7", "4 Ink C:35% K:65%");
            }
        }
    }
}
