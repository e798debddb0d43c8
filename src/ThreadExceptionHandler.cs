/*
 * Turns an unhandled exception into a crash report. The message, type and stack trace go to
 * CrashReport.txt in a new timestamped folder under the settings path's Log directory, beside
 * copies of status, job and log files and debug files from the temp directory.
 * CurrentDomain_UnhandledException matches the AppDomain.UnhandledException signature and passes
 * the exception to LogException. LogException builds the report text and folder path and hands
 * both to CreateReport, and the process then ends.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace VelbeVio
{
    public class ThreadExceptionHandler
    {
        /// <summary>
        /// Settings root; the report folder and every copied file except the temp-directory ones
        /// are resolved beneath it.
        /// </summary>
        public string SettingsPath;

        public ThreadExceptionHandler(String sPath)
        {
            SettingsPath = sPath;
        }

        /// <summary>
        /// Exits with code 1, so callers can tell a crash from a normal exit.
        /// </summary>
        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so it is cast here; the cast succeeds only when
            // an Exception was thrown.
            Exception ex = (Exception)e.ExceptionObject;
            LogException(SettingsPath, ex);
            Environment.Exit(1);
        }

        //LogException builds the error message and crash folder name, then saves the exception report.
        public void LogException(String SettingsPath, Exception ex)
        {
            string errorMessage = "Unhandled Exception:\r\n\r\n" +
                                  ex.Message + "\r\n\r\n" +
                                  ex.GetType() + "\r\n\r\nStack Trace:\r\n" +
                                  ex.StackTrace;

            DateTime DT = DateTime.Now;
            // Concatenates month, day and year, then an underscore, then hour, minute and second,
            // with no padding or separators between the numbers.
            string folderName = DT.Month.ToString()
                                + DT.Day.ToString()
                                + DT.Year.ToString() + "_" + DT.Hour.ToString()
                                + DT.Minute.ToString()
                                + DT.Second.ToString();
            // Backslash-joined, so the report lands in SettingsPath\Log\LCDCrash_ followed by the
            // stamp.
            folderName = SettingsPath + "\\Log\\LCDCrash_" + folderName;

            Trace.WriteLine("!! Unhandled Exception !! Error Report saved to " + folderName);
            // Flushing before the report is written pushes the trace line out even if report
            // creation throws or the process exits right after.
            Trace.Flush();

            CreateReport(SettingsPath, folderName, errorMessage);
        }

        /// <summary>
        /// Creates the folder, which is no error if it already exists, writes the message, then
        /// copies whichever of seven known files exist; missing files are skipped without notice.
        /// </summary>
        public void CreateReport(String SettingsPath, String folderName, String errorMessage)
        {
            // create crash report dir
            System.IO.Directory.CreateDirectory(folderName);

            // file info
            FileInfo fiSrc;

            // write error message to file
            string crashReportToFile;
            crashReportToFile = folderName + "\\CrashReport.txt";
            // CreateText overwrites any CrashReport.txt already in the folder.
            StreamWriter sw =File.CreateText(crashReportToFile);
            if (sw != null)
            {
                sw.Write(errorMessage);
                sw.Close();
            }

            // Copy Status file into crash report dir
            string strSrc;
            strSrc = SettingsPath + "\\Status\\PTP_Status.xml";

            fiSrc = new FileInfo(strSrc);
            if( (fiSrc != null) && fiSrc.Exists )
            {
                // Copies pass overwrite true, so a second crash stamped in the same second
                // replaces the earlier copies instead of throwing.
                File.Copy(strSrc, folderName + "\\PTP_Status.xml", true );
            }

            // Copy PTP log into crash report dir
            strSrc = SettingsPath + "\\Log\\PTP_Log.txt";

            fiSrc = new FileInfo(strSrc);
            if( (fiSrc != null) && fiSrc.Exists )
            {
                File.Copy(strSrc, folderName + "\\PTP_Log.txt", true );
            }

            // Copy service log into crash report dir
            strSrc = SettingsPath + "\\Log\\PTPService.log";

            fiSrc = new FileInfo(strSrc);
            if( (fiSrc != null) && fiSrc.Exists )
            {
                File.Copy(strSrc, folderName + "\\PTPService.log", true );
            }

            // Copy completed jobs xml into crash report dir
            strSrc = SettingsPath + "\\Status\\PTP_CompletedJobs.xml";

            fiSrc = new FileInfo(strSrc);
            if( (fiSrc != null) && fiSrc.Exists )
            {
                File.Copy(strSrc, folderName + "\\PTP_CompletedJobs.xml", true );
            }

            // Copy log/dbg files from temp directory
            String tempDir = Path.GetTempPath();
            if( tempDir != null )
            {
                // GetTempPath returns a path ending in a separator, so the file name is appended
                // without a backslash.
                strSrc = tempDir + "PTP_RobotLogT.dbg";
                
                fiSrc = new FileInfo(strSrc);
                if( (fiSrc != null) && fiSrc.Exists )
                {
                    File.Copy(strSrc, folderName + "\\PTP_RobotLogT.dbg", true );
                }

                strSrc = tempDir + "PTP_RobotLogD.dbg";

                fiSrc = new FileInfo(strSrc);
                if( (fiSrc != null) && fiSrc.Exists )
                {
                    File.Copy(strSrc, folderName + "\\PTP_RobotLogD.dbg", true );
                }

                strSrc = tempDir + "PTP_JobProc.dbg";

                fiSrc = new FileInfo(strSrc);
                if( (fiSrc != null) && fiSrc.Exists )
                {
                    File.Copy(strSrc, folderName + "\\PTP_JobProc.dbg", true );
                }
            }
        }
    }
}
