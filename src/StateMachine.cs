using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections;

namespace VelbeVio
{
    /// <summary>
    /// Responsible for maintaining current state, and transitioning to new states
    /// </summary>
    public class StateMachine
    {
        private XML_State m_XMLState;
		private LCD_DLL m_LCD_DLL;
        private XML_LCDSettings m_LCDSettings;
		private State m_State;
		private TextFormatter m_Args;
        private SystemActions m_SystemActions;
        private ArchiveJobs m_ArchiveJobs;
        private JobInfo m_SelectedArchiveJob;
        private TraceSource trace;
        private XML_AdminSettings m_AdminSettings;
        private XML_RunningJobs m_RunningJobs;
        private JobInfo m_SelectedRunningJob;

        string m_sXML_File;

        bool m_fError;
        uint m_nLastError;
        bool m_fCoverJustOpened;
        uint m_nBacklightLCD;
        uint m_nContrastLCD;
        DateTime m_TimeOfCoverOpenError;
        DateTime m_TimeOfLastStateChange;
        DateTime m_TimeOfKeyPress;
        RobotStatus m_LastRobotStatus;
        uint m_nShowJobsAfterKeypressTimeout;

		public StateMachine(string sXMLpath, string sStatus_File, TraceSource traceIn)
		{
            // Init Trace
            trace = traceIn;

            trace.TraceEvent(TraceEventType.Information, 1, "Creating the State Machine");
            // Create path to XML File containing the special state machine of the LCD
			m_sXML_File = sXMLpath + "LCDStateMachine.xml" ;
            trace.TraceEvent(TraceEventType.Information, 1, "XML State file: " + m_sXML_File);

            // Get LCD specific settings from LCDSettings.xml file
            m_LCDSettings = new XML_LCDSettings(sXMLpath, trace);
            m_LCDSettings.GetLCDXMLSettings();

            // Admin settings are read from a fixed folder, unlike the LCD files, which come from
            // sXMLpath.
            m_AdminSettings = new XML_AdminSettings("c:\\PTPJobs\\", trace);

			// Create state machine
			m_State = new State();

			// Create objects to deal with LCD state machine
			m_Args = new TextFormatter(sStatus_File, trace);
			m_XMLState = new XML_State(m_sXML_File, m_State, trace);
            m_SystemActions = new SystemActions(trace);
            m_ArchiveJobs = new ArchiveJobs(trace);
            m_SelectedArchiveJob = new JobInfo();
            m_RunningJobs = new XML_RunningJobs(sStatus_File, trace);
            m_SelectedRunningJob = new JobInfo();

            // Instantiate and Init LCD
            m_LCD_DLL = new LCD_DLL(trace);

            // The constructor blocks, retrying every 5 seconds, until the LCD starts. Nothing
            // below runs without a working display.
            while (m_LCD_DLL.InitLCD() == false)
            {
                Thread.Sleep(5000);
            }

            // Delegates: tell everyone we are listening for updates
            m_LCD_DLL.EventButtonPressed += new ButtonEventHandler(_ButtonPressed);

            // Set default values
            SetBacklight(m_LCDSettings.nBackLightDefault);
            // m_nBacklightLCD and m_nContrastLCD are still 0 here, so nonzero defaults are always
            // sent. A default of 0 would be skipped by the change check.
            SetContrast(m_LCDSettings.nContrastDefault);

            // Initialize boot state of LCD
            SetBootStateLCD();

            // Start LCD to look for button presses
            m_LCD_DLL.StartButtonMonitor(50);

            // Tell user to hold their horses till we load the LCD state machine
            m_LCD_DLL.set4Lines("XRn Disc Publisher", "Loading states", "Please wait...", "");

            // Disable printer cartridge button.
            trace.TraceEvent(TraceEventType.Verbose, 1, "Disable printer cartridge button");
            PrinterCommands myPrinterCommands = new PrinterCommands();
            // The cartridge button is disabled on its own thread so the constructor does not wait
            // for the printer command.
            Thread CartridgeDisableThread = new Thread(new ThreadStart(myPrinterCommands.DisableCartridgeChangeButton));
            CartridgeDisableThread.Start();

            m_fError = false;
            m_nLastError = 0;
            m_TimeOfKeyPress = new DateTime();
            m_fCoverJustOpened = false;

            // Init LCD properties on each refresh, just to make
            // sure the LCD matches what we've got in the State Machine:
            // no setting is uint.MaxValue, so the next value is always sent, a dim value of 0 too.
            m_nBacklightLCD = uint.MaxValue;
            m_nContrastLCD = uint.MaxValue;

            m_LastRobotStatus = new RobotStatus();
            
            // The timeout starts at the configured value. A transition to the running-jobs screen
            // can later set it to 0.
            m_nShowJobsAfterKeypressTimeout = m_LCDSettings.nShowJobsAfterKeypressTimeout;

		}


