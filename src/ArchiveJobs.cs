using System;
using System.Collections;
using System.Diagnostics;

using System.IO;
using System.Xml;
using System.Xml.XPath;

using XML_Tools;

namespace VelbeVio
{
    /// <summary>
    /// Builds the list of .ptpt job files in the shared jobs folder, each with its copy count.
    /// </summary>
    class ArchiveJobs
    {
        private ArrayList m_ArchiveJobsArray;
        private TraceSource trace;

        // constructor
        public ArchiveJobs(TraceSource traceIn )
        {
            m_ArchiveJobsArray = new ArrayList();
            trace = traceIn;
        }


        // EnumArchiveJobs
        public void EnumArchiveJobs()
        {
            JobInfo myJobInfo;
            UInt32 index = 0;

            // clear the archive job array
            m_ArchiveJobsArray.Clear();


	        // open the shared directory
	        // get a list of all the jobs in the directory
	        // for each one on the list, get the copy count from
	        //   the xml job file.
	        // create a list of jobs in the array

            DirectoryInfo ArchiveDir = new System.IO.DirectoryInfo(@"c:\PTPJobs\SharedJobs");

            // GetFiles throws if the folder does not exist; that exception is not caught here.
            foreach (FileInfo ArchiveFile in ArchiveDir.GetFiles("*.ptpt"))
            {
                // The job is added before its file is read, so a file that fails to load stays in
                // the list with the default count of one.
                m_ArchiveJobsArray.Add(new JobInfo());
                myJobInfo = (JobInfo)m_ArchiveJobsArray[(int)index];
                myJobInfo.sFileName = ArchiveFile.FullName;

                // get the copy count from the xml job file
                GetXMLJobInfo(myJobInfo);

                // increment the array index
                index++;

            }
         }


        private bool GetXMLJobInfo(JobInfo myJobInfo)
        {
            // must use FileShare.ReadWrite, because
            // the Publishing Controller sometimes has the SPJ open for 
            // write, when the permissions are different, here.
            FileStream fsInFile = null;

                XmlDocument docXML = new XmlDocument();
                docXML.XmlResolver = null;

                // Starts at one so a job file without a COPIES entry counts as a single copy.
                UInt32	nCopies = 1;

                // go ahead and read the job file
                try
                {	// Load the job ticket file
        	        trace.TraceEvent(TraceEventType.Verbose,
				        1,
				        "Getting archive job info from: " + myJobInfo.sFileName);

                    // FileShare.ReadWrite is needed because the job file may be open for writing
                    // elsewhere, as the comment above explains.
                    fsInFile = new FileStream(myJobInfo.sFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    docXML.Load(fsInFile);
                    fsInFile.Close();

                }
                catch (Exception excep)
                {
        		    trace.TraceEvent(TraceEventType.Error,
				        1,
				        "Exception loading " + myJobInfo.sFileName + " Error: " + excep.Message);
                    if (fsInFile != null)
                        fsInFile.Close();
                    return false;
                }

                // read data from the file
                if (docXML != null)
                {
                    try
                    {
                        XmlNode nodeJobProp;

                        // get the job properties
                        nodeJobProp = docXML.SelectSingleNode("/PTJOB/JOB_PROPERTIES");
  
                        XmlHelper.GetItemValue(nodeJobProp, "COPIES", ref nCopies);

                        trace.TraceEvent(TraceEventType.Verbose, 1, "Copies from XML job = {0}", nCopies);

                        // ensure 'copies count' stays within limits of the front panel code
                        if(nCopies > 999)
						{
							nCopies = 999;
						}    
                        // The count is written only after a successful parse; on any failure the
                        // job keeps its earlier count.
                        myJobInfo.nCopies = nCopies;

            
                    }
                    catch (Exception excep)
                    {
                        trace.TraceEvent(TraceEventType.Error, 1, "Exception getting XML job info. Error: " + excep.Message);
                        return false;
                    }
                }
        


            return true;
        }
    


        // get the list of archived jobs
        public ArrayList ArchiveJobList()
        {
            // This returns the live list, so changes the caller makes show up here and the next
            // EnumArchiveJobs call clears it.
            return m_ArchiveJobsArray;
        }



        // get the number of user files found
        public UInt32 ArchiveJobCount()
        {
            return (UInt32)m_ArchiveJobsArray.Count;
        }


}
}
