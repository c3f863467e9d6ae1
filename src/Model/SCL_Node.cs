/*
 * Generic tree node for SCL XML content. It holds an element tag, a node type derived from that
 * tag, an ordered attribute list, a child list and an optional linked data-type node, and reports
 * changes through modelBase. Attributes are found by a linear scan on name where the first match
 * wins and an absent attribute reads as an empty string. The IsRequired, IsReadonly and IsSelected
 * flags are chained: a required node reads as read-only, a read-only node reads as selected, and
 * writes to the latter two are dropped while the node is required. ClearAll, SetReadonlyItems and
 * CopyNode each walk the child tree recursively.
 */
using System;
using System.Collections.ObjectModel;

namespace SoldaNia.Model
{
    /// <summary>
    /// SCL Node
    /// </summary>
    class SCL_Node : modelBase
    {
        //-------------------
        // storage
        //-------------------

        string _tag = string.Empty;
        /// <summary>
        /// Tag
        /// </summary>
        public string Tag
        {
            // Setting Tag recomputes NodeType from the tag name, so callers that then assign
            // NodeType explicitly override the derived value.
            set
            {
                this._tag = value;
                this.OnPropertyChanged("Tag");
                this.NodeType = this.GetNodeType();
            }
            get { return this._tag; }
        }

        /// <summary>
        /// Stays General until a Tag is set or NodeType is assigned.
        /// </summary>
        SCL_NodeType _nodeType = SCL_NodeType.General;
        /// <summary>
        /// Node Type
        /// </summary>
        public SCL_NodeType NodeType
        {
            set
            {
                this._nodeType = value;
                this.OnPropertyChanged("NodeType");
            }
            get { return this._nodeType; }
        }


        /// <summary>
        /// Link to a separately built type node; CopyNode copies this reference rather than the
        /// type tree.
        /// </summary>
        SCL_Node _dataType = null;
        /// <summary>
        /// DataType
        /// </summary>
        public SCL_Node DataType
        {
            set
            {
                this._dataType = value;
                this.OnPropertyChanged("DataType");
            }
            get { return this._dataType; }
        }


        /// <summary>
        /// Display Name
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The label combines the name attribute with a type-specific ID; for example an LN
                // with prefix "", lnClass "XCBR", inst "1" and lnType "T1" yields "XCBR1 (T1)", or
                // "Pos (XCBR1 (T1))" if it also has name "Pos".
                string name = this.GetAttributeValue("name");

                string ID = string.Empty;

                switch (NodeType)
                {
                        
                    // Logical devices show only their inst value, even when it is empty or a name
                    // attribute exists.
                    case(SCL_NodeType.LDevice):
                        return this.GetAttributeValue("inst");

                    case(SCL_NodeType.LN0):
                    case(SCL_NodeType.LN):
                        ID = string.Format("{0}{1}{2} ({3})",
                            this.GetAttributeValue("prefix"),
                            this.GetAttributeValue("lnClass"),
                            this.GetAttributeValue("inst"),
                            this.GetAttributeValue("lnType"));
                        break;

                    case (SCL_NodeType.LNodeType):
                        ID = string.Format("{0} {1}",
                            this.Tag,
                            this.GetAttributeValue("id"));
                        break;

                    case (SCL_NodeType.DOType):
                        ID = string.Format("{0} {1} (cdc - {2})",
                            this.Tag,
                            this.GetAttributeValue("id"),
                            this.GetAttributeValue("cdc"));
                        break;

                    case (SCL_NodeType.DAType):
                    case (SCL_NodeType.EnumType):
                        ID = string.Format("{0} {1}",
                            this.Tag,
                            this.GetAttributeValue("id"));
                        break;
                }

