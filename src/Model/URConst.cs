using System;
using System.Linq;

namespace SoldaNia.Model
{
    /// <summary>
    /// Holds XML node and attribute names plus version-dependent limits. Values written into XML
    /// files must keep their strings so existing files still read.
    /// </summary>
    static class URConst
    {
        // DEVICE & INFORMATION

        public const string XMLNode_URDevice = "URDevice";

        // Device version; apparently always the same as ALDAVO version.
        public const string XMLNode_DeviceVersion = "version"; 
        public const string XMLNode_DeviceOrderCode = "orderCode";
        public const string XMLNode_DeviceName = "deviceName";
        public const string XMLNode_DevicePath = "devicePath";

        public const string XMLNode_ALDAVOVersion = "URSetupVersion";
        public const string XMLNode_TimeCreated = "TimeCreated";

        public const string XMLNode_ProcessBusModule = "ProcessBusModule";
        public const string XMLNode_PBM_Feeders = "PBMFeeders";

        // SCREENS AND SETTINGS

        public const string XMLNode_TopSettingsSection = "Settings";

        public const string XMLNode_SectionNodeName = "Section";

        public const string XMLNode_ScreenNodeName = "Screen";
        public const string XMLNode_ScreenName = "screenName";
        public const string XMLNode_ScreenEnglishName = "screenEnglishName";

        // A boolean attribute that identifies the FlexLogic Editor screen.
        public const string XMLNode_IsFlexlogicEditorScreen = "IsFlexlogicEditor";

        public const string XMLNode_IsAllLogicalDevicesScreen = "IsLogicalDevicesScreen";

        // A boolean attribute which is "true" when there are imported settings in this screen. [1.8.3]
        public const string XMLNode_HasImportedSettings = "HasImportedSettings";

        // FLEXLOGIC EDITOR SCREEN FROM ORIGINAL SETTINGS
        // NOTE XMLNode_ScreenName is recognized to be equal to FLEOriginal

        // Screen nodes for finding a FlexLogic screen with original settings can have this attribute added: "IsFlexlogicEditorOriginal"
        // which can have two values:
        //		"true"		a FlexLogic screen that has the original settings
        //		"no"		all other screens
        public const string XMLNode_IsFlexlogicEditorScreenOriginal = "IsFlexlogicEditorOriginal";
        // Connstant for Screen "ScreenName" value for FlexLogic Editor screen containing original settings imported from the file, 
        // under "Import File ... / Discrepancy".
        public const string XMLNode_ScreenName_FLEOriginal = "FLEOriginal";

        // SETTING

        public const string XMLNode_SettingNodeName = "Setting";

        // For screens:
        public const string XMLNode_Setting_ScreenName = "screenName";
        /// <summary>
        /// These hold the same strings as the Screen node's "screenName" and "screenEnglishName",
        /// so Setting and Screen nodes use the same attribute names.
        /// </summary>
        public const string XMLNode_Setting_ScreenNameEng = "screenEnglishName";
        public const string XMLNode_Setting_labelID = "labelID";
        public const string XMLNode_Setting_group = "group";
        public const string XMLNode_Setting_module = "module";
        public const string XMLNode_Setting_item = "item";
        public const string XMLNode_Setting_bit = "bit";
        public const string XMLNode_Setting_value = "value";

        // Type of the setting - Text, Number, Flex, Enum, Logical Device, Logical Node, or Unknown. May not exist for older XML versions.
        public const string XMLNode_Setting_Type = "SettingType";
        // IMPORTANT: don't change these constants: they are written into XML files
        public const string XMLNode_Setting_Type_Text = "Text";
        public const string XMLNode_Setting_Type_Number = "Number";
        public const string XMLNode_Setting_Type_Flex = "Flex";
        public const string XMLNode_Setting_Type_FlexInteger = "FlexInteger";
        public const string XMLNode_Setting_Type_Enum = "Enum";
        public const string XMLNode_Setting_Type_LogicalDevice = "LogicalDevice";
        public const string XMLNode_Setting_Type_LogicalNode = "LogicalNode";
        public const string XMLNode_Setting_Type_Unknown = "Unknown";

