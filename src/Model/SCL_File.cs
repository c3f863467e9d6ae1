using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;


namespace SoldaNia.Model
{
    /// <summary>
    /// SCD File Class
    /// </summary>
    class SCL_File : modelBase
    {
        //------------------
        // Private Storage 
        //------------------
        string _sclFilePath = string.Empty;
        /// <summary>
        /// SCLFile is a container: LoadNode adds the document element as its only child, so the
        /// file's tree starts one level below this node.
        /// </summary>
        SCL_Node _sclFile = new SCL_Node();
        /// <summary>
        /// These lists hold the same node instances as the tree under SCLFile, so an edit made
        /// through a list shows in the tree and the other way round.
        /// </summary>
        ObservableCollection<SCL_Node> _logicalDeviceList = new ObservableCollection<SCL_Node>();
        SCL_Node _dataTypeTemplate = new SCL_Node();
        ObservableCollection<SCL_Node> _lNodeTypeList = new ObservableCollection<SCL_Node>();
        ObservableCollection<SCL_Node> _dOTypeList = new ObservableCollection<SCL_Node>();
        ObservableCollection<SCL_Node> _dATypeList = new ObservableCollection<SCL_Node>();
        ObservableCollection<SCL_Node> _enumTypeList = new ObservableCollection<SCL_Node>();

        /// <summary>
        /// Counts IED elements met during one load. LoadNode uses it to skip every IED after the
        /// first.
        /// </summary>
        int _nIED = 0;

        //--------------
        // Properties 
        //--------------

        /// <summary>
        /// SCL文件地址
        /// </summary>
        public string SCLFilePath
        {
            get { return _sclFilePath; }
            set { this._sclFilePath = value; OnPropertyChanged("SCLFilePath"); }
        }

        /// <summary>
        /// SCD
        /// </summary>
        public SCL_Node SCLFile
        {
            get { return _sclFile; }
        }

        /// <summary>
        /// Logical Device List
        /// </summary>
        public ObservableCollection<SCL_Node> LogicalDeviceList
        {
            get { return _logicalDeviceList; }
        }

        /// <summary>
        /// LNodeType List
        /// </summary>
        public ObservableCollection<SCL_Node> LNodeTypeList
        {
            get { return _lNodeTypeList; }
        }

        /// <summary>
        /// DOType List
        /// </summary>
        public ObservableCollection<SCL_Node> DOTypeList
        {
            get { return _dOTypeList; }
        }

        /// <summary>
        /// DAType List
        /// </summary>
        public ObservableCollection<SCL_Node> DATypeList
        {
            get { return _dATypeList; }
        }

        /// <summary>
        /// EnumType List
        /// </summary>
        public ObservableCollection<SCL_Node> EnumTypeList
        {
            get { return _enumTypeList; }
        }

        /// <summary>
        /// Data Type Template
        /// </summary>
        public SCL_Node DataTypeTemplateNode
        {
            get { return _dataTypeTemplate; }
        }


