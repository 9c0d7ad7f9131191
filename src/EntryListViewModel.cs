/*
 * Loads the signed-in user's time entries for the entry list and reports failures through the
 * shared MainViewModel. LoadDataAsync raises the shared busy flag and fetches the list with the
 * shared token. On success it replaces Entries and clears ErrorText; on failure it swaps the
 * shared partial view to a reconnect or login view.
 */
using BriveVik.Model;
using BriveVik.Model.Rest;
using BriveVik.Static;
using BriveVik.View;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace BriveVik.ViewModel
{
    public class EntryListViewModel : BaseViewModel
    {
        #region Properties

        public ObservableCollection<TimeEntryResponse> Entries
        {
            get => entries;
            set
            {
                entries = value;
                OnPropertyChanged("Entries");
            }
        }

        public string ErrorText
        {
            get => errorText;
            set
            {
                errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        #endregion Properties

        #region Variables

        /// <summary>
        /// Starts empty so that bindings have a list before the first load finishes.
        /// </summary>
        private ObservableCollection<TimeEntryResponse> entries = new ObservableCollection<TimeEntryResponse>();
        private string errorText;

        #endregion Variables

        #region Methods

        /// <summary>
        /// Lists the user's time entries, newest first as the server sends them.
        /// </summary>
        public async Task LoadDataAsync()
        {
            MainViewModel.IsBusy = true;

            try
            {
                // A fresh collection replaces the old one, and the Entries setter raises the
                // change so that bound lists switch to it.
                Entries = new ObservableCollection<TimeEntryResponse>(await WebRequest.GetListDataAsync<TimeEntryResponse, ResponseException>(Configuration.URL + "timeEntry", Configuration.Timeout, MainViewModel.Token));

                ErrorText = string.Empty;
            }
            catch (TaskCanceledException)
            {
                MainViewModel.CurrentPartialView = new ReconnectView("Zeitüberschreitung");
            }
            catch (HttpRequestException e)
            {
                MainViewModel.CurrentPartialView = new ReconnectView(e.Message);
            }
            catch (ResponseException e)
            {
                // Error code 100 sends the user back to the login view; the server's message is
                // still stored below.
                if (e.Errorcode == 100)
                {
                    MainViewModel.CurrentPartialView = new LoginView();
                }

                ErrorText = e.ErrorMessage;
            }

            // Reached after success and after each of the three caught exception types.
            MainViewModel.IsBusy = false;
        }

        #endregion Methods
    }
}
