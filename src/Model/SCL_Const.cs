/*
 * Holds the string constants used when reading and writing SCL content: XML element tags,
 * functional-constraint codes, basic attribute types, common data class codes and LDevice
 * attribute names. GetNodeType is the only logic here. It maps an element tag to an SCL_NodeType
 * value, and SCL_DataTypeNode calls it whenever its Tag is set, so the node-type classification of
 * every such node depends on the tag strings in this class. SCL_DeviceSCLStructure uses the
 * LDevice, LN0 and LN tags when it builds nodes from a text file.
 */
using System;
using System.Windows;

namespace SoldaNia.Model
{
    /// <summary>
    /// Lớp chứa các thông tin hỗ trợ phân tích, xử lý file SCL
    /// </summary>
    static class SCL_Const
    {
        /// <summary>
        /// Các node tag được sử dụng
        /// </summary>
        public const string NodeType_SCL = "SCL";
        /// <summary>
        /// Each tag value is also a case label in GetNodeType, so the tag values must stay distinct
        /// compile-time constants; two equal values would be a duplicate case label and would fail
        /// to compile.
        /// </summary>
        public const string NodeType_Communication = "Communication";
        public const string NodeType_SubNetwork = "SubNetwork";
        public const string NodeType_ConnectedAP = "ConnectedAP";
        public const string NodeType_Private = "Private";
        public const string NodeType_IED = "IED";
        public const string NodeType_AccessPoint = "AccessPoint";
        public const string NodeType_LDevice = "LDevice";
        public const string NodeType_LN0 = "LN0";
        public const string NodeType_LN = "LN";
        public const string NodeType_DataTypeTemplates = "DataTypeTemplates";
        public const string NodeType_LNodeType = "LNodeType";
        public const string NodeType_DOType = "DOType";
        public const string NodeType_DO = "DO";
        public const string NodeType_SDO = "SDO";
        public const string NodeType_DAType = "DAType";
        public const string NodeType_DA = "DA";
        public const string NodeType_BDA = "BDA";
        public const string NodeType_EnumType = "EnumType";
        public const string NodeType_EnumVal = "EnumVal";

        /// <summary>
        /// Các FC được sử dụng
        /// </summary>
        public const string FC_ST = "ST";
        /// <summary>
        /// Nothing in this class reads these codes; they are plain strings with no link to the
        /// switch in GetNodeType.
        /// </summary>
        public const string FC_MX = "MX";
        public const string FC_SP = "SP";
        public const string FC_DC = "DC";
        public const string FC_EX = "EX";
        public const string FC_CF = "CF";
        public const string FC_CO = "CO";

        /// <summary>
        /// Các kiểu dữ liệu bType cơ bản
        /// </summary>
        public const string BTYPE_VisString255 = "VisString255";
        /// <summary>
        /// Values keep their mixed casing exactly (BOOLEAN beside Dbpos), because == on C# strings
        /// is ordinal and case-sensitive, so changing the case of one breaks any such comparison
        /// with text in the current spelling.
        /// </summary>
        public const string BTYPE_BOOLEAN = "BOOLEAN";
        public const string BTYPE_Struct = "Struct";
        public const string BTYPE_Enum = "Enum";
        public const string BTYPE_Dbpos = "Dbpos";
        public const string BTYPE_Quality = "Quality";
        public const string BTYPE_Timestamp = "Timestamp";
        public const string BTYPE_INT8U = "INT8U";
        public const string BTYPE_INT32 = "INT32";
        public const string BTYPE_INT32U = "INT32U";
        public const string BTYPE_FLOAT32 = "FLOAT32";
        public const string BTYPE_INT64 = "INT64";
        public const string BTYPE_Check = "Check";

