/*
 * Gives each test its own copy of the Data files and, for the device import tests, a
 * vm_DeviceImport with Target.xml loaded as device 1 and Source.xml as device 2, optionally
 * already compared.
 */
using System;
using System.IO;
using SoldaNia.ViewModel;
using Xunit;

namespace SoldaNia.Tests
{
    /// <summary>
    /// Copies the test files to a folder of their own and loads them as the window does
    /// </summary>
    static class TestFiles
    {
        public static string CopyData()
        {
            // A new GUID per call gives every test a separate folder, so files written or changed
            // by one test never reach another.
            string folder = Path.Combine(Path.GetTempPath(), "SoldaNiaTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Only files directly inside the Data folder next to the test assembly are copied.
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            return folder;
        }

        public static vm_DeviceImport LoadBoth(out string folder)
        {
            folder = CopyData();
            vm_DeviceImport vm = new vm_DeviceImport();
            string errorMsg = string.Empty;
            Assert.True(vm.LoadDevice1SettingFile(Path.Combine(folder, "Target.xml"), ref errorMsg), errorMsg);
            Assert.True(vm.LoadDevice2SettingFile(Path.Combine(folder, "Source.xml"), ref errorMsg), errorMsg);
            return vm;
        }

        public static vm_DeviceImport LoadAndCompare(out string folder)
        {
            vm_DeviceImport vm = LoadBoth(out folder);
            // Comparison needs both files loaded first, so it runs after LoadBoth.
            vm.CompareDevices(true);
            return vm;
        }
    }
}