        private void SetBootStateLCD()
        {
            string LCDLine1 = "";
            string LCDLine2 = "";
            string LCDLine3 = "";
            string LCDLine4 = "";

            trace.TraceEvent(TraceEventType.Information, 1, "Checking Boot State");
            // Ping LCD
            if (m_LCD_DLL.PingLCD())
            {
                // Reset the LCD
                m_LCD_DLL.ResetLCD();
                // Gives the LCD time to finish its reset before the lines are read back.
                Thread.Sleep(2000);

                // Get the lines currently shown on the LCD
                if ( m_LCD_DLL.GetLineFromLCD(ref LCDLine1, 1) &&
                     m_LCD_DLL.GetLineFromLCD(ref LCDLine2, 2) &&
                     m_LCD_DLL.GetLineFromLCD(ref LCDLine3, 3) &&
                     m_LCD_DLL.GetLineFromLCD(ref LCDLine4, 4) )
                {
                    // The power-up text and special characters are written only when the stored
                    // boot screen differs, which saves a write to the LCD's boot state on every
                    // start.
                    if ((LCDLine1.Trim() != m_LCDSettings.sPowerUp_Line1) ||
                        (LCDLine2.Trim() != m_LCDSettings.sPowerUp_Line2) ||
                        (LCDLine3.Trim() != m_LCDSettings.sPowerUp_Line3) ||
                        (LCDLine4.Trim() != m_LCDSettings.sPowerUp_Line4) ) 
                    {
                        trace.TraceEvent(TraceEventType.Information, 1, " +++ Current state is NOT default boot state +++");
                        // Current state is not the default prompt, so update it
                        if (m_LCD_DLL.set4Lines(m_LCDSettings.sPowerUp_Line1, m_LCDSettings.sPowerUp_Line2, m_LCDSettings.sPowerUp_Line3, m_LCDSettings.sPowerUp_Line4))
                        {
                            trace.TraceEvent(TraceEventType.Information, 1, " $$$ Setting Current State as Boot state $$$");
                            // Define CD Slot Icon
                            byte[] nCDSlot = new byte[] { 00, 00, 00, 01, 13, 15, 07, 02};								       
                            m_LCD_DLL.CreateSpecialChar(0, ref nCDSlot);

                            // Define Plus Minus Icon
                            byte[] nPlusMinus = new byte[] { 24, 56, 48, 32, 32, 00, 00, 00} ;
                            m_LCD_DLL.CreateSpecialChar(1, ref nPlusMinus);

                            m_LCD_DLL.SetCurrentStateAsBootState();
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Information, 1, "Boot state matched - continue...");
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Information, 1, " GetLineFrom LCD failed ");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 1, " LCD Ping failed ");
            }
        }

        private void SetBacklight(uint nValue)
        {
            // Don't set the value unless we have to.  Excessive setting
            // slows down the process.  Set it only when we've changed
            // the value.
            if (nValue != m_nBacklightLCD)
            {
                trace.TraceEvent(TraceEventType.Information, 1, "Setting Backlight to {0}.  Old Value was {1}.", nValue, m_nBacklightLCD);
                m_LCD_DLL.setBackLight(nValue);
                m_nBacklightLCD = nValue;
            }
        }

        private void SetContrast(uint nValue)
        {
            // Don't set the value unless we have to.  Excessive setting
            // slows down the process.  Set it only when we've changed
            // the value.
            if (nValue != m_nContrastLCD)
            {
                trace.TraceEvent(TraceEventType.Information, 1, "Setting Contrast to {0}.  Old Value was {1}.", nValue, m_nContrastLCD);
                m_LCD_DLL.setContrast(nValue);
                m_nContrastLCD = nValue;
            }

        }
		/// <summary>
		/// Delegate method. Called when a button has been pressed
		/// </summary>
		private void _ButtonPressed(object sender, ButtonEventArgs e)
		{
            ArrayList myTransitions = new ArrayList();
			
            // Get the last button which was pressed
            int nButtonPressed = e.PressedButton;

            trace.TraceEvent(TraceEventType.Verbose, 1, Enum.GetName(typeof(LCD_Button), nButtonPressed) + " Button Pressed");

            // Save the time of the keypress for the time-out condition
            m_TimeOfKeyPress = System.DateTime.Now;
            m_TimeOfLastStateChange = System.DateTime.Now;


            // Sets Backlight, and Contrast back to default
            SetBacklight(m_LCDSettings.nBackLightDefault);
            SetContrast(m_LCDSettings.nContrastDefault);
			
            myTransitions = m_State.GetTransitions();


            foreach(StateTransition myTransition in myTransitions)
            {
                // Transitions are matched to the button by enum name, ignoring case, so the XML
                // event names must spell the LCD_Button names.
                if (Enum.GetName(typeof(LCD_Button),nButtonPressed).ToLower() == myTransition.sEvent.ToLower())
                {
                    // We've got a valid event - check to see if we got a line selected
                    trace.TraceEvent(TraceEventType.Verbose, 1, "EVENT matched");
                    // A positive LineSelected means the state has a selectable menu, and
                    // navigation and Enter go through the selector logic. Otherwise the
                    // transition's own action runs directly, as on the copies screen.
                    if (m_State.LineSelected > 0)
                    {
                        string sAction = myTransition.sAction.ToLower();
                        string sNextState = myTransition.sNextState;

                        if (sAction.CompareTo("line_selected") == 0)
                        {
                            Button_LineSelected(ref sAction, ref sNextState);
                        }
                        else if (sAction.CompareTo("act_selector_up") == 0)
                        {
                            sNextState = Button_SelectorUp(sNextState);
                        }
                        else if (sAction.CompareTo("act_selector_down") == 0)
                        {
                            sNextState = Button_SelectorDown(sNextState);
                        }

                        // The selector handlers return the current state name, so up and down
                        // re-enter the same state just to redraw it with the selector on its new
                        // line.
                        SetStateFromXML(sNextState, false);
                    }
                    else
                    {
                        // We don't have a line selected, and we're in the archive job copies selection screne
                        string sAction = myTransition.sAction.ToLower();
                        string sNextState = myTransition.sNextState;
                        
                        if (sAction == "act_copies_plus")
                        {
                            // Increment, up to 999
                            if (m_SelectedArchiveJob.nCopies < 999)
                            {
                                m_SelectedArchiveJob.nCopies++;
                            }
                        }
                        else if (sAction == "act_copies_minus")
                        {
                            // Decrementing from 1 wraps to 50 instead of stopping at 1. Pressing
                            // plus stops at 999.
                            m_SelectedArchiveJob.nCopies--;

                            // Don't let copies go below 1 - if we do, 
                            // default to 50.
                            if (m_SelectedArchiveJob.nCopies <= 0)
                            {
                                m_SelectedArchiveJob.nCopies = 50;
                            }
                        }
                        

                        // PerformAction may replace sNextState, for example with
                        // ST_not_allowed_jobs_running, so it has to run before the state change
                        // that uses it.
                        PerformAction(ref sNextState, sAction);
                        SetStateFromXML(sNextState, false);
                    }

                    // Going to the running-jobs screen zeroes the keypress timeout, so the running
                    // screen and the cover-open and error checks are not held back by this
                    // keypress. Any other transition restores the configured timeout. Only the
                    // first matching transition is handled.
                    if (myTransition.sNextState != "ST_jobs_running")
                    {
                        m_nShowJobsAfterKeypressTimeout = m_LCDSettings.nShowJobsAfterKeypressTimeout;
                        break;
                    }
                    else
                    {
                        m_nShowJobsAfterKeypressTimeout = 0; // Override LCD timeout
                        break;
                    }
                }
            }

		}	// End Event Handler

