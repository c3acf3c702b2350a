using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Security.Principal;

namespace ServicePointerUpgradeUtility
{
    /// <summary>
    /// Tool used to convert service pointers to the new format.
    /// </summary>
    class Program
    {
        #region Private Fields
        private static string fileName;
        private static bool shouldGet = false;
        private static bool shouldSet = false;
        private static string logFile;
        private static bool shouldLog = false;
        #endregion

        #region Main

        /// <summary>
        /// Application entry point.
        /// </summary>
        /// <param name="args">A string array containing any parameters.</param>
        static void Main(string[] args)
        {

            // Checked before arguments are parsed, so even "/?" needs a domain admin account.
            if (!CurrentUserIsDomainAdmin())
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine(LanguageResources.ErrorNotDomainAdministrator);
                return;
            }

            ProcessArguments(args);

            // StartLogFile must run before any entry is written, because logFile is set only while
            // the arguments are parsed.
            if (shouldLog)
                StartLogFile();
            
            // ProcessArguments leaves at most one of shouldGet and shouldSet true.
            if (shouldGet)
            {
                WriteLogEntry("Starting Get Operation");
                GetOldServicePointers();
                WriteLogEntry("Ending Get Operation");
            }

            if (shouldSet)
            {
                WriteLogEntry("Starting Set Operation");

                // Returning here skips CloseLogFile and the Enter prompt.
                if (!AreSchemaExtensionsInstalled())
                {
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(LanguageResources.ErrorSchemaExtensionsNotInstalled);
                    return;
                }

                // fileName holds the /s value here.
                SetAttributes.ProcessAttributes(fileName);
                WriteLogEntry("Ending Set Operation");
            }

            if (shouldLog)
                CloseLogFile();
            
            Console.WriteLine("Press Enter to quit.");
            Console.ReadLine();
        }
        #endregion
     
        #region Private Methods

        /// <summary>
        /// Gets the service pointers from the directory and writes them to a file.
        /// </summary>
        private static void GetOldServicePointers()
        {
            DirectoryEntry root = new DirectoryEntry("LDAP://rootDSE");
            // Binds to the domain naming context, where the hosting OU is looked up.
            string namingContext = root.Properties["defaultNamingContext"][0].ToString();
            DirectoryEntry entry = new DirectoryEntry("LDAP://" + namingContext);

            DirectoryEntry hosting = FindHostingOU(entry);

            if (hosting == null)
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine(LanguageResources.ErrorNoRootHostingOU);
                WriteLogEntry(LanguageResources.ErrorNoRootHostingOU);
                return;
            }

            // Only children that pass the reseller test are kept; other children are skipped
            // silently.
            Hosting hostingMap = new Hosting(hosting.Properties["distinguishedName"].Value.ToString());
            hostingMap.Resellers = new List<Reseller>();

            foreach (DirectoryEntry reseller in hosting.Children)
            {
                WriteLogEntry("Processing Reseller: " + reseller.Properties["name"].Value.ToString());
                ProcessReseller(hostingMap, reseller);
            }

