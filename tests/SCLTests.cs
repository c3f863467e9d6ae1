/*
 * Loads Device.icd into vm_SCLStructure and vm_EditDataModel and checks what the tests expect of
 * them. The logical device and node lists should be filled, and LN, DO and DA nodes should be
 * linked to their DataTypeTemplates types. Adding and removing logical devices, reloading and
 * rejecting broken files are covered, as are the text format of SCL_DeviceSCLStructure and the
 * deep copy made by SCL_Node.CopyNode. Each load works on a fresh copy of the test data, so a test
 * that changes or writes files cannot affect another.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SoldaNia.Model;
using SoldaNia.ViewModel;
using Xunit;

namespace SoldaNia.Tests
{
    public class SCLTests
    {
        /// <summary>
        /// Each call copies the test data to a new folder and returns the path of its Device.icd;
        /// the folder itself comes back through the out parameter.
        /// </summary>
        static string IcdFile(out string folder)
        {
            folder = TestFiles.CopyData();
            return Path.Combine(folder, "Device.icd");
        }

        /// <summary>
        /// If LoadSCLFile returns false, the test fails and shows the error message the loader
        /// filled in.
        /// </summary>
        static vm_SCLStructure LoadStructure()
        {
            string folder;
            vm_SCLStructure vm = new vm_SCLStructure();
            string errorMsg = string.Empty;
            Assert.True(vm.LoadSCLFile(IcdFile(out folder), ref errorMsg), errorMsg);
            return vm;
        }

        /// <summary>
        /// Reads the same Device.icd as LoadStructure, but into the view model behind the data
        /// model editor.
        /// </summary>
        static vm_EditDataModel LoadDataModel()
        {
            string folder;
            vm_EditDataModel vm = new vm_EditDataModel();
            string errorMsg = string.Empty;
            Assert.True(vm.LoadSCLFile(IcdFile(out folder), ref errorMsg), errorMsg);
            return vm;
        }

        [Fact]
        public void SCLStructure_LoadsDevicesNodesAndTheirDOs()
        {
            vm_SCLStructure vm = LoadStructure();

            // LogicalDeviceList holds SCL_Node items, so they are cast to SCL_LDevice to read
            // Inst.
            Assert.Equal(new[] { "Master", "Prot" }, vm.LogicalDeviceList.Cast<SCL_LDevice>().Select(ld => ld.Inst));
            // Selecting a logical device is expected to fill CurDevice_LogicalNodeList with that
            // device's logical nodes.
            vm.SelectedLogicalDevice = vm.LogicalDeviceList[1];
            Assert.Equal(new[] { "LLN0", "LPHD", "PTOC" }, vm.CurDevice_LogicalNodeList.Cast<SCL_LNode>().Select(ln => ln.LnClass));

            vm.SelectedLogicalNode = (SCL_LNode)vm.CurDevice_LogicalNodeList[2];
            // The populated DO list holds only the DO present on the node, Str, while
            // LNodeType_DoList holds every DO of its LNodeType, Str and Blk.
            Assert.Equal("Str", Assert.Single(vm.LNode_PopulatedDoList).GetAttributeValue("name"));
            Assert.Equal(new[] { "Str", "Blk" }, vm.LNodeType_DoList.Select(d => d.GetAttributeValue("name")));
            // Prefix Ph, lnClass PTOC and inst 1 are joined as PhPTOC1, followed by the lnType in
            // parentheses.
            Assert.Equal("PhPTOC1 (PTOC_Type)", vm.SelectedLogicalNode.DisplayName);
        }

        [Fact]
        public void SCLStructure_RulesOfTheLoadedModel()
        {
            vm_SCLStructure vm = LoadStructure();

            // the Master logical device gets paramRev 0
            Assert.Equal("0", vm.LogicalDeviceList[0].GetAttributeValue("paramRev"));
            // The Prot device's paramRev is expected to read as an empty string.
            Assert.Equal(string.Empty, vm.LogicalDeviceList[1].GetAttributeValue("paramRev"));
            // lnClass cannot be edited
            SCL_LNode ptoc = (SCL_LNode)vm.LogicalDeviceList[1].ChildNodeList[2];
            Assert.True(ptoc.GetAttribute("lnClass").IsReadonly);
            Assert.False(ptoc.GetAttribute("prefix").IsReadonly);
            // data types are linked down to the struct's DAType
            SCL_Node str = ptoc.DataType.ChildNodeList[0];
            // The path runs from the LN through its LNodeType to the Str DO, whose DataType is
            // ACD_Str; the children of ACD_Str then link on to ENS_Beh and Originator.
            Assert.Equal("ACD_Str", str.DataType.GetAttributeValue("id"));
            Assert.Equal("ENS_Beh", str.DataType.ChildNodeList[0].DataType.GetAttributeValue("id"));
            Assert.Equal("Originator", str.DataType.ChildNodeList[2].DataType.GetAttributeValue("id"));
            // These counts are those of the type lists read from the DataTypeTemplates section of
            // Device.icd.
            Assert.Equal(3, vm.SCLFile.LNodeTypeList.Count);
            Assert.Single(vm.SCLFile.DATypeList);
            Assert.Equal(2, vm.SCLFile.EnumTypeList.Count);

            // a second file replaces the first; without DataTypeTemplates its logical nodes have no type
            string path = Path.Combine(TestFiles.CopyData(), "NoTemplates.icd");
            // A minimal SCL with one IED, one LDevice Ctrl and one LN whose lnType CSWI_Type is
            // defined nowhere.
            File.WriteAllText(path, "<SCL><IED><AccessPoint><Server><LDevice inst=\"Ctrl\"><LN lnClass=\"CSWI\" inst=\"1\" lnType=\"CSWI_Type\"/></LDevice></Server></AccessPoint></IED></SCL>");
            string errorMsg = string.Empty;
            // The same view model is reused, so the one device and the empty type lists show that
            // loading replaces the previous contents rather than adding to them.
            Assert.True(vm.LoadSCLFile(path, ref errorMsg), errorMsg);
            Assert.Equal("Ctrl", ((SCL_LDevice)Assert.Single(vm.LogicalDeviceList)).Inst);
            Assert.Null(((SCL_LNode)vm.LogicalDeviceList[0].ChildNodeList[0]).DataType);
            Assert.Empty(vm.SCLFile.LNodeTypeList.Concat(vm.SCLFile.DOTypeList).Concat(vm.SCLFile.DATypeList).Concat(vm.SCLFile.EnumTypeList));
        }

        [Fact]
        public void SCLStructure_AddsUniqueLogicalDevicesAndRemovesAnEmptyOne()
        {
            vm_SCLStructure vm = LoadStructure();

            // With two devices loaded, the new device is named from the next count: "LDevice 3".
            vm.AddNewLogicalDevice();
            Assert.Equal("LDevice 3", ((SCL_LDevice)vm.LogicalDeviceList[2]).Inst);

            ((SCL_LDevice)vm.LogicalDeviceList[1]).Inst = "LDevice 4";
            // Three devices give the candidate "LDevice 4", which is now taken by the renamed
            // Prot, so the expected name is "LDevice 41": a digit is appended rather than the
            // number raised.
            vm.AddNewLogicalDevice();
            Assert.Equal("LDevice 41", ((SCL_LDevice)vm.LogicalDeviceList[3]).Inst);

            // LLN0 and LPHD only
            string errorMsg = string.Empty;
            // Master counts as removable, and the list goes from four devices to three.
            Assert.True(vm.RemoveLogicalDevice((SCL_LDevice)vm.LogicalDeviceList[0], ref errorMsg));
            Assert.Equal(3, vm.LogicalDeviceList.Count);
        }

        [Fact]
        public void EditDataModel_ShowsTheDOListThenTheDAListOfADOAndOfAStructDA()
        {
            vm_EditDataModel vm = LoadDataModel();
            // the devices of the first IED only
            Assert.Equal(new[] { "Master", "Prot" }, vm.LogicalDeviceList.Cast<SCL_LDevice>().Select(ld => ld.Inst));
            SCL_Node ptoc = vm.LogicalDeviceList[1].ChildNodeList[2];

            // Selecting an LN is expected to show the DO grid with all DOs of its type, Str and
            // Blk, and to hide the DA grid.
            vm.SelectedTreeNode = ptoc;
            Assert.True(vm.IsShowingDoList);
            Assert.False(vm.IsShowingDaList);
            Assert.Equal(new[] { "Str", "Blk" }, vm.DatagridDoList.Select(d => d.GetAttributeValue("name")));

            SCL_Node str = ptoc.ChildNodeList[0];
            // Selecting a DO switches to the DA grid and makes that DO the node whose attributes
            // are shown.
            vm.SelectedTreeNode = str;
            Assert.True(vm.IsShowingDaList);
            Assert.Equal(new[] { "phsA", "general", "origin" }, vm.DatagridDaList.Select(d => d.GetAttributeValue("name")));
            Assert.Same(str, vm.SelectedNodeForAttributes);

            // the tree holds the SDO and the struct DA below the DO
            SCL_Node origin = str.ChildNodeList.Single(n => n.NodeType == SCL_NodeType.DA);
            vm.SelectedTreeNode = origin;
            Assert.Equal(new[] { "orCat", "orIdent" }, vm.DatagridDaList.Select(d => d.GetAttributeValue("name")));
            // DataTypeTemplate is expected to be the DataTypeTemplates node of the loaded file.
            Assert.Equal(SCL_NodeType.DataTypeTemplates, vm.DataTypeTemplate.NodeType);
        }

        [Fact]
        public void EditDataModel_AddsAndRemovesLogicalDevices()
        {
            vm_EditDataModel vm = LoadDataModel();
            string errorMsg = string.Empty;

            vm.AddNewLogicalDevice();
            Assert.Equal("LDevice 3", ((SCL_LDevice)vm.LogicalDeviceList[2]).Inst);
            Assert.True(vm.RemoveLogicalDevice((SCL_LDevice)vm.LogicalDeviceList[2], ref errorMsg));
            // Removing null is expected to succeed without removing anything, since the two loaded
            // devices remain.
            Assert.True(vm.RemoveLogicalDevice(null, ref errorMsg));
            Assert.Equal(2, vm.LogicalDeviceList.Count);
        }

        [Fact]
        public void LoadFileThatIsNotXml_FailsWithTheParsersMessage()
        {
            string folder = TestFiles.CopyData();
            string path = Path.Combine(folder, "Broken.icd");
            // "<SCL>" has no closing tag, so parsing fails; each view model returns false and
            // fills its own error message.
            File.WriteAllText(path, "<SCL>");
            string structureMsg = string.Empty, dataModelMsg = string.Empty;

            Assert.False(new vm_SCLStructure().LoadSCLFile(path, ref structureMsg));
            Assert.False(new vm_EditDataModel().LoadSCLFile(path, ref dataModelMsg));
            Assert.NotEqual(string.Empty, structureMsg);
            Assert.NotEqual(string.Empty, dataModelMsg);
        }

        [Fact]
        public void DeviceSCLStructure_SaveThenLoad_GivesTheSameStructure()
        {
            vm_SCLStructure vm = LoadStructure();
            vm.AddNewLogicalDevice();
            string folder = TestFiles.CopyData();
            string path = Path.Combine(folder, "Structure.txt");

            Assert.True(SCL_DeviceSCLStructure.Save(path, vm.LogicalDeviceList));
            // Save writes one line per logical node as device,prefix,lnClass,inst,lnType, with
            // missing fields left empty (Master,,LLN0,,LLN0_Type). A device without nodes, like
            // the added LDevice 3, becomes a line holding only its inst.
            Assert.Equal(new[] { "Master,,LLN0,,LLN0_Type", "Master,,LPHD,1,LPHD_Type", "Prot,,LLN0,,LLN0_Type", "Prot,,LPHD,1,LPHD_Type", "Prot,Ph,PTOC,1,PTOC_Type", "LDevice 3" },
                File.ReadAllLines(path));

            ObservableCollection<SCL_Node> loaded = new ObservableCollection<SCL_Node>();
            // Load fills the given collection by rebuilding devices and nodes from those lines.
            Assert.True(SCL_DeviceSCLStructure.Load(path, loaded));
            Assert.Equal(new[] { "Master", "Prot", "LDevice 3" }, loaded.Cast<SCL_LDevice>().Select(ld => ld.Inst));
            SCL_LNode ptoc = (SCL_LNode)loaded[1].ChildNodeList[2];
            Assert.Equal(new[] { "Ph", "PTOC", "1", "PTOC_Type" }, new[] { ptoc.Prefix, ptoc.LnClass, ptoc.Inst, ptoc.LnType });
            // The LLN0 line is expected to become an LN0 node and the PTOC line an LN node.
            Assert.Equal(SCL_NodeType.LN0, loaded[1].ChildNodeList[0].NodeType);
            Assert.Equal(SCL_NodeType.LN, ptoc.NodeType);
            Assert.Empty(loaded[2].ChildNodeList);
        }

        [Fact]
        public void CopyNode_CopiesTagTypeAttributesAndChildNodes()
        {
            vm_SCLStructure vm = LoadStructure();
            SCL_Node ptoc = vm.LogicalDeviceList[1].ChildNodeList[2];

            // The copy is expected to be deep for attributes and children but to share the
            // DataType reference with the original.
            SCL_Node copy = ptoc.CopyNode();

            Assert.Equal("LN", copy.Tag);
            Assert.Equal(SCL_NodeType.LN, copy.NodeType);
            Assert.Equal(ptoc.AttributeList.Select(a => a.Name + "=" + a.Value), copy.AttributeList.Select(a => a.Name + "=" + a.Value));
            Assert.True(copy.GetAttribute("lnClass").IsReadonly);
            Assert.Equal("Str", Assert.Single(copy.ChildNodeList).GetAttributeValue("name"));
            Assert.NotSame(ptoc.ChildNodeList[0], copy.ChildNodeList[0]);

            copy.SetAttributeValue("prefix", "Gnd");
            Assert.Equal("Ph", ptoc.GetAttributeValue("prefix"));
            Assert.Same(ptoc.DataType, copy.DataType);

            // text, a deselected node and a read-only one
            SCL_Node blk = ptoc.DataType.ChildNodeList[1];
            blk.Text = "blocked";
            blk.IsSelected = false;
            SCL_Node blkCopy = blk.CopyNode();
            Assert.Equal("blocked", blkCopy.Text);
            Assert.False(blkCopy.IsSelected);
            blk.IsReadonly = true;
            Assert.True(blk.CopyNode().IsReadonly);
        }
    }
}
