/*
 * Checks the two HTML reports that vm_DeviceImport builds after the target and source setting
 * files are loaded and compared. The comparison report should name both devices and list each
 * differing setting with its target and source values. After every setting is imported, the target
 * device report should list all settings and mark the imported ones with their original value.
 */
using SoldaNia.ViewModel;
using Xunit;

namespace SoldaNia.Tests
{
    public class ReportTests
    {
        [Fact]
        public void ComparisonReport_ListsTheDifferencesOfBothDevices()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            string html = string.Empty, errorMsg = string.Empty;

            Assert.True(vm.CreateHtmlReport_ComparisonReport(ref html, ref errorMsg));

            Assert.Contains("Target device: Feeder 1<br/>Source device: Feeder 2", html);
            Assert.Contains("<h2>Display Properties</h2>", html);
            Assert.Contains("<tr><td>Flash Message Time</td><td>1.0</td><td>20.0</td></tr>", html);
            // A setting that is not listed as a difference, such as Default Message, is expected
            // to be absent from the comparison report.
            Assert.DoesNotContain("Default Message", html);
        }

        [Fact]
        public void TargetDeviceReport_ListsEverySettingWithTheImportedOnesMarked()
        {
            string folder;
            vm_DeviceImport vm = TestFiles.LoadAndCompare(out folder);
            uint copied = 0;
            vm.ImportAllSettings(ref copied);
            string html = string.Empty, errorMsg = string.Empty;

            Assert.True(vm.CreateHtmlReport_TargetDeviceReport(ref html, ref errorMsg));

            Assert.Contains("<tr><td>Flash Message Time</td><td>20.0</td><td>Imported (original value: 1.0)</td></tr>", html);
            // The ampersand is expected to be HTML-escaped, and an empty third cell marks a
            // setting that was not imported.
            Assert.Contains("<tr><td>Default Message</td><td>Ready &amp; waiting</td><td></td></tr>", html);
            Assert.Contains("<h2>Single Line Diagram Editor</h2>", html);
        }
    }
}
