/*
 * URVOInfo holds the data for one VO: its number, name, entry count, background value, and
 * selected and removed flags. Its static helpers copy one record's values into another, find a
 * record by number in an ObservableCollection, and sort a collection by VONumber. Sorting
 * exchanges field values between the existing objects and never moves items. Because of that, each
 * object stays at its index and its contents change. Only IsSelected and VOName raise
 * property-change notifications during these copies.
 */
using System.Collections.ObjectModel;

namespace SoldaNia.Model
{
    class URVOInfo : modelBase
    {
        #region Constructors
        public URVOInfo()
        {
        }

        /// <summary>
        /// Copies every field from fromVo through CopyVOInfo, so a null source leaves all the
        /// defaults in place.
        /// </summary>
        public URVOInfo(URVOInfo fromVo)
        {
            CopyVOInfo(this, fromVo);
        }
        #endregion
        /// <summary>
        /// Fields
        /// </summary>
        #region URVOInfo fields
        private int _voNUmber = 0;
        private int _numberOfEntries = 0;
        private int _entryBackground = 1;
        private bool _isSelected = false;
        private string _VOName = "VO1";
        private bool _isVORemoved = false;
        #endregion
        
        // Public properties
        public int VONumber
        {
            get
            {
                return _voNUmber;
            }
            set
            {
                _voNUmber = value;
            }
        }

        public int NumberOfEntries
        {
            get
            {
                return _numberOfEntries;
            }
            set
            {
                _numberOfEntries = value;
            }
        }

        public int EntryBackground
        {
            get
            {
                return _entryBackground;
            }
            set
            {
                _entryBackground = value;
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Only this setter and VOName's notify listeners, so views bound to the other
                // properties don't refresh when those change.
                OnPropertyChanged("IsSelected");

            }
        }

        public string VOName
        {
            get
            {
                return _VOName;
            }
            set
            {
                _VOName = value;
                // An empty name becomes "VO" plus the current VONumber, so number 3 gives "VO3". A
                // null name is kept as is.
                if (_VOName == string.Empty)
                    _VOName = string.Format("VO{0}", VONumber);
                OnPropertyChanged("VOName");
            }
        }

        public bool IsVORemoved
        {
            get
            {
                return _isVORemoved;
            }
            set
            {
                _isVORemoved = value;
            }
        }
        // static methods
        
        /// <summary>
        /// Copy VO info
        /// </summary>
        public static void CopyVOInfo(URVOInfo toVO, URVOInfo fromVO)
        {
            // If either side is null, the method does nothing and reports no error.
            if ((fromVO == null) || (toVO == null))
                return;

            toVO.VONumber = fromVO.VONumber;
            toVO.EntryBackground = fromVO.EntryBackground;
            toVO.NumberOfEntries = fromVO.NumberOfEntries;
            toVO.IsSelected = fromVO.IsSelected;
            // VOName is copied after VONumber, so an empty source name is rebuilt from the number
            // that was just copied.
            toVO.VOName = fromVO.VOName;
            toVO.IsVORemoved = fromVO.IsVORemoved;
        }

        /// <summary>
        /// Get VO information for specified VO number from the given collection
        /// </summary>
        public static URVOInfo GetVOInfoRecord(ObservableCollection<URVOInfo> voInfoList, int voNumber)
        {
            // Linear scan that returns the first match, so if numbers repeat, later records are
            // never found. A null list throws on enumeration.
            foreach (URVOInfo voInfo in voInfoList)
                if (voInfo.VONumber == voNumber)
                    return voInfo;

            return null;
        }

        /// <summary>
        /// Sort VOInfoList by VONumber
        /// </summary>
        public static void SortVOInfoList(ObservableCollection<URVOInfo> voInfoList)
        {
            if (voInfoList == null) return;

            int count = voInfoList.Count;
            if (count == 0) return;

            // Scratch record that holds one side's values during each three-way swap.
            URVOInfo tempVO = new URVOInfo();

            // Exchange sort in O(n²). For example, numbers [3,1,2] become [1,3,2] at i=0 and
            // [1,2,3] at i=1.
            for (int i = 0; i < count; ++i)
                for (int j = i + 1; j < count; ++j)
                {
                    if (voInfoList[j].VONumber < voInfoList[i].VONumber)
                    {
                        // Swaps field contents rather than collection slots, so the collection
                        // raises no move events.
                        CopyVOInfo(tempVO, voInfoList[j]);
                        CopyVOInfo(voInfoList[j], voInfoList[i]);
                        CopyVOInfo(voInfoList[i], tempVO);
                    }
                }
        }
    }
}