        // Type-specific setting attributes.
        // URTC 51836 For a FlexLink, do not overwrite the flex value: when exporting and importing
        // the settings, the line number should stay the same.
        public const string XMLNode_Setting_FlexValue = "FlexValue";
        public const string XMLNode_Setting_EnumValue = "EnumValue";
        public const string XMLNode_Setting_EnumFormatIndex = "EnumFormatIndex";
        public const string XMLNode_Setting_MinValue = "MinValue";
        public const string XMLNode_Setting_MaxValue = "MaxValue";
        public const string XMLNode_Setting_Unit = "Unit";

        // True if value was imported from an edited settings file.
        public const string XMLNode_Setting_IsImported = "IsImported";
        // True if the setting was imported AND the settings file value is valid for this settings definition instance.
        public const string XMLNode_Setting_IsImportedValueValid = "IsImportedValueValid";
        public const string XMLNode_Setting_OriginalValue = "OriginalValue";
        public const string XMLNode_Setting_OriginalFlexValue = "OriginalFlexValue";
        public const string XMLNode_Setting_OriginalEnumValue = "OriginalEnumValue";

        public const string XMLNode_Setting_IsReadonly = "IsReadonly";

        // For LogicalDevices only.
        public const string XMLNode_Setting_LD_FunctionalName = "LDFunctionalName";
        public const string XMLNode_Setting_LD_ConfRef = "LDConfRev";
        public const string XMLNode_Setting_LD_ParamRev = "LDParamRev";
        public const string XMLNode_Setting_OriginalLogicalDevice = "OriginalLogicalDevice";
        public const string XMLNode_Setting_IsLogicalNodeMovable = "IsLogicalNodeMovable";

        // For LogicalNodes only.
        public const string XMLNode_Setting_IsLNodeIncluded = "IsLNodeIncluded";

        // For Logical Devices: Screen IDs
        public const string LogicalDevicesSection_ID_790 = "SettingsIEC 61850Logical Devices";
        /// <summary>
        /// Screen IDs are the menu path segments joined with no separator, e.g. "Settings" + "IEC
        /// 61850" + "Edit Data Model", so they must match the joined path exactly.
        /// </summary>
        public const string LogicalDevicesSection_ID_800 = "SettingsIEC 61850Edit Data Model";

        // For Communications/Network: Screen IDs [V.5.59]
        public const string NetworkScreen_1_ID = "SettingsProduct SetupCommunicationsNetworkNetwork Port 1";
        /// <summary>
        /// Port IDs share one joined path and differ only in the trailing port number.
        /// </summary>
        public const string NetworkScreen_2_ID = "SettingsProduct SetupCommunicationsNetworkNetwork Port 2";
        public const string NetworkScreen_3_ID = "SettingsProduct SetupCommunicationsNetworkNetwork Port 3"; // an option to use when the LAN1 or LAN2 optional network cards are installed on port 2.

        public const string ScreenName_AllLogicalDevices = "All Logical Devices";
        public const string ScreenName_AllLogicalNodes = "All Logical Nodes";

        // For Process Bus Module logical device screen [V.5.59]
        public const string ScreenName_PBMLogicalDevice = "PBus";
        // For Single Line Diagram Editor screen [V.7.99]
        public const string ScreenName_SingleLineDiagram = "Single Line Diagram Editor";
        // For Server Configuration screen [V.8.10]
        public const string ScreenName_ServerConfiguration = "Server Configuration";

