-- Reporting database for UpdateWindowsSharePointServices (program 001). Run it in the database that
-- -d names. Each procedure takes the parameters that collectupdatewss.cs sends and inserts them as one
-- row into its table.

CREATE TABLE dbo.WssGlobal (
	deployServer nvarchar(128) NULL,
	accountCreationModeEnabled bit NULL,
	configDatabaseName nvarchar(128) NULL,
	configDatabaseServer nvarchar(128) NULL,
	mailCodePage int NULL,
	mailFromAddress nvarchar(128) NULL,
	mailReplyToAddress nvarchar(128) NULL,
	outboundSmtpServer nvarchar(128) NULL,
	useHostHeaderAsSiteName bit NULL,
	version varchar(50) NULL,
	adminGroup nvarchar(128) NULL,
	fullTextSearchEnabled bit NULL,
	fullTextSearchSupported bit NULL,
	logFilesDirectory nvarchar(300) NULL,
	loggingEnabled bit NULL,
	numberLogFiles bigint NULL,
	processingEndTime datetime NULL,
	processingStartTime datetime NULL,
	usageProcessingEnabled bit NULL
)
GO

CREATE PROCEDURE dbo.spWssGlobal
	@deployServer nvarchar(128),
	@accountCreationModeEnabled bit,
	@configDatabaseName nvarchar(128),
	@configDatabaseServer nvarchar(128),
	@mailCodePage int,
	@mailFromAddress nvarchar(128),
	@mailReplyToAddress nvarchar(128),
	@outboundSmtpServer nvarchar(128),
	@useHostHeaderAsSiteName bit,
	@version varchar(50),
	@adminGroup nvarchar(128),
	@fullTextSearchEnabled bit,
	@fullTextSearchSupported bit,
	@logFilesDirectory nvarchar(300),
	@loggingEnabled bit,
	@numberLogFiles bigint,
	@processingEndTime datetime,
	@processingStartTime datetime,
	@usageProcessingEnabled bit
AS
	INSERT INTO dbo.WssGlobal (deployServer, accountCreationModeEnabled, configDatabaseName, configDatabaseServer, mailCodePage, mailFromAddress, mailReplyToAddress, outboundSmtpServer, useHostHeaderAsSiteName, version, adminGroup, fullTextSearchEnabled, fullTextSearchSupported, logFilesDirectory, loggingEnabled, numberLogFiles, processingEndTime, processingStartTime, usageProcessingEnabled)
	VALUES (@deployServer, @accountCreationModeEnabled, @configDatabaseName, @configDatabaseServer, @mailCodePage, @mailFromAddress, @mailReplyToAddress, @outboundSmtpServer, @useHostHeaderAsSiteName, @version, @adminGroup, @fullTextSearchEnabled, @fullTextSearchSupported, @logFilesDirectory, @loggingEnabled, @numberLogFiles, @processingEndTime, @processingStartTime, @usageProcessingEnabled)
GO

CREATE TABLE dbo.WssWebServer (
	deployServer nvarchar(128) NULL,
	address char(16) NULL,
	adminPort int NULL,
	adminPortUrl nvarchar(400) NULL,
	id uniqueidentifier NULL,
	name nvarchar(128) NULL
)
GO

CREATE PROCEDURE dbo.spWssWebServer
	@deployServer nvarchar(128),
	@address char(16),
	@adminPort int,
	@adminPortUrl nvarchar(400),
	@id uniqueidentifier,
	@name nvarchar(128)
AS
	INSERT INTO dbo.WssWebServer (deployServer, address, adminPort, adminPortUrl, id, name)
	VALUES (@deployServer, @address, @adminPort, @adminPortUrl, @id, @name)
GO

