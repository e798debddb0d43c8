using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Xml;
using System.Xml.Serialization;
using System.Configuration.Install;
using System.ComponentModel;

namespace VelbeVio
{
    class XML_State
    {
        private string             m_sXML_File;
		private State              m_State;
        private string             m_sXMLError;
        private TraceSource        trace;

		public XML_State (string sFile, State myState, TraceSource traceIn)
		{
            trace          = traceIn;
			m_sXML_File    = sFile;
			m_State        = myState;
            m_sXMLError    = "";
		}

		public bool SetState (string sState)
		{
            bool fload = true;
			uint nArg  = 1;
			string sVal = "";

            m_sXMLError = "";

			//create an XML Document
			XmlDocument xmlDoc = new XmlDocument();
		  
			// Load the file
			try
			{
                trace.TraceEvent(TraceEventType.Verbose, 1, "Loading XML File: " + m_sXML_File);
                xmlDoc.Load(m_sXML_File);
			}
			catch (Exception e)
			{
                trace.TraceEvent(TraceEventType.Critical, 1, "XML Load Error. " + e.Message);
                m_sXMLError = e.Message;
				fload      = false;
			}   

		  if ((fload == true) && (sState != string.Empty) && (xmlDoc != null))
		  {
			  try
			  {
                  trace.TraceEvent(TraceEventType.Verbose, 1, "XML loaded. Set state to" + sState);

				  string sXPath = string.Format("/LCD_STATES/STATE[@name='{0}']",sState);
				  XmlNode node = xmlDoc.SelectSingleNode(sXPath);

				  if (node != null) 
				  {
					  // clear current contents
					  m_State.ClearStateInfo(sState);

					  // get the per state selector line
					  XmlNode stateSelector = node.SelectSingleNode("SELECTOR");

					  if (stateSelector != null)
					  {
                          m_State.sSelector = XML_Tools.XmlHelper.GetAttributeValue(stateSelector, "text");
					  }

					  XmlNodeList nodeList;
                      nodeList = node.SelectNodes("LCD");
                      foreach (XmlNode childNode in nodeList)
                      {
                          if (XML_Tools.XmlHelper.GetAttributeValue(childNode,"arg1", ref sVal))
						  {
							  m_State.GetLCDLine(nArg).FormatterArgs().Add(sVal);
							  if (sVal.ToLower() == "selector")
							  {
								  // this line can be selected (highlighted)
								  m_State.GetLCDLine(nArg).fSelector = true;
								  // check to see if we need to select a line
								  if (m_State.LineSelected == 0)
								  {
									  // set the selection
									  m_State.LineSelected = nArg;
								  }
							  }
							  else
							  {
								  m_State.GetLCDLine(nArg).fSelector = false;
							  }
						  }

                          if (XML_Tools.XmlHelper.GetAttributeValue(childNode, "arg2", ref sVal))
						  {
							  m_State.GetLCDLine(nArg).FormatterArgs().Add(sVal);
						  }

                          if (XML_Tools.XmlHelper.GetAttributeValue(childNode,"text", ref sVal))
						  {
							  m_State.GetLCDLine(nArg).sLineNotFormatted = sVal;
						  }
						  else
						  {
							  m_State.GetLCDLine(nArg).sLineNotFormatted = "";
						  }

                          if (XML_Tools.XmlHelper.GetAttributeValue(childNode,"next_state", ref sVal))
						  {
							  m_State.GetLCDLine(nArg).sNextState = sVal;
						  }
						  else
						  {
							  m_State.GetLCDLine(nArg).sNextState = "";
						  }

                          if (XML_Tools.XmlHelper.GetAttributeValue(childNode,"action", ref sVal))
						  {
							  m_State.GetLCDLine(nArg).sAction = sVal;
						  }
						  else
						  {
							  m_State.GetLCDLine(nArg).sAction = "";
						  }

						  nArg++;
					  }

					  // Get the transitions
					  nodeList = node.SelectNodes("TRANSITION");
                      foreach (XmlNode childNode in nodeList)
                      {
                          StateTransition myTransition = new StateTransition();

                          if (XML_Tools.XmlHelper.GetAttributeValue(childNode,"event", ref sVal))
						  {
							  myTransition.sEvent = sVal;
						  }
						  else
						  {
							  myTransition.sEvent = "";
						  }

                          if (XML_Tools.XmlHelper.GetAttributeValue(childNode,"next_state", ref sVal))
						  {
							  myTransition.sNextState = sVal;
						  }
						  else
						  {
							  myTransition.sNextState = "";
						  }

                          if (XML_Tools.XmlHelper.GetAttributeValue(childNode,"action", ref sVal))
						  {
							  myTransition.sAction = sVal;
						  }
						  else
						  {
							  myTransition.sAction = "";
						  }

						  m_State.AddTransition(myTransition);
					  }

					  // done
				  }
			  }
			  catch (XmlException e)
			  {
                  trace.TraceEvent(TraceEventType.Error, 1, "XML Error: " + e.Message);

                  // Redirect the text to the console.
                  System.Diagnostics.Trace.Listeners.RemoveAt(0);
                  TextWriterTraceListener myWriter = new TextWriterTraceListener(Console.Out);
                  System.Diagnostics.Trace.Listeners.Add(myWriter);
                  System.Diagnostics.Trace.WriteLine("[XMLStateMachine] Could not load state table definition.");
				  System.Diagnostics.Trace.Indent();
				  System.Diagnostics.Trace.WriteLine(e.Message);
				  System.Diagnostics.Trace.Unindent();

                  m_sXMLError = e.Message;
                  fload = false;
			  }
          }
			
		  return fload;
		}

