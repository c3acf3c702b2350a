/*
** Stand-in for the SharePoint object model (Microsoft.SharePoint). SharePoint is a host program that
** runs only on a farm's own servers, so it is not rebuilt here. This library holds just the types and
** members that collectupdatewss.cs reads. new SPGlobalAdmin() loads the farm from the XML file named by
** the environment variable SHAREPOINT_FARM; every other object is an element of that file, and each of
** its values is the child element named after the member. An absent element reads as the type's
** default. Nothing is computed here.
*/
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Administration
{
	/// <summary>
	/// Reads the farm file's values for the classes below, each by its member's name.
	/// </summary>
	internal static class Farm
	{
		internal static string Text(XmlElement x, [CallerMemberName] string name = null)
		{
			XmlElement value = x[name];
			return value == null ? null : value.InnerText;
		}

		private static T Parse<T>(XmlElement x, string name, Func<string, T> parse)
		{
			string text = Text(x, name);
			return text == null ? default(T) : parse(text);
		}

		internal static bool Bool(XmlElement x, [CallerMemberName] string name = null) { return Parse(x, name, XmlConvert.ToBoolean); }
		internal static short Short(XmlElement x, [CallerMemberName] string name = null) { return Parse(x, name, XmlConvert.ToInt16); }
		internal static int Int(XmlElement x, [CallerMemberName] string name = null) { return Parse(x, name, XmlConvert.ToInt32); }
		internal static long Long(XmlElement x, [CallerMemberName] string name = null) { return Parse(x, name, XmlConvert.ToInt64); }
		internal static Guid Guid(XmlElement x, [CallerMemberName] string name = null) { return Parse(x, name, XmlConvert.ToGuid); }
		internal static Uri Uri(XmlElement x, [CallerMemberName] string name = null) { return Parse(x, name, s => new Uri(s)); }
		internal static Version Version(XmlElement x, [CallerMemberName] string name = null) { return Parse(x, name, s => new Version(s)); }

		internal static DateTime Date(XmlElement x, [CallerMemberName] string name = null)
		{
			return Parse(x, name, s => XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.RoundtripKind));
		}

		internal static T One<T>(XmlElement x, Func<XmlElement, T> make, [CallerMemberName] string name = null)
		{
			return x[name] == null ? default(T) : make(x[name]);
		}

		/// <summary>
		/// The element's child elements, in file order.
		/// </summary>
		internal static List<T> All<T>(XmlElement x, Func<XmlElement, T> make, [CallerMemberName] string name = null)
		{
			List<T> items = new List<T>();
			if (x[name] != null)
				foreach (XmlNode item in x[name].ChildNodes)
					if (item is XmlElement)
						items.Add(make((XmlElement)item));
			return items;
		}
	}

	public class SPGlobalAdmin
	{
		private readonly XmlElement x;

		/// <summary>
		/// Loads the whole farm from the file named by SHAREPOINT_FARM, while SharePoint's
		/// SPGlobalAdmin connects to the configuration database of the farm this server belongs to;
		/// every object below is read from this one loaded document.
		/// </summary>
		public SPGlobalAdmin()
		{
			XmlDocument farm = new XmlDocument();
			farm.Load(Environment.GetEnvironmentVariable("SHAREPOINT_FARM"));
			x = farm.DocumentElement;
		}

		public SPGlobalConfig Config { get { return Farm.One(x, e => new SPGlobalConfig(e)); } }
		public SPUsageSettings UsageSettings { get { return Farm.One(x, e => new SPUsageSettings(e)); } }
		/// <summary>
		/// Each read makes a new List of new wrappers, where SharePoint gives an
		/// SPVirtualServerCollection; adding to or removing from this list reaches nothing in the
		/// farm.
		/// </summary>
		public List<SPVirtualServer> VirtualServers { get { return Farm.All(x, e => new SPVirtualServer(e)); } }
		public bool AccountCreationModeEnabled { get { return Farm.Bool(x); } }
		public string ConfigDatabaseName { get { return Farm.Text(x); } }
		public string ConfigDatabaseServer { get { return Farm.Text(x); } }
		public int MailCodePage { get { return Farm.Int(x); } }
		public string MailFromAddress { get { return Farm.Text(x); } }
		public string MailReplyToAddress { get { return Farm.Text(x); } }
		public string OutboundSmtpServer { get { return Farm.Text(x); } }
		public Version Version { get { return Farm.Version(x); } }
	}

	public class SPGlobalConfig
	{
		private readonly XmlElement x;
		internal SPGlobalConfig(XmlElement x) { this.x = x; }

		public string AdminGroup { get { return Farm.Text(x); } }
		public List<SPWebServer> WebServers { get { return Farm.All(x, e => new SPWebServer(e)); } }
	}

	public class SPUsageSettings
	{
		private readonly XmlElement x;
		internal SPUsageSettings(XmlElement x) { this.x = x; }

		public string LogFilesDirectory { get { return Farm.Text(x); } }
		public bool LoggingEnabled { get { return Farm.Bool(x); } }
		public long NumberLogFiles { get { return Farm.Long(x); } }
		public DateTime ProcessingEndTime { get { return Farm.Date(x); } }
		public DateTime ProcessingStartTime { get { return Farm.Date(x); } }
		public bool UsageProcessingEnabled { get { return Farm.Bool(x); } }
	}

	public class SPWebServer
	{
		private readonly XmlElement x;
		internal SPWebServer(XmlElement x) { this.x = x; }

		public string Address { get { return Farm.Text(x); } }
		public int AdminPort { get { return Farm.Int(x); } }
		public Uri AdminPortUrl { get { return Farm.Uri(x); } }
		public Guid Id { get { return Farm.Guid(x); } }
		public string Name { get { return Farm.Text(x); } }
	}

	public class SPVirtualServer
	{
		private readonly XmlElement x;
		internal SPVirtualServer(XmlElement x) { this.x = x; }

		/// <summary>
		/// The state's name as the file gives it, such as Ready.
		/// </summary>
		public string State { get { return Farm.Text(x); } }
		public SPVirtualServerConfig Config { get { return Farm.One(x, e => new SPVirtualServerConfig(e)); } }
		public List<SPContentDatabase> ContentDatabases { get { return Farm.All(x, e => new SPContentDatabase(e)); } }
		public List<SPSite> Sites { get { return Farm.All(x, e => new SPSite(e)); } }
		public string Description { get { return Farm.Text(x); } }
		public string HostName { get { return Farm.Text(x); } }
		public int IISInstanceId { get { return Farm.Int(x); } }
		public int MailCodePage { get { return Farm.Int(x); } }
		public string MailFromAddress { get { return Farm.Text(x); } }
		public string MailReplyToAddress { get { return Farm.Text(x); } }
		public string OutboundSmtpServer { get { return Farm.Text(x); } }
		public int Port { get { return Farm.Int(x); } }
		public bool PresenceEnabled { get { return Farm.Bool(x); } }
		public Uri Url { get { return Farm.Uri(x); } }
		public Version Version { get { return Farm.Version(x); } }
		public Guid VirtualServerId { get { return Farm.Guid(x); } }
	}

	public class SPVirtualServerConfig
	{
		private readonly XmlElement x;
		internal SPVirtualServerConfig(XmlElement x) { this.x = x; }

		public bool EventHandlersEnabled { get { return Farm.Bool(x); } }
		public bool SelfServiceSiteCreationEnabled { get { return Farm.Bool(x); } }
		public bool SelfServiceSiteCreationRequireContact { get { return Farm.Bool(x); } }
	}

	public class SPContentDatabase
	{
		private readonly XmlElement x;
		internal SPContentDatabase(XmlElement x) { this.x = x; }

		public int CurrentSiteCount { get { return Farm.Int(x); } }
		public Guid Id { get { return Farm.Guid(x); } }
		public int MaximumSiteCount { get { return Farm.Int(x); } }
		public string Name { get { return Farm.Text(x); } }
		public string Server { get { return Farm.Text(x); } }
		/// <summary>
		/// The status's name as the file gives it.
		/// </summary>
		public string Status { get { return Farm.Text(x); } }
		public int WarningSiteCount { get { return Farm.Int(x); } }
	}

	public class SPQuota
	{
		private readonly XmlElement x;
		internal SPQuota(XmlElement x) { this.x = x; }

		public int InvitedUserMaximumLevel { get { return Farm.Int(x); } }
		public ushort QuotaID { get { return (ushort)Farm.Int(x); } }
		public long StorageMaximumLevel { get { return Farm.Long(x); } }
		public long StorageWarningLevel { get { return Farm.Long(x); } }
	}
}

