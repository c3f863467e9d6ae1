/*
 * Tests for the FlexLogic equation editor: comparing target and source entries one by one, aligned
 * by VOs, within entry ranges and VO against VO, plus copy, insert, paste and delete and their
 * undo. Most tests select the target's FlexLogic screen and the source screen with the same ID,
 * which puts the view model into editor mode. Entry numbers in ranges and in ChooseRows start at
 * 1, while Settings and SettingsFlexEE are indexed from 0. After the last equation, each list is
 * filled with END entries that carry FLEXLOGIC_END_OF_LIST. The last test covers the single line
 * diagram screen instead.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SoldaNia.Model;
using SoldaNia.ViewModel;
using Xunit;

namespace SoldaNia.Tests
{
    public class FlexLogicTests
    {
        /// <summary>
        /// The value shown by entries after the last equation.
        /// </summary>
        const string END = "END";

        /// <summary>
        /// Both devices compared, the FlexLogic screens selected as the trees select them
        /// </summary>
        static vm_DeviceImport SelectFlexLogicScreens()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            vm.Device1SelectedScreen = vm.URDevice1.AllSections.First(s => s.IsFlexlogicEditorScreen);
            vm.Device2SelectedScreen = vm.URDevice2.FindSectionBasedOnSectionID(vm.Device1SelectedScreen.SectionID);
            // Selecting a FlexLogic screen turns editor mode on.
            Assert.True(vm.IsFlexlogicEquitionEditor);
            return vm;
        }

        static string[] Values(IEnumerable<URSetting> rows)
        {
            return rows.Select(s => s.Value).ToArray();
        }

        static bool[] Differences(IEnumerable<URSetting> rows)
        {
            return rows.Select(s => s.IsDifferent).ToArray();
        }

        static void ChooseRows(vm_DeviceImport vm, int[] targetEntries, int[] sourceEntries)
        {
            // Entry numbers start at 1, as in the editor, so entry 3 is Settings[2].
            vm.Device1SelectedItemsList = targetEntries.Select(i => vm.Device1SelectedScreen.Settings[i - 1]).ToList();
            vm.Device2SelectedItemsList = sourceEntries.Select(i => vm.Device2SelectedScreen.Settings[i - 1]).ToList();
        }

        [Fact]
        public void CompareByLines_EntryByEntry()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();

            // Each side has eight entries. The first six differ, and the two END entries at the
            // end match.
            Assert.Equal(8, vm.Device1SelectedScreen.SettingsFlexEE.Count);
            Assert.Equal(new[] { true, true, true, true, true, true, false, false }, Differences(vm.Device1SelectedScreen.SettingsFlexEE));
            // When comparing by position, the first target entry is paired with the first source
            // entry.
            Assert.Same(vm.Device2SelectedScreen.Settings[0], vm.Device1SelectedScreen.Settings[0].ComparedSetting);
        }

        [Fact]
        public void CompareByLines_AlignedByVOs_PutsEachVOBesideTheSameVOWithBlankRows()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();

            // Aligning by VOs pads the lists with blank rows so that each VO's equation sits
            // beside the same VO on the other side. Both lists grow from 8 rows to 10.
            vm.IsAlignByVOs = true;

            Assert.Equal(new[] { "Virt Ip 1 On (VI1)", "= Virt Op 1 (VO1)", "Virt Op 1 On (VO1)", "= Virt Op 2 (VO2)", "", "", END, END, END, END },
                Values(vm.Device1SelectedScreen.SettingsFlexEE));
            Assert.Equal(new[] { "Virt Ip 1 On (VI1)", "= Virt Op 1 (VO1)", "Virt Ip 2 On (VI2)", "= Virt Op 2 (VO2)", "Virt Ip 3 On (VI3)", "= Virt Op 3 (VO3)", END, END, "", "" },
                Values(vm.Device2SelectedScreen.SettingsFlexEE));
            // blank rows are not marked; an entry beside one is
            Assert.Equal(new[] { false, false, true, false, false, false, false, false, true, true }, Differences(vm.Device1SelectedScreen.SettingsFlexEE));
            // The source's VI3 entry at row 5 faces a blank target row and is marked.
            Assert.True(vm.Device2SelectedScreen.SettingsFlexEE[4].IsDifferent);

            vm.IsAlignByVOs = false;
            // Turning alignment off removes the blank rows again.
            Assert.Equal(8, vm.Device2SelectedScreen.SettingsFlexEE.Count);
        }

        [Fact]
        public void CompareEntriesWithRange_ComparesOnlyTheRangesAndResetRestoresAll()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();
            int rangeChanged = 0;
            vm.FlexlogicEquationEditorEntryRangeChanged += (s, e) => rangeChanged++;
            // The ranges include both ends: target entries 1 to 2 against source entries 3 to 5.
            vm.EntryLeftFrom = 1;
            vm.EntryLeftTo = 2;
            vm.EntryRightFrom = 3;
            vm.EntryRightTo = 5;

            // Two target entries are compared with three source entries. No target entry is
            // marked, only source entry 5, the one without a partner, is marked, and the range
            // event is raised once.
            vm.FlexEE_CompareEntriesWithRange();

            Assert.Equal(1, rangeChanged);
            Assert.Equal(new[] { false, false, false, false, false, false, false, false }, Differences(vm.Device1SelectedScreen.SettingsFlexEE));
            Assert.Equal(new[] { false, false, false, false, true, false, false, false }, Differences(vm.Device2SelectedScreen.SettingsFlexEE));

            // Reset sets every range back to 1 through 8, the full entry count, and compares all
            // entries as at the start.
            vm.FlexEE_ResetEntryRange();
            Assert.Equal(2, rangeChanged);
            Assert.Equal(new uint[] { 1, 8, 1, 8 }, new[] { vm.EntryLeftFrom, vm.EntryLeftTo, vm.EntryRightFrom, vm.EntryRightTo });
            Assert.Equal(new[] { true, true, true, true, true, true, false, false }, Differences(vm.Device1SelectedScreen.SettingsFlexEE));
        }

        [Fact]
        public void VOLists_AreBuiltFromTheEntriesAndSorted()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();

            // The target's equations end in VO1 and VO2, and the source's in VO1 to VO3.
            // NumberOfEntries counts the entries of one VO's equation, which is two for VO2.
            Assert.Equal(new[] { 1, 2 }, vm.VOInfoListTarget.Select(vo => vo.VONumber));
            Assert.Equal(new[] { 1, 2, 3 }, vm.VOInfoListRemote.Select(vo => vo.VONumber));
            Assert.Equal("Virt Op 2 (VO2)", vm.VOInfoListTarget[1].VOName);
            Assert.Equal(2, vm.VOInfoListTarget[1].NumberOfEntries);
            // sorting moves the whole records
            Assert.All(vm.VOInfoListRemote, vo => Assert.Equal(1, vo.EntryBackground));
            // Sorting by VONumber puts VO1 first. IsVORemoved moves with its record, so the flags
            // come out as false, true.
            ObservableCollection<URVOInfo> voList = new ObservableCollection<URVOInfo> { new URVOInfo { VONumber = 3, IsVORemoved = true }, new URVOInfo { VONumber = 1 } };
            URVOInfo.SortVOInfoList(voList);
            Assert.Equal(new[] { false, true }, voList.Select(vo => vo.IsVORemoved));
        }

        [Fact]
        public void CompareVOs_KthCheckedTargetVOAgainstKthCheckedSourceVO_WithAndWithoutNesting()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();
            int actionChanged = 0;
            vm.FlexlogicEquationEditorCompareActionChanged += (s, e) => actionChanged++;
            // Setting the compare action raises its change event once.
            vm.FlexlogicEECompareAction = URFlexlogicEE_CompareAction.CompareVOs;
            Assert.Equal(1, actionChanged);
            // VO2 is checked on the target. On the source, VO3 is moved to the front and checked,
            // then VO1 is checked, so the checked source VOs are VO3 and VO1 in list order.
            vm.VOInfoListTarget[1].IsSelected = true;
            vm.VOInfoListRemote[2].IsSelected = true;
            vm.VOInfoListRemote.Move(2, 0);
            vm.VOInfoListRemote[1].IsSelected = true;

            vm.FlexEE_CompareVOs();

            // Without nesting, VO2's equation faces VO3's, and the target gets two blank rows
            // facing VO1's equation.
            Assert.Equal(new[] { "Virt Op 1 On (VO1)", "= Virt Op 2 (VO2)", "", "" }, Values(vm.Device1SelectedScreen.SettingsFlexEE));
            Assert.Equal(new[] { "Virt Ip 3 On (VI3)", "= Virt Op 3 (VO3)", "Virt Ip 1 On (VI1)", "= Virt Op 1 (VO1)" }, Values(vm.Device2SelectedScreen.SettingsFlexEE));

            // With nesting, the target adds VO1's equation, because VO2's equation reads VO1. Each
            // side gets blank rows where the other side has more entries.
            vm.IsIncludeNesting = true;

            Assert.Equal(new[] { "Virt Ip 1 On (VI1)", "= Virt Op 1 (VO1)", "Virt Op 1 On (VO1)", "= Virt Op 2 (VO2)", "", "" }, Values(vm.Device1SelectedScreen.SettingsFlexEE));
            Assert.Equal(new[] { "Virt Ip 3 On (VI3)", "= Virt Op 3 (VO3)", "", "", "Virt Ip 1 On (VI1)", "= Virt Op 1 (VO1)" }, Values(vm.Device2SelectedScreen.SettingsFlexEE));
            Assert.Equal(new[] { true, true, true, true, false, false }, Differences(vm.Device1SelectedScreen.SettingsFlexEE));
        }

        [Fact]
        public void VOChoice_CancelKeepsTheLastChoiceThatWasSaved()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();
            vm.RestoreSelectedVOList();
            vm.VOInfoListTarget[1].IsSelected = true;
            vm.VOInfoListTarget.Move(1, 0);
            // The saved choice includes both the order, VO2 first, and the check marks.
            vm.SaveSelectedVOList();

            // the dialog changes the choice, then Cancel
            vm.VOInfoListTarget[0].IsSelected = false;
            vm.VOInfoListTarget[1].IsSelected = true;
            // Restoring, as a Cancel does, brings back the saved order and marks and drops the
            // changes made after the save.
            vm.RestoreSelectedVOList();

            Assert.Equal(new[] { 2, 1 }, vm.VOInfoListTarget.Select(vo => vo.VONumber));
            Assert.Equal(new[] { true, false }, vm.VOInfoListTarget.Select(vo => vo.IsSelected));
        }

        [Fact]
        public void VOCompareDialog_SelectsAllOrNoneAndAcceptsAChoiceOnEachSide()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();
            // The dialog works on the view model's own VO lists, so its choices show in
            // VOInfoListTarget and VOInfoListRemote.
            vm_VOCompare dialog = new vm_VOCompare();
            dialog.VOListTarget = vm.VOInfoListTarget;
            dialog.VOListRemote = vm.VOInfoListRemote;

            dialog.SelectAllTargetVOs(true);
            dialog.SelectAllRemoteVOs(true);
            dialog.SelectAllRemoteVOs(false);
            dialog.VOListRemote[0].IsSelected = true;
            string errorMsg = string.Empty;

            // Validate accepts this choice: every target VO checked and one source VO checked.
            Assert.True(dialog.Validate(ref errorMsg));
            Assert.All(vm.VOInfoListTarget, vo => Assert.True(vo.IsSelected));
            Assert.Equal(new[] { true, false, false }, vm.VOInfoListRemote.Select(vo => vo.IsSelected));
        }

        [Fact]
        public void InsertAbove_MovesLaterEntriesDown_AndRestoreUndoesIt()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();
            // Target entry 3 with source entries 6 and 5. The copied rows are pasted in entry
            // order 5, 6, not in the order they were chosen.
            ChooseRows(vm, new[] { 3 }, new[] { 6, 5 });
            vm.FlexlogicEE_Copy();
            string errorMsg = string.Empty;

            // Inserting above entry 3 puts the two copied entries at 3 and 4 and pushes the old 3
            // and 4 down to 5 and 6. Two of the four END entries drop off, so the list stays at
            // eight.
            Assert.True(vm.FlexlogicEE_InsertAbove(ref errorMsg));

            Assert.Equal(new[] { "Virt Ip 1 On (VI1)", "= Virt Op 1 (VO1)", "Virt Ip 3 On (VI3)", "= Virt Op 3 (VO3)", "Virt Op 1 On (VO1)", "= Virt Op 2 (VO2)", END, END },
                Values(vm.Device1SelectedScreen.Settings));
            Assert.Equal(URConst.FLEXLOGIC_END_OF_LIST, vm.Device1SelectedScreen.Settings[6].FlexValue);
            Assert.True(vm.Device1SelectedScreen.Settings[2].IsImported);
            // Pasted entries are marked as imported, and the END entry at the end is not.
            Assert.False(vm.Device1SelectedScreen.Settings[7].IsImported);

            // FlexEE_RestoreAllEntries undoes the insert and leaves no import anywhere.
            vm.FlexEE_RestoreAllEntries();
            Assert.Equal("Virt Op 1 On (VO1)", vm.Device1SelectedScreen.Settings[2].Value);
            Assert.Equal(URConst.FLEXLOGIC_END_OF_LIST, vm.Device1SelectedScreen.Settings[4].FlexValue);
            Assert.False(vm.HasImportedSetting());
        }

        [Fact]
        public void InsertBelow_AndAListThatWouldRunPastItsLastEntry()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();
            ChooseRows(vm, new[] { 2 }, new[] { 1, 2, 3, 4 });
            vm.FlexlogicEE_Copy();
            string errorMsg = string.Empty;

            // Four copied entries below entry 2 fail, with a message naming the last entry, 8, and
            // nothing is imported. Three entries fit, and the list still ends in END.
            Assert.False(vm.FlexlogicEE_InsertBelow(ref errorMsg));
            Assert.Equal("The FlexLogic entries would run past the last entry (8).", errorMsg);
            Assert.False(vm.HasImportedSetting());

            ChooseRows(vm, new[] { 2 }, new[] { 1, 2, 3 });
            vm.FlexlogicEE_Copy();
            Assert.True(vm.FlexlogicEE_InsertBelow(ref errorMsg));
            Assert.Equal(new[] { "Virt Ip 1 On (VI1)", "= Virt Op 1 (VO1)", "Virt Ip 2 On (VI2)", "= Virt Op 2 (VO2)", "Virt Ip 1 On (VI1)", "Virt Op 1 On (VO1)", "= Virt Op 2 (VO2)", END },
                Values(vm.Device1SelectedScreen.Settings));
        }

        [Fact]
        public void PasteOverwrite_ReplacesFromTheChosenEntry_AndUndoOnRows()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();
            ChooseRows(vm, new[] { 1 }, new[] { 5, 6 });
            vm.FlexlogicEE_Copy();
            string errorMsg = string.Empty;

            // Pasting at entry 1 overwrites entries 1 and 2 with source entries 5 and 6 and leaves
            // entry 3 as it was. Each pasted entry keeps its source object in ImportedFromSetting.
            Assert.True(vm.FlexlogicEE_PasteOverwrite(ref errorMsg));
            Assert.Equal(new[] { "Virt Ip 3 On (VI3)", "= Virt Op 3 (VO3)", "Virt Op 1 On (VO1)" }, Values(vm.Device1SelectedScreen.Settings.Take(3)));
            Assert.Same(vm.Device2SelectedScreen.Settings[4], vm.Device1SelectedScreen.Settings[0].ImportedFromSetting);

            // The row undo acts on the chosen target rows, which are just entry 1, so entry 2
            // stays imported.
            vm.UndoImportSettings_SelectedOnCurrentScreen();
            Assert.Equal("Virt Ip 1 On (VI1)", vm.Device1SelectedScreen.Settings[0].Value);
            Assert.True(vm.Device1SelectedScreen.Settings[1].IsImported);

            ChooseRows(vm, new[] { 8 }, new[] { 5, 6 });
            vm.FlexlogicEE_Copy();
            // Two entries pasted from entry 8, the last one, fail, and the END entry there is left
            // unchanged.
            Assert.False(vm.FlexlogicEE_PasteOverwrite(ref errorMsg));
            Assert.Equal(END, vm.Device1SelectedScreen.Settings[7].Value);
        }

        [Fact]
        public void Delete_MovesLaterEntriesUpAndTheListStillEndsInEND()
        {
            vm_DeviceImport vm = SelectFlexLogicScreens();
            ChooseRows(vm, new[] { 1, 2 }, new int[0]);

            // Deleting entries 1 and 2 moves entries 3 and 4 up and fills the freed places with
            // END entries carrying the end-of-list value. VO1 then has no equation, so only VO2
            // remains in the target VO list.
            vm.FlexlogicEE_Delete();

            Assert.Equal(new[] { "Virt Op 1 On (VO1)", "= Virt Op 2 (VO2)", END, END, END, END, END, END }, Values(vm.Device1SelectedScreen.Settings));
            Assert.All(vm.Device1SelectedScreen.Settings.Skip(2), s => Assert.Equal(URConst.FLEXLOGIC_END_OF_LIST, s.FlexValue));
            Assert.Equal(new[] { 2 }, vm.VOInfoListTarget.Select(vo => vo.VONumber));

            uint restored = 0;
            // The screen undo restores entries 1 to 4, the four whose values changed. Entries 5 to
            // 8 were END before and after the delete.
            vm.UndoImportSettings_AllOnCurrentScreen(ref restored);
            Assert.Equal(4u, restored);
            Assert.Equal("Virt Ip 1 On (VI1)", vm.Device1SelectedScreen.Settings[0].Value);
        }

        [Fact]
        public void SingleLineDiagramScreen_ShowsTheDiagramPagesOfTheFile()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadBoth(out folder);

            // Selecting the single line diagram screen turns IsSLDScreen on and leaves editor mode
            // off.
            vm.Device1SelectedScreen = vm.URDevice1.AllSections.First(s => s.SectionName == URConst.ScreenName_SingleLineDiagram);

            Assert.True(vm.IsSLDScreen);
            Assert.False(vm.IsFlexlogicEquitionEditor);
            // The device holds exactly one diagram page, and the test expects exactly these eight
            // bytes.
            byte[] page = Assert.Single(vm.URDevice1.SLDImageList);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, page);
        }
    }
}
