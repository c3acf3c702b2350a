/*
 * Reads an XML export of customers and their service types and rebuilds each service type's Active
 * Directory container. Each new container holds objects of the directory class that a mapping
 * config names. ProcessAttributes finds a domain controller, loads the config from beside the
 * assembly, loads the data file, then walks customers, then service types, then service instances.
 * For each service type with instances, it creates a temporary "CN=NEW<name>" container and fills
 * it with new objects and their msHosting attributes. It then deletes the existing container tree
 * and renames the temporary one to the original name. All state lives in static fields, and every
 * LDAP path embeds preferredDC, so the call order in ProcessAttributes must be kept.
 */
#region Using Directives

using System;
using System.IO;
using System.Xml;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Reflection;

#endregion

namespace ServicePointerUpgradeUtility
{
    /// <summary>
    /// Stateless apart from the static fields below, so a second call to ProcessAttributes reloads
    /// both documents and looks up the domain controller again.
    /// </summary>
    internal static class SetAttributes
    {
        #region Private Variables

        /// <summary>
        /// Mapping config: each object element is matched by its serviceName attribute and supplies
        /// relativeLocation and targetType.
        /// </summary>
        private static XmlDocument configDoc = new XmlDocument();
        /// <summary>
        /// Data export holding Customer, ServiceTypeCollection and ServiceInstance elements, read
        /// only through XPath queries.
        /// </summary>
        private static XmlDocument dataDoc = new XmlDocument();
        /// <summary>
        /// Resolved against the directory of the executing assembly's first module, not the working
        /// directory.
        /// </summary>
        private static string configFileName = "AttributeMappingConfig.xml";
        /// <summary>
        /// Host name of the domain controller that every LDAP path in this class is bound to; set
        /// by GetPreferredDC.
        /// </summary>
        private static string preferredDC = string.Empty;

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Order matters: preferredDC is needed by GetObjectName and every path, and both documents
        /// must be loaded before ProcessCustomers. A missing or malformed file throws here before
        /// any directory object is created.
        /// </summary>
        public static void ProcessAttributes(string fileName)
        {
            GetPreferredDC();
            LoadConfigDoc();
            LoadDataDoc(fileName);
            ProcessCustomers();
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Throws ArgumentException if the config file is absent. Parse errors are rethrown as
        /// XmlException whose message carries the file path and the parser's message.
        /// </summary>
        private static void LoadConfigDoc()
        {
            //Load attribute mapping config file
            string configXmlFileName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().
                                                                GetModules(false)[0].FullyQualifiedName) + "\\" + configFileName;
            Program.WriteLogEntry("Config File: " + configXmlFileName);

            //Validate that file exists
            if (!File.Exists(configXmlFileName))
                throw new ArgumentException("The attribute mapping file: " + configXmlFileName + " was not found");

            //Load file contents into xmlDoc
            try
            {
                // Clearing the resolver stops the document from fetching external DTDs or entities
                // while it loads.
                configDoc.XmlResolver = null;
                configDoc.Load(configXmlFileName);
            }
            catch (XmlException xmlEx)
            {
                throw new XmlException("The xml in the attribute mapping file: " + configXmlFileName +
                                        " is invalid. Reason: " + xmlEx.Message);
            }
        }

        /// <summary>
        /// Same checks and exceptions as LoadConfigDoc, but the path comes from the caller as
        /// given.
        /// </summary>
        private static void LoadDataDoc(string fileName)
        {
            Program.WriteLogEntry("Data File: " + fileName);
            if (!File.Exists(fileName))
                throw new ArgumentException("The data file: " + fileName + " was not found");

            //Load file contents into xmlDoc
            try
            {
                dataDoc.XmlResolver = null;
                dataDoc.Load(fileName);
            }
            catch (XmlException xmlEx)
            {
                throw new XmlException("The xml in the data file: " + fileName + " is invalid. Reason: " + xmlEx.Message);
            }
        }