                // Node types not handled by the switch keep an empty ID and so fall through to the
                // name-only or first-attribute cases.
                if (name != string.Empty && ID != string.Empty)
                    return string.Format("{0} ({1})", name, ID);
                else if (name == string.Empty && ID != string.Empty)
                    return ID;
                else if (name != string.Empty)
                    return name;
                else
                {
                    // With neither name nor ID, the first attribute's value is shown; a node whose
                    // only attribute is desc="x" displays "x".
                    if (this.AttributeList.Count > 0)
                        return AttributeList[0].Value;
                    else
                        return string.Empty;
                }

            }
        }



        string _text = string.Empty;
        /// <summary>
        /// Text
        /// </summary>
        public string Text
        {
            set
            {
                // Writes only take effect while IsReadonly is false, which requires the node to be
                // non-required; CopyNode writes _text directly to avoid this guard.
                if (!this.IsReadonly)
                {
                    this._text = value;
                    this.OnPropertyChanged("Text");
                }
            }
            get { return this._text; }
        }


        bool _isRequired = true;
        /// <summary>
        /// Is Required
        /// </summary>
        public bool IsRequired
        {
            set 
            { 
                this._isRequired = value;
                this.OnPropertyChanged("IsRequired");
            }
            get 
            { 
                // The name override wins over the stored flag: any name containing "Blk" or
                // "InRef" (case-sensitive) is never required, whatever was set.
                string name = this.GetAttributeValue("name");

                if (name.Contains("Blk") || name.Contains("InRef"))
                    return false;
                else
                    return this._isRequired; 
            }
        }


        bool _isReadonly = false;
        /// <summary>
        /// Is Readonly
        /// </summary>
        public bool IsReadonly
        {
            set
            {
                // On a required node the write is dropped, and the getter reports true regardless.
                if (!this.IsRequired)
                {
                    this._isReadonly = value;
                    this.OnPropertyChanged("IsReadonly");
                }
            }
            get { 
                // Every required node reads as read-only; _isReadonly only matters for
                // non-required nodes.
                if(IsRequired)
                    return true;
                else
                    return _isReadonly; 
            }
        }


        bool _isSelected = true;
        /// <summary>
        /// Is Selected
        /// </summary>
        public bool IsSelected
        {
            set 
            {
                // Same guard as IsReadonly: selection can only be changed on non-required nodes.
                if (!this.IsRequired)
                {
                    this._isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
            get {
                // A read-only node always reads as selected, so required implies read-only implies
                // selected.
                if (IsReadonly)
                    return true;
                else
                    return _isSelected; }
        }


        /// <summary>
        /// Observable collections let bound views follow additions and clears without extra
        /// notifications.
        /// </summary>
        ObservableCollection<SCL_Node> _childNodeList = new ObservableCollection<SCL_Node>();
        /// <summary>
        /// Get Child Nodes
        /// </summary>
        public ObservableCollection<SCL_Node> ChildNodeList
        {
            get { return this._childNodeList; }
        }


        ObservableCollection<SCL_Attribute> _attributeList = new ObservableCollection<SCL_Attribute>();
        /// <summary>
        /// Attributes
        /// </summary>
        public ObservableCollection<SCL_Attribute> AttributeList
        {
            get { return this._attributeList; }
        }


        /// <summary>
        /// is energy elemnt
        /// </summary>
        public bool IsEnergyElement
        {
            get
            {
                string strName = this.GetAttributeValue("name");

                // Case-sensitive substring test, so any name containing "Op" anywhere, such as
                // "OpCnt", matches.
                if (strName.Contains("Str") || strName.Contains("Op"))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// is Protection elemnt
        /// </summary>
        public bool IsProtectionElement
        {
            get
            {
                string strName = this.GetAttributeValue("name");

                // Uses the same substrings as IsRequired, so every protection element also reads
                // as not required.
                if (strName.Contains("Blk") || strName.Contains("InRef"))
                    return true;
                else
                    return false;

            }
        }

        /// <summary>
        /// is State elemnt
        /// </summary>
        public bool IsStateElement
        {
            get
            {
                string strName = this.GetAttributeValue("name");

                if (strName.Contains("Beh"))
                    return true;
                else
                    return false;
            }
        }

        //--------------------------
        // Method
        //--------------------------

        /// <summary>
        /// Get Attribute
        /// </summary>
        /// <param name="attributeName">attributeName</param>
        /// <returns>attribute</returns>
        public SCL_Attribute GetAttribute(string attributeName)
        {
            // Returns the first attribute with this exact name, or null if none matches.
            foreach (SCL_Attribute attri in this.AttributeList)
            {
                if (attri.Name == attributeName)
                    return attri;
            }

            return null;

        }

        /// <summary>
        /// Get Attribute Value
        /// </summary>
        /// <param name="attributeName">attributeName</param>
        /// <returns>attributeName value</returns>
        public string GetAttributeValue(string attributeName)
        {
            // An absent attribute and one holding an empty value both give string.Empty, so
            // callers cannot tell them apart from this result.
            foreach (SCL_Attribute attri in this.AttributeList)
            {
                if (attri.Name == attributeName)
                    return attri.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Set Attribute Value
        /// </summary>
        /// <param name="attributeName">attributeName</param>
        /// <returns>true if the attribute existed</returns>
        public bool SetAttributeValue(string attributeName, string newValue, bool isCreateIfNotExist = true)
        {
            // Updates the first match in place and returns true; otherwise it may append a new
            // attribute and still returns false, so SetAttributeValue("paramRev", "0") on a node
            // without paramRev adds it and reports false.
            foreach (SCL_Attribute attri in this.AttributeList)
            {
                if (attri.Name == attributeName)
                {
                    attri.Value = newValue;
                    return true;
                }
            }

            if (isCreateIfNotExist)
            {
                this.AttributeList.Add(new SCL_Attribute(attributeName, newValue, true, false));
            }

            return false;

        }

        /// <summary>
        /// Get Node Type
        /// </summary>
        /// <returns></returns>
        private SCL_NodeType GetNodeType()
        {
            // Maps the tag name to a node type through SCL_Const.
            return SCL_Const.GetNodeType(this.Tag);
        }


        /// <summary>
        /// Clear All
        /// </summary>
        public void ClearAll()
        {
            // Children are cleared recursively before the child list itself is emptied, while they
            // are still reachable.
            this.AttributeList.Clear();

            foreach (SCL_Node node in this.ChildNodeList)
                node.ClearAll();

            this.ChildNodeList.Clear();
        }

        /// <summary>
        /// Set readonly items
        /// </summary>
        public void SetReadonlyItems()
        {
            // A logical device with inst "Master" is marked read-only at node level, which only
            // sticks if the node is not required; logical nodes instead mark their lnClass
            // attribute read-only.
            if (NodeType == SCL_NodeType.LDevice)
            {
                if (this.GetAttributeValue("inst") == "Master")
                    this.IsReadonly = true;
            }
            else if (NodeType == SCL_NodeType.LN0 || NodeType == SCL_NodeType.LN)
            {
                this.GetAttribute("lnClass").IsReadonly = true;
            }

            // Recurses into every child, so calling this on a root applies the rules to the whole
            // tree.
            foreach (SCL_Node child in this.ChildNodeList)
            {
                child.SetReadonlyItems();
            }
        }

        /// <summary>
        /// Copt Node
        /// </summary>
        /// <returns></returns>
        public SCL_Node CopyNode()
        {
            // Always builds a base SCL_Node, whatever the runtime type of this node.
            SCL_Node node = new SCL_Node();
            // The Tag setter derives NodeType, and the next line then copies the source's NodeType
            // in case it was assigned differently.
            node.Tag = this.Tag;
            node.NodeType = this.NodeType;
            // Backing fields are written directly so the copy bypasses the setter guards that drop
            // writes on required nodes.
            node._text = this._text;
            node._dataType = this._dataType;
            node._isRequired = this._isRequired;
            node._isReadonly = this._isReadonly;
            node._isSelected = this._isSelected;

            // Each attribute is recreated, so editing the copy's attributes leaves the source
            // untouched.
            foreach (SCL_Attribute attri in this.AttributeList)
                node.AttributeList.Add(new SCL_Attribute(attri.Name, attri.Value, attri.IsRequired, attri.IsReadonly));

            // Children are deep-copied recursively, while DataType references stay shared with the
            // source.
            foreach (SCL_Node child in this.ChildNodeList)
                node.ChildNodeList.Add(child.CopyNode());

            return node;
        }

    }
}
