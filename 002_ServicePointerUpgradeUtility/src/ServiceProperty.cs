namespace ServicePointerUpgradeUtility
{
    /// <summary>
    /// Provides the structure for each service property and their values.
    /// </summary>
    public class ServiceProperty
    {
        #region Private Fields
        /// <summary>
        /// Both fields are plain strings; typed attributes are reduced to their ToString text, and
        /// each value of a multi-valued attribute is a property of its own.
        /// </summary>
        private string propertyName;
        private string propertyValue;
        #endregion

        #region Constructors
        /// <summary>
        /// The parameterless constructor lets XmlSerializer create the object and then fill it
        /// through the setters.
        /// </summary>
        public ServiceProperty()
        {
            propertyName = string.Empty;
            propertyValue = string.Empty;
        }

        public ServiceProperty(string name, string value)
        {
            propertyName = name;
            propertyValue = value;
        }
        #endregion

        #region Public Properties
        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }

        public string PropertyValue
        {
            get { return propertyValue; }
            set { propertyValue = value; }
        }
        #endregion

    }
}
