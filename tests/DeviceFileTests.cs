/*
 * Tests reading and writing device setting files through vm_DeviceImport and URDevice: header
 * fields, the tree of sections, screens and settings, failed loads, finding sections by ID,
 * expanding the tree, keyword search, saving, and merging enum lists from other files. Most tests
 * start from TestFiles.LoadBoth, which gives a view model whose URDevice1 was read from Target.xml
 * in the returned folder.
 */
using System;
using System.IO;
using System.Linq;
using SoldaNia.Model;
using SoldaNia.ViewModel;
using Xunit;

namespace SoldaNia.Tests
{
    public class DeviceFileTests
    {
        [Fact]
        public void LoadBothDevices_ReadsHeaderAndSectionTree()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadBoth(out folder);

            Assert.Equal("Feeder 1", vm.URDevice1.DeviceName);
            Assert.Equal("C60-H00", vm.URDevice1.DeviceOrderCode);
            // DeviceVersion is read as the number 790, while the order code stays text.
            Assert.Equal(790, vm.URDevice1.DeviceVersion);
            Assert.Equal("Site 1/Feeder 1", vm.URDevice1.DeviceALDAVOPath);
            Assert.Equal(Path.Combine(folder, "Target.xml"), vm.URDevice1.DeviceXMLFilePath);
            Assert.Equal("Feeder 2", vm.URDevice2.DeviceName);

            // Target.xml has one top section, Settings. Its first child is a plain section, and
            // the first child of that section is the screen Display Properties, which holds
            // settings.
            URSection top = Assert.Single(vm.URDevice1.SettingSectionList);
            Assert.Equal("Settings", top.SectionID);
            URSection display = top.Sections[0].Sections[0];
            Assert.Equal("Display Properties", display.SectionName);
            Assert.True(display.IsScreen);
            Assert.False(top.Sections[0].IsScreen);
            // Settings keep the order they have in the file, and Order Code at index 2 is
            // read-only.
            Assert.Equal(new[] { "Flash Message Time", "Language", "Order Code", "Default Message", "Only In Target" },
                display.Settings.Select(s => s.SettingName));
            Assert.Equal(UR_SETTING_TYPE.Number, display.Settings[0].SettingType);
            Assert.True(display.Settings[2].IsReadonly);
        }

        [Fact]
        public void LoadAgain_ReplacesTheLoadedDevice()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadBoth(out folder);
            string errorMsg = string.Empty;

            // Loading again into URDevice1 replaces its tree instead of adding to it, so there is
            // still one top section.
            Assert.True(vm.LoadDevice1SettingFile(Path.Combine(folder, "Source.xml"), ref errorMsg));