namespace Microsoft.SharePoint
{
	public class SPSite : IDisposable
	{
		private readonly XmlElement x;
		internal SPSite(XmlElement x) { this.x = x; }

		/// <summary>
		/// Holds nothing outside the farm file, so there is nothing to release.
		/// </summary>
		public void Dispose() { }

		public class UsageInfo
		{
			private readonly XmlElement x;
			internal UsageInfo(XmlElement x) { this.x = x; }

			public long Bandwidth { get { return Farm.Long(x); } }
			public long DiscussionStorage { get { return Farm.Long(x); } }
			public long Hits { get { return Farm.Long(x); } }
			public long Storage { get { return Farm.Long(x); } }
			public long Visits { get { return Farm.Long(x); } }
		}

		/// <summary>
		/// Null when the site element has no Usage child; in SharePoint UsageInfo is a structure,
		/// so Usage there always gives a value.
		/// </summary>
		public UsageInfo Usage { get { return Farm.One(x, e => new UsageInfo(e)); } }
		public SPQuota Quota { get { return Farm.One(x, e => new SPQuota(e)); } }
		/// <summary>
		/// A plain list of the site's web elements, where SharePoint gives an SPWebCollection whose
		/// webs open as they are read and must each be disposed; the empty Dispose here frees
		/// nothing.
		/// </summary>
		public List<SPWeb> AllWebs { get { return Farm.All(x, e => new SPWeb(e)); } }
		public bool CatchAccessDeniedException { get { return Farm.Bool(x); } }
		public DateTime CertificationDate { get { return Farm.Date(x); } }
		public short DeadWebNotificationCount { get { return Farm.Short(x); } }
		public string HostName { get { return Farm.Text(x); } }
		public Guid ID { get { return Farm.Guid(x); } }
		public bool IISAllowsAnonymous { get { return Farm.Bool(x); } }
		public DateTime LastContentModifiedDate { get { return Farm.Date(x); } }
		public DateTime LastSecurityModifiedDate { get { return Farm.Date(x); } }
		public string LockIssue { get { return Farm.Text(x); } }
		public int Port { get { return Farm.Int(x); } }
		public string PortalName { get { return Farm.Text(x); } }
		public string PortalUrl { get { return Farm.Text(x); } }
		public string Protocol { get { return Farm.Text(x); } }
		public bool ReadLocked { get { return Farm.Bool(x); } }
		public string ServerRelativeUrl { get { return Farm.Text(x); } }
		public string Url { get { return Farm.Text(x); } }
		public bool WarningNotificationSent { get { return Farm.Bool(x); } }
		public bool WriteLocked { get { return Farm.Bool(x); } }
	}

