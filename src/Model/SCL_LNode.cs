/*
 * Models a logical node whose attribute list is seeded with lnType (default "Default"), lnClass,
 * inst and prefix, each wrapped by a property that goes through the SCL_Node attribute list.
 * IsMovable, DefaultPrefixClassInst and DefaultLnType are plain fields held outside that list.
 * SCL_SCLFile creates one of these for each LN or LN0 element and overwrites the seeded values
 * with the element's XML attributes. It later looks up the node's data type by LnType.
 */
namespace SoldaNia.Model
{
    /// <summary>
    /// 逻辑节点
    /// </summary>
    class SCL_LNode : SCL_Node
    {
        /// <summary>
        /// These three fields sit outside AttributeList, so XML attribute loading never sets them
        /// and SCL_Node.CopyNode, which builds a plain SCL_Node, does not carry them.
        /// </summary>
        string _defaultPrefixClassInst = string.Empty;
        string _defaultLnType = string.Empty;
        /// <summary>
        /// A new logical node starts out movable.
        /// </summary>
        bool _IsMovable = true;

        #region [-------BaseProterty --------]

        /// <summary>
        /// lnType
        /// </summary>
        public string LnType
        {
            // An absent lnType reads as an empty string, not null.
            get { return GetAttributeValue("lnType"); }
            set 
            { 
                // If the attribute is missing it is appended rather than dropped, and
                // SetAttributeValue then returns false; the result is ignored here.
                SetAttributeValue("lnType", value, true);
                this.OnPropertyChanged("LnType"); 
            }
        }

        ///<summary>
        ///lnClass
        ///</summary>
        public string LnClass
        {
            get { return GetAttributeValue("lnClass"); }
            set 
            { 
                SetAttributeValue("lnClass", value, true);
                this.OnPropertyChanged("LnClass"); 
            }
        }

        /// <summary>
        /// inst
        /// </summary>
        public string Inst
        {
            get { return GetAttributeValue("inst"); }
            set 
            {
                SetAttributeValue("inst", value, true);
                this.OnPropertyChanged("Inst"); 
            }
        }

        /// <summary>
        /// prefix
        /// </summary>
        public string Prefix
        {
            get { return GetAttributeValue("prefix"); }
            set 
            { 
                SetAttributeValue("prefix", value, true); 
                this.OnPropertyChanged("Prefix"); 
            }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public SCL_LNode()
        {
            // lnType
            AttributeList.Add(new SCL_Attribute("lnType", "Default", true, false));
            // lnClass
            AttributeList.Add(new SCL_Attribute("lnClass", "", true, false));
            // inst
            AttributeList.Add(new SCL_Attribute("inst", "", true, false));
            //prefix
            AttributeList.Add(new SCL_Attribute("prefix", "", true, false));
        }

        /// <summary>
        /// IsMovable
        /// </summary>
        public bool IsMovable
        {
            get { return _IsMovable; }
            set 
            { 
                 _IsMovable = value; 
                OnPropertyChanged("IsMovable"); 
            }
        }
        

        /// <summary>
        /// Default Prefix + Class + Inst
        /// </summary>
        public string DefaultPrefixClassInst
        {
            get { return _defaultPrefixClassInst; }
            set 
            { 
                _defaultPrefixClassInst = value; 
                OnPropertyChanged("DefaultPrefixClassInst"); 
            }
        }

        /// <summary>
        /// Default LnType
        /// </summary>
        public string DefaultLnType
        {
            get { return _defaultLnType; }
            set { _defaultLnType = value; OnPropertyChanged("DefaultLnType"); }
        }



    }
}
