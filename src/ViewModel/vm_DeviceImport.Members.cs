/*
 * Drives the import between a target device (URDevice1) and a source device (URDevice2): loading
 * their settings files, pairing target and source settings, copying chosen source values into the
 * target as undoable imports, validating them and writing HTML reports. CompareDevices pairs
 * screens by SectionID and settings by their labelID occurrence. Every import or undo runs
 * UpdateAfterImport, which refreshes the import marks, validates again and compares again, so the
 * IsDifferent and ComparedSetting links stay current. FlexLogic editor screens get their own row
 * layouts through each screen's SettingsFlexEE, and the events tell the view when to reselect or
 * rescroll.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using SoldaNia.Model;

namespace SoldaNia.ViewModel
{
    /// <summary>
    /// View model of WindowDeviceImport: loads, compares, imports, validates and reports
    /// </summary>
    internal partial class vm_DeviceImport
    {
        #region Events
        /// <summary>
        /// Lets the window react to changes it did not make: DatagridScreenChanged when the target
        /// screen changes, Device1SelectedScreenChangedByVM when this class picks the screen
        /// (search, first difference), and the others after a range compare, a compare mode change
        /// or validation.
        /// </summary>
        public event EventHandler DatagridScreenChanged;
        public event EventHandler Device1SelectedScreenChangedByVM;
        public event EventHandler FlexlogicEquationEditorEntryRangeChanged;
        public event EventHandler FlexlogicEquationEditorCompareActionChanged;
        public event EventHandler ValidateStatusChanged;
        #endregion

        #region Properties
        public URDevice URDevice1
        {
            get { return _URDevice1; }
            set { _URDevice1 = value; OnPropertyChanged("URDevice1"); }
        }

        public URDevice URDevice2
        {
            get { return _URDevice2; }
            set { _URDevice2 = value; OnPropertyChanged("URDevice2"); }
        }

        public URSection Device1SelectedScreen
        {
            get { return _device1SelectedScreen; }
            set
            {
                _device1SelectedScreen = value;
                OnPropertyChanged("Device1SelectedScreen");
                // The screen-kind properties derive from the selected screen, so they are notified
                // with it.
                OnPropertyChanged("IsFlexlogicEquitionEditor");
                OnPropertyChanged("IsSLDScreen");
                DatagridScreenChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public URSetting Device1SelectedSetting
        {
            get { return _device1SelectedSetting; }
            set { _device1SelectedSetting = value; OnPropertyChanged("Device1SelectedSetting"); }
        }

        public URSection Device2SelectedScreen
        {
            get { return _device2SelectedScreen; }
            set
            {
                _device2SelectedScreen = value;
                OnPropertyChanged("Device2SelectedScreen");
                // Changing the source screen rebuilds the FlexLogic grids; FlexEE_Refresh returns
                // at once unless both screens are editor screens.
                FlexEE_Refresh();
            }
        }

        public URSetting Device2SelectedSetting
        {
            get { return _device2SelectedSetting; }
            set { _device2SelectedSetting = value; OnPropertyChanged("Device2SelectedSetting"); }
        }

        /// <summary>
        /// The rows chosen in the target grid
        /// </summary>
        public List<URSetting> Device1SelectedItemsList
        {
            get { return _device1SelectedItemsList; }
            // Set by the view. Import of selected rows, undo of selected rows and the FlexLogic
            // edit commands read it.
            set { _device1SelectedItemsList = value; }
        }

        /// <summary>
        /// The rows chosen in the source grid
        /// </summary>
        public List<URSetting> Device2SelectedItemsList
        {
            // FlexlogicEE_Copy reads it; only rows that belong to the selected source screen are
            // kept.
            get { return _device2SelectedItemsList; }
            set { _device2SelectedItemsList = value; }
        }

        public uint NumberOfDiffs
        {
            get { return _numberOfDiffs; }
            set { _numberOfDiffs = value; OnPropertyChanged("NumberOfDiffs"); }
        }

        /// <summary>
        /// Counts target settings that found no source partner at the same labelID occurrence.
        /// </summary>
        public uint NumberOfMismatches
        {
            get { return _numberOfMismatches; }
            set { _numberOfMismatches = value; OnPropertyChanged("NumberOfMismatches"); }
        }

        /// <summary>
        /// Marks the settings and sections of both devices that contain the words and selects the first screen found
        /// </summary>
        public string SearchKeywords
        {
            get { return _searchKeywords; }
            set
            {
                _searchKeywords = value ?? string.Empty;
                OnPropertyChanged("SearchKeywords");

                // Splitting on null separators splits on whitespace, so " over current " gives two
                // words and an empty text gives none.
                string[] words = _searchKeywords.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // Both devices are marked, but only the target device is passed to the result
                // search below.
                foreach (URSection section in URDevice1.SettingSectionList.Concat(URDevice2.SettingSectionList))
                    section.ApplySearch(words);
                // With no words, every item was marked as matching above and the selection is left
                // as it is.
                if (words.Length == 0) return;

                List<GUISearhItem> searchResultList = new List<GUISearhItem>();
                vm_Helper.CreateSearchResultList(searchResultList, URDevice1);
                if (searchResultList.Count == 0) return;

                // Jumps to the first result and raises the event so the view moves its own
                // selection as well.
                Device1SelectedScreen = searchResultList[0].Screen;
                Device1SelectedSetting = searchResultList[0].Setting;
                Device1SelectedScreenChangedByVM?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsSynchScreenScroll
        {
            get { return _isSynchScreenScroll; }
            set { _isSynchScreenScroll = value; OnPropertyChanged("IsSynchScreenScroll"); }
        }

        public bool IsValidationOK
        {
            get { return _isValidationOK; }
            set { _isValidationOK = value; OnPropertyChanged("IsValidationOK"); }
        }

        public ObservableCollection<URError> ErrorList
        {
            get { return _errorList; }
        }

        public URError SelectedError
        {
            get { return _selectedError; }
            set { _selectedError = value; OnPropertyChanged("SelectedError"); }
        }

        public List<URError> SelectedErrorsList
        {
            get { return _selectedErrorList; }
            set { _selectedErrorList = value; }
        }

        /// <summary>
        /// All different settings of the selected source screen are checked
        /// </summary>
        public bool IsSelectAllChecked
        {
            get
            {
                // False with no screen or with no different settings on it, so the box is
                // unchecked on a screen with nothing to import.
                if (Device2SelectedScreen == null) return false;
                List<URSetting> diffs = Device2SelectedScreen.Settings.Where(s => s.IsDifferent).ToList();
                return diffs.Count > 0 && diffs.All(s => s.IsSelected);
            }
        }

        public bool IsFlexlogicEquitionEditor
        {
            get { return Device1SelectedScreen != null && Device1SelectedScreen.IsFlexlogicEditorScreen; }
        }

        public bool IsSLDScreen
        {
            get { return Device1SelectedScreen != null && Device1SelectedScreen.SectionEnglishName == URConst.ScreenName_SingleLineDiagram; }
        }

        public URFlexlogicEE_CompareAction FlexlogicEECompareAction
        {
            get { return _FEE_CompareAction; }
            set
            {
                _FEE_CompareAction = value;
                OnPropertyChanged("FlexlogicEECompareAction");
                // CompareByLines is rebuilt here. The CompareVOs rows are built by
                // FlexEE_CompareVOs, which sets the backing field itself.
                if (value == URFlexlogicEE_CompareAction.CompareByLines)
                    FlexEE_CompareByLines();
                FlexlogicEquationEditorCompareActionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public uint EntryLeftFrom
        {
            get { return _entryLeftFrom; }
            set { _entryLeftFrom = value; OnPropertyChanged("EntryLeftFrom"); }
        }

        public uint EntryLeftTo
        {
            get { return _entryLeftTo; }
            set { _entryLeftTo = value; OnPropertyChanged("EntryLeftTo"); }
        }

        public uint EntryRightFrom
        {
            get { return _entryRightFrom; }
            set { _entryRightFrom = value; OnPropertyChanged("EntryRightFrom"); }
        }

        public uint EntryRightTo
        {
            get { return _entryRightTo; }
            set { _entryRightTo = value; OnPropertyChanged("EntryRightTo"); }
        }

        public bool IsIncludeNesting
        {
            get { return _isIncludeNesting; }
            set
            {
                _isIncludeNesting = value;
                OnPropertyChanged("IsIncludeNesting");
                // Nesting matters only when VOs are compared, so the rows are rebuilt only in that
                // mode.
                if (FlexlogicEECompareAction == URFlexlogicEE_CompareAction.CompareVOs)
                    FlexEE_CompareVOs();
            }
        }

        public bool IsAlignByVOs
        {
            get { return _isAlignByVOs; }
            set
            {
                _isAlignByVOs = value;
                OnPropertyChanged("IsAlignByVOs");
                // Alignment matters only when lines are compared, so the rows are rebuilt only in
                // that mode.
                if (FlexlogicEECompareAction == URFlexlogicEE_CompareAction.CompareByLines)
                    FlexEE_CompareByLines();
            }
        }

        public ObservableCollection<URVOInfo> VOInfoListTarget
        {
            get { return _voInfoListTarget; }
        }

        public ObservableCollection<URVOInfo> VOInfoListRemote
        {
            get { return _voInfoListRemote; }
        }
        #endregion

        #region Load
        /// <summary>
        /// A failed load leaves the previous target untouched. A successful one drops the paired
        /// screens and the validation results, because they point at the old device's settings.
        /// </summary>
        public bool LoadDevice1SettingFile(string filePath, ref string errorMsg)
        {
            URDevice device = new URDevice();
            if (!device.LoadSettingsFromXMLFile(filePath, ref errorMsg))
                return false;

            URDevice1 = device;
            _pairedScreens = null;
            ErrorList.Clear();
            IsValidationOK = false;
            return true;
        }

        /// <summary>
        /// The error list is kept here, since errors belong to target settings; the paired screens
        /// still point at the old source and are dropped.
        /// </summary>
        public bool LoadDevice2SettingFile(string filePath, ref string errorMsg)
        {
            URDevice device = new URDevice();
            if (!device.LoadSettingsFromXMLFile(filePath, ref errorMsg))
                return false;

            URDevice2 = device;
            _pairedScreens = null;
            return true;
        }

        /// <summary>
        /// Adds to the target's enum lists those of every settings file in the folder whose device has this order code and version
        /// </summary>
        public void LoadTagetDeviceLists(string folder, string orderCode, int version)
        {
            // Files that fail to load or that have another order code or version are skipped
            // without a message. Each match's enum items are merged into the target's lists
            // without duplicates, which widens what ValidateImportedValue accepts.
            foreach (string filePath in Directory.GetFiles(folder, "*.xml"))
            {
                URDevice device = new URDevice();
                string errorMsg = string.Empty;
                if (!device.LoadSettingsFromXMLFile(filePath, ref errorMsg) || device.DeviceOrderCode != orderCode || device.DeviceVersion != version)
                    continue;

                foreach (KeyValuePair<int, List<string>> enumType in device.EnumTypeList)
                    URDevice.AddEnumItems(URDevice1.EnumTypeList, enumType.Key, enumType.Value);
            }
        }
        #endregion

        #region Compare
        /// <summary>
        /// Clears both the flag and the partner link, so settings the next compare does not reach
        /// show as equal and unpaired.
        /// </summary>
        static void ResetCompare(IEnumerable<URSetting> settings)
        {
            foreach (URSetting setting in settings)
            {
                setting.IsDifferent = false;
                setting.ComparedSetting = null;
            }
        }

        /// <summary>
        /// Compares a target screen with a source screen: the k-th setting of a labelID with the k-th of the same labelID
        /// </summary>
        static void CompareScreens(URSection targetScreen, URSection sourceScreen, bool isSelectDifferentSettings, ref uint numberOfDiffs, ref uint numberOfMismatches)
        {
            // Counts how often each labelID has been seen on the target screen, so repeated names
            // pair in order.
            Dictionary<string, int> occurrences = new Dictionary<string, int>();
            // A missing source screen is replaced by an empty one, so every target setting counts
            // as a mismatch.
            ILookup<string, URSetting> sourceSettings = (sourceScreen == null ? new URSection() : sourceScreen).Settings.ToLookup(s => s.SettingName);
            foreach (URSetting target in targetScreen.Settings)
            {
                int k;
                occurrences.TryGetValue(target.SettingName, out k);
                occurrences[target.SettingName] = k + 1;

                // For example, with target labels A, B, A and source labels A, A, the first target
                // A gets source A #0 and the second gets A #1, while B finds none and counts as a
                // mismatch.
                URSetting source = sourceSettings[target.SettingName].ElementAtOrDefault(k);
                if (source == null)
                {
                    numberOfMismatches++;
                    continue;
                }

                target.ComparedSetting = source;
                source.ComparedSetting = target;
                // Both sides get the same flag; the comparison is exact and case-sensitive, and
                // only target settings are counted.
                target.IsDifferent = source.IsDifferent = source.Value != target.Value;
                if (target.IsDifferent)
                    numberOfDiffs++;
                // When selecting, each source setting reached is checked if it differs and
                // unchecked if it does not, which replaces its earlier check.
                if (isSelectDifferentSettings)
                    source.IsSelected = source.IsDifferent;
            }
        }

        /// <summary>
        /// Compares each target screen with the source screen of the same SectionID
        /// </summary>
        public void CompareDevices(bool isSelectDifferentSettings)
        {
            // Every flag on both devices is reset first, so settings on screens without a partner
            // do not keep old marks.
            ResetCompare(URDevice1.AllSettings.Concat(URDevice2.AllSettings));

            uint numberOfDiffs = 0, numberOfMismatches = 0;
            // Sections that are not screens are skipped, so their own settings stay unpaired.
            foreach (URSection screen in URDevice1.AllSections.Where(s => s.IsScreen).ToList())
                CompareScreens(screen, URDevice2.FindSectionBasedOnSectionID(screen.SectionID), isSelectDifferentSettings, ref numberOfDiffs, ref numberOfMismatches);
            // With isSelectDifferentSettings the pairing of two screens ends. Without it, an
            // existing pairing is redone after the full compare, so its two screens stay linked
            // and the counters show only that pair.
            if (isSelectDifferentSettings)
                _pairedScreens = null;
            else if (_pairedScreens != null)
            {
                // the refresh after an import or undo keeps the two chosen screens compared with each other
                numberOfDiffs = numberOfMismatches = 0;
                // The pair's settings are reset first because the full compare above linked them
                // to their SectionID partners.
                ResetCompare(_pairedScreens.Item1.Settings.Concat(_pairedScreens.Item2.Settings));
                CompareScreens(_pairedScreens.Item1, _pairedScreens.Item2, false, ref numberOfDiffs, ref numberOfMismatches);
            }
            NumberOfDiffs = numberOfDiffs;
            NumberOfMismatches = numberOfMismatches;

            // The source tree checks are recomputed only when this compare changed the setting
            // checks.
            if (isSelectDifferentSettings)
                UpdateRemoteDeviceScreenTreeSelection();
            // Runs last because the compare has just overwritten IsDifferent on the entries of the
            // editor screens.
            FlexEE_Refresh();
        }

        /// <summary>
        /// The target and source screens that CompareTwoScreens_BetweenGroupsOrDataset compared, until the devices are compared or loaded again
        /// </summary>
        Tuple<URSection, URSection> _pairedScreens = null;

        /// <summary>
        /// Compares the two selected screens whatever their SectionIDs (setting groups, datasets)
        /// </summary>
        public void CompareTwoScreens_BetweenGroupsOrDataset()
        {
            if (Device1SelectedScreen == null || Device2SelectedScreen == null) return;

            // Kept so the refresh compare after an import or undo pairs these two screens again
            // instead of pairing by SectionID.
            _pairedScreens = Tuple.Create(Device1SelectedScreen, Device2SelectedScreen);
            // Only these two screens are reset and compared; other screens keep the marks of the
            // last full compare, while the counters cover this pair alone.
            ResetCompare(Device1SelectedScreen.Settings.Concat(Device2SelectedScreen.Settings));
            uint numberOfDiffs = 0, numberOfMismatches = 0;
            CompareScreens(Device1SelectedScreen, Device2SelectedScreen, true, ref numberOfDiffs, ref numberOfMismatches);
            NumberOfDiffs = numberOfDiffs;
            NumberOfMismatches = numberOfMismatches;

            UpdateRemoteDeviceScreenTreeSelection();
            FlexEE_Refresh();
        }

        public void GetFirstScreenWithDifference()
        {
            // AllSections lists each section before the sections below it, so this finds the first
            // screen in tree order, from the top down.
            URSection screen = URDevice1.AllSections.FirstOrDefault(s => s.IsScreen && s.Settings.Any(setting => setting.IsDifferent));
            if (screen == null) return;

            Device1SelectedScreen = screen;
            // This is null where the source has no screen with that SectionID.
            Device2SelectedScreen = URDevice2.FindSectionBasedOnSectionID(screen.SectionID);
            Device1SelectedScreenChangedByVM?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Source check boxes
        public void SelectAllDiffSettingsOnCurrentScreen(bool isSelected)
        {
            if (Device2SelectedScreen == null) return;

            // Only different settings take the check; ImportSettings skips equal values anyway.
            foreach (URSetting setting in Device2SelectedScreen.Settings.Where(s => s.IsDifferent))
                setting.IsSelected = isSelected;
            UpdateRemoteDeviceScreenTreeSelection();
        }

        public void SelectDevice2Section(URSection section, bool isSelected)
        {
            foreach (URSetting setting in section.AllSettings.Where(s => s.IsDifferent))
                setting.IsSelected = isSelected;
            UpdateRemoteDeviceScreenTreeSelection();
        }

        /// <summary>
        /// A source section is checked where a setting below it is checked
        /// </summary>
        public void UpdateRemoteDeviceScreenTreeSelection()
        {
            // A section is checked when any setting anywhere below it is checked, so checking one
            // setting also checks every section above it.
            foreach (URSection section in URDevice2.AllSections)
                section.IsSelected = section.AllSettings.Any(s => s.IsSelected);
        }
        #endregion

        #region Import and Undo
        /// <summary>
        /// Copies the value of each matched source setting (with isCheckedOnly, the checked ones) into the target setting
        /// </summary>
        uint ImportSettings(IEnumerable<URSetting> targetSettings, bool isCheckedOnly, ref string errorMsg)
        {
            uint numberOfSettingsCopied = 0, numberOfReadonly = 0;
            foreach (URSetting target in targetSettings.ToList())
            {
                URSetting source = target.ComparedSetting;
                // Skipped without being counted: a target with no partner, an unchecked source
                // when isCheckedOnly is set, and an equal value.
                if (source == null || (isCheckedOnly && !source.IsSelected) || source.Value == target.Value)
                    continue;
                // Read-only targets are counted but left as they are; only their number is
                // reported, through errorMsg.
                if (target.IsReadonly)
                {
                    numberOfReadonly++;
                    continue;
                }

                // The source setting is recorded as ImportedFromSetting, and its FlexValue comes
                // along so FlexLogic entries keep their operands.
                target.ImportValue(source.Value, source.FlexValue, source);
                numberOfSettingsCopied++;
            }

            if (numberOfReadonly > 0)
                errorMsg = string.Format("{0} read-only settings were not imported.", numberOfReadonly);

            // Runs once after the loop, since it compares every screen again.
            UpdateAfterImport();
            return numberOfSettingsCopied;
        }

        /// <summary>
        /// Brings the import marks, the validation marks and the comparison up to date
        /// </summary>
        void UpdateAfterImport()
        {
            URDevice1.UpdateImportStatus();
            URDevice1.UpdateValidationStatus();
            CompareDevices(false);
        }

        /// <summary>
        /// Uses the source checks across the whole target; the read-only message stays inside this
        /// method.
        /// </summary>
        public void ImportAllSettings(ref uint numberOfSettingsCopied)
        {
            string errorMsg = string.Empty;
            numberOfSettingsCopied = ImportSettings(URDevice1.AllSettings, true, ref errorMsg);
        }

        /// <summary>
        /// Covers every setting below the selected target section, not just the section's own
        /// settings.
        /// </summary>
        public void ImportSettingsForSection(ref uint numberOfSettingsCopied, ref string errorMsg)
        {
            if (Device1SelectedScreen == null) return;
            numberOfSettingsCopied = ImportSettings(Device1SelectedScreen.AllSettings, true, ref errorMsg);
        }

        /// <summary>
        /// Covers only the selected screen's own settings.
        /// </summary>
        public void ImportSettings_CurrentScreen(ref uint numberOfSettingsCopied, ref string errorMsg)
        {
            if (Device1SelectedScreen == null) return;
            numberOfSettingsCopied = ImportSettings(Device1SelectedScreen.Settings, true, ref errorMsg);
        }

        /// <summary>
        /// Imports the rows chosen in the target grid, checked or not
        /// </summary>
        public uint ImportSettings_SelectedOnCurrentScreen()
        {
            string errorMsg = string.Empty;
            // With isCheckedOnly false the source checks are ignored, but rows with equal values
            // or no partner are still skipped.
            return ImportSettings(Device1SelectedItemsList, false, ref errorMsg);
        }

        /// <summary>
        /// Besides the refresh after an import, the error list is rebuilt when one is shown, so
        /// undone settings leave it.
        /// </summary>
        void UpdateAfterUndo()
        {
            UpdateAfterImport();
            ValidateWhenUndoImport();
        }

        public void UndoImportSettings_AllOnCurrentScreen(ref uint numberOfSettingsRestored)
        {
            if (Device1SelectedScreen == null) return;
            // Restores the screen and everything below it; RestoreAllSettings updates that
            // section's import flags before the refresh for the whole device.
            Device1SelectedScreen.RestoreAllSettings(ref numberOfSettingsRestored);
            UpdateAfterUndo();
        }

        public void UndoImportSettings_SelectedOnCurrentScreen()
        {
            // RestoreValue does nothing to rows that were not imported.
            foreach (URSetting setting in Device1SelectedItemsList)
                setting.RestoreValue();
            UpdateAfterUndo();
        }

        public bool HasImportedSetting()
        {
            return URDevice1.AllSettings.Any(s => s.IsImported);
        }

        /// <summary>
        /// Where validation has found errors, brings the error list up to date
        /// </summary>
        public void ValidateWhenUndoImport()
        {
            // With an empty error list validation is not run again, so IsValidationOK keeps its
            // value.
            if (ErrorList.Count == 0) return;
            string errorMsg = string.Empty;
            ValidateAll(ref errorMsg);
        }
        #endregion

        #region Validate
        /// <summary>
        /// Fills the error list with the imported settings whose values are not valid
        /// </summary>
        public bool ValidateAll(ref string errorMsg)
        {
            // Validity is recomputed first so the list reflects the current values.
            URDevice1.UpdateValidationStatus();
            ErrorList.Clear();
            // Each error is listed with the screen that holds it; settings of sections that are
            // not screens are not listed.
            foreach (URSection screen in URDevice1.AllSections.Where(s => s.IsScreen))
            {
                foreach (URSetting setting in screen.Settings.Where(s => s.IsImported && !s.IsImportedValueValid))
                    ErrorList.Add(new URError(screen, setting));
            }

            IsValidationOK = ErrorList.Count == 0;
            if (!IsValidationOK)
                errorMsg = string.Format("Validation failed: {0} imported settings are not valid.", ErrorList.Count);
            // Raised whether or not validation passed.
            ValidateStatusChanged?.Invoke(this, EventArgs.Empty);
            return IsValidationOK;
        }

        /// <summary>
        /// Where RxGOOSE message settings were imported, copies the source's publisher IED files beside the target file
        /// </summary>
        public void CopyPublisherIEDsIfNeeded()
        {
            // Nothing is copied unless a target RxGOOSE message screen holds an imported setting.
            if (!URDevice1.AllSections.Any(s => s.IsRxGOOSEMessageScreen && s.Settings.Any(setting => setting.IsImported)))
                return;

            string sourceFolder = Path.GetDirectoryName(URDevice2.DeviceXMLFilePath);
            string targetFolder = Path.GetDirectoryName(URDevice1.DeviceXMLFilePath);
            foreach (string fileName in URDevice2.PublisherIEDList)
            {
                string sourceFile = Path.Combine(sourceFolder, fileName);
                string targetFile = Path.Combine(targetFolder, fileName);
                // Existing target files are not overwritten and missing source files are skipped;
                // both folders come from the two devices' file paths.
                if (File.Exists(sourceFile) && !File.Exists(targetFile))
                    File.Copy(sourceFile, targetFile);
            }
        }
        #endregion

        #region FlexLogic Equation Editor
        /// <summary>
        /// Matches "(VO" followed by digits and ")" at the very end: "Trip (VO12)" gives 12.
        /// </summary>
        static readonly Regex VONumberRegex = new Regex(@"\(VO(\d+)\)$");

        bool IsFlexEEPair
        {
            get { return IsFlexlogicEquitionEditor && Device2SelectedScreen != null && Device2SelectedScreen.IsFlexlogicEditorScreen; }
        }

        /// <summary>
        /// The n of the closing "(VOn)" of an entry, 0 where there is none
        /// </summary>
        static int GetVONumber(URSetting entry)
        {
            // Trimmed first so trailing spaces do not hide the suffix.
            Match match = VONumberRegex.Match(entry.Value.Trim());
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        static bool IsVOAssignment(URSetting entry)
        {
            // The prefix "= " marks an entry as an assignment; BuildVOList takes the name from the
            // text after it.
            return entry.Value.StartsWith("= ");
        }

        /// <summary>
        /// The VO equations of the entry list: each assignment with the entries after the previous one
        /// </summary>
        static List<List<URSetting>> GetVOEquations(URSection screen)
        {
            // For example, entries A, B, "= X (VO1)", C, "= Y (VO2)", D, END give [A, B, =X] and
            // [C, =Y]. D belongs to no equation because no assignment closes it, and the scan
            // stops at the first END entry.
            List<List<URSetting>> equations = new List<List<URSetting>>();
            List<URSetting> equation = new List<URSetting>();
            foreach (URSetting entry in screen.Settings.TakeWhile(s => !s.IsEndOfFlexList))
            {
                equation.Add(entry);
                if (IsVOAssignment(entry))
                {
                    equations.Add(equation);
                    equation = new List<URSetting>();
                }
            }
            return equations;
        }

        /// <summary>
        /// The equation of a VO, with isIncludeNesting preceded by those of the VOs it uses
        /// </summary>
        static List<URSetting> GetVOEquationEntries(URSection screen, int voNumber, bool isIncludeNesting, List<int> voNumbersDone)
        {
            List<URSetting> entries = new List<URSetting>();
            // voNumbersDone keeps a VO used twice, or a cycle, from being added again or recursing
            // without end.
            if (voNumbersDone.Contains(voNumber)) return entries;
            voNumbersDone.Add(voNumber);

            // All equations that assign this VO are joined in list order, so a VO assigned twice
            // gives both equations.
            List<URSetting> equation = GetVOEquations(screen).Where(e => GetVONumber(e.Last()) == voNumber).SelectMany(e => e).ToList();
            if (isIncludeNesting)
            {
                // Operands naming a VO pull in that VO's equation first, depth-first: with
                // nesting, VO2 using VO1 gives VO1's entries and then VO2's.
                foreach (URSetting entry in equation.Where(e => !IsVOAssignment(e) && GetVONumber(e) > 0))
                    entries.AddRange(GetVOEquationEntries(screen, GetVONumber(entry), true, voNumbersDone));
            }
            entries.AddRange(equation);
            return entries;
        }

        static void BuildVOList(URSection screen, ObservableCollection<URVOInfo> voList, List<URVOInfo> backupList)
        {
            voList.Clear();
            // Cleared first, so a missing or non-editor screen leaves the list empty.
            if (screen == null || !screen.IsFlexlogicEditorScreen) return;

            foreach (List<URSetting> equation in GetVOEquations(screen))
            {
                // An assignment with no VO suffix gets number 0.
                int voNumber = GetVONumber(equation.Last());
                // Equations of the same VO merge into one record, and their entry counts add up.
                URVOInfo voInfo = URVOInfo.GetVOInfoRecord(voList, voNumber);
                if (voInfo == null)
                {
                    voInfo = new URVOInfo();
                    voInfo.VONumber = voNumber;
                    // Substring(2) drops the leading "= ".
                    voInfo.VOName = equation.Last().Value.Substring(2);
                    voList.Add(voInfo);
                }
                voInfo.NumberOfEntries += equation.Count;
            }
            URVOInfo.SortVOInfoList(voList);

            // the choice and order of the last OK
            int position = 0;
            // Each saved VO that still exists moves to the next front position in saved order and
            // takes its saved check; VOs missing from the backup stay after them in sorted order.
            foreach (URVOInfo savedVO in backupList)
            {
                URVOInfo voInfo = URVOInfo.GetVOInfoRecord(voList, savedVO.VONumber);
                if (voInfo == null) continue;
                voList.Move(voList.IndexOf(voInfo), position++);
                voInfo.IsSelected = savedVO.IsSelected;
            }
        }

        public void SaveSelectedVOList()
        {
            // Snapshots the order and checks of both VO lists; BuildVOList applies them after it
            // rebuilds the lists.
            _backup_SelectedVOList_Target = VOInfoListTarget.Select(vo => new URVOInfo(vo)).ToList();
            _backup_SelectedVOList_Remote = VOInfoListRemote.Select(vo => new URVOInfo(vo)).ToList();
        }

        /// <summary>
        /// Builds the VO lists from the entries, with the choice and order that SaveSelectedVOList kept
        /// </summary>
        public void RestoreSelectedVOList()
        {
            BuildVOList(Device1SelectedScreen, _voInfoListTarget, _backup_SelectedVOList_Target);
            BuildVOList(Device2SelectedScreen, _voInfoListRemote, _backup_SelectedVOList_Remote);
        }

        /// <summary>
        /// Pads the shorter list of rows with blank rows (null)
        /// </summary>
        static void PadRows(List<URSetting> leftRows, List<URSetting> rightRows)
        {
            while (leftRows.Count < rightRows.Count) leftRows.Add(null);
            while (rightRows.Count < leftRows.Count) rightRows.Add(null);
        }

        /// <summary>
        /// Compares row by row; a row beside a blank row is different
        /// </summary>
        static void CompareRows(List<URSetting> leftRows, List<URSetting> rightRows)
        {
            // Padding changes the caller's lists, so the same lists then carry the blank rows.
            PadRows(leftRows, rightRows);
            for (int i = 0; i < leftRows.Count; i++)
            {
                URSetting left = leftRows[i], right = rightRows[i];
                // For example, with left [A, B] and right [A], row 0 is equal, while row 1 is
                // different and B is linked to null.
                bool isDifferent = left == null || right == null || left.Value != right.Value;
                if (left != null) { left.IsDifferent = isDifferent; left.ComparedSetting = right; }
                if (right != null) { right.IsDifferent = isDifferent; right.ComparedSetting = left; }
            }
        }

        /// <summary>
        /// Shows the rows in both grids, blank rows for null, and marks their differences
        /// </summary>
        void SetFlexEERows(List<URSetting> leftRows, List<URSetting> rightRows)
        {
            // Every entry of both screens is reset, so entries not in the rows show as equal and
            // unpaired.
            ResetCompare(Device1SelectedScreen.Settings.Concat(Device2SelectedScreen.Settings));
            CompareRows(leftRows, rightRows);
            // Blank rows become new settings with no node, so editing or saving them changes no
            // file.
            Device1SelectedScreen.SettingsFlexEE = new ObservableCollection<URSetting>(leftRows.Select(s => s ?? new URSetting()));
            Device2SelectedScreen.SettingsFlexEE = new ObservableCollection<URSetting>(rightRows.Select(s => s ?? new URSetting()));
        }

        /// <summary>
        /// Rebuilds the VO lists and the FlexLogic grids in the chosen compare mode
        /// </summary>
        void FlexEE_Refresh()
        {
            if (!IsFlexEEPair) return;

            // The VO lists are rebuilt first because VO compare reads their checks.
            RestoreSelectedVOList();
            if (FlexlogicEECompareAction == URFlexlogicEE_CompareAction.CompareVOs)
                FlexEE_CompareVOs();
            else
                FlexEE_CompareByLines();
        }

        /// <summary>
        /// Entry by entry, or with IsAlignByVOs each target VO equation beside the source equation of the same VO
        /// </summary>
        void FlexEE_CompareByLines()
        {
            if (!IsFlexEEPair) return;

            // Without alignment, row i of each grid is entry i of each screen, END included.
            if (!IsAlignByVOs)
            {
                SetFlexEERows(Device1SelectedScreen.Settings.ToList(), Device2SelectedScreen.Settings.ToList());
                return;
            }

            List<List<URSetting>> leftEquations = GetVOEquations(Device1SelectedScreen);
            List<List<URSetting>> rightEquations = GetVOEquations(Device2SelectedScreen);
            // Counted before matched equations are removed from rightEquations, for the trailing
            // Skip below.
            int rightEquationEntries = rightEquations.Sum(e => e.Count);
            List<URSetting> leftRows = new List<URSetting>(), rightRows = new List<URSetting>();
            foreach (List<URSetting> leftEquation in leftEquations)
            {
                // Pairs equations by VO number. The match is removed so it is not used twice; a
                // target equation without a match gets blank rows, and unmatched source equations
                // follow with blank target rows.
                List<URSetting> rightEquation = rightEquations.FirstOrDefault(e => GetVONumber(e.Last()) == GetVONumber(leftEquation.Last()));
                rightEquations.Remove(rightEquation);
                AddAlignedRows(leftRows, rightRows, leftEquation, rightEquation ?? new List<URSetting>());
            }
            foreach (List<URSetting> rightEquation in rightEquations)
                AddAlignedRows(leftRows, rightRows, new List<URSetting>(), rightEquation);

            // the entries after the last assignment, END and what follows it
            AddAlignedRows(leftRows, rightRows, Device1SelectedScreen.Settings.Skip(leftEquations.Sum(e => e.Count)).ToList(),
                Device2SelectedScreen.Settings.Skip(rightEquationEntries).ToList());
            SetFlexEERows(leftRows, rightRows);
        }

        static void AddAlignedRows(List<URSetting> leftRows, List<URSetting> rightRows, List<URSetting> left, List<URSetting> right)
        {
            // ToList makes new lists, so padding does not change the lists passed in.
            left = left.ToList();
            right = right.ToList();
            PadRows(left, right);
            leftRows.AddRange(left);
            rightRows.AddRange(right);
        }

        /// <summary>
        /// The k-th checked target VO's equation against the k-th checked source VO's, in list order
        /// </summary>
        public void FlexEE_CompareVOs()
        {
            if (!IsFlexEEPair) return;

            // Sets the field directly, so the property setter's rebuild and its event do not run.
            _FEE_CompareAction = URFlexlogicEE_CompareAction.CompareVOs;
            OnPropertyChanged("FlexlogicEECompareAction");

            List<URVOInfo> targetVOs = VOInfoListTarget.Where(vo => vo.IsSelected).ToList();
            List<URVOInfo> remoteVOs = VOInfoListRemote.Where(vo => vo.IsSelected).ToList();
            List<URSetting> leftRows = new List<URSetting>(), rightRows = new List<URSetting>();
            // For example, two checked target VOs and three checked source VOs give three blocks,
            // and the third has blank target rows.
            for (int k = 0; k < Math.Max(targetVOs.Count, remoteVOs.Count); k++)
            {
                // Each block gets a new done list, so it holds its VO's full nesting even where an
                // earlier block already showed it.
                AddAlignedRows(leftRows, rightRows,
                    k < targetVOs.Count ? GetVOEquationEntries(Device1SelectedScreen, targetVOs[k].VONumber, IsIncludeNesting, new List<int>()) : new List<URSetting>(),
                    k < remoteVOs.Count ? GetVOEquationEntries(Device2SelectedScreen, remoteVOs[k].VONumber, IsIncludeNesting, new List<int>()) : new List<URSetting>());
            }
            SetFlexEERows(leftRows, rightRows);
        }

        static List<URSetting> GetEntryRange(URSection screen, uint entryFrom, uint entryTo)
        {
            // A 1-based, inclusive range: a from of 0 counts as 1 and a to below from gives no
            // entries. From 3 to 5 skips two entries and takes three.
            int from = Math.Max((int)entryFrom, 1);
            return screen.Settings.Skip(from - 1).Take(Math.Max((int)entryTo - from + 1, 0)).ToList();
        }

        /// <summary>
        /// All entries shown; target entries EntryLeftFrom..EntryLeftTo compared with source entries EntryRightFrom..EntryRightTo
        /// </summary>
        public void FlexEE_CompareEntriesWithRange()
        {
            if (!IsFlexEEPair) return;

            ResetCompare(Device1SelectedScreen.Settings.Concat(Device2SelectedScreen.Settings));
            // Only the two ranges are compared, row by row; the grids show every entry, and
            // entries outside the ranges keep the reset state.
            CompareRows(GetEntryRange(Device1SelectedScreen, EntryLeftFrom, EntryLeftTo), GetEntryRange(Device2SelectedScreen, EntryRightFrom, EntryRightTo));
            Device1SelectedScreen.SettingsFlexEE = new ObservableCollection<URSetting>(Device1SelectedScreen.Settings);
            Device2SelectedScreen.SettingsFlexEE = new ObservableCollection<URSetting>(Device2SelectedScreen.Settings);
            FlexlogicEquationEditorEntryRangeChanged?.Invoke(this, EventArgs.Empty);
        }

        public void FlexEE_ResetEntryRange()
        {
            if (!IsFlexEEPair) return;

            EntryLeftFrom = 1;
            // The full lists, from 1 to each screen's entry count.
            EntryLeftTo = (uint)Device1SelectedScreen.Settings.Count;
            EntryRightFrom = 1;
            EntryRightTo = (uint)Device2SelectedScreen.Settings.Count;
            FlexEE_CompareEntriesWithRange();
        }

        /// <summary>
        /// Undo every import and edit of the target's entries
        /// </summary>
        public void FlexEE_RestoreAllEntries()
        {
            uint numberOfSettingsRestored = 0;
            // Restores the whole target screen and everything below it, then refreshes as after
            // any undo.
            UndoImportSettings_AllOnCurrentScreen(ref numberOfSettingsRestored);
        }

        /// <summary>
        /// The chosen entries of the screen, in their order
        /// </summary>
        static List<URSetting> GetEntriesInOrder(URSection screen, List<URSetting> items)
        {
            // Keeps only items of this screen and sorts them by screen position, whatever order
            // the rows were picked in.
            return items.Where(s => screen.Settings.Contains(s)).OrderBy(s => screen.Settings.IndexOf(s)).ToList();
        }

        public void FlexlogicEE_Copy()
        {
            if (Device2SelectedScreen == null) return;
            // Kept as setting objects, so a later paste uses the values they have at paste time.
            _copiedSetingList = GetEntriesInOrder(Device2SelectedScreen, Device2SelectedItemsList);
        }

        /// <summary>
        /// Writes the new entry list into the target's entries as imported values
        /// </summary>
        void FlexEE_ApplyEntries(List<(string Value, uint FlexValue, URSetting From)> entries)
        {
            // Only the first Settings.Count entries are written. Each slot whose value or operand
            // differs becomes an import from entries[i].From.
            for (int i = 0; i < Device1SelectedScreen.Settings.Count; i++)
            {
                URSetting setting = Device1SelectedScreen.Settings[i];
                // Unchanged slots keep their import state, so an edit leaves entries it did not
                // move as they were.
                if (setting.Value != entries[i].Value || setting.FlexValue != entries[i].FlexValue)
                    setting.ImportValue(entries[i].Value, entries[i].FlexValue, entries[i].From);
            }

            UpdateAfterImport();
        }

        List<(string Value, uint FlexValue, URSetting From)> FlexEE_GetEntries()
        {
            // Value, operand and import source of each entry, so unchanged entries keep their
            // source when written back.
            return Device1SelectedScreen.Settings.Select(s => (s.Value, s.FlexValue, s.ImportedFromSetting)).ToList();
        }

        string FlexEE_ListFullMessage()
        {
            return string.Format("The FlexLogic entries would run past the last entry ({0}).", Device1SelectedScreen.Settings.Count);
        }

        /// <summary>
        /// Inserts the copied entries at the position; the later entries move down
        /// </summary>
        bool FlexEE_InsertCopiedEntries(int position, ref string errorMsg)
        {
            List<(string Value, uint FlexValue, URSetting From)> entries = FlexEE_GetEntries();
            entries.InsertRange(position, _copiedSetingList.Select(s => (s.Value, s.FlexValue, s)));
            // The insert is refused when the first END would land at or past the end of the
            // fixed-length list. For example, 10 entries with END at index 7 plus 3 inserted
            // entries before it put END at 10, which fails.
            if (entries.FindIndex(e => e.FlexValue == URConst.FLEXLOGIC_END_OF_LIST) >= Device1SelectedScreen.Settings.Count)
            {
                errorMsg = FlexEE_ListFullMessage();
                return false;
            }

            FlexEE_ApplyEntries(entries);
            return true;
        }

        public bool FlexlogicEE_InsertAbove(ref string errorMsg)
        {
            List<URSetting> selected = GetEntriesInOrder(Device1SelectedScreen, Device1SelectedItemsList);
            if (!IsFlexlogicEquitionEditor || selected.Count == 0 || _copiedSetingList.Count == 0) return false;
            // Inserts at the first chosen entry's index, which moves that entry and the ones after
            // it down.
            return FlexEE_InsertCopiedEntries(Device1SelectedScreen.Settings.IndexOf(selected.First()), ref errorMsg);
        }

        public bool FlexlogicEE_InsertBelow(ref string errorMsg)
        {
            List<URSetting> selected = GetEntriesInOrder(Device1SelectedScreen, Device1SelectedItemsList);
            if (!IsFlexlogicEquitionEditor || selected.Count == 0 || _copiedSetingList.Count == 0) return false;
            // Inserts just after the last chosen entry.
            return FlexEE_InsertCopiedEntries(Device1SelectedScreen.Settings.IndexOf(selected.Last()) + 1, ref errorMsg);
        }

        /// <summary>
        /// Overwrites the entries from the first chosen one with the copied entries
        /// </summary>
        public bool FlexlogicEE_PasteOverwrite(ref string errorMsg)
        {
            List<URSetting> selected = GetEntriesInOrder(Device1SelectedScreen, Device1SelectedItemsList);
            if (!IsFlexlogicEquitionEditor || selected.Count == 0 || _copiedSetingList.Count == 0) return false;

            int position = Device1SelectedScreen.Settings.IndexOf(selected.First());
            // For example, with 10 entries, pasting 4 at position 7 needs slots 7 to 10 and is
            // refused.
            if (position + _copiedSetingList.Count > Device1SelectedScreen.Settings.Count)
            {
                errorMsg = FlexEE_ListFullMessage();
                return false;
            }

            List<(string Value, uint FlexValue, URSetting From)> entries = FlexEE_GetEntries();
            for (int k = 0; k < _copiedSetingList.Count; k++)
                entries[position + k] = (_copiedSetingList[k].Value, _copiedSetingList[k].FlexValue, _copiedSetingList[k]);
            FlexEE_ApplyEntries(entries);
            return true;
        }

        /// <summary>
        /// Deletes the chosen entries; the later entries move up and the list ends in END
        /// </summary>
        public void FlexlogicEE_Delete()
        {
            List<URSetting> selected = GetEntriesInOrder(Device1SelectedScreen, Device1SelectedItemsList);
            if (!IsFlexlogicEquitionEditor || selected.Count == 0) return;

            List<(string Value, uint FlexValue, URSetting From)> entries = FlexEE_GetEntries()
                .Where((entry, i) => !selected.Contains(Device1SelectedScreen.Settings[i])).ToList();
            while (entries.Count < Device1SelectedScreen.Settings.Count)
                entries.Add(("END", URConst.FLEXLOGIC_END_OF_LIST, null));
            FlexEE_ApplyEntries(entries);
        }
        #endregion

        #region Reports
        static void AppendHtmlTable(StringBuilder html, string title, string[] headers, IEnumerable<string[]> rows)
        {
            // The title, headers and cells are HTML-encoded.
            html.AppendFormat("<h2>{0}</h2>\n<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">\n<tr>", WebUtility.HtmlEncode(title));
            foreach (string header in headers)
                html.AppendFormat("<th>{0}</th>", WebUtility.HtmlEncode(header));
            html.Append("</tr>\n");
            foreach (string[] row in rows)
            {
                html.Append("<tr>");
                foreach (string cell in row)
                    html.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(cell));
                html.Append("</tr>\n");
            }
            html.Append("</table>\n");
        }

        static StringBuilder CreateHtmlHeader(string title, string deviceLines)
        {
            StringBuilder html = new StringBuilder();
            // deviceLines is inserted as it is because it holds br tags, so callers encode the
            // device values inside it.
            html.AppendFormat("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"/><title>{0}</title></head>\n<body>\n<h1>{0}</h1>\n<p>{1}</p>\n",
                WebUtility.HtmlEncode(title), deviceLines);
            return html;
        }

        /// <summary>
        /// Each target screen's different settings: name, target value, source value
        /// </summary>
        public bool CreateHtmlReport_ComparisonReport(ref string htmlString, ref string errorMsg)
        {
            StringBuilder html = CreateHtmlHeader("Comparison Report", string.Format("Target device: {0}<br/>Source device: {1}",
                WebUtility.HtmlEncode(URDevice1.DeviceName), WebUtility.HtmlEncode(URDevice2.DeviceName)));
            foreach (URSection screen in URDevice1.AllSections.Where(s => s.IsScreen))
            {
                // Relies on a prior compare; only target settings that differ and have a source
                // partner appear.
                List<URSetting> diffs = screen.Settings.Where(s => s.IsDifferent && s.ComparedSetting != null).ToList();
                if (diffs.Count > 0)
                    AppendHtmlTable(html, screen.SectionName, new[] { "Setting", "Target Value", "Source Value" },
                        diffs.Select(s => new[] { s.SettingName, s.Value, s.ComparedSetting.Value }));
            }
            html.Append("</body>\n</html>\n");
            htmlString = html.ToString();
            return true;
        }

        /// <summary>
        /// Every screen of the target with its settings, imported ones marked
        /// </summary>
        public bool CreateHtmlReport_TargetDeviceReport(ref string htmlString, ref string errorMsg)
        {
            StringBuilder html = CreateHtmlHeader("Target Device Report", string.Format("Device: {0}<br/>Order code: {1}<br/>Version: {2}",
                WebUtility.HtmlEncode(URDevice1.DeviceName), WebUtility.HtmlEncode(URDevice1.DeviceOrderCode), URDevice1.DeviceVersion));
            foreach (URSection screen in URDevice1.AllSections.Where(s => s.IsScreen))
            {
                // Every screen gets a table, even one with no settings, and imported rows show the
                // value from before the import.
                AppendHtmlTable(html, screen.SectionName, new[] { "Setting", "Value", "Imported" },
                    screen.Settings.Select(s => new[] { s.SettingName, s.Value, s.IsImported ? "Imported (original value: " + s.OriginalValue + ")" : string.Empty }));
            }
            html.Append("</body>\n</html>\n");
            htmlString = html.ToString();
            return true;
        }
        #endregion
    }
}
