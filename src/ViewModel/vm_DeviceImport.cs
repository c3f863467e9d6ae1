/*
 * Undoes imported settings on the target device URDevice1 at three scopes: one selected section,
 * the whole device, or the entries in the validation error list. Every undo path refreshes
 * URDevice1's validation status and re-runs CompareDevices(false) so the comparison view matches
 * the restored values. The section and selected-error paths also re-validate through
 * ValidateWhenUndoImport, because imports outside their scope may still be in place. The
 * whole-device and all-errors paths clear ErrorList instead. The fields below hold compare
 * options, per-device selections and validation log state shared with the rest of this partial
 * class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SoldaNia.Model;

namespace SoldaNia.ViewModel
{
    internal partial class vm_DeviceImport : vmbase
    {
        public void RestoreSettingsForSection(ref uint numberOfSettingsUnImported)
        {
            // Returning here leaves the caller's count untouched, so a caller cannot tell "no
            // section selected" from a previous result unless it sets the count first.
            if (Device1SelectedScreen == null) return;

            // Zeroed before the call so the count reflects only this section's undo.
            numberOfSettingsUnImported = 0;
            URDevice1.UndoImport_ForSection(Device1SelectedScreen, ref numberOfSettingsUnImported);

            URDevice1.UpdateImportStatus();
            URDevice1.UpdateValidationStatus();
            CompareDevices(false);
            ValidateWhenUndoImport();
        }

        public void RestoreAllSettingsForTargetDevice(ref uint numberOfSettingsUnImported)
        {
            // Unlike the section variant, the count is not reset here and goes to
            // UndoImport_AllSettings as the caller passed it.
            URDevice1.UndoImport_AllSettings(ref numberOfSettingsUnImported);

            URDevice1.UpdateValidationStatus();
            CompareDevices(false);

            // With every import reverted, the earlier validation log no longer describes the
            // device, so the flag and the error list are reset rather than recomputed.
            IsValidationOK = false;
            ErrorList.Clear();
        }

        public void UndoImportSettings_SelectedErrorItem()
        {
            // Receives the counts that RestoreAllSettings reports; nothing reads it afterwards.
            uint dummy_count = 0;
            if (SelectedErrorsList.Count == 0) return;
            
            foreach(var item in SelectedErrorsList)
            {
                // RxGOOSE message screens are reverted as a whole screen, all-logical-devices
                // entries go through the device, and any other error reverts just its own setting.
                if (item.ErrorScreen.IsRxGOOSEMessageScreen)
                {
                    item.ErrorScreen.RestoreAllSettings(ref dummy_count);
                    continue;
                }

                if (item.ErrorScreen.IsAllLogicalDevicesScreen)
                {
                    URDevice1.UndoImport_LogicalDeviceInAllLogicaldevicesScreen(item.ErrorScreen, item.ErrorSetting);
                    continue;
                }

                item.ErrorSetting.RestoreValue();
            }

            URDevice1.UpdateImportStatus();
            URDevice1.UpdateValidationStatus();
            CompareDevices(false);
            // Only some errors may have been undone, so validation runs again instead of clearing
            // the log.
            ValidateWhenUndoImport();

        }

        public void UndoImportSettings_AllErrorItems()
        {
            uint dummy_count = 0;
            if (ErrorList.Count == 0) return;

            foreach (var item in ErrorList)
            {
                if (item.ErrorScreen.IsRxGOOSEMessageScreen)
                {
                    item.ErrorScreen.RestoreAllSettings(ref dummy_count);
                    continue;
                }

                if (item.ErrorScreen.IsAllLogicalDevicesScreen)
                {
                    URDevice1.UndoImport_LogicalDeviceInAllLogicaldevicesScreen(item.ErrorScreen, item.ErrorSetting);
                    continue;
                }

                item.ErrorSetting.RestoreValue();
            }

            // Cleared after the loop, because changing ErrorList while the foreach enumerates it
            // would throw an InvalidOperationException.
            ErrorList.Clear();

            URDevice1.UpdateImportStatus();
            URDevice1.UpdateValidationStatus();
            CompareDevices(false);
        }

        #region Data for Compare Starts from here
        URFlexlogicEE_CompareAction _FEE_CompareAction = URFlexlogicEE_CompareAction.CompareByLines;
        uint _entryLeftFrom = 1;
        /// <summary>
        /// Both sides default to the entry range 1 to 1024.
        /// </summary>
        uint _entryLeftTo = 1024;
        uint _entryRightFrom = 1;
        uint _entryRightTo = 1024;
        bool _isIncludeNesting = false;
        bool _isAlignByVOs = false;

        ObservableCollection<URVOInfo> _voInfoListTarget = new ObservableCollection<URVOInfo>();
        ObservableCollection<URVOInfo> _voInfoListRemote = new ObservableCollection<URVOInfo>();
        List<URVOInfo> _backup_SelectedVOList_Target = new List<URVOInfo>();
        List<URVOInfo> _backup_SelectedVOList_Remote = new List<URVOInfo>();

        List<URSetting> _device1SelectedItemsList = new List<URSetting>();
        List<URSetting> _device2SelectedItemsList = new List<URSetting>();
        private List<URSetting> _copiedSetingList = new List<URSetting>();

        //Device1
        URDevice _URDevice1 = new URDevice();
        URSection _device1SelectedScreen = new URSection();
        URSetting _device1SelectedSetting = new URSetting();

        //Device2
        URDevice _URDevice2 = new URDevice();
        URSection _device2SelectedScreen = new URSection();
        URSetting _device2SelectedSetting = new URSetting();

        //Single Device data
        uint _numberOfDiffs = 20;
        uint _numberOfMismatches = 10;

        string _searchKeywords = "";
        bool _isSynchScreenScroll = true;

        //Validation Log Data
        bool _isValidationOK = false;//when user presses "undo"need to check status again.
        /// <summary>
        /// Filled by validation and emptied by the whole-device and all-errors undo paths.
        /// </summary>
        ObservableCollection<URError> _errorList = new ObservableCollection<URError>();
        URError _selectedError = null;
        List<URError> _selectedErrorList = new List<URError>();
        #endregion
    }
}
