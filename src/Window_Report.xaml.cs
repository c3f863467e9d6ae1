/*
 * Shows an HTML string in htmlControl and lets the user save that same string to a file. Callers
 * must set HtmlString and DefaultFileName before the window loads, because the markup is pushed to
 * the control only in Window_Loaded.
 */
namespace SoldaNia
{
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;

    /// <summary>
    /// Window_Report.xaml 的交互逻辑
    /// </summary>
    public partial class Window_Report : Window
    {
        private string _htmlString = string.Empty;
        private string _defaultFileName = "Report";
        public Window_Report()
        {
            InitializeComponent();
        }

        public string HtmlString { get => _htmlString; set => _htmlString = value; }
        public string DefaultFileName { get => _defaultFileName; set => _defaultFileName = value; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The markup is rendered straight from the string; later changes to HtmlString are not
            // displayed.
            this.htmlControl.NavigateToString(this.HtmlString);
        }

        private void ButtonSaveToFile_Click(object sender, RoutedEventArgs e)
        {
            // This is the Windows Forms dialog, so its result is compared with
            // System.Windows.Forms.DialogResult.OK.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = this.DefaultFileName;
            sfd.DefaultExt = ".html";
            sfd.Filter = "Html Document (*.html)|*.html|All Files|*.*";
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The raw string is written as is and replaces any existing file.
                File.WriteAllText(sfd.FileName, HtmlString);
            }
        }
    }
}