        // For single Logical Nodes. [V.5.63]
        public const string XMLNode_Setting_LNPrefix = "LNPrefix";
        public const string XMLNode_Setting_LNInstID = "LNInst";
        public const string XMLNode_Setting_LNClassID = "LNClass";
        public const string XMLNode_Setting_OriginalLNPrefix = "OriginalLNPrefix"; // For change search
        public const string XMLNode_Setting_OriginalLNInst = "OriginalLNInst";

        // SINGLE LINE DIAGRAM [V.7.99]
        public const string XMLNode_SingleLineDiagram = "SingleLineDiagram";
        // This node contains entire diagram model, serialized into XML text.
        public const string XMLNode_SingleLineDiagram_SettingData = "SettingData";
        // These nodes contain images in Base64 format.
        public const string XMLNode_SingleLineDiagram_Image1 = "ImagePage1";
        /// <summary>
        /// Only five image page nodes are named, one per page, each holding that page's image as
        /// Base64.
        /// </summary>
        public const string XMLNode_SingleLineDiagram_Image2 = "ImagePage2";
        public const string XMLNode_SingleLineDiagram_Image3 = "ImagePage3";
        public const string XMLNode_SingleLineDiagram_Image4 = "ImagePage4";
        public const string XMLNode_SingleLineDiagram_Image5 = "ImagePage5";

        // PUBLISHING IEDs [V.5.63]

        public const string XMLNode_PublisherIEDs = "PublisherIED";
        // "PublisherIED" contains multiple "IED" nodes. Each contains the node with extracted IED file name.
        public const string XMLNode_IED = "IED"; // node
        public const string XMLNode_IED_FileName = "FileName"; // property

        // IMPORTANT: NEW XML SECTIONS GO BUT THE END OF DOCUMENT
        // Can not add a new section before "PublisherIED", as it's the former last section.
        // Must either add after "PublisherIED", or before everything sections existing up to this (V.5.63) version.
        // This is because during version conversion, sections are looked up sequentially.

        // ENUM TYPES [V.5.63]
        public const string XMLNode_EnumTypesSection = "EnumTypes";
        /// <summary>
        /// This section comes after "PublisherIED", as the ordering rule above requires for
        /// sections added since then.
        /// </summary>
        public const string XMLNode_EnumType = "EnumType";
        public const string XMLNode_EnumType_FormatIndex = "FormatIndex";
        public const string XMLNode_EnumType_Items = "Items";

        public const int SLD_IMAGE_WIDTH_810 = 800;
        public const int SLD_IMAGE_HEIGHT_810 = 410;

        //
        // FLEXLOGIC - constants used by FlexSettingItemEnum class.
        //

        // This is the end of operator list value (terminator value which ends the list).
        public const uint FLEXLOGIC_END_OF_LIST = 0x200000;

        //
        // SETTINGS
        //

        public static int GetMaxNumberOfVO(int URVersion)
        {
            // Limits step up at inclusive bounds: 460 gives 64, 461 and 780 give 96, 781 and above
            // give 128.
            if (URVersion <= 460) return 64;
            else if (URVersion <= 780) return 96;
            else return 128;
        }

        public static string GetLogicalDevicesSectionID(int versionNumber)
        {
            // Versions are compared as integers, so 799 still gets the 7.90 screen ID and 800 gets
            // the 8.00 one.
            if (versionNumber < 800) return LogicalDevicesSection_ID_790; // V.7.90 and older
            else return LogicalDevicesSection_ID_800; // V.8.00 and newer
        }

        /// <summary>
        /// A uint so the limit compares directly against unsigned lengths.
        /// </summary>
        public const uint MaxIEDNameLogicalDeviceNameLength = 64;   // defined in IEC 61850-6-ed 2.0, 6.2, section 8.4

        // PBM GOOSE SETTINGS [V.5.59]

        public static int GetMaxNumberOfLogicalDevices(int versionNumber)
        {
            // The argument is never read; every version gets 16 logical devices.
            return 16; // For all client versions. Ignore device versions as of V.8.40
        }
    }
}
