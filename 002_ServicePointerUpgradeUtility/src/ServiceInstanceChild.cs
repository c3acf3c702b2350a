/*
 * Holds one object found directly under a service instance: its distinguished name and its
 * attribute values as name and text pairs. Every value of a multi-valued attribute is kept as a
 * separate pair. Properties is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace ServicePointerUpgradeUtility
{
    /// <summary>
    /// Provides the structure of a service instance child object that is a child of the instance object.
    /// </summary>
    public class ServiceInstanceChild
    {
        #region Private Fields
        private List<ServiceProperty> properties;
        private string dn = string.Empty;
        #endregion

        #region Constructors
        public ServiceInstanceChild()
        {
            dn = string.Empty;
        }

        public ServiceInstanceChild(string distinguishedName)
        {
            dn = distinguishedName;
        }
        #endregion

        #region Public Properties
        public string Dn
        {
            get { return dn; }
            set { dn = value; }
        }


        /// <summary>
        /// Gives the first component's value, so "CN=Limits,CN=Mail01,..." yields "Limits". It
        /// throws when Dn contains no comma. Because it is read-only, it is computed again from Dn
        /// after deserializing and never stored in the XML.
        /// </summary>
        public string Name
        {
            get
            {
                string temp = dn.Substring(0, dn.IndexOf(","));
                temp = temp.Substring(temp.IndexOf("=") + 1);
                return temp;
            }
        }
        
        public List<ServiceProperty> Properties
        {
            get { return properties; }
            set { properties = value; }
        }
        #endregion

    }
}
