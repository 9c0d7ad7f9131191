/*
 * Creates the shared MainViewModel before any view model uses it, binds the window to it, and
 * starts sign-in once the window has loaded.
 */
using BriveVik.ViewModel;
using System.Windows;

namespace BriveVik.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            BaseViewModel.MainViewModel = new MainViewModel();
            DataContext = BaseViewModel.MainViewModel;
            Loaded += async (sender, e) => await BaseViewModel.MainViewModel.Login();
        }
    }
}
