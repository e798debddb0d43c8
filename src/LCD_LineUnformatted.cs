/*
 * Holds one menu line's data for a State: the display text, an unformatted template, a list of
 * formatter arguments, an action, a next-state name and a selector flag. FormatterArgs returns the
 * live list, so callers' adds and clears change this object directly. State.ClearStateInfo empties
 * that list and resets fSelector when state content is reset.
 */
namespace VelbeVio
{
    using System.Collections;

    public class LCD_LineUnformatted
    {

        private string m_sLineToDisplay;
        private string m_sLineNotFormatted;
        private ArrayList m_FormatterArgs;
        private string m_sNextState;
        private string m_sAction;
        private bool m_fSelector;

        /// <summary>
        /// Only the display text and an empty argument list are set; the other fields start null or
        /// false.
        /// </summary>
        public LCD_LineUnformatted(string sInit)
        {
            this.m_FormatterArgs = new ArrayList();
            this.m_sLineToDisplay = sInit;
        }

        public void ClearFormatterArgs()
        {
            this.m_FormatterArgs.Clear();
        }

        /// <summary>
        /// Returns the same ArrayList instance every time, not a copy.
        /// </summary>
        public ArrayList FormatterArgs()
        {
            return this.m_FormatterArgs;
        }

        public string sAction
        {
            get
            {
                return this.m_sAction;
            }
            set
            {
                this.m_sAction = value;
            }
        }

        public bool fSelector
        {
            get
            {
                return this.m_fSelector;
            }
            set
            {
                this.m_fSelector = value;
            }
        }

        public string sLineNotFormatted
        {
            get
            {
                return this.m_sLineNotFormatted;
            }
            set
            {
                this.m_sLineNotFormatted = value;
            }
        }

        public string sNextState
        {
            get
            {
                return this.m_sNextState;
            }
            set
            {
                this.m_sNextState = value;
            }
        }
    }
}
