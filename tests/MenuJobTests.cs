/*
 * Drives the running program through its panel menus and checks the jobs those menus start. These
 * are starting an archived job with a chosen copy count, writing cancel messages for running jobs,
 * sending maintenance commands to the printer, refusing maintenance when it is not allowed, and
 * restart or shutdown through the command interpreter. Each test writes the status file it needs,
 * presses keys, and then waits for panel lines, printed printer lines or files in the client
 * folder. Most tests begin from StartAtMainMenu, which leaves the selector on the first main-menu
 * entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace VelbeVio.Tests
{
    /// <summary>
    /// The jobs started from the panel: archived jobs, cancelling jobs, printer maintenance and
    /// the PC's restart and shutdown.
    /// </summary>
    public class MenuJobTests
    {
        /// <summary>
        /// The panel's first line while the selector is on the first main-menu entry. Waiting for
        /// it shows that the program is back at the main menu.
        /// </summary>
        private const string sMainMenu = "LCD line 1: >Archived Jobs";

        /// <summary>
        /// Starts the program idle, with no jobs and both cartridges at 50. It waits for the start
        /// screen and for the ink redraw, so that the key 5 that opens the main menu cannot race
        /// that redraw.
        /// </summary>
        private static ProgramRun StartAtMainMenu()
        {
            ProgramRun run = new ProgramRun();
            run.Write(ProgramRun.sStatusFile, ProgramRun.Status(ProgramRun.sIdle, "", ProgramRun.Cartridges(50, 50)));
            run.Start();
            run.WaitForLCD("4 Enter: menu");
            run.WaitForInkRedraw();
            run.Press(5);
            run.WaitFor(sMainMenu);
            return run;
        }

        [Fact]
        public void ArchivedJobsArePagedAndStartedWithTheirCopyCount()
        {
            // The count each job should show. job2 is written with a count of 0 and so has no
            // COPIES element, and it is expected to show 1.
            Dictionary<string, int> copies = new Dictionary<string, int> { { "job1", 3 }, { "job2", 1 }, { "job3", 1 }, { "job4", 1 }, { "job5", 1 } };
            using (ProgramRun run = StartAtMainMenu())
            {
                // The jobs are written after the program has started, so the list comes from
                // reading the folder when the menu entry is opened.
                ProgramRun.WriteArchiveJobs(run.sFolder, "job1", 3, "job2", 0, "job3", 1, "job4", 1, "job5", 1);
                run.Press(5);
                run.Until(() => Enumerable.Range(1, 4).All(n => run.Screen(n).Length == 5 && copies.ContainsKey(run.Screen(n).Substring(1))), "page 1");
                Assert.StartsWith(">", run.Screen(1));
                string sLast = copies.Keys.Except(Enumerable.Range(1, 4).Select(n => run.Screen(n).Substring(1))).Single();

                run.Press(2, 2, 2, 2);
                run.WaitForLCD("1 >" + sLast, "2 ", "3 ", "4 ");
                run.Press(5);
                int nCopies = copies[sLast];
                run.WaitForLCD("1 " + sLast, "2 Copies: " + nCopies);
                // Key 1 raises the shown count by one.
                run.Press(1);
                run.WaitForLCD("2 Copies: " + (nCopies + 1));
                // Pressing 2 one more time than the raised count steps down through 1 and wraps to
                // 50. For job1 the count goes 4, then 3, 2, 1, 50.
                run.Press(Enumerable.Repeat(2, nCopies + 1).ToArray());
                run.WaitForLCD("2 Copies: 1", "2 Copies: 50");
                run.Press(5);
                // The started job is written into the client folder under the archive job's name,
                // with ARCHIVED_JOB set and the chosen count.
                string sJob = ProgramRun.sClientFolder + sLast + ".ptpt";
                run.WaitForFile(sJob, "<COPIES>50</COPIES>");
                Assert.Contains("<ARCHIVED_JOB>True</ARCHIVED_JOB>", run.Read(sJob));
                Assert.Contains(sLast + ".ptpt</JOB_NAME>", run.Read(sJob));

                run.WaitFor(sMainMenu);
                // Opening the same job again shows its stored count, not the 50 chosen last time.
                // Because the first file is still there, the second file gets "(1)" added to its
                // name.
                run.Press(5, 5);
                run.WaitForLCD("2 Copies: " + nCopies);
                run.Press(5);
                run.WaitForFile(ProgramRun.sClientFolder + sLast + "(1).ptpt", "<COPIES>" + nCopies + "</COPIES>");

                // With the shared jobs folder emptied, opening Archived Jobs shows the empty
                // message instead of a list.
                foreach (string sFile in Directory.GetFiles(run.File(ProgramRun.sSharedJobs)))
                {
                    File.Delete(sFile);
                }
                run.WaitFor(sMainMenu);
                run.Press(5);
                run.WaitForLCD("1 No archived jobs");
            }
        }

        [Fact]
        public void CancelWritesAMessageForTheChosenJobOrForAll()
        {
            // Two running jobs make the list open with an "* All Jobs *" entry ahead of them.
            string sJobs = ProgramRun.Job(11, "Alpha", 5, 1) + ProgramRun.Job(12, "Beta", 5, 0);
            using (ProgramRun run = new ProgramRun())
            {
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(ProgramRun.sIdle, sJobs, ""));
                run.Start();
                run.WaitForLCD("1 >Jobs running: 2");
                run.Press(5);
                run.WaitForLCD("1 >* All Jobs *", "2  Alpha", "3  Beta", "4 ");
                // Key 2 moves from All Jobs to Alpha, and key 5 asks to cancel it.
                run.Press(2, 5);
                run.WaitForLCD("1 Cancel job?", "2 Alpha");
                run.Press(5);
                string sAlpha = ProgramRun.sClientFolder + "Alpha.ptmsg";
                run.WaitForFile(sAlpha, "<PARAM_NUM>11</PARAM_NUM>");
                // Newlines and spaces are removed so that the check holds however the message file
                // is laid out.
                Assert.Contains("<MESSAGE><TYPE>0</TYPE><CLIENT>LCD</CLIENT>", run.Read(sAlpha).Replace("\n", "").Replace(" ", ""));
                Assert.False(File.Exists(run.File(ProgramRun.sClientFolder + "Beta.ptmsg")));
                run.WaitForLCD("1 Job cancelled");

                // Alpha's message is deleted, so the wait below can only be met by the file that
                // the All Jobs cancel writes.
                File.Delete(run.File(sAlpha));
                run.Press(5);
                run.WaitForLCD("1 >Jobs running: 2");
                // The first 5 opens the list on All Jobs and the second asks to cancel it. The
                // confirming 5 then writes one message per job, each holding that job's id.
                run.Press(5, 5);
                run.WaitForLCD("2 * All Jobs *");
                run.Press(5);
                run.WaitForFile(sAlpha, "<PARAM_NUM>11</PARAM_NUM>");
                run.WaitForFile(ProgramRun.sClientFolder + "Beta.ptmsg", "<PARAM_NUM>12</PARAM_NUM>");

                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(ProgramRun.sIdle, "", ""));
                run.WaitFor(sMainMenu);
                // With no jobs running, 5 on Cancel Jobs leaves the main menu in place, so the
                // next 2 moves the selector on to Maintenance.
                run.Press(2, 5, 2);
                run.WaitForLCD("2  Cancel Jobs", "3 >Maintenance");
            }
        }

        [Fact]
        public void MaintenanceActionsSendTheirPrinterCommands()
        {
            using (ProgramRun run = StartAtMainMenu())
            {
                // Each action enters Maintenance with 2, 2, 5 and then presses its own keys. Every
                // expected line, and then the main menu, is searched for from the mark taken
                // before the keys, so output from earlier actions does not count.
                Action<int[], string[]> act = (keys, expected) =>
                {
                    int nMark = run.Mark();
                    run.Press(new[] { 2, 2, 5 }.Concat(keys).ToArray());
                    foreach (string sLine in expected.Concat(new[] { sMainMenu }))
                    {
                        run.WaitFor(sLine, nMark);
                    }
                };
                act(new[] { 2, 5 }, new[] { "printer: 27 4 10 0 0 0 0 41" });
                act(new[] { 2, 2, 5, 5 }, new[] { "printer: 27 4 149 0 0 0 0 180" });
                act(new[] { 2, 2, 5, 2, 5 }, new[] { "printer: 27 4 2 1 0 0 0 34", "printer: 27 4 2 2 0 0 0 35" });
                act(new[] { 2, 2, 5, 2, 2, 5 }, new[] { "printer: 27 4 2 1 0 0 0 34" });
                act(new[] { 2, 2, 5, 2, 2, 2, 5 }, new[] { "printer: 27 4 2 2 0 0 0 35" });
                act(new[] { 2, 2, 2, 5, 5 }, new[] { "printer: 27 4 156 0 0 0 0 187", "printer: 27 4 2 1 0 0 0 34", "printer: 27 4 2 2 0 0 0 35" });
                act(new[] { 2, 2, 2, 5, 2, 5 }, new[] { "printer: 27 4 9 0 0 0 0 40" });
                // Key 5 on the first Maintenance entry, which the menu test shows is Clean Print,
                // sends no printer line. It copies the clean job into the client folder instead.
                act(new[] { 5 }, new string[0]);
                run.WaitForFile(ProgramRun.sClientFolder + "CleanJob.ptpt", "<JOB_NAME>CleanJob</JOB_NAME>");

                // A printer that stays busy through the whole wait gets no motion command.
                run.Write("winspool.status", "B");
                // winspool.status now reports B for every status query the program makes.
                int nBusy = run.Mark();
                // These are the same keys as the action above that prints the 149 line.
                run.Press(2, 2, 5, 2, 2, 5, 5);
                // Each WaitFor searches after the last line matched, so the loop needs 31 separate
                // reports of B before going on.
                for (int i = 0; i < 31; i++)
                {
                    run.WaitFor("printer status: B");
                }
                // Once the next action's line has appeared, the busy action's command is checked
                // to be absent from everything printed since nBusy.
                act(new[] { 2, 2, 2, 5, 2, 5 }, new[] { "printer: 27 4 9 0 0 0 0 40" });
                Assert.DoesNotContain("printer: 27 4 149 0 0 0 0 180", run.Printed(nBusy));
            }
        }

        [Fact]
        public void MaintenanceIsRefusedWhileJobsRunOrWithAnEmptyCartridge()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // One job is running. The wait below lets the printer line printed at startup pass
                // before the mark is taken.
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(ProgramRun.sIdle, ProgramRun.Job(1, "Busy", 5, 0), ProgramRun.Cartridges(50, 50)));
                run.Start();
                run.WaitFor("printer: 27 4 14 8 0 0 0 53");
                int nMark = run.Mark();
                // These are the key sequences used above for Clean Print and for two printer
                // actions, each pressed from the running-jobs screen. Each is refused with a
                // message, and 5 dismisses it.
                foreach (int[] keys in new[] { new[] { 5 }, new[] { 2, 5 }, new[] { 2, 2, 5, 5 } })
                {
                    run.WaitForLCD("1 >Jobs running: 1");
                    run.Press(new[] { 2, 2, 5 }.Concat(keys).ToArray());
                    run.WaitForLCD("1 Not allowed while");
                    run.Press(5);
                }
                run.WaitForLCD("1 >Jobs running: 1");
                Assert.DoesNotContain(run.Printed(nMark), s => s.StartsWith("printer:"));
                Assert.False(File.Exists(run.File(ProgramRun.sClientFolder + "CleanJob.ptpt")));

                // Now no job is running, but the color cartridge is at 0, so Clean Print is
                // refused with its own message and copies no job.
                run.Write(ProgramRun.sStatusFile, ProgramRun.Status(ProgramRun.sIdle, "", ProgramRun.Cartridges(0, 50)));
                run.WaitFor(sMainMenu);
                run.Press(2, 2, 5, 5);
                run.WaitForLCD("1 Clean print needs");
                Assert.False(File.Exists(run.File(ProgramRun.sClientFolder + "CleanJob.ptpt")));
            }
        }

        [Theory]
        [InlineData(2, "/c shutdown -r -t 10")]
        [InlineData(3, "/c shutdown -s -t 10")]
        public void RestartAndShutdownGoThroughTheCommandInterpreter(int nLine, string sCommand)
        {
            using (ProgramRun run = StartAtMainMenu())
            {
                run.Press(2, 2, 2, 5);
                run.WaitForLCD("1 >Versions");
                // Two or three presses of 2 move past Versions and the entry after it. The test
                // then expects the command line to appear in CMD.exe.log in the run folder.
                run.Press(Enumerable.Repeat(2, nLine).Concat(new[] { 5 }).ToArray());
                run.WaitForFile("CMD.exe.log", sCommand);
            }
        }
    }
}
