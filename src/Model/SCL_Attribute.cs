/*
 * Holds one attribute of an SCL node as a name and value with required and read-only flags; each
 * setter stores the new value, then raises PropertyChanged through modelBase with the property's
 * name so bound views refresh.
 */
namespace SoldaNia.Model
{
    /// <summary>
    /// Attribute of a SCL node
    /// </summary>
    class SCL_Attribute : modelBase
    {
        /// <summary>
        /// The constructor assigns all four fields, so these initial values are replaced as soon as
        /// an instance exists.
        /// </summary>
        string _name = string.Empty;
        string _value = string.Empty;
        bool _isRequired = true;
        bool _isReadonly = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public SCL_Attribute(string name, string value, bool isRequired, bool isReadonly)
        {
            // Fields are set directly here, so construction raises no PropertyChanged events.
            _name = name;
            _value = value;
            _isRequired = isRequired;
            _isReadonly = isReadonly;
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// Value
        /// </summary>
        public string Value
        {
            get { return _value; }
            // The event fires on every set, even when the new value equals the old one.
            set { _value = value; OnPropertyChanged("Value"); }
        }

        /// <summary>
        /// Is Required
        /// </summary>
        public bool IsRequired
        {
            get { return _isRequired; }
            set { _isRequired = value; OnPropertyChanged("IsRequired"); }
        }

        /// <summary>
        /// Is Readonly
        /// </summary>
        public bool IsReadonly
        {
            get { return _isReadonly; }
            set { _isReadonly = value; OnPropertyChanged("IsReadonly"); }
        }
    }
}
