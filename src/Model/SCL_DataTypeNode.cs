/*
 * Models one node of the data type templates as a bindable object: a tag with its derived node
 * type, editing flags, child nodes and a list of XML attributes. Setting Tag looks up NodeType
 * through SCL_Const.GetNodeType, so the two stay in step unless NodeType is assigned separately
 * afterwards. Attributes are accessed by name through a linear scan of AttributeList, and
 * DisplayName is the current "name" attribute.
 */
using System.Collections.ObjectModel;

namespace SoldaNia.Model
{
    class SCL_DataTypeNode : modelBase
    {
        /// <summary>
        /// Loại Node theo tag trong SCL, GSE for Engineer
        /// </summary>
        private string _tag = string.Empty;
        public string Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
                OnPropertyChanged("Tag");
                // Runs after the Tag notification, so listeners see Tag change first and then
                // NodeType; an unknown tag sets NodeType to General.
                NodeType = GetNodeType();
            }
        }

        /// <summary>
        /// Loại Node dùng riêng cho SCL
        /// </summary>
        private SCL_NodeType _nodeType = SCL_NodeType.General;
        public SCL_NodeType NodeType
        {
            get
            {
                return _nodeType;
            }
            set
            {
                _nodeType = value;
                OnPropertyChanged("NodeType");
            }
        }

        /// <summary>
        /// Display on Treeview
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Read fresh on each access; changing the name attribute raises no DisplayName
                // notification from this class.
                return GetAttributeValue("name");
            }
        }

        /// <summary>
        /// Có bắt buộc cấu hình hay không ?
        /// </summary>
        private bool _isRequired = true;
        public bool IsRequired
        {
            set
            {
                _isRequired = value;
                OnPropertyChanged("IsRequired");
            }
            get
            {
                return _isRequired;
            }
        }

        /// <summary>
        /// Node này có cho phép edit hay không
        /// </summary>
        private bool _isReadonly = false;
        public bool IsReadonly
        {
            set
            {
                _isReadonly = value;
                OnPropertyChanged("IsReadonly");
            }
            get
            {
                return _isReadonly;
            }
        }

        /// <summary>
        /// Check cho phép cấu hình hay không
        /// </summary>
        private bool _isSelected = true;
        public bool IsSelected
        {
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
            get
            {
                return _isSelected;
            }
        }

        /// <summary>
        /// Danh sách Node con
        /// </summary>
        private ObservableCollection<SCL_Node> _childTypeNodeList = new ObservableCollection<SCL_Node>();
        public ObservableCollection<SCL_Node> ChildTypeNodeList
        {
            get
            {
                return _childTypeNodeList;
            }
        }

        /// <summary>
        /// Danh sách thuộc tính XML
        /// </summary>
        private ObservableCollection<SCL_Attribute> _attributeList = new ObservableCollection<SCL_Attribute>();
        public ObservableCollection<SCL_Attribute> AttributeList
        {
            get
            {
                return _attributeList;
            }
        }

        /// <summary>
        /// Returns the first attribute whose name matches exactly, or null if none does; when names
        /// are duplicated, the later attributes are never reached.
        /// </summary>
        public SCL_Attribute GetAttribute(string attributeName)
        {
            foreach (SCL_Attribute scl_att in AttributeList)
            {
                if (scl_att.Name == attributeName)
                    return scl_att;
            }
            return null;
        }

        public string GetAttributeValue(string attributeName)
        {
            foreach (SCL_Attribute scl_att in AttributeList)
            {
                if (scl_att.Name == attributeName)
                    return scl_att.Value;
            }
            // An absent attribute reads as an empty string, which is indistinguishable from an
            // attribute present with an empty value; GetAttribute tells the two cases apart.
            return string.Empty;
        }

        /// <summary>
        /// Updates the first attribute with that name and returns true. Otherwise, when
        /// isCreateIfNotExist is true, it appends a new attribute and still returns false, so false
        /// means the attribute was not already present, not that nothing was stored. The method
        /// raises no property notification of its own.
        /// </summary>
        public bool SetAttributeValue(string attributeName, string newValue, bool isCreateIfNotExist = true)
        {
            foreach (SCL_Attribute scl_att in AttributeList)
            {
                if (scl_att.Name == attributeName)
                {
                    scl_att.Value = newValue;
                    return true;
                }
            }

            // Nếu không tìm thấy, tạo mới
            if (isCreateIfNotExist)
            {
                AttributeList.Add(new SCL_Attribute(attributeName, newValue, true, false));
            }

            return false;
        }

        private SCL_NodeType GetNodeType()
        {
            return SCL_Const.GetNodeType(Tag);
        }
    }

}
