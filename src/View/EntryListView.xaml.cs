/*
 * Hosts an EntryListViewModel as its data context and starts loading the entries each time the
 * control's Loaded event fires.
 */
using BriveVik.ViewModel;
using System.Windows.Controls;

namespace BriveVik.View
{
    public partial class EntryListView : UserControl
    {
        public EntryListViewModel ViewModel { get; } = new EntryListViewModel();

        public EntryListView()
        {
            InitializeComponent();

            DataContext = ViewModel;
            Loaded += async (sender, e) => await ViewModel.LoadDataAsync();
        }
    }
}