		public string sXMLError
		{
			get { return m_sXMLError; }
		}
	}

	class XML_RobotStatus
    {
        private TraceSource trace;
        private string m_sStatusFile;

		public XML_RobotStatus (string sStatusFile, TraceSource traceIn)
		{
            trace = traceIn;
			m_sStatusFile	= sStatusFile;
		}

		public bool GetRobotStatusFromXML(ref RobotStatus myRobotStatus)
		{
            bool fload = true;

			FileStream myFileStream = null;
            uint nJobID = 0;
            uint nDiscsToDo = 0;
            uint nDiscsCompleted = 0;
            string sInkType = "";

            myRobotStatus.nNumJobsRunning = 0;
            myRobotStatus.nDiscsRemainingTotal = 0;

            // Create an XML Document
            XmlDocument xmlDoc = new XmlDocument();

            // Open FileStream in shared mode so we do not lock the file
            try
            {
                myFileStream = new FileStream(m_sStatusFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // Load the file
                xmlDoc.Load(myFileStream);

                // Close FileStream 
                if (myFileStream != null)
                {
                    myFileStream.Close();
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Critical, 1, "GetRobotStatus - XML Status Load Error. " + e.Message);
                fload = false;
            }   

            if ((fload == true) && (xmlDoc != null))
            {
              try
              {
                    XmlNode             robotNode;
                    XmlNodeList         jobNodes, cartNodes;

                    robotNode  = xmlDoc.SelectSingleNode("/PTRECORD_STATUS/ROBOTS/ROBOT");

                    jobNodes   = xmlDoc.SelectNodes("/PTRECORD_STATUS/ROBOTS/ROBOT/JOBS/JOB");
                    cartNodes  = xmlDoc.SelectNodes("/PTRECORD_STATUS/ROBOTS/ROBOT/CARTRIDGES/CARTRIDGE");

                    // get the ROBOT_STATUS
                    XML_Tools.XmlHelper.GetItemValue(robotNode, "SYSTEM_STATUS",   ref myRobotStatus.sSystemStatus);
                    XML_Tools.XmlHelper.GetItemValue(robotNode, "SYSTEM_STATE",    ref myRobotStatus.nSystemState);
                    XML_Tools.XmlHelper.GetItemValue(robotNode, "SYSTEM_ERROR",    ref myRobotStatus.nSystemError);

                    // traverse jobs
                    foreach (XmlNode jobNode in jobNodes)
                    {
                        if (XML_Tools.XmlHelper.GetItemValue(jobNode, "JOB_ID", ref nJobID))
                        {
                            // If we had JobId the job is running
                            myRobotStatus.nNumJobsRunning++;
                        }

                        // There must discs left to convert for this job so accumulate 
                        if (XML_Tools.XmlHelper.GetItemValue(jobNode, "DISCS", ref nDiscsToDo))
                        {
                            myRobotStatus.nDiscsRemainingTotal += nDiscsToDo;

                            // Need to subtract the number of completed (Convert complete) disc already done.
                            XmlNode     statsNode = jobNode.SelectSingleNode("STATISTICS");

                            if (XML_Tools.XmlHelper.GetItemValue(statsNode, "COMPLETED", ref nDiscsCompleted))
                            {
                                myRobotStatus.nDiscsRemainingTotal -= nDiscsCompleted;
                            }
                        }
                    }

                    // traverse cartridges
                    foreach (XmlNode cartNode in cartNodes)
                    {
                        if (XML_Tools.XmlHelper.GetItemValue(cartNode, "TYPE", ref sInkType))
                        {
                            if (sInkType == "Black")
                            {
                                XML_Tools.XmlHelper.GetItemValue(cartNode, "FILL", ref myRobotStatus.nInkBlackRemain);
                            }
                            else
                            {
                                XML_Tools.XmlHelper.GetItemValue(cartNode, "FILL", ref myRobotStatus.nInkColorRemain);
                            }
                        }
                    }
                }
                catch (XmlException e)
                {
                    trace.TraceEvent(TraceEventType.Error, 1, "XML Status Error: " + e.Message);

                    // Redirect the text to the console.
                    System.Diagnostics.Trace.Listeners.RemoveAt(0);
                    TextWriterTraceListener myWriter = new TextWriterTraceListener(Console.Out);
                    System.Diagnostics.Trace.Listeners.Add(myWriter);
                    System.Diagnostics.Trace.WriteLine("[XMLStateMachine] Could not load state table definition.");
                    System.Diagnostics.Trace.Indent();
                    System.Diagnostics.Trace.WriteLine(e.Message);
                    System.Diagnostics.Trace.Unindent();

                    fload = false;
                }
            }

            return fload;
		}
	}

#region Robot LANRETEC service (main code)
	public class VelbeVio : ServiceBase
	{
		private static TraceSource trace = new TraceSource("VelbeVio");
        public TraceSwitch myTraceSwitch;
        private StateMachine                m_myStateMachine;
        private MonitorRobotThread          m_myThreadObject;
        private Thread m_MonitorStatusThread;
		private System.ComponentModel.IContainer components = null;

