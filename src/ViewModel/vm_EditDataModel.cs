using System;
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
    class vm_EditDataModel : vmbase
    {
        #region Properties

        /// <summary>
        /// Created once and never replaced; loading fills this same instance. LogicalDeviceList and
        /// DataTypeTemplate always read from it.
        /// </summary>
        private SCL_SCLFile _sclFile = new SCL_SCLFile();
        /// <summary>
        /// File chứa cấu hình SCL
        /// </summary>
        public SCL_SCLFile SCLFile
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
        /// Node được chọn trên Tree
        /// </summary>
        private SCL_Node _selectedTreeNode = new SCL_Node();
        /// <summary>
        /// Node đang chọn, xác định để hiển thị các thuộc tính hay các tag con bên dưới
        /// </summary>
        public SCL_Node SelectedTreeNode
        {
            get
            {
                return _selectedTreeNode;
            }
            // The attribute panel follows the tree selection first, then a grid is picked by node
            // kind. Any other node kind, or null, leaves the grids and their visibility flags
            // unchanged.
            set
            {
                _selectedTreeNode = value;
                OnPropertyChanged("SelectedTreeNode");
                SelectedNodeForAttributes = _selectedTreeNode;

                // Fill data to Datagrid DO List or DA List ?
                if (_selectedTreeNode is SCL_LNode)
                {   // Show DO List
                    // An SCL_LNode, SCL_DO or SCL_DA set here must have a non-null DataType. The
                    // grid gets the DataType's own ChildNodeList, not a copy, so edits in the grid
                    // change that list.
                    DatagridDoList = SelectedTreeNode.DataType.ChildNodeList;
                    IsShowingDaList = false;
                    IsShowingDoList = true;
                }
                else if (_selectedTreeNode is SCL_DO || _selectedTreeNode is SCL_DA)
                {   // Show DA List
                    DatagridDaList = SelectedTreeNode.DataType.ChildNodeList;
                    IsShowingDoList = false;
                    IsShowingDaList = true;
                }
            }
        }

        /// <summary>
        /// Đang hiển thị DO list ?
        /// </summary>
        private bool _isShowingDoList = true;
        /// <summary>
        /// Both flags start true, so both grids show until the first LN, DO or DA selection sets
        /// them.
        /// </summary>
        public bool IsShowingDoList
        {
            get
            {
                return _isShowingDoList;
            }
            set
            {
                _isShowingDoList = value;
                OnPropertyChanged("IsShowingDoList");
            }
        }

        /// <summary>
        /// Đang hiển thị DA list ?
        /// </summary>
        private bool _isShowingDaList = true;
        public bool IsShowingDaList
        {
            get
            {
                return _isShowingDaList;
            }
            set
            {
                _isShowingDaList = value;
                OnPropertyChanged("IsShowingDaList");
            }
        }

        /// <summary>
        /// Source List of Datagrid DO List
        /// </summary>
        private ObservableCollection<SCL_Node> _datagridDoList = new ObservableCollection<SCL_Node>();
        public ObservableCollection<SCL_Node> DatagridDoList
        {
            get
            {
                return _datagridDoList;
            }
            set
            {
                _datagridDoList = value;
                OnPropertyChanged("DatagridDoList");
            }
        }

        /// <summary>
        /// Selected Node in Datatgrid DO List
        /// </summary>
        private SCL_Node _selectedDO = new SCL_Node();
        public SCL_Node SelectedDO {
            get
            {
                return _selectedDO;
            }
            // Picking a row in the DO or DA grid also replaces the attribute panel's node.
            // Whichever of the tree, DO grid or DA grid was set last wins.
            set
            {
                _selectedDO = value;
                OnPropertyChanged("SelectedDO");
                SelectedNodeForAttributes = _selectedDO;
            }
        }
        /// <summary>
        /// Source List of Datagrid DA List
        /// </summary>
        private ObservableCollection<SCL_Node> _datagridDaList = new ObservableCollection<SCL_Node>();
        public ObservableCollection<SCL_Node> DatagridDaList
        {
            get
            {
                return _datagridDaList;
            }
            set
            {
                _datagridDaList = value;
                OnPropertyChanged("DatagridDaList");
            }
        }

        /// <summary>
        /// Selected node in Datagrid DA List
        /// </summary>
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
                SelectedNodeForAttributes = _selectedDA;
            }
        }

        /// <summary>
        /// Node dùng để hiển thị thông tin chi tiết các thuộc tính
        /// </summary>
        private SCL_Node _selectedNodeForAttributes = new SCL_Node();
        public SCL_Node SelectedNodeForAttributes {
            get
            {
                return _selectedNodeForAttributes;
            }
            set
            {
                _selectedNodeForAttributes = value;
                OnPropertyChanged("SelectedNodeForAttributes");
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
            // On failure nothing is raised, so views keep their previous content, and errorMsg
            // holds the reason.
            if (!SCLFile.LoadSCLFile(sclFilePath, ref errorMsg))
                return false;

            OnPropertyChanged("LogicalDeviceList");
            // Raising SelectedTreeNode only makes bindings re-read it; the setter's grid switching
            // does not run.
            OnPropertyChanged("SelectedTreeNode");
            OnPropertyChanged("DataTypeTemplate");

            return true;
        }

        /// <summary>
        /// Thêm LDevice mới vào cuối danh sách LDevice
        /// </summary>
        public void AddNewLogicalDevice()
        {
            // Example: with 3 devices the name is "LDevice 4"; if that is taken it becomes
            // "LDevice 41", then "LDevice 411", until unused. Every entry must be an SCL_LDevice,
            // or Cast throws InvalidCastException.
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
            // A null device counts as nothing to remove and reports success.
            if (lDeviceToRemove == null)
                return true;

            // Check if LDevice is empty. It means only contains LPHD and LLN0
            bool IsEmpty = true;
            // Only LLN0 and LPHD nodes may remain, and a device with no nodes also qualifies.
            // Every child must be an SCL_LNode, or the foreach cast throws.
            foreach(SCL_LNode lnode in lDeviceToRemove.ChildNodeList)
            {
                if (lnode.LnClass != "LLN0" && lnode.LnClass != "LPHD")
                {
                    IsEmpty = false;
                    break;
                }
            }

            if (!IsEmpty)
            {
                // errorMsg is set only on refusal, and the device stays in the list.
                errorMsg = StringResManager.GetResourceString("SCL_LogicalDeviceIsNotEmpty");
                return false;
            }
            
            // A device not in the list is ignored, and the call still reports success.
            LogicalDeviceList.Remove(lDeviceToRemove);
            return true;
        }

        #endregion
    }



    /// <summary>
    /// One search hit: a setting together with the screen and device it was found in.
    /// </summary>
    class GUISearhItem
    {
        public URSetting Setting { get; set; }
        public URSection Screen { get; set; }
        public URDevice Device { get; set; }

        public GUISearhItem(URDevice theDevice, URSection theScreen, URSetting theSetting)
        {
            Device = theDevice;
            Screen = theScreen;
            Setting = theSetting;
        }
    }

    /// <summary>
    /// Convert from Datagrid Row to Index in Row
    /// </summary>
    public class RowToIndexConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// ProvideValue hands this single shared instance to every XAML use.
        /// </summary>
        private static RowToIndexConverter converter;

        /// <summary>
        /// Returns the row's zero-based index, or -1 for anything that is not a DataGridRow,
        /// including null.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as System.Windows.Controls.DataGridRow;
            if (item != null)
                return item.GetIndex();
            return -1;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only; binding back throws.
            throw new NotSupportedException();
        }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            if (converter == null)
                converter = new RowToIndexConverter();
            return converter;
        }
    }

    static class vm_Helper
    {
        /// <summary>
        /// Tạo danh mục chứa tất cả các thuộc tính SearchKeyword="true"
        /// </summary>
        /// <param name="SearchResultList"></param>
        /// <param name="urDevice"></param>
        public static void CreateSearchResultList(List<GUISearhItem> SearchResultList, URDevice urDevice)
        {
            // Only the first section is treated as the root, and an empty list adds nothing.
            // Results are appended; the list is not cleared.
            if (urDevice.SettingSectionList.Count == 0)
                return;

            URSection rootSection = urDevice.SettingSectionList[0];
            if (rootSection != null)
                GetSearchResult(SearchResultList, urDevice, rootSection);
        }

        /// <summary>
        /// Lấy danh sách các đối tượng cấu hình có tìm kiếm Section đến Screen
        /// Screen Section sẽ kết thúc danh sách, các cấp bên dưới Screen sẽ bỏ qua nếu không cần tìm kiếm
        /// </summary>
        /// <param name="SearchResultList"></param>
        /// <param name="urDevice"></param>
        /// <param name="startSection"></param>
        private static void GetSearchResult(List<GUISearhItem> SearchResultList, URDevice urDevice, URSection startSection)
        {
            // Depth-first walk. A screen with the keyword adds its matching settings and is not
            // descended. A non-screen section with the keyword is descended. A section without it
            // is skipped together with its whole subtree.
            foreach (URSection ursection in startSection.Sections)
            {
                if (ursection.IsScreen && ursection.HasSearchKeyword)
                {
                    // Nếu chứa từ tìm kiếm, kiểm tra tất cả các dòng lệnh trong screen
                    // Thêm vào danh sách các mục cấu hình tìm kiếm nếu hợp lệ
                    foreach (URSetting urSetting in ursection.Settings)
                    {
                        if (urSetting.HasSearchKeyword)
                        {
                            SearchResultList.Add(new GUISearhItem(urDevice, ursection, urSetting));
                        }
                    }
                }
                else if (ursection.HasSearchKeyword)
                    GetSearchResult(SearchResultList, urDevice, ursection);
            }
        }
    }
}