        private void PerformAction(ref string sNextState, string sAction)
        {
            // No valid action, do nothing
            if ((sAction == null) || (sAction == ""))
            {
                return;
            }

            // Maintenance actions are refused while any job runs. The running-job list is
            // enumerated again here so the count is current, not taken from the last robot status.
            if ((sAction == "act_clean_print") ||
                (sAction == "act_install_cartridge") ||
                (sAction == "act_one_disc_calibrate"))
            {
                // Check if anything else is running before cleaning
                m_RunningJobs.EnumRunningJobs();
                if (m_RunningJobs.RunningJobsCount() >= 1)
                {
                    trace.TraceEvent(TraceEventType.Information, 1, "Jobs running - cannot perform action: " + sAction);
                    sNextState = "ST_not_allowed_jobs_running";
                    return;
                }
            }
            // Cancel works on the running job chosen on the confirm screen. Every other action is
            // given the selected archive job.
            if (sAction == "act_cancel_job")
            {
                m_SystemActions.DoActions(sAction, m_SelectedRunningJob, m_RunningJobs.RunningJobList());
                return;
            }


            if (sAction == "act_clean_print")
            {
                // Cleaning is sent only when both inks show some remaining. An empty cartridge
                // redirects to ST_needs_cartridge, and nothing is sent to SystemActions.
                if ((m_LastRobotStatus.nInkColorRemain == 0) || (m_LastRobotStatus.nInkBlackRemain == 0))
                {
                    sNextState = "ST_needs_cartridge";
                }
                else
                {
                    m_SystemActions.DoActions(sAction, m_SelectedArchiveJob, m_RunningJobs.RunningJobList());
                }
            }
            else
            {
                m_SystemActions.DoActions(sAction, m_SelectedArchiveJob, m_RunningJobs.RunningJobList());
            }

        }



        /// <summary>
        /// Moves the selector down one after a button is pressed
        /// </summary>
        private string Button_SelectorDown(string sNextState)
        {
            if (m_State.GetLCDLine(m_State.LineSelected).fSelector == true)
            {
                if (m_State.StateNameCurrent == "ST_archived_jobs_list")
                {
                    m_State.LineSelected++;

                    // Moving past line 4 turns the page only if more jobs remain beyond the
                    // current page. With 9 jobs on page 2, 9 > 8 moves to page 3, line 1. With
                    // exactly 8 jobs the selector stays on line 4.
                    if (m_State.LineSelected > m_State.NumLcdLines)
                    {
                        if (m_ArchiveJobs.ArchiveJobCount() > (m_State.ArchiveJobsPageNum * m_State.NumLcdLines))
                        {
                            m_State.ArchiveJobsPageNum++;
                            m_State.LineSelected = 1;
                        }
                        else
                        {
                            m_State.LineSelected = m_State.NumLcdLines;
                        }
                    }
                    else if (m_State.GetLCDLine(m_State.LineSelected).fSelector == false)
                    {
                        m_State.LineSelected--;
                    }
                }
                else if (m_State.StateNameCurrent == "ST_cancel_jobs_list")
                {
                    m_State.LineSelected++;

                    if (m_State.LineSelected > m_State.NumLcdLines)
                    {
                        if (m_RunningJobs.RunningJobsCount() > (m_State.RunningJobsPageNum * m_State.NumLcdLines))
                        {
                            m_State.RunningJobsPageNum++;
                            m_State.LineSelected = 1;
                        }
                        else
                        {
                            m_State.LineSelected = m_State.NumLcdLines;
                        }
                    }
                    else if (m_State.GetLCDLine(m_State.LineSelected).fSelector == false)
                    {
                        m_State.LineSelected--;
                    }
                }
                else
                {
                    // Plain menus have no paging, so the selector stays on the selectable lines 1 to 4.
                    if (m_State.LineSelected < m_State.NumLcdLines && m_State.GetLCDLine(m_State.LineSelected + 1).fSelector)
                    {
                        m_State.LineSelected++;
                    }
                }
            }

            sNextState = m_State.StateNameCurrent;
            return sNextState;
        }