CREATE TABLE dbo.WssVirtualServer (
	deployServer nvarchar(128) NULL,
	virtualServerId uniqueidentifier NULL,
	catchAccessDeniedException bit NULL,
	description nvarchar(200) NULL,
	hostName nvarchar(128) NULL,
	IISInstanceId int NULL,
	mailCodePage int NULL,
	mailFromAddress nvarchar(200) NULL,
	mailReplyToAddress nvarchar(200) NULL,
	outboundSMTPServer nvarchar(128) NULL,
	port int NULL,
	presenceEnabled bit NULL,
	state char(16) NULL,
	url nvarchar(400) NULL,
	version varchar(50) NULL,
	emailInsertsEnabled bit NULL,
	eventHandersEnabled bit NULL,
	jobEmailInsert nvarchar(400) NULL,
	publicFolderUrl nvarchar(400) NULL,
	selfServiceSiteCreationenabled bit NULL,
	selfServiceSiteCreationRequireContact bit NULL
)
GO

CREATE PROCEDURE dbo.spWssVirtualServer
	@deployServer nvarchar(128),
	@virtualServerId uniqueidentifier,
	@catchAccessDeniedException bit,
	@description nvarchar(200),
	@hostName nvarchar(128),
	@IISInstanceId int,
	@mailCodePage int,
	@mailFromAddress nvarchar(200),
	@mailReplyToAddress nvarchar(200),
	@outboundSMTPServer nvarchar(128),
	@port int,
	@presenceEnabled bit,
	@state char(16),
	@url nvarchar(400),
	@version varchar(50),
	@emailInsertsEnabled bit,
	@eventHandersEnabled bit,
	@jobEmailInsert nvarchar(400),
	@publicFolderUrl nvarchar(400),
	@selfServiceSiteCreationenabled bit,
	@selfServiceSiteCreationRequireContact bit
AS
	INSERT INTO dbo.WssVirtualServer (deployServer, virtualServerId, catchAccessDeniedException, description, hostName, IISInstanceId, mailCodePage, mailFromAddress, mailReplyToAddress, outboundSMTPServer, port, presenceEnabled, state, url, version, emailInsertsEnabled, eventHandersEnabled, jobEmailInsert, publicFolderUrl, selfServiceSiteCreationenabled, selfServiceSiteCreationRequireContact)
	VALUES (@deployServer, @virtualServerId, @catchAccessDeniedException, @description, @hostName, @IISInstanceId, @mailCodePage, @mailFromAddress, @mailReplyToAddress, @outboundSMTPServer, @port, @presenceEnabled, @state, @url, @version, @emailInsertsEnabled, @eventHandersEnabled, @jobEmailInsert, @publicFolderUrl, @selfServiceSiteCreationenabled, @selfServiceSiteCreationRequireContact)
GO

CREATE TABLE dbo.WssContentDatabase (
	deployServer nvarchar(128) NULL,
	virtualServerId uniqueidentifier NULL,
	id uniqueidentifier NULL,
	currentSiteCount int NULL,
	maximumSiteCount int NULL,
	name nvarchar(128) NULL,
	server nvarchar(128) NULL,
	status nvarchar(50) NULL,
	warningSiteCount int NULL
)
GO

CREATE PROCEDURE dbo.spWssContentDatabase
	@deployServer nvarchar(128),
	@virtualServerId uniqueidentifier,
	@id uniqueidentifier,
	@currentSiteCount int,
	@maximumSiteCount int,
	@name nvarchar(128),
	@server nvarchar(128),
	@status nvarchar(50),
	@warningSiteCount int
AS
	INSERT INTO dbo.WssContentDatabase (deployServer, virtualServerId, id, currentSiteCount, maximumSiteCount, name, server, status, warningSiteCount)
	VALUES (@deployServer, @virtualServerId, @id, @currentSiteCount, @maximumSiteCount, @name, @server, @status, @warningSiteCount)
GO

