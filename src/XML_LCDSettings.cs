/*
 * Loads front-panel LCD settings and power-up text from LCDSettings.xml into public fields. The
 * constructor fills every field with a default, and GetLCDXMLSettings then overwrites them from
 * the file. Callers should construct first, call GetLCDXMLSettings, and read the fields afterward.
 * Each value is passed by ref to XmlHelper.GetItemValue and traced after it is read.
 */
using System;
using System.Diagnostics;

using System.Xml;
using System.IO;
using System.Xml.XPath;
using XML_Tools;

namespace VelbeVio
{
    class XML_LCDSettings
    {
        public uint	nContrastDefault;
        public uint nContrastDimValue;
        public uint nBackLightDefault;
        public uint nBackLightDimValue;
        public uint nBacklightDimTimeout;
        public uint nCoverOpenTimeout;
        public uint nShowJobsAfterKeypressTimeout;

        public string	sPowerUp_Line1;
        public string	sPowerUp_Line2;
        public string	sPowerUp_Line3;
        public string	sPowerUp_Line4;

        private TraceSource trace;
        private string m_sSettingsFile;

    public XML_LCDSettings( string sPath, TraceSource traceIn)
    {
        trace = traceIn;

        // sPath is joined without a separator, so it must end with one: "C:\cfg\" gives
        // "C:\cfg\LCDSettings.xml", while "C:\cfg" gives "C:\cfgLCDSettings.xml".
        m_sSettingsFile = sPath + "LCDSettings.xml";
        // Set defaults
        nContrastDefault = 101;
        nContrastDimValue = 119;
        nBackLightDefault = 60;
        nBackLightDimValue = 0;
        nBacklightDimTimeout = 300;
        nCoverOpenTimeout = 60;
        nShowJobsAfterKeypressTimeout = 60;

        // These power-up text defaults are kept until GetLCDXMLSettings reads the BOOT_STATE
        // values.
        sPowerUp_Line1 = "XRn Disc Publisher";
        sPowerUp_Line2 = "";
        sPowerUp_Line3 = "";
        sPowerUp_Line4 = "Inititializing...";
    }


    public bool	GetLCDXMLSettings()
    {
        FileStream fsInFile = null;
        XmlDocument docXML = new XmlDocument();
        // Clearing the resolver keeps the load from fetching external DTDs or entities the file
        // refers to.
        docXML.XmlResolver = null;

        // go ahead and check what's in the settings file
        try
        {	// Load the LCD XML settings data
            trace.TraceEvent(TraceEventType.Information,
                1,
                "Getting default settings from: " + m_sSettingsFile);

            // FileShare.ReadWrite lets the read succeed while another process still holds the file
            // open for writing.
            fsInFile = new FileStream(m_sSettingsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            docXML.Load(fsInFile);
            fsInFile.Close();

        }
        catch (Exception excep)
        {

            trace.TraceEvent(TraceEventType.Error,
                1,
                "Exception loading " + m_sSettingsFile + " Error: " + excep.Message);
            if (fsInFile != null)
                fsInFile.Close();
            // On a missing or malformed file every field still holds its constructor default.
            return false;
        }

        // read data from the file
        if (docXML != null)
        {
            // If LCD_SETTINGS is absent, the root lookup yields null and the BOOT_STATE lookup on
            // it throws, so this catch turns that case into false.
            try
            {
                XmlNode nodeTopRecord;
                XmlNode nodeBootState;

            // get the LCD settings data
                nodeTopRecord = docXML.SelectSingleNode("/LCD_SETTINGS");

                XmlHelper.GetItemValue(nodeTopRecord, "Contrast_Default", ref nContrastDefault );
                // Each trace follows its read, so the log shows the value actually held, whether
                // it is the default or a value from the file.
                trace.TraceEvent(TraceEventType.Information, 1, "Contrast Default = {0}", nContrastDefault);
                XmlHelper.GetItemValue(nodeTopRecord, "Contrast_Dim", ref nContrastDimValue );
                trace.TraceEvent(TraceEventType.Information, 1, "Contrast Dim = {0}", nContrastDimValue);
                XmlHelper.GetItemValue(nodeTopRecord, "Backlight_Default", ref nBackLightDefault );
                trace.TraceEvent(TraceEventType.Information, 1, "Backlight_Default = {0}", nBackLightDefault);
                XmlHelper.GetItemValue(nodeTopRecord, "Backlight_Dim_Value", ref nBackLightDimValue );
                trace.TraceEvent(TraceEventType.Information, 1, "Backlight_Dim_Value = {0}", nBackLightDimValue);
                XmlHelper.GetItemValue(nodeTopRecord, "Backlight_Dim_Timeout", ref nBacklightDimTimeout);
                trace.TraceEvent(TraceEventType.Information, 1, "Backlight_Dim_Timeout = {0}", nBacklightDimTimeout);
                XmlHelper.GetItemValue(nodeTopRecord, "CoverOpen_Timeout", ref nCoverOpenTimeout);
                trace.TraceEvent(TraceEventType.Information, 1, "CoverOpen_Timeout = {0}", nCoverOpenTimeout);
                XmlHelper.GetItemValue(nodeTopRecord, "ShowJobsAfterKeypress_Timeout", ref nShowJobsAfterKeypressTimeout);
                trace.TraceEvent(TraceEventType.Information, 1, "ShowJobsAfterKeypress_Timeout = {0}", nShowJobsAfterKeypressTimeout);

                // get the boot state data
                nodeBootState = nodeTopRecord.SelectSingleNode("BOOT_STATE");

                // BOOT_STATE is searched relative to LCD_SETTINGS, so it must be a direct child of
                // that element.
                XmlHelper.GetItemValue(nodeBootState, "PowerUp_Line1", ref sPowerUp_Line1);
                trace.TraceEvent(TraceEventType.Information, 1, "PowerUp_Line1 = {0}", sPowerUp_Line1);
                XmlHelper.GetItemValue(nodeBootState, "PowerUp_Line2", ref sPowerUp_Line2);
                trace.TraceEvent(TraceEventType.Information, 1, "PowerUp_Line2 = {0}", sPowerUp_Line2);
                XmlHelper.GetItemValue(nodeBootState, "PowerUp_Line3", ref sPowerUp_Line3);
                trace.TraceEvent(TraceEventType.Information, 1, "PowerUp_Line3 = {0}", sPowerUp_Line3);
                XmlHelper.GetItemValue(nodeBootState, "PowerUp_Line4", ref sPowerUp_Line4);
                trace.TraceEvent(TraceEventType.Information, 1, "PowerUp_Line4 = {0}", sPowerUp_Line4);

           }
            catch (Exception excep)
            {
                trace.TraceEvent(TraceEventType.Error, 1, "Exception getting XML Settings. Error: " + excep.Message);
                // Fields read before the failure keep their new values; returning false does not
                // restore the defaults.
                return false;
            }
        }

        // True means the file loaded and every lookup finished without throwing.
        return true;
    } // end GetLCDXMLSettings()
} // end XML_LCDSettings{}
}