        /// <summary>
        /// Moves the selector up one after a button is pressed
        /// </summary>
        private string Button_SelectorUp(string sNextState)
        {
            if (m_State.GetLCDLine(m_State.LineSelected).fSelector == true)
            {
                if (m_State.StateNameCurrent == "ST_archived_jobs_list")
                {
                    m_State.LineSelected--;
                    // Moving above line 1 goes back one page and lands on line 4. On page 1 the
                    // selector stays on line 1.
                    if (m_State.LineSelected < 1)
                    {
                        if (m_State.ArchiveJobsPageNum > 1)
                        {
                            m_State.ArchiveJobsPageNum--;
                            m_State.LineSelected = m_State.NumLcdLines;
                        }
                        else
                        {
                            m_State.LineSelected = 1;
                        }
                    }
                }
                else if (m_State.StateNameCurrent == "ST_cancel_jobs_list")
                {
                    m_State.LineSelected--;

                    if (m_State.LineSelected < 1)
                    {
                        if (m_State.RunningJobsPageNum > 1)
                        {
                            m_State.RunningJobsPageNum--;
                            m_State.LineSelected = m_State.NumLcdLines;
                        }
                        else
                        {
                            m_State.LineSelected = 1;
                        }
                    }
                }
                else
                {
                    if (m_State.LineSelected > 1 && m_State.GetLCDLine(m_State.LineSelected - 1).fSelector)
                    {
                        m_State.LineSelected--;
                    }
                }

            }

            sNextState = m_State.StateNameCurrent;
            return sNextState;
        }

        /// <summary>
        /// Selector is on a new line, and the Enter key was
        /// pressed, so this needs special handling
        /// </summary>
        private void Button_LineSelected(ref string sAction, ref string sNextState)
        {
            // The Enter key has been pressed, we have two new values - an action,
            // and a new state to transition to
            sAction = m_State.GetLCDLine(m_State.LineSelected).sAction;
            sNextState = m_State.GetLCDLine(m_State.LineSelected).sNextState;
            // The action runs before the list checks below, so a refusal from PerformAction
            // replaces sNextState and none of those branches match.
            PerformAction(ref sNextState, sAction);


            // The current selection is a list of archived jobs, so get
            // the job, and transition it to the next state, where 
            // an individual job is chosen.
            if (sNextState == "ST_archived_jobs_list")
            {

                // Get archive jobs from queue and print hold folders
                m_ArchiveJobs.EnumArchiveJobs();

                // If return number is < 1, there's no archived jobs
                if (m_ArchiveJobs.ArchiveJobCount() < 1)
                {
                    sNextState = "ST_archived_jobs_none";
                }
            }

            //  Get the name of the selected, archived job
            else if (sNextState == "ST_archived_job_copies")
            {

                GetSelectedArchiveJob(m_State.LineSelected, m_State.ArchiveJobsPageNum, ref m_SelectedArchiveJob);

            }

            else if (sNextState == "ST_cancel_jobs_list")
            {
                m_RunningJobs.EnumRunningJobs();
                // With nothing running there is nothing to cancel, so the menu stays on the
                // current state.
                if (m_RunningJobs.RunningJobsCount() < 1)
                {
                    sNextState = m_State.StateNameCurrent;
                }
            }

            else if (sNextState == "ST_cancel_job_confirm")
            {
                GetSelectedRunningJob(m_State.LineSelected, m_State.RunningJobsPageNum, ref m_SelectedRunningJob);
            }
        }

        /// <summary>
        /// Sets the current LCD state to one of the states defined in the XML file
        /// </summary>
        public bool SetStateFromXML(string sNewState, bool fError)
        {

            // Override the Idle state if we have jobs running.  This way if
            // we're remoted into the printer, and we restart the LCD Menu 
            // service, it will still show jobs running.

            if ((sNewState == "ST_idle_state") && (m_LastRobotStatus.nNumJobsRunning >= 1))
            {
                sNewState = "ST_jobs_running";
                trace.TraceEvent(TraceEventType.Verbose, 1, "Jobs running - override Idle state to: " + sNewState);
            }

            trace.TraceEvent(TraceEventType.Verbose, 1, "Setting state to: " + sNewState);
            trace.TraceEvent(TraceEventType.Verbose, 1, "Num Jobs running: " + m_LastRobotStatus.nNumJobsRunning.ToString());

            m_TimeOfLastStateChange = System.DateTime.Now;
			// State name and LastErrorFreeState change only when the XML state loads. On failure
			// the XML error text is shown on line 1 and the current state name is left unchanged.
			if (m_XMLState.SetState(sNewState) == true)
			{
                trace.TraceEvent(TraceEventType.Information, 1, " **** State updated to: {0} ****", sNewState);
				m_State.StateNameCurrent = sNewState;
                if (fError == false)
                {
                    // Set the last state before an error
                    m_State.LastErrorFreeState = sNewState;
                }
				UpdateLCD_Lines();
			}
			else
			{
                trace.TraceEvent(TraceEventType.Critical, 1, "Error updating state to:" + sNewState);
				m_State.GetLCDLine(1).sLineNotFormatted = m_XMLState.sXMLError;
				m_State.GetLCDLine(2).sLineNotFormatted = "";
				m_State.GetLCDLine(3).sLineNotFormatted = "";
				m_State.GetLCDLine(4).sLineNotFormatted = "";
				UpdateLCD_Lines();
			}
            return true;
        }