CREATE TABLE dbo.WssSite (
	virtualServerId uniqueidentifier NULL,
	id uniqueidentifier NULL,
	catchAccessDeniedException bit NULL,
	certificationDate datetime NULL,
	deadWebNotificationCount smallint NULL,
	hostname nvarchar(128) NULL,
	IISAllowsAnonymous bit NULL,
	lastContentModifiedDate datetime NULL,
	lastSecurityModifiedDate datetime NULL,
	lockIssue nvarchar(200) NULL,
	port int NULL,
	portalName nvarchar(200) NULL,
	portalUrl nvarchar(400) NULL,
	protocol varchar(50) NULL,
	readLocked bit NULL,
	serverRelativeUrl nvarchar(400) NULL,
	url nvarchar(400) NULL,
	bandwidth bigint NULL,
	discussionStorage bigint NULL,
	hits bigint NULL,
	storage bigint NULL,
	visits bigint NULL,
	usageCollected datetime NULL,
	warningNotificationSent bit NULL,
	writeLocked bit NULL,
	invitedUserMaximumLevel int NULL,
	quotaId int NULL,
	storageMaximumLevel bigint NULL,
	storageWarningLevel bigint NULL
)
GO

CREATE PROCEDURE dbo.spWssSite
	@virtualServerId uniqueidentifier,
	@id uniqueidentifier,
	@catchAccessDeniedException bit,
	@certificationDate datetime,
	@deadWebNotificationCount smallint,
	@hostname nvarchar(128),
	@IISAllowsAnonymous bit,
	@lastContentModifiedDate datetime,
	@lastSecurityModifiedDate datetime,
	@lockIssue nvarchar(200),
	@port int,
	@portalName nvarchar(200),
	@portalUrl nvarchar(400),
	@protocol varchar(50),
	@readLocked bit,
	@serverRelativeUrl nvarchar(400),
	@url nvarchar(400),
	@bandwidth bigint,
	@discussionStorage bigint,
	@hits bigint,
	@storage bigint,
	@visits bigint,
	@usageCollected datetime,
	@warningNotificationSent bit,
	@writeLocked bit,
	@invitedUserMaximumLevel int,
	@quotaId int,
	@storageMaximumLevel bigint,
	@storageWarningLevel bigint
AS
	INSERT INTO dbo.WssSite (virtualServerId, id, catchAccessDeniedException, certificationDate, deadWebNotificationCount, hostname, IISAllowsAnonymous, lastContentModifiedDate, lastSecurityModifiedDate, lockIssue, port, portalName, portalUrl, protocol, readLocked, serverRelativeUrl, url, bandwidth, discussionStorage, hits, storage, visits, usageCollected, warningNotificationSent, writeLocked, invitedUserMaximumLevel, quotaId, storageMaximumLevel, storageWarningLevel)
	VALUES (@virtualServerId, @id, @catchAccessDeniedException, @certificationDate, @deadWebNotificationCount, @hostname, @IISAllowsAnonymous, @lastContentModifiedDate, @lastSecurityModifiedDate, @lockIssue, @port, @portalName, @portalUrl, @protocol, @readLocked, @serverRelativeUrl, @url, @bandwidth, @discussionStorage, @hits, @storage, @visits, @usageCollected, @warningNotificationSent, @writeLocked, @invitedUserMaximumLevel, @quotaId, @storageMaximumLevel, @storageWarningLevel)
GO

