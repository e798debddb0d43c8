/*
 * Resolves placeholder tokens such as "arg_current_jobs" into display text. GetArgValue fills in a
 * value from the robot status XML file given at construction, from a fixed settings file for
 * versions, or from the machine name. The token itself is returned when it is unknown or its
 * lookup yields null. ShortenJobNameText is a static helper that trims long job names with an
 * ellipsis.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration.Install;

namespace VelbeVio
{
  class TextFormatter
  {
    private RobotStatus m_RobotStatus;
    private String m_sStatusFile;
    private TraceSource trace;
    public TextFormatter(String sStatusFile, TraceSource traceIn)
    {
      m_sStatusFile = sStatusFile;
      trace = traceIn;
      m_RobotStatus = new RobotStatus();
    }
    //-------------------------------------------
    static public void ShortenJobNameText(ref String myString, int nLength)
    {
      int nStringLen;
      nStringLen = myString.Length;

      // Strings at or under nLength are left untouched. For nLength 20 and a 30-character name,
      // the first 14 characters, "...", and the last 3 characters make exactly 20 characters.
      if (nStringLen > nLength)
      {
        string sReturn = myString.Substring(0, nLength - 6) 
          + "..." + myString.Substring(nStringLen - 3);
        myString = sReturn;
      }
    }    
    //-------------------------------------
    public string GetArgValue(string sArg)
    {
      // Starting from the token itself means any unmatched case returns it unchanged.
      string sArgReturnValue = sArg;
      uint nJobs, nDiscs;

      switch (sArg.ToLower())
      {
        case "arg_computer_name":
          sArgReturnValue = Environment.MachineName;
          break;

        case "arg_current_jobs":
          // Status tokens read the shared m_RobotStatus field after GetStatusFromXML, so the value
          // shown is whatever that field holds once the retries end.
          GetStatusFromXML();
          sArgReturnValue = m_RobotStatus.nNumJobsRunning.ToString();
          break;

        case "arg_waiting_jobs":
          GetStatusFromXML();
          sArgReturnValue = m_RobotStatus.nNumJobsWaiting.ToString();
          break;

        case "arg_jobs_remaining":
          GetStatusFromXML();
          // Remaining jobs is the uint sum of the waiting and running counts.
          nJobs = m_RobotStatus.nNumJobsWaiting + m_RobotStatus.nNumJobsRunning;
          sArgReturnValue = nJobs.ToString();
          break;

        case "arg_discs_remaining":
          GetStatusFromXML();
          nDiscs = m_RobotStatus.nDiscsRemainingTotal;
          sArgReturnValue = nDiscs.ToString();
          break;

        case "arg_color_ink":
          GetStatusFromXML();
          sArgReturnValue = m_RobotStatus.nInkColorRemain.ToString();
          break;

        case "arg_black_ink":
          GetStatusFromXML();
          sArgReturnValue = m_RobotStatus.nInkBlackRemain.ToString();
          break;

        case "arg_lcd_ver":
        case "arg_ptp_service_ver":
          //LCD Service version
          XML_Versions myVersions = 
            new XML_Versions(@"c:\PTPJobs\PTServiceSettings.xml", trace);
          // Both version tokens share one settings reader, and the lowercased token picks which
          // property is returned.
          if (sArg.ToLower() == "arg_lcd_ver")
          {
            sArgReturnValue = myVersions.LCDServiceVer;
          }
          else
          {
            sArgReturnValue = myVersions.PTPServiceVer;
          }
          break;

        case "arg_robot_fw":
          RobotInfo myInfo = new RobotInfo();
          XML_RobotInfo myRobotInfo = new XML_RobotInfo(m_sStatusFile, trace);
          myRobotInfo.GetRobotInfoFromXML(ref myInfo);
          sArgReturnValue = myInfo.sRobotFirmware;
          break;
      }
      if (sArgReturnValue == null)
      {
        sArgReturnValue = sArg;
      }

      return sArgReturnValue;
    }
    //-------------------------------
    private void GetStatusFromXML()
    {
      // Because the check post-decrements and breaks only once nTries is below 1, the status file
      // is read up to five times, with a 5 ms sleep after each of the first four failures.
      int nTries = 4;
      XML_RobotStatus myRobotStatus = new XML_RobotStatus(m_sStatusFile, trace);

      while (!myRobotStatus.GetRobotStatusFromXML(ref m_RobotStatus))
      {
        if (nTries-- < 1)
        {
          break;
        }
        Thread.Sleep(5);
      }
    }
  }
}