        /// <summary>
        /// Update all LCD Lines
        /// </summary>
        private void UpdateLCD_Lines()
        {
            LCD_Display myLCD_Display = new LCD_Display();

            // Update lines
            myLCD_Display.Line1 = this.FormatLine(1);
            myLCD_Display.Line2 = this.FormatLine(2);
            myLCD_Display.Line3 = this.FormatLine(3);
            myLCD_Display.Line4 = this.FormatLine(4);
            m_LCD_DLL.set4Lines(myLCD_Display.Line1, myLCD_Display.Line2, myLCD_Display.Line3, myLCD_Display.Line4);
        }

		/// <summary>
		/// Add pertinant information to each LCD Line
		/// </summary>
		private string FormatLine(uint nLineNum)
		{
			string sOutput = "";

            // Get the current text args
            if (m_State.GetLCDLine(nLineNum).FormatterArgs().Count == 1)
            {
                string sFirstArg = m_Args.GetArgValue(m_State.GetLCDLine(nLineNum).FormatterArgs()[0].ToString());

                // The selector mark appears only on the line that is both selectable and currently
                // selected. Other lines get a space, so the text stays the same width.
                if (sFirstArg.ToLower() == "selector")
                {
                    if ((m_State.GetLCDLine(nLineNum).fSelector == true) && (m_State.LineSelected == nLineNum))
                    {
                        sFirstArg = m_State.sSelector;
                    }
                    else
                    {
                        sFirstArg = " ";
                    }
                }
                else if (sFirstArg.ToLower() == "arg_selected_archive_job")
                {
                    sFirstArg = Path.GetFileNameWithoutExtension(m_SelectedArchiveJob.sFileName);

                }
                else if (sFirstArg.ToLower() == "arg_copies")
                {
                    sFirstArg = m_SelectedArchiveJob.nCopies.ToString();
                }
                else if (sFirstArg.ToLower() == "arg_selected_job_to_cancel")
                {
                    sFirstArg = Path.GetFileNameWithoutExtension(m_SelectedRunningJob.sFileName);
                }

                else if (sFirstArg.ToLower() == "arg_leftbin_disc_type")
                {
                    sFirstArg = GetBinTypeString(m_AdminSettings.nLeftBinType);
                }

                else if (sFirstArg.ToLower() == "arg_rightbin_disc_type")
                {
                    sFirstArg = GetBinTypeString(m_AdminSettings.nRightBinType);
                }

                else if (sFirstArg.ToLower() == "arg_robot_error")
                {
                    sFirstArg = m_nLastError.ToString();
                }



                sOutput = String.Format(m_State.GetLCDLine(nLineNum).sLineNotFormatted, sFirstArg);
            }
            else if (m_State.GetLCDLine(nLineNum).FormatterArgs().Count > 1 )
            {
                string sSelectorArg = m_Args.GetArgValue(m_State.GetLCDLine(nLineNum).FormatterArgs()[0].ToString());
                string sListArg = m_Args.GetArgValue(m_State.GetLCDLine(nLineNum).FormatterArgs()[1].ToString());

                if (sListArg.ToLower() == "arg_archived_job")
                {
                    // Rendering the list overwrites m_SelectedArchiveJob with whichever job is on
                    // this line. After a redraw it holds the job on the last filled line, not the
                    // highlighted one, so Button_LineSelected looks it up again from LineSelected
                    // before the copies screen.
                    if (GetSelectedArchiveJob(nLineNum, m_State.ArchiveJobsPageNum, ref m_SelectedArchiveJob) == true)
                    {
                        sListArg = Path.GetFileNameWithoutExtension(m_SelectedArchiveJob.sFileName);
                        // Job names are cut to 18 characters to fit beside the selector on the LCD
                        // row.
                        TextFormatter.ShortenJobNameText(ref sListArg, 18);
                    }
                    else
                    {
                        sSelectorArg = "";
                        sListArg = "";
                        // No archived job fills this line, so it is blanked and loses its selector
                        // flag. Button_SelectorDown reads this flag to step the selector back,
                        // which keeps it off empty rows on the last page.
                        m_State.GetLCDLine(nLineNum).fSelector = false;
                    }
                }
                else if (sListArg.ToLower() == "arg_running_job")
                {
                    // As with archived jobs, drawing each row reassigns m_SelectedRunningJob. The
                    // job to cancel is fetched again from the selected line when the confirm state
                    // is entered.
                    if (GetSelectedRunningJob(nLineNum, m_State.RunningJobsPageNum, ref m_SelectedRunningJob) == true)
                    {
                        sListArg = Path.GetFileNameWithoutExtension(m_SelectedRunningJob.sFileName);
                        TextFormatter.ShortenJobNameText(ref sListArg, 18);
                    }
                    else
                    {
                        sSelectorArg = "";
                        sListArg = "";
                        m_State.GetLCDLine(nLineNum).fSelector = false;
                    }
                }

                if (sSelectorArg.ToLower() == "selector")
                {
                    if ((m_State.GetLCDLine(nLineNum).fSelector == true) && (m_State.LineSelected == nLineNum))
                    {
                        sOutput = String.Format(m_State.GetLCDLine(nLineNum).sLineNotFormatted, m_State.sSelector, sListArg);
                    }
                    else
                    {
                        sOutput = String.Format(m_State.GetLCDLine(nLineNum).sLineNotFormatted, " ", sListArg);
                    }
                }
                else
                {
                    sOutput = String.Format(m_State.GetLCDLine(nLineNum).sLineNotFormatted, sSelectorArg, sListArg);
                }
            }
            else
            {
                sOutput = m_State.GetLCDLine(nLineNum).sLineNotFormatted;
            }

			return sOutput;
		}

