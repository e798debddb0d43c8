/*
 * Starts the program as a child process in a new temporary folder, sends key numbers to its
 * standard input and collects every line it prints on standard output and error. The program's
 * files are named by Windows paths, which File joins onto the run folder as single names, since a
 * backslash is an ordinary character where these runs take place (PATH is joined with ':'). Waits
 * poll every 50 ms for up to 40 seconds. WaitFor keeps a cursor so that successive waits match
 * lines in the order printed, while Mark and Printed let a test look only at output after a point.
 * Lines of the form "LCD line N: text" also update a copy of the panel that Screen reads. The
 * static helpers build the status XML and archive job files that tests feed in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit.Sdk;

namespace VelbeVio.Tests
{
    /// <summary>
    /// Runs VelbeVio.exe with the stand-ins, as a user does, in a fresh folder that holds the
    /// program and its input files under their Windows names: presses buttons on the panel
    /// stand-in's standard input and waits, with a time limit, for the lines it prints.
    /// </summary>
    public class ProgramRun : IDisposable
    {
        /// <summary>
        /// Windows paths that File turns into single file names inside the run folder.
        /// </summary>
        public const string sSharedJobs = @"c:\PTPJobs\SharedJobs";
        public const string sStatusFile = @"c:\PTPJobs\Status\PTP_Status.xml";
        public const string sLogFile = @"c:\PTPJobs\Log\PTI_LCD.log";
        public const string sClientFolder = @"c:\PTPJobs\Clients\LCD\";
        /// <summary>
        /// The robot part of an idle status, passed to Status as sRobot.
        /// </summary>
        public const string sIdle = "<SYSTEM_STATUS>Idle</SYSTEM_STATUS><SYSTEM_STATE>0</SYSTEM_STATE>";

        public readonly string sFolder = NewFolder();
        /// <summary>
        /// Every printed line. Output arrives on other threads, so this list's lock also guards
        /// m_Screen and m_nNext.
        /// </summary>
        private readonly List<string> m_Output = new List<string>();
        private readonly string[] m_Screen = { "", "", "", "", "" };
        private Process m_Process;
        /// <summary>
        /// Where the next WaitFor given no nFrom starts its search in m_Output.
        /// </summary>
        private int m_nNext;

        public ProgramRun()
        {
            foreach (string sFile in new[] { "VelbeVio.exe", "VelbeVio.exe.config", "LCDStateMachine.xml", "CleanJob.ptpt",
                "PTXR_LCD.dll", "winspool.Drv", "CMD.exe" })
            {
                // Each program file is copied from the test output folder into the run folder.
                System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sFile), File(sFile));
            }
            // The clean job where the program's installation keeps it.
            System.IO.File.Copy(File("CleanJob.ptpt"), File(@"c:\Program Files\Torlafen Technology\VelbeVio\CleanJob.ptpt"));
        }

        /// <summary>
        /// The tests rely on sName not being rooted where they run. A Windows path such as
        /// c:\PTPJobs\... is then one name inside sFolder.
        /// </summary>
        public string File(string sName)
        {
            return Path.Combine(sFolder, sName);
        }

        public void Write(string sName, string sText)
        {
            System.IO.File.WriteAllText(File(sName), sText);
        }

        public string Read(string sName)
        {
            // FileShare.ReadWrite lets the test read a file that the program still holds open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(File(sName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A second Start in the same run begins with empty output and a reset cursor, so waits
        /// only see the new process.
        /// </summary>
        public void Start(string sCommand = "mono", string sArguments = "VelbeVio.exe -app")
        {
            ProcessStartInfo info = new ProcessStartInfo(sCommand, sArguments);
            info.WorkingDirectory = sFolder;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // Puts the run folder first on PATH, so CMD.exe copied there is found before any
            // other.
            info.EnvironmentVariables["PATH"] = sFolder + ":" + Environment.GetEnvironmentVariable("PATH");
            lock (m_Output)
            {
                m_Output.Clear();
                m_nNext = 0;
            }
            m_Process = new Process();
            m_Process.StartInfo = info;
            m_Process.OutputDataReceived += OnOutput;
            // Standard error goes to the same list, so error lines can be waited for too.
            m_Process.ErrorDataReceived += OnOutput;
            m_Process.Start();
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();
        }

        private void OnOutput(object sender, DataReceivedEventArgs e)
        {
            lock (m_Output)
            {
                // A null Data marks the end of a stream and is not stored.
                if (e.Data != null)
                {
                    m_Output.Add(e.Data);
                    if (e.Data.StartsWith("LCD line ") && e.Data.Length > 11)
                    {
                        m_Screen[e.Data[9] - '0'] = e.Data.Substring(12);
                    }
                }
            }
        }

        public void Press(params int[] buttons)
        {
            foreach (int nButton in buttons)
            {
                // Each button is written as its own line, with one Flush after all of them.
                m_Process.StandardInput.WriteLine(nButton);
            }
            m_Process.StandardInput.Flush();
        }

        /// <summary>How many lines the program has printed so far: a place to wait from.</summary>
        public int Mark()
        {
            lock (m_Output)
            {
                return m_Output.Count;
            }
        }

        /// <summary>
        /// Waits for a printed line equal to sLine, after the last line waited for or from nFrom.
        /// </summary>
        public void WaitFor(string sLine, int nFrom = -1)
        {
            Until(() =>
            {
                lock (m_Output)
                {
                    // Without nFrom the search starts at the cursor. A match moves the cursor past
                    // it even when nFrom is given, so the same line printed twice needs two waits.
                    int nAt = m_Output.FindIndex(nFrom < 0 ? m_nNext : nFrom, s => s == sLine);
                    if (nAt >= 0)
                    {
                        m_nNext = nAt + 1;
                    }
                    return nAt >= 0;
                }
            }, "the line '" + sLine + "'");
        }

        /// <summary>Waits for the given panel lines, in order.</summary>
        public void WaitForLCD(params string[] lines)
        {
            foreach (string sLine in lines)
            {
                int nLine = sLine[0] - '0';
                WaitFor("LCD line " + nLine + ": " + sLine.Substring(2));
            }
        }

        /// <summary>What the panel shows on line nLine now.</summary>
        public string Screen(int nLine)
        {
            lock (m_Output)
            {
                return m_Screen[nLine];
            }
        }

        public string[] Printed(int nFrom)
        {
            lock (m_Output)
            {
                // Returns a copy, so the caller can use it without holding the lock.
                return m_Output.Skip(nFrom).ToArray();
            }
        }

        /// <summary>Waits for the file to exist and to hold a match of the pattern.</summary>
        public void WaitForFile(string sName, string sPattern = "")
        {
            // The default empty pattern matches any text, so it then only waits for the file to
            // exist.
            Until(() => System.IO.File.Exists(File(sName)) && Regex.IsMatch(Read(sName), sPattern), sName + " holding '" + sPattern + "'");
        }

        public void WaitForLog(string sPattern)
        {
            WaitForFile(sLogFile, sPattern);
        }

        /// <summary>
        /// Waits until the first status poll has redrawn the screen for the new ink levels, so that
        /// no key races that redraw.
        /// </summary>
        public void WaitForInkRedraw()
        {
            // "." does not match a newline, so the two phrases must be on lines that follow one
            // another directly.
            WaitForLog("ink changed.*\n.*State updated");
        }

        public void WaitForExit()
        {
            Until(() => m_Process.HasExited, "the program to end");
        }

        public void Until(Func<bool> fDone, string sWhat)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // fDone is checked before any sleep, so a condition that already holds returns at
            // once.
            while (!fDone())
            {
                if (watch.Elapsed.TotalSeconds > 40)
                {
                    // The failure message carries everything printed since Start, to show where
                    // the program stopped.
                    throw new XunitException("Waited in vain for " + sWhat + ". The program printed:\n" + string.Join("\n", Printed(0)));
                }
                Thread.Sleep(50);
            }
        }

        public void Stop()
        {
            if (m_Process != null && !m_Process.HasExited)
            {
                // Waiting after Kill lets Dispose delete the folder once the process has ended.
                m_Process.Kill();
                m_Process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            try
            {
                // An IOException while deleting is swallowed, so cleanup cannot fail a test.
                Directory.Delete(sFolder, true);
            }
            catch (IOException)
            {
            }
        }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so every run gets its own
            // folder.
            string sFolder = Path.Combine(Path.GetTempPath(), "VelbeVio_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        public static string Status(string sRobot, string sJobs, string sCartridges)
        {
            // sRobot is placed raw inside ROBOT ahead of JOBS, so it carries elements such as
            // SYSTEM_STATUS. An empty sJobs or sCartridges leaves that element empty.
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
            // The whole Windows path becomes one folder name under sFolder.
            string sJobs = Path.Combine(sFolder, sSharedJobs);
            Directory.CreateDirectory(sJobs);
            for (int i = 0; i < nameCopies.Length; i += 2)
            {
                // Arguments alternate between a name and a boxed int count. A count of 0 leaves
                // out COPIES, and the name is used both as JOB_NAME and as the file name plus
                // ".ptpt".
                string sCopies = ((int)nameCopies[i + 1] == 0) ? "" : "<COPIES>" + nameCopies[i + 1] + "</COPIES>";
                System.IO.File.WriteAllText(Path.Combine(sJobs, nameCopies[i] + ".ptpt"),
                    "<PTJOB><JOB_PROPERTIES><JOB_NAME>" + nameCopies[i] + "</JOB_NAME>" + sCopies + "</JOB_PROPERTIES></PTJOB>");
            }
        }
    }
}
