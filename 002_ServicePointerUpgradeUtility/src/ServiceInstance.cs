/*
 * Holds one service instance: its distinguished name, each attribute value as a name and text
 * pair, and its child objects. InstanceChildren is created only when the first child is added, so
 * an instance with no children keeps it null.
 */
using System;
using System.Collections.Generic;

namespace ServicePointerUpgradeUtility
{
    /// <summary>
    /// Provides the structure for the service instance object.
    /// </summary>
    public class ServiceInstance
    {
        #region Private Fields
        private List<ServiceInstanceChild> instanceChildren;
        private List<ServiceProperty> properties;
        private string dn = string.Empty;
        #endregion

        #region Constructors
        public ServiceInstance()
        {
            dn = string.Empty;
        }

        public ServiceInstance(string distinguishedName)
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
        /// Gives the value of the first component of Dn. For example, "CN=Mail01,CN=Mail,..." is
        /// cut to "CN=Mail01" at the first comma and then to "Mail01" after the "=". A Dn with no
        /// comma, such as the empty default, makes Substring throw. Having no setter, this property
        /// is not written by XmlSerializer.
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

        public List<ServiceInstanceChild> InstanceChildren
        {
            get { return instanceChildren; }
            set { instanceChildren = value; }
        }

        public List<ServiceProperty> Properties
        {
            get { return properties; }
            set { properties = value; }
        }
        #endregion
    }
}
