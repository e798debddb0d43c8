/*
 * Holds the context of an LCD menu state machine: current and last error-free state names, four
 * line slots, the current state's transitions, the selected line, selector text and page numbers
 * for two job lists. Line numbers are 1-based, and GetLCDLine clamps any number into 1..4.
 * ClearStateInfo keeps the selected line only when called with the current state's name, so it
 * must run before StateNameCurrent is changed.
 */
namespace VelbeVio
{
    using System.Collections;

    public class State
    {

        private string m_sCurrentState;
        private string m_sLastState;
        private ArrayList m_LcdLines;
        private ArrayList m_Transitions;
        private uint m_NumLcdLines;
        private uint m_nLineSelected;
        private string m_sSelector;
        private uint m_nArchiveJobPageNum;
        private uint m_nRunningJobsPageNum;

        /// <summary>
        /// Exactly four line slots are created to match m_NumLcdLines, which has no setter, so the
        /// count and the list stay in step; both page numbers start at 1 and no line is selected.
        /// </summary>
        public State()
        {
            this.m_sCurrentState = string.Empty;
            this.m_sLastState = string.Empty;
            this.m_LcdLines = new ArrayList();
            this.m_Transitions = new ArrayList();
            this.m_NumLcdLines = 4;
            this.m_LcdLines.Add(new LCD_LineUnformatted("Line 1"));
            this.m_LcdLines.Add(new LCD_LineUnformatted("Line 2"));
            this.m_LcdLines.Add(new LCD_LineUnformatted("Line 3"));
            this.m_LcdLines.Add(new LCD_LineUnformatted("Line 4"));
            this.m_nLineSelected = 0;
            this.m_sSelector = ">";
            this.m_nArchiveJobPageNum = 1;
            this.m_nRunningJobsPageNum = 1;
        }

        public void AddTransition(StateTransition Transition)
        {
            this.m_Transitions.Add(Transition);
        }

        /// <summary>
        /// Re-entering the same state keeps the selected line; any other name resets it to 0.
        /// </summary>
        public void ClearStateInfo(string sState)
        {
            if (sState != this.StateNameCurrent)
            {
                this.m_nLineSelected = 0;
            }
            this.m_Transitions.Clear();
            // Only formatter args and selector flags are reset; each line's text, action and next
            // state stay until overwritten.
            for (uint i = 1; i <= this.m_NumLcdLines; i++)
            {
                this.GetLCDLine(i).FormatterArgs().Clear();
                this.GetLCDLine(i).fSelector = false;
            }
        }

        /// <summary>
        /// Returns the live list, so callers' changes affect this state.
        /// </summary>
        public ArrayList GetTransitions()
        {
            return this.m_Transitions;
        }

        public LCD_LineUnformatted GetLCDLine(uint nLine)
        {
            if (nLine < 1)
            {
                nLine = 1;
            }
            else if (nLine > this.m_NumLcdLines)
            {
                nLine = this.m_NumLcdLines;
            }
            return (LCD_LineUnformatted) this.m_LcdLines[(int) (nLine - 1)];
        }

        public string LastErrorFreeState
        {
            get
            {
                return this.m_sLastState;
            }
            set
            {
                this.m_sLastState = value;
            }
        }

        public uint ArchiveJobsPageNum
        {
            get
            {
                return this.m_nArchiveJobPageNum;
            }
            set
            {
                this.m_nArchiveJobPageNum = value;
            }
        }

        public uint RunningJobsPageNum
        {
            get
            {
                return this.m_nRunningJobsPageNum;
            }
            set
            {
                this.m_nRunningJobsPageNum = value;
            }
        }

        public string StateNameCurrent
        {
            get
            {
                return this.m_sCurrentState;
            }
            set
            {
                this.m_sCurrentState = value;
            }
        }

        public uint LineSelected
        {
            get
            {
                return this.m_nLineSelected;
            }
            set
            {
                this.m_nLineSelected = value;
            }
        }

        public uint NumLcdLines
        {
            get
            {
                return this.m_NumLcdLines;
            }
        }

        public string sSelector
        {
            get
            {
                return this.m_sSelector;
            }
            set
            {
                this.m_sSelector = value;
            }
        }
    }
}
