/*
 * Declares delegate signatures for button and robot events and for the native LCD button callback.
 */
namespace VelbeVio
{
    public delegate void ButtonEventHandler(object sender, ButtonEventArgs e);
    public delegate void RobotEventHandler(object sender, RobotEventArgs e);
    public delegate uint LCDButtonCallBack(int nButtonPressed, int nButtonReleased);
}
