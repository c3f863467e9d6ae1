/*
 * Shows two device settings files side by side, a target (device 1) and a remote source (device
 * 2), and lets the user copy settings from the remote into the target, validate the result and
 * save it back to the target file. Nearly every handler casts DataContext to vm_DeviceImport and
 * hands the work to it. The window itself keeps the two section trees and the two setting grids in
 * step, sizes the error list panel, and shows the dialogs. Window_Loaded loads whatever TargetXML
 * and RemoteXML name, subscribes to the view-model's events and compares automatically when both
 * loads succeed. The CLI methods instead report failures through ReturnMsg and never show a
 * dialog. The fields _leftScrollPosition and _rightScrollPosition are shared by the scroll,
 * checkbox and screen-change handlers, and they drive relative scrolling in Flexlogic
 * compare-by-lines mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using SoldaNia.Model;
using SoldaNia.ViewModel;

namespace SoldaNia
{
    /// <summary>
    /// Interaction logic for WindowDeviceImport.xaml
    /// </summary>
    public partial class WindowDeviceImport : Window
    {
        /// <summary>
        /// Path of the target settings file. Window_Loaded and LoadInfoTargetCLI read it, and
        /// ButtonOK_Click and ImportAllSettingsCLI overwrite it. When it is empty, nothing is
        /// preloaded and ButtonOK_Click just closes the window.
        /// </summary>
        public string TargetXML
        {
            get
            {
                return this._targetXML;
            }
            set
            {
                this._targetXML = value;
            }
        }

        /// <summary>
        /// Path of the remote (source) settings file. It is only read here, by Window_Loaded and
        /// LoadInfoRemoteCLI. Settings are copied out of it and never saved back.
        /// </summary>
        public string RemoteXML
        {
            get
            {
                return this._remoteXML;
            }
            set
            {
                this._remoteXML = value;
            }
        }

        /// <summary>
        /// Becomes true when the user leaves through Cancel, or closes the window without Close()
        /// on the call stack and either confirms the prompt or has imported nothing. No code here
        /// sets it back to false.
        /// </summary>
        public bool IsCancelled
        {
            get
            {
                return this._isCancelled;
            }
            set
            {
                this._isCancelled = value;
            }
        }

        /// <summary>
        /// Holds the most recent load, validation or save error. The CLI methods report failures
        /// only through this property, and Window_Loaded fills it as well as showing a message box.
        /// Nothing here clears it after a later success.
        /// </summary>
        public string ReturnMsg
        {
            get
            {
                return this._returnMsg;
            }
            set
            {
                this._returnMsg = value;
            }
        }

        public string ErrorFileName
        {
            get
            {
                return this._errorFileName;
            }
            set
            {
                this._errorFileName = value;
            }
        }

        private string _targetXML = "";
        private string _remoteXML = "";
        private bool _isCancelled = false;
        private string _returnMsg = "";
        private string _errorFileName = "";

        /// <summary>
        /// Remembered pixel height of the error list row, restored each time validation produces
        /// errors. It starts at 150, and GridErrorList_SizeChanged replaces it only with heights
        /// above 150.
        /// </summary>
        private double _errorListPanelHeight = InitialErrorListGridSize;
        private const double InitialErrorListGridSize = 150;

        /// <summary>
        /// Baseline vertical offsets for Flexlogic compare-by-lines mode. In that mode each grid
        /// follows the other by adding the other's scroll delta, not by copying its offset. Both
        /// are set from the live offsets when sync is checked and zeroed when it is unchecked or
        /// the compare action changes.
        /// </summary>
        private double _leftScrollPosition = 0;
        private double _rightScrollPosition = 0;

        /// <summary>
        /// Captured from the sender the first time the select-all checkbox is checked or unchecked.
        /// It stays null until then, so sectionTreeViewControlDevice2_SelectedItemChanged has
        /// nothing to update before that first click.
        /// </summary>
        private System.Windows.Controls.CheckBox chkBoxAll = null;

        /// <summary>
        /// Every handler below casts DataContext to vm_DeviceImport, so one must be in place before
        /// Loaded fires. Any other type throws InvalidCastException at the first cast.
        /// </summary>
        public WindowDeviceImport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method is called when use command line import single settings file to another device.
        /// Loads the target device from the target setting file.
        /// Return : true (the target device is loaded correctly)
        /// </summary>
        /// <returns></returns>
        public bool LoadInfoTargetCLI()
        {
            // The direct cast throws if DataContext is not a vm_DeviceImport, and is null if none
            // is set.
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            string returnMsg = "";

            bool isSuccess = false;            

            //load the the setting XML file
            if (this.TargetXML != string.Empty && File.Exists(this.TargetXML) == true)
            {
                // Unlike Window_Loaded, a failed load only stores the message, because this path
                // must not block on a dialog.
                if (vm.LoadDevice1SettingFile(this.TargetXML, ref returnMsg) == false)
                {
                    this.ReturnMsg = returnMsg;
                }
                else
                {
                    isSuccess = true;

                    // Once the target comes from TargetXML, its load and save buttons are hidden
                    // so the user cannot swap or separately save the target file.
                    this.btnLoadDevice1.Visibility = System.Windows.Visibility.Hidden;
                    this.btnSaveDevice1.Visibility = System.Windows.Visibility.Hidden;
                }

                // This runs whether or not the load succeeded, and uses whatever URDevice1 holds
                // at that point. The device lists are read from the folder that contains the
                // target file.
                string path = System.IO.Path.GetDirectoryName(this.TargetXML);
                vm.LoadTagetDeviceLists(path, vm.URDevice1.DeviceOrderCode, vm.URDevice1.DeviceVersion);

                // The compare button is hidden on this path because ImportAllSettingsCLI calls
                // CompareDevices itself.
                this.buttonCompareDevices.Visibility = System.Windows.Visibility.Hidden;
            }

            // Returns false in two cases: the path is empty or missing, which leaves ReturnMsg
            // untouched, or loading failed, which stores the reason in ReturnMsg.
            return isSuccess;
        }


        /// <summary>
        /// This method is called when use command line import single settings file to another device.
        /// Loads the source settings from the source setting file.
        /// Return : true (the source is loaded correctly)
        /// </summary>
        /// <returns></returns>
        public bool LoadInfoRemoteCLI()
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            string returnMsg = "";

            bool isSuccess = false;

            //load the the setting XML file
            if (this.RemoteXML != string.Empty && File.Exists(this.RemoteXML) == true)
            {
                // Same pattern as LoadInfoTargetCLI, but for the source file. No device lists are
                // loaded and the compare button is left as it is.
                if (vm.LoadDevice2SettingFile(this.RemoteXML, ref returnMsg) == false)
                {
                    this.ReturnMsg = returnMsg;
                }
                else
                {
                    isSuccess = true;
                    this.btnLoadDevice2.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            // Returns false for an empty or missing RemoteXML without setting ReturnMsg, so a
            // caller cannot tell that case apart from "nothing to report".
            return isSuccess;
        }


        /// <summary>
        /// Must run after LoadInfoTargetCLI and LoadInfoRemoteCLI have succeeded. It compares,
        /// imports every difference, validates, and then either writes an error file or saves the
        /// target over TargetXML. The outcome is reported only through ReturnMsg and the error
        /// file.
        /// </summary>
        public void ImportAllSettingsCLI(string errorFileName)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Comparison comes first, so ImportAllSettings works on the differences found between
            // the two loaded devices.
            vm.CompareDevices(true);
            uint numberOfSettingsCopied = 0;
            // The count of copied settings is filled in but not used on this path.
            vm.ImportAllSettings(ref numberOfSettingsCopied);

            string returnMsg = string.Empty;
            // Validation runs over the whole imported target. Saving happens only when it passes,
            // so an invalid target file is never written here.
            if(vm.ValidateAll(ref returnMsg)==false)
            {
                if (returnMsg != string.Empty)
                {
                    ReturnMsg = returnMsg;
                }
                else
                {
                    // Falls back to a generic localized message when ValidateAll gives no text, so
                    // ReturnMsg is never left empty on failure.
                    ReturnMsg = StringResManager.GetResourceString("ValidationFailed");
                }

                if (ReturnMsg != string.Empty)
                {                    
                    // Builds one line per entry in vm.ErrorList. For example, an error on setting
                    // "Pickup" in section "Phase TOC" gives "Screen:Phase TOC, Setting:Pickup,
                    // Message:<error>, Original Value: <old>".
                    string [] arrays = new string[vm.ErrorList.Count];
                    int count = 0;
                    foreach (URError error in vm.ErrorList)
                    {
                        string errorMsg = string.Format("Screen:{0}, Setting:{1}, Message:{2}, Original Value: {3}",
                            error.ErrorScreen.SectionName, error.ErrorSetting.SettingName, error.ErrorSetting.ErrorMsg, error.ErrorSetting.OriginalValue);
                        arrays[count] = errorMsg;
                        count++;
                    }
                    // File.WriteAllLines creates the file, or overwrites it if it exists. An empty
                    // ErrorList writes an empty file.
                    File.WriteAllLines(errorFileName, arrays);

                }
            }
            else
            {
                //save the device
                if (vm.URDevice1.SaveSettingsToXMLFile(this.TargetXML, ref returnMsg, true) == false)
                {
                    ReturnMsg = returnMsg;
                    return;
                }

                // Publisher IEDs are copied only after a successful save. A failed save returns
                // early with ReturnMsg set.
                vm.CopyPublisherIEDsIfNeeded();
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            string returnMsg = "";

            // These two flags decide whether both sides loaded cleanly, which gates the automatic
            // comparison at the end.
            bool isDevice1Loaded = false;
            bool isDevice2Loaded = false;

            //load the the setting XML file
            if (this.TargetXML != string.Empty && File.Exists(this.TargetXML) == true)
            {
                // Interactive counterpart of LoadInfoTargetCLI. It shows the error in a message
                // box and also stores it in ReturnMsg.
                if (vm.LoadDevice1SettingFile(this.TargetXML, ref returnMsg) == false)
                {
                    System.Windows.MessageBox.Show(returnMsg);
                    ReturnMsg = returnMsg;
                }
                else
                {
                    isDevice1Loaded = true;

                    this.btnLoadDevice1.Visibility = System.Windows.Visibility.Hidden;
                    this.btnSaveDevice1.Visibility = System.Windows.Visibility.Hidden;
                }

                // As in the CLI path, the target device lists load even after a failed load, from
                // the folder of TargetXML.
                string path = System.IO.Path.GetDirectoryName(this.TargetXML);
                vm.LoadTagetDeviceLists(path, vm.URDevice1.DeviceOrderCode, vm.URDevice1.DeviceVersion);

                this.buttonCompareDevices.Visibility = System.Windows.Visibility.Hidden;
            }

            //load the the setting XML file
            if (this.RemoteXML != string.Empty && File.Exists(this.RemoteXML) == true)
            {
                // The same returnMsg variable is reused for the remote load, so after a target
                // failure it still holds the target's text until this call writes to it.
                if (vm.LoadDevice2SettingFile(this.RemoteXML, ref returnMsg) == false)
                {
                    System.Windows.MessageBox.Show(returnMsg);
                    ReturnMsg = returnMsg;
                }
                else
                {
                    isDevice2Loaded = true;

                    this.btnLoadDevice2.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            // The view-model events are subscribed only after both loads. Events raised while the
            // files were loading therefore reach no handler here. Every event raised from this
            // point on is handled.
            vm.DatagridScreenChanged += Vm_DatagridScreenChanged;
            vm.Device1SelectedScreenChangedByVM += vm_Device1SelectedScreenChangedByVM;
            vm.FlexlogicEquationEditorEntryRangeChanged += Vm_FlexlogicEquationEditorEntryRangeChanged;
            vm.FlexlogicEquationEditorCompareActionChanged += Vm_FlexlogicEquationEditorCompareActionChanged;
            vm.ValidateStatusChanged += Vm_ValidateStatusChanged;

            //auto compare if both devices are loaded correctly.
            if (isDevice1Loaded && isDevice2Loaded)
            {
                // Comparison starts automatically only when both preset files loaded. Otherwise
                // the user loads the missing side and presses the compare button.
                vm.CompareDevices(true);
                // The handlers are already attached, so any screen change this triggers can update
                // the trees and grids.
                vm.GetFirstScreenWithDifference();
            }

        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // With no preset target path, OK just closes the window without validating or saving.
            // The loaded target can still be saved through btnSaveDevice1.
            if (this.TargetXML != "")
            {
                SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
                string returnMsg = string.Empty;

                // A wait cursor is shown during validation. It is cleared in both branches before
                // any message box, so dialogs never show with the busy cursor.
                Mouse.OverrideCursor = Cursors.Wait;
                if (vm.ValidateAll(ref returnMsg) == false)
                {
                    Mouse.OverrideCursor = null;
                    if (returnMsg != string.Empty)
                        System.Windows.MessageBox.Show(returnMsg);
                    else
                        System.Windows.MessageBox.Show(StringResManager.GetResourceString("ValidationFailed"));
                }
                else
                {
                    Mouse.OverrideCursor = null;
                    // The resource string is formatted with four arguments: a blank-line break,
                    // the target device path, and two more blank-line breaks, for placeholders {0}
                    // to {3}.
                    string confirmString = string.Format(StringResManager.GetResourceString("Confirm_ApplyChanges"), "\n\n", vm.URDevice1.DeviceALDAVOPath, "\n\n", "\n\n");
                    if (System.Windows.MessageBox.Show(confirmString, StringResManager.GetResourceString("ComfirmApplyChangesTitle"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        //save the device
                        if (vm.URDevice1.SaveSettingsToXMLFile(this.TargetXML, ref returnMsg, true) == false)
                        {
                            System.Windows.MessageBox.Show(returnMsg);
                        }
                        else
                        {
                            vm.CopyPublisherIEDsIfNeeded();
                            // Calling Close from here puts Window.Close on the stack, so
                            // Window_Closing skips its unsaved-changes prompt. The user already
                            // confirmed above.
                            this.Close();
                        }
                    }
                    else
                        return;
                }
            }
            else
                this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // A confirmation is needed only when at least one setting has been imported. With
            // nothing imported, the window closes at once.
            if (vm.HasImportedSetting())
            {
                if (System.Windows.MessageBox.Show(StringResManager.GetResourceString("ComfirmCancelWithoutSaving"), StringResManager.GetResourceString("TitleConfirm"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    this.IsCancelled = true;
                    // Close is called from this handler, so Window_Closing sees Window.Close on
                    // the stack and does not ask a second time.
                    this.Close();
                }
                else
                {
                    return;
                }
            }
            else
            {
                this.IsCancelled = true;
                this.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Decides whether the close came from code calling Window.Close (the OK and Cancel
            // handlers) or from the system, such as the title-bar close button. It does this by
            // looking for a Window.Close frame in the current call stack.
            var stackTrace = new System.Diagnostics.StackTrace();
            bool isClosedByButton = stackTrace.GetFrames().FirstOrDefault(x => x.GetMethod() == typeof(Window).GetMethod("Close")) != null;
            if (isClosedByButton != true)
            {
                // For a system close with imported settings, the user is asked. Answering No sets
                // e.Cancel and keeps the window open with its work intact.
                if (this.vm.HasImportedSetting())
                {
                    if (System.Windows.MessageBox.Show(StringResManager.GetResourceString("ComfirmCancelWithoutSaving"), StringResManager.GetResourceString("TitleConfirm"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        this.IsCancelled = true;
                        return;
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    // With nothing imported, a system close counts as a cancel without a prompt.
                    this.IsCancelled = true;
                }
            }
        }

        private void buttonCompareDevices_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Recompares the currently loaded devices. This button is hidden whenever TargetXML
            // preloads the target.
            vm.CompareDevices(true);
        }

        private void btnImportSelectedSettings_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            uint numberOfSettingsCopied = 0;
            string returnMsg = string.Empty;
            // Imports only the differences on the currently displayed screen. A non-empty
            // returnMsg is shown even when some settings were copied.
            vm.ImportSettings_CurrentScreen(ref numberOfSettingsCopied, ref returnMsg);
            if (returnMsg != string.Empty)
            {
                System.Windows.MessageBox.Show(returnMsg);
            }
        }

        private void MenuItemImportSettingsForSection_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;

            // The section import from the context menu needs a selected target screen. Otherwise
            // the click does nothing.
            if (vm.Device1SelectedScreen != null)
            {
                uint numberOfSettingsCopied = 0;
                string returnMsg = string.Empty;
                vm.ImportSettingsForSection(ref numberOfSettingsCopied, ref returnMsg);
                if(returnMsg != string.Empty)
                {
                    System.Windows.MessageBox.Show(returnMsg);
                }
            }
        }


        private void MenuItemUndoImportSettingsForSection_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;

            // The undo for a section is likewise skipped without a selected target screen. The
            // restored count is not used.
            if (vm.Device1SelectedScreen != null)
            {
                uint numberOfSettingsCopied = 0;
                vm.RestoreSettingsForSection(ref numberOfSettingsCopied);
            }
        }


        private void btnUndoImportSelectedSettings_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Reverts every imported setting on the current screen. The guard matches the
            // section-level undo.
            if (vm.Device1SelectedScreen != null)
            {
                uint numberOfSettingsRestored = 0;
                vm.UndoImportSettings_AllOnCurrentScreen(ref numberOfSettingsRestored);  
            }
        }


        private void btnFlexlogicEditor_RestoreCurrentSettings_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Restores all Flexlogic equation editor entries through the view-model.
            vm.FlexEE_RestoreAllEntries();
        }

        private void btnImportAllSettings_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;

            uint numberOfSettingsCopied = 0;
            // Copies every difference in the whole device. The count is not used, and nothing is
            // validated until OK or a report is requested.
            vm.ImportAllSettings(ref numberOfSettingsCopied);
        }

        private void btnUndoImportAllSettings_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;

            uint numberOfSettingsRestored = 0;
            // Reverts every imported setting across the whole target device.
            vm.RestoreAllSettingsForTargetDevice(ref numberOfSettingsRestored);
        }


        private void MenuItemUndoImportSingleSetting_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Acts on the grid rows last stored in vm.Device1SelectedItemsList by
            // dataGridLeft_SelectionChanged.
            vm.UndoImportSettings_SelectedOnCurrentScreen();
        }


        private void MenuItemImportSingleSetting_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Copies only the rows currently selected on the screen, as tracked through the grid
            // selection handlers.
            vm.ImportSettings_SelectedOnCurrentScreen();
        }

        private void btnCompareTwoScreens_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Delegates the comparison of two screens within groups or datasets to the view-model.
            vm.CompareTwoScreens_BetweenGroupsOrDataset();
        }

        #region Error List

        private void GridErrorList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reads the row definition rather than the event size, and records only heights above
            // 150. For example, dragging to 220 stores 220, and a later drag to 100 is ignored and
            // keeps 220. Vm_ValidateStatusChanged collapsing the row to 0 is ignored too, so the
            // remembered height survives hiding the panel.
            if (this.middleGrid.RowDefinitions[2].Height.Value > InitialErrorListGridSize)
                _errorListPanelHeight = this.middleGrid.RowDefinitions[2].Height.Value;
        }

        private void Vm_ValidateStatusChanged(object sender, EventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            
            // Row 0 holds the main content, row 1 is a 3-pixel strip and row 2 is the error list.
            // With no errors, rows 1 and 2 get zero star weight, so row 0 fills all the space.
            if (vm.ErrorList.Count == 0)
            {
                this.middleGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                this.middleGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
                this.middleGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                this.middleGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                this.middleGrid.RowDefinitions[1].Height = new GridLength(3, GridUnitType.Pixel);
                // Restores the remembered height, 150 at first, so reopening the error list keeps
                // any larger size the user dragged it to.
                this.middleGrid.RowDefinitions[2].Height = new GridLength(_errorListPanelHeight, GridUnitType.Pixel);
            }
        }


        private void MenuItemErrorList_UndoImport_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Reverts the import behind the error currently selected in the error list.
            vm.UndoImportSettings_SelectedErrorItem();
        }

        private void MenuItemErrorList_UndoImportAll_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Reverts the imports behind every entry in the error list.
            vm.UndoImportSettings_AllErrorItems();
        }


        private void dataGridErrorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            URError error = vm.SelectedError;
            // vm.SelectedError is read before the null check but used only afterwards. With
            // nothing selected, the handler stops without touching either side.
            if (vm.SelectedError == null) return;

            List<URError> selList = this.dataGridErrorList.SelectedItems.OfType<URError>().ToList();
            // Every selected error row is passed on, so multi-row undo from the context menu
            // covers all of them.
            vm.SelectedErrorsList = selList;

            //from target device
            vm.Device1SelectedScreen = error.ErrorScreen;
            // The error carries both its screen and its setting, so navigation starts from the
            // target side.
            vm.Device1SelectedSetting = error.ErrorSetting;
            if (vm.Device1SelectedScreen != null)
            {
                var treeviewItem = GUI_Helper.FindItemNode(this.sectionTreeViewControlDevice1, vm.Device1SelectedScreen);
                if (treeviewItem != null)
                {
                    treeviewItem.IsSelected = true;
                    treeviewItem.BringIntoView();
                    treeviewItem.Focus();

                    var listScrollViewer1 = GUI_Helper.GetDescendantByType(this.dataGridLeft, typeof(ScrollViewer)) as ScrollViewer;
                    // The setting's position in the list is passed to ScrollToVerticalOffset as
                    // the offset. When the grid scrolls by item, offset 12 brings the setting at
                    // index 12 to the top. Flexlogic editor screens index into SettingsFlexEE
                    // instead of Settings.
                    int lineIndex = vm.Device1SelectedScreen.Settings.IndexOf(vm.Device1SelectedSetting);
                    if (vm.IsFlexlogicEquitionEditor)
                        lineIndex = vm.Device1SelectedScreen.SettingsFlexEE.IndexOf(vm.Device1SelectedSetting);

                    listScrollViewer1.ScrollToVerticalOffset(lineIndex);
                }
            }

            //from remote device
            URSection selSection = vm.URDevice2.FindSectionBasedOnSectionID(vm.Device1SelectedScreen.SectionID);
            vm.Device2SelectedScreen = selSection;
            if (selSection != null)
            {
                var treeviewItem = GUI_Helper.FindItemNode(this.sectionTreeViewControlDevice2, selSection);
                if (treeviewItem != null)
                {
                    treeviewItem.IsSelected = true;
                    treeviewItem.BringIntoView();

                    var listScrollViewer2 = GUI_Helper.GetDescendantByType(this.dataGridRight, typeof(ScrollViewer)) as ScrollViewer;
                    // The right grid scrolls to the remote setting the target setting was imported
                    // from, using the same item-index-as-offset approach as the left grid.
                    int lineIndex = vm.Device2SelectedScreen.Settings.IndexOf(vm.Device1SelectedSetting.ImportedFromSetting);
                    if (vm.IsFlexlogicEquitionEditor)
                        lineIndex = vm.Device2SelectedScreen.SettingsFlexEE.IndexOf(vm.Device1SelectedSetting.ImportedFromSetting);
                    listScrollViewer2.ScrollToVerticalOffset(lineIndex);
                }
            }
        }

        private void dataGridErrorList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking re-runs the navigation so it works even when the selection did not
            // change. The event arguments are not read there, so null is passed.
            dataGridErrorList_SelectionChanged(sender, null);
        }

        private void SelectAllErrorListCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Focus goes to the grid after Select All so the selection is shown as active and the
            // keyboard stays on the error list.
            this.dataGridErrorList.SelectAll();
            this.dataGridErrorList.Focus();
        }

        #endregion

        private void btnClearSearchResult_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Clearing SearchKeywords on the view-model empties the search.
            vm.SearchKeywords = string.Empty;
        }


        private void sectionTreeViewControlDevice1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;

            // Selections that are not a URSection are ignored, so the right tree only follows
            // actual sections.
            if (sectionTreeViewControlDevice1.SelectedItem is URSection)
            {
                vm.Device1SelectedScreen = (URSection)this.sectionTreeViewControlDevice1.SelectedItem;
                // Looks up the remote section with the same SectionID. When the remote device
                // lacks that section, Device2SelectedScreen becomes null and the right tree keeps
                // its old highlight.
                URSection selSection = vm.URDevice2.FindSectionBasedOnSectionID(vm.Device1SelectedScreen.SectionID);
                vm.Device2SelectedScreen = selSection;

                if (selSection != null)
                {
                    var treeviewItem = GUI_Helper.FindItemNode(this.sectionTreeViewControlDevice2, selSection);
                    if (treeviewItem != null)
                    {
                        // Setting IsSelected raises
                        // sectionTreeViewControlDevice2_SelectedItemChanged. That handler assigns
                        // Device2SelectedScreen again and refreshes the select-all checkbox.
                        treeviewItem.IsSelected = true;
                        treeviewItem.BringIntoView();
                    }
                }
            }
        }

        private void sectionTreeViewControlDevice2_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            
            if (sectionTreeViewControlDevice2.SelectedItem is URSection)
            {
                vm.Device2SelectedScreen = (URSection)this.sectionTreeViewControlDevice2.SelectedItem;

                // The captured select-all checkbox is brought in line with the newly shown remote
                // screen. It is skipped until that checkbox has been clicked once.
                if (this.chkBoxAll != null)
                    this.chkBoxAll.IsChecked = vm.IsSelectAllChecked;
            }
        }


        private void sectionTreeViewControlDevice1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selecting the item under a right-click makes the context menu act on that node. Only
            // a TreeViewItem sender is handled, and any other sender is ignored.
            TreeViewItem item = sender as TreeViewItem;
            if (item != null) item.IsSelected = true;
        }


        private void CheckBoxDevice2SectionTree_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            CheckBox chk = sender as CheckBox;

            // IsChecked is read after the click, so it is the new state. The section comes from
            // the checkbox's DataContext, and a non-section DataContext is ignored.
            bool isSelected = chk.IsChecked.Value;
            URSection section = chk.DataContext as URSection;

            if (section != null)
                vm.SelectDevice2Section(section, isSelected);
        }


        private void vm_Device1SelectedScreenChangedByVM(object sender, EventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Mirrors a screen change made by the view-model into the left tree and focuses it, so
            // keyboard navigation continues from there.
            if (vm.Device1SelectedScreen != null)
            {
                var treeviewItem = GUI_Helper.FindItemNode(this.sectionTreeViewControlDevice1, vm.Device1SelectedScreen);
                if (treeviewItem != null)
                {
                    treeviewItem.IsSelected = true;
                    treeviewItem.BringIntoView();
                    treeviewItem.Focus();
                }
            }
        }


        private void Vm_FlexlogicEquationEditorCompareActionChanged(object sender, EventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;

            // Compare-action changes matter only on the Flexlogic equation editor.
            if (vm.IsFlexlogicEquitionEditor == false)
                return;

            // Choosing the compare-VOs action opens the VO selection dialog at once, with the same
            // checks as the button.
            if (vm.FlexlogicEECompareAction == URFlexlogicEE_CompareAction.CompareVOs)
                this.btnCompareToVO_Click(sender, null);

            // The baselines are zeroed and both grids go back to the top, so each new comparison
            // starts aligned at the first row.
            this._leftScrollPosition = 0;
            this._rightScrollPosition = 0;

            ResetScrollPosition();
        }

        private void btnResetEntryRange_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;

            if (vm.IsFlexlogicEquitionEditor == false)
                return;

            // Resets the entry range for the Flexlogic equation editor. It does nothing on other
            // screens.
            vm.FlexEE_ResetEntryRange();
        }

        private void btnEntryRangeCompare_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            vm.FlexEE_CompareEntriesWithRange();
            // Sync is switched on in the view-model, and the checkbox handler runs to capture
            // baselines. That handler reads chkSyncScoll itself: when it is checked, the current
            // offsets become the baselines; otherwise both are zeroed.
            vm.IsSynchScreenScroll = true;
            chkScreenSyncScoll_Click(this, new RoutedEventArgs());

        }


        private void Vm_FlexlogicEquationEditorEntryRangeChanged(object sender, EventArgs e)
        {
            var scrollViewerLeft = GUI_Helper.GetDescendantByType(this.dataGridLeft, typeof(ScrollViewer)) as ScrollViewer;
            var scrollViewerRight = GUI_Helper.GetDescendantByType(this.dataGridRight, typeof(ScrollViewer)) as ScrollViewer;

            // Uses a soft cast, so a missing or different DataContext gives a null vm and throws
            // at the first member access.
            SoldaNia.ViewModel.vm_DeviceImport vm = this.DataContext as SoldaNia.ViewModel.vm_DeviceImport;

            if (scrollViewerLeft != null)
            {
                double leftFrom = vm.EntryLeftFrom;
                // Positive entry numbers are lowered by one before scrolling. An EntryLeftFrom of
                // 5 scrolls to offset 4, and 0 stays at 0.
                if (leftFrom > 0)
                    leftFrom = leftFrom - 1;
                scrollViewerLeft.ScrollToVerticalOffset(leftFrom);
            }
            if (scrollViewerRight != null)
            {
                double rightFrom = vm.EntryRightFrom;
                if (rightFrom > 0)
                    rightFrom = rightFrom - 1;
                // The right grid is scrolled independently by the same rule, so the two ranges can
                // start at different rows.
                scrollViewerRight.ScrollToVerticalOffset(rightFrom);
            }
        }

        private void btnCompareToVO_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;

            // VO comparison is available only in the Flexlogic equation editor.
            if (vm.IsFlexlogicEquitionEditor == false)
                return;

            WindowVOCompare windowVOCompare = new WindowVOCompare();
            windowVOCompare.Owner = this;

            SoldaNia.ViewModel.vm_VOCompare vm_VOCompare = windowVOCompare.DataContext as SoldaNia.ViewModel.vm_VOCompare;
            // The previously saved VO selection is restored before both lists are handed to the
            // dialog, so cancelling the dialog leaves the stored selection as it was.
            vm.RestoreSelectedVOList();
            vm_VOCompare.VOListTarget = vm.VOInfoListTarget;
            vm_VOCompare.VOListRemote = vm.VOInfoListRemote;
            windowVOCompare.ShowDialog();

            // DialogResult is null or false when the dialog is cancelled or closed, and the
            // comparison is then left unchanged. Only OK saves the selection and runs the VO
            // comparison.
            if(windowVOCompare.DialogResult.HasValue && windowVOCompare.DialogResult.Value)
            {
                vm.SaveSelectedVOList();
                vm.FlexEE_CompareVOs();
            }
        }


        private void dataGridLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Without a selected screen, row selection is not tracked.
            if (vm.Device1SelectedScreen == null)
                return;

            // An empty selection returns early, so the view-model keeps the last non-empty list
            // instead of an empty one.
            if (dataGridLeft.SelectedItems.Count == 0)
                return;

            var items = dataGridLeft.SelectedItems.OfType<URSetting>().ToList();
            vm.Device1SelectedItemsList = items;
        }


        private void dataGridRight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Right-grid selection is tracked only on Flexlogic editor screens, where it feeds
            // copy, paste, insert and delete. The condition reduces to "no remote screen, or a
            // remote screen that is not a Flexlogic editor".
            if (vm.Device2SelectedScreen == null || (vm.Device2SelectedScreen != null && vm.Device2SelectedScreen.IsFlexlogicEditorScreen == false))
                return;

            if (dataGridRight.SelectedItems.Count == 0)
                return;

            // Rows that are not a URSetting are filtered out by OfType.
            var items = dataGridRight.SelectedItems.OfType<URSetting>().ToList();
            vm.Device2SelectedItemsList = items;
        }

        private void MenuItemGridRight_Copy_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Copies the selected right-grid Flexlogic entries, for use by the paste and insert
            // commands.
            vm.FlexlogicEE_Copy();
        }

        private void MenuItemFlexlogicEE_InsertAbove_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            string returnMsg = string.Empty;

            // A message appears only when the insert fails and gives a reason. A silent failure
            // shows nothing.
            if (vm.FlexlogicEE_InsertAbove(ref returnMsg) == false)
            {
                if (returnMsg != string.Empty)
                    System.Windows.MessageBox.Show(returnMsg);
            }
        }


        private void MenuItemFlexlogicEE_InsertBelow_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            string returnMsg = string.Empty;

            // Same contract as insert-above, but places the copied entries below the selection.
            if (vm.FlexlogicEE_InsertBelow(ref returnMsg) == false)
            {
                if (returnMsg != string.Empty)
                    System.Windows.MessageBox.Show(returnMsg);
            }
        }

        private void MenuItemFlexlogicEE_PasteOverWrite_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            string returnMsg = string.Empty;

            // Pastes over the selected entries with the same failure reporting as the insert
            // commands.
            if (vm.FlexlogicEE_PasteOverwrite(ref returnMsg) == false)
            {
                if (returnMsg != string.Empty)
                    System.Windows.MessageBox.Show(returnMsg);
            }
        }




        private void MenuItemFlexlogicEE_Delete_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Deletes the selected Flexlogic editor entries, with no result reported back.
            vm.FlexlogicEE_Delete();
        }

        /// <summary>
        /// This is an async void event handler, so everything after the await runs later on the UI
        /// thread. An exception from it is raised on the dispatcher instead of reaching the
        /// view-model.
        /// </summary>
        private async void Vm_DatagridScreenChanged(object sender, EventArgs e)
        {
            var _listScrollViewer1 = GUI_Helper.GetDescendantByType(this.dataGridLeft, typeof(ScrollViewer)) as ScrollViewer;
            var _listScrollViewer2 = GUI_Helper.GetDescendantByType(this.dataGridRight, typeof(ScrollViewer)) as ScrollViewer;

            SoldaNia.ViewModel.vm_DeviceImport vm = this.DataContext as SoldaNia.ViewModel.vm_DeviceImport;
            if (vm.IsFlexlogicEquitionEditor && vm.FlexlogicEECompareAction == URFlexlogicEE_CompareAction.CompareByLines)
            {
                // In each grid, row 0 holds the settings grid and row 1 the view used on SLD
                // screens. Compare-by-lines shows row 0 and collapses row 1.
                this.targetDeviceSettingGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
                this.remoteDeviceSettingGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
                this.targetDeviceSettingGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                this.remoteDeviceSettingGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                // With sync on, sync is suspended so that the programmatic scrolls to the stored
                // baselines return early in the scroll handlers and do not add their deltas to the
                // baselines a second time.
                if (vm.IsSynchScreenScroll)
                {
                    bool savedStatus = vm.IsSynchScreenScroll;
                    vm.IsSynchScreenScroll = false;

                    if (_listScrollViewer1 != null)
                        _listScrollViewer1.ScrollToVerticalOffset(this._leftScrollPosition);

                    if (_listScrollViewer2 != null)
                        _listScrollViewer2.ScrollToVerticalOffset(this._rightScrollPosition);

                    // Sync stays off for one second after the scrolls are requested, long enough
                    // for their ScrollChanged events to arrive while the handlers are still
                    // disabled.
                    await Task.Delay(1000);

                    await this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The saved flag is put back rather than forced to true, keeping the state
                        // it had before this change.
                        vm.IsSynchScreenScroll = savedStatus;
                    }));
                }
                else
                {
                    // With sync off, the grids are still restored to the stored baselines, which
                    // are 0 unless the sync checkbox captured them.
                    if (_listScrollViewer1 != null)
                        _listScrollViewer1.ScrollToVerticalOffset(this._leftScrollPosition);

                    if (_listScrollViewer2 != null)
                        _listScrollViewer2.ScrollToVerticalOffset(this._rightScrollPosition);
                }

                
                
            }
            else if (vm.IsSLDScreen)
            {
                // SLD screens swap the rows: row 0 is collapsed and row 1 takes all the space.
                this.targetDeviceSettingGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
                this.remoteDeviceSettingGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
                this.targetDeviceSettingGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                this.remoteDeviceSettingGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);

                ResetScrollPosition();
            }
            else
            {
                this.targetDeviceSettingGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
                this.remoteDeviceSettingGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
                this.targetDeviceSettingGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                this.remoteDeviceSettingGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                // Other screens show row 0 and start at the top. ResetScrollPosition does not
                // clear the stored baselines.
                ResetScrollPosition();
            }
        }

        private void ResetScrollPosition()
        {
            // The ScrollViewer inside each DataGrid is looked up on every call. If a grid has no
            // ScrollViewer yet, that side is skipped.
            var _listScrollViewer1 = GUI_Helper.GetDescendantByType(this.dataGridLeft, typeof(ScrollViewer)) as ScrollViewer;
            var _listScrollViewer2 = GUI_Helper.GetDescendantByType(this.dataGridRight, typeof(ScrollViewer)) as ScrollViewer;

            if (_listScrollViewer1 != null)
                _listScrollViewer1.ScrollToHome();

            if (_listScrollViewer2 != null)
                _listScrollViewer2.ScrollToHome();
        }


        private void sectionTreeViewControlDevice2_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item != null) item.IsSelected = true;
        }


        private void DataGridLeft_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Nothing is mirrored while IsSynchScreenScroll is off, including the one-second
            // window in Vm_DatagridScreenChanged.
            if (vm.IsSynchScreenScroll == false)
                return;

            var _listScrollViewer1 = GUI_Helper.GetDescendantByType(this.dataGridLeft, typeof(ScrollViewer)) as ScrollViewer;
            var _listScrollViewer2 = GUI_Helper.GetDescendantByType(this.dataGridRight, typeof(ScrollViewer)) as ScrollViewer;

            // In compare-by-lines mode the right grid moves by the same delta from its own
            // baseline. For example, with a baseline of 10, scrolling the left down 3 rows takes
            // the right to 13, keeping a 10-row gap. This mode also needs chkSyncScoll checked.
            if (vm.IsFlexlogicEquitionEditor && vm.FlexlogicEECompareAction == URFlexlogicEE_CompareAction.CompareByLines)
            {
                if (this.chkSyncScoll.IsChecked == true)
                {
                    _rightScrollPosition = _rightScrollPosition + e.VerticalChange;
                    if(_listScrollViewer2!= null)
                        _listScrollViewer2.ScrollToVerticalOffset(_rightScrollPosition);
                }
            }
            else
            {
                // Outside that mode the right grid copies the left offset exactly. Here only
                // IsSynchScreenScroll gates it, not chkSyncScoll.
                if (_listScrollViewer1 != null && _listScrollViewer2 != null)
                    _listScrollViewer2.ScrollToVerticalOffset(_listScrollViewer1.VerticalOffset);
            }
        }

        private void DataGridRight_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            if (vm.IsSynchScreenScroll == false)
                return;

            var _listScrollViewer1 = GUI_Helper.GetDescendantByType(this.dataGridLeft, typeof(ScrollViewer)) as ScrollViewer;
            var _listScrollViewer2 = GUI_Helper.GetDescendantByType(this.dataGridRight, typeof(ScrollViewer)) as ScrollViewer;
            // Mirror of DataGridLeft_ScrollChanged. The right grid's delta moves the left
            // baseline, and the left grid scrolls to it.
            if (vm.IsFlexlogicEquitionEditor && vm.FlexlogicEECompareAction == URFlexlogicEE_CompareAction.CompareByLines)
            {
                if (this.chkSyncScoll.IsChecked == true)
                {
                    _leftScrollPosition = _leftScrollPosition+ e.VerticalChange;
                    if(_listScrollViewer1!= null)
                        _listScrollViewer1.ScrollToVerticalOffset(_leftScrollPosition);
                }
            }
            else
            {
                // Outside compare-by-lines, the left copies the right offset. Once both offsets
                // are equal, a further scroll request does not move the grid.
                if (_listScrollViewer1 != null && _listScrollViewer2 != null)
                    _listScrollViewer1.ScrollToVerticalOffset(_listScrollViewer2.VerticalOffset);
            }
        }

        private void chkScreenSyncScoll_Click(object sender, RoutedEventArgs e)
        {
            var _listScrollViewer1 = GUI_Helper.GetDescendantByType(this.dataGridLeft, typeof(ScrollViewer)) as ScrollViewer;
            var _listScrollViewer2 = GUI_Helper.GetDescendantByType(this.dataGridRight, typeof(ScrollViewer)) as ScrollViewer;
            // Checking captures the grids' current offsets as the baselines, so any existing
            // misalignment is kept while scrolling. Unchecking zeroes them.
            if(this.chkSyncScoll.IsChecked == true)
            {
                if (_listScrollViewer1 != null)
                    _leftScrollPosition = _listScrollViewer1.VerticalOffset;
                if (_listScrollViewer2 != null)
                    _rightScrollPosition = _listScrollViewer2.VerticalOffset;
            }
            else
            {
                _leftScrollPosition = 0;
                _rightScrollPosition = 0;
            }
        }

        

        private void MenuItemLeftTree_Expand_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Expands the whole subtree of the selected target screen. It is ignored with no
            // selection.
            if (vm.Device1SelectedScreen != null)
                vm.Device1SelectedScreen.SetItemExpanded(true);
        }
        private void MenuItemLeftTree_Collapse_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Collapses the selected target screen's subtree.
            if (vm.Device1SelectedScreen != null)
                vm.Device1SelectedScreen.SetItemExpanded(false);
        }

        private void MenuItemRighttTree_Expand_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Right-tree counterpart: it acts on the selected remote screen.
            if (vm.Device2SelectedScreen != null)
                vm.Device2SelectedScreen.SetItemExpanded(true);
        }
        private void MenuItemRightTree_Collapse_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Collapses the selected remote screen's subtree. It is ignored with no selection.
            if (vm.Device2SelectedScreen != null)
                vm.Device2SelectedScreen.SetItemExpanded(false);
        }


        private void CheckBoxAll_checked(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Marks every differing setting on the current screen. The sender is then kept so tree
            // changes can update this checkbox later.
            vm.SelectAllDiffSettingsOnCurrentScreen(true);
            this.chkBoxAll = sender as CheckBox;
        }

        private void CheckBoxAll_unchecked(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // Clears the selection of differing settings on the current screen and keeps the
            // sender, as the checked handler does.
            vm.SelectAllDiffSettingsOnCurrentScreen(false);
            this.chkBoxAll = sender as CheckBox;
        }

        private void CheckBoxItemCheckbox_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            // A single row checkbox changes what the screen selection means, so the remote tree's
            // section selection is recomputed.
            vm.UpdateRemoteDeviceScreenTreeSelection();
        }

        private void btnSaveDevice1_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            if (vm.URDevice1 != null)
            {
                // Only a loaded target can be saved. The prompt shows the current file path, not
                // the new copy's name.
                string confirmString = string.Format(StringResManager.GetResourceString("Confirm_ApplyChanges"), "\n\n", vm.URDevice1.DeviceXMLFilePath, "\n\n", "\n\n");
                if (System.Windows.MessageBox.Show(confirmString, StringResManager.GetResourceString("ComfirmApplyChangesTitle"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Writes next to the current file with "_saved" added, for example relay.xml
                    // to relay_saved.xml in the same folder. It never overwrites the loaded file.
                    string saveFileName = Path.GetFileNameWithoutExtension(vm.URDevice1.DeviceXMLFilePath) + "_saved.xml";
                    string saveFilePath = Path.Combine(Path.GetDirectoryName(vm.URDevice1.DeviceXMLFilePath), saveFileName);
                    string returnMsg = "";

                    // Unlike ButtonOK_Click, this save does not validate first and passes false as
                    // the third argument.
                    if (vm.URDevice1.SaveSettingsToXMLFile(saveFilePath, ref returnMsg, false) == false)
                    {
                        System.Windows.MessageBox.Show(returnMsg);
                        return;
                    }
                    // The device is repointed at the saved copy. A second save from this button
                    // therefore writes relay_saved_saved.xml.
                    vm.URDevice1.DeviceXMLFilePath = saveFilePath;
                    vm.CopyPublisherIEDsIfNeeded();
                }
            }
        }

        private void btnLoadDevice1_Click(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms file dialog, whose filter offers XML files first and then any
            // file.
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            openFileDialog1.DefaultExt = ".xml";
            openFileDialog1.Filter = "XML Document (*.xml)|*.xml|All Files|*.*";

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
                // The selected screen is cleared before loading, so a screen from the previously
                // loaded target is not left selected.
                vm.Device1SelectedScreen = null;

                string returnMsg = "";
                if (vm.LoadDevice1SettingFile(openFileDialog1.FileName, ref returnMsg) == false)
                {
                    System.Windows.MessageBox.Show(returnMsg);
                }
                else
                {
                    // Unlike Window_Loaded, the target device lists are loaded only after a
                    // successful load, from the chosen file's folder.
                    string path = System.IO.Path.GetDirectoryName(openFileDialog1.FileName);
                    vm.LoadTagetDeviceLists(path, vm.URDevice1.DeviceOrderCode, vm.URDevice1.DeviceVersion);
                }
            }
        }

        private void btnLoadDevice2_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            openFileDialog1.DefaultExt = ".xml";
            openFileDialog1.Filter = "XML Document (*.xml)|*.xml|All Files|*.*";

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
                // No comparison follows a manual remote load. The user starts it with the compare
                // button.
                vm.Device2SelectedScreen = null;

                string returnMsg = "";
                if (vm.LoadDevice2SettingFile(openFileDialog1.FileName, ref returnMsg) == false)
                {
                    System.Windows.MessageBox.Show(returnMsg);
                }
            }
        }

        private void buttonPrintComparisonReport_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            string returnMsg = string.Empty;

            // Reports require a valid target, and validation failures are reported the same way as
            // on OK.
            if (vm.ValidateAll(ref returnMsg) == false)
            {
                if (returnMsg != string.Empty)
                    System.Windows.MessageBox.Show(returnMsg);
                else
                    System.Windows.MessageBox.Show(StringResManager.GetResourceString("ValidationFailed"));
            }
            else
            {
                string htmlString = string.Empty;
                Mouse.OverrideCursor = Cursors.Wait;
                // A wait cursor covers report generation, which builds the whole comparison as an
                // HTML string.
                vm.CreateHtmlReport_ComparisonReport(ref htmlString, ref returnMsg);
                Mouse.OverrideCursor = null;

                Window_Report windowReport = new Window_Report();
                windowReport.Owner = this;
                // The suggested file name is the target device name followed by a localized
                // suffix.
                windowReport.DefaultFileName = vm.URDevice1.DeviceName + StringResManager.GetResourceString("ComparisonReportFileSuffix");
                windowReport.HtmlString = htmlString;
                windowReport.ShowDialog();
            }
        }

        private void buttonPrintTargetDeviceReport_Click(object sender, RoutedEventArgs e)
        {
            SoldaNia.ViewModel.vm_DeviceImport vm = (SoldaNia.ViewModel.vm_DeviceImport)this.DataContext;
            string returnMsg = string.Empty;

            if (vm.ValidateAll(ref returnMsg) == false)
            {
                if(returnMsg!= string.Empty)
                    System.Windows.MessageBox.Show(returnMsg);
                else
                    System.Windows.MessageBox.Show(StringResManager.GetResourceString("ValidationFailed"));
            }
            else
            {
                string htmlString = string.Empty;
                // Builds the target-only report with no wait cursor, then shows it in a modal
                // report window owned by this one.
                vm.CreateHtmlReport_TargetDeviceReport(ref htmlString, ref returnMsg);
                Window_Report windowReport = new Window_Report();
                windowReport.Owner = this;
                windowReport.DefaultFileName = vm.URDevice1.DeviceName + StringResManager.GetResourceString("TargetDeviceReportFileSuffix");
                windowReport.HtmlString = htmlString;
                windowReport.ShowDialog();
            }
        }

        private void targetSLD_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // SLD views mirror offsets only while chkSyncScoll is checked, independent of the
            // view-model's sync flag.
            if (this.chkSyncScoll.IsChecked == true)
                this.remoteSLDScroll.ScrollToVerticalOffset(this.targetSLDScroll.VerticalOffset);
        }

        private void remoteSLD_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Reverse direction of the SLD mirror. Once both offsets match, a further scroll
            // request does not move the view.
            if (this.chkSyncScoll.IsChecked == true)
                this.targetSLDScroll.ScrollToVerticalOffset(this.remoteSLDScroll.VerticalOffset);
        }
    }
}