        private string GetBinTypeString(uint nBinType)
        {
            string sReturnStr = "";

            switch ((DiscTypes)nBinType)
            {
                case DiscTypes.CD:       sReturnStr = "CD-R";      break;
                case DiscTypes.DVD:      sReturnStr = "DVD-R";     break;
                case DiscTypes.DVD_DL:   sReturnStr = "DVD-R DL";  break;
                case DiscTypes.BluRay:   sReturnStr = "BD-R";      break;
                case DiscTypes.BluRayDL: sReturnStr = "BD-R DL";   break;
                default:    sReturnStr = "?";         break;
            }
            return sReturnStr;
        }


        private bool GetSelectedArchiveJob(uint nLineNum, uint nPageNum, ref JobInfo myJobInfo)
        {
            bool         fRet = false;
            ArrayList    myArchiveList = new ArrayList();

            myArchiveList = m_ArchiveJobs.ArchiveJobList();
            // Page and line are both 1-based and each page holds four lines, so page 2, line 3
            // gives index (2-1)*4 + (3-1) = 6. Returns false and leaves the ref argument untouched
            // when the index is past the end of the list.
            uint nSelectedJobIdx = ((nPageNum - 1) * m_State.NumLcdLines) + (nLineNum - 1);
            if (nSelectedJobIdx < myArchiveList.Count)
            {
                myJobInfo = (JobInfo)myArchiveList[(int)nSelectedJobIdx];
                fRet = true;
            }

            return fRet;
        }

        private bool GetSelectedRunningJob(uint nLineNum, uint nPageNum, ref JobInfo myJobInfo)
        {
            bool fRet = false;
            ArrayList myRunningList = new ArrayList();

            myRunningList = m_RunningJobs.RunningJobList();
            // Same 1-based paging as the archive list: four running jobs per page, so page 3, line
            // 1 maps to index 8. Returns false without touching the ref argument when no job
            // exists at that slot.
            uint nSelectedJobIdx = ((nPageNum - 1) * m_State.NumLcdLines) + (nLineNum - 1);
            if (nSelectedJobIdx < myRunningList.Count)
            {
                myJobInfo = (JobInfo)myRunningList[(int)nSelectedJobIdx];
                fRet = true;
            }

            return fRet;
        }
        
        public void EventRobotActivity(RobotStatus myRobotStatus)
        {
            // An empty system status string means no status was read, so ShowNoStatus runs instead
            // of the state checks. The status is still saved below.
            if (myRobotStatus.sSystemStatus == "")
            {
                ShowNoStatus();
            }
            else
            {
                // System state 2 is treated as an error. Any other value first clears the error
                // screen, then handles running jobs or idle checks.
                if (myRobotStatus.nSystemState == 2)    // Error occurring
                {
                    UpdateErrorStatus(myRobotStatus);
                }
                else
                {
                    // If there is no error condition,
                    if (m_fError == true)
                    {
                        RestoreStateAfterError();
                    }
                    else
                    {
                        if (myRobotStatus.nNumJobsRunning >= 1)
                        {
                            ShowRunningJobs(myRobotStatus);
                        }
                        else if ((m_State.StateNameCurrent == "ST_jobs_running") || 
                                 (m_State.StateNameCurrent == "ST_job_cancelled"))
                        {
                            ResetToIdleState();
                        }
                        else
                        {
                            CheckForIdleStateChanges(myRobotStatus);
                        }
                    }

                    // Clearing the flags after the non-error branches means the next error starts
                    // fresh, and a new cover-open event gets a new timestamp.
                    ClearErrorConditions();
                }
            }


            // Save the last Robot Status
            m_LastRobotStatus.CopyContents(myRobotStatus, m_LastRobotStatus);
        }

        private void ShowNoStatus()
        {
            // The no-status screen waits for the keypress timeout, so a user who is still
            // navigating keeps their menu.
            if (TimeSpanSecondsExceeded(m_TimeOfKeyPress, m_nShowJobsAfterKeypressTimeout) == true)
            {
                if (m_State.StateNameCurrent != "ST_no_robot_status")
                {
                    trace.TraceEvent(TraceEventType.Information, 1, "No robot status");
                    SetErrorState("ST_no_robot_status");
                }
            }
        }

        private void ClearErrorConditions()
        {
            m_fError = false;
            m_fCoverJustOpened = false;
        }

        /// <summary>
        /// Checks to see if we have to change something in the idle state 
        /// (i.e. dim the back light)
        /// </summary>
        private void CheckForIdleStateChanges(RobotStatus myRobotStatus)
        {
            TimeSpan SinceLastStateChanged = new TimeSpan();
            SinceLastStateChanged = (DateTime.Now) - m_TimeOfLastStateChange;
            

            // The dim timeout is in minutes while the other timeouts are in seconds. Resetting the
            // timestamp means dimming repeats only every full timeout period.
            if (SinceLastStateChanged.TotalMinutes >= m_LCDSettings.nBacklightDimTimeout)
            {
                trace.TraceEvent(TraceEventType.Information, 1, "{0} minutes of inactivity - dim the LCD", SinceLastStateChanged.TotalMinutes);
                SetBacklight(m_LCDSettings.nBackLightDimValue);
                SetContrast(m_LCDSettings.nContrastDimValue);

                m_TimeOfLastStateChange = System.DateTime.Now;
            }

            // Maybe we missed it and didn't catch that we changed inks
            // so update it.
            if ((m_LastRobotStatus.nInkColorRemain != myRobotStatus.nInkColorRemain) ||
                (m_LastRobotStatus.nInkBlackRemain != myRobotStatus.nInkBlackRemain))
            {
                trace.TraceEvent(TraceEventType.Information, 1, "No jobs running but robot ink changed - set State again");
                SetStateFromXML(m_State.StateNameCurrent, false);
            }

        }

