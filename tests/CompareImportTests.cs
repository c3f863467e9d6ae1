/*
 * Tests comparing a target device (URDevice1) with a source device (URDevice2) through
 * vm_DeviceImport, and then importing, undoing and validating the copied settings. Most tests
 * start from TestFiles.LoadAndCompare, which returns a view model with both devices loaded and
 * compared, and passes back the folder that holds the data files. The expected numbers all come
 * from those files: 17 differences and 1 mismatch after the compare, 16 settings copied by a full
 * import, and 4 invalid values after validation. Several tests make a chain of calls on one view
 * model, so each assertion depends on the state the earlier calls left behind.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoldaNia.Model;
using SoldaNia.ViewModel;
using Xunit;

namespace SoldaNia.Tests
{
    public class CompareImportTests
    {
        /// <summary>
        /// Finds a setting by name anywhere in the device. First throws when no setting has the
        /// name, so a setting renamed in the data files fails the test here. Where a name repeats,
        /// as Trip Output does, the first one wins.
        /// </summary>
        static URSetting Setting(URDevice device, string name)
        {
            return device.AllSettings.First(s => s.SettingName == name);
        }

        /// <summary>
        /// Finds a section by name among all of the device's sections, with the same First rule as
        /// Setting.
        /// </summary>
        static URSection Screen(URDevice device, string name)
        {
            return device.AllSections.First(s => s.SectionName == name);
        }

        [Fact]
        public void CompareDevices_CountsMarksAndChecksTheDifferences()
        {
            string folder;
            // The folder is passed back so that later steps can write files into it or read files
            // from it.
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);

            // Both counts are fixed by the data files: 17 differing settings and one mismatch.
            Assert.Equal(17u, vm.NumberOfDiffs);
            Assert.Equal(1u, vm.NumberOfMismatches);
            URSetting flash = Setting(vm.URDevice1, "Flash Message Time");
            Assert.True(flash.IsDifferent);
            // The compare links a target setting to the same source object, not to a copy, so the
            // test uses Same instead of Equal.
            Assert.Same(Setting(vm.URDevice2, "Flash Message Time"), flash.ComparedSetting);
            // A differing source setting comes out of the compare already checked for import. The
            // equal Default Message below stays unchecked.
            Assert.True(flash.ComparedSetting.IsSelected);
            Assert.False(Setting(vm.URDevice1, "Default Message").IsDifferent);
            Assert.False(Setting(vm.URDevice2, "Default Message").IsSelected);
            // A setting that exists only in the target has no partner, so its ComparedSetting is
            // left null.
            Assert.Null(Setting(vm.URDevice1, "Only In Target").ComparedSetting);
            // Selection also reaches sections: the source's Grouped Elements section is expected
            // to be selected after the compare.
            Assert.True(Screen(vm.URDevice2, "Grouped Elements").IsSelected);
        }

        [Fact]
        public void CompareDevices_MatchesTheKthSettingOfALabelIDWithTheKth()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            // Trip Output appears more than once on this screen. The Where keeps screen order, so
            // index k is the k-th occurrence.
            List<URSetting> trips = Screen(vm.URDevice1, "Setting Group 1").Settings.Where(s => s.SettingName == "Trip Output").ToList();

            // Pairing goes by occurrence. The first Trip Output meets the first one in the source
            // and is equal. The second meets the second one, which differs and holds Op 3.
            Assert.False(trips[0].IsDifferent);
            Assert.True(trips[1].IsDifferent);
            Assert.Equal("Op 3", trips[1].ComparedSetting.Value);
        }

        [Fact]
        public void GetFirstScreenWithDifference_SelectsItInBothDevices()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            int screenChanged = 0;
            // Counts how often the view model reports that it changed the target's selected screen
            // on its own.
            vm.Device1SelectedScreenChangedByVM += (s, e) => screenChanged++;

            vm.GetFirstScreenWithDifference();

            // One call raises the event once and also selects the matching source screen. Display
            // Properties is the first screen with a difference in the data.
            Assert.Equal(1, screenChanged);
            Assert.Equal("Display Properties", vm.Device1SelectedScreen.SectionName);
            Assert.Same(Screen(vm.URDevice2, "Display Properties"), vm.Device2SelectedScreen);
        }

        [Fact]
        public void CompareTwoScreens_ComparesScreensOfDifferentIDs()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            // Two screens with different IDs are chosen by hand, one in each device.
            vm.Device1SelectedScreen = Screen(vm.URDevice1, "Setting Group 1");
            vm.Device2SelectedScreen = Screen(vm.URDevice2, "Setting Group 2");

            // After comparing only these two screens, the counts describe just this pair: one
            // difference and no mismatch.
            vm.CompareTwoScreens_BetweenGroupsOrDataset();

            Assert.Equal(1u, vm.NumberOfDiffs);
            Assert.Equal(0u, vm.NumberOfMismatches);
            uint copied = 0;
            string errorMsg = string.Empty;
            // Results come back through the ref arguments: copied gets the number of settings
            // copied and errorMsg gets any message.
            vm.ImportSettings_CurrentScreen(ref copied, ref errorMsg);
            Assert.Equal(1u, copied);
            // The target screen's first setting now holds the source value 3.00.
            Assert.Equal("3.00", vm.Device1SelectedScreen.Settings[0].Value);

            // the two screens stay paired after the import
            Assert.Equal(0u, vm.NumberOfDiffs);
            // The pairing made by the screen-to-screen compare survives the import. That is why
            // the differences drop to zero and a second import finds nothing to copy.
            Assert.Same(vm.Device2SelectedScreen.Settings[0], vm.Device1SelectedScreen.Settings[0].ComparedSetting);
            // copied held 1 and is expected to end at 0, so the call sets the count rather than
            // adding to it.
            vm.ImportSettings_CurrentScreen(ref copied, ref errorMsg);
            Assert.Equal(0u, copied);
        }

        [Fact]
        public void ImportAll_ThenSaveWithMarksAndLoadBack()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            uint copied = 0;

            // Copies every checked source difference into the target.
            vm.ImportAllSettings(ref copied);

            // 16 of the 17 differences are copied, and the one left over keeps NumberOfDiffs at 1.
            Assert.Equal(16u, copied);
            Assert.True(vm.HasImportedSetting());
            Assert.Equal("C60-H00", Setting(vm.URDevice1, "Order Code").Value);
            Assert.Equal(1u, vm.NumberOfDiffs);
            string errorMsg = string.Empty;
            string targetPath = Path.Combine(folder, "Target.xml");
            // The third argument, true, makes the save write the import marks, as the text checks
            // below show. The save in DeviceFileTests passes false, and no IsImported mark appears
            // there.
            Assert.True(vm.URDevice1.SaveSettingsToXMLFile(targetPath, ref errorMsg, true));

            string saved = File.ReadAllText(targetPath);
            // An imported setting is written with its value before the import in OriginalValue and
            // with its validity flag. Its screen is written with HasImportedSettings.
            Assert.Contains("labelID=\"Port Mode\" value=\"Redundant\" SettingType=\"Text\" IsImported=\"true\" IsImportedValueValid=\"true\" OriginalValue=\"Independent\"", saved);
            Assert.Contains("screenEnglishName=\"Network Port 1\" HasImportedSettings=\"true\"", saved);
            // The IED file entry is written back exactly as it was read.
            Assert.Contains("<IED FileName=\"Pub1.cid\" />", saved);
            // A fresh view model that loads the saved file sees the imported 20.0, not the old
            // value.
            vm_DeviceImport reloaded = new vm_DeviceImport();
            Assert.True(reloaded.LoadDevice1SettingFile(targetPath, ref errorMsg));
            Assert.Equal("20.0", Setting(reloaded.URDevice1, "Flash Message Time").Value);
        }

        [Fact]
        public void ImportScreenSectionAndRows_CopyOnlyWhatTheyCover()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            uint copied = 0;
            string errorMsg = string.Empty;

            vm.Device1SelectedScreen = Screen(vm.URDevice1, "Display Properties");
            vm.ImportSettings_CurrentScreen(ref copied, ref errorMsg);
            // Two settings of Display Properties are copied. One read-only setting is left
            // unchanged, and errorMsg reports the count.
            Assert.Equal(2u, copied);
            Assert.Equal("1 read-only settings were not imported.", errorMsg);

            vm.Device1SelectedScreen = Screen(vm.URDevice1, "Grouped Elements");
            // ImportSettingsForSection works on the selected section and the screens below it.
            // Here it copies two settings, one of them the first setting of Setting Group 2.
            vm.ImportSettingsForSection(ref copied, ref errorMsg);
            Assert.Equal(2u, copied);
            Assert.Equal("3.00", Screen(vm.URDevice1, "Setting Group 2").Settings[0].Value);

            // rows chosen in the target grid are imported, checked or not
            URSetting portMode = Setting(vm.URDevice1, "Port Mode");
            // The check box on the source partner is cleared first, which is the case the row
            // import has to ignore.
            portMode.ComparedSetting.IsSelected = false;
            vm.Device1SelectedItemsList = new List<URSetting> { portMode };
            // Unlike the screen and section imports, the row import returns its count instead of
            // filling a ref argument.
            Assert.Equal(1u, vm.ImportSettings_SelectedOnCurrentScreen());
            Assert.Equal("Redundant", portMode.Value);
            // Importing into Port Mode also marks the enclosing section Product Setup, not just
            // the screen.
            Assert.True(Screen(vm.URDevice1, "Product Setup").HasImportedSettings);
        }

        [Fact]
        public void SourceCheckBoxes_ChooseWhatImportAllCopies()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            // The top section of the source tree, used below to uncheck the whole tree at once.
            URSection sourceTop = vm.URDevice2.SettingSectionList[0];
            vm.Device2SelectedScreen = Screen(vm.URDevice2, "Display Properties");
            // Right after the compare, the select-all box of the chosen source screen reads
            // checked.
            Assert.True(vm.IsSelectAllChecked);

            // Unchecking every difference on the screen clears the screen's own mark. Its parent
            // Product Setup stays checked.
            vm.SelectAllDiffSettingsOnCurrentScreen(false);
            Assert.False(vm.IsSelectAllChecked);
            Assert.False(vm.Device2SelectedScreen.IsSelected);
            Assert.True(Screen(vm.URDevice2, "Product Setup").IsSelected);

            // The top section is unchecked first and then only Network Port 1 is checked again, so
            // Grouped Elements ends up unchecked.
            vm.SelectDevice2Section(sourceTop, false);
            vm.SelectDevice2Section(Screen(vm.URDevice2, "Network Port 1"), true);
            Assert.False(Screen(vm.URDevice2, "Grouped Elements").IsSelected);
            uint copied = 0;
            // Only checked source settings are copied, which here is one setting: Port Mode.
            vm.ImportAllSettings(ref copied);
            Assert.Equal(1u, copied);
            Assert.True(Setting(vm.URDevice1, "Port Mode").IsImported);
        }

        [Fact]
        public void Undo_RowsScreenSectionAndAll()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            uint copied = 0, restored = 0;
            // Everything is imported first, so each undo below has marks to remove.
            vm.ImportAllSettings(ref copied);

            vm.Device1SelectedScreen = Screen(vm.URDevice1, "Display Properties");
            vm.Device1SelectedItemsList = new List<URSetting> { Setting(vm.URDevice1, "Language") };
            // The row undo touches only the chosen Language row. Flash Message Time on the same
            // screen stays imported.
            vm.UndoImportSettings_SelectedOnCurrentScreen();
            Assert.Equal("English", Setting(vm.URDevice1, "Language").Value);
            Assert.True(Setting(vm.URDevice1, "Flash Message Time").IsImported);

            // The screen undo restores the one import left on the screen and clears the screen
            // mark. NumberOfDiffs goes from 1 after the import to 3, because Language and Flash
            // Message Time differ again.
            vm.UndoImportSettings_AllOnCurrentScreen(ref restored);
            Assert.Equal(1u, restored);
            Assert.False(vm.Device1SelectedScreen.HasImportedSettings);
            Assert.Equal(3u, vm.NumberOfDiffs);

            vm.Device1SelectedScreen = Screen(vm.URDevice1, "Product Setup");
            // Display Properties has already been undone, so the undo of Product Setup restores
            // only Port Mode.
            vm.RestoreSettingsForSection(ref restored);
            Assert.Equal(1u, restored);
            Assert.Equal("Independent", Setting(vm.URDevice1, "Port Mode").Value);

            restored = 0;
            vm.RestoreAllSettingsForTargetDevice(ref restored);
            // 16 imports minus the 3 already undone leaves 13 to restore. Restoring them brings
            // back all 17 differences.
            Assert.Equal(13u, restored);
            Assert.False(vm.HasImportedSetting());
            Assert.Equal(17u, vm.NumberOfDiffs);
        }

        [Fact]
        public void ValidateAll_ListsEachInvalidImportedValue()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            uint copied = 0;
            vm.ImportAllSettings(ref copied);
            int statusChanged = 0;
            // Counts how many times ValidateStatusChanged is raised by a single ValidateAll.
            vm.ValidateStatusChanged += (s, e) => statusChanged++;
            string errorMsg = string.Empty;

            // ValidateAll returns false when any imported value is invalid. It fills ErrorList
            // with one entry per invalid setting, each one giving the setting and its screen.
            Assert.False(vm.ValidateAll(ref errorMsg));

            Assert.Equal(1, statusChanged);
            Assert.False(vm.IsValidationOK);
            Assert.Equal("Validation failed: 4 imported settings are not valid.", errorMsg);
            Assert.Equal(new[] { "Flash Message Time", "Language", "Logical Device 2 Name", "RxGOOSE1 Check Time" },
                vm.ErrorList.Select(e => e.ErrorSetting.SettingName));
            Assert.Equal("Display Properties", vm.ErrorList[0].ErrorScreen.SectionName);
            // A failed number keeps its message on the setting, and its value before the import in
            // OriginalValue.
            Assert.Equal("Value 20.0 is out of range 0.5 to 10.0", vm.ErrorList[0].ErrorSetting.ErrorMsg);
            Assert.Equal("1.0", vm.ErrorList[0].ErrorSetting.OriginalValue);
            // An enum value is checked against the target's own list of choices, which does not
            // yet include Spanish.
            Assert.Equal("Value Spanish is not one of the target device's choices", vm.ErrorList[1].ErrorSetting.ErrorMsg);
            Assert.StartsWith("Logical device name LLLL", vm.ErrorList[2].ErrorSetting.ErrorMsg);
            Assert.EndsWith("is longer than 64 characters", vm.ErrorList[2].ErrorSetting.ErrorMsg);

            // the enum lists of the target's folder hold Spanish
            vm.LoadTagetDeviceLists(folder, vm.URDevice1.DeviceOrderCode, vm.URDevice1.DeviceVersion);
            // Once the lists are loaded, Spanish passes, so three of the four errors remain.
            Assert.False(vm.ValidateAll(ref errorMsg));
            Assert.Equal(3, vm.ErrorList.Count);
        }

        [Fact]
        public void UndoErrorItems_RxGOOSEScreenAsAWholeAndTheListKeptUpToDate()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            uint copied = 0;
            vm.ImportAllSettings(ref copied);
            string errorMsg = string.Empty;
            vm.ValidateAll(ref errorMsg);

            // Only the errors on RxGOOSE message screens are chosen.
            vm.SelectedErrorsList = vm.ErrorList.Where(e => e.ErrorScreen.IsRxGOOSEMessageScreen).ToList();
            // Undoing that error restores the whole RxGOOSE screen, including RxGOOSE1 ID, which
            // was valid. One error goes and three remain.
            vm.UndoImportSettings_SelectedErrorItem();

            Assert.Equal("Pub1", Setting(vm.URDevice1, "RxGOOSE1 ID").Value);
            Assert.Equal("10", Setting(vm.URDevice1, "RxGOOSE1 Check Time").Value);
            Assert.Equal(3, vm.ErrorList.Count);

            // Undoing every error empties the list, and the next validation succeeds.
            vm.UndoImportSettings_AllErrorItems();
            Assert.Empty(vm.ErrorList);
            Assert.Equal("Ctrl", Setting(vm.URDevice1, "Logical Device 2 Name").Value);
            Assert.True(vm.ValidateAll(ref errorMsg));
            Assert.True(vm.IsValidationOK);
        }

        [Fact]
        public void UndoLogicalDevice_RestoresTheLogicalNodesThatNameIt()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            uint copied = 0;
            vm.ImportAllSettings(ref copied);
            URSetting logicalDevice = Setting(vm.URDevice1, "Logical Device 1 Name");
            // After the import, the logical node setting carries the imported logical device name
            // ProtNew.
            Assert.Equal("ProtNew", Setting(vm.URDevice1, "PTOC1 Logical Device").Value);

            // Undoing one logical device name also restores the logical node settings that carried
            // its imported name. Logical Device 2 Name stays imported.
            vm.URDevice1.UndoImport_LogicalDeviceInAllLogicaldevicesScreen(Screen(vm.URDevice1, "Logical Devices"), logicalDevice);

            Assert.Equal("Prot", logicalDevice.Value);
            Assert.Equal("Prot", Setting(vm.URDevice1, "PTOC1 Logical Device").Value);
            Assert.False(Setting(vm.URDevice1, "PTOC1 Logical Device").IsImported);
            Assert.True(Setting(vm.URDevice1, "Logical Device 2 Name").IsImported);
        }

        [Fact]
        public void CommandLineSequence_SavesOnlyValidImportsAndCopiesThePublisherIEDs()
        {
            // This test loads and compares by hand. The target is moved into its own folder so
            // that the publisher file copied next to it can be checked.
            string folder = TestFiles.CopyData();
            string targetFolder = Path.Combine(folder, "target");
            Directory.CreateDirectory(targetFolder);
            string targetPath = Path.Combine(targetFolder, "Target.xml");
            File.Move(Path.Combine(folder, "Target.xml"), targetPath);
            vm_DeviceImport vm = new vm_DeviceImport();
            string errorMsg = string.Empty;
            Assert.True(vm.LoadDevice1SettingFile(targetPath, ref errorMsg));
            // The order is: load the target, load the enum lists from the target's folder, load
            // the source, then compare.
            vm.LoadTagetDeviceLists(targetFolder, vm.URDevice1.DeviceOrderCode, vm.URDevice1.DeviceVersion);
            Assert.True(vm.LoadDevice2SettingFile(Path.Combine(folder, "Source.xml"), ref errorMsg));

            vm.CompareDevices(true);
            // Unchecking RxGOOSE1 Check Time keeps it out of the import, so three invalid values
            // remain instead of four.
            Setting(vm.URDevice2, "RxGOOSE1 Check Time").IsSelected = false;
            uint copied = 0;
            vm.ImportAllSettings(ref copied);
            Assert.False(vm.ValidateAll(ref errorMsg));
            Assert.Equal(3, vm.ErrorList.Count);

            vm.UndoImportSettings_AllErrorItems();
            Assert.True(vm.ValidateAll(ref errorMsg));
            // The save comes only after every invalid import has been undone, so only valid
            // imports reach the file.
            Assert.True(vm.URDevice1.SaveSettingsToXMLFile(targetPath, ref errorMsg, true));
            // Runs after the save. The imported RxGOOSE ID Pub2 leads to Pub2.cid being placed
            // next to the target, and the test expects its text to be publisher.
            vm.CopyPublisherIEDsIfNeeded();

            Assert.Contains("value=\"Pub2\"", File.ReadAllText(targetPath));
            Assert.Equal("publisher", File.ReadAllText(Path.Combine(targetFolder, "Pub2.cid")).Trim());
        }
    }
}
