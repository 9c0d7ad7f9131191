/*
 * Binds a new SettingsViewModel, which reads Configuration.UserSettings, so the settings must be
 * loaded first.
 */
using BriveVik.ViewModel;
using System.Windows.Controls;

namespace BriveVik.View
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();

            DataContext = new SettingsViewModel();
        }
    }
}
