/*
 * Writes one entry to the Windows event log under a fixed source name, using the caller's text,
 * severity and event id.
 */
using System;
using System.Diagnostics;
namespace microsoft.CollectandupdateSharePointData
{
    public class PostEvents
    {
        public void SendEvent(string strDescription, EventLogEntryType typSeverity, int iEventId)
        {
            EventLog Log = new EventLog();
            Log.Source = "Collect Windows SharePoint Services";
            // The category argument is always zero.
            Log.WriteEntry(strDescription, typSeverity, iEventId, (Int16)0);
            Log.Dispose();
        }
    }
}
