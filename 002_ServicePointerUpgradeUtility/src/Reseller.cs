/*
 * Holds one reseller in the serialized directory map: its distinguished name and the customers
 * under it. Children that fail the customer tag test are left out of Customers, which is null
 * until assigned. The parameterless constructor lets XmlSerializer rebuild the object with an
 * empty Dn.
 */
using System.Collections.Generic;

namespace ServicePointerUpgradeUtility
{
    /// <summary>
    /// Provides the structure for a reseller OU and all child objects.
    /// </summary>
    public class Reseller
    {
        #region Private Fields

        private List<Customer> customers;
        private string dn = string.Empty;
        #endregion

        #region Constructors
        public Reseller()
        {
            dn = string.Empty;
        }

        public Reseller(string distinguishedName)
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

        public List<Customer> Customers
        {
            get { return customers; }
            set { customers = value; }
        }
        #endregion

    }
}