        /// <summary>
        /// Các CDC kiểu dữ liệu
        /// </summary>
        public const string CDC_ENC = "ENC";
        /// <summary>
        /// Every code here is distinct; like the FC and bType groups, these are not used by
        /// GetNodeType, which handles only the element tags.
        /// </summary>
        public const string CDC_ENS = "ENS";
        public const string CDC_LPL = "LPL";
        public const string CDC_SPS = "SPS";
        public const string CDC_MV = "MV";
        public const string CDC_SAV = "SAV";
        public const string CDC_SPG = "SPG";
        public const string CDC_ORG = "ORG";
        public const string CDC_SPC = "SPC";
        public const string CDC_DPL = "DPL";
        public const string CDC_INS = "INS";
        public const string CDC_VSG = "VSG";
        public const string CDC_ENG = "ENG";
        public const string CDC_ING = "ING";
        public const string CDC_ASG = "ASG";
        public const string CDC_ACD = "ACD";
        public const string CDC_ACT = "ACT";
        public const string CDC_CMV = "CMV";
        public const string CDC_WYE = "WYE";
        public const string CDC_VSS = "VSS";
        public const string CDC_DPC = "DPC";
        public const string CDC_DEL = "DEL";
        public const string CDC_SEQ = "SEQ";
        public const string CDC_HWYE = "HWYE";
        public const string CDC_SEC = "SEC";
        public const string CDC_BCR = "BCR";

        /// <summary>
        /// GDE for Engineer
        /// </summary>
        public const string LDevice_inst = "inst";
        /// <summary>
        /// Attribute names of an LDevice element, usable as keys for lookups such as
        /// SCL_DataTypeNode.GetAttributeValue, which matches names exactly and returns an empty
        /// string when no attribute has that name.
        /// </summary>
        public const string LDevice_ldName = "ldName";
        public const string LDevice_confRev = "confRev";
        public const string LDevice_paramRev = "paramRev";

        /// <summary>
        /// Maps an element tag to its SCL_NodeType by exact, case-sensitive match. For example,
        /// "LN0" gives SCL_NodeType.LN0 and "LN" gives SCL_NodeType.LN, while "ln0", "Header" or
        /// null fall through to General. A new tag needs both a constant above and a case here;
        /// otherwise nodes with that tag are classed as General.
        /// </summary>
        public static SCL_NodeType GetNodeType(string nodeTag)
        {
            switch (nodeTag)
            {
                case NodeType_SCL:
                    return SCL_NodeType.SCL;
                case NodeType_Communication:
                    return SCL_NodeType.Communication;
                case NodeType_SubNetwork:
                    return SCL_NodeType.SubNetwork;
                case NodeType_ConnectedAP:
                    return SCL_NodeType.ConnectedAP;
                case NodeType_Private:
                    return SCL_NodeType.Private;
                case NodeType_IED:
                    return SCL_NodeType.IED;
                case NodeType_AccessPoint:
                    return SCL_NodeType.AccessPoint;
                case NodeType_LDevice:
                    return SCL_NodeType.LDevice;
                case NodeType_LN0:
                    return SCL_NodeType.LN0;
                case NodeType_LN:
                    return SCL_NodeType.LN;
                case NodeType_DataTypeTemplates:
                    return SCL_NodeType.DataTypeTemplates;
                case NodeType_LNodeType:
                    return SCL_NodeType.LNodeType;
                case NodeType_DOType:
                    return SCL_NodeType.DOType;
                case NodeType_DO:
                    return SCL_NodeType.DO;
                case NodeType_SDO:
                    return SCL_NodeType.SDO;
                case NodeType_DAType:
                    return SCL_NodeType.DAType;
                case NodeType_DA:
                    return SCL_NodeType.DA;
                case NodeType_BDA:
                    return SCL_NodeType.BDA;
                case NodeType_EnumType:
                    return SCL_NodeType.EnumType;
                case NodeType_EnumVal:
                    return SCL_NodeType.EnumVal;
                // Null and any unlisted tag land here, so an odd tag value yields General rather
                // than an exception.
                default:
                    return SCL_NodeType.General;
            }
        }
    }
}