        /// <summary>
        /// Selects every Customer element at any depth. Each one must have a Dn child, or reading
        /// its InnerText throws and the run stops.
        /// </summary>
        private static void ProcessCustomers()
        {
            Program.WriteLogEntry("Entering Process Customers");

            //Process each <Customer>
            XmlNodeList customerNodes = dataDoc.SelectNodes("//Customer");
            if (customerNodes != null)
            {
                // An export with no Customer elements logs a count of 0 and the loop does nothing.
                Program.WriteLogEntry("Processing " + customerNodes.Count.ToString() + " customers");
                foreach (XmlNode customerNode in customerNodes)
                {
                    //Retrieve customer DistinguishedName and name
                    string customerDistinguishedName = customerNode.SelectSingleNode("Dn").InnerText;
                    // The name is read from the directory, not the XML, and is used only for the
                    // log line below.
                    string customerName = GetObjectName(customerDistinguishedName);

                    Program.WriteLogEntry("Processing Customer: " + customerName);

                    //If service types exist under this customer
                    if (customerNode.SelectSingleNode("ServiceTypes") != null)
                    {
                        //Process service types
                        ProcessServiceTypes(customerNode);
                    }
                    else
                    {
                        // A customer without a ServiceTypes child is logged and skipped, and its
                        // directory objects are left untouched.
                        Program.WriteLogEntry("No Service Records Found");
                    }
                }
            }
            else
            {
                Program.WriteLogEntry("No customers were found to process");
            }

            Program.WriteLogEntry("Leaving Process Customers");
        }

        private static void ProcessServiceTypes(XmlNode customerNode)
        {
            Program.WriteLogEntry("Entering Process Service Types");

            //Process each <ServiceTypeCollection> node
            XmlNodeList serviceTypeNodes = customerNode.SelectNodes(".//ServiceTypeCollection");
            foreach (XmlNode serviceTypeNode in serviceTypeNodes)
            {
                //Only delete and recreate existing objects in the new service types that have existing service instances
                if (serviceTypeNode.SelectSingleNode(".//ServiceInstance") != null)
                {
                    // Re-read per service type; same value as the customer Dn read in
                    // ProcessCustomers.
                    string customerDN = customerNode.SelectSingleNode("Dn").InnerText;
                    string serviceDN = serviceTypeNode.SelectSingleNode("Dn").InnerText;
                    // The service type name comes from the directory's cn (or ou), and it must
                    // equal a serviceName in the config. Otherwise the lookup below returns null
                    // and reading Attributes throws.
                    string serviceTypeName = GetObjectName(serviceDN);
                    string relPath =
                        configDoc.SelectSingleNode("//object[@serviceName='" + serviceTypeName + "']").
                        Attributes["relativeLocation"].Value;

                    // The NEW prefix keeps the temporary container from clashing with the existing
                    // one while both exist under the same parent.
                    string newObjectContainerName = "CN=NEW" + serviceTypeName;
                    string newObjectContainer = "LDAP://" + preferredDC + "/" + newObjectContainerName + "," + relPath + "," +
                                               customerDN;

                    string objectTypeName =
                        configDoc.SelectSingleNode("//object[@serviceName='" + serviceTypeName + "']").
                        Attributes["targetType"].Value;
                    // Despite its name, this is the parent of both the existing and the temporary
                    // container, where the new container is created.
                    string oldObjectContainer = "LDAP://" + preferredDC + "/" + relPath + "," + customerDN;
                    string existingObjectContainer = "LDAP://" + preferredDC + "/CN=" + serviceTypeName + "," + relPath + "," +
                                                     customerDN;

                    DirectoryEntry directoryEntryOld = new DirectoryEntry(oldObjectContainer);

                    // Created with the plain "container" class; the existing container's class is
                    // not carried over.
                    DirectoryEntry newObject = directoryEntryOld.Children.
                        Add(newObjectContainerName, "container");

                    // Must be committed before ProcessServiceInstances binds to its path and adds
                    // children.
                    newObject.CommitChanges();

                    //Process each <ServiceInstance> node
                    ProcessServiceInstances(customerDN, serviceTypeNode, serviceTypeName,
                                                relPath, objectTypeName, oldObjectContainer, existingObjectContainer, newObjectContainer);

                    // Runs only after every instance was created. An exception during instance
                    // processing leaves both the original and the partly filled NEW container in
                    // the directory.
                    DirectoryEntry directoryEntryExisting = new DirectoryEntry(existingObjectContainer);

                    // The existing tree has to be removed before the rename, since two siblings
                    // cannot share the same RDN.
                    directoryEntryExisting.DeleteTree();
                    newObject.Rename("CN=" + serviceTypeName);
                    directoryEntryExisting.Dispose();
                    newObject.Dispose();
                    directoryEntryOld.Dispose();
                }
            }

            Program.WriteLogEntry("Leaving Process Service Types");
        }

