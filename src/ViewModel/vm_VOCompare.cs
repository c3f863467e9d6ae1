using System.Collections.ObjectModel;
using SoldaNia.Model;

namespace SoldaNia.ViewModel
{
    /// <summary>
    /// Holds the target and remote VO lists for comparison. Rows are chosen through each row's
    /// IsSelected, not through SelectedItemTarget or SelectedItemRemote.
    /// </summary>
    class vm_VOCompare : vmbase
    {
        #region Properties

        /// <summary>
        /// Danh sách các vùng nhớ của thiết bị đích
        /// </summary>
        private ObservableCollection<URVOInfo> _VOListTarget = new ObservableCollection<URVOInfo>();
        public ObservableCollection<URVOInfo> VOListTarget
        {
            get
            {
                return _VOListTarget;
            }
            set
            {
                // Replaces the whole collection. SelectAllTargetVOs and Validate act on whichever
                // list is current at the time.
                _VOListTarget = value;
                OnPropertyChanged("VOListTarget");
            }
        }

        /// <summary>
        /// Selected VO tại máy đích
        /// </summary>
        private URVOInfo _selectedItemTarget = new URVOInfo();
        public URVOInfo SelectedItemTarget
        {
            get
            {
                return _selectedItemTarget;
            }
            set
            {
                _selectedItemTarget = value;
                OnPropertyChanged("SelectedItemTarget");
            }
        }

        // ==========================================================
        // Remote Device
        /// <summary>
        /// Danh sách VO của thiết bị mạng
        /// </summary>
        private ObservableCollection<URVOInfo> _VOListRemote = new ObservableCollection<URVOInfo>();
        public ObservableCollection<URVOInfo> VOListRemote
        {
            get
            {
                return _VOListRemote;
            }
            set
            {
                _VOListRemote = value;
                OnPropertyChanged("VOListRemote");
            }
        }


        /// <summary>
        /// Selected VO tại máy mạng
        /// </summary>
        private URVOInfo _selectedItemRemote = new URVOInfo();
        public URVOInfo SelectedItemRemote
        {
            get
            {
                return _selectedItemRemote;
            }
            set
            {
                _selectedItemRemote = value;
                OnPropertyChanged("SelectedItemRemote");
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Bảng danh sách VO for máy đích
        /// </summary>
        /// <param name="isSelected"></param>
        public void SelectAllTargetVOs(bool isSelected)
        {
            // Sets every row regardless of its current state; an empty list does nothing.
            foreach (URVOInfo voItem in VOListTarget)
            {
                voItem.IsSelected = isSelected;
            }
        }


        /// <summary>
        /// Thay đổi trạng thái Select, Unselect với tất cả các dòng VO Remote
        /// </summary>
        /// <param name="isSelected"></param>
        public void SelectAllRemoteVOs(bool isSelected)
        {
            foreach (URVOInfo voItem in VOListRemote)
            {
                voItem.IsSelected = isSelected;
            }
        }

        /// <summary>
        /// Kiểm tra trạng thái của các fiew trước khi cho Compare
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public bool Validate(ref string errorMsg)
        {
            // Kiểm tra phải có ít nhất 1 dòng được chọn cho Target
            bool IsSelected = false;
            // Each list needs at least one selected row, so empty lists fail. Target is checked
            // first, so when both lack a selection only the target message is returned. errorMsg
            // is left unchanged on success.
            foreach(URVOInfo voItem in VOListTarget)
            {
                if (voItem.IsSelected)
                {
                    IsSelected = true;
                    break;
                }
            }

            if (!IsSelected)
            {
                errorMsg = StringResManager.GetResourceString("CompareVO_NoTargetVOSelected");
                return false;
            }

            // Kiểm tra phải có ít nhất 1 dòng được chọn cho Remote
            IsSelected = false;
            // The flag is reset above because it still holds true from the target check.
            foreach (URVOInfo voItem in VOListRemote)
            {
                if (voItem.IsSelected)
                {
                    IsSelected = true;
                    break;
                }
            }

            if (!IsSelected)
            {
                errorMsg = StringResManager.GetResourceString("CompareVO_NoRemoteVOSelected");
                return false;
            }

            return true;
        }
        #endregion
    }
}
