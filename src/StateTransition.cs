/*
 * Holds one transition as three strings (an event, the next state's name and an action), each
 * exposed by a read-write property that stores any value without checks.
 */
namespace VelbeVio
{
    public class StateTransition
    {
        private string m_sEvent;
        private string m_sNextStateName;
        private string m_sAction;

        /// <summary>
        /// Every field starts as an empty string, so the getters return non-null values until a
        /// caller assigns null.
        /// </summary>
        public StateTransition()
        {
            m_sEvent = "";
            m_sNextStateName = "";
            m_sAction = "";
        }

        public string sEvent
        {
            get { return m_sEvent; }
            set { m_sEvent = value; }
        }

        public string sNextState
        {
            get { return m_sNextStateName; }
            set { m_sNextStateName = value; }
        }

        public string sAction
        {
            get { return m_sAction; }
            set { m_sAction = value; }
        }
    }
}
