/*
 * Reads the first robot's name, ID, firmware and bin capacity from an XML status file into a
 * caller's RobotInfo. The file path is fixed at construction. GetRobotInfoFromXML loads and parses
 * the file, then copies values from /PTRECORD_STATUS/ROBOTS/ROBOT, and reports success through its
 * bool result.
 */
using System;

using System.Xml;
using System.IO;
using System.Xml.XPath;
using XML_Tools;
using System.Diagnostics;

namespace VelbeVio
{
public class XML_RobotInfo
{
    private TraceSource trace;
    private string m_sStatusFile;
    
    public XML_RobotInfo( string sStatusFile, TraceSource traceIn )
    {
        trace = traceIn;
        m_sStatusFile = sStatusFile;
    }


    /// <summary>
    /// myRobotInfo is passed by ref so GetItemValue can write into its fields; those fields are
    /// only touched once the file has loaded.
    /// </summary>
    public bool GetRobotInfoFromXML(ref RobotInfo myRobotInfo)
    {
	    bool status = true;

	    // read in the xml file
        FileStream fsInFile = null;
        XmlDocument docXML = new XmlDocument();
        docXML.XmlResolver = null;

        // attempt to open/load XML document
	    try
	    {
			
			fsInFile = new FileStream( m_sStatusFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );

			docXML.Load(fsInFile);	

            if (fsInFile != null)
                fsInFile.Close();

        }
     	catch (Exception excep)
        {	
			trace.TraceEvent(TraceEventType.Critical,
				1,
				"GetRobotInfo: XML Status Load Error. " + excep.Message);
            if (fsInFile != null)
                fsInFile.Close();
			// Clearing status skips the parsing block, so a failed load returns false with
			// myRobotInfo unchanged.
			status = false;
        }
    
	    // read data from the XML file
        if (status == true && docXML != null)
        {
            XmlNode nodeTop;
        
            // Only XmlException is caught; any other exception from these reads propagates to the
            // caller.
            try
            {
			    // Get Robot Information
                nodeTop = docXML.SelectSingleNode("/PTRECORD_STATUS/ROBOTS/ROBOT");

                XmlHelper.GetItemValue(nodeTop, "NAME", ref myRobotInfo.sRobotName);
	            XmlHelper.GetItemValue(nodeTop, "ROBOT_ID", ref myRobotInfo.nRobotID );
	            XmlHelper.GetItemValue(nodeTop, "FW", ref myRobotInfo.sRobotFirmware );
	            XmlHelper.GetItemValue(nodeTop, "MAX_DISCS_PER_BIN", ref myRobotInfo.nMaxDiscsPerBin );
 
            }
            catch (XmlException excep)
            {
			    trace.TraceEvent(TraceEventType.Error,
				    1,
				    "XML Status Error: " + excep.Message);

                // Write the XML exception out to the trace system
                Trace.Listeners.RemoveAt(0);
                // This swaps the first listener of the process-wide Trace collection for a console
                // writer, which changes output for all Trace users.
                TextWriterTraceListener writer = new TextWriterTraceListener(System.Console.Out);
                Trace.Listeners.Add(writer);
                Trace.WriteLine("[XMLStateMachine] Could not load state table definition.");
                Trace.Indent();
                Trace.WriteLine(excep.Message);
                Trace.Unindent();

			    status = false;
            }
		}

		return status;
	}

}
}
