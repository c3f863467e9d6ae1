using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace SoldaNia.Model
{
    /// <summary>
    /// A UR device, read from and written back to its settings file
    /// </summary>
    class URDevice : modelBase
    {
        #region Fields
        XmlDocument _document = null;
        string _deviceName = string.Empty;
        string _deviceOrderCode = string.Empty;
        int _deviceVersion = 0;
        string _deviceALDAVOPath = string.Empty;
        string _deviceXMLFilePath = string.Empty;
        ObservableCollection<URSection> _settingSectionList = new ObservableCollection<URSection>();
        Dictionary<int, List<string>> _enumTypeList = new Dictionary<int, List<string>>();
        List<string> _publisherIEDList = new List<string>();
        List<byte[]> _sldImageList = new List<byte[]>();
        #endregion

        #region Properties
        public string DeviceName { get { return _deviceName; } }
        public string DeviceOrderCode { get { return _deviceOrderCode; } }
        public int DeviceVersion { get { return _deviceVersion; } }
        public string DeviceALDAVOPath { get { return _deviceALDAVOPath; } }

        /// <summary>
        /// The file the device was loaded from or last saved to
        /// </summary>
        public string DeviceXMLFilePath
        {
            get { return _deviceXMLFilePath; }
            set { _deviceXMLFilePath = value; OnPropertyChanged("DeviceXMLFilePath"); }
        }

        /// <summary>
        /// One item: the top "Settings" section
        /// </summary>
        public ObservableCollection<URSection> SettingSectionList { get { return _settingSectionList; } }

        /// <summary>
        /// Enum items by FormatIndex
        /// </summary>
        public Dictionary<int, List<string>> EnumTypeList { get { return _enumTypeList; } }

        /// <summary>
        /// File names of the publisher IEDs
        /// </summary>
        public List<string> PublisherIEDList { get { return _publisherIEDList; } }

        /// <summary>
        /// The Single Line Diagram pages as PNG images
        /// </summary>
        public List<byte[]> SLDImageList { get { return _sldImageList; } }

        /// <summary>
        /// Every section and screen of the device
        /// </summary>
        public IEnumerable<URSection> AllSections
        {
            get { return _settingSectionList.SelectMany(s => s.AllSections); }
        }

        public IEnumerable<URSetting> AllSettings
        {
            get { return _settingSectionList.SelectMany(s => s.AllSettings); }
        }
        #endregion

        #region Load and Save
        /// <summary>
        /// Loads the device from its settings file
        /// </summary>
        public bool LoadSettingsFromXMLFile(string filePath, ref string errorMsg)
        {
            if (!File.Exists(filePath))
            {
                errorMsg = string.Format(StringResManager.GetResourceString("Error_FileNotExist"), filePath);
                return false;
            }

            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(filePath);
                XmlElement root = document.DocumentElement;

                _document = document;
                _deviceName = root.GetAttribute(URConst.XMLNode_DeviceName);
                _deviceOrderCode = root.GetAttribute(URConst.XMLNode_DeviceOrderCode);
                int.TryParse(root.GetAttribute(URConst.XMLNode_DeviceVersion), out _deviceVersion);
                _deviceALDAVOPath = root.GetAttribute(URConst.XMLNode_DevicePath);
                DeviceXMLFilePath = filePath;

                foreach (XmlElement node in root.ChildNodes.OfType<XmlElement>())
                {
                    if (node.Name == URConst.XMLNode_TopSettingsSection)
                        _settingSectionList.Add(new URSection(node, string.Empty) { IsExpanded = true });
                    else if (node.Name == URConst.XMLNode_PublisherIEDs)
                        _publisherIEDList.AddRange(node.ChildNodes.OfType<XmlElement>().Select(ied => ied.GetAttribute(URConst.XMLNode_IED_FileName)));
                    else if (node.Name == URConst.XMLNode_EnumTypesSection)
                        LoadEnumTypes(node, _enumTypeList);
                    else if (node.Name == URConst.XMLNode_SingleLineDiagram)
                        _sldImageList.AddRange(node.ChildNodes.OfType<XmlElement>()
                            .Where(page => page.Name.StartsWith("ImagePage") && page.InnerText.Trim() != string.Empty)
                            .Select(page => Convert.FromBase64String(page.InnerText.Trim())));
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the enum items of an "EnumTypes" node to the lists
        /// </summary>
        public static void LoadEnumTypes(XmlElement node, Dictionary<int, List<string>> enumLists)
        {
            foreach (XmlElement enumType in node.ChildNodes.OfType<XmlElement>())
            {
                int formatIndex;
                if (!int.TryParse(enumType.GetAttribute(URConst.XMLNode_EnumType_FormatIndex), out formatIndex))
                    continue;

                AddEnumItems(enumLists, formatIndex, enumType.GetAttribute(URConst.XMLNode_EnumType_Items).Split(';'));
            }
        }

        /// <summary>
        /// Adds the items that the enum list of formatIndex does not hold yet
        /// </summary>
        public static void AddEnumItems(Dictionary<int, List<string>> enumLists, int formatIndex, IEnumerable<string> items)
        {
            if (!enumLists.ContainsKey(formatIndex))
                enumLists[formatIndex] = new List<string>();
            foreach (string item in items)
            {
                if (!enumLists[formatIndex].Contains(item))
                    enumLists[formatIndex].Add(item);
            }
        }

        /// <summary>
        /// Writes the loaded document back with the new values, every other node kept as it was.
        /// isMarkImported: the imported settings are written with their import marks
        /// </summary>
        public bool SaveSettingsToXMLFile(string filePath, ref string errorMsg, bool isMarkImported)
        {
            if (_document == null)
            {
                errorMsg = "No device settings file is loaded";
                return false;
            }

            UpdateImportStatus();
            foreach (URSection section in _settingSectionList)
                section.SaveToXmlNode(isMarkImported);

            try
            {
                _document.Save(filePath);
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }

            DeviceXMLFilePath = filePath;
            return true;
        }
        #endregion

        #region Methods
        public URSection FindSectionBasedOnSectionID(string sectionID)
        {
            return AllSections.FirstOrDefault(s => s.SectionID == sectionID);
        }

        public void UpdateImportStatus()
        {
            foreach (URSection section in _settingSectionList)
                section.UpdateImportStatus();
        }

        /// <summary>
        /// Checks every imported value against the device's enum lists and limits
        /// </summary>
        public void UpdateValidationStatus()
        {
            foreach (URSetting setting in AllSettings)
                setting.ValidateImportedValue(_enumTypeList);
        }

        public void UndoImport_ForSection(URSection section, ref uint numberOfSettingsUnImported)
        {
            section.RestoreAllSettings(ref numberOfSettingsUnImported);
        }

        public void UndoImport_AllSettings(ref uint numberOfSettingsUnImported)
        {
            foreach (URSection section in _settingSectionList)
                section.RestoreAllSettings(ref numberOfSettingsUnImported);
        }

        /// <summary>
        /// Restores a logical device setting and every imported logical node setting that names its imported name
        /// </summary>
        public void UndoImport_LogicalDeviceInAllLogicaldevicesScreen(URSection screen, URSetting logicalDeviceSetting)
        {
            string importedName = logicalDeviceSetting.Value;
            logicalDeviceSetting.RestoreValue();

            foreach (URSetting setting in AllSettings)
            {
                if (setting.SettingType == UR_SETTING_TYPE.LogicalNode && setting.IsImported && setting.Value == importedName)
                    setting.RestoreValue();
            }
        }
        #endregion
    }
}
