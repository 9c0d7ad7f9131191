/*
 * Hosts a StopwatchViewModel as its data context and calls its LoadDataAsync each time the
 * control's Loaded event fires.
 */
using BriveVik.ViewModel;
using System.Windows.Controls;

namespace BriveVik.View
{
    public partial class StopwatchView : UserControl
    {
        public StopwatchViewModel ViewModel { get; } = new StopwatchViewModel();

        public StopwatchView()
        {
            InitializeComponent();

            DataContext = ViewModel;
            Loaded += async (sender, e) => await ViewModel.LoadDataAsync();
        }
    }
}