        /// <summary>
        /// LoadSCDFile
        /// </summary>
        /// <param name="sclFilePath">SCD File Path</param>
        /// <param name="errorMsg">Error Message</param>
        /// <returns></returns>
        public bool LoadSCLFile(string sclFilePath, ref string errorMsg)
        {
            // Reset before anything else: a count left over from an earlier load would make
            // LoadNode skip even the first IED of this file.
            _nIED = 0;

            // Error Handling
            if (!File.Exists(sclFilePath))
            {
                // Returns before anything is cleared, so a failed load leaves the previously
                // loaded content in place.
                string error = StringResManager.GetResourceString("Error_FileNotExist");

                errorMsg = string.Format(error, sclFilePath);
                return false;
            }

            // Get xml Document
            XmlDocument myDocument = new XmlDocument();

            try
            {
                myDocument.Load(sclFilePath);
            }
            catch (Exception myEx)
            {
                // Parse errors are reported with the exception message only; the path and the
                // lists still describe the previous file.
                errorMsg = myEx.Message;
                return false;
            }

            // The path is stored only once the document has parsed.
            this.SCLFilePath = sclFilePath;
            // DataTypeTemplateNode is not cleared here; LoadNode replaces it only when the file
            // has a DataTypeTemplates element.
            this.SCLFile.ClearAll();
            this.LogicalDeviceList.Clear();
            this.LNodeTypeList.Clear();
            this.DOTypeList.Clear();
            this.DATypeList.Clear();
            this.EnumTypeList.Clear();


            XmlNode nodeSCL = myDocument.DocumentElement;
            // LoadNode never writes errorMsg, so a successful load leaves it as the caller passed
            // it.
            LoadNode(this.SCLFile, nodeSCL, ref errorMsg);

            // Must follow the complete load: it walks the finished tree and reads the inst and
            // lnClass attributes that LoadNode has just set.
            SCLFile.SetReadonlyItems();

            // Data Type Template
            XmlNode nodeDataTypeTemplates = null;

            // Only direct children of the root are searched, and the first DataTypeTemplates
            // element wins.
            foreach (XmlNode node in nodeSCL.ChildNodes)
            {
                if (node.Name == "DataTypeTemplates")
                {
                    nodeDataTypeTemplates = node;
                    break;
                }
            }


            // without DataTypeTemplates the logical nodes have no type
            if (nodeDataTypeTemplates != null)
                LinkLnNodeType(nodeDataTypeTemplates);

            return true;

        }

