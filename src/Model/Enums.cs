/*
 * Declares SCL_NodeType, a list of node kinds, and UR_SETTING_TYPE, a list of setting value kinds.
 */
namespace SoldaNia.Model
{
    enum SCL_NodeType
    {
        SCL,
        Communication,
        SubNetwork,
        ConnectedAP,
        Private,
        IED,
        AccessPoint,
        LDevice,
        LN0,
        LN,
        DataTypeTemplates,
        LNodeType,
        DO,
        SDO,
        DOType,
        DA,
        DAType,
        BDA,
        ProtNs,
        EnumType,
        EnumVal,
        General
    }

    enum UR_SETTING_TYPE
    {
        /// <summary>
        /// Unknown is the first member, so it is the zero value and default of UR_SETTING_TYPE.
        /// </summary>
        Unknown,
        Text,
        Number,
        Flex,
        FlexInteger,
        Enum,
        LogicalDevice,
        LogicalNode
    }
}
