/*
 * Reads the status XML and keeps a list of JobInfo entries, one per job found under any robot, for
 * callers to read. EnumRunningJobs clears the list and refills it through GetActiveJobsFromXML.
 * RunningJobList and RunningJobsCount expose the result, which includes a synthetic "* All Jobs *"
 * entry at the front when more than one job is found.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;

using System.Diagnostics;

namespace VelbeVio
{
    class XML_RunningJobs
    {
		/// <summary>
		/// Holds JobInfo objects and is rebuilt on each EnumRunningJobs call.
		/// </summary>
		ArrayList m_RunningJobsList;

        private string m_sStatusFile;			// IO status file path

        private TraceSource trace;              // Trace Monitoring

        public XML_RunningJobs(string sStatusFile, TraceSource traceIn)
        {
		    m_RunningJobsList = new ArrayList();
            m_sStatusFile = sStatusFile;

            trace = traceIn;
        }

		public void EnumRunningJobs()
		{
			// Clearing first means a failed read leaves the list empty, since the reload's return
			// value is ignored.
			m_RunningJobsList.Clear();

            //Traffic cop - looks through state file and determines which jobs it needs to track activity for
			GetActiveJobsFromXML();
		}
		
  

		bool GetActiveJobsFromXML()
		{
			//* 1. Get active job names from PTP_Status.xml file
			bool fOk = true;					//* IO error flag (locking.)	(2007-10-18)
			FileStream objIORead = null;
            UInt32 nJobID = 0;
            UInt32 nCount = 0;
            JobInfo jobinfo;
            String sJobName = "";
            XmlDocument xmlDocStatus = new XmlDocument();

			//* Open Status File (XML) for I/O
			try 
			{
				// FileShare.ReadWrite lets the file be opened while another process has it open
				// for writing.
				objIORead = new FileStream(m_sStatusFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);    
                xmlDocStatus.Load(objIORead);
                if (objIORead != null)
                {
                    objIORead.Close();
                }
			}
            catch (Exception eIO) 
            {
				trace.TraceEvent(TraceEventType.Critical, 1, "GetActiveJobs - XML Error. " + eIO.Message);
				if (objIORead != null)
				{
					objIORead.Close();
				}
				fOk = false;
            }
			
			// xmlDocStatus is never null here, so fOk alone decides whether parsing continues.
			if ( fOk && (xmlDocStatus != null) ) 
			{
				//Management of robots - Status file XML is accessible at this point
				XmlNodeList robotNodeList;
				
				try
				{
					robotNodeList = xmlDocStatus.SelectNodes("/PTRECORD_STATUS/ROBOTS/ROBOT/JOBS/JOB");
					foreach (XmlNode jobNode in robotNodeList)
					{
					    // A job is added only when both JOB_ID and NAME are read from its node;
					    // other nodes are passed over.
					    if ( XML_Tools.XmlHelper.GetItemValue(jobNode, "JOB_ID", ref nJobID) &&
                            XML_Tools.XmlHelper.GetItemValue(jobNode, "NAME", ref sJobName) )
					    {
		                        m_RunningJobsList.Add(new JobInfo());
                                jobinfo = (JobInfo)m_RunningJobsList[(int)nCount];
                                jobinfo.nJobID = nJobID;
                                jobinfo.sFileName = sJobName;
                                nCount++;							
					    }
					}
                    // Example: three jobs give four entries, with the placeholder first and only
                    // its name set; one job gives one entry and no placeholder.
                    if (nCount > 1)
                    {
                        m_RunningJobsList.Insert(0, new JobInfo());
                        jobinfo = (JobInfo)m_RunningJobsList[0];
                        jobinfo.sFileName = "* All Jobs *" ;
                    }
                }
                catch (XmlException eXML)
                {
                    trace.TraceEvent(TraceEventType.Error, 1, "XML Status Error: " + eXML.Message);

                        // Replaces the first global trace listener with a console writer before
                        // writing the message.
                        Trace.Listeners.RemoveAt(0);
                        TextWriterTraceListener objWTL = new TextWriterTraceListener(Console.Out);
                        Trace.Listeners.Add(objWTL);
                        Trace.WriteLine("[XMLStateMachine] Could not load state table definition.");
                        Trace.Indent();
                        Trace.WriteLine(eXML.Message);
                        Trace.Unindent();

                    fOk = false;
                }
			}

			return fOk;
		}

		//* RunningJobList:: Return the running job list.	(2007-09-11)
		public ArrayList RunningJobList()
		{
			return m_RunningJobsList;
		}

		//* RunningJobsCount:: Return total number of running jobs.	(2007-09-11)
		public uint RunningJobsCount()
		{
			// The count includes the placeholder, so it is one higher than the job total whenever
			// two or more jobs were found.
			return (uint)m_RunningJobsList.Count;
		}

	}
}
