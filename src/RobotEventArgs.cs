/*
 * Event-argument carriers. ButtonEventArgs holds a pressed and a released button number, and
 * RobotEventArgs wraps one RobotStatus. Both sets of values are fixed at construction and exposed
 * only through read-only getters.
 */
using System;
using System.Windows.Forms;

namespace VelbeVio
{
  public class ButtonEventArgs : EventArgs
  {
    private readonly int m_nPressedButton;
    private readonly int m_nReleasedButton;

    public ButtonEventArgs(int nPressedButton, int nReleasedButton)
    {
      m_nPressedButton = nPressedButton;
      m_nReleasedButton = nReleasedButton;
    }

    public int PressedButton
    {
      get { return m_nPressedButton; }
    }

    public int ReleasedButton
    {
      get { return m_nReleasedButton; }
    }
  }

  public class RobotEventArgs : EventArgs
  {
    private readonly RobotStatus m_RobotStatus;

    public RobotEventArgs(RobotStatus myRobotStatus)
    {
      m_RobotStatus = myRobotStatus;
    }

    /// <summary>
    /// Despite its method-like name, this is a property that returns the status given to the
    /// constructor.
    /// </summary>
    public RobotStatus GetRobotStatus
    {
      get { return m_RobotStatus; }
    }
  }
}
