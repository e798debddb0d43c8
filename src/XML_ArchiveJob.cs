/*
 * Writes a small XML job file that marks a job as archived: a PTJOB root whose JOB_PROPERTIES hold
 * the job name, a fixed AUTHOR of "LCD", ARCHIVED_JOB "True" and the copy count.
 * CreateArchiveJobFile builds the document in the member XmlDocument and saves it to the path
 * given at construction, logging Critical and returning false on any exception.
 */
namespace VelbeVio
{
    using System;
    using System.Diagnostics;
    using System.Xml;

    internal class XML_ArchiveJob
    {

        private string m_sNewFileName;
        private XmlDocument m_xmlDoc;
        private TraceSource trace;

        public XML_ArchiveJob(string sNewFileName, TraceSource traceIn)
        {
            this.m_sNewFileName = sNewFileName;
            this.m_xmlDoc = new XmlDocument();
            this.trace = traceIn;
        }

        /// <summary>
        /// Appends to m_xmlDoc without clearing it, so a second build on the same instance adds a
        /// second declaration and root, which XmlDocument rejects with an exception;
        /// CreateArchiveJobFile then returns false, so each instance yields one file.
        /// </summary>
        private bool BuildArchivedJobFile(string sName, uint nCopies)
        {
            // Declares version 1.0, UTF-8 encoding and standalone "no".
            this.m_xmlDoc.AppendChild(this.m_xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "no"));
            XmlElement jobElem = this.m_xmlDoc.CreateElement("PTJOB");
            this.m_xmlDoc.AppendChild(jobElem);
            XmlElement propertiesElem = this.m_xmlDoc.CreateElement("JOB_PROPERTIES");
            XmlElement itemElem = this.m_xmlDoc.CreateElement("JOB_NAME");
            propertiesElem.AppendChild(itemElem);
            itemElem.AppendChild(this.m_xmlDoc.CreateTextNode(sName));
            itemElem = this.m_xmlDoc.CreateElement("AUTHOR");
            propertiesElem.AppendChild(itemElem);
            itemElem.AppendChild(this.m_xmlDoc.CreateTextNode("LCD"));
            itemElem = this.m_xmlDoc.CreateElement("ARCHIVED_JOB");
            propertiesElem.AppendChild(itemElem);
            itemElem.AppendChild(this.m_xmlDoc.CreateTextNode("True"));
            itemElem = this.m_xmlDoc.CreateElement("COPIES");
            propertiesElem.AppendChild(itemElem);
            // The copy count is written as its decimal text, for example 3 becomes "3".
            itemElem.AppendChild(this.m_xmlDoc.CreateTextNode(nCopies.ToString()));
            jobElem.AppendChild(propertiesElem);
            return true;
        }

        public bool CreateArchiveJobFile(string sOrigFileName, uint nCopies)
        {
            bool fOk = true;
            try
            {
                this.trace.TraceEvent(TraceEventType.Information, 1, "Create Archive Job: {0}.  {1} copies.", sOrigFileName, nCopies);
                this.BuildArchivedJobFile(sOrigFileName, nCopies);
                // Save overwrites any existing file at that path; a bad path or access failure
                // lands in the catch below.
                this.m_xmlDoc.Save(this.m_sNewFileName);
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Critical, 1, "Create Archive Job File error. " + exception.Message);
                fOk = false;
            }
            return fOk;
        }
    }
}