	public class SPWeb : IDisposable
	{
		private readonly XmlElement x;
		internal SPWeb(XmlElement x) { this.x = x; }

		/// <summary>
		/// Holds nothing outside the farm file, so there is nothing to release.
		/// </summary>
		public void Dispose() { }

		public SPFolder RootFolder { get { return Farm.One(x, e => new SPFolder(e)); } }
		public List<SPUser> AllUsers { get { return Farm.All(x, e => new SPUser(e)); } }
		public List<SPUser> Users { get { return Farm.All(x, e => new SPUser(e)); } }
		public bool AllowAnonymousAccess { get { return Farm.Bool(x); } }
		public bool AllowUnsafeUpdates { get { return Farm.Bool(x); } }
		public string AlternateHeader { get { return Farm.Text(x); } }
		/// <summary>
		/// The state's name as the file gives it.
		/// </summary>
		public string AnonymousState { get { return Farm.Text(x); } }
		public short Configuration { get { return Farm.Short(x); } }
		public int CurrencyLocaleID { get { return Farm.Int(x); } }
		public string Description { get { return Farm.Text(x); } }
		public bool EffectivePresenceEnabled { get { return Farm.Bool(x); } }
		public bool EventHandlersEnabled { get { return Farm.Bool(x); } }
		public string ExecuteUrl { get { return Farm.Text(x); } }
		public string ExternalSecurityProviderSetting { get { return Farm.Text(x); } }
		public bool HasExternalSecurityProvider { get { return Farm.Bool(x); } }
		public bool HasUniqueRoleAssignments { get { return Farm.Bool(x); } }
		public Guid ID { get { return Farm.Guid(x); } }
		public bool IsADAccountCreationMode { get { return Farm.Bool(x); } }
		public bool IsADEmailEnabled { get { return Farm.Bool(x); } }
		public bool IsRootWeb { get { return Farm.Bool(x); } }
		public uint Language { get { return (uint)Farm.Long(x); } }
		public string Name { get { return Farm.Text(x); } }
		public bool PortalMember { get { return Farm.Bool(x); } }
		public string PortalName { get { return Farm.Text(x); } }
		public string PortalSubscriptionUrl { get { return Farm.Text(x); } }
		public string PortalUrl { get { return Farm.Text(x); } }
		public bool PresenceEnabled { get { return Farm.Bool(x); } }
		public string PublicFolderRootUrl { get { return Farm.Text(x); } }
		public string ServerRelativeUrl { get { return Farm.Text(x); } }
		public string Theme { get { return Farm.Text(x); } }
		public string ThemeCssUrl { get { return Farm.Text(x); } }
		public string Title { get { return Farm.Text(x); } }
		public string Url { get { return Farm.Text(x); } }
		public string WebTemplate { get { return Farm.Text(x); } }
		public int WebTemplateId { get { return Farm.Int(x); } }
	}