        /// <summary>
        /// After a job cancel, and the jobs are complete, we need to go back to the
        /// idle state.
        /// </summary>
        private void ResetToIdleState()
        {
            trace.TraceEvent(TraceEventType.Information, 1, "Running jobs completed - go back to main menu");
            SetStateFromXML("ST_idle_state", false);
        }

        /// <summary>
        /// When jobs are running, show how many are left
        /// </summary>
        private void ShowRunningJobs(RobotStatus myRobotStatus)
        {
            // Reset this back lights, nothing is happening on the printer
            SetBacklight(m_LCDSettings.nBackLightDefault);
            SetContrast(m_LCDSettings.nContrastDefault);

            // If we have jobs running, and we've waited the keypress timeout, show
            // the running screen

            if ((TimeSpanSecondsExceeded(m_TimeOfKeyPress, m_nShowJobsAfterKeypressTimeout) == true) &&
                (m_State.StateNameCurrent != "ST_jobs_running"))
            {
                // Change state to running jobs
                trace.TraceEvent(TraceEventType.Information, 1, "Jobs running and no keypress for a while - show running status");
                SetStateFromXML("ST_jobs_running", false);
            }
            else
            {
                // If anything important changed while on the running jobs page, like colors or
                // black ribbons, update it.
                if (DidRunningStatusChange(myRobotStatus) == true)
                {
                    if (m_State.StateNameCurrent == "ST_jobs_running")
                    {
                        // Change state to running jobs again, to update the status
                        trace.TraceEvent(TraceEventType.Information, 1, "Jobs running and status changed - update running status");
                        SetStateFromXML("ST_jobs_running", false);
                    }
                }
            }

        }

        private bool DidRunningStatusChange(RobotStatus myRobotStatus)
        {
            bool fRet = false;

            if ((myRobotStatus.nInkColorRemain      != m_LastRobotStatus.nInkColorRemain) ||
                (myRobotStatus.nInkBlackRemain      != m_LastRobotStatus.nInkBlackRemain) ||
                (myRobotStatus.nNumJobsRunning      != m_LastRobotStatus.nNumJobsRunning) ||
                (myRobotStatus.nDiscsRemainingTotal != m_LastRobotStatus.nDiscsRemainingTotal)) 
            {
                trace.TraceEvent(TraceEventType.Verbose, 1, "Current Color = {0}  Last = {1}", myRobotStatus.nInkColorRemain, m_LastRobotStatus.nInkColorRemain);
                trace.TraceEvent(TraceEventType.Verbose, 1, "Current Black = {0}  Last = {1}", myRobotStatus.nInkBlackRemain, m_LastRobotStatus.nInkBlackRemain);
                trace.TraceEvent(TraceEventType.Verbose, 1, "Current Jobs Running = {0}  Last = {1}", myRobotStatus.nNumJobsRunning, m_LastRobotStatus.nNumJobsRunning);
                trace.TraceEvent(TraceEventType.Verbose, 1, "Current Discs Remaining = {0}  Last = {1}", myRobotStatus.nDiscsRemainingTotal, m_LastRobotStatus.nDiscsRemainingTotal);
                fRet = true;
            }
            

            return fRet;
        }

        /// <summary>
        /// Determines if the last printer state changed within the specified time period
        /// </summary>
        private bool TimeSpanSecondsExceeded(DateTime LastEvent, uint nSecondsTimeout)
        {
            bool fRet = false;
            TimeSpan Difference = new TimeSpan();
            Difference = (DateTime.Now) - LastEvent;

            if (Difference.TotalSeconds >= nSecondsTimeout)
            {
                fRet = true;
            }
            return fRet;
        } // TimeSpanSecondsExceeded

        /// <summary>
        /// Determines if the last printer state changed within the specified time period
        /// </summary>
        private bool TimeSpanSecondsWithin(DateTime LastEvent, uint nSecondsTimeout)
        {
            bool fRet = false;
            TimeSpan Difference = new TimeSpan();
            Difference = (DateTime.Now) - LastEvent;

            if (Difference.TotalSeconds <= nSecondsTimeout)
            {
                fRet = true;
            }
            return fRet;
        } // TimeSpanSecondsWithin

        /// <summary>
        /// When erros are gone, go back to the state we were in 
        /// before we saw the error
        /// </summary>
        private void RestoreStateAfterError()
        {
            trace.TraceEvent(TraceEventType.Information, 1, "Robotic Error gone. Reset to last state: {0}", m_State.LastErrorFreeState);
            SetStateFromXML(m_State.LastErrorFreeState, false);

        }


