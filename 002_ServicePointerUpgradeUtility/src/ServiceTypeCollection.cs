/*
 * Groups the service instances found under one entry of a customer's Services container. The entry
 * is kept by its distinguished name, and Name is derived from that name.
 */
using System;
using System.Collections.Generic;

namespace ServicePointerUpgradeUtility
{
    public class ServiceTypeCollection
    {
        #region Private Fields

        private List<ServiceInstance> serviceInstances;
        private string dn = string.Empty;
        private string name = string.Empty;

        #endregion

        #region Constructors
        public ServiceTypeCollection()
        {
            dn = string.Empty;
        }

        public ServiceTypeCollection(string distinguishedName)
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
        /// Takes the text between the first "=" and the first comma of Dn, so
        /// "CN=Mail,CN=Services,CN=_Private,..." yields "Mail". An empty or comma-free Dn makes
        /// Substring throw.
        /// </summary>
        public string Name
        {
            get
            {
                string temp = dn.Substring(0,dn.IndexOf(","));
                temp = temp.Substring(temp.IndexOf("=") + 1);
                return temp;
            }
        }

        public List<ServiceInstance> ServiceInstances
        {
            get { return serviceInstances; }
            set { serviceInstances = value; }
        }
        #endregion

    }
}