            Assert.Equal("Feeder 2", vm.URDevice1.DeviceName);
            Assert.Single(vm.URDevice1.SettingSectionList);
        }

        [Fact]
        public void LoadFileThatIsNotXml_FailsWithTheParsersMessage()
        {
            string folder = TestFiles.CopyData();
            string path = Path.Combine(folder, "Broken.xml");
            // A file that is not XML makes the load return false, puts the parser's message in
            // errorMsg, and leaves URDevice1 with no sections.
            File.WriteAllText(path, "this is not xml");
            vm_DeviceImport vm = new vm_DeviceImport();
            string errorMsg = string.Empty;

            Assert.False(vm.LoadDevice1SettingFile(path, ref errorMsg));
            Assert.NotEqual(string.Empty, errorMsg);
            Assert.Empty(vm.URDevice1.SettingSectionList);
        }

        [Fact]
        public void FindSectionBasedOnSectionID_JoinsTheEnglishNamesFromTheTop()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadBoth(out folder);

            URSection target = vm.URDevice1.FindSectionBasedOnSectionID(URConst.NetworkScreen_1_ID);
            // The ID found in the target also finds the matching screen in the source, whose Port
            // Mode holds Redundant.
            URSection source = vm.URDevice2.FindSectionBasedOnSectionID(target.SectionID);

            Assert.Equal("Network Port 1", target.SectionName);
            Assert.Equal("Redundant", source.Settings[0].Value);
            // The ID Settings followed by a name that no section has returns null rather than
            // throwing.
            Assert.Null(vm.URDevice1.FindSectionBasedOnSectionID("SettingsNo Such Screen"));
        }

        [Fact]
        public void SetItemExpanded_ExpandsAndCollapsesEverySectionBelow()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadBoth(out folder);
            URSection productSetup = vm.URDevice1.SettingSectionList[0].Sections[0];

            // Expanding works down from the section it is called on and reaches every section
            // below it.
            productSetup.SetItemExpanded(true);
            Assert.All(productSetup.AllSections, s => Assert.True(s.IsExpanded));

            productSetup.SetItemExpanded(false);
            Assert.All(productSetup.AllSections, s => Assert.False(s.IsExpanded));
            // Collapsing Product Setup does not collapse the top section above it.
            Assert.True(vm.URDevice1.SettingSectionList[0].IsExpanded);
        }

        [Fact]
        public void Search_MarksBothDevicesAndSelectsTheFirstScreenFound()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadBoth(out folder);
            int screenChanged = 0;
            vm.Device1SelectedScreenChangedByVM += (s, e) => screenChanged++;

            // Setting SearchKeywords runs the search. A setting matches only if it contains every
            // word, with case ignored; here Port Mode with the value Independent matches both
            // words. The first screen with a match becomes the target's selected screen.
            vm.SearchKeywords = "PORT independent";

            Assert.Equal(1, screenChanged);
            Assert.Equal("Network Port 1", vm.Device1SelectedScreen.SectionName);
            Assert.True(vm.Device1SelectedScreen.Settings[0].HasSearchKeyword);
            URSection targetTop = vm.URDevice1.SettingSectionList[0];
            // A match also marks each enclosing section, so Product Setup is marked and its
            // sibling is not.
            Assert.True(targetTop.Sections[0].HasSearchKeyword);
            Assert.False(targetTop.Sections[1].HasSearchKeyword);
            // the source's value is "Redundant": its setting matches one word only
            Assert.False(vm.URDevice2.FindSectionBasedOnSectionID(URConst.NetworkScreen_1_ID).HasSearchKeyword);

            // A new search moves the selection to its first match and also selects the matching
            // setting.
            vm.SearchKeywords = "flash";
            Assert.Equal("Display Properties", vm.Device1SelectedScreen.SectionName);
            Assert.Equal("Flash Message Time", vm.Device1SelectedSetting.SettingName);

            // An empty search marks everything in both devices as matching. Across the three
            // searches, the event fires twice.
            vm.SearchKeywords = string.Empty;
            Assert.All(vm.URDevice1.AllSections, s => Assert.True(s.HasSearchKeyword));
            Assert.All(vm.URDevice2.AllSettings, s => Assert.True(s.HasSearchKeyword));
            Assert.Equal(2, screenChanged);
        }

        [Fact]
        public void SaveTarget_WritesValuesAndKeepsWhatIsNotModelled()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadBoth(out folder);
            // Changing a value in memory is enough for the save to write it.
            vm.URDevice1.AllSettings.First(s => s.SettingName == "Port Mode").Value = "Failover";
            string savedPath = Path.Combine(folder, "Target_saved.xml");
            string errorMsg = string.Empty;

            // false leaves out the import marks, as the DoesNotContain check shows.
            Assert.True(vm.URDevice1.SaveSettingsToXMLFile(savedPath, ref errorMsg, false));

            string saved = File.ReadAllText(savedPath);
            // The IED entry, the diagram data and the enum type attributes must all survive the
            // save.
            Assert.Contains("<IED FileName=\"Pub1.cid\" />", saved);
            Assert.Contains("<SettingData>target diagram</SettingData>", saved);
            Assert.Contains("<EnumType FormatIndex=\"3\"", saved);
            Assert.DoesNotContain(URConst.XMLNode_Setting_IsImported, saved);
            URDevice reloaded = new URDevice();
            // A bare URDevice, without the view model, reads the saved file back.
            Assert.True(reloaded.LoadSettingsFromXMLFile(savedPath, ref errorMsg));
            Assert.Equal("Failover", reloaded.FindSectionBasedOnSectionID(URConst.NetworkScreen_1_ID).Settings[0].Value);
        }

        [Fact]
        public void LoadTagetDeviceLists_AddsTheEnumListsOfFilesWithTheSameOrderCodeAndVersion()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadBoth(out folder);

            // With order code C60-H99, nothing is added, and enum list 3 keeps its three choices.
            vm.LoadTagetDeviceLists(folder, "C60-H99", 790);
            Assert.Equal(new[] { "English", "French", "Chinese" }, vm.URDevice1.EnumTypeList[3]);

            // With the target's own order code and version, Spanish from another file in the
            // folder is added after the existing choices.
            vm.LoadTagetDeviceLists(folder, vm.URDevice1.DeviceOrderCode, vm.URDevice1.DeviceVersion);
            Assert.Equal(new[] { "English", "French", "Chinese", "Spanish" }, vm.URDevice1.EnumTypeList[3]);
        }
    }
}
