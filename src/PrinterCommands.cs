using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Timers;

namespace VelbeVio
{
    /// <summary>
    /// Sends fixed eight-byte commands to the printer named in m_sPrinter. Motion commands first
    /// wait for the printer to report idle.
    /// </summary>
    class PrinterCommands
    {
        private string m_sPrinter;
        private int m_nReplyBytes;
        private byte[] m_bReply;

        public PrinterCommands()
        {
            m_sPrinter = "Disc Publisher XR";
            // The reply buffer must hold more than 70 bytes, because the ready check reads offsets
            // 69 and 70.
            m_nReplyBytes = 110;
            m_bReply = new byte[m_nReplyBytes];
        }

        /// <summary> Disable the new cartridge button light. </summary>
        public void DisableCartridgeChangeButton()
        {
            int dwCount = 8;
            byte[] cmdCartridgeButtonDisable = { 27, 4, 14, 8, 0, 0, 0, 53 };

            // Send command to printer
            if (WaitUntilRobotReady())
                SendDataToPrinter(dwCount, cmdCartridgeButtonDisable);
        }
        
        /// <summary> Send robot to Shipping position. </summary>
        public void ShipPosition()
        {
            int dwCount = 8;
            byte[] cmdShipPosition = { 27, 4, 156, 0, 0, 0, 0, 187 };

            // Send command to printer
            if (WaitUntilRobotReady())
                SendDataToPrinter(dwCount, cmdShipPosition);
        }

        /// <summary> Send robot to cartridge installation mode. </summary>
        public void InstallCartridge()
        {
            int dwCount = 8;
            byte[] cmdInstallCartridge = { 27, 4, 149, 0, 0, 0, 0, 180 };

            // Send command to printer
            if (WaitUntilRobotReady())
                SendDataToPrinter(dwCount, cmdInstallCartridge);
        }

        /// <summary> Reset color spits counter after a color cartridge change. </summary>
        public void ResetColorSpits()
        {
            // Counter resets, error clearing and calibration are sent without waiting for an idle
            // status.
            int dwCount = 8;
            byte[] cmdResetColorSpits = { 27, 4, 2, 1, 0, 0, 0, 34 };

            // Send command to printer
            SendDataToPrinter(dwCount, cmdResetColorSpits);
        }

        /// <summary> Reset black spits counter after a black cartridge change. </summary>
        public void ResetBlackSpits()
        {
            int dwCount = 8;
            byte[] cmdResetBlackSpits = { 27, 4, 2, 2, 0, 0, 0, 35 };

            // Send command to printer
            SendDataToPrinter(dwCount, cmdResetBlackSpits);
        }

        /// <summary> Try to clear printer robot errors. </summary>
        public void KillRobotError()
        {
            int dwCount = 8;
            byte[] cmdKillRobotError = { 27, 4, 9, 0, 0, 0, 0, 40 };

            // Send command to printer
            SendDataToPrinter(dwCount, cmdKillRobotError);
        }

        /// <summary> One disc calibrate. </summary>
        public void StartOneDiscCalibrate()
        {
            int dwCount = 8;
            byte[] cmdOneDiscCalibrate = { 27, 4, 10, 0, 0, 0, 0, 41 };

            // Send command to printer
            SendDataToPrinter(dwCount, cmdOneDiscCalibrate);
        }

        private bool WaitUntilRobotReady()
        {
            // Polls the printer status until it reports idle, waiting at most about 30 seconds.

            bool bRet = false;
            // With maxWait starting at 30, the status is read up to 31 times, with a one-second
            // sleep between reads (30 sleeps).
            UInt32 maxWait = 30;
            do
            {
                bRet = WriteReadPrinter.ReadBytesFromPrinter(m_sPrinter, m_bReply, m_nReplyBytes);

                // && binds tighter than ||, so 'I' alone is enough, while 'C' also needs byte 69
                // to be zero.
                if (bRet && (m_bReply[70] == 'I' || m_bReply[70] == 'C' && m_bReply[69] == 0))
                {
                    // 'I' - Idle
                    // 'C' - Cutting, but ready for the next job
                    break;
                }


                // Throttle if we are looping; a printer still busy at the end is not ready
                if (maxWait-- < 1)
                {
                    bRet = false;
                    break;
                }
                System.Threading.Thread.Sleep(1000);

            } while (true);

            return bRet;
        }

        private bool SendDataToPrinter(int dwCount, byte[] BytesToSend)
        {
            bool bRet = false;

            // First, convert managed byte[] into native unmanaged byte*

            IntPtr pBytesToSend = new IntPtr(0);
            // The bytes are copied into unmanaged memory because SendBytesToPrinter takes an
            // IntPtr.
            pBytesToSend = Marshal.AllocCoTaskMem(dwCount);

            // dwCount must not exceed BytesToSend.Length, or Marshal.Copy throws.
            Marshal.Copy(BytesToSend, 0, pBytesToSend, dwCount);

            // Next, send the bytes to the printer
            WriteReadPrinter wrp = new WriteReadPrinter();
            bRet = wrp.SendBytesToPrinter(m_sPrinter, pBytesToSend, dwCount);
            Marshal.FreeCoTaskMem(pBytesToSend);

            return bRet;
        }
    }
}
