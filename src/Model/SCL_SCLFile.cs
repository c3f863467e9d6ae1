/*
 * Loads an SCL XML file into model trees. LoadSCLFile checks and parses the file, resets its
 * state, finds the first IED element depth-first and collects the LDevice elements beneath it,
 * with their LN and LN0 children, into LogicalDeviceList. If the root has a DataTypeTemplates
 * child, it links each logical node to a type tree built from the template whose id matches its
 * lnType and resolves nested type references recursively. It also mirrors the whole template
 * subtree into a new node exposed as DataTypeTemplateNode. Every type lookup rescans the template
 * XML and builds fresh nodes.
 */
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
    class SCL_SCLFile : modelBase
    {
        //------------------
        // Private Storage 
        //------------------
        string _sclFilePath = string.Empty;
        /// <summary>
        /// Cleared at the start of each successful parse.
        /// </summary>
        SCL_Node _sclFile = new SCL_Node();
        ObservableCollection<SCL_Node> _logicalDeviceList = new ObservableCollection<SCL_Node>();
        /// <summary>
        /// Replaced, not cleared, at the end of each successful load.
        /// </summary>
        SCL_Node _dataTypeTemplate = new SCL_Node();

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
            // Error Handling
            if (!File.Exists(sclFilePath))
            {
                // The resource string is used as a format pattern with the file path as its
                // argument.
                string error = StringResManager.GetResourceString("Error_FileNotExist");

                errorMsg = string.Format(error, sclFilePath);
                return false;
            }

            // Get xml Document
            XmlDocument myDocument = new XmlDocument();

            // A parse failure returns the exception message before any state is reset, so the
            // previous load's data stays in place.
            try
            {
                myDocument.Load(sclFilePath);
            }
            catch (Exception myEx)
            {
                errorMsg = myEx.Message;
                return false;
            }

            // State is reset only after the XML has parsed successfully.
            this.SCLFilePath = sclFilePath;
            this.SCLFile.ClearAll();
            this.LogicalDeviceList.Clear();

            // SCL Document
            XmlNode nodeSCL = myDocument.DocumentElement;

            // IED Node
            XmlNode nodeIED = GetTargetIEDNode(nodeSCL);

            // add logical device
            this.LoadLogicalDevices(nodeIED, ref errorMsg);


            // Data Type Temmplate
            XmlNode nodeDataTypeTemplates = null;

            // Only direct children of the root are searched, and the first DataTypeTemplates
            // element is used.
            foreach (XmlNode node in nodeSCL.ChildNodes)
            {
                if (node.Name == "DataTypeTemplates")
                {
                    nodeDataTypeTemplates = node;
                    break;
                }
            }


            // Full
            SCL_Node nodeDataTypeTemplatesNode = new SCL_Node();
            // Created even when the file has no templates, so DataTypeTemplateNode is then an
            // empty DataTypeTemplates node rather than the previous one.
            nodeDataTypeTemplatesNode.NodeType = SCL_NodeType.DataTypeTemplates;

            // Data Type (none without DataTypeTemplates)
            if (nodeDataTypeTemplates != null)
            {
                // This must run after the logical devices are loaded, because it walks
                // LogicalDeviceList.
                this.LoadDataTypeForLogicalDevice(nodeDataTypeTemplates);
                // The DataTypeTemplates element itself becomes the single child of this node, with
                // the type definitions below it.
                this.LoadDataTypeTemplatesNode(nodeDataTypeTemplatesNode, nodeDataTypeTemplates, ref errorMsg);
            }


            // Assigned to the field directly, so no change notification is raised for
            // DataTypeTemplateNode.
            this._dataTypeTemplate = nodeDataTypeTemplatesNode;


            return true;

        }

        /// <summary>
        /// GetTargetIEDNode
        /// </summary>
        /// <param name="theNode">XmlNode</param>
        /// <returns>Target IED Node</returns>
        private XmlNode GetTargetIEDNode(XmlNode theNode)
        {
            // Depth-first, pre-order search that returns the first element named "IED" in document
            // order.
            if (theNode.ChildNodes != null)
            {
                foreach (XmlNode childNode in theNode.ChildNodes)
                {
                    // find first ied node
                    if (childNode.Name == "IED")
                        return childNode;

                    XmlNode nodeIED = GetTargetIEDNode(childNode);
                    if (nodeIED != null)
                        return nodeIED;

                }
            }

            return null;

        }


        /// <summary>
        /// LoadNode
        /// </summary>
        /// <param name="theNode">XmlNode</param>
        /// <param name="errorMsg">errorMsg</param>
        private void LoadLogicalDevices(XmlNode theNode, ref string errorMsg)
        {

            // Each XML node is classified by its name; only LDevice elements produce model nodes
            // here.
            SCL_NodeType nodeType = SCL_Const.GetNodeType(theNode.Name);

            // if is LDevice
            if (nodeType == SCL_NodeType.LDevice)
            {
                SCL_LDevice newLDeviceNode = new SCL_LDevice();

                newLDeviceNode.Tag = theNode.Name;
                newLDeviceNode.NodeType = nodeType;
                this.LogicalDeviceList.Add(newLDeviceNode);

                // attr
                XmlAttributeCollection nodeAttrs = theNode.Attributes;

                if (nodeAttrs != null)
                {
                    foreach (XmlAttribute nodeAttr in nodeAttrs)
                        newLDeviceNode.SetAttributeValue(nodeAttr.Name, nodeAttr.Value, true);

                    string inst = newLDeviceNode.GetAttributeValue("inst");

                    // A Master logical device without paramRev gets paramRev "0"; an existing
                    // value is kept.
                    if (inst == "Master")
                    {

                        // added : LDevice - paramRev = 0
                        if (newLDeviceNode.GetAttribute("paramRev") == null)
                        {

                            newLDeviceNode.SetAttributeValue("paramRev", "0", true);

                        }
                    }
                }

                // load logical node for logical device
                LoadLogicalNodeForLogicalDevice(newLDeviceNode, theNode, ref errorMsg);

            }

            // no more logical device
            if (nodeType == SCL_NodeType.LDevice)
                return;

            // load child nodes
            if (theNode.ChildNodes != null)
            {

                // check each child node
                foreach (XmlNode childNode in theNode.ChildNodes)
                {
                    // Recursion happens only below non-LDevice nodes, so LDevice elements nested
                    // inside another LDevice are not collected.
                    LoadLogicalDevices(childNode, ref errorMsg);
                }


            }

        }

        /// <summary>
        /// Load Logical Node For Logical Device
        /// </summary>
        /// <param name="lDevice">指定LDevice</param>
        /// <param name="theLDeviceNode">theLDevice节点文件</param>
        /// <param name="errorMsg">errorMsg</param>
        private void LoadLogicalNodeForLogicalDevice(SCL_LDevice lDevice, XmlNode theLDeviceNode, ref string errorMsg)
        {

            // load child nodes
            foreach (XmlNode childNode in theLDeviceNode.ChildNodes)
            {
                // Only direct children of the LDevice element that map to LN or LN0 become logical
                // nodes; other children are skipped.
                SCL_NodeType nodeType = SCL_Const.GetNodeType(childNode.Name);

                // only load logical node 
                if (nodeType != SCL_NodeType.LN && nodeType != SCL_NodeType.LN0)
                    continue;

                // The seeded defaults of SCL_LNode are overwritten by matching XML attributes, and
                // unknown attributes are appended.
                SCL_LNode lNode = new SCL_LNode();

                lNode.Tag = childNode.Name;
                lNode.NodeType = nodeType;

                // add to Logical Device
                lDevice.ChildNodeList.Add(lNode);


                // load attrs
                XmlAttributeCollection nodeAttrs = childNode.Attributes;

                if (nodeAttrs != null)
                {
                    foreach (XmlAttribute nodeAttr in nodeAttrs)
                        lNode.SetAttributeValue(nodeAttr.Name, nodeAttr.Value, true);
                }


            }

        }



        /// <summary>
        /// Load Data Type for Logical Device
        /// </summary>
        /// <param name="nodeDataTypeTemplates">DataTypeTemplates</param>
        private void LoadDataTypeForLogicalDevice(XmlNode nodeDataTypeTemplates)
        {
            // Every entry is an SCL_LDevice, because LoadLogicalDevices adds only those.
            foreach (SCL_LDevice LDevice in this.LogicalDeviceList)
            {
                foreach (SCL_Node node in LDevice.ChildNodeList)
                {
                    // Every child here is an SCL_LNode, since LoadLogicalNodeForLogicalDevice adds
                    // only those.
                    SCL_LNode lNode = node as SCL_LNode;

                    // If no template has an id equal to LnType, DataType is null and the node gets
                    // no type children.
                    lNode.DataType = this.GetDataTypeById(lNode.LnType, nodeDataTypeTemplates);

                    if (lNode.DataType == null)
                        continue;

                    // add type to node
                    foreach (SCL_Node typeNode in lNode.DataType.ChildNodeList)
                        node.ChildNodeList.Add(typeNode);

                    // The LN received the same child instances as its type node, so resolving the
                    // type node's children also expands them under the LN.
                    this.ResolveDataType(lNode.DataType, nodeDataTypeTemplates);

                }
            }
        }


        /// <summary>
        /// Recursively Resolve LN Type
        /// </summary>
        /// <param name="parentNode">IDType</param>
        /// <param name="nodeDataTypeTemplates">DataTypeTemplates</param>
        private void ResolveDataType(SCL_Node parentNode, XmlNode nodeDataTypeTemplates)
        {
            // Only children carrying a non-empty "type" attribute are resolved.
            foreach (SCL_Node nodeSub in parentNode.ChildNodeList)
            {
                string subType = nodeSub.GetAttributeValue("type");

                if (subType == string.Empty)
                    continue;

                // Each reference builds a new type tree, so two children with the same type get
                // separate copies.
                nodeSub.DataType = this.GetDataTypeById(subType, nodeDataTypeTemplates);

                if (nodeSub.DataType != null)
                {
                    foreach (SCL_Node typeNode in nodeSub.DataType.ChildNodeList)
                    {
                        // Only SDO children and DA or BDA children with bType "Struct" are
                        // attached; for a DOType holding DA stVal (bType BOOLEAN) and SDO "sub",
                        // only "sub" is attached.
                        if (typeNode.NodeType == SCL_NodeType.SDO)
                            nodeSub.ChildNodeList.Add(typeNode);
                        else if((typeNode.NodeType == SCL_NodeType.DA || typeNode.NodeType == SCL_NodeType.BDA)
                            && typeNode.GetAttributeValue("bType") == "Struct" )
                        {
                            nodeSub.ChildNodeList.Add(typeNode);
                        }
                    }
                    
                    // Recursion runs on the type node, whose attached children are the same
                    // instances now under nodeSub, so their own types are expanded there too.
                    this.ResolveDataType(nodeSub.DataType, nodeDataTypeTemplates);
                }
            
            }
        }

        /// <summary>
        /// Get Data Type By Id
        /// </summary>
        /// <param name="nodeDataTypeTemplates">DataTypeTemplates</param>
        private SCL_Node GetDataTypeById(string typeID, XmlNode nodeDataTypeTemplates)
        {
            // The loop does not stop at a match, so if two templates share an id the later one is
            // used.
            XmlNode foundNode = null;

            foreach (XmlNode node in nodeDataTypeTemplates.ChildNodes)
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    foreach (XmlAttribute attri in node.Attributes)
                    {
                        if (attri.Name == "id" && attri.Value == typeID)
                            foundNode = node;
                    }
                }

            }

            if (foundNode == null)
                return null;

            // covert to SCL_Node
            SCL_NodeType nodeType = SCL_Const.GetNodeType(foundNode.Name);
            SCL_Node typeNode = null;

            // The concrete class is chosen from the template element's tag: DO and SDO map to
            // SCL_DO, DA and BDA to SCL_DA, and everything else to SCL_Node.
            if (nodeType == SCL_NodeType.DO || nodeType == SCL_NodeType.SDO)
            {
                typeNode = new SCL_DO();
            }
            else if (nodeType == SCL_NodeType.DA || nodeType == SCL_NodeType.BDA)
            {
                typeNode = new SCL_DA();
            }
            else
            {
                typeNode = new SCL_Node();
            }
            

            // Any message the loader produces is discarded here.
            string errorMsg = string.Empty;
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
            // Text is written through the property setter, so it only takes effect on nodes that
            // are not required.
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
                // Every XML child, including non-element nodes such as comments, becomes a model
                // node tagged with its XmlNode.Name (for example "#comment").
                foreach (XmlNode childNode in theNode.ChildNodes)
                {

                    SCL_NodeType childNodeType = SCL_Const.GetNodeType(childNode.Name);
                    SCL_Node newNode = null;

                    if (childNodeType == SCL_NodeType.DO || childNodeType == SCL_NodeType.SDO)
                    {
                        newNode = new SCL_DO();
                    }
                    else if (childNodeType == SCL_NodeType.DA || childNodeType == SCL_NodeType.BDA)
                    {
                        newNode = new SCL_DA();
                    }
                    else
                    {
                        newNode = new SCL_Node();
                    }


                    // The child is attached before it is loaded, so model order follows document
                    // order.
                    theSCLNode.ChildNodeList.Add(newNode);
                    LoadDataType(newNode, childNode, ref errorMsg);
                }

            }

        }


        /// <summary>
        /// LoadDataTypeTemplatesNode
        /// </summary>
        /// <param name="theParentNode">Parent Node</param>
        /// <param name="theNode">XmlNode</param>
        /// <param name="errorMsg">errorMsg</param>
        private void LoadDataTypeTemplatesNode(SCL_Node theParentNode, XmlNode theNode, ref string errorMsg)
        {

            // Mirrors the XML as plain SCL_Node objects, without the DO/DA classes or type
            // resolution.
            SCL_NodeType nodeType = SCL_Const.GetNodeType(theNode.Name);

            SCL_Node theSCLNode = new SCL_Node();
            theParentNode.ChildNodeList.Add(theSCLNode);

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
                foreach (XmlNode childNode in theNode.ChildNodes)
                    LoadDataTypeTemplatesNode(theSCLNode, childNode, ref errorMsg);
            }

        }


    }
}
