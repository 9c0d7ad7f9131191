/*
 * Shows the failure message it was built with, and retries sign-in through the shared
 * MainViewModel when its button is clicked.
 */
using BriveVik.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace BriveVik.View
{
    public partial class ReconnectView : UserControl
    {
        public ReconnectView(string message)
        {
            InitializeComponent();

            MessageText.Text = message;
        }

        private async void ReconnectButton_Click(object sender, RoutedEventArgs e)
        {
            await BaseViewModel.MainViewModel.Login();
        }
    }
}
