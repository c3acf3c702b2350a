/*
 * Serves as the root object that XmlSerializer writes out and reads back. It holds the
 * distinguished name of the hosting unit found under the default naming context and the list of
 * resellers under it. Resellers is null until assigned, and children that failed the reseller tag
 * test are not added.
 */
using System.Collections.Generic;

namespace ServicePointerUpgradeUtility
{
    /// <summary>
    /// Provides the structure of the hosting OU and all child objects.
    /// </summary>
    public class Hosting
    {
        #region Private Fields
        
        private List<Reseller> resellers;
        private string dn = string.Empty;
        #endregion

        #region Constructors
        public Hosting()
        {
            dn = string.Empty;
        }

        public Hosting(string distinguishedName)
        {
            dn = distinguishedName;
        }
        #endregion

        #region Public Properties

        public string Dn 
        { 
            get{ return dn; } 
            set { dn = value; }   
        }

        public List<Reseller> Resellers 
        { 
            get{ return resellers; }
            set { resellers = value; }
        }
        #endregion

    }
}
