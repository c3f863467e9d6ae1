/*
 * Exposes a data object's name and type as properties backed by its stored XML attributes, so
 * reads and writes go to the attribute list rather than to the private fields, and each setter
 * raises a change notification. CDC is not stored on the object itself; it is read from and
 * written to the "cdc" attribute of the node held in DataType.
 */
using System;

namespace SoldaNia.Model
{
    /// <summary>
    /// Lớp chứa các thông tin thuộc tính theo XML node
    /// </summary>
    class SCL_DO : SCL_Node
    {
        private string _name = string.Empty;
        public string Name
        {
            get
            {
                return GetAttributeValue("name");
            }
            set
            {
                SetAttributeValue("name", value, true);
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// LNodeTypeEnum
        /// </summary>
        private string _type = string.Empty;
        public string Type
        {
            get
            {
                return GetAttributeValue("type");
            }
            set
            {
                SetAttributeValue("type", value, true);
                OnPropertyChanged("Type");
            }
        }

        private string _cdc = string.Empty;
        public string CDC
        {
            get
            {
                if (DataType != null)
                {
                    return DataType.GetAttributeValue("cdc");
                }

                return string.Empty;
            }
            set
            {
                // With no DataType, the setter changes nothing and raises no notification, and the
                // getter returns an empty string.
                if (DataType != null)
                {
                    DataType.SetAttributeValue("cdc", value, true);
                    OnPropertyChanged("CDC");
                }
            }
        }
    }

}