        /// <summary>
        /// LoadNode
        /// </summary>
        /// <param name="theNode">XmlNode</param>
        /// <param name="errorMsg">errorMsg</param>
        private void LoadNode(SCL_Node theParentNode, XmlNode theNode, ref string errorMsg)
        {
            SCL_NodeType nodeType = SCL_Const.GetNodeType(theNode.Name);

            // check is new ied
            if (nodeType == SCL_NodeType.IED)
            {
                _nIED++;
            }




            SCL_Node theSCLNode = null;
            // if is LDevice
            if (nodeType == SCL_NodeType.LDevice)
            {
                SCL_LDevice newLDeviceNode = new SCL_LDevice();
                theParentNode.ChildNodeList.Add(newLDeviceNode);

                // Tag must be set before NodeType: the Tag setter re-derives NodeType and would
                // overwrite an earlier assignment.
                newLDeviceNode.Tag = theNode.Name;
                newLDeviceNode.Text = theNode.Value;
                newLDeviceNode.NodeType = nodeType;

                // The same instance goes into the tree and into LogicalDeviceList; LinkLnNodeType
                // later walks this list.
                this.LogicalDeviceList.Add(newLDeviceNode);

                theSCLNode = newLDeviceNode;

            }
            //Logical Node
            else if (nodeType == SCL_NodeType.LN || nodeType == SCL_NodeType.LN0)
            {
                SCL_LNode newLNode = new SCL_LNode();
                theParentNode.ChildNodeList.Add(newLNode);

                newLNode.Tag = theNode.Name;
                newLNode.Text = theNode.Value;
                newLNode.NodeType = nodeType;
                theSCLNode = newLNode;

            }
            // DO
            else if (nodeType == SCL_NodeType.DO || nodeType == SCL_NodeType.SDO)
            {
                SCL_DO newDO = new SCL_DO();
                theParentNode.ChildNodeList.Add(newDO);

                newDO.Tag = theNode.Name;
                newDO.Text = theNode.Value;
                newDO.NodeType = nodeType;
                theSCLNode = newDO;

            }
            // DA
            else if (nodeType == SCL_NodeType.DA || nodeType == SCL_NodeType.BDA)
            {
                SCL_DA newDA = new SCL_DA();
                theParentNode.ChildNodeList.Add(newDA);

                newDA.Tag = theNode.Name;
                newDA.Text = theNode.Value;
                newDA.NodeType = nodeType;
                theSCLNode = newDA;

            }
            // LNodeType
            else if (nodeType == SCL_NodeType.LNodeType)
            {
                theSCLNode = new SCL_Node();
                theParentNode.ChildNodeList.Add(theSCLNode);
                theSCLNode.Tag = theNode.Name;
                theSCLNode.Text = theNode.Value;
                theSCLNode.NodeType = nodeType;

                // The type lists follow document order and keep every entry, even with duplicate
                // ids, unlike GetDataTypeById which picks the last match.
                this.LNodeTypeList.Add(theSCLNode);
            }
            // DOType
            else if (nodeType == SCL_NodeType.DOType)
            {
                theSCLNode = new SCL_Node();
                theParentNode.ChildNodeList.Add(theSCLNode);
                theSCLNode.Tag = theNode.Name;
                theSCLNode.Text = theNode.Value;
                theSCLNode.NodeType = nodeType;

                this.DOTypeList.Add(theSCLNode);
            }
            // DAType
            else if (nodeType == SCL_NodeType.DAType)
            {
                theSCLNode = new SCL_Node();
                theParentNode.ChildNodeList.Add(theSCLNode);
                theSCLNode.Tag = theNode.Name;
                theSCLNode.Text = theNode.Value;
                theSCLNode.NodeType = nodeType;

                this.DATypeList.Add(theSCLNode);
            }
            // EnumType
            else if (nodeType == SCL_NodeType.EnumType)
            {
                theSCLNode = new SCL_Node();
                theParentNode.ChildNodeList.Add(theSCLNode);
                theSCLNode.Tag = theNode.Name;
                theSCLNode.Text = theNode.Value;
                theSCLNode.NodeType = nodeType;

                this.EnumTypeList.Add(theSCLNode);
            }
            else
            {
                theSCLNode = new SCL_Node();
                theParentNode.ChildNodeList.Add(theSCLNode);

                theSCLNode.Tag = theNode.Name;
                theSCLNode.Text = theNode.Value;
                theSCLNode.NodeType = nodeType;

                if (nodeType == SCL_NodeType.DataTypeTemplates)
                {
                    // If several DataTypeTemplates elements are loaded, the last one ends up as
                    // DataTypeTemplateNode.
                    this._dataTypeTemplate = theSCLNode;
                }
            }


            // load attributes
            XmlAttributeCollection nodeAttrs = theNode.Attributes;

            // Attributes is null for non-element nodes such as text and comments; those nodes
            // still get a child entry, just without attributes.
            if (nodeAttrs != null)
            {


                // Values from the file overwrite the defaults a subclass constructor seeded, e.g.
                // the "Default" inst of SCL_LDevice; other names are appended.
                foreach (XmlAttribute nodeAttr in nodeAttrs)
                    theSCLNode.SetAttributeValue(nodeAttr.Name, nodeAttr.Value, true);


                // check is LDevice Master
                if (theSCLNode.NodeType == SCL_NodeType.LDevice)
                {
                
                    
                    // If the file gives no inst, the seeded "Default" stays, so such an LDevice is
                    // never treated as Master.
                    string inst = theSCLNode.GetAttributeValue("inst");

                    if (inst == "Master")
                    {

                        // added : LDevice - paramRev = 0
                        if (theSCLNode.GetAttribute("paramRev") == null)
                        {
                            
                            theSCLNode.SetAttributeValue("paramRev", "0", true);
                        }
                    }
                }
            }

            // load child nodes
            if (theNode.ChildNodes != null)
            {
                foreach (XmlNode childNode in theNode.ChildNodes)
                {
                    //if private or other ied
                    if (childNode.Name == "Private" || (childNode.Name == "IED" && _nIED >= 1))
                        continue;

                    LoadNode(theSCLNode, childNode, ref errorMsg);
                }


            }

        }
                
        
        /// <summary>
        /// LinkLnNodeType
        /// </summary>
        /// <param name="nodeDataTypeTemplates">DataTypeTemplates</param>
        private void LinkLnNodeType(XmlNode nodeDataTypeTemplates)
        {
            // The cast holds because LoadNode adds only SCL_LDevice instances to this list.
            foreach (SCL_LDevice LDevice in this.LogicalDeviceList)
            {
                // Only LN and LN0 nodes that are direct children of an LDevice get a type; other
                // children are passed over.
                foreach (SCL_Node node in LDevice.ChildNodeList)
                {
                    SCL_LNode lNode = node as SCL_LNode;

                    if (lNode == null)
                        continue;

                    // Each lookup builds a fresh copy of the type, so two LNs with the same lnType
                    // get separate trees. With no lnType in the file, the seeded "Default" is
                    // looked up as the id.
                    lNode.DataType = this.GetDataTypeById(lNode.LnType, nodeDataTypeTemplates);

                    // No match leaves DataType null and the LN untyped.
                    if (lNode.DataType != null)
                        this.ResolveLNodeType(lNode.DataType, nodeDataTypeTemplates);
                }
            }
        }