		public VelbeVio()
		{
			//
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            string sLogBasePath = "c:\\PTPJobs";
            ThreadExceptionHandler myExceptionHandler = new ThreadExceptionHandler(sLogBasePath);
            System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(myExceptionHandler.CurrentDomain_UnhandledException);

            // Create our own TraceListener
            MyTraceListener myListener = new MyTraceListener(sLogBasePath + "\\Log\\PTI_LCD.log");

            // Set the TraceOutputOptions.
            myListener.TraceOutputOptions = TraceOptions.DateTime;

            trace.Listeners.Add(myListener);
            trace.TraceEvent(TraceEventType.Information, 1, "\n\n######## VelbeVio started - ver x.xx ##########");

            // The folder must end in its separator: mono-service gives it without one.
            string sCurrentPath     = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string sStatusFile      = sLogBasePath + "\\Status\\PTP_Status.xml";

            // Initialize the state machine here
            m_myStateMachine = new StateMachine(sCurrentPath, sStatusFile, trace);

            // Initialize display in start state
            trace.TraceEvent(TraceEventType.Verbose, 1, "Init Display before first state loaded");
            m_myStateMachine.SetStateFromXML("ST_start", false);

            // Create Monitor thread
            m_myThreadObject = new MonitorRobotThread(sStatusFile, trace);
            m_MonitorStatusThread = new Thread(new ThreadStart(m_myThreadObject.DoMonitoring));
        }

          private void _RobotActivity(object sender, RobotEventArgs e)
          {
              // Service will pass status to handle
              m_myStateMachine.EventRobotActivity(e.GetRobotStatus);
          }

          public void Start(string[] args)
          {
              trace.TraceEvent(TraceEventType.Information, 1, "Start called");
              this.OnStart(args);
          }

          protected override void OnStart(string[] args)
          {          
              trace.TraceEvent(TraceEventType.Information,1, "In OnStart");
                        
              m_MonitorStatusThread.Start();
              m_myThreadObject.EventRobotActivity += new RobotEventHandler(this._RobotActivity);


          }