        /// <summary>
        /// Unlike the check in ProcessServiceTypes, which looks at any depth, only
        /// ServiceInstances/ServiceInstance direct children are processed here. Each instance
        /// becomes one object of class objectTypeName under the temporary container.
        /// </summary>
        private static void ProcessServiceInstances(string customerDN, XmlNode serviceType, string serviceTypeName, string relPath,
                                                        string objectTypeName, string oldObjectContainer, string existingObjectContainer,
                                                        string newObjectContainer)
        {
            Program.WriteLogEntry("Processing Service Type: " + serviceTypeName);
            XmlNodeList serviceInstanceNodes = serviceType.SelectNodes("ServiceInstances/ServiceInstance");
            foreach (XmlNode serviceInstanceNode in serviceInstanceNodes)
            {
                // Finds the ServiceProperty whose PropertyName text is 'cn' and takes its sibling
                // PropertyValue. A missing cn property throws.
                string objectCNValue =
                    serviceInstanceNode.SelectSingleNode("Properties/ServiceProperty/PropertyName[.='cn']/../PropertyValue").
                    InnerText;
                Program.WriteLogEntry("Service Instance Name: " + objectCNValue);


                // A fresh binding to the temporary container is made per instance and disposed at
                // the end of the loop body.
                DirectoryEntry directoryEntry = new DirectoryEntry(newObjectContainer);
                DirectoryEntry newObject = directoryEntry.Children.
                    Add("cn=" + objectCNValue, objectTypeName);
                // The first commit creates the object with only its RDN. Attributes are set
                // afterwards and written by the second commit below.
                newObject.CommitChanges();


                // displayName and the 'name' property (websiteName) are required for every
                // instance, whatever its type.
                string displayName = serviceInstanceNode.SelectSingleNode("Properties/ServiceProperty/PropertyName[.='displayName']/../PropertyValue").InnerText;

                string websiteName = serviceInstanceNode.SelectSingleNode("Properties/ServiceProperty/PropertyName[.='name']/../PropertyValue").InnerText;

                string serviceLocation = string.Empty;


                // Only the RDN, not a full DN. For example, a cn of Sales gives "cn=Sales", which
                // LoadSQLProperties cuts after '=' to get "Sales".
                string distinguishedName = "cn=" + objectCNValue;

                // Chosen by the config's targetType. A type not listed here still gets its object
                // created and committed, with no extra attributes.
                switch (objectTypeName)
                {
                    case "msHostingIISService":
                        {
                            try
                            {
                                // FTPSites uses the instance's own cn as location. Other IIS types
                                // take the 'name' property of the first ServiceInstanceChild.
                                if (serviceTypeName.Equals("FTPSites")) serviceLocation = objectCNValue;
                                else
                                {
                                    serviceLocation = serviceInstanceNode.SelectSingleNode("InstanceChildren/ServiceInstanceChild/Properties/ServiceProperty/PropertyName[.='name']/../PropertyValue").InnerText;
                                }
                                LoadIISProperties(newObject, displayName,
                                                  distinguishedName,
                                                  customerDN, websiteName, serviceLocation);
                            }
                            catch
                            {
                                // Reached if the child lookup or the first load throws. The load
                                // is repeated with serviceLocation as it stood, and an empty
                                // location is then not written.
                                LoadIISProperties(newObject, displayName,
                                                  distinguishedName,
                                                  customerDN, websiteName, serviceLocation);
                            }
                            break;
                        }
                    case "msHostingSQLService":
                        {
                            // SQL instances need a child with a 'name' property; there is no
                            // fallback, so a missing child ends the run.
                            serviceLocation = serviceInstanceNode.SelectSingleNode("InstanceChildren/ServiceInstanceChild/Properties/ServiceProperty/PropertyName[.='name']/../PropertyValue").InnerText;
                            LoadSQLProperties(newObject, displayName,
                                                  distinguishedName,
                                                  customerDN, serviceLocation);
                            break;
                        }
                    case "msHostingCDIService":
                        {
                            // Filled from children whose cn matches one of three names. Other
                            // children are ignored, a later duplicate overwrites an earlier one,
                            // and an absent one stays empty.
                            string remotePDC = string.Empty;
                            string remoteAdminPDC = string.Empty;
                            string remoteNetBiosName = string.Empty;
                            XmlNodeList serviceInstanceChildNodes =
                                serviceInstanceNode.SelectNodes("InstanceChildren/ServiceInstanceChild");
                            foreach (XmlNode serviceInstanceChildNode in serviceInstanceChildNodes)
                            {
                                var childName =
                                    serviceInstanceChildNode.SelectSingleNode(
                                        "Properties/ServiceProperty/PropertyName[.='cn']/../PropertyValue").InnerText;
                                var childDisplayName =
                                    serviceInstanceChildNode.SelectSingleNode(
                                        "Properties/ServiceProperty/PropertyName[.='displayName']/../PropertyValue").InnerText;
                                switch (childName)
                                {
                                    case "remoteAdministratorContact":
                                        remoteAdminPDC = childDisplayName;
                                        break;
                                    case "remoteNetBiosDomainName":
                                        remoteNetBiosName = childDisplayName;
                                        break;
                                    case "remotePreferredDomainController":
                                        remotePDC = childDisplayName;
                                        break;
                                }
                            }


                            LoadCDIProperties(newObject, displayName,
                                              distinguishedName,
                                              customerDN, remotePDC, remoteNetBiosName, remoteAdminPDC);
                            break;
                        }
                    case "msHostingSharepointService":
                        {
                            serviceLocation = serviceInstanceNode.SelectSingleNode("InstanceChildren/ServiceInstanceChild/Properties/ServiceProperty/PropertyName[.='name']/../PropertyValue").InnerText;
                            LoadSharepointProperties(newObject, displayName,
                                                  distinguishedName,
                                                  customerDN, serviceLocation);
                            break;
                        }
                    case "msHostingGenericService":
                        {
                            // serviceLocation is never assigned on this path, so FTPSites here
                            // gets no msHostingServiceLocation. DNSZones and the default case
                            // write the same single attribute.
                            switch (serviceTypeName)
                            {
                                case "DNSZones":
                                    {
                                        LoadDNSGenericProperties(newObject, displayName,
                                                              distinguishedName,
                                                              customerDN);
                                        break;
                                    }
                                case "FTPSites":
                                    {
                                        LoadIISProperties(newObject, displayName,
                                                  distinguishedName,
                                                  customerDN, websiteName, serviceLocation);
                                        break;
                                    }
                                default:
                                    {
                                        LoadGenericProperties(newObject, displayName,
                                                      distinguishedName,
                                                      customerDN);
                                        break;
                                    }
                            }
                            
                            break;
                        }

                }

                // Writes the attributes set by the Load methods onto the already created object.
                newObject.CommitChanges();
                newObject.Dispose();
                directoryEntry.Dispose();
            }

            Program.WriteLogEntry("Leaving ProcessServiceInstances");
        }

