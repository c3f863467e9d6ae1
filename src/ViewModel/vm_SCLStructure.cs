using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using SoldaNia.Model;
using SoldaNia.ViewModel;

namespace SoldaNia.ViewModel
{
    /// <summary>
    /// Lớp quản lý ViewModel cho SCL Structure
    /// </summary>
    class vm_SCLStructure : vmbase
    {
        #region Properties

        private SCL_File _sclFile = new SCL_File();
        /// <summary>
        /// File chứa cấu hình SCL
        /// </summary>
        public SCL_File SCLFile
        {
            get
            {
                return _sclFile;
            }
        }

        public ObservableCollection<SCL_Node> LogicalDeviceList
        {
            get
            {
                return SCLFile.LogicalDeviceList;
            }
        }


        /// <summary>
        /// Logical device đang chọn
        /// </summary>
        private SCL_Node _selectedLogicalDevice = new SCL_Node();
        /// <summary>
        /// Starts as a blank node, not null, so CurDevice_LogicalNodeList starts as that node's
        /// list rather than null.
        /// </summary>
        public SCL_Node SelectedLogicalDevice {
            get
            {
                return _selectedLogicalDevice;
            }
            set {
                _selectedLogicalDevice = value;
                OnPropertyChanged("SelectedLogicalDevice");
                // CurDevice_LogicalNodeList is computed from this selection, so it must be raised
                // together with it.
                OnPropertyChanged("CurDevice_LogicalNodeList");
            }
        }

        /// <summary>
        /// Danh sách các logical node của thiết bị được chọn
        /// </summary>
        public ObservableCollection<SCL_Node> CurDevice_LogicalNodeList
        {
            get
            {
                // With no device selected the list is null, not empty.
                if (SelectedLogicalDevice != null)
                    return SelectedLogicalDevice.ChildNodeList;
                return null;
            }
        }

        /// <summary>
        /// Node đang chọn
        /// </summary>
        private SCL_LNode _selectedLogicalNode = new SCL_LNode();
        public SCL_LNode SelectedLogicalNode
        {
            get
            {
                return _selectedLogicalNode;
            }
            set
            {
                _selectedLogicalNode = value;
                OnPropertyChanged("SelectedLogicalNode");
                // Both lists are computed from the selected node, so they are raised with it.
                OnPropertyChanged("LNode_PopulatedDoList");
                OnPropertyChanged("LNodeType_DoList");
            }
        }

        /// <summary>
        /// Danh sách DO node đã khởi tạo trong logical node đang được chọn
        /// </summary>
        public ObservableCollection<SCL_Node> LNode_PopulatedDoList
        {
            get
            {
                // Returns null when no logical node is selected.
                if (SelectedLogicalNode != null)
                {
                    return SelectedLogicalNode.ChildNodeList;
                }

                return null;
            }
        }

        /// <summary>
        /// Danh sách các data object của node theo định nghĩa DataType
        /// </summary>
        public ObservableCollection<SCL_Node> LNodeType_DoList
        {
            get
            {
                if (SelectedLogicalNode != null)
                {
                    // Returns null when no node is selected or the node has no DataType.
                    if (SelectedLogicalNode.DataType != null)
                        return SelectedLogicalNode.DataType.ChildNodeList;
                }
                return null;
            }
        }

        /// <summary>
        /// Đối tượng DO hiện tại đang chọn
        /// </summary>
        private SCL_Node _selectedDo = new SCL_Node();
        public SCL_Node SelectedDo
        {
            get
            {
                return _selectedDo;
            }
            set
            {
                _selectedDo = value;
                OnPropertyChanged("SelectedDo");
            }
        }

        private SCL_Node _selectedDA = new SCL_Node();
        public SCL_Node SelectedDA
        {
            get
            {
                return _selectedDA;
            }
            set
            {
                _selectedDA = value;
                OnPropertyChanged("SelectedDA");
            }
        }

        /// <summary>
        /// Node chứa danh mục các kiểu dữ liệu
        /// </summary>
        public SCL_Node DataTypeTemplate
        {
            get
            {
                return SCLFile.DataTypeTemplateNode;
            }
        }

        /// <summary>
        /// Template hiện tại đang được sử dụng
        /// </summary>
        private SCL_Node _userDataTypeTemplate = new SCL_Node();
        public SCL_Node UserDataTypeTemplate
        {
            get
            {
                return _userDataTypeTemplate;
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Read data from SCL file
        /// </summary>
        /// <param name="sclFilePath"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public bool LoadSCLFile(string sclFilePath, ref string errorMsg)
        {
            // The properties below are raised so bindings re-read the newly loaded content. On
            // failure none are raised and errorMsg holds the reason.
            if (!SCLFile.LoadSCLFile(sclFilePath, ref errorMsg))
                return false;

            OnPropertyChanged("LogicalDeviceList");
            OnPropertyChanged("SelectedLogicalDevice");
            OnPropertyChanged("CurDevice_LogicalNodeList");
            OnPropertyChanged("SelectedLogicalNode");
            OnPropertyChanged("LNodeType_DoList");
            OnPropertyChanged("SelectedDo");
            OnPropertyChanged("DataTypeTemplate");

            return true;
        }

        /// <summary>
        /// Thêm LDevice mới vào cuối danh sách LDevice
        /// </summary>
        public void AddNewLogicalDevice()
        {
            // Same naming rule: with 3 devices the name is "LDevice 4", then "LDevice 41" and
            // "LDevice 411" while taken. Every entry must be an SCL_LDevice, or Cast throws.
            int count = LogicalDeviceList.Count + 1;
            string Inst = string.Format("LDevice {0}", count);

            // Check duplicated inst name, again after each suffix
            while (LogicalDeviceList.Cast<SCL_LDevice>().Any(logicalDevice => logicalDevice.Inst == Inst))
                Inst += "1";

            SCL_LDevice newLogicalDevice = new SCL_LDevice();
            newLogicalDevice.Inst = Inst;
            LogicalDeviceList.Add(newLogicalDevice);
        }

        /// <summary>
        /// Xóa Logical Device đang chọn
        /// </summary>
        /// <param name="lDeviceToRemove"></param>
        /// <returns></returns>
        public bool RemoveLogicalDevice(SCL_LDevice lDeviceToRemove, ref string errorMsg)
        {
            // A null device reports success. Removal is refused unless the device holds only LLN0
            // and LPHD nodes, or none. errorMsg is set only on refusal.
            if (lDeviceToRemove == null)
                return true;

            // Check if LDevice is empty. It means only contains LPHD and LLN0
            bool IsEmpty = true;
            // Every child must be an SCL_LNode, or the foreach cast throws.
            foreach (SCL_LNode lnode in lDeviceToRemove.ChildNodeList)
            {
                if (lnode.LnClass != "LLN0" && lnode.LnClass != "LPHD")
                {
                    IsEmpty = false;
                    break;
                }
            }

            if (!IsEmpty)
            {
                errorMsg = StringResManager.GetResourceString("SCL_LogicalDeviceIsNotEmpty");
                return false;
            }

            // A device not in the list is ignored, and the call still reports success.
            LogicalDeviceList.Remove(lDeviceToRemove);
            return true;
        }

        #endregion
    }
}
