/*
 * Code-behind for a dialog with two list views of URVOInfo items, listVOTarget and listVORemote,
 * driven by a vm_VOCompare taken from DataContext. The user reorders each list by dragging.
 * MouseMove starts a drag once the pointer has moved past the system drag threshold since the
 * press recorded in _startPoint, and tags the payload "TargetVO" or "RemoteVO" by source list.
 * DragEnter and DragOver refuse payloads whose tag does not match the list under the pointer;
 * DragOver also selects the hovered item and scrolls near the edges. Drop then moves the item
 * within the view model's collection, and OK closes the dialog only after the view model
 * validates.
 */
namespace SoldaNia
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using SoldaNia.Model;
    using SoldaNia.ViewModel;

    /// <summary>
    /// WindowVOCompare.xaml 的交互逻辑
    /// </summary>
    public partial class WindowVOCompare : Window
    {
        /// <summary>
        /// Position of the last left-button press relative to the window root. MouseMove measures
        /// pointer travel from here to decide when a drag begins.
        /// </summary>
        Point _startPoint = new Point();

        public WindowVOCompare()
        {
            InitializeComponent();
        }

        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a modally shown window and reports false to the caller
            // of ShowDialog.
            this.DialogResult = false;
        }

        void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            vm_VOCompare vm = this.DataContext as vm_VOCompare;
            string err = string.Empty;
            // Validate fills err on failure. The dialog then stays open so the user can correct
            // the input.
            if (!vm.Validate(ref err))
            {
                MessageBox.Show(err);
            }
            else
                this.DialogResult = true;
        }

        private void listVO_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tunnelling Preview event records the press even when the item under the pointer
            // handles the click itself.
            _startPoint = e.GetPosition(null);
        }

        private void listVO_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = _startPoint - mousePos;

            // A drag starts only while the left button is held and the pointer has moved beyond
            // the system minimum on either axis. If that minimum were 4, a 3-unit jitter would not
            // start a drag, but 5 units horizontally would.
            if (e.LeftButton == MouseButtonState.Pressed &&
               (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // Get the dragged ListViewItem
                ListView vo = sender as ListView;
                if (vo == null) return;
                // The original source is usually an element inside the item template, so the
                // search walks up to the containing ListViewItem.
                ListViewItem listViewItem = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (listViewItem == null) return;
                URVOInfo voInfo = (URVOInfo)vo.ItemContainerGenerator.ItemFromContainer(listViewItem);
                if (voInfo == null) return;
                // The format names the source list. The drop handlers accept only the matching
                // format, so items are reordered within one list and never moved across lists.
                string format = "TargetVO";
                if (vo == this.listVORemote)
                    format = "RemoteVO";
                // Initialize the drag & drop operation
                DataObject dragData = new DataObject(format, voInfo);
                // DoDragDrop blocks until the drop completes or is cancelled.
                DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move);

            }
        }

        private void listVO_DragEnter(object sender, DragEventArgs e)
        {
            // Effects is left unchanged when the format matches the list, so the default effect is
            // shown.
            if (!e.Data.GetDataPresent("TargetVO") && !e.Data.GetDataPresent("RemoteVO"))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                ListView vo = sender as ListView;
                if (vo == null)
                    e.Effects = DragDropEffects.None;
                else if (vo == this.listVOTarget && !e.Data.GetDataPresent("TargetVO")
                    || vo == this.listVORemote && !e.Data.GetDataPresent("RemoteVO"))
                    e.Effects = DragDropEffects.None;
            }
        }
        private void listVO_DragOver(object sender, DragEventArgs e)
        {

            // The same checks as DragEnter are repeated, because the pointer may pass over either
            // list during one drag.
            if (!e.Data.GetDataPresent("TargetVO") && !e.Data.GetDataPresent("RemoteVO"))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                ListViewItem listViewItem = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (listViewItem != null)
                {
                    // Verify that this is a valid drop and then store the drop target
                    ListView vo = sender as ListView;
                    if (vo == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    if (vo == this.listVOTarget && !e.Data.GetDataPresent("TargetVO")
                    || vo == this.listVORemote && !e.Data.GetDataPresent("RemoteVO"))
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }

                    // The hovered item becomes the selected item of the matching list in the view
                    // model, which marks where the drop will land.
                    vm_VOCompare vm = this.DataContext as vm_VOCompare;
                    if (vo == this.listVOTarget) vm.SelectedItemTarget = listViewItem.DataContext as URVOInfo;
                    else if (vo == this.listVORemote) vm.SelectedItemRemote = listViewItem.DataContext as URVOInfo;
                    // The ListView's internal ScrollViewer is found by searching its visual tree,
                    // because scrolling during a drag is done by hand here.
                    ScrollViewer scrollViewer = GUI_Helper.GetDescendantByType(vo, typeof(ScrollViewer)) as ScrollViewer;
                    if (scrollViewer == null) return;
                    // Within 30 units of the top or bottom edge, each DragOver event shifts the
                    // vertical offset by 3. For example, Y=10 scrolls up, ActualHeight-10 scrolls
                    // down, and anything in between does not scroll.
                    const double hotArea = 30;
                    double posRelatedToCtrl = e.GetPosition(vo).Y;
                    double offset = 3;
                    if (posRelatedToCtrl < hotArea)
                    {

                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - offset);
                    }
                    else if (posRelatedToCtrl > vo.ActualHeight - hotArea)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset);
                    }
                }
            }
        }

        void listVO_Drop(object sender, DragEventArgs e)
        {
            vm_VOCompare vm = this.DataContext as vm_VOCompare;

            // Data without either VO format is ignored entirely.
            if (!e.Data.GetDataPresent("TargetVO")
                && !e.Data.GetDataPresent("RemoteVO"))
                return;
            ListView vo = sender as ListView;

            ListViewItem listViewItem = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);

            if (listViewItem == null)
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                // target is the item under the pointer, and source is the dragged payload.
                URVOInfo target = listViewItem.DataContext as URVOInfo;

                if (vo == this.listVOTarget)
                {
                    URVOInfo source = e.Data.GetData("TargetVO") as URVOInfo;
                    int sourceIndex = listVOTarget.Items.IndexOf(source);
                    int targetIndex = listVOTarget.Items.IndexOf(target);
                    // If the payload is not in this list, nothing moves.
                    if (sourceIndex < 0) return;
                    // Indices come from the ListView's Items but are applied to the view model's
                    // list, which relies on both holding the same items in the same order. The
                    // moved item is then reselected.
                    vm.VOListTarget.Move(sourceIndex, targetIndex);
                    vm.SelectedItemTarget = source;
                }
                else if (vo == this.listVORemote)
                {
                    URVOInfo source = e.Data.GetData("RemoteVO") as URVOInfo;
                    int sourceIndex = listVORemote.Items.IndexOf(source);
                    int targetIndex = listVORemote.Items.IndexOf(target);
                    if (sourceIndex < 0) return;
                    vm.VOListRemote.Move(sourceIndex, targetIndex);
                    vm.SelectedItemRemote = source;
                }
            }
        }

        /// <summary>
        /// Starts at current itself and follows VisualTreeHelper.GetParent upward. It returns the
        /// first element of type T, or null once the root is passed.
        /// </summary>
        static T FindAnchestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        void CheckBoxAllTarget_checked(object sender, RoutedEventArgs e)
        {
            vm_VOCompare vm = this.DataContext as vm_VOCompare;
            // The header check box pushes its checked state to every item of the target list
            // through the view model.
            vm.SelectAllTargetVOs(true);
        }

        void CheckBoxAllTarget_unchecked(object sender, RoutedEventArgs e)
        {
            vm_VOCompare vm = this.DataContext as vm_VOCompare;
            vm.SelectAllTargetVOs(false);
        }

        void CheckBoxAllRemote_checked(object sender, RoutedEventArgs e)
        {
            vm_VOCompare vm = this.DataContext as vm_VOCompare;
            // Same as the target handlers, but for the remote list.
            vm.SelectAllRemoteVOs(true);
        }

        void CheckBoxAllRemote_unchecked(object sender, RoutedEventArgs e)
        {
            vm_VOCompare vm = this.DataContext as vm_VOCompare;
            vm.SelectAllRemoteVOs(false);
        }
    }
}