        #endregion

        #region Additional Methods

        private static void LoadIISProperties(DirectoryEntry newObject, string displayName, string objectCNValue, string customerDN, string websiteName, string serviceLocation)
        {
            string serverName = displayName.Substring(displayName.IndexOf("//") + 2);
            serverName = serverName.Substring(0, serverName.IndexOf("/"));

            string subscriberDN = customerDN;

            string websiteID = displayName.Substring(displayName.LastIndexOf("/") + 1);

            string objectTypeName = "IISWebServer";

            // Left unset when empty, so a failed location lookup does not write an empty value.
            if (serviceLocation.Length > 0)
                newObject.Properties["msHostingServiceLocation"].Value = serviceLocation;

            newObject.Properties["msHostingServerName"].Value = serverName;
            newObject.Properties["msHostingSubscriberDN"].Value = subscriberDN;
            newObject.Properties["msHostingWebSiteName"].Value = websiteName;
            newObject.Properties["msHostingWebSiteID"].Value = websiteID;
            newObject.Properties["msHostingObjectType"].Value = objectTypeName;
        }


        /// <summary>
        /// The instance displayName is stored as the server name, and the database name is the RDN
        /// value after '='.
        /// </summary>
        private static void LoadSQLProperties(DirectoryEntry newObject, string displayName, string objectCNValue, string customerDN, string serviceLocation)
        {
            var databaseName = objectCNValue.Substring((objectCNValue.IndexOf("=") + 1));

            newObject.Properties["msHostingServiceLocation"].Value = serviceLocation;
            newObject.Properties["msHostingServerName"].Value = displayName;
            newObject.Properties["msHostingSubscriberDN"].Value = customerDN;
            newObject.Properties["msHostingDatabaseName"].Value = databaseName;
        }

