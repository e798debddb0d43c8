/*
 * Holds one job's file path, copy count and job ID behind plain get/set properties; a new instance
 * starts with an empty path, one copy and ID zero.
 */
using System;

namespace VelbeVio
{
    class JobInfo
    {
	// members
    private String m_sFileName;
    private UInt32 m_nCopies;
    private UInt32 m_nJobID;

    public JobInfo()
    {
	    m_sFileName = "";
	    m_nCopies = 1;
        m_nJobID = 0;
    }

    // Properties
    public String sFileName
    {
        get { return m_sFileName; }
        set { m_sFileName = value; }
    }

    public UInt32 nCopies
    {
        get { return m_nCopies; }
        set { m_nCopies = value; }
    }

    public UInt32 nJobID
    {
        get { return m_nJobID; }
        set { m_nJobID = value; }
    }

}
}