            SerializeMapping(hostingMap);
        }

        /// <summary>
        /// Processes a reseller organizationalUnit by looking for child reseller OU objects.
        /// </summary>
        /// <param name="hostingMap">The hosting object to add the reseller map to.</param>
        /// <param name="reseller">The directory entry representing the reseller organizationalUnit.</param>
        private static void ProcessReseller(Hosting hostingMap, DirectoryEntry reseller)
        {

            if (IsResellerOU(reseller))
            {

                Reseller resellerMap = new Reseller(reseller.Properties["distinguishedName"].Value.ToString());
                resellerMap.Customers = new List<Customer>();

                foreach (DirectoryEntry customer in reseller.Children)
                {
                    WriteLogEntry("Processing Customer: " + customer.Properties["name"].Value.ToString());
                    ProcessCustomer(resellerMap, customer);
                }

                hostingMap.Resellers.Add(resellerMap);
            }

        }

        /// <summary>
        /// Processes a customer organizationalUnit by looking for customer OU objects.
        /// </summary>
        /// <param name="resellerMap">The reseller object to add to.</param>
        /// <param name="customer">The directory entry representing the customer organizationalUnit.</param>
        private static void ProcessCustomer(Reseller resellerMap, DirectoryEntry customer)
        {
            if (IsCustomerOU(customer))
            {

                Customer customerMap = new Customer(customer.Properties["distinguishedName"].Value.ToString());
                // The services container sits under CN=_Private inside each customer OU.
                string dn = string.Format("LDAP://CN=Services,CN=_Private,{0}", customerMap.Dn);

                DirectoryEntry services = new DirectoryEntry(dn);

                // Binding is lazy, so a missing container throws on the first property read. The
                // customer is still added, with null ServiceTypes. An error after that, while the
                // services are walked, is not taken for a missing container and ends the run.
                try
                {
                    if (services.Name.Equals("CN=Services"))
                    {
                        customerMap.ServiceTypes = new List<ServiceTypeCollection>();

                        foreach (DirectoryEntry serviceType in services.Children)
                        {
                            WriteLogEntry("Processing Service Type: " + serviceType.Properties["name"].Value.ToString());
                            ProcessServiceTypes(customerMap, serviceType);
                        }
                    }
                }
                catch (DirectoryServicesCOMException) when (customerMap.ServiceTypes == null)
                {
                    WriteLogEntry("No services container");
                }

                resellerMap.Customers.Add(customerMap);
            }
        }

        /// <summary>
        /// Processes a service type organizational unit looking for child service instances.
        /// </summary>
        /// <param name="customerMap">The customer object to add to.</param>
        /// <param name="serviceType">The directory entry representing the service type organizationalUnit.</param>
        private static void ProcessServiceTypes(Customer customerMap, DirectoryEntry serviceType)
        {
            ServiceTypeCollection typeCollection = new ServiceTypeCollection(serviceType.Properties["distinguishedName"].Value.ToString());
            typeCollection.ServiceInstances = new List<ServiceInstance>();

            foreach (DirectoryEntry service in serviceType.Children)
            {
                WriteLogEntry("Found Service Instance: " + service.Properties["name"].Value.ToString());
                ProcessServiceInstance(typeCollection, service);
            }

            customerMap.ServiceTypes.Add(typeCollection);
        }

        /// <summary>
        /// Processes a service instance to extract instance propert values.
        /// </summary>
        /// <param name="typeCollection">The service type object to add with this service instances data.</param>
        /// <param name="instance">The directory entry object containing the service instance.</param>
        private static void ProcessServiceInstance(ServiceTypeCollection typeCollection, DirectoryEntry instance)
        {
            ServiceInstance si = new ServiceInstance(instance.Properties["distinguishedName"].Value.ToString());
            si.Properties = new List<ServiceProperty>();

            // Values that only render as "System.__ComObject" have no readable text form, so they
            // are left out of the file.
            foreach (string attribute in instance.Properties.PropertyNames)
            {
                // A multi-valued attribute gives one property for each of its values.
                foreach (object value in instance.Properties[attribute])
                    if (!value.ToString().Equals("System.__ComObject"))
                    {
                        si.Properties.Add(new ServiceProperty(attribute, value.ToString()));
                        WriteLogEntry("Adding a Property: " + attribute);
                        WriteLogEntry("Property Value is: " + value.ToString());
                    }
            }

            foreach (DirectoryEntry child in instance.Children)
            {
                ProcessServiceInstanceChild(si, child);
            }

            typeCollection.ServiceInstances.Add(si);
        }

        /// <summary>
        /// Processes a service instance child object.  This is used to get the service supported types and limits.
        /// </summary>
        /// <param name="serviceInstance">The service instance object to add the child instance to.</param>
        /// <param name="child">The directory entry that represents the child object to process.</param>
        private static void ProcessServiceInstanceChild(ServiceInstance serviceInstance, DirectoryEntry child)
        {
            // The list is created on the first child, so an instance with no children keeps a null
            // list.
            if(serviceInstance.InstanceChildren == null)
                serviceInstance.InstanceChildren = new List<ServiceInstanceChild>();

            ServiceInstanceChild instChild = new ServiceInstanceChild(child.Properties["distinguishedName"].Value.ToString());
            instChild.Properties = new List<ServiceProperty>();

            foreach (string prop in child.Properties.PropertyNames)
            {
                foreach (object value in child.Properties[prop])
                    if (!value.ToString().Equals("System.__ComObject"))
                    {
                        instChild.Properties.Add(new ServiceProperty(prop, value.ToString()));
                    }
            }

            serviceInstance.InstanceChildren.Add(instChild);
        }

        /// <summary>
        /// Gets the root hosting OU in the directory.
        /// </summary>
        /// <param name="root">The directory entry representing the naming context.</param>
        /// <returns>Returns the directory entry for the hosting OU.</returns>
        private static DirectoryEntry FindHostingOU(DirectoryEntry root)
        {
            DirectoryEntry hosting = null;

            foreach (DirectoryEntry child in root.Children)
            {
                // Takes only the first matching OU directly under the naming context; any other
                // hosting OU is ignored.
                if (child.SchemaClassName.Equals("organizationalUnit") && IsOuProperType(child, "hosting"))
                {
                    hosting = child;
                    break;
                }
            }

            return hosting;
        }

        /// <summary>
        /// Tests to see if the OU is a reseller OU.
        /// </summary>
        /// <param name="reseller">The directory entry to check.</param>
        /// <returns>A true or false boolean based on what the OU is.</returns>
        private static bool IsResellerOU(DirectoryEntry reseller)
        {
            return IsOuProperType(reseller, "reseller");
        }

        /// <summary>
        /// Tests to see if the OU is a customer OU.
        /// </summary>
        /// <param name="customer">The directory entry to check.</param>
        /// <returns>A true or false boolean based on what the OU is.</returns>
        private static bool IsCustomerOU(DirectoryEntry customer)
        {
            return IsOuProperType(customer, "customer");
        }

        /// <summary>
        /// Tests to see if the OU is the proper type.
        /// </summary>
        /// <param name="ou">The directory entry to test.</param>
        /// <param name="ouType">The type to test for.</param>
        /// <returns>Returns true or false based on whether it is a proper type or not.</returns>
        private static bool IsOuProperType(DirectoryEntry ou, string ouType)
        {
            bool isProper = false;

            try
            {
                string dn = string.Format("LDAP://<WKGUID=EA755D448CE64157A20E82B7CCBE14B0,{0}>", (ou.Properties["distinguishedName"][0].ToString()));

                using (DirectoryEntry tags = new DirectoryEntry(dn))
                {
                    if (tags.Properties["cn"].Value.ToString().Equals(ouType))
                    {
                        isProper = true;
                    }
                }
            }
            catch (DirectoryServicesCOMException)
            {
                // do nothing
            }

            return isProper;
        }

        /// <summary>
        /// Each log write opens the file, appends, and closes it again, so the file is never held
        /// open between entries.
        /// </summary>
        private static void StartLogFile()
        {
            StreamWriter txtWriter = InitializeLogWriter();

            txtWriter.WriteLine(string.Empty);
            txtWriter.WriteLine(string.Empty);
            WriteLogEntry(txtWriter, "Logging Started");
            txtWriter.Close();

        }

        public static void WriteLogEntry(string message)
        {
            if (shouldLog)
            {
                StreamWriter txtWriter = InitializeLogWriter();
                WriteLogEntry(txtWriter, message);
                txtWriter.Close();
            }
        }

        private static void WriteLogEntry(StreamWriter writer, string message)
        {
            if (shouldLog)
            {
                writer.WriteLine("{0}: {1}", DateTime.Now.ToString(), message);
            }
        }

        /// <summary>
        /// Closes the log file after it has been used.
        /// </summary>
        private static void CloseLogFile()
        {
            StreamWriter txtWriter = InitializeLogWriter();
            WriteLogEntry(txtWriter, "Logging Ended");
            txtWriter.WriteLine(string.Empty);
            txtWriter.Close();
        }

        private static StreamWriter InitializeLogWriter()
        {
            StreamWriter txtWriter;

            // Appends to an existing log, so repeated runs build up in one file.
            if (File.Exists(logFile))
            {
                txtWriter = File.AppendText(logFile);
            }
            else
            {
                txtWriter = File.CreateText(logFile);
            }

            return txtWriter;
        }

        /// <summary>
        /// Reads in the command line parameters to be used in the utility.
        /// </summary>
        /// <param name="args">A string array of parameters.</param>
        private static void ProcessArguments(string[] args)
        {
            Arguments CommandLine = new Arguments(args);

            // Help shows usage and leaves both flags false, so Main then does nothing but wait for
            // Enter.
            if (CommandLine["?"] != null)
            {
                ShowUsage();
                return;
            }

            if (CommandLine["g"] != null)
            {
                shouldGet = true;
                // /g and /s share fileName; if both are given, the /s value overwrites it, and
                // both flags are then cleared.
                fileName = CommandLine["g"].ToString();
                if (string.IsNullOrEmpty(fileName))
                {
                    shouldGet = false;
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(LanguageResources.ErrorMissingFilenameGet);
                    ShowUsage();
                    return;
                }
            }

            if (CommandLine["s"] != null)
            {
                shouldSet = true;
                fileName = CommandLine["s"].ToString();
                if (string.IsNullOrEmpty(fileName))
                {
                    shouldSet = false;
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(LanguageResources.ErrorMissingFilenameSet);
                    ShowUsage();
                    return;
                }
            }

            if (shouldGet && shouldSet)
            {
                shouldGet = false;
                shouldSet = false;
                Console.WriteLine(string.Empty);
                Console.WriteLine(LanguageResources.ErrorBothGetAndSet);
                ShowUsage();
                return;
            }

            if (!shouldGet && !shouldSet)
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine(LanguageResources.ErrorNeitherGetNorSet);
                ShowUsage();
                return;
            }

            // /l is read only after a valid /g or /s, so logging stays off on any argument error.
            if (CommandLine["l"] != null)
            {
                shouldLog = true;
                logFile = CommandLine["l"].ToString();

                if (string.IsNullOrEmpty(logFile))
                {
                    // A bare "/l" picks the default name from the chosen mode, such as
                    // upgrade_get.log for /g.
                    logFile = (shouldGet) ? "upgrade_get.log" : "upgrade_set.log";
                }
            }

        }

        /// <summary>
        /// Checks to see if the account running the utility is a domain administrator.
        /// </summary>
        /// <returns>Returns true or false based on whether the account running the utility is a domain administrator or not.</returns>
        private static bool CurrentUserIsDomainAdmin()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);

            // The role is matched by group name only, not by SID.
            return principal.IsInRole("DOMAIN ADMINS");
        }

        /// <summary>
        /// Checks to see if the schema extensions are installed.
        /// </summary>
        /// <returns>Returns true or false based on whether the schema extensions are installed or not.</returns>
        private static bool AreSchemaExtensionsInstalled()
        {
            DirectoryEntry root = new DirectoryEntry("LDAP://rootDSE");
            string namingContext = root.Properties["defaultNamingContext"][0].ToString();
            string extVer = string.Empty;

            string dN = string.Format("LDAP://CN=HostingSolutionsConfiguration,CN=System,{0}", namingContext);
            DirectoryEntry objConfig = new DirectoryEntry(dN);

            try
            {
                // A missing attribute or an unreadable container lands in the catch and counts as
                // not installed.
                extVer = objConfig.Properties["msHostingSchemaVersion"].Value.ToString();
            }
            catch
            {
                return false;
            }

            if (!extVer.Equals("1.0.0.0"))
                return false;

            return true;
        }
        #endregion

        #region Private Methods - File Operation Methods

        /// <summary>
        /// Turns the hosting objet structure into XML.
        /// </summary>
        /// <param name="mapping">The hosting object to serialize into XML.</param>
        private static void SerializeMapping(Hosting mapping)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                // CreateText overwrites any existing file at this path.
                StreamWriter writer = File.CreateText(fileName);
                XmlSerializer serializer = new XmlSerializer(typeof(Hosting));
                serializer.Serialize(writer, mapping);
                writer.Close();
            }
        }

        /// <summary>
        /// Processes a file containing XML and creates the hosting object from that XML structure.
        /// </summary>
        /// <returns>Returns a hosting structure object.</returns>
        private static Hosting DeSerializeMapping()
        {
            // A missing file or an empty name returns a Hosting with an empty Dn and null
            // Resellers.
            Hosting mapping = new Hosting();

            if (!string.IsNullOrEmpty(fileName))
            {
                if (File.Exists(fileName))
                {
                    StreamReader reader = File.OpenText(fileName);
                    XmlSerializer serializer = new XmlSerializer(typeof(Hosting));
                    mapping = (Hosting)serializer.Deserialize(reader);
                    reader.Close();
                }
            }

            return mapping;
        }

        #endregion

        #region Private Methods - Formatting Methods

        /// <summary>
        /// Sends the usage details to the console.
        /// </summary>
        private static void ShowUsage()
        {
            // Show the general syntax of the program
            Console.WriteLine(string.Empty);
            Console.WriteLine(LanguageResources.UsageApplicationTitle);
            Console.WriteLine(string.Empty);
            Console.WriteLine(LanguageResources.UsageGeneralParameters);
            Console.WriteLine(LanguageResources.UsageSeparator);

            // Describe the get parameter
            Console.WriteLine("{0}\t{1}", LanguageResources.UsageGetParameter, LanguageResources.UsageGetParamDesc01);
            Console.WriteLine("\t\t{0}", LanguageResources.UsageGetParamDesc02);
            Console.WriteLine("\t\t{0}", LanguageResources.UsageGetParamDesc03);

            // Describe the set syntax
            Console.WriteLine("{0}\t{1}", LanguageResources.UsageSetParameter, LanguageResources.UsageSetParamDesc01);
            Console.WriteLine("\t\t{0}", LanguageResources.UsageSetParamDesc02);
            Console.WriteLine("\t\t{0}", LanguageResources.UsageSetParamDesc03);
            Console.WriteLine("\t\t{0}", LanguageResources.UsageSetParamDesc04);

            // Describe the /log parameter
            Console.WriteLine("{0}\t{1}", LanguageResources.UsageLogParameter, LanguageResources.UsageLogParamDesc01);
            Console.WriteLine("\t\t{0}", LanguageResources.UsageLogParamDesc02);
            Console.WriteLine("\t\t{0}", LanguageResources.UsageLogParamDesc03);
            Console.WriteLine("\t\t{0}", LanguageResources.UsageLogParamDesc04);

            // Show the help parameter
            Console.WriteLine("{0}\t\t{1}", LanguageResources.UsageHelpParameter, LanguageResources.UsageHelpParamDesc01);

            Console.WriteLine(string.Empty);

        }
        #endregion
    }
}