		protected override void OnStop()
		{
            trace.TraceEvent(TraceEventType.Information, 1, "Stopping VelbeVio...");
            m_myThreadObject.RequestStop();

            trace.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) 
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.ServiceName = "VelbeVio";
		}
	}
#endregion

    //
    class XML_CancelMessage
    {
        private string             m_sMessageFile;
        private XmlDocument        m_xmlDoc;
        private TraceSource        trace;

        public XML_CancelMessage(string sMessageFile, TraceSource traceIn)
        {
            m_sMessageFile  = sMessageFile;
            m_xmlDoc        = new XmlDocument();
            trace           = traceIn;
        }

        public bool CreateCancelJobMessage(uint nJobID)
        {
            bool fOk    = true;

            try
            {
                trace.TraceEvent(TraceEventType.Information,1, "Cancel Job: {0}", nJobID);
                BuildCancelJobFile(nJobID);
                m_xmlDoc.Save(m_sMessageFile);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Critical, 1, "XML Error creating message. " + e.Message);
                fOk = false;
            }

            return fOk;
        }

	    private bool BuildCancelJobFile(uint nJobID)
	    {
	        bool fOk	= true;

            XmlDeclaration xmlDeclaration = m_xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "no");
            m_xmlDoc.AppendChild(xmlDeclaration);

            //create the root element
            XmlElement messageElem = m_xmlDoc.CreateElement("MESSAGE");
            m_xmlDoc.AppendChild(messageElem);

            //create a type element
            XmlElement typeElem = m_xmlDoc.CreateElement("TYPE");
            messageElem.AppendChild(typeElem);

            XmlText typeText = m_xmlDoc.CreateTextNode("0");
            typeElem.AppendChild(typeText);

            //create a client element
            XmlElement clientElem = m_xmlDoc.CreateElement("CLIENT");
            messageElem.AppendChild(clientElem);

            XmlText clientText = m_xmlDoc.CreateTextNode("LCD");
            clientElem.AppendChild(clientText);

            //create a param_num element
            XmlElement paramNumElem = m_xmlDoc.CreateElement("PARAM_NUM");
            messageElem.AppendChild(paramNumElem);

            XmlText paramNumText = m_xmlDoc.CreateTextNode(nJobID.ToString());
            paramNumElem.AppendChild(paramNumText);
 
	        return fOk;
        }
	}

#region Robot Data Classes
	public class RobotStatus
	{
		public string sSystemStatus;
		public uint nSystemState;
        public uint nSystemError;
		public uint nDiscsRightBin;
		public uint nDiscsLeftBin;
        public uint nInkColorRemain;
        public uint nInkBlackRemain;
        public uint nNumJobsRunning;
        public uint nNumJobsWaiting;
        public uint nDiscsRemainingTotal;
        
		public RobotStatus()
		{
			sSystemStatus   = "";
			nSystemState    = 0;
            nSystemError    = 0;
			nDiscsRightBin  = 0;
			nDiscsLeftBin   = 0;
			nInkColorRemain = 100;
			nInkBlackRemain = 100;
            nNumJobsRunning = 0;
            nNumJobsWaiting = 0;
            nDiscsRemainingTotal = 0;
		}
        
		public void CopyContents(RobotStatus Source, RobotStatus Dest)
		{
			Dest.sSystemStatus   = Source.sSystemStatus;
			Dest.nSystemState    = Source.nSystemState;
            Dest.nSystemError    = Source.nSystemError;
			Dest.nDiscsRightBin  = Source.nDiscsRightBin;
			Dest.nDiscsLeftBin   = Source.nDiscsLeftBin;
			Dest.nInkColorRemain = Source.nInkColorRemain;
			Dest.nInkBlackRemain = Source.nInkBlackRemain;
            Dest.nNumJobsRunning = Source.nNumJobsRunning;
            Dest.nNumJobsWaiting = Source.nNumJobsWaiting;
            Dest.nDiscsRemainingTotal = Source.nDiscsRemainingTotal;
		}
	}

	public class JobStatus
	{
		public string sJobName;
        public uint nJobID;
		public uint nQueueNum;
		public uint nJobState;
        public uint nJobError;
		public uint nDiscsToDo;
		public uint nDiscsCompleted;
		public uint nDiscsGood;
		public uint nDiscsBad;

		public JobStatus()
		{
		}
	}

	public class RobotInfo
	{
	    public string             sRobotName;
	    public uint               nRobotID;
        public string             sRobotFirmware;
	    public DriveInfo          Drive;
        public uint               nMaxDiscsPerBin;
        public uint               nNumDrives;

	    public RobotInfo()
	    {
	        Drive  = new DriveInfo();
	        sRobotName     = "";
	        nRobotID       = 0;
	        sRobotFirmware = "";
	        nMaxDiscsPerBin= 0;
            nNumDrives     = 0;
	    }
	}
