using System;

using System.Windows;

namespace SoldaNia.Model
{
    /// <summary>
    /// Lớp chứa các thông tin thuộc tính theo XML node
    /// </summary>
    class SCL_DA : SCL_Node
    {
        /// <summary>
        /// Name: treeview
        /// scope="DataAttribute"
        /// </summary>
        public string name {
            // Reads and writes go straight to the node's attribute list; the property keeps no
            // copy of its own.
            get
            {
                return GetAttributeValue("name");
            }
            set
            {
                // Passing true creates the attribute when it is absent. PropertyChanged is raised
                // on every set, even when the value is unchanged.
                SetAttributeValue("name", value, true);
                OnPropertyChanged("name");
            }
        }

        /// <summary>
        /// FC: LookupUpDown
        /// scope="DataAttribute"
        /// </summary>
        public string fc
        {
            get
            {
                return GetAttributeValue("fc");
            }
            set
            {
                SetAttributeValue("fc", value, true);
                OnPropertyChanged("fc");
            }
        }

        /// <summary>
        /// MultilineString
        /// </summary>
        public string bType
        {
            get
            {
                return GetAttributeValue("bType");
            }
            set
            {
                SetAttributeValue("bType", value, true);
                OnPropertyChanged("bType");
            }
        }

        /// <summary>
        /// MultilineString
        /// Name of DAType when bType="Struct"
        /// or name of EnumType when bType="Enum"
        /// </summary>
        public string type
        {
            get
            {
                return GetAttributeValue("type");
            }
            set
            {
                SetAttributeValue("type", value, true);
                OnPropertyChanged("type");
            }
        }

        /// <summary>
        /// LookupUpDown
        /// scope="DataAttribute"
        /// Trigger options (2 bits, LSB first):
        /// Bit 0 (dchg) – data change(maps to: "dchg")
        /// Bit 1 (qchg) – quality change(maps to: "qchg")
        /// Bit 2 (dupd) – data update(Ẻ data refresh; maps to: "dupd"); triggers also a
        /// dchg reporting event as well The report sequence can
        /// include qchg, dupd, dchg 
        /// </summary>
        public string dchg
        {
            get
            {
                return GetAttributeValue("dchg");
            }
            set
            {
                SetAttributeValue("dchg", value, true);
                OnPropertyChanged("dchg");
            }
        }

        public string FlexOperandBinding
        {
            get
            {
                // When the attribute is absent it is first added with an empty value. The first
                // read, for example by a binding, therefore changes the node's attribute list. The
                // getter itself raises no PropertyChanged.
                if (GetAttribute("FlexOperandBinding") == null)
                {
                    SetAttributeValue("FlexOperandBinding", string.Empty, true);
                }
                return GetAttributeValue("FlexOperandBinding");
            }
            set
            {
                SetAttributeValue("FlexOperandBinding", value, true);
                OnPropertyChanged("FlexOperandBinding");
            }
        }
    }
}
