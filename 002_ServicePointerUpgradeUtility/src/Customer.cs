/*
 * Holds one customer in the directory map that is written to XML: its distinguished name and the
 * service-type groups found under its Services container. ServiceTypes stays null when that
 * container could not be read. The parameterless constructor, which XmlSerializer needs, leaves Dn
 * empty.
 */
using System.Collections.Generic;

namespace ServicePointerUpgradeUtility
{
    public class Customer
    {
        #region Private Fields

        private List<ServiceTypeCollection> serviceTypes;
        private string dn = string.Empty;
        #endregion

        #region Constructors

        public Customer()
        {
            dn = string.Empty;
        }

        public Customer(string distinguishedName)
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

        public List<ServiceTypeCollection> ServiceTypes
        {
            get { return serviceTypes; }
            set { serviceTypes = value; }
        }
        #endregion


    }
}
