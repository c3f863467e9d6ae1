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
            if (!File.Exists(filePathName))
                return false;

            string textLine;
            using (StreamReader readerFile = new StreamReader(filePathName))
            {
                while ((textLine = readerFile.ReadLine()) != null)
                {
                    // Split line
                    string[] splitLine = textLine.Split(',');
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

            return true;
        }
    }
}