CREATE TABLE dbo.WssWeb (
	siteId uniqueidentifier NULL,
	id uniqueidentifier NULL,
	allowAnonymousAccess bit NULL,
	allowUnsafeUpdates bit NULL,
	alternateHeader nvarchar(200) NULL,
	anonymousState char(8) NULL,
	configuration smallint NULL,
	currencyLocaleId int NULL,
	maxResponseSize int NULL,
	requestTimeout int NULL,
	servicesEnabled bit NULL,
	updateAllowed bit NULL,
	description nvarchar(200) NULL,
	effectivePresenceEnabled bit NULL,
	emailInsertesEnabled bit NULL,
	eventHandlersEnabled bit NULL,
	executeUrl nvarchar(400) NULL,
	externalSecurityProviderSetting nvarchar(100) NULL,
	hasExternalSecurityProvider bit NULL,
	hasUniquePerm bit NULL,
	isADAccountCreationMode bit NULL,
	isADMailEnabled bit NULL,
	isRootWeb bit NULL,
	language int NULL,
	name nvarchar(128) NULL,
	portalMember bit NULL,
	portalName nvarchar(128) NULL,
	portalSubscriptionUrl nvarchar(400) NULL,
	portalUrl nvarchar(400) NULL,
	presenceEnabled bit NULL,
	publicFolderRootUrl nvarchar(400) NULL,
	serverRelativeUrl nvarchar(400) NULL,
	theme nvarchar(100) NULL,
	themeCssUrl nvarchar(400) NULL,
	title nvarchar(100) NULL,
	url nvarchar(400) NULL,
	webTemplate nvarchar(100) NULL,
	webTemplateId int NULL
)
GO

CREATE PROCEDURE dbo.spWssWeb
	@siteId uniqueidentifier,
	@id uniqueidentifier,
	@allowAnonymousAccess bit,
	@allowUnsafeUpdates bit,
	@alternateHeader nvarchar(200),
	@anonymousState char(8),
	@configuration smallint,
	@currencyLocaleId int,
	@maxResponseSize int,
	@requestTimeout int,
	@servicesEnabled bit,
	@updateAllowed bit,
	@description nvarchar(200),
	@effectivePresenceEnabled bit,
	@emailInsertesEnabled bit,
	@eventHandlersEnabled bit,
	@executeUrl nvarchar(400),
	@externalSecurityProviderSetting nvarchar(100),
	@hasExternalSecurityProvider bit,
	@hasUniquePerm bit,
	@isADAccountCreationMode bit,
	@isADMailEnabled bit,
	@isRootWeb bit,
	@language int,
	@name nvarchar(128),
	@portalMember bit,
	@portalName nvarchar(128),
	@portalSubscriptionUrl nvarchar(400),
	@portalUrl nvarchar(400),
	@presenceEnabled bit,
	@publicFolderRootUrl nvarchar(400),
	@serverRelativeUrl nvarchar(400),
	@theme nvarchar(100),
	@themeCssUrl nvarchar(400),
	@title nvarchar(100),
	@url nvarchar(400),
	@webTemplate nvarchar(100),
	@webTemplateId int
AS
	INSERT INTO dbo.WssWeb (siteId, id, allowAnonymousAccess, allowUnsafeUpdates, alternateHeader, anonymousState, configuration, currencyLocaleId, maxResponseSize, requestTimeout, servicesEnabled, updateAllowed, description, effectivePresenceEnabled, emailInsertesEnabled, eventHandlersEnabled, executeUrl, externalSecurityProviderSetting, hasExternalSecurityProvider, hasUniquePerm, isADAccountCreationMode, isADMailEnabled, isRootWeb, language, name, portalMember, portalName, portalSubscriptionUrl, portalUrl, presenceEnabled, publicFolderRootUrl, serverRelativeUrl, theme, themeCssUrl, title, url, webTemplate, webTemplateId)
	VALUES (@siteId, @id, @allowAnonymousAccess, @allowUnsafeUpdates, @alternateHeader, @anonymousState, @configuration, @currencyLocaleId, @maxResponseSize, @requestTimeout, @servicesEnabled, @updateAllowed, @description, @effectivePresenceEnabled, @emailInsertesEnabled, @eventHandlersEnabled, @executeUrl, @externalSecurityProviderSetting, @hasExternalSecurityProvider, @hasUniquePerm, @isADAccountCreationMode, @isADMailEnabled, @isRootWeb, @language, @name, @portalMember, @portalName, @portalSubscriptionUrl, @portalUrl, @presenceEnabled, @publicFolderRootUrl, @serverRelativeUrl, @theme, @themeCssUrl, @title, @url, @webTemplate, @webTemplateId)
GO

