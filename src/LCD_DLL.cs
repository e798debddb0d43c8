/*
 * Wraps a native LCD library through P/Invoke and turns its zero-on-success uint codes into bool
 * results. It keeps a cache of the four lines last sent, so set4Lines writes only lines whose text
 * changed; the setLineN methods overwrite that cache directly. The constructor registers a
 * delegate as the native button callback, and button reports flow through ButtonPressed and
 * OnButtonPress to EventButtonPressed subscribers. Besides the constructor, only InitLCD catches
 * exceptions; the other wrappers let a missing library or entry point surface as an exception to
 * the caller.
 */
namespace VelbeVio
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    public class LCD_DLL
    {

        private TraceSource trace;
        /// <summary>
        /// Held in a field so the delegate handed to native code stays reachable; if only a local
        /// referenced it, the garbage collector could collect it while the library still calls
        /// back.
        /// </summary>
        private LCDButtonCallBack m_LCDButtonCallBack;
        /// <summary>
        /// Cache of the text last written to each line, compared in set4Lines; it starts as
        /// placeholder text, so the first set4Lines call writes every line unless it passes exactly
        /// these strings.
        /// </summary>
        private string m_sLine1;
        private string m_sLine2;
        private string m_sLine3;
        private string m_sLine4;

        /// <summary>
        /// Every import returns a uint that the wrappers treat as success only when it is 0;
        /// strings are marshalled as ANSI LPStr.
        /// </summary>
        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_Init", CharSet = CharSet.Ansi)]
        private static extern uint LCD_Init();

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_WriteLine", CharSet = CharSet.Ansi)]
        private static extern uint LCD_WriteLine([MarshalAs(UnmanagedType.LPStr)] string ptszLine, uint nLineNum);

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_WriteAllLines", CharSet = CharSet.Ansi)]
        private static extern uint LCD_WriteAllLines([MarshalAs(UnmanagedType.LPStr)] string ptszLine1, [MarshalAs(UnmanagedType.LPStr)] string ptszLine2, [MarshalAs(UnmanagedType.LPStr)] string ptszLine3, [MarshalAs(UnmanagedType.LPStr)] string ptszLine4);

        /// <summary>
        /// Public, so code outside the class can register a different delegate, which then replaces
        /// ButtonPressed only if the library keeps one callback, and must be kept alive by that
        /// caller.
        /// </summary>
        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_SetButtonCallback", CharSet = CharSet.Ansi)]
        public static extern uint LCD_SetButtonCallback(LCDButtonCallBack callback);

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_SetBackLight", CharSet = CharSet.Ansi)]
        private static extern uint LCD_SetBackLight(uint nValue);

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_SetContrast", CharSet = CharSet.Ansi)]
        private static extern uint LCD_SetContrast(uint nValue);

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_SetCursorPosition", CharSet = CharSet.Ansi)]
        private static extern uint LCD_SetCursorPosition(uint nColumn, uint nRow);

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_SetCursorStyle", CharSet = CharSet.Ansi)]
        private static extern uint LCD_SetCursorStyle(uint nValue);

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_Ping", CharSet = CharSet.Ansi)]
        private static extern uint LCD_Ping();

        /// <summary>
        /// The native side fills the caller's StringBuilder, whose capacity is the buffer size it
        /// gets.
        /// </summary>
        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_GetLine", CharSet = CharSet.Ansi)]
        private static extern uint LCD_GetLine(StringBuilder buffer, uint nLineNum);

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_StoreAsBootState", CharSet = CharSet.Ansi)]
        private static extern uint LCD_StoreAsBootState();

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_StartButtonMonitor", CharSet = CharSet.Ansi)]
        private static extern uint LCD_StartButtonMonitor(uint nValue);

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_Reset", CharSet = CharSet.Ansi)]
        private static extern uint LCD_Reset();

        [DllImport("PTXR_LCD.dll", EntryPoint = "LCD_SetSpecialCharacter", CharSet = CharSet.Ansi)]
        private static extern uint LCD_SetSpecialCharacter(uint nFontNum, byte[] pCharData);

        public event ButtonEventHandler EventButtonPressed;

        /// <summary>
        /// Creates the callback and seeds the line cache before registering the callback with the
        /// library.
        /// </summary>
        public LCD_DLL(TraceSource traceIn)
        {
            this.trace = traceIn;
            this.trace.TraceEvent(TraceEventType.Verbose, 1, "LCD_DLL Class constructor...");
            this.m_LCDButtonCallBack = new LCDButtonCallBack(this.ButtonPressed);
            this.m_sLine1 = "Line 1 is Unformatted";
            this.m_sLine2 = "Line 2 is Unformatted";
            this.m_sLine3 = "Line 3 is Unformatted";
            this.m_sLine4 = "Line 4 is Unformatted";
            try
            {
                LCD_SetButtonCallback(this.m_LCDButtonCallBack);
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Verbose, 1, "DLL load problem: " + exception.Message);
            }
        }

        /// <summary>
        /// Called by the native library with raw pressed and released codes; it raises
        /// EventButtonPressed synchronously on the thread the library calls from, and always
        /// returns 0 to the native side.
        /// </summary>
        public uint ButtonPressed(int nButtonPressed, int nButtonReleased)
        {
            ButtonEventArgs e = new ButtonEventArgs(nButtonPressed, nButtonReleased);
            this.OnButtonPress(e);
            return 0;
        }

        /// <summary>
        /// Returns cached text from the last write through this class, not what the device shows;
        /// GetLineFromLCD reads the device.
        /// </summary>
        public string getLine1()
        {
            return this.m_sLine1;
        }

        public string getLine2()
        {
            return this.m_sLine2;
        }

        public string getLine3()
        {
            return this.m_sLine3;
        }

        public string getLine4()
        {
            return this.m_sLine4;
        }

        /// <summary>
        /// Reads through a 30-character buffer; sLine receives the buffer contents even when the
        /// native call fails, so on failure it may be empty while the method returns false.
        /// </summary>
        public bool GetLineFromLCD(ref string sLine, uint nLineNum)
        {
            bool fRet = false;
            StringBuilder buffer = new StringBuilder(30);
            if (LCD_GetLine(buffer, nLineNum) == 0)
            {
                fRet = true;
            }
            sLine = buffer.ToString();
            return fRet;
        }

        /// <summary>
        /// Logs the raw return code, then reports true only for 0; any exception is traced as
        /// Critical and gives false.
        /// </summary>
        public bool InitLCD()
        {
            uint nRet = 0;
            bool fRet = false;
            try
            {
                nRet = LCD_Init();
                this.trace.TraceEvent(TraceEventType.Verbose, 1, "LCD_Init returned " + nRet.ToString());
                if (nRet == 0)
                {
                    fRet = true;
                }
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Critical, 1, "InitLCD: " + exception.Message);
            }
            return fRet;
        }

        protected virtual void OnButtonPress(ButtonEventArgs e)
        {
            // The handler is read once, so a remove on another thread cannot leave it null here.
            ButtonEventHandler handler = this.EventButtonPressed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// True only when the device answers the ping with 0.
        /// </summary>
        public bool PingLCD()
        {
            bool fRet = false;
            if (LCD_Ping() == 0)
            {
                fRet = true;
            }
            return fRet;
        }

        public bool ResetLCD()
        {
            bool fRet = false;
            if (LCD_Reset() == 0)
            {
                fRet = true;
            }
            return fRet;
        }

        /// <summary>
        /// Resolves the four texts, writes only changed ones and refreshes the cache; a null first
        /// line becomes the text "null".
        /// </summary>
        public bool set4Lines(string sLine1, string sLine2, string sLine3, string sLine4)
        {
            if (sLine1 == null)
            {
                sLine1 = "null";
            }
            if (sLine2 == null)
            {
                sLine2 = "null";
                if (sLine1.Length >= 40)
                {
                    sLine2 = sLine1.Substring(20, 20);
                }
                else if (sLine1.Length > 20)
                {
                    sLine2 = sLine1.Substring(20, sLine1.Length - 20);
                }
            }
            if (sLine3 == null)
            {
                sLine3 = "null";
                if (sLine1.Length >= 60)
                {
                    sLine3 = sLine1.Substring(40, 20);
                }
                else if (sLine1.Length > 40)
                {
                    sLine3 = sLine1.Substring(40, sLine1.Length - 40);
                }
            }
            if (sLine4 == null)
            {
                sLine4 = "null";
                if (sLine1.Length >= 80)
                {
                    sLine4 = sLine1.Substring(60, 20);
                }
                else if (sLine1.Length > 60)
                {
                    sLine4 = sLine1.Substring(60, sLine1.Length - 60);
                }
            }
            this.trace.TraceEvent(TraceEventType.Verbose, 1, " ------ UPDATING DISPLAY -------");
            this.trace.TraceEvent(TraceEventType.Verbose, 1, " LINE1: {0}", sLine1);
            this.trace.TraceEvent(TraceEventType.Verbose, 1, " LINE2: {0}", sLine2);
            this.trace.TraceEvent(TraceEventType.Verbose, 1, " LINE3: {0}", sLine3);
            this.trace.TraceEvent(TraceEventType.Verbose, 1, " LINE4: {0}", sLine4);
            bool fWritten = false;
            // String equality compares values, so a line with unchanged text is not sent again.
            if (sLine1 != this.m_sLine1)
            {
                fWritten = true;
                LCD_WriteLine(sLine1, 1);
            }
            if (sLine2 != this.m_sLine2)
            {
                if (fWritten)
                {
                    Thread.Sleep(5);
                }
                fWritten = true;
                LCD_WriteLine(sLine2, 2);
            }
            if (sLine3 != this.m_sLine3)
            {
                if (fWritten)
                {
                    Thread.Sleep(5);
                }
                fWritten = true;
                LCD_WriteLine(sLine3, 3);
            }
            if (sLine4 != this.m_sLine4)
            {
                if (fWritten)
                {
                    Thread.Sleep(5);
                }
                // No fWritten update is needed after the last line.
                LCD_WriteLine(sLine4, 4);
            }
            // The cache takes all four resolved values even though LCD_WriteLine results are
            // ignored, and the method returns true in every case.
            this.m_sLine1 = sLine1;
            this.m_sLine2 = sLine2;
            this.m_sLine3 = sLine3;
            this.m_sLine4 = sLine4;
            return true;
        }

        /// <summary>
        /// The value goes straight to the device with no range check here; true only when the
        /// native call returns 0.
        /// </summary>
        public bool setBackLight(uint nValue)
        {
            bool fRet = false;
            if (LCD_SetBackLight(nValue) == 0)
            {
                fRet = true;
            }
            return fRet;
        }

        /// <summary>
        /// Same pass-through pattern as setBackLight, for contrast.
        /// </summary>
        public bool setContrast(uint nValue)
        {
            bool fRet = false;
            if (LCD_SetContrast(nValue) == 0)
            {
                fRet = true;
            }
            return fRet;
        }

        /// <summary>
        /// Column and row are passed unchanged; their numbering base is set by the native library.
        /// </summary>
        public bool setCursorPosition(uint nColumn, uint nRow)
        {
            bool fRet = false;
            if (LCD_SetCursorPosition(nColumn, nRow) == 0)
            {
                fRet = true;
            }
            return fRet;
        }

        public bool setCursorStyle(uint nValue)
        {
            bool fRet = false;
            if (LCD_SetCursorStyle(nValue) == 0)
            {
                fRet = true;
            }
            return fRet;
        }

        /// <summary>
        /// Updates the cache before writing, with no change check or pause; the native result is
        /// ignored and true is always returned, and set4Lines later compares against this cached
        /// text.
        /// </summary>
        public bool setLine1(string sLine1)
        {
            this.m_sLine1 = sLine1;
            LCD_WriteLine(sLine1, 1);
            return true;
        }

        public bool setLine2(string sLine2)
        {
            this.m_sLine2 = sLine2;
            LCD_WriteLine(sLine2, 2);
            return true;
        }

        public bool setLine3(string sLine3)
        {
            this.m_sLine3 = sLine3;
            LCD_WriteLine(sLine3, 3);
            return true;
        }

        public bool setLine4(string sLine4)
        {
            this.m_sLine4 = sLine4;
            LCD_WriteLine(sLine4, 4);
            return true;
        }

        /// <summary>
        /// Asks the device to keep its current state for start-up; true only on a 0 result.
        /// </summary>
        public bool SetCurrentStateAsBootState()
        {
            bool fRet = false;
            if (LCD_StoreAsBootState() == 0)
            {
                fRet = true;
            }
            return fRet;
        }

        /// <summary>
        /// The array is sent as its contents; this method never reassigns the ref parameter.
        /// </summary>
        public bool CreateSpecialChar(uint nCharNum, ref byte[] bByteArray)
        {
            bool fRet = false;
            if (LCD_SetSpecialCharacter(nCharNum, bByteArray) == 0)
            {
                fRet = true;
            }
            return fRet;
        }

        /// <summary>
        /// nFrequency is passed unchanged to the native monitor; true only on 0.
        /// </summary>
        public bool StartButtonMonitor(uint nFrequency)
        {
            bool fRet = false;
            if (LCD_StartButtonMonitor(nFrequency) == 0)
            {
                fRet = true;
            }
            return fRet;
        }
    }
}
