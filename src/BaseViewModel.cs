using System.ComponentModel;

namespace BriveVik.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// The one MainViewModel of the window. MainWindow sets it, so that every view model reaches
        /// the same token, busy state and partial view.
        /// </summary>
        public static MainViewModel MainViewModel { get; set; }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        #endregion Properties

        #region Variables

        private bool isBusy;

        #endregion Variables

        #region Methods

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    }
}