CREATE TABLE dbo.WssWebAllUser (
	webId uniqueidentifier NULL,
	id int NULL,
	email nvarchar(200) NULL,
	isDomainGroup bit NULL,
	isSiteAdmin bit NULL,
	loginName nvarchar(100) NULL,
	displayName nvarchar(100) NULL,
	notes nvarchar(400) NULL,
	sid nvarchar(200) NULL
)
GO

CREATE PROCEDURE dbo.spWssWebAllUser
	@webId uniqueidentifier,
	@id int,
	@email nvarchar(200),
	@isDomainGroup bit,
	@isSiteAdmin bit,
	@loginName nvarchar(100),
	@displayName nvarchar(100),
	@notes nvarchar(400),
	@sid nvarchar(200)
AS
	INSERT INTO dbo.WssWebAllUser (webId, id, email, isDomainGroup, isSiteAdmin, loginName, displayName, notes, sid)
	VALUES (@webId, @id, @email, @isDomainGroup, @isSiteAdmin, @loginName, @displayName, @notes, @sid)
GO

CREATE TABLE dbo.WssWebUser (
	webId uniqueidentifier NULL,
	id int NULL,
	email nvarchar(200) NULL,
	isDomainGroup bit NULL,
	isSiteAdmin bit NULL,
	loginName nvarchar(100) NULL,
	displayName nvarchar(100) NULL,
	notes nvarchar(400) NULL,
	sid nvarchar(200) NULL
)
GO

CREATE PROCEDURE dbo.spWssWebUser
	@webId uniqueidentifier,
	@id int,
	@email nvarchar(200),
	@isDomainGroup bit,
	@isSiteAdmin bit,
	@loginName nvarchar(100),
	@displayName nvarchar(100),
	@notes nvarchar(400),
	@sid nvarchar(200)
AS
	INSERT INTO dbo.WssWebUser (webId, id, email, isDomainGroup, isSiteAdmin, loginName, displayName, notes, sid)
	VALUES (@webId, @id, @email, @isDomainGroup, @isSiteAdmin, @loginName, @displayName, @notes, @sid)
GO

CREATE TABLE dbo.WssFolder (
	webId uniqueidentifier NULL,
	name nvarchar(300) NULL,
	serverRelativeUrl nvarchar(400) NULL,
	url nvarchar(400) NULL
)
GO

CREATE PROCEDURE dbo.spWssFolder
	@webId uniqueidentifier,
	@name nvarchar(300),
	@serverRelativeUrl nvarchar(400),
	@url nvarchar(400)
AS
	INSERT INTO dbo.WssFolder (webId, name, serverRelativeUrl, url)
	VALUES (@webId, @name, @serverRelativeUrl, @url)
GO

CREATE TABLE dbo.WssFile (
	webId uniqueidentifier NULL,
	url nvarchar(400) NULL,
	generator nvarchar(100) NULL,
	inDocumentLibrary bit NULL,
	length bigint NULL,
	name nvarchar(300) NULL,
	serverRelativeUrl nvarchar(400) NULL,
	fileTimeCreated datetime NULL,
	fileTimeLastModified datetime NULL,
	title nvarchar(300) NULL,
	totalLength bigint NULL
)
GO

CREATE PROCEDURE dbo.spWssFile
	@webId uniqueidentifier,
	@url nvarchar(400),
	@generator nvarchar(100),
	@inDocumentLibrary bit,
	@length bigint,
	@name nvarchar(300),
	@serverRelativeUrl nvarchar(400),
	@fileTimeCreated datetime,
	@fileTimeLastModified datetime,
	@title nvarchar(300),
	@totalLength bigint
AS
	INSERT INTO dbo.WssFile (webId, url, generator, inDocumentLibrary, length, name, serverRelativeUrl, fileTimeCreated, fileTimeLastModified, title, totalLength)
	VALUES (@webId, @url, @generator, @inDocumentLibrary, @length, @name, @serverRelativeUrl, @fileTimeCreated, @fileTimeLastModified, @title, @totalLength)
GO