        /// <summary>
        /// Recursively Resolve LNodeType
        /// </summary>
        /// <param name="parentNode">IDType</param>
        /// <param name="nodeDataTypeTemplates">DataTypeTemplates</param>
        private void ResolveLNodeType(SCL_Node parentNode, XmlNode nodeDataTypeTemplates)
        {
            // Resolved types hang off DataType only; nothing is added to the LN's own child list.
            foreach (SCL_Node nodeSub in parentNode.ChildNodeList)
            {
                string subType = nodeSub.GetAttributeValue("type");

                // A missing type attribute reads as empty, which ends the descent for that child.
                if (subType == string.Empty)
                    continue;

                nodeSub.DataType = this.GetDataTypeById(subType, nodeDataTypeTemplates);

                if (nodeSub.DataType != null)
                    this.ResolveLNodeType(nodeSub.DataType, nodeDataTypeTemplates);
            }
        }

        /// <summary>
        /// Get Data Type By Id
        /// </summary>
        /// <param name="nodeDataTypeTemplates">DataTypeTemplates</param>
        private SCL_Node GetDataTypeById(string typeID, XmlNode nodeDataTypeTemplates)
        {
            XmlNode foundNode = null;

            // Only direct children of DataTypeTemplates are searched, linearly, on every call.
            foreach (XmlNode node in nodeDataTypeTemplates.ChildNodes)
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    foreach (XmlAttribute attri in node.Attributes)
                    {
                        // No break: with duplicate ids, the last matching element wins.
                        if (attri.Name == "id" && attri.Value == typeID)
                            foundNode = node;
                    }
                }

            }

            if (foundNode == null)
                return null;

            // covert to SCL_Node
            SCL_Node typeNode = new SCL_Node();
            // Errors from LoadDataType are not passed on; this message is discarded.
            string errorMsg = string.Empty;
            // Every node of the copy, including text and comment nodes, becomes a plain SCL_Node;
            // no SCL_DO or SCL_DA instances are made here.
            this.LoadDataType(typeNode, foundNode, ref errorMsg);

            return typeNode;

        }

        /// <summary>
        /// Load Data Type
        /// </summary>
        /// <param name="theNode">XmlNode</param>
        private void LoadDataType(SCL_Node theSCLNode, XmlNode theNode, ref string errorMsg)
        {

            SCL_NodeType nodeType = SCL_Const.GetNodeType(theNode.Name);

            theSCLNode.Tag = theNode.Name;
            theSCLNode.Text = theNode.Value;
            theSCLNode.NodeType = nodeType;


            // load attributes
            XmlAttributeCollection nodeAttrs = theNode.Attributes;

            if (nodeAttrs != null)
            {
                foreach (XmlAttribute nodeAttr in nodeAttrs)
                    theSCLNode.SetAttributeValue(nodeAttr.Name, nodeAttr.Value, true);
            }

            // load child nodes
            if (theNode.ChildNodes != null)
            {
                // Unlike LoadNode, this copies Private elements too.
                foreach (XmlNode childNode in theNode.ChildNodes)
                {
                    SCL_Node newNode = new SCL_Node();
                    theSCLNode.ChildNodeList.Add(newNode);
                    LoadDataType(newNode, childNode, ref errorMsg);
                }

            }

        }


    }
}
