using BriveVik.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace BriveVik.View
{
    public partial class LoginView : UserControl
    {
        internal LoginViewModel ViewModel { get; } = new LoginViewModel();

        public LoginView()
        {
            InitializeComponent();

            DataContext = ViewModel;
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so its password is handed to the view model here.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = ((PasswordBox)sender).Password;
        }
    }
}