	public class SPFolder
	{
		private readonly XmlElement x;
		internal SPFolder(XmlElement x) { this.x = x; }

		public List<SPFile> Files { get { return Farm.All(x, e => new SPFile(e)); } }
		public List<SPFolder> SubFolders { get { return Farm.All(x, e => new SPFolder(e)); } }
		public string Name { get { return Farm.Text(x); } }
		public string ServerRelativeUrl { get { return Farm.Text(x); } }
		public string Url { get { return Farm.Text(x); } }
	}

	public class SPFile
	{
		private readonly XmlElement x;
		internal SPFile(XmlElement x) { this.x = x; }

		public string Generator { get { return Farm.Text(x); } }
		public bool InDocumentLibrary { get { return Farm.Bool(x); } }
		public long Length { get { return Farm.Long(x); } }
		public string Name { get { return Farm.Text(x); } }
		public string ServerRelativeUrl { get { return Farm.Text(x); } }
		public DateTime TimeCreated { get { return Farm.Date(x); } }
		public DateTime TimeLastModified { get { return Farm.Date(x); } }
		public string Title { get { return Farm.Text(x); } }
		public long TotalLength { get { return Farm.Long(x); } }
		public string Url { get { return Farm.Text(x); } }
	}

	public class SPUser
	{
		private readonly XmlElement x;
		internal SPUser(XmlElement x) { this.x = x; }

		public string Email { get { return Farm.Text(x); } }
		public int ID { get { return Farm.Int(x); } }
		public bool IsDomainGroup { get { return Farm.Bool(x); } }
		public bool IsSiteAdmin { get { return Farm.Bool(x); } }
		public string LoginName { get { return Farm.Text(x); } }
		public string Name { get { return Farm.Text(x); } }
		public string Notes { get { return Farm.Text(x); } }
		public string Sid { get { return Farm.Text(x); } }
	}
}