#endregion

	public class LCD_Display
	{
		private string m_sLine1;		// contents of line 1
		private string m_sLine2;		// contents of line 2
		private string m_sLine3;		// contents of line 3
		private string m_sLine4;		// contents of line 4

		public LCD_Display()
		{
			m_sLine1 = "";
			m_sLine2 = "";
			m_sLine3 = "";
			m_sLine4 = "";
		}

		public string Line1
		{
			get { return m_sLine1; }

			set { m_sLine1 = value; }
		}

		public string Line2
		{
			get { return m_sLine2; }

			set { m_sLine2 = value; }
		}

		public string Line3
		{
			get { return m_sLine3; }

			set { m_sLine3 = value; }
		}

		public string Line4
		{
			get { return m_sLine4; }

			set { m_sLine4 = value; }
		}
	}

	class XML_AdminSettings
	{
		public string sBinSelection;			// Enable automatic bin selection (enabled/disabled)
		public uint nLeftBinType;				// 0=Mixed 1=Printable, 2=Recordable	
		public uint nRightBinType;				// 0=Mixed 1=Printable, 2=Recordable

        private TraceSource trace;
        private string      m_sSettingsFile;

		// Constructor
		public XML_AdminSettings(string sPath,TraceSource traceIn)
		{
            m_sSettingsFile = sPath + "PTAdminSettings.xml";
            trace               = traceIn;
			sBinSelection		=  "False";
			nLeftBinType		=  0;
			nRightBinType		=  0;
		}

		// Get admin settings from XML file
		public bool GetAdminXMLSettings()
		{
            FileStream myFileStream = null;
            XmlDocument xmlDoc = new XmlDocument();

			// Open FileStream in shared mode so we do not lock the file
			try
			{
				myFileStream = new FileStream(m_sSettingsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

				xmlDoc.Load(myFileStream);
				myFileStream.Close();

			}

			catch (Exception e)
			{
                trace.TraceEvent(TraceEventType.Error, 1, "Exception loading " + m_sSettingsFile + " Error: " + e.Message);
				return false;
			}

			if (xmlDoc != null)
			{
				try
				{
					// Get bin selection settings
					XmlNode BinSelection_Node = xmlDoc.SelectSingleNode("/PTP_ADMIN/SETTINGS_PAGE/BIN_SELECTION");
                    XML_Tools.XmlHelper.GetItemValue(BinSelection_Node, "ENABLED",       ref sBinSelection);
                    XML_Tools.XmlHelper.GetItemValue(BinSelection_Node, "LEFTBIN_TYPE",  ref nLeftBinType);
                    XML_Tools.XmlHelper.GetItemValue(BinSelection_Node, "RIGHTBIN_TYPE", ref nRightBinType);
				}
				catch (Exception e)
				{
                    trace.TraceEvent(TraceEventType.Error, 1, "Exception getting Admin XML Settings. Error: " + e.Message);
					return false;
				}
			}

			return true;
		}
	}

    ///////////////////////////////////////////////////////////////////////////////
    public class WriteReadPrinter
    {
        // Structure and API declarions:
        [ StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
            public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        // P/Invoke functions from winspool.Drv
        [DllImport("winspool.Drv", EntryPoint="OpenPrinterA", SetLastError=true, CharSet=CharSet.Ansi, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, ref uint pd);

        [DllImport("winspool.Drv", EntryPoint="ClosePrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool ClosePrinter( IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint="StartDocPrinterA", SetLastError=true, CharSet=CharSet.Ansi, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint="EndDocPrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool EndDocPrinter( IntPtr hPrinter );

        [DllImport("winspool.Drv", EntryPoint="StartPagePrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool StartPagePrinter( IntPtr hPrinter );

        [DllImport("winspool.Drv", EntryPoint="EndPagePrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool EndPagePrinter( IntPtr hPrinter );

        [DllImport("winspool.Drv", EntryPoint="WritePrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten );

        [DllImport("winspool.Drv", EntryPoint = "SetPrinterData")]
        public static extern int SetPrinterData(IntPtr hPrinter, [MarshalAs(UnmanagedType.LPStr)] string pValueName, Int32 dwType, ref Byte pData, Int32 cbData);

        [DllImport("winspool.Drv", EntryPoint = "GetPrinterData")]
        public static extern int GetPrinterData(IntPtr hPrinter, [MarshalAs(UnmanagedType.LPStr)] string pValueName, ref Int32 pType, ref Byte pData, Int32 nSize, ref Int32 pcbNeeded);

        // SendBytesToPrinter()
        // When the function is given a printer name and an unmanaged array of
        // bytes, the function sends those bytes to the print queue.
        // Returns true on success, false on failure.
        public bool SendBytesToPrinter( string szPrinterName, IntPtr pBytes, Int32 dwCount)
        {
            Int32 dwError = 0, dwWritten = 0;
            IntPtr hPrinter      = new IntPtr(0);
            DOCINFOA di          = new DOCINFOA();
            bool fSuccess = false; // Assume failure unless you specifically succeed.

            di.pDocName          = "XRn Command";
            di.pDataType         = "RAW";

            uint[] pd            = new uint[3];
            pd[2]                = 4;

            //	hPrinter	Identifies the printer object; handle that the OpenPrinter function returns for an open printer.
            //	di			Identifies a DOCINFO structure.
            // If pDataType is NULL, the default data type for the printer will be used. Valid data types are RAW, RAW [FF appended], and RAW [FF auto].
            // The spooler samples the value of the if_autoff RPD keyword to determine which mode to use (PRINTER_DATATYPE_RAW, PRINTER_DATATYPE_RAW_FF_AUTO, or PRINTER_DATATYPE_RAW_FF_APPENDED).
            //
            // Open the printer.
            if (OpenPrinter(szPrinterName, out hPrinter, ref pd[0]))
            {
                // Start a document.
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    // Start a page.
                    if( StartPagePrinter(hPrinter))
                    {
                        fSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);

                        if (fSuccess == false)
                        {
                            dwError = Marshal.GetLastWin32Error();
                        }
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                else
                {
                    dwError = Marshal.GetLastWin32Error();
                }

                ClosePrinter(hPrinter);
            }
            else
            {
                dwError = Marshal.GetLastWin32Error();
            }

            return fSuccess;
        }
        // USE THIS ONE
        public bool WriteBytesToPrinter(string szPrinterName, Byte[] bytes, Int32 dwCount)
        {
            IntPtr pBytes = new IntPtr(0);
            bool       fSuccess = false;

            // Allocate some unmanaged memory for those bytes.
            pBytes = Marshal.AllocCoTaskMem(dwCount);
            Marshal.Copy(bytes, 0, pBytes, dwCount);                
            fSuccess = SendBytesToPrinter(szPrinterName, pBytes, 8);

            // Free the unmanaged memory that you allocated earlier.
            Marshal.FreeCoTaskMem(pBytes);
           
            return fSuccess;
        }

        public static bool ReadBytesFromPrinter( string szPrinterName, Byte[] bytes, Int32 dwCount)
        {
           bool fRet = false;
           IntPtr hPrinter      = new IntPtr(0);
           Int32 cReturnType = 3;
           Int32 cbNeeded;
           DOCINFOA di          = new DOCINFOA();
           Byte[] bStart        = new Byte[2];
           bool fSuccess = true;
           string szValue       = "TORLAFEN";
           Int32 dwValueSize    = 1;
           Int32 dwValueType    = 3; // REG_BINARY
           bStart[0] = 0;
           bStart[1] = 0;
           while (true)
           {
               uint[] pd = new uint[3];

               pd[2] = 4; // PRINTER_ACCESS_USE

               if (OpenPrinter(szPrinterName, out hPrinter, ref pd[0]))
               {
                   if (SetPrinterData(hPrinter, szValue, dwValueType, ref bStart[0], dwValueSize) == 0)
                   {
                       fSuccess = true;
                   }
                   else
                   {
                       int dwError = Marshal.GetLastWin32Error();
                   }

                   cbNeeded = 0;
                   if (fSuccess == true)
                   {
                       if (GetPrinterData(hPrinter, szValue, ref cReturnType, ref bytes[0], 100, ref cbNeeded) == 0)
                       {
                           if (cbNeeded <= 1)
                           {
                               fRet = false;
                               ClosePrinter(hPrinter);
                               break;
                           }
                           else
                           {
                               fRet = true;
                               ClosePrinter(hPrinter);
                               break;
                           }
                       }
                       else
                       {
                           int dwError = Marshal.GetLastWin32Error();
                       }
                   }
                   else
                   {
                       int dwError = Marshal.GetLastWin32Error();
                   }

                   Thread.Sleep(500);
                   ClosePrinter(hPrinter);
               }
           }
           return fRet;
            
        }

        //SendFileToPrinter()
        // When the function is given a file name and a printer name,
        // the function reads the contents of the file and sends the
        // contents to the printer.
        // Presumes that the file contains binary data, usually,
        // PCL.

        public bool SendFileToPrinter(string szPrinterName, string szFileName)
        {
            // Open the file.

            FileStream fs        = new FileStream(szFileName, FileMode.Open);
            BinaryReader br      = new BinaryReader(fs);

            Byte[] bytes         = new Byte[fs.Length]; 

            bool fSuccess        = false;
            IntPtr pUnmanagedBytes=new IntPtr(0);
            int nLength;
            nLength              = System.Convert.ToInt32(fs.Length);

            // Read the contents of the file into the array.
            bytes = br.ReadBytes( nLength );
            br.Close();

            // Allocate some unmanaged memory for those bytes.
            pUnmanagedBytes = Marshal.AllocCoTaskMem( nLength );   

            // Copy the managed byte array into the unmanaged array.
            Marshal.Copy( bytes, 0, pUnmanagedBytes, nLength );

            // Send the unmanaged bytes to the printer.
            fSuccess = SendBytesToPrinter( szPrinterName, pUnmanagedBytes, nLength );

            // Free the unmanaged memory that you allocated earlier.
            Marshal.FreeCoTaskMem( pUnmanagedBytes );

            return fSuccess;
        }

        public WriteReadPrinter()
        {
        }
    }

    ///////////////////////////////////////////////////////////////////////////////
    #region MonitorRobotThread
    public class MonitorRobotThread
    {
        public event RobotEventHandler EventRobotActivity;

        volatile bool       _shouldStop;
        private string      m_sStatusFile;
        private TraceSource trace;
        private RobotStatus m_RobotStatus;

        public MonitorRobotThread(string sStatusFile, TraceSource traceIn)
        {
            trace               = traceIn;
            m_sStatusFile       = sStatusFile;
            m_RobotStatus       = new RobotStatus();
        }


        // This method polls the robot status file and raises an event with the status it read.
        public void DoMonitoring()
        {
            XML_RobotStatus         myXMLRobotStatus = new XML_RobotStatus(m_sStatusFile, trace);

            while (!_shouldStop)
            {
                // Delay for (3 seconds) between each check to give the current state a chance to be displayed
                Thread.Sleep(3000);

                if (myXMLRobotStatus.GetRobotStatusFromXML(ref m_RobotStatus) == true)
                {
                    RobotActivity(m_RobotStatus);
                }
                else
                {
                    Thread.Sleep(50);
                    // Try one more time
                    if (myXMLRobotStatus.GetRobotStatusFromXML(ref m_RobotStatus) == true)
                    {
                        RobotActivity(m_RobotStatus);
                    }
                }
            }

            Console.WriteLine("worker thread: terminating gracefully.");
        }

        public void RequestStop()
        {
            _shouldStop = true;
        }

        private uint RobotActivity(RobotStatus myRobotStatus)
        {
            uint iRval = 0;
            RobotEventArgs myActivity = new RobotEventArgs(myRobotStatus);
            OnRobotActivity(myActivity);

            return iRval;
        }

        protected virtual void OnRobotActivity(RobotEventArgs e)
        {
            if (EventRobotActivity != null)
                EventRobotActivity(this, e);
        }
    }
    #endregion
}