        /// <summary>
        /// Update the error state
        /// </summary>
        private void UpdateErrorStatus(RobotStatus myRobotStatus)
        {

            // An error condition is happening - error conditions are generally
            // important, so we want the backlight to be the default - 
            // in case we missed something, this makes it more visible
            SetBacklight(m_LCDSettings.nBackLightDefault);
            SetContrast(m_LCDSettings.nContrastDefault);

            m_RunningJobs.EnumRunningJobs();

            // If the Error is cover open, just make sure we've got jobs running
            // before we switch to that screen
            if (myRobotStatus.nSystemError == 0x000F)
            {
                // Only if we're sure the cover is open, jobs are running
                // or we're not in the cover open error screen

                if ((m_State.StateNameCurrent != "ST_error_cover_open") &&
                    (m_RunningJobs.RunningJobsCount() >= 1))
                {
                    // Track the time of this first cover open event
                    if (m_fCoverJustOpened == false)
                    {
                        m_TimeOfCoverOpenError = System.DateTime.Now;
                        m_fCoverJustOpened = true;
                    }

                    // Make sure the cover open error condition lasts a while -
                    // we sometimes see this flicker on and off

                    if ((TimeSpanSecondsExceeded(m_TimeOfCoverOpenError, m_LCDSettings.nCoverOpenTimeout) == true) &&
                        (TimeSpanSecondsExceeded(m_TimeOfKeyPress, m_nShowJobsAfterKeypressTimeout) == true))
                    {
                        trace.TraceEvent(TraceEventType.Information, 1, "Show cover open error - it's been {0} seconds", m_LCDSettings.nCoverOpenTimeout);
                        m_nLastError = myRobotStatus.nSystemError;
                        m_fError = true;
                        SetErrorState("ST_error_cover_open");

                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 1, "Cover open error - but don't show yet");
                    }
                }
            }
            else
            {
                m_fCoverJustOpened = false;
                m_nLastError = myRobotStatus.nSystemError;

                // If m_fError wasn't set, we've got an error that should display, but hasn't
                // been shown yet, so we will want to display this now.  It's important to also
                // make sure a keypress hasn't just happened, so we don't erase the last screen

                if ((m_fError == false) || 
                     (TimeSpanSecondsExceeded(m_TimeOfKeyPress, m_nShowJobsAfterKeypressTimeout) == true))
                {
                    m_fError = true;

                    switch (myRobotStatus.nSystemError)
                    {
                        case 0x0001: SetErrorState("ST_error_tray_movement");           KillErrorIfNoJobsRunning();     break;
                        case 0x0002: SetErrorState("ST_error_missing_cartridges");     											 break;
                        case 0x0003: {
                                        // Admin settings are reloaded here so the bin-selection
                                        // choice is current when the empty-input screen is picked.
                                        m_AdminSettings.GetAdminXMLSettings();
                                        if (m_AdminSettings.sBinSelection == "True")
                                            SetErrorState("ST_error_input_empty_bin_selection");
                                        else
                                            SetErrorState("ST_error_input_empty");
                                        KillErrorIfNoJobsRunning();
                                     }
                                     break;

                        case 0x0004: SetErrorState("ST_error_internal");                KillErrorIfNoJobsRunning();     break;
                        case 0x0005:// Fall through
                        case 0x0006:// Fall through to this case
                        case 0x0007: SetErrorState("ST_error_ink_low");                                                 break;
                        case 0x0008: // Fall through to this case
                        case 0x0010: SetErrorState("ST_error_not_picked");              KillErrorIfNoJobsRunning();     break;
                        case 0x000C: SetErrorState("ST_error_software_fatal");                                          break;
                        case 0x000D: SetErrorState("ST_error_no_drives");                                               break;
                        case 0x000E: SetErrorState("ST_error_offline");                                                 break;
                        case 0x0011://  Fall through
                        case 0x0012://  Fall through to this case
                        case 0x0013: SetErrorState("ST_error_multiple_discs");          KillErrorIfNoJobsRunning();     break;
                        case 0x0014: SetErrorState("ST_error_dropped_disc_recorder");   KillErrorIfNoJobsRunning();     break;
                        case 0x001D: SetErrorState("ST_error_dropped_disc_left_bin");   KillErrorIfNoJobsRunning();     break;
                        case 0x0021: SetErrorState("ST_error_dropped_disc_printer");    KillErrorIfNoJobsRunning();     break;
                        case 0x0022: // Fall through to this case
                        case 0x0023: SetErrorState("ST_error_dropped_disc_remove");     KillErrorIfNoJobsRunning();     break;
                        case 0x0029: // Fall through
                        case 0x002a: // Fall through
                        case 0x002b: SetErrorState("ST_error_incorrect_cartridge");                                     break;
                        case 0x0034: SetErrorState("ST_error_print_timed_out");         KillErrorIfNoJobsRunning();     break;
                        case 0x0035: SetErrorState("ST_error_no_disc_in_printer");      KillErrorIfNoJobsRunning();     break;
                        default:    SetErrorState("ST_error_unknown_error");            KillErrorIfNoJobsRunning();     break;
                    }

                }
            }
        }


        private void KillErrorIfNoJobsRunning()
        {
            // The robot error is cleared automatically only when no job is running. The count
            // comes from the enumeration at the start of UpdateErrorStatus.
            if (m_RunningJobs.RunningJobsCount() < 1)
            {
                trace.TraceEvent(TraceEventType.Information, 1, "NO JOBS RUNNING - try to kill error");
                PrinterCommands myCommand = new PrinterCommands();
                myCommand.KillRobotError();
            }
        }

        private void SetErrorState(string sErrorState)
        {
            // Skipping an unchanged error state avoids redrawing the LCD on every poll while the
            // same error persists.
            if (m_State.StateNameCurrent != sErrorState)
            {
                trace.TraceEvent(TraceEventType.Information, 1, "Robotic Error: {0}", m_nLastError);

                // fError true keeps LastErrorFreeState pointing at the screen before the error.
                SetStateFromXML(sErrorState, true);
            }
        }

		public State currentState
		{
			get 
			{				
				return m_State;
			}
		}
	}
}
