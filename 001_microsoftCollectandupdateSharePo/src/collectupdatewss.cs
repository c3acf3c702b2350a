/*
** Performance Monitoring Thumbprint SQL Server Integration Services Utility -- CollectUpdateWindowsSharePointServices
**
** Utility which walks the Windows SharePoint Service object model and gathers information into an XML
** file and uses the values from the XML file to update the database table WssGlobal, WssWebServer,
** WssVirtualServer, WssContentDatabase, and WssSite.
*/
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using System.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;


namespace microsoft.CollectandupdateSharePointData
{
	/// <summary>
	/// Reads the local SharePoint farm through its object model into ten typed in-memory tables:
	/// farm settings, web servers, virtual servers, content databases, sites, webs, folders, files
	/// and two kinds of users per web. It writes those tables as one timestamped XML snapshot in
	/// the program's start folder. It then reads back every matching snapshot in that folder, moves
	/// each into an archive subfolder, and passes each of its rows to one of ten stored procedures
	/// in the database named by -d on the server named by -s. Progress and errors go to the console
	/// and to events through PostEvents, and handled failures end the process with exit code 1.
	/// </summary>
	internal class collectupdatewss
	{
		/// <summary>
		/// Runs the whole job in one fixed order: arguments, table schema, collection walk, XML
		/// write, reload and database load, then archive cleanup. The single DataSet built here is
		/// filled by the walk and is also the target of every reload, so table and column names
		/// must agree across all three stages. A missing argument makes it return early. Failures
		/// the code catches later call Environment.Exit(1), so nothing after a failing step runs.
		/// An exception thrown during the collection walk is not caught in Main and ends the
		/// program before any snapshot is written.
		/// </summary>
		[System.STAThreadAttribute()]
		static void Main(string[] args)
		{
			string arg;
			// Both values start empty, and an empty value after parsing is what the checks below
			// treat as missing. A flag given with an empty string as its value counts as missing
			// too.
			string server = "";
			string databaseName = "";
		
			// The switch matches arguments exactly, so only -d, -D, -s and -S take a value, and
			// any other argument falls through and is ignored. A repeated flag keeps its last
			// value: "-d A -d B" leaves databaseName as "B". A value never starts a flag of its
			// own, because the loop skips past it with x++.
			for (int x = 0; x < args.Length ; x++)
			{
				arg = args [x];
				switch (arg)
					{
					case "?":
						continue;
					case "-d":
					case "-D":
						// The value is taken from the next argument. A flag given last is left
						// empty, so the usage below is printed.
						x++;
						databaseName = x < args.Length ? args [x] : "";
						continue;
					case "-s":
					case "-S":
						x++;
						server = x < args.Length ? args [x] : "";
						continue;
					}
			}

			// Created before the argument checks so that usage errors are also reported as events,
			// not only on the console.
			PostEvents objPostEvents = new PostEvents();

			// The database name is checked before the server. When both flags are missing, only
			// this message and event 50001 appear, and Main returns before the server check.
			if (databaseName.Equals("")) 
			{
				Console.WriteLine("Missing Command-line Parameter: SqlServer Database Name.\nUsage: UpdateWindowsSharePointServices -d <SqlServer Database Name> -s <SQLServer>");
				objPostEvents.SendEvent("Missing Command-line Parameter: SqlServer Database Name.\nUsage: UpdateWindowsSharePointServices -d <SqlServer Database Name> -s <SQLServer>", EventLogEntryType.Error, 50001);
				return;
			}

			//SQLServer Command-Line Value
			if (server.Equals("")) 
			{
				Console.WriteLine("Missing Command-line Parameter: SQLServer.\nUsage: UpdateWindowsSharePointServices -d <SqlServer Database Name> -s <SQLServer>");
				objPostEvents.SendEvent("Missing Command-line Parameter: SQLServer.\nUsage: UpdateWindowsSharePointServices -d <SqlServer Database Name> -s <SQLServer>", EventLogEntryType.Error, 50002);
				return;
			}

			// Incremented once for each web visited in the collection walk below, across every
			// site of every ready virtual server.
			int totalsites =0; 
			// Holds every row the walk collects. Each table name becomes an XML element name when
			// the snapshot is written, and the load stage looks up the same names, so a renamed
			// table must be renamed in both places. Columns are typed, and any column that a
			// collection step does not set stays DBNull in that row.
			DataSet dsFirst = new DataSet();

			// Setup for GLOBAL Settings.
			DataTable dtGlobalMulti = dsFirst.Tables.Add("WssGlobal");
			// The first four tables carry DeployServer, the name of the machine the collection
			// runs on, which the load passes as @deployServer. The site, web, user, folder and
			// file tables have no machine column and link upward instead through VirtualServerId,
			// SiteID or WebId.
			dtGlobalMulti.Columns.Add("DeployServer",typeof(System.String));
			dtGlobalMulti.Columns.Add("AccountCreationModeEnabled",typeof(System.Boolean));
			dtGlobalMulti.Columns.Add("ConfigDatabaseName",typeof(System.String));
			dtGlobalMulti.Columns.Add("ConfigDatabaseServer",typeof(System.String));
			dtGlobalMulti.Columns.Add("MailCodePage",typeof(System.Int32));
			dtGlobalMulti.Columns.Add("MailFromAddress",typeof(System.String));
			dtGlobalMulti.Columns.Add("MailReplyToAddress",typeof(System.String));
			dtGlobalMulti.Columns.Add("OutboundSmtpServer",typeof(System.String));
			dtGlobalMulti.Columns.Add("UseHostHeaderAsSiteName",typeof(System.Boolean));
			dtGlobalMulti.Columns.Add("Version",typeof(System.String));
			dtGlobalMulti.Columns.Add("AdminGroup",typeof(System.String));
			dtGlobalMulti.Columns.Add("FullTextSearchEnabled",typeof(System.Boolean));
			dtGlobalMulti.Columns.Add("FullTextSearchSupported",typeof(System.Boolean));
			dtGlobalMulti.Columns.Add("LogFilesDirectory",typeof(System.String));
			dtGlobalMulti.Columns.Add("LoggingEnabled",typeof(System.Boolean));
			dtGlobalMulti.Columns.Add("NumberLogFiles",typeof(System.Int64));
			dtGlobalMulti.Columns.Add("ProcessingEndTime",typeof(System.DateTime));
			dtGlobalMulti.Columns.Add("ProcessingStartTime",typeof(System.DateTime));
			dtGlobalMulti.Columns.Add("UsageProcessingEnabled",typeof(System.Boolean));

			// Setup for WebServers
			DataTable dtWebServerMulti = dsFirst.Tables.Add("WssWebServer");
			// Id is a Guid column and later goes to spWssWebServer as a UniqueIdentifier. Address
			// and AdminPortUrl are stored as text.
			dtWebServerMulti.Columns.Add("DeployServer",typeof(System.String));
			dtWebServerMulti.Columns.Add("Address",typeof(System.String));
			dtWebServerMulti.Columns.Add("AdminPort",typeof(System.Int32));
			dtWebServerMulti.Columns.Add("AdminPortUrl",typeof(System.String));
			dtWebServerMulti.Columns.Add("Id",typeof(System.Guid));
			dtWebServerMulti.Columns.Add("Name",typeof(System.String));
			
			// Setup for VirtualServers
			DataTable dtVirtualServerMulti = dsFirst.Tables.Add("WssVirtualServer");
			// VirtualServerId here is the key that each content-database and site row copies into
			// its own VirtualServerID or VirtualServerId column. This ties those rows to their
			// virtual server once they are loaded.
			dtVirtualServerMulti.Columns.Add("DeployServer",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("CatchAccessDeniedException",typeof(System.Boolean));
			dtVirtualServerMulti.Columns.Add("Description",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("HostName",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("IISInstanceId",typeof(System.Int32));
			dtVirtualServerMulti.Columns.Add("MailCodePage",typeof(System.Int32));
			dtVirtualServerMulti.Columns.Add("MailFromAddress",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("MailReplyToAddress",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("OutboundSMTPServer",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("Port",typeof(System.Int32));
			dtVirtualServerMulti.Columns.Add("PresenceEnabled",typeof(System.Boolean));
			dtVirtualServerMulti.Columns.Add("State",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("Url",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("Version",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("VirtualServerId",typeof(System.Guid));
			dtVirtualServerMulti.Columns.Add("EmailInsertsEnabled",typeof(System.Boolean));
			dtVirtualServerMulti.Columns.Add("EventHandersEnabled",typeof(System.Boolean));
			dtVirtualServerMulti.Columns.Add("JobEmailInsert",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("PublicFolderUrl",typeof(System.String));
			dtVirtualServerMulti.Columns.Add("SelfServiceSiteCreationenabled",typeof(System.Boolean));
			dtVirtualServerMulti.Columns.Add("SelfServiceSiteCreationRequireContact",typeof(System.Boolean));


			// Setup for ContentDatabase
			DataTable dtContentDatabaseMulti = dsFirst.Tables.Add("WssContentDatabase");
			// CurrentSiteCount, MaximumSiteCount and WarningSiteCount are Int32 and go to Int
			// parameters. Status holds the text form of the database status.
			dtContentDatabaseMulti.Columns.Add("DeployServer",typeof(System.String));
			dtContentDatabaseMulti.Columns.Add("VirtualServerID",typeof(System.Guid));
			dtContentDatabaseMulti.Columns.Add("CurrentSiteCount",typeof(System.Int32));
			dtContentDatabaseMulti.Columns.Add("ID",typeof(System.Guid));
			dtContentDatabaseMulti.Columns.Add("MaximumSiteCount",typeof(System.Int32));
			dtContentDatabaseMulti.Columns.Add("Name",typeof(System.String));
			dtContentDatabaseMulti.Columns.Add("Server",typeof(System.String));
			dtContentDatabaseMulti.Columns.Add("Status",typeof(System.String));
			dtContentDatabaseMulti.Columns.Add("WarningSiteCount",typeof(System.Int32));
				
			// Setup for SPSite
			DataTable dtSPSiteMulti = dsFirst.Tables.Add("WssSite");
			// DeadWebNotificationCount is Int16, and the usage and quota sizes are Int64. These
			// match the SmallInt and BigInt parameters that spWssSite receives.
			dtSPSiteMulti.Columns.Add("VirtualServerId",typeof(Guid));
			dtSPSiteMulti.Columns.Add("CatchAccessDeniedException",typeof(System.Boolean));
			dtSPSiteMulti.Columns.Add("CertificationDate",typeof(System.DateTime));
			dtSPSiteMulti.Columns.Add("DeadWebNotificationCount",typeof(System.Int16));
			dtSPSiteMulti.Columns.Add("Hostname",typeof(System.String));
			dtSPSiteMulti.Columns.Add("ID",typeof(System.Guid));
			dtSPSiteMulti.Columns.Add("IISAllowsAnonymous",typeof(System.Boolean));
			dtSPSiteMulti.Columns.Add("LastContentModifiedDate",typeof(System.DateTime));
			dtSPSiteMulti.Columns.Add("LastSecurityModifiedDate",typeof(System.DateTime));
			dtSPSiteMulti.Columns.Add("LockIssue",typeof(System.String));
			dtSPSiteMulti.Columns.Add("Port",typeof(System.Int32));
			dtSPSiteMulti.Columns.Add("PortalName",typeof(System.String));
			dtSPSiteMulti.Columns.Add("PortalUrl",typeof(System.String));
			dtSPSiteMulti.Columns.Add("Protocol",typeof(System.String));
			dtSPSiteMulti.Columns.Add("ReadLocked",typeof(System.Boolean));
			dtSPSiteMulti.Columns.Add("ServerRelativeUrl",typeof(System.String));
			dtSPSiteMulti.Columns.Add("Url",typeof(System.String));
			dtSPSiteMulti.Columns.Add("Bandwidth",typeof(System.Int64));
			dtSPSiteMulti.Columns.Add("DiscussionStorage",typeof(System.Int64));
			dtSPSiteMulti.Columns.Add("Hits",typeof(System.Int64));
			dtSPSiteMulti.Columns.Add("Storage",typeof(System.Int64));
			dtSPSiteMulti.Columns.Add("Visits",typeof(System.Int64));
			dtSPSiteMulti.Columns.Add("UsageCollected",typeof(System.DateTime));
			dtSPSiteMulti.Columns.Add("WarningNotificationSent",typeof(System.Boolean));
			dtSPSiteMulti.Columns.Add("WriteLocked",typeof(System.Boolean));
			dtSPSiteMulti.Columns.Add("InvitedUserMaximumLevel",typeof(System.Int32));
			dtSPSiteMulti.Columns.Add("QuotaId",typeof(System.Int32));
			dtSPSiteMulti.Columns.Add("StorageMaximumLevel",typeof(System.Int64));
			dtSPSiteMulti.Columns.Add("StorageWarningLevel",typeof(System.Int64));
		
			// Setup for WebSite
			DataTable dtWSSWebMulti = dsFirst.Tables.Add("WssWeb");
			// SiteID ties each web to the ID of its WssSite row. ID is the web's own Guid, which
			// the user, folder and file rows copy as WebId.
			dtWSSWebMulti.Columns.Add("SiteID",typeof(Guid));
			dtWSSWebMulti.Columns.Add("AllowAnonymousAccess",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("AllowUnsafeUpdates",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("AlternateHeader",typeof(System.String));
			dtWSSWebMulti.Columns.Add("AnonymousState",typeof(System.String));
			dtWSSWebMulti.Columns.Add("Configuration",typeof(System.Int16));
			dtWSSWebMulti.Columns.Add("CurrencyLocaleId",typeof(System.Int32));
			dtWSSWebMulti.Columns.Add("MaxResponseSize",typeof(System.Int32));
			dtWSSWebMulti.Columns.Add("RequestTimeout",typeof(System.Int32));
			dtWSSWebMulti.Columns.Add("ServicesEnabled",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("UpdateAllowed",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("Description",typeof(System.String));
			dtWSSWebMulti.Columns.Add("EffectivePresenceEnabled",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("EmailInsertesEnabled",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("EventHandlersEnabled",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("ExecuteUrl",typeof(System.String));
			dtWSSWebMulti.Columns.Add("ExternalSecurityProviderSetting",typeof(System.String));
			dtWSSWebMulti.Columns.Add("HasExternalSecurityProvider",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("HasUniquePerm",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("ID",typeof(Guid));
			dtWSSWebMulti.Columns.Add("IsADAccountCreationMode",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("IsADMailEnabled",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("IsRootWeb",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("Language",typeof(System.Int32));
			dtWSSWebMulti.Columns.Add("Name",typeof(System.String));
			dtWSSWebMulti.Columns.Add("PortalMember",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("PortalName",typeof(System.String));
			dtWSSWebMulti.Columns.Add("PortalSubscriptionUrl",typeof(System.String));
			dtWSSWebMulti.Columns.Add("PortalUrl",typeof(System.String));
			dtWSSWebMulti.Columns.Add("PresenceEnabled",typeof(System.Boolean));
			dtWSSWebMulti.Columns.Add("PublicFolderRootUrl",typeof(System.String));
			dtWSSWebMulti.Columns.Add("ServerRelativeUrl",typeof(System.String));
			dtWSSWebMulti.Columns.Add("Theme",typeof(System.String));
			dtWSSWebMulti.Columns.Add("ThemeCssUrl",typeof(System.String));
			dtWSSWebMulti.Columns.Add("Title",typeof(System.String));
			dtWSSWebMulti.Columns.Add("Url",typeof(System.String));
			dtWSSWebMulti.Columns.Add("WebTemplate",typeof(System.String));
			dtWSSWebMulti.Columns.Add("WebTemplateId",typeof(System.Int32));
			
			// User Datasets.
			// Setup for WebSite AllUsers
			DataTable dtWSSWebAllUserMulti = dsFirst.Tables.Add("WssWebAllUser");
			// Has the same columns as WssWebUser. The two tables are filled from different user
			// collections of each web and loaded by different procedures.
			dtWSSWebAllUserMulti.Columns.Add("WebId",typeof(System.Guid));
			dtWSSWebAllUserMulti.Columns.Add("Email",typeof(System.String));
			dtWSSWebAllUserMulti.Columns.Add("Id",typeof(System.Int32));
			dtWSSWebAllUserMulti.Columns.Add("IsDomainGroup",typeof(System.Boolean));
			dtWSSWebAllUserMulti.Columns.Add("IsSiteAdmin",typeof(System.Boolean));
			dtWSSWebAllUserMulti.Columns.Add("LoginName",typeof(System.String));
			dtWSSWebAllUserMulti.Columns.Add("DisplayName",typeof(System.String));
			dtWSSWebAllUserMulti.Columns.Add("Notes",typeof(System.String));
			dtWSSWebAllUserMulti.Columns.Add("Sid",typeof(System.String));

			// Setup for WebSite Users
			DataTable dtWSSWebUserMulti = dsFirst.Tables.Add("WssWebUser");
			dtWSSWebUserMulti.Columns.Add("WebId",typeof(System.Guid));
			dtWSSWebUserMulti.Columns.Add("Email",typeof(System.String));
			dtWSSWebUserMulti.Columns.Add("Id",typeof(System.Int32));
			dtWSSWebUserMulti.Columns.Add("IsDomainGroup",typeof(System.Boolean));
			dtWSSWebUserMulti.Columns.Add("IsSiteAdmin",typeof(System.Boolean));
			dtWSSWebUserMulti.Columns.Add("LoginName",typeof(System.String));
			dtWSSWebUserMulti.Columns.Add("DisplayName",typeof(System.String));
			dtWSSWebUserMulti.Columns.Add("Notes",typeof(System.String));
			dtWSSWebUserMulti.Columns.Add("Sid",typeof(System.String));

			// File and Folder Datasets.
			// Setup for WebSite File
			DataTable dtWSSFileMulti = dsFirst.Tables.Add("WssFile");
			// One row per file found in any folder of a web. The row is keyed only by WebId, with
			// no folder column, so a file's folder can be seen only from its ServerRelativeUrl.
			dtWSSFileMulti.Columns.Add("WebId",typeof(System.Guid));
			dtWSSFileMulti.Columns.Add("Generator",typeof(System.String));
			dtWSSFileMulti.Columns.Add("InDocumentLibrary",typeof(System.Boolean));
			dtWSSFileMulti.Columns.Add("Length",typeof(System.Int64));
			dtWSSFileMulti.Columns.Add("Name",typeof(System.String));
			dtWSSFileMulti.Columns.Add("ServerRelativeUrl",typeof(System.String));
			dtWSSFileMulti.Columns.Add("TimeCreated",typeof(System.DateTime));
			dtWSSFileMulti.Columns.Add("TimeLastModified",typeof(System.DateTime));
			dtWSSFileMulti.Columns.Add("Title",typeof(System.String));
			dtWSSFileMulti.Columns.Add("TotalLength",typeof(System.Int64));
			dtWSSFileMulti.Columns.Add("Url",typeof(System.String));

			// Setup for WebSite Folder
			DataTable dtWSSFolderMulti = dsFirst.Tables.Add("WssFolder");
			// One row per folder of a web, the root folder included, keyed by WebId.
			dtWSSFolderMulti.Columns.Add("WebId",typeof(System.Guid));
			dtWSSFolderMulti.Columns.Add("Name",typeof(System.String));
			dtWSSFolderMulti.Columns.Add("ServerRelativeUrl",typeof(System.String));
			dtWSSFolderMulti.Columns.Add("Url",typeof(System.String));

			// The start time of the run, read once. Archive cleanup at the end measures its
			// ten-day cutoff from this value, not from the time the cleanup itself runs.
			DateTime myTime = DateTime.Now;
			// Set 26 hours before the start: a run at 10:00 on the 5th gives 08:00 on the 4th. The
			// next line prints the value on the console.
			DateTime selectedTime = myTime.AddHours(-26);
			Console.WriteLine("\n{0} - Select Time is: {1}", DateTime.Now.ToString(), selectedTime);
			// Posted only after both arguments have passed their checks and the schema is built,
			// before the object model is touched.
			objPostEvents.SendEvent("Collect Windows SharPoint Services Started", EventLogEntryType.Information, 10000);
			
			// Using the STS Object Model, read from the WSS database
			SPGlobalAdmin wssGlobal = new SPGlobalAdmin();
			SPGlobalConfig spGlobalConfig = wssGlobal.Config;
			SPUsageSettings spUsageSettings = wssGlobal.UsageSettings;
			
			{						
				// Read once and reused for every web server, virtual server and content database
				// row below, so all rows from one run carry the same machine name.
				string deployServer = System.Environment.MachineName;
				bool accountCreationModeEnabled = wssGlobal.AccountCreationModeEnabled;
				string configDatabaseName = wssGlobal.ConfigDatabaseName;
				string configDatabaseServer = wssGlobal.ConfigDatabaseServer;
				int mailCodePage = wssGlobal.MailCodePage;
				string mailFromAddress = wssGlobal.MailFromAddress;
				string mailReplyToAddress = wssGlobal.MailReplyToAddress;
				string outboundSmtpServer = wssGlobal.OutboundSmtpServer;
				// The Version object is stored as its text form in a String column, and is later
				// sent as VarChar(50).
				string version = wssGlobal.Version.ToString();
				string adminGroup = spGlobalConfig.AdminGroup;
				
				string logFilesDirectory = spUsageSettings.LogFilesDirectory;
				bool loggingEnabled = spUsageSettings.LoggingEnabled;
				long numberLogFiles = spUsageSettings.NumberLogFiles;
				DateTime processingEndTime = spUsageSettings.ProcessingEndTime;
				DateTime processingStartTime = spUsageSettings.ProcessingStartTime;
				bool usageProcessingEnabled = spUsageSettings.UsageProcessingEnabled;
				
				// Exactly one global row is added per run, so the WssGlobal table in a snapshot
				// written here has a single row, and spWssGlobal is called once for it.
				DataRow objRow = dtGlobalMulti.NewRow();
				objRow["DeployServer"] = deployServer;
				objRow["AccountCreationModeEnabled"] = accountCreationModeEnabled;
				objRow["ConfigDatabaseName"] = configDatabaseName;
				objRow["ConfigDatabaseServer"] = configDatabaseServer;
				objRow["MailCodePage"] = mailCodePage;
				objRow["MailFromAddress"] = mailFromAddress;
				objRow["MailReplyToAddress"] = mailReplyToAddress;
				objRow["OutboundSmtpServer"] = outboundSmtpServer;
				objRow["Version"] = version;
				objRow["AdminGroup"] = adminGroup;

				objRow["LogFilesDirectory"] = logFilesDirectory;
				objRow["LoggingEnabled"] = loggingEnabled;
				objRow["NumberLogFiles"] = numberLogFiles;
				objRow["ProcessingEndTime"] = processingEndTime;
				objRow["ProcessingStartTime"] = processingStartTime;
				objRow["UsageProcessingEnabled"] = usageProcessingEnabled;

				dtGlobalMulti.Rows.Add(objRow);

				// Collect Data for WebServers
				foreach (SPWebServer objWebServer in spGlobalConfig.WebServers)
				{
					// One row for each web server in the farm configuration, not only for the
					// local machine. Each row is still tagged with the local deployServer.
					string address = objWebServer.Address;
					int adminPort = objWebServer.AdminPort;
					// The admin URL object is stored as text. Its port is also kept separately as
					// an Int32.
					string adminPortUrl = objWebServer.AdminPortUrl.ToString();
					Guid id = objWebServer.Id;
					string name = objWebServer.Name;

					DataRow objRow2 = dtWebServerMulti.NewRow();
					objRow2["DeployServer"] = deployServer;
					objRow2["Address"] = address;
					objRow2["AdminPort"] = adminPort;
					objRow2["AdminPortUrl"] = adminPortUrl;
					objRow2["Id"] = id;
					objRow2["Name"] = name;

					dtWebServerMulti.Rows.Add(objRow2);
				}
				
				// Collect Data for VirtualServers
				foreach (SPVirtualServer objVirtualServer in wssGlobal.VirtualServers)
				{
					// The state is turned into text and compared with "Ready" case-sensitively.
					// Any other state skips the whole virtual server, along with its content
					// databases, sites, webs, folders, files and users, so none of them appear in
					// the snapshot.
					string state = objVirtualServer.State.ToString();
					
					if (String.Compare(state,"Ready") == 0)
					{
						string description = objVirtualServer.Description;
						string hostName = objVirtualServer.HostName;
						int iisInstanceId = objVirtualServer.IISInstanceId;
						int virtualServerMailCodePage = objVirtualServer.MailCodePage;
						string virtualServerMailFromAddress = objVirtualServer.MailFromAddress;
						string virtualServerMailReplyToAddress = objVirtualServer.MailReplyToAddress;
						string outboundSMTPServer = objVirtualServer.OutboundSmtpServer;
						int port = objVirtualServer.Port;
						bool presenceEnabled = objVirtualServer.PresenceEnabled;
						string url = objVirtualServer.Url.ToString();
						string virtualServerVersion = objVirtualServer.Version.ToString();
						Guid virtualServerId = objVirtualServer.VirtualServerId;
						// Event-handler and self-service site-creation settings come from the
						// virtual server's configuration object, not from the virtual server
						// itself.
						SPVirtualServerConfig spVirtualServerConfig = objVirtualServer.Config;
						bool eventHandersEnabled = spVirtualServerConfig.EventHandlersEnabled;
						string jobEmailInsert = "";
						bool selfServiceSiteCreationenabled = spVirtualServerConfig.SelfServiceSiteCreationEnabled;
						bool selfServiceSiteCreationRequireContact = spVirtualServerConfig.SelfServiceSiteCreationRequireContact;
						
						DataRow objRow3 = dtVirtualServerMulti.NewRow();
						objRow3["DeployServer"] = deployServer;
						objRow3["Description"] = description;
						objRow3["HostName"] = hostName;
						objRow3["IISInstanceId"] = iisInstanceId;
						objRow3["MailCodePage"] = virtualServerMailCodePage;
						objRow3["MailFromAddress"] = virtualServerMailFromAddress;
						objRow3["MailReplyToAddress"] = virtualServerMailReplyToAddress;
						objRow3["OutboundSMTPServer"] = outboundSMTPServer;
						objRow3["Port"] = port;
						objRow3["PresenceEnabled"] = presenceEnabled;
						objRow3["State"] = state;
						objRow3["Url"] = url;
						objRow3["Version"] = virtualServerVersion;
						objRow3["VirtualServerId"] = virtualServerId;
					
						objRow3["EventHandersEnabled"] = eventHandersEnabled;
						objRow3["PublicFolderUrl"] = jobEmailInsert;
						objRow3["SelfServiceSiteCreationenabled"] = selfServiceSiteCreationenabled;
						objRow3["SelfServiceSiteCreationRequireContact"] = selfServiceSiteCreationRequireContact;
						
						// The virtual server row is added before its content databases and sites
						// are walked, and the child rows reuse its virtualServerId.
						dtVirtualServerMulti.Rows.Add(objRow3);
					
						foreach (SPContentDatabase objContentDatabase in objVirtualServer.ContentDatabases)
						{
							// One row for each content database of this virtual server. The Status
							// value is stored as text, and each row gets the parent's
							// virtualServerId.
							int currentSiteCount = objContentDatabase.CurrentSiteCount;
							Guid contentDatabaseId = objContentDatabase.Id;
							int maximumSiteCount = objContentDatabase.MaximumSiteCount;
							string contentDatabaseName = objContentDatabase.Name;
							string contentDatabaseServer = objContentDatabase.Server;
							string status = objContentDatabase.Status.ToString();
							int warningSiteCount = objContentDatabase.WarningSiteCount;

							DataRow objRow7 = dtContentDatabaseMulti.NewRow();
							objRow7["DeployServer"] = deployServer;
							objRow7["VirtualServerID"] = virtualServerId;
							objRow7["CurrentSiteCount"] = currentSiteCount;
							objRow7["ID"] = contentDatabaseId;
							objRow7["MaximumSiteCount"] = maximumSiteCount;
							objRow7["Name"] = contentDatabaseName;
							objRow7["Server"] = contentDatabaseServer;
							objRow7["Status"] = status;
							objRow7["WarningSiteCount"] = warningSiteCount;

							dtContentDatabaseMulti.Rows.Add(objRow7);
						}
						
						
						// Collect Data for SPSite
						foreach (SPSite objSPSite in objVirtualServer.Sites)
						{
							// Each site of the virtual server gives one WssSite row, and then rows
							// for all of its webs. The site object is released only after that
							// inner walk ends.
							bool catchAccessDeniedException = objSPSite.CatchAccessDeniedException;
							DateTime certificationDate = objSPSite.CertificationDate;
							short deadWebNotificationCount = objSPSite.DeadWebNotificationCount;
							string hostname = objSPSite.HostName;
							Guid siteId = objSPSite.ID;
							bool iisAllowsAnonymous = objSPSite.IISAllowsAnonymous;
							DateTime lastContentModifiedDate = objSPSite.LastContentModifiedDate;
							DateTime lastSecurityModifiedDate = objSPSite.LastSecurityModifiedDate;
							string lockIssue = objSPSite.LockIssue;
							int sitePort = objSPSite.Port;
							string portalName = objSPSite.PortalName;
							string portalUrl = objSPSite.PortalUrl;
							string protocol = objSPSite.Protocol;
							bool readLocked = objSPSite.ReadLocked;

							string serverRelativeUrl = objSPSite.ServerRelativeUrl;
							string siteUrl = objSPSite.Url;
							bool warningNotificationSent = objSPSite.WarningNotificationSent;
							bool writeLocked = objSPSite.WriteLocked;
							
							// Usage below.					
							SPSite.UsageInfo objUsageInfo = objSPSite.Usage;
							// The five usage figures come from one read of the site's Usage
							// property and are stored as Int64.
							long bandwidth = objUsageInfo.Bandwidth;
							long discussionStorage = objUsageInfo.DiscussionStorage;
							long hits = objUsageInfo.Hits;
							long storage = objUsageInfo.Storage;
							long visits = objUsageInfo.Visits;
							// Stamped with the current time as each site is read. In a long walk,
							// sites read later get later stamps, so this differs from the run
							// start kept in myTime.
							DateTime usageCollected = System.DateTime.Now;

							SPQuota objSPQuota = objSPSite.Quota;
							int invitedUserMaximumLevel = objSPQuota.InvitedUserMaximumLevel;
							// The unsigned 16-bit quota id widens into the Int32 QuotaId column
							// without loss, since every value from 0 to 65535 fits.
							ushort  quotaId = objSPQuota.QuotaID;
							long storageMaximumLevel = objSPQuota.StorageMaximumLevel;
							long storageWarningLevel = objSPQuota.StorageWarningLevel;
							
							DataRow objRow4 = dtSPSiteMulti.NewRow();
							objRow4["VirtualServerId"] = virtualServerId;
							objRow4["CatchAccessDeniedException"] = catchAccessDeniedException;
							objRow4["CertificationDate"] = certificationDate;
							objRow4["DeadWebNotificationCount"] = deadWebNotificationCount;
							objRow4["Hostname"] = hostname;
							objRow4["ID"] = siteId;
							objRow4["IISAllowsAnonymous"] = iisAllowsAnonymous;
							objRow4["LastContentModifiedDate"] = lastContentModifiedDate;
							objRow4["LastSecurityModifiedDate"] = lastSecurityModifiedDate;
							objRow4["LockIssue"] = lockIssue;
							objRow4["Port"] = sitePort;
							objRow4["PortalName"] = portalName;
							objRow4["PortalUrl"] = portalUrl;
							objRow4["Protocol"] = protocol;
							objRow4["ReadLocked"] = readLocked;
							objRow4["ServerRelativeUrl"] = serverRelativeUrl;
							objRow4["Url"] = siteUrl;

							objRow4["Bandwidth"] = bandwidth;
							objRow4["DiscussionStorage"] = discussionStorage;
							objRow4["Hits"] = hits;
							objRow4["Storage"] = storage;
							objRow4["Visits"] = visits;
							objRow4["UsageCollected"] = usageCollected;

							objRow4["WarningNotificationSent"] = warningNotificationSent;
							objRow4["WriteLocked"] =writeLocked;
							
							objRow4["InvitedUserMaximumLevel"] = invitedUserMaximumLevel;
							objRow4["QuotaId"] = quotaId;
							objRow4["StorageMaximumLevel"] = storageMaximumLevel;
							objRow4["StorageWarningLevel"] = storageWarningLevel;
							
							// The site row is added before its webs are walked. Each web row then
							// copies siteId from it.
							dtSPSiteMulti.Rows.Add(objRow4);
													
							// Collect Data for WSSWeb
							foreach (SPWeb objWeb in objSPSite.AllWebs)
							{
								// AllWebs yields every web of the site collection, the root web
								// included. A site with a root web and two subwebs therefore adds
								// three to totalsites and three rows to WssWeb.
								totalsites ++;
								bool allowAnonymousAccess = objWeb.AllowAnonymousAccess;
								bool allowUnsafeUpdates = objWeb.AllowUnsafeUpdates;
								string alternateHeader = objWeb.AlternateHeader;
								string anonymousState = objWeb.AnonymousState.ToString();
								short configuration = objWeb.Configuration;
								int currencyLocaleId = objWeb.CurrencyLocaleID;
								string webDescription = objWeb.Description;
								bool effectivePresenceEnabled = objWeb.EffectivePresenceEnabled;
								bool eventHandlersEnabled = objWeb.EventHandlersEnabled;
								string executeUrl = objWeb.ExecuteUrl;
								string externalSecurityProviderSetting = objWeb.ExternalSecurityProviderSetting;
								bool hasExternalSecurityProvider = objWeb.HasExternalSecurityProvider;
								// The web's HasUniqueRoleAssignments value is stored under the
								// column name HasUniquePerm, which the load later sends as
								// @hasUniquePerm.
								bool hasUniquePerm = objWeb.HasUniqueRoleAssignments;
								Guid webId = objWeb.ID;
								bool isADAccountCreationMode = objWeb.IsADAccountCreationMode;
								bool isADMailEnabled = objWeb.IsADEmailEnabled;
								bool isRootWeb = objWeb.IsRootWeb;
								// Language is unsigned, and it is converted when it is assigned
								// into the Int32 Language column.
								uint language = objWeb.Language;
								string name = objWeb.Name;
								bool portalMember = objWeb.PortalMember;
								string webPortalName = objWeb.PortalName;
								string portalSubscriptionUrl = objWeb.PortalSubscriptionUrl;
								string webPortalUrl = objWeb.PortalUrl;
								bool webPresenceEnabled = objWeb.PresenceEnabled;
								string publicFolderRootUrl = objWeb.PublicFolderRootUrl;
								string webServerRelativeUrl = objWeb.ServerRelativeUrl;
								string theme = objWeb.Theme;
								string themeCssUrl = objWeb.ThemeCssUrl;
								string title = objWeb.Title;
								string webUrl = objWeb.Url;
								string webTemplate = objWeb.WebTemplate;
								int webTemplateId = objWeb.WebTemplateId;
							
								DataRow objRow5 = dtWSSWebMulti.NewRow();
								// Copied from the enclosing site's ID, which links each web row to
								// its WssSite row.
								objRow5["SiteID"] = siteId;
								objRow5["AllowAnonymousAccess"] = allowAnonymousAccess;
								objRow5["AllowUnsafeUpdates"] = allowUnsafeUpdates;
								objRow5["AlternateHeader"] = alternateHeader;
								objRow5["AnonymousState"] = anonymousState;
								objRow5["Configuration"] = configuration;
								objRow5["CurrencyLocaleId"] = currencyLocaleId;
								objRow5["Description"] = webDescription;
								objRow5["EffectivePresenceEnabled"] = effectivePresenceEnabled;
								objRow5["EventHandlersEnabled"] = eventHandlersEnabled;
								objRow5["ExecuteUrl"] = executeUrl;
								objRow5["ExternalSecurityProviderSetting"] = externalSecurityProviderSetting;
								objRow5["HasExternalSecurityProvider"] = hasExternalSecurityProvider;
								objRow5["HasUniquePerm"] = hasUniquePerm;
								objRow5["ID"] = webId;
								objRow5["IsADAccountCreationMode"] = isADAccountCreationMode;
								objRow5["IsADMailEnabled"] = isADMailEnabled;
								objRow5["IsRootWeb"] = isRootWeb;
								objRow5["Language"] = language;
								objRow5["Name"] = name;
								objRow5["PortalMember"] = portalMember;
								objRow5["PortalName"] = webPortalName;
								objRow5["PortalSubscriptionUrl"] = portalSubscriptionUrl;
								objRow5["PortalUrl"] = webPortalUrl;
								objRow5["PresenceEnabled"] = webPresenceEnabled;
								objRow5["PublicFolderRootUrl"] = publicFolderRootUrl;
								objRow5["ServerRelativeUrl"] = webServerRelativeUrl;
								objRow5["Theme"] = theme;
								objRow5["ThemeCssUrl"] = themeCssUrl;
								objRow5["Title"] = title;
								objRow5["Url"] = webUrl;
								objRow5["WebTemplate"] = webTemplate;
								objRow5["WebTemplateId"] = webTemplateId;
							
								dtWSSWebMulti.Rows.Add(objRow5);
								
								// Walks the web's folder tree with an explicit stack instead of
								// recursion. Each pop adds one folder row and one file row for
								// every file in that folder, then pushes the subfolders, so the
								// tree is read depth-first. If the root holds subfolders A and
								// then B, B is pushed last and read first: the order is root, B
								// and all of B's subtree, then A and its subtree.
								Stack <SPFolder> folderStack = new Stack<SPFolder>();
		                        
								// Push the root folder onto the stack.
		                        folderStack.Push(objWeb.RootFolder);

		                        // Keep going until no more folders on the stack.
		                        while (folderStack.Count > 0)
								{
									// Each folder pushed is popped once and becomes one row. The
									// root folder itself is included.
									SPFolder currentFolder = folderStack.Pop();
				
									string fname = currentFolder.Name;
									string fserverRelativeUrl = currentFolder.ServerRelativeUrl;
									string furl = currentFolder.Url;

									DataRow objRow12 = dtWSSFolderMulti.NewRow();
									objRow12["WebId"] = webId;
									objRow12["Name"] = fname;
									objRow12["ServerRelativeUrl"] = fserverRelativeUrl;
									objRow12["Url"] = furl;

									dtWSSFolderMulti.Rows.Add(objRow12);

									// Only the files directly inside this folder are read here.
									// Files deeper down are read when their own folder is popped.
									foreach(SPFile objFile in currentFolder.Files)
									{
										string fgenerator = objFile.Generator;
										bool fInDocumentLibrary = objFile.InDocumentLibrary;
										long flength = objFile.Length;
										string fName = objFile.Name;
										string fServerRelativeUrl = objFile.ServerRelativeUrl;
										DateTime fTimeCreated = objFile.TimeCreated;
										DateTime fTimeLastModified = objFile.TimeLastModified;
										string fTitle = objFile.Title;
										long fTotalLength = objFile.TotalLength;
										string fURL = objFile.Url;

										DataRow objRow11 = dtWSSFileMulti.NewRow();
										objRow11["WebId"] = webId;
										objRow11["Generator"] = fgenerator;
										objRow11["InDocumentLibrary"] = fInDocumentLibrary;
										objRow11["Length"] = flength;
										objRow11["Name"] = fName;
										objRow11["ServerRelativeUrl"] = fServerRelativeUrl;
										objRow11["TimeCreated"] = fTimeCreated;
										objRow11["TimeLastModified"] = fTimeLastModified;
										objRow11["Title"] = fTitle;
										objRow11["TotalLength"] = fTotalLength;
										objRow11["Url"] = fURL;
										
										dtWSSFileMulti.Rows.Add(objRow11); 
									}
									// Subfolders are pushed in the order the collection gives
									// them, so the last one pushed is read next.
									foreach(SPFolder objFolder in currentFolder.SubFolders)
									{
										folderStack.Push(objFolder);
									}
								}
								
								// Collect Data for AllUsers.
								foreach (SPUser allUsers in objWeb.AllUsers)
								{
									// Every user in the web's AllUsers collection becomes a row
									// keyed by this web's WebId. A user listed for several webs
									// therefore gets one row for each web.
									string email = allUsers.Email;
									int id = allUsers.ID;
									bool isDomainGroup = allUsers.IsDomainGroup;
									bool isSiteAdmin = allUsers.IsSiteAdmin;
									string loginName = allUsers.LoginName;
									string displayName = allUsers.Name;
									string notes = allUsers.Notes;
									string sid = allUsers.Sid;
									
									DataRow objRow9 = dtWSSWebAllUserMulti.NewRow();
									objRow9["WebId"] =webId;
									objRow9["Email"] = email;
									objRow9["Id"] = id;
									objRow9["IsDomainGroup"] = isDomainGroup;
									objRow9["IsSiteAdmin"] = isSiteAdmin;
									objRow9["LoginName"] = loginName;
									objRow9["DisplayName"] = displayName;
									objRow9["Notes"] = notes;
									objRow9["Sid"] = sid;
									
									dtWSSWebAllUserMulti.Rows.Add(objRow9);
								}
							
								// Collect Data for Users.
								foreach (SPUser users in objWeb.Users)
								{
									// Has the same columns as above but reads the web's Users
									// collection into WssWebUser. The two tables are filled
									// independently, so the same user may appear in both for one
									// web.
									string email = users.Email;
									int id = users.ID;
									bool isDomainGroup = users.IsDomainGroup;
									bool isSiteAdmin = users.IsSiteAdmin;
									string loginName = users.LoginName;
									string displayName = users.Name;
									string notes = users.Notes;
									string sid = users.Sid;

									DataRow objRow10 = dtWSSWebUserMulti.NewRow();
									objRow10["WebId"] = webId;
									objRow10["Email"] = email;
									objRow10["Id"] = id;
									objRow10["IsDomainGroup"] = isDomainGroup;
									objRow10["IsSiteAdmin"] = isSiteAdmin;
									objRow10["LoginName"] = loginName;
									objRow10["DisplayName"] = displayName;
									objRow10["Notes"] = notes;
									objRow10["Sid"] = sid;

									dtWSSWebUserMulti.Rows.Add(objRow10);
								}
								// Each web and site that the walk opens is released once read.
								objWeb.Dispose();
							}
							// The site is released only after every one of its webs has been read
							// and released.
							objSPSite.Dispose();
						}
					}
				}
			}
			
			// Write Dataset data to XML file.
			Console.WriteLine("{0} - Writing Collect Windows SharePoint Services XML...", DateTime.Now.ToString());
			// The snapshot name is the start folder plus a local timestamp in yyyyMMddHHmmss form,
			// each part zero-padded. For example, year 2000, month 3, day 4, 05:06:07 gives
			// "20000304050607". The clock is read once, and two runs in the same second produce
			// the same name.
			string XmlFilename = System.Windows.Forms.Application.StartupPath + "\\" + System.DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
			try
			{
				// Writes the rows without a schema. A column holding DBNull gets no element in its
				// row. This is why the load stage treats missing values as empty text and replaces
				// them.
				dsFirst.WriteXml(XmlFilename + "_WindowsSharePointServices.xml");
			}
			catch( Exception excep )
			{
				// A write failure ends the run with exit code 1, before the success events.
				objPostEvents.SendEvent("Unable to create WindowsSharePointServicesGlobal XML file.\n" + excep.Message, EventLogEntryType.Error, 50002);
				System.Environment.Exit(1);
			}
				
			// These two events are reached only when the write succeeded, since the catch above
			// ends the process.
			objPostEvents.SendEvent("Windows SharePoint Services XML file created", EventLogEntryType.Information, 10002);
			objPostEvents.SendEvent("Collect Windows SharePoint Services Complete", EventLogEntryType.Information, 10111);

			String deployServer2;
			// The machine name is read again for the update-stage events that open and close this
			// stage.
			deployServer2 = Environment.MachineName;
			
			objPostEvents.SendEvent("Update Windows SharePoint Services Started, Server: " + deployServer2, EventLogEntryType.Information, 10000);
			
			try
			{				
				string[] XmlFiles;
				string applicationPath =System.Windows.Forms.Application.StartupPath;
				// Matches every file in the start folder whose name ends in
				// WindowsSharePointServices.xml, not only the one just written. Files left behind
				// by an earlier run that stopped before its move are loaded as well, one after
				// another, in the order GetFiles returns them.
				XmlFiles  = System.IO.Directory.GetFiles(applicationPath,"*WindowsSharePointServices.xml");
										
				// The file just written is normally found. If none matches, the run ends with exit
				// code 1 after information event 50006.
				if (XmlFiles.GetLength(0) == 0) 
				{
					Console.WriteLine("No XML files to read:");
					objPostEvents.SendEvent("No XML files to read: " + System.Windows.Forms.Application.StartupPath, EventLogEntryType.Information, 50006);
					System.Environment.Exit(1);

				}

				// Processed snapshots are moved into this folder, which is created on first use.
				// The cleanup at the end deletes files from this folder only.
				string xmlPath = applicationPath + "\\WSSXMLData";
				if (!System.IO.Directory.Exists(xmlPath))
					System.IO.Directory.CreateDirectory(xmlPath);

				foreach(string xmlfile in XmlFiles)
				{
                    // The reload target is the same DataSet that the collection filled, not a
                    // copy. Clear empties the rows of every table but keeps the tables and their
                    // typed columns, so each file's contents replace the previous ones and come
                    // back as the types declared at the start. Rows therefore reach the database
                    // only by way of a file, never straight from the walk.
                    DataSet ds = dsFirst;
					try
					{	
						FileStream fs = new FileStream(xmlfile, FileMode.Open, FileAccess.Read,FileShare.Read,2048);
                        XmlTextReader xtr = new XmlTextReader(fs);
						// No external DTD or entity that the file refers to is fetched while it is
						// read.
						xtr.XmlResolver = null;
						// Must come before ReadXml. Without it, the file's rows would be added
						// next to those already in the tables, and every earlier row would be sent
						// to the procedures again.
						ds.Clear();
						ds.ReadXml(xtr);
						// Closing the reader also closes the file stream. That releases the file,
						// which must happen before it is moved below.
						xtr.Close();

					}
					catch (Exception e) 
					{
						objPostEvents.SendEvent("Error reading WindowsSharePointServices XML file: " + e.Message, EventLogEntryType.Error, 50004);
						Console.WriteLine("Error reading WindowsSharePointServices XML file: " + e.Message);
						System.Environment.Exit(1); 
					}
					
					// The file is moved into the archive before its rows are sent. If the load
					// then fails, the file is already out of the start folder and is not picked up
					// again.
					// GetFiles returns full paths that begin with the start folder, so dropping
					// that prefix and its separator leaves the bare name. For example, "C:\App"
					// has length 6, so lenPath is 7, and "C:\App\X_WindowsSharePointServices.xml"
					// yields "X_WindowsSharePointServices.xml".
					int lenPath = applicationPath.Length +1;
					int lenFile = (xmlfile.Length) - lenPath;
					string destFile = xmlPath + "\\" + xmlfile.Substring(lenPath,lenFile);
					// File.Move fails when a file of that name is already in the archive, which
					// can happen when two snapshots share one timestamp. That failure ends the run
					// with event 50003 and leaves the file in the start folder, where the next run
					// finds it again.
					try {System.IO.File.Move(xmlfile, destFile);}
					catch (Exception e) 
					{
						objPostEvents.SendEvent("Error moving file to Processing directory. Filename: " + xmlfile + "\n" + e.Message, EventLogEntryType.Error, 50003);
						Console.WriteLine("Error moving file to Processing directory. Filename: " + xmlfile + "\n" + e.Message);
						System.Environment.Exit(1); 
					}
									
					// Windows authentication with the process's own account, built from the -d and
					// -s values. A new connection is opened for each snapshot file, and closed once
					// it is loaded.
					string dbConn = "Initial Catalog=" + databaseName + ";Data Source=" + server + ";Integrated Security=SSPI;";
					// Update database
					try
					{
						
						// disable sending row count information
						SqlConnection conn = new SqlConnection(dbConn);
						// A new connection for each snapshot file, opened before any procedure is
						// called.
						conn.Open();
						// SET NOCOUNT ON holds for the whole session, so it also covers every
						// procedure call made later on this connection.
						SqlCommand updateCommand = new SqlCommand ("set nocount on", conn);
						updateCommand.CommandType = CommandType.Text;
						updateCommand.ExecuteNonQuery();
						// The connection was opened just above. This check, and the same check
						// before each later procedure, reopens it only if it reports Closed.
						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						
						// Procedures are called by a three-part name built from the -d value: for
						// example, -d Perf gives Perf.dbo.spWssGlobal. The tables are then sent in
						// the walk's parent-to-child order: global, web servers, virtual servers,
						// content databases, sites, webs, users, folders and files.
						SqlCommand sqlCmd = new SqlCommand(databaseName + ".dbo.spWssGlobal", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;


						// One procedure call per row. The command object is reused, so its
						// parameters are cleared and added again for each row, and a leftover
						// parameter never carries over.
						foreach (DataRow drGlobalReturnMulti in ds.Tables["WssGlobal"].Rows)
						{
							
							sqlCmd.Parameters.Clear();
							// The machine name is passed as read, without the empty-text check. A
							// DBNull value would still reach the procedure as NULL.
							sqlCmd.Parameters.Add("@deployServer", System.Data.SqlDbType.NVarChar,128).Value = drGlobalReturnMulti["DeployServer"];
							// The empty-text test covers both DBNull, whose ToString is empty, and
							// an empty string. Bit parameters here fall back to 0, while text,
							// number and date parameters fall back to DBNull, which the procedure
							// receives as NULL. For example, a Boolean left DBNull in the walk
							// writes no element, is read back as DBNull, and is sent here as 0.
							sqlCmd.Parameters.Add("@accountCreationModeEnabled", System.Data.SqlDbType.Bit).Value = drGlobalReturnMulti["AccountCreationModeEnabled"].ToString()=="" ? 0 : drGlobalReturnMulti["AccountCreationModeEnabled"];
							sqlCmd.Parameters.Add("@configDatabaseName", System.Data.SqlDbType.NVarChar,128).Value = drGlobalReturnMulti["ConfigDatabaseName"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["ConfigDatabaseName"];
							sqlCmd.Parameters.Add("@configDatabaseServer", System.Data.SqlDbType.NVarChar,128).Value = drGlobalReturnMulti["ConfigDatabaseServer"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["ConfigDatabaseServer"];
							sqlCmd.Parameters.Add("@mailCodePage", System.Data.SqlDbType.Int).Value = drGlobalReturnMulti["MailCodePage"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["MailCodePage"];
							// For variable-length types, the size given caps how much text
							// SqlParameter transmits. A 150-character address sent to this
							// NVarChar(128) parameter arrives as its first 128 characters.
							sqlCmd.Parameters.Add("@mailFromAddress", System.Data.SqlDbType.NVarChar,128).Value = drGlobalReturnMulti["MailFromAddress"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["MailFromAddress"];
							sqlCmd.Parameters.Add("@mailReplyToAddress", System.Data.SqlDbType.NVarChar,128).Value = drGlobalReturnMulti["MailReplyToAddress"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["MailReplyToAddress"];
							sqlCmd.Parameters.Add("@outboundSmtpServer", System.Data.SqlDbType.NVarChar,128).Value = drGlobalReturnMulti["OutboundSmtpServer"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["OutboundSmtpServer"];
							sqlCmd.Parameters.Add("@useHostHeaderAsSiteName", System.Data.SqlDbType.Bit).Value = drGlobalReturnMulti["UseHostHeaderAsSiteName"].ToString()=="" ? 0 : drGlobalReturnMulti["UseHostHeaderAsSiteName"];
							sqlCmd.Parameters.Add("@version", System.Data.SqlDbType.VarChar, 50).Value = drGlobalReturnMulti["Version"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["Version"];
							sqlCmd.Parameters.Add("@adminGroup", System.Data.SqlDbType.NVarChar,128).Value = drGlobalReturnMulti["AdminGroup"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["AdminGroup"];
							sqlCmd.Parameters.Add("@fullTextSearchEnabled", System.Data.SqlDbType.Bit).Value = drGlobalReturnMulti["FullTextSearchEnabled"].ToString()=="" ? 0 : drGlobalReturnMulti["FullTextSearchEnabled"];
							sqlCmd.Parameters.Add("@fullTextSearchSupported", System.Data.SqlDbType.Bit).Value = drGlobalReturnMulti["FullTextSearchSupported"].ToString()=="" ? 0 : drGlobalReturnMulti["FullTextSearchSupported"];
							sqlCmd.Parameters.Add("@logFilesDirectory", System.Data.SqlDbType.NVarChar,300).Value = drGlobalReturnMulti["LogFilesDirectory"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["LogFilesDirectory"];
							sqlCmd.Parameters.Add("@loggingEnabled", System.Data.SqlDbType.Bit).Value = drGlobalReturnMulti["LoggingEnabled"].ToString()=="" ? 0 : drGlobalReturnMulti["LoggingEnabled"];
							// NumberLogFiles was stored as Int64, which matches this BigInt
							// parameter.
							sqlCmd.Parameters.Add("@numberLogFiles", System.Data.SqlDbType.BigInt).Value = drGlobalReturnMulti["NumberLogFiles"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["NumberLogFiles"];
							// Processing start and end times come back from the file typed as
							// DateTime, because the reload uses the schema built at the start.
							sqlCmd.Parameters.Add("@processingEndTime", System.Data.SqlDbType.DateTime).Value = drGlobalReturnMulti["ProcessingEndTime"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["ProcessingEndTime"];
							sqlCmd.Parameters.Add("@processingStartTime", System.Data.SqlDbType.DateTime).Value = drGlobalReturnMulti["ProcessingStartTime"].ToString()=="" ? System.DBNull.Value : drGlobalReturnMulti["ProcessingStartTime"];
							sqlCmd.Parameters.Add("@usageProcessingEnabled", System.Data.SqlDbType.Bit).Value = drGlobalReturnMulti["UsageProcessingEnabled"].ToString()=="" ? 0 : drGlobalReturnMulti["UsageProcessingEnabled"];
							sqlCmd.ExecuteNonQuery();
						}		
						
						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						sqlCmd = new SqlCommand(databaseName + ".dbo.spWssWebServer", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;

						// One call per web server row. Id and Name below are passed as read,
						// without the empty-text fallback.
						foreach (DataRow drWSSWebServerReturnMulti in ds.Tables["WssWebServer"].Rows)
						{
							sqlCmd.Parameters.Clear();
							sqlCmd.Parameters.Add("@deployServer", System.Data.SqlDbType.NVarChar,128).Value = drWSSWebServerReturnMulti["DeployServer"];
							// Char is fixed-length, so the procedure receives the address as a
							// 16-character value.
							sqlCmd.Parameters.Add("@address", System.Data.SqlDbType.Char,16).Value = drWSSWebServerReturnMulti["Address"].ToString()=="" ? System.DBNull.Value : drWSSWebServerReturnMulti["Address"];
							sqlCmd.Parameters.Add("@adminPort", System.Data.SqlDbType.Int).Value = drWSSWebServerReturnMulti["AdminPort"].ToString()=="" ? System.DBNull.Value : drWSSWebServerReturnMulti["AdminPort"];
							sqlCmd.Parameters.Add("@adminPortUrl", System.Data.SqlDbType.NVarChar,400).Value = drWSSWebServerReturnMulti["AdminPortUrl"].ToString()=="" ? System.DBNull.Value : drWSSWebServerReturnMulti["AdminPortUrl"];
							sqlCmd.Parameters.Add("@id", System.Data.SqlDbType.UniqueIdentifier).Value = drWSSWebServerReturnMulti["Id"];
							sqlCmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar,128).Value = drWSSWebServerReturnMulti["Name"];
							sqlCmd.ExecuteNonQuery();
						}
	
						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						sqlCmd = new SqlCommand(databaseName + ".dbo.spWssVirtualServer", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;

						// One call per virtual server row. Only virtual servers whose state was
						// Ready at collection time have rows here.
						foreach (DataRow drVirtualServerReturnMulti in ds.Tables["WssVirtualServer"].Rows)
						{
							sqlCmd.Parameters.Clear();
							sqlCmd.Parameters.Add("@deployServer", System.Data.SqlDbType.NVarChar,128).Value = drVirtualServerReturnMulti["DeployServer"];
							sqlCmd.Parameters.Add("@virtualServerId", System.Data.SqlDbType.UniqueIdentifier).Value = drVirtualServerReturnMulti["VirtualServerId"];
							sqlCmd.Parameters.Add("@catchAccessDeniedException", System.Data.SqlDbType.Bit).Value = drVirtualServerReturnMulti["CatchAccessDeniedException"].ToString()=="" ? 0 : drVirtualServerReturnMulti["CatchAccessDeniedException"];
							sqlCmd.Parameters.Add("@description", System.Data.SqlDbType.NVarChar,200).Value = drVirtualServerReturnMulti["Description"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["Description"];
							sqlCmd.Parameters.Add("@hostName", System.Data.SqlDbType.NVarChar,128).Value = drVirtualServerReturnMulti["HostName"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["HostName"];
							// A DataRow looks up column names case-insensitively when there is no
							// exact match, so "iISInstanceId" finds the IISInstanceId column. The
							// same rule lets "Id", "SiteId" and "VirtualServerId" below find the
							// ID, SiteID and VirtualServerID columns.
							sqlCmd.Parameters.Add("@IISInstanceId", System.Data.SqlDbType.Int).Value = drVirtualServerReturnMulti["iISInstanceId"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["iISInstanceId"];
							sqlCmd.Parameters.Add("@mailCodePage", System.Data.SqlDbType.Int).Value = drVirtualServerReturnMulti["MailCodePage"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["MailCodePage"];
							sqlCmd.Parameters.Add("@mailFromAddress", System.Data.SqlDbType.NVarChar,200).Value = drVirtualServerReturnMulti["MailFromAddress"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["MailFromAddress"];
							sqlCmd.Parameters.Add("@mailReplyToAddress", System.Data.SqlDbType.NVarChar,200).Value = drVirtualServerReturnMulti["MailReplyToAddress"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["MailReplyToAddress"];
							sqlCmd.Parameters.Add("@outboundSMTPServer", System.Data.SqlDbType.NVarChar,128).Value = drVirtualServerReturnMulti["OutboundSMTPServer"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["OutboundSMTPServer"];
							sqlCmd.Parameters.Add("@port", System.Data.SqlDbType.Int).Value = drVirtualServerReturnMulti["Port"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["Port"];
							sqlCmd.Parameters.Add("@presenceEnabled", System.Data.SqlDbType.Bit).Value = drVirtualServerReturnMulti["PresenceEnabled"].ToString()=="" ? 0 : drVirtualServerReturnMulti["PresenceEnabled"];
							sqlCmd.Parameters.Add("@state", System.Data.SqlDbType.Char,16).Value = drVirtualServerReturnMulti["State"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["State"];
							sqlCmd.Parameters.Add("@url", System.Data.SqlDbType.NVarChar,400).Value = drVirtualServerReturnMulti["Url"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["Url"];
							sqlCmd.Parameters.Add("@version", System.Data.SqlDbType.VarChar,50).Value = drVirtualServerReturnMulti["Version"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["Version"];
							sqlCmd.Parameters.Add("@emailInsertsEnabled", System.Data.SqlDbType.Bit).Value = drVirtualServerReturnMulti["EmailInsertsEnabled"].ToString()=="" ? 0 : drVirtualServerReturnMulti["EmailInsertsEnabled"];
							sqlCmd.Parameters.Add("@eventHandersEnabled", System.Data.SqlDbType.Bit).Value = drVirtualServerReturnMulti["EventHandersEnabled"].ToString()=="" ? 0 : drVirtualServerReturnMulti["EventHandersEnabled"];
							// JobEmailInsert reaches the procedure as DBNull whenever its column
							// holds no text.
							sqlCmd.Parameters.Add("@jobEmailInsert", System.Data.SqlDbType.NVarChar,400).Value = drVirtualServerReturnMulti["JobEmailInsert"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["JobEmailInsert"];
							sqlCmd.Parameters.Add("@publicFolderUrl", System.Data.SqlDbType.NVarChar,400).Value = drVirtualServerReturnMulti["PublicFolderUrl"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["PublicFolderUrl"];
							sqlCmd.Parameters.Add("@selfServiceSiteCreationenabled", System.Data.SqlDbType.Bit).Value = drVirtualServerReturnMulti["SelfServiceSiteCreationenabled"].ToString()=="" ? 0 : drVirtualServerReturnMulti["SelfServiceSiteCreationenabled"];
							// Unlike the other Bit parameters of this call, an empty value here is
							// sent as DBNull rather than 0.
							sqlCmd.Parameters.Add("@selfServiceSiteCreationRequireContact", System.Data.SqlDbType.Bit).Value = drVirtualServerReturnMulti["SelfServiceSiteCreationRequireContact"].ToString()=="" ? System.DBNull.Value : drVirtualServerReturnMulti["SelfServiceSiteCreationRequireContact"];
							sqlCmd.ExecuteNonQuery();
						}
						
						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						sqlCmd = new SqlCommand(databaseName + ".dbo.spWssContentDatabase", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;

						// One call per content database row. Both Guid keys are passed as read,
						// and the counts fall back to DBNull when empty.
						foreach (DataRow drcontentDatabaseReturnMulti in ds.Tables["WssContentDatabase"].Rows)
						{
							sqlCmd.Parameters.Clear();
							sqlCmd.Parameters.Add("@deployServer", System.Data.SqlDbType.NVarChar,128).Value = drcontentDatabaseReturnMulti["DeployServer"];
							sqlCmd.Parameters.Add("@virtualServerId", System.Data.SqlDbType.UniqueIdentifier).Value = drcontentDatabaseReturnMulti["VirtualServerId"];
							sqlCmd.Parameters.Add("@id", System.Data.SqlDbType.UniqueIdentifier).Value = drcontentDatabaseReturnMulti["Id"];
							sqlCmd.Parameters.Add("@currentSiteCount", System.Data.SqlDbType.Int).Value = drcontentDatabaseReturnMulti["CurrentSiteCount"].ToString()=="" ? System.DBNull.Value : drcontentDatabaseReturnMulti["CurrentSiteCount"];
							sqlCmd.Parameters.Add("@maximumSiteCount", System.Data.SqlDbType.Int).Value = drcontentDatabaseReturnMulti["MaximumSiteCount"].ToString()=="" ? System.DBNull.Value : drcontentDatabaseReturnMulti["MaximumSiteCount"];
							sqlCmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar,128).Value = drcontentDatabaseReturnMulti["Name"].ToString()=="" ? System.DBNull.Value : drcontentDatabaseReturnMulti["Name"];
							sqlCmd.Parameters.Add("@server", System.Data.SqlDbType.NVarChar,128).Value = drcontentDatabaseReturnMulti["Server"].ToString()=="" ? System.DBNull.Value : drcontentDatabaseReturnMulti["Server"];
							sqlCmd.Parameters.Add("@status", System.Data.SqlDbType.NVarChar,50).Value = drcontentDatabaseReturnMulti["Status"].ToString()=="" ? System.DBNull.Value : drcontentDatabaseReturnMulti["Status"];
							sqlCmd.Parameters.Add("@warningSiteCount", System.Data.SqlDbType.Int).Value = drcontentDatabaseReturnMulti["WarningSiteCount"].ToString()=="" ? System.DBNull.Value : drcontentDatabaseReturnMulti["WarningSiteCount"];
							sqlCmd.ExecuteNonQuery();
						}
						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						sqlCmd = new SqlCommand(databaseName + ".dbo.spWssSite", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;

						// One call per site row. In this procedure, Bit parameters fall back to
						// DBNull rather than 0 when their column is empty.
						foreach (DataRow drSPSiteReturnMulti in ds.Tables["WssSite"].Rows)
						{
							sqlCmd.Parameters.Clear();
							sqlCmd.Parameters.Add("@virtualServerId", System.Data.SqlDbType.UniqueIdentifier).Value = drSPSiteReturnMulti["VirtualServerId"];
							sqlCmd.Parameters.Add("@id", System.Data.SqlDbType.UniqueIdentifier).Value = drSPSiteReturnMulti["Id"];
							sqlCmd.Parameters.Add("@catchAccessDeniedException", System.Data.SqlDbType.Bit).Value = drSPSiteReturnMulti["CatchAccessDeniedException"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["CatchAccessDeniedException"];
							sqlCmd.Parameters.Add("@certificationDate", System.Data.SqlDbType.DateTime).Value = drSPSiteReturnMulti["CertificationDate"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["CertificationDate"];
							sqlCmd.Parameters.Add("@deadWebNotificationCount", System.Data.SqlDbType.SmallInt).Value = drSPSiteReturnMulti["DeadWebNotificationCount"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["DeadWebNotificationCount"];
							sqlCmd.Parameters.Add("@hostname", System.Data.SqlDbType.NVarChar,128).Value = drSPSiteReturnMulti["Hostname"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["Hostname"];
							sqlCmd.Parameters.Add("@IISAllowsAnonymous", System.Data.SqlDbType.Bit).Value = drSPSiteReturnMulti["iISAllowsAnonymous"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["iISAllowsAnonymous"];
							sqlCmd.Parameters.Add("@lastContentModifiedDate", System.Data.SqlDbType.DateTime).Value = drSPSiteReturnMulti["LastContentModifiedDate"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["LastContentModifiedDate"];
							sqlCmd.Parameters.Add("@lastSecurityModifiedDate", System.Data.SqlDbType.DateTime).Value = drSPSiteReturnMulti["LastSecurityModifiedDate"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["LastSecurityModifiedDate"];
							sqlCmd.Parameters.Add("@lockIssue", System.Data.SqlDbType.NVarChar,200).Value = drSPSiteReturnMulti["LockIssue"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["LockIssue"];
							sqlCmd.Parameters.Add("@port", System.Data.SqlDbType.Int).Value = drSPSiteReturnMulti["Port"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["Port"];
							sqlCmd.Parameters.Add("@portalName", System.Data.SqlDbType.NVarChar,200).Value = drSPSiteReturnMulti["PortalName"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["PortalName"];
							sqlCmd.Parameters.Add("@portalUrl", System.Data.SqlDbType.NVarChar,400).Value = drSPSiteReturnMulti["PortalUrl"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["PortalUrl"];
							sqlCmd.Parameters.Add("@protocol", System.Data.SqlDbType.VarChar,50).Value = drSPSiteReturnMulti["Protocol"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["Protocol"];
							sqlCmd.Parameters.Add("@readLocked", System.Data.SqlDbType.Bit).Value = drSPSiteReturnMulti["ReadLocked"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["ReadLocked"];
							sqlCmd.Parameters.Add("@serverRelativeUrl", System.Data.SqlDbType.NVarChar,400).Value = drSPSiteReturnMulti["ServerRelativeUrl"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["ServerRelativeUrl"];
							sqlCmd.Parameters.Add("@url", System.Data.SqlDbType.NVarChar,400).Value = drSPSiteReturnMulti["Url"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["Url"];
							sqlCmd.Parameters.Add("@bandwidth", System.Data.SqlDbType.BigInt).Value = drSPSiteReturnMulti["Bandwidth"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["Bandwidth"];
							sqlCmd.Parameters.Add("@discussionStorage", System.Data.SqlDbType.BigInt).Value = drSPSiteReturnMulti["DiscussionStorage"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["DiscussionStorage"];
							sqlCmd.Parameters.Add("@hits", System.Data.SqlDbType.BigInt).Value = drSPSiteReturnMulti["Hits"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["Hits"];
							sqlCmd.Parameters.Add("@storage", System.Data.SqlDbType.BigInt).Value = drSPSiteReturnMulti["Storage"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["Storage"];
							sqlCmd.Parameters.Add("@visits", System.Data.SqlDbType.BigInt).Value = drSPSiteReturnMulti["Visits"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["Visits"];
							// Sends the time each site was read during the walk, not the time of
							// this load.
							sqlCmd.Parameters.Add("@usageCollected", System.Data.SqlDbType.DateTime).Value = drSPSiteReturnMulti["UsageCollected"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["UsageCollected"];
							sqlCmd.Parameters.Add("@warningNotificationSent", System.Data.SqlDbType.Bit).Value = drSPSiteReturnMulti["WarningNotificationSent"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["WarningNotificationSent"];
							sqlCmd.Parameters.Add("@writeLocked", System.Data.SqlDbType.Bit).Value = drSPSiteReturnMulti["WriteLocked"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["WriteLocked"];
							sqlCmd.Parameters.Add("@invitedUserMaximumLevel", System.Data.SqlDbType.Int).Value = drSPSiteReturnMulti["InvitedUserMaximumLevel"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["InvitedUserMaximumLevel"];
							// The widened quota id goes to an Int parameter.
							sqlCmd.Parameters.Add("@quotaId", System.Data.SqlDbType.Int).Value = drSPSiteReturnMulti["QuotaId"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["QuotaId"];
							sqlCmd.Parameters.Add("@storageMaximumLevel", System.Data.SqlDbType.BigInt).Value = drSPSiteReturnMulti["StorageMaximumLevel"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["StorageMaximumLevel"];
							sqlCmd.Parameters.Add("@storageWarningLevel", System.Data.SqlDbType.BigInt).Value = drSPSiteReturnMulti["StorageWarningLevel"].ToString()=="" ? System.DBNull.Value : drSPSiteReturnMulti["StorageWarningLevel"];
							sqlCmd.ExecuteNonQuery();
						}
						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						sqlCmd = new SqlCommand(databaseName + ".dbo.spWssWeb", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;

						// One call per web row, keyed by the site Guid and the web Guid. In this
						// procedure, Bit parameters fall back to 0 when empty, as in the global
						// and virtual server calls.
						foreach (DataRow drWSSWebReturnMulti in ds.Tables["WssWeb"].Rows)
						{	
							sqlCmd.Parameters.Clear();
							sqlCmd.Parameters.Add("@siteId", System.Data.SqlDbType.UniqueIdentifier).Value = drWSSWebReturnMulti["SiteId"];
							sqlCmd.Parameters.Add("@id", System.Data.SqlDbType.UniqueIdentifier).Value = drWSSWebReturnMulti["Id"];
							sqlCmd.Parameters.Add("@allowAnonymousAccess", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["AllowAnonymousAccess"].ToString()=="" ? 0 : drWSSWebReturnMulti["AllowAnonymousAccess"];
							sqlCmd.Parameters.Add("@allowUnsafeUpdates", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["AllowUnsafeUpdates"].ToString()=="" ? 0 : drWSSWebReturnMulti["AllowUnsafeUpdates"];
							sqlCmd.Parameters.Add("@alternateHeader", System.Data.SqlDbType.NVarChar,200).Value = drWSSWebReturnMulti["AlternateHeader"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["AlternateHeader"];
							sqlCmd.Parameters.Add("@anonymousState", System.Data.SqlDbType.Char,8).Value = drWSSWebReturnMulti["AnonymousState"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["AnonymousState"];
							sqlCmd.Parameters.Add("@configuration", System.Data.SqlDbType.SmallInt).Value = drWSSWebReturnMulti["Configuration"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["Configuration"];
							sqlCmd.Parameters.Add("@currencyLocaleId", System.Data.SqlDbType.Int).Value = drWSSWebReturnMulti["CurrencyLocaleId"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["CurrencyLocaleId"];
							sqlCmd.Parameters.Add("@maxResponseSize", System.Data.SqlDbType.Int).Value = drWSSWebReturnMulti["MaxResponseSize"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["MaxResponseSize"];
							sqlCmd.Parameters.Add("@requestTimeout", System.Data.SqlDbType.Int).Value = drWSSWebReturnMulti["RequestTimeout"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["RequestTimeout"];
							sqlCmd.Parameters.Add("@servicesEnabled", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["ServicesEnabled"].ToString()=="" ? 0 : drWSSWebReturnMulti["ServicesEnabled"];
							sqlCmd.Parameters.Add("@updateAllowed", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["UpdateAllowed"].ToString()=="" ? 0 : drWSSWebReturnMulti["UpdateAllowed"];
							sqlCmd.Parameters.Add("@description", System.Data.SqlDbType.NVarChar,200).Value = drWSSWebReturnMulti["Description"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["Description"];
							sqlCmd.Parameters.Add("@effectivePresenceEnabled", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["EffectivePresenceEnabled"].ToString()=="" ? 0 : drWSSWebReturnMulti["EffectivePresenceEnabled"];
							sqlCmd.Parameters.Add("@emailInsertesEnabled", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["EmailInsertesEnabled"].ToString()=="" ? 0 : drWSSWebReturnMulti["EmailInsertesEnabled"];
							sqlCmd.Parameters.Add("@eventHandlersEnabled", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["EventHandlersEnabled"].ToString()=="" ? 0 : drWSSWebReturnMulti["EventHandlersEnabled"];
							sqlCmd.Parameters.Add("@executeUrl", System.Data.SqlDbType.NVarChar,400).Value = drWSSWebReturnMulti["ExecuteUrl"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["ExecuteUrl"];
							sqlCmd.Parameters.Add("@externalSecurityProviderSetting", System.Data.SqlDbType.NVarChar,100).Value = drWSSWebReturnMulti["ExternalSecurityProviderSetting"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["ExternalSecurityProviderSetting"];
							sqlCmd.Parameters.Add("@hasExternalSecurityProvider", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["HasExternalSecurityProvider"].ToString()=="" ? 0 : drWSSWebReturnMulti["HasExternalSecurityProvider"];
							sqlCmd.Parameters.Add("@hasUniquePerm", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["HasUniquePerm"].ToString()=="" ? 0 : drWSSWebReturnMulti["HasUniquePerm"];
							sqlCmd.Parameters.Add("@isADAccountCreationMode", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["IsADAccountCreationMode"].ToString()=="" ? 0 : drWSSWebReturnMulti["IsADAccountCreationMode"];
							sqlCmd.Parameters.Add("@isADMailEnabled", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["IsADMailEnabled"].ToString()=="" ? 0 : drWSSWebReturnMulti["IsADMailEnabled"];
							sqlCmd.Parameters.Add("@isRootWeb", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["IsRootWeb"].ToString()=="" ? 0 : drWSSWebReturnMulti["IsRootWeb"];
							// The converted Int32 language value goes to an Int parameter.
							sqlCmd.Parameters.Add("@language", System.Data.SqlDbType.Int).Value = drWSSWebReturnMulti["Language"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["Language"];
							sqlCmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar,128).Value = drWSSWebReturnMulti["Name"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["Name"];
							sqlCmd.Parameters.Add("@portalMember", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["PortalMember"].ToString()=="" ? 0 : drWSSWebReturnMulti["PortalMember"];
							sqlCmd.Parameters.Add("@portalName", System.Data.SqlDbType.NVarChar,128).Value = drWSSWebReturnMulti["PortalName"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["PortalName"];
							sqlCmd.Parameters.Add("@portalSubscriptionUrl", System.Data.SqlDbType.NVarChar,400).Value = drWSSWebReturnMulti["PortalSubscriptionUrl"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["PortalSubscriptionUrl"];
							sqlCmd.Parameters.Add("@portalUrl", System.Data.SqlDbType.NVarChar,400).Value = drWSSWebReturnMulti["PortalUrl"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["PortalUrl"];
							sqlCmd.Parameters.Add("@presenceEnabled", System.Data.SqlDbType.Bit).Value = drWSSWebReturnMulti["PresenceEnabled"].ToString()=="" ? 0 : drWSSWebReturnMulti["PresenceEnabled"];
							sqlCmd.Parameters.Add("@publicFolderRootUrl", System.Data.SqlDbType.NVarChar,400).Value = drWSSWebReturnMulti["PublicFolderRootUrl"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["PublicFolderRootUrl"];
							sqlCmd.Parameters.Add("@serverRelativeUrl", System.Data.SqlDbType.NVarChar,400).Value = drWSSWebReturnMulti["ServerRelativeUrl"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["ServerRelativeUrl"];
							sqlCmd.Parameters.Add("@theme", System.Data.SqlDbType.NVarChar,100).Value = drWSSWebReturnMulti["Theme"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["Theme"];
							sqlCmd.Parameters.Add("@themeCssUrl", System.Data.SqlDbType.NVarChar,400).Value = drWSSWebReturnMulti["ThemeCssUrl"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["ThemeCssUrl"];
							sqlCmd.Parameters.Add("@title", System.Data.SqlDbType.NVarChar,100).Value = drWSSWebReturnMulti["Title"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["Title"];
							sqlCmd.Parameters.Add("@url", System.Data.SqlDbType.NVarChar,400).Value = drWSSWebReturnMulti["Url"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["Url"];
							sqlCmd.Parameters.Add("@webTemplate", System.Data.SqlDbType.NVarChar,100).Value = drWSSWebReturnMulti["WebTemplate"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["WebTemplate"];
							sqlCmd.Parameters.Add("@webTemplateId", System.Data.SqlDbType.Int).Value = drWSSWebReturnMulti["WebTemplateId"].ToString()=="" ? System.DBNull.Value : drWSSWebReturnMulti["WebTemplateId"];
							sqlCmd.ExecuteNonQuery();
						}
								
						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						sqlCmd = new SqlCommand(databaseName + ".dbo.spWssWebAllUser", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;

						// One call per row of the web's AllUsers table. The web Guid and the
						// user's numeric id are passed as read, and the remaining values fall back
						// to DBNull.
						foreach (DataRow drWebAllUserReturnMulti in ds.Tables["WssWebAllUser"].Rows)
						{	
							sqlCmd.Parameters.Clear();
							sqlCmd.Parameters.Add("@webId", System.Data.SqlDbType.UniqueIdentifier).Value = drWebAllUserReturnMulti["WebId"];
							sqlCmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = drWebAllUserReturnMulti["Id"];
							sqlCmd.Parameters.Add("@email", System.Data.SqlDbType.NVarChar,200).Value = drWebAllUserReturnMulti["Email"].ToString()=="" ? System.DBNull.Value : drWebAllUserReturnMulti["Email"];
							sqlCmd.Parameters.Add("@isDomainGroup", System.Data.SqlDbType.Bit).Value = drWebAllUserReturnMulti["IsDomainGroup"].ToString()=="" ? System.DBNull.Value : drWebAllUserReturnMulti["IsDomainGroup"];
							sqlCmd.Parameters.Add("@isSiteAdmin", System.Data.SqlDbType.Bit).Value = drWebAllUserReturnMulti["IsSiteAdmin"].ToString()=="" ? System.DBNull.Value : drWebAllUserReturnMulti["IsSiteAdmin"];
							sqlCmd.Parameters.Add("@loginName", System.Data.SqlDbType.NVarChar,100).Value = drWebAllUserReturnMulti["LoginName"].ToString()=="" ? System.DBNull.Value : drWebAllUserReturnMulti["LoginName"];
							sqlCmd.Parameters.Add("@displayName", System.Data.SqlDbType.NVarChar,100).Value = drWebAllUserReturnMulti["DisplayName"].ToString()=="" ? System.DBNull.Value : drWebAllUserReturnMulti["DisplayName"];
							sqlCmd.Parameters.Add("@notes", System.Data.SqlDbType.NVarChar,400).Value = drWebAllUserReturnMulti["Notes"].ToString()=="" ? System.DBNull.Value : drWebAllUserReturnMulti["Notes"];
							sqlCmd.Parameters.Add("@sid", System.Data.SqlDbType.NVarChar,200).Value = drWebAllUserReturnMulti["Sid"].ToString()=="" ? System.DBNull.Value : drWebAllUserReturnMulti["Sid"];
							sqlCmd.ExecuteNonQuery();
						}
						
						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						sqlCmd = new SqlCommand(databaseName + ".dbo.spWssWebUser", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;

						// Same parameters as the AllUsers call above, sent to a separate procedure
						// for the rows of the web's Users collection.
						foreach (DataRow drWebUserReturnMulti in ds.Tables["WssWebUser"].Rows)
						{	
							sqlCmd.Parameters.Clear();
							sqlCmd.Parameters.Add("@webId", System.Data.SqlDbType.UniqueIdentifier).Value = drWebUserReturnMulti["WebId"];
							sqlCmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = drWebUserReturnMulti["Id"];
							sqlCmd.Parameters.Add("@email", System.Data.SqlDbType.NVarChar,200).Value = drWebUserReturnMulti["Email"].ToString()=="" ? System.DBNull.Value : drWebUserReturnMulti["Email"];
							sqlCmd.Parameters.Add("@isDomainGroup", System.Data.SqlDbType.Bit).Value = drWebUserReturnMulti["IsDomainGroup"].ToString()=="" ? System.DBNull.Value : drWebUserReturnMulti["IsDomainGroup"];
							sqlCmd.Parameters.Add("@isSiteAdmin", System.Data.SqlDbType.Bit).Value = drWebUserReturnMulti["IsSiteAdmin"].ToString()=="" ? System.DBNull.Value : drWebUserReturnMulti["IsSiteAdmin"];
							sqlCmd.Parameters.Add("@loginName", System.Data.SqlDbType.NVarChar,100).Value = drWebUserReturnMulti["LoginName"].ToString()=="" ? System.DBNull.Value : drWebUserReturnMulti["LoginName"];
							sqlCmd.Parameters.Add("@displayName", System.Data.SqlDbType.NVarChar,100).Value = drWebUserReturnMulti["DisplayName"].ToString()=="" ? System.DBNull.Value : drWebUserReturnMulti["DisplayName"];
							sqlCmd.Parameters.Add("@notes", System.Data.SqlDbType.NVarChar,400).Value = drWebUserReturnMulti["Notes"].ToString()=="" ? System.DBNull.Value : drWebUserReturnMulti["Notes"];
							sqlCmd.Parameters.Add("@sid", System.Data.SqlDbType.NVarChar,200).Value = drWebUserReturnMulti["Sid"].ToString()=="" ? System.DBNull.Value : drWebUserReturnMulti["Sid"];
							sqlCmd.ExecuteNonQuery();
						}
												
						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						sqlCmd = new SqlCommand(databaseName + ".dbo.spWssFolder", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;

						// One call per folder row. @serverRelativeUrl is passed as read, while
						// @name and @url fall back to DBNull when empty.
						foreach (DataRow drWebFolderReturnMulti in ds.Tables["WssFolder"].Rows)
						{	
							sqlCmd.Parameters.Clear();
							sqlCmd.Parameters.Add("@webId", System.Data.SqlDbType.UniqueIdentifier).Value = drWebFolderReturnMulti["WebId"];
							sqlCmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar,300).Value = drWebFolderReturnMulti["Name"].ToString()=="" ? System.DBNull.Value : drWebFolderReturnMulti["Name"];
							sqlCmd.Parameters.Add("@serverRelativeUrl", System.Data.SqlDbType.NVarChar,400).Value = drWebFolderReturnMulti["ServerRelativeUrl"];
							sqlCmd.Parameters.Add("@url", System.Data.SqlDbType.NVarChar,400).Value = drWebFolderReturnMulti["Url"].ToString()=="" ? System.DBNull.Value : drWebFolderReturnMulti["Url"];
							sqlCmd.ExecuteNonQuery();
						}

						

						if (conn.State.ToString().Equals("Closed")) 
						{
							conn.Open();
						}
						sqlCmd = new SqlCommand(databaseName + ".dbo.spWssFile", conn);
						sqlCmd.CommandType = CommandType.StoredProcedure;
						
						// One call per file row. @webId and @url are passed as read. The
						// TimeCreated and TimeLastModified columns go to parameters named
						// @fileTimeCreated and @fileTimeLastModified.
						foreach (DataRow drWebFileReturnMulti in ds.Tables["WssFile"].Rows)
						{	
							sqlCmd.Parameters.Clear();
							sqlCmd.Parameters.Add("@webId", System.Data.SqlDbType.UniqueIdentifier).Value = drWebFileReturnMulti["WebId"];
							sqlCmd.Parameters.Add("@url", System.Data.SqlDbType.NVarChar,400).Value = drWebFileReturnMulti["Url"];
							sqlCmd.Parameters.Add("@generator", System.Data.SqlDbType.NVarChar,100).Value = drWebFileReturnMulti["Generator"].ToString()=="" ? System.DBNull.Value : drWebFileReturnMulti["Generator"];
							sqlCmd.Parameters.Add("@inDocumentLibrary", System.Data.SqlDbType.Bit).Value = drWebFileReturnMulti["InDocumentLibrary"].ToString()=="" ? System.DBNull.Value : drWebFileReturnMulti["InDocumentLibrary"];
							sqlCmd.Parameters.Add("@length", System.Data.SqlDbType.BigInt).Value = drWebFileReturnMulti["Length"].ToString()=="" ? System.DBNull.Value : drWebFileReturnMulti["Length"];
							sqlCmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar,300).Value = drWebFileReturnMulti["Name"].ToString()=="" ? System.DBNull.Value : drWebFileReturnMulti["Name"];
							sqlCmd.Parameters.Add("@serverRelativeUrl", System.Data.SqlDbType.NVarChar,400).Value = drWebFileReturnMulti["ServerRelativeUrl"].ToString()=="" ? System.DBNull.Value : drWebFileReturnMulti["ServerRelativeUrl"];
							sqlCmd.Parameters.Add("@fileTimeCreated", System.Data.SqlDbType.DateTime).Value = drWebFileReturnMulti["TimeCreated"].ToString()=="" ? System.DBNull.Value : drWebFileReturnMulti["TimeCreated"];
							sqlCmd.Parameters.Add("@fileTimeLastModified", System.Data.SqlDbType.DateTime).Value = drWebFileReturnMulti["TimeLastModified"].ToString()=="" ? System.DBNull.Value : drWebFileReturnMulti["TimeLastModified"];
							sqlCmd.Parameters.Add("@title", System.Data.SqlDbType.NVarChar,300).Value = drWebFileReturnMulti["Title"].ToString()=="" ? System.DBNull.Value : drWebFileReturnMulti["Title"];
							sqlCmd.Parameters.Add("@totalLength", System.Data.SqlDbType.BigInt).Value = drWebFileReturnMulti["TotalLength"].ToString()=="" ? System.DBNull.Value : drWebFileReturnMulti["TotalLength"];
							sqlCmd.ExecuteNonQuery();
						}
						// Closed after all ten procedures have run for this file. The next file
						// builds and opens a connection of its own.
						conn.Close();

					}
					catch (Exception Exp) 
					{
						// Any failing procedure call ends the run. Calls already completed for
						// this file are not undone by this code, and the snapshot is already in
						// the archive.
						Console.WriteLine("Error updating database:\n" + Exp.Message);
						objPostEvents.SendEvent("Error updating database:\n" + Exp.Message, EventLogEntryType.Error, 50005);
						System.Environment.Exit(1); 
					}
					
				}
								
				
				
				// Clean up files older then 10 days.
				try
				{
					// Runs once, after every snapshot has been loaded, and looks only at the
					// archive folder.
					DirectoryInfo dirinfo = new DirectoryInfo(xmlPath);
					FileInfo[] fi = dirinfo.GetFiles();
					// Ten days before the run's start time: a start at 12:00 on the 15th sets the
					// cutoff at 12:00 on the 5th. Only files last written before that moment are
					// deleted.
					DateTime deletefile = myTime.AddDays(-10);
					foreach(FileInfo fileinfo in fi)
					{
						if (fileinfo.LastWriteTime < deletefile)
						{
							// Read-only is cleared first because FileInfo.Delete fails on a
							// read-only file.
							fileinfo.IsReadOnly = false;
							fileinfo.Delete();
						}
					}

				}
				catch (Exception e) 
				{
					// A cleanup failure ends the run before the completion event, even though
					// every file was already loaded.
					objPostEvents.SendEvent("Unable to delete old XML file: " + e.Message, EventLogEntryType.Error, 50004);
					Console.WriteLine("Unable to delete old XML file: " + e.Message);
					System.Environment.Exit(1); 
				}
				

			} 
			catch (Exception e) 
			{
				// Catches failures not handled inside, such as from GetFiles, from creating the
				// archive folder or from the file-name arithmetic, and reports them under the
				// read-error text and event id 50004. The inner handlers end the process through
				// Environment.Exit, so they never reach this block.
				objPostEvents.SendEvent("Error reading WindowsSharePointServices XML file: " + e.Message, EventLogEntryType.Error, 50004);
				Console.WriteLine("Error reading WindowsSharePointServices XML file: " + e.Message);
				System.Environment.Exit(1); 
			}
		// Reached only when every step above succeeded, since each handled failure exits first. It
		// uses the machine name read at the start of the update stage.
		objPostEvents.SendEvent("Update WindowsSharePointServices Complete, Server: " + deployServer2, EventLogEntryType.Information, 10010);
		Console.WriteLine("{0} - Done.", DateTime.Now.ToString());
		
		} // End of main
	}// End of Class
} //End of Namespace