        /// <summary>
        /// Only location, subscriber DN and a fixed object type are written; displayName and
        /// objectCNValue are not used.
        /// </summary>
        private static void LoadSharepointProperties(DirectoryEntry newObject, string displayName, string objectCNValue, string customerDN, string serviceLocation)
        {
            string subscriberDN = customerDN;

            string objectTypeName = "WindowsSharepointService";

            newObject.Properties["msHostingServiceLocation"].Value = serviceLocation;
            newObject.Properties["msHostingSubscriberDN"].Value = subscriberDN;
            newObject.Properties["msHostingObjectType"].Value = objectTypeName;
        }


        /// <summary>
        /// The caller passes the remote administrator value as the last argument, matching
        /// remoteAdminContact here.
        /// </summary>
        private static void LoadCDIProperties(DirectoryEntry newObject, string displayName, string objectCNValue, string customerDN, string remotePDC, string remoteNetBiosName, string remoteAdminContact)
        {
            string subscriberDN = customerDN;

            newObject.Properties["msHostingSubscriberDN"].Value = subscriberDN;
            newObject.Properties["msHostingRemotePreferredDomainController"].Value = remotePDC;
            newObject.Properties["msHostingRemoteAdministratorContact"].Value = remoteAdminContact;
            newObject.Properties["msHostingRemoteNetBiosDomainName"].Value = remoteNetBiosName;
        }

        /// <summary>
        /// Writes only the subscriber DN; the other parameters are unused.
        /// </summary>
        private static void LoadGenericProperties(DirectoryEntry newObject, string displayName, string objectCNValue, string customerDN)
        {
            string subscriberDN = customerDN;

            newObject.Properties["msHostingSubscriberDN"].Value = subscriberDN;
        }

        /// <summary>
        /// Same attribute and value as LoadGenericProperties, kept as a separate entry point for
        /// DNSZones.
        /// </summary>
        private static void LoadDNSGenericProperties(DirectoryEntry newObject, string displayName, string objectCNValue, string customerDN)
        {
            string subscriberDN = customerDN;

            newObject.Properties["msHostingSubscriberDN"].Value = subscriberDN;
        }

        /// <summary>
        /// Locates one domain controller for the current domain through the ActiveDirectory locator
        /// and keeps its name. If none is found, the exception ends ProcessAttributes before any
        /// file is read.
        /// </summary>
        private static void GetPreferredDC()
        {
            DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain);
            DomainController domainController = DomainController.FindOne(context);

            preferredDC = domainController.Name;
        }

        /// <summary>
        /// Returns the cn of the object at the given DN. For objects without cn, such as
        /// organizational units, reading Value.ToString throws and the catch returns the ou
        /// attribute instead. Any bind failure also falls through to the second attempt, and if
        /// that also fails the exception reaches the caller.
        /// </summary>
        private static string GetObjectName(string serviceTypePath)
        {
            try
            {
                using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + preferredDC + "/" + serviceTypePath))
                    return entry.Properties["cn"].Value.ToString();

            }
            catch
            {
                using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + preferredDC + "/" + serviceTypePath))
                    return entry.Properties["ou"].Value.ToString();

            }
        }

        #endregion
    }
}
