/*
 * Maps lowercase action keywords to system and printer operations. DoActions picks a handler for
 * each keyword. A handler may start a PrinterCommands method on a new thread, query and control
 * the PTPublisherService or VelbeVio Windows services, write job, archive or message files into
 * c:\PTPJobs\Clients\LCD, or launch a command line through CMD.exe. The only state shared across
 * calls is the TraceSource from the constructor, which the handlers use for logging. Most handlers
 * catch and log their own exceptions, and the thread-based ones return before the printer work has
 * finished.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.ServiceProcess;

namespace VelbeVio
{
  class SystemActions
  {
    /// <summary>
    /// Logging sink supplied by the caller and never replaced after construction.
    /// </summary>
    private TraceSource trace;

    public SystemActions(TraceSource traceIn)
    {
      trace = traceIn;
    }
    //--------------------------------------------------------------
    public void DoActions(string sSystemCommand, JobInfo myJobInfo, ArrayList myJobsList)
    {
      // Matching is case-insensitive because the command is lowercased first. An unknown keyword
      // falls through every case and does nothing. myJobInfo and myJobsList are read only by the
      // archive and cancel actions.
      string sCmd = sSystemCommand.ToLower();
      // The DOS check runs before the switch and uses Contains, so "act_dos_command:dir" launches
      // "dir" and then matches no case below. The command text is cut from the original string,
      // keeping its casing, and starts right after the first prefix-length characters.
      if (sCmd.Contains("act_dos_command:"))
      {
        string sDosCmdLine = sSystemCommand.Substring("act_dos_command:".Length);
        Send_Dos_Command(sDosCmdLine);        
      }
      switch (sCmd)
      {
        case "act_start_archive_job":
          StartArchiveJob(myJobInfo);
          break;
        case "act_cancel_job":
          // "* All Jobs *" is a sentinel entry. Choosing it cancels every list entry that is not
          // itself the sentinel, writing one cancel message per job.
          if (myJobInfo.sFileName != "* All Jobs *")
          {
            CancelJob(myJobInfo);
          }
          else
          {
            foreach (JobInfo myInfo in myJobsList)
            {
              if (myInfo.sFileName != "* All Jobs *")
              {
                CancelJob(myInfo);
              }
            }
          }
          break;
        case "act_clean_print":
          CleanPrint();
          break;
        case "act_reset_ptp":
          ReStartPTP();
          break;
        case "act_stop_ptp":
          StopPTP();
          break;
        case "act_start_ptp":
          StartPTP();
          break;
        // Both keywords share one handler, which receives the lowercased text so it can tell
        // restart from shutdown.
        case "act_restart_pc":
        case "act_shutdown_pc":
          RestartStopPC(sCmd);
          break;
        case "act_install_cartridge":
          SendInstallCommand();
          break;
        // Each of these three calls starts its own thread and returns at once, so the two spit
        // resets and the ship-position command run concurrently. The switch fixes only the order
        // in which the threads are started, not the order in which they finish.
        case "act_ship_position":
          SendColorResetCmd();
          SendBlackResetCmd();
          SendShipPositionCommand();
          break;
        case "act_new_cartridges_installed":
          SendColorResetCmd();
          SendBlackResetCmd();
          break;
        case "act_new_color_installed":
          SendColorResetCmd();
          break;
        case "act_new_black_installed":
          SendBlackResetCmd();
          break;
        case "act_kill_error":
          SendKillRobotErrorCmd();
          break;
        case "act_one_disc_calibrate":
          SendOneDiscCalibrateCmd();
          break;
      }
    }
    //-------------------------------------------------------------
    private void SendShipPositionCommand()
    {
      // Like the other Send* helpers, this creates a fresh PrinterCommands instance per call and
      // runs one of its methods on a new foreground thread. The thread is never joined, so this
      // method returns before the command completes.
      trace.TraceEvent(TraceEventType.Information, 1, "Putting unit into shipping position Cmd");
      PrinterCommands myCmds = new PrinterCommands();
      Thread oThread = new Thread(new ThreadStart(myCmds.ShipPosition));
      oThread.Start();

    }
    //-------------------------------------------------------------
    private void SendInstallCommand()
    {
      trace.TraceEvent(TraceEventType.Information, 1, "Sending cartridge install Cmd");
      PrinterCommands myCmds = new PrinterCommands();
      Thread oThread = new Thread(new ThreadStart(myCmds.InstallCartridge));
      oThread.Start();
    }
    //-------------------------------------------------------------
    private void SendBlackResetCmd()
    {
      trace.TraceEvent(TraceEventType.Information, 1, "Resetting Black Spits");
      PrinterCommands myCmds = new PrinterCommands();
      Thread oThread = new Thread(new ThreadStart(myCmds.ResetBlackSpits));
      oThread.Start();
    }
    //-------------------------------------------
    private void SendColorResetCmd()
    {
      trace.TraceEvent(TraceEventType.Information, 1, "Resetting Color Spits");
      PrinterCommands myCmds = new PrinterCommands();
      Thread oThread = new Thread(new ThreadStart(myCmds.ResetColorSpits));
      oThread.Start();
    }
    //-------------------------------------------
    private void SendKillRobotErrorCmd()
    {
      trace.TraceEvent(TraceEventType.Information, 1, "Killing robotic error");
      PrinterCommands myCmds = new PrinterCommands();
      Thread oThread = new Thread(new ThreadStart(myCmds.KillRobotError));
      oThread.Start();
    }
    //-------------------------------------------
    private void SendOneDiscCalibrateCmd()
    {
      trace.TraceEvent(TraceEventType.Information, 1, "Sending 1-disc calibrate command");
      PrinterCommands myCmds = new PrinterCommands();
      Thread oThread = new Thread(new ThreadStart(myCmds.StartOneDiscCalibrate));
      oThread.Start();
    }
    //--------------------------------------------------------------
    private void RestartStopPC(string sCommand)
    {      
      // Any value other than "act_restart_pc" is treated as a shutdown request.
      if (sCommand == "act_restart_pc")
      {
        trace.TraceEvent(TraceEventType.Information, 1, "Send command to restart the PC");
        // Send_Dos_Command does not wait for shutdown.exe to finish. The 10-second delay leaves a
        // window in which the service stop below can run.
        Send_Dos_Command("shutdown -r -t 10");
      }
      else
      {
        trace.TraceEvent(TraceEventType.Information, 1, "Send command to shutdown the PC");
        Send_Dos_Command("shutdown -s -t 10");
      }

      //we do this to be safe, even though the system should not restart until the PC wants to restart
      //forcing the stop could cause a system error box popping up while shutting down/restarting
      ServiceController sController = new ServiceController("VelbeVio");

      try
      {
        trace.TraceEvent(TraceEventType.Verbose, 1, "Stop the Service ({0}) requested", sController.ServiceName);
        // Only a Running service is stopped, and Stop is issued without waiting. A failing status
        // query or stop surfaces as InvalidOperationException and is only logged.
        if (sController.Status == ServiceControllerStatus.Running)
        {
          trace.TraceEvent(TraceEventType.Information, 1, "Stopping our Service");
          sController.Stop();
        }
      }      
      catch (InvalidOperationException eIn)
      {
        trace.TraceEvent(TraceEventType.Information, 1, "act_restart_stop_PC exception: " + eIn.Message);
      }

    }
    //-----------------------------------------------------   
    private void StartPTP()
    {
      // StartPTP, StopPTP and ReStartPTP each build a new controller for the same service name, so
      // no status is carried between calls.
      ServiceController sController = new ServiceController("PTPublisherService");
      try
      {
        trace.TraceEvent(TraceEventType.Verbose, 1, "Start the Service ({0}) requested", sController.ServiceName);
        // Start is skipped when the service is already Running or StartPending, so repeated
        // requests do not issue a second start.
        if (sController.Status != ServiceControllerStatus.Running && sController.Status != ServiceControllerStatus.StartPending)
        {
          trace.TraceEvent(TraceEventType.Information, 1, "Starting the PTP Service");
          sController.Start();
        }
      }      
      catch (InvalidOperationException eIn)
      {
        trace.TraceEvent(TraceEventType.Information, 1, "act_reset_ptp exception: " + eIn.Message);
      }
    }

    //-------------------------------
    private void StopPTP()
    {
      //will stop the PTPublisher if running
      ServiceController sc = new ServiceController("PTPublisherService");
      try
      {
        trace.TraceEvent(TraceEventType.Verbose, 1, "Stop the Service ({0}) requested", sc.ServiceName);
        if (sc.Status == ServiceControllerStatus.Running)
        {
          trace.TraceEvent(TraceEventType.Information, 1, "Stopping the PTP Service");
          sc.Stop();
          // WaitForStatus is given no timeout here, so the caller is blocked until the service
          // reports Stopped.
          sc.WaitForStatus(ServiceControllerStatus.Stopped);
        }
      }      
      catch (InvalidOperationException eIn)
      {
        trace.TraceEvent(TraceEventType.Information, 1, "act_stop_ptp exception: " + eIn.Message);
      }
    }

    //-------------------------------
    private void ReStartPTP()
    {
      ServiceController sc = new ServiceController("PTPublisherService");
      try
      {
        trace.TraceEvent(TraceEventType.Verbose, 1, "Re-start of the Service ({0}) requested", sc.ServiceName);
        //stop the service if it is already running
        if (sc.Status == ServiceControllerStatus.Running)
        {
          trace.TraceEvent(TraceEventType.Information, 1, "Stopping the PTP Service");
          sc.Stop();
          // Waiting for Stopped before the start check below keeps Start from being issued while
          // the stop is still in progress.
          sc.WaitForStatus(ServiceControllerStatus.Stopped);
        }

        //now start it.
        //stop may have left it in 'Start Pending' so don't issue a 'Start' unless the service is really stopped
        if (sc.Status != ServiceControllerStatus.StartPending)
        {
          trace.TraceEvent(TraceEventType.Information, 1, "Starting the PTP Service");
          sc.Start();
        }
      }      
      catch (InvalidOperationException eIn)
      {
        trace.TraceEvent(TraceEventType.Information, 1, "act_reset_ptp exception: " + eIn.Message);
      }
    }
    //---------------------------------------------------------
    private void StartArchiveJob(JobInfo myJobInfo)
    {
      trace.TraceEvent(TraceEventType.Information, 1, "Starting an archive Job");
      // The archive copy keeps the source file's name but lives in the LCD client folder.
      String sJobFile = myJobInfo.sFileName;
      uint nCopies = myJobInfo.nCopies;

      try
      {
        String sMyJobFile = @"c:\PTPJobs\Clients\LCD";
        // Substring from the last separator keeps that separator. For example, "d:\jobs\disc.ptpt"
        // becomes "c:\PTPJobs\Clients\LCD\disc.ptpt" before the name is made unique.
        int iSlash = sJobFile.LastIndexOf(Path.DirectorySeparatorChar);
        sMyJobFile += sJobFile.Substring(iSlash);
        // The name may be changed to name(n).ptpt so that neither an existing .ptpt nor an
        // existing .ptpi with the same base name is reused.
        GetUniqueFileNameFromExisting(ref sMyJobFile);

        // XML_ArchiveJob builds the job file from the source path and copy count. Any exception
        // from it is logged and the action is dropped.
        XML_ArchiveJob myArchiveJob = new XML_ArchiveJob(sMyJobFile, trace);
        myArchiveJob.CreateArchiveJobFile(sJobFile, nCopies);
        trace.TraceEvent(TraceEventType.Verbose, 1, "{0} copied to {1}", sJobFile, sMyJobFile);
      }
      catch (Exception eIn)
      {
        trace.TraceEvent(TraceEventType.Information, 1, "act_start_archive_job exception: " + eIn.Message);
      }
    }
    //------------------------------------------------------------
    static private void GetUniqueFileNameFromExisting(ref String sExistingFile)
    {
      // Probes the base name with both the .ptpt and .ptpi extensions, and a name counts as free
      // only when neither file exists. For example, if "disc.ptpt" exists, the loop tries
      // "disc(1).ptpt" and "disc(1).ptpi", then "disc(2)", and so on.
      String sTestFile;
      String sTestFile_i;
      uint nCount = 1;

      sTestFile = String.Format(@"{0}\{1}.ptpt", System.IO.Path.GetDirectoryName(sExistingFile),
        System.IO.Path.GetFileNameWithoutExtension(sExistingFile));
      sTestFile_i = String.Format(@"{0}\{1}.ptpi", System.IO.Path.GetDirectoryName(sExistingFile),
        System.IO.Path.GetFileNameWithoutExtension(sExistingFile));

      while (File.Exists(sTestFile) || File.Exists(sTestFile_i))
      {
        sTestFile = String.Format(@"{0}\{1}({2}).ptpt", System.IO.Path.GetDirectoryName(sExistingFile),
          System.IO.Path.GetFileNameWithoutExtension(sExistingFile), nCount);

        sTestFile_i = String.Format(@"{0}\{1}({2}).ptpi", System.IO.Path.GetDirectoryName(sExistingFile),
          System.IO.Path.GetFileNameWithoutExtension(sExistingFile), nCount++);
      }
      // The result always ends in .ptpt whatever extension came in, because only the .ptpt probe
      // is written back.
      sExistingFile = sTestFile;
    }
    //-------------------------------------------------
    private void CancelJob(JobInfo myJobInfo)
    {
      trace.TraceEvent(TraceEventType.Information, 1, "Cancelling a Job");

      try
      {
        // The cancel message is named after the job file's base name with a .ptmsg extension in
        // the LCD client folder, and it carries the job's numeric ID.
        String sPTMessageFile = @"c:\PTPJobs\Clients\LCD\";
        sPTMessageFile += (Path.GetFileNameWithoutExtension(myJobInfo.sFileName));
        sPTMessageFile += ".ptmsg";

        XML_CancelMessage myCancelMessage = new XML_CancelMessage(sPTMessageFile, trace);
        myCancelMessage.CreateCancelJobMessage(myJobInfo.nJobID);
        trace.TraceEvent(TraceEventType.Verbose, 1, "Cancelling job ({0}). Message copied to: {1}", myJobInfo.nJobID, sPTMessageFile);

      }
      catch (Exception eIn)
      {
        trace.TraceEvent(TraceEventType.Information, 1, "act_start_archive_job exception: " + eIn.Message);
      }
    }
    //-------------------------------------------
    private void CleanPrint()
    {
      try
      {
        // The source is a fixed template. File.Copy is called without overwrite, so if a
        // CleanJob.ptpt is still in the destination, the copy throws and the request is only
        // logged.
        string sJobFile = @"c:\Program Files\Torlafen Technology\VelbeVio\CleanJob.ptpt";
        string sMyJobFile = @"c:\PTPJobs\Clients\LCD\CleanJob.ptpt";
        File.Copy(sJobFile, sMyJobFile);

        trace.TraceEvent(TraceEventType.Verbose, 1, "Clean Print - {0} copied to {1}",
          sJobFile, sMyJobFile);
      }
      catch (Exception eIn)
      {
        trace.TraceEvent(TraceEventType.Information, 1, "act_clean_print exception: " + eIn.Message);
      }
    }

    //-------------------------------------
    private void Send_Dos_Command(string sCommand)
    {
      try
      {
        trace.TraceEvent(TraceEventType.Information, 1, "sending Dos command-->");
        trace.TraceEvent(TraceEventType.Information, 1, "CMD.exe " + "/c " + sCommand);

        Process myProc = new Process();
        // The whole command is passed as one argument string after /c, so shell syntax such as
        // pipes or && is interpreted by CMD.exe.
        ProcessStartInfo myProcInfo = new ProcessStartInfo("CMD.exe", "/c " + sCommand);
        myProcInfo.RedirectStandardOutput = true;
        myProcInfo.RedirectStandardInput = true;
        myProcInfo.RedirectStandardError = true;
        myProcInfo.CreateNoWindow = true;
        myProcInfo.UseShellExecute = false;
        myProc.StartInfo = myProcInfo;
        myProc.Start();
        // Output, input and error are redirected but never read, and Dispose releases only the
        // Process object. The method therefore returns right after launch while the command keeps
        // running.
        myProc.Dispose();
      }      
      catch (Exception eIn)
      {
        // Launch failures are logged at Error level and not rethrown, so callers such as
        // RestartStopPC carry on.
        trace.TraceEvent(TraceEventType.Error, 1, "Send_Dos_Command exception: " + eIn.Message);
      }
    }
  }
}
