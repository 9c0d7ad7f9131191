using BriveVik.Static;

namespace BriveVik.ViewModel
{
    public class SettingsViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Saved to the settings file at once; TestConfiguration reads it at the next start.
        /// </summary>
        public bool? StartTrackingOnStartUp
        {
            get => Configuration.UserSettings.StartTrackingOnStartUp;
            set
            {
                Configuration.UserSettings.StartTrackingOnStartUp = value;
                Configuration.SaveUserSettings();
                OnPropertyChanged("StartTrackingOnStartUp");
            }
        }

        #endregion Properties
    }
}
