/*
 * Reads and writes the logical device layout as comma-separated text: one line per logical node,
 * plus one bare line for each device that has no nodes. Load adds SCL_LDevice and SCL_LNode
 * objects to a caller's list, and Save walks the same kind of list to write lines in the format
 * Load reads.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;

namespace SoldaNia.Model
{
    /// <summary>
    /// Class for handling specific SCL structure for Device Configuration
    /// </summary>
    class SCL_DeviceSCLStructure : modelBase
    {
        /// <summary>
        /// Load Logical Device Structure from specific text file
        /// </summary>
        /// <param name="filePathName"></param>
        /// <param name="LogicalDevicesList"></param>
        /// <returns></returns>
        public static bool Load(string filePathName, ObservableCollection<SCL_Node> LogicalDevicesList)
        {
            // A missing file is the only case that returns false; other I/O errors are not caught
            // and surface as exceptions.
            if (!File.Exists(filePathName))
                return false;

            string textLine;
            using (StreamReader readerFile = new StreamReader(filePathName))
            {
                while ((textLine = readerFile.ReadLine()) != null)
                {
                    // Split line
                    string[] splitLine = textLine.Split(',');

                    // ldInst,prefix,lnClass,inst,lnType; a device without nodes: its inst alone
                    SCL_LDevice lDevice = LogicalDevicesList.OfType<SCL_LDevice>().LastOrDefault(ld => ld.Inst == splitLine[0]);
                    // Nodes are grouped under the last device with that inst already in the list.
                    // This includes devices present before Load, because the list is not cleared.
                    // An empty line yields a device whose inst is an empty string.
                    if (lDevice == null)
                    {
                        lDevice = new SCL_LDevice();
                        lDevice.Tag = SCL_Const.NodeType_LDevice;
                        lDevice.Inst = splitLine[0];
                        LogicalDevicesList.Add(lDevice);
                    }

                    // Lines with fewer than five fields only ensure the device exists, and fields
                    // after the fifth are ignored. For "LD0,,LLN0,,LN0Type", the node gets the LN0
                    // tag, an empty prefix and inst, and the lnType "LN0Type".
                    if (splitLine.Length < 5)
                        continue;

                    SCL_LNode lNode = new SCL_LNode();
                    lNode.Tag = splitLine[2] == "LLN0" ? SCL_Const.NodeType_LN0 : SCL_Const.NodeType_LN;
                    lNode.Prefix = splitLine[1];
                    lNode.LnClass = splitLine[2];
                    lNode.Inst = splitLine[3];
                    lNode.LnType = splitLine[4];
                    lDevice.ChildNodeList.Add(lNode);
                }
            }
            
            return true;
        }

        /// <summary>
        /// Save Structure to file
        /// </summary>
        /// <param name="LogicalDeviceList"></param>
        /// <returns></returns>
        public static bool Save(string filePathName, ObservableCollection<SCL_Node> LogicalDeviceList)
        {
            using (StreamWriter writerFile = new StreamWriter(filePathName))
            {
                foreach (SCL_LDevice lDevice in LogicalDeviceList.OfType<SCL_LDevice>())
                {
                    // A device with nodes writes no bare line; its inst appears at the start of
                    // each node line instead.
                    if (lDevice.ChildNodeList.Count == 0)
                        writerFile.WriteLine(lDevice.Inst);

                    foreach (SCL_LNode lNode in lDevice.ChildNodeList.OfType<SCL_LNode>())
                        writerFile.WriteLine(string.Join(",", lDevice.Inst, lNode.Prefix, lNode.LnClass, lNode.Inst, lNode.LnType));
                }
            }

            return true;
        }
    }
}
