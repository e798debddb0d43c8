/*
 * Lazily reads the LCD and PTPublisher service versions from an XML settings file. Either property
 * getter calls GetVersionsFromXML until one read has found both values, and after that the stored
 * strings are returned without touching the file. Both strings start empty, so a failed first read
 * leaves the getters returning empty text unless the reader filled one in.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration.Install;
using XML_Tools;

namespace VelbeVio
{
  class XML_Versions
  {
    private TraceSource trace;
    private string m_sVersionFile;
    /// <summary>
    /// Set true only when both items are found, so a partial or failed read is retried on the next
    /// property access.
    /// </summary>
    private bool m_fGotVersions;
    private string m_sPTPServiceVer;
    private string m_sLCDServiceVer;


    public XML_Versions(string sVersionFile, TraceSource traceIn)
    {
      trace = traceIn;
      m_sVersionFile = sVersionFile;
      m_fGotVersions = false;

      m_sPTPServiceVer = "";
      m_sLCDServiceVer = "";
    }
    //------------------------------------------
    private bool GetVersionsFromXML()
    {
      bool fGot;
      bool fContinue = true;
      FileStream xmlSettingFileStream = null;
      XmlDocument xmlSettingsDoc = new XmlDocument();

      try
      {
        // FileShare.ReadWrite lets the file be opened even while another process holds it open for
        // writing.
        xmlSettingFileStream = new FileStream(m_sVersionFile, FileMode.Open,
          FileAccess.Read, FileShare.ReadWrite);
        xmlSettingsDoc.Load(xmlSettingFileStream);

        if (xmlSettingFileStream != null)
        {
          xmlSettingFileStream.Close();
        }
      }
      catch (Exception eIn)
      {
        trace.TraceEvent(TraceEventType.Critical, 1, "XML Status Load Error. " + eIn.Message);
        if (xmlSettingFileStream != null)
        {
          xmlSettingFileStream.Close();
        }
        fContinue = false;
      }

      if (fContinue && xmlSettingsDoc != null)
      {
        try
        {
          XmlNode MyNode = xmlSettingsDoc.SelectSingleNode("/SERVER_SETTINGS");
          fGot = XmlHelper.GetItemValue(MyNode, "LCD_SERVICE_VER", ref m_sLCDServiceVer);
          // &= does not short-circuit, so the second item is read even when the first is missing,
          // and fGot ends true only if both were found.
          fGot &= XmlHelper.GetItemValue(MyNode, "PTPUBLISHER_SERVICE_VER", ref m_sPTPServiceVer);
          m_fGotVersions = fGot;
        }
        catch (XmlException eIn)
        {
          trace.TraceEvent(TraceEventType.Error, 1, "GetVersions - XML Error: " + eIn.Message);

          // On a parse error, the first global Trace listener is replaced by one that writes to
          // the console before the message is written.
          Trace.Listeners.RemoveAt(0);
          // Use the console window as an output target
          TextWriterTraceListener myWriter = new TextWriterTraceListener(System.Console.Out);
          Trace.Listeners.Add(myWriter);

          Trace.WriteLine("[XMLStateMachine] Could not load state table definition.");
          Trace.Indent();
          Trace.WriteLine(eIn.Message);
          Trace.Unindent();
          fContinue = false;
        }
      }
      // Reports whether loading and parsing got through without an exception, not whether both
      // versions were found. The getters ignore this value.
      return fContinue;
    }
    //---------------------------------
    public string PTPServiceVer
    {
      get
      {
        if (!m_fGotVersions)
        {
          GetVersionsFromXML();
        }
        return m_sPTPServiceVer;
      }
    }
    //--------------------------------
    public string LCDServiceVer
    {
      get
      {
        if (!m_fGotVersions)
        {
          GetVersionsFromXML();
        }
        return m_sLCDServiceVer;
      }
    }
  }
}
