/*
 * Holds the app-wide session state, meaning the token and the partial view currently shown, and
 * switches between views in answer to the navigation commands. Login restores a session from the
 * credentials file written at login: it posts those credentials to the auth endpoint and picks the
 * stopwatch, login or reconnect view from the outcome. Logout deletes that file and returns to the
 * login view. OpenWebsite trades the token for a login token to open the website signed in, and
 * RefreshAsync forwards to whichever data view is shown.
 */
using BriveVik.Model;
using BriveVik.Model.Rest;
using BriveVik.Static;
using BriveVik.View;
using Newtonsoft.Json;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveVik.ViewModel
{
    public class MainViewModel : BaseViewModel
    {
        #region Properties

        public string Token
        {
            get => token;
            set
            {
                token = value;
                OnPropertyChanged("Token");
            }
        }

        public UserControl CurrentPartialView
        {
            get => currentPartialView;
            set
            {
                currentPartialView = value;
                OnPropertyChanged("CurrentPartialView");
            }
        }

        /// <summary>
        /// Starts true and is set false at the end of the stopwatch's first successful data load,
        /// which limits auto-start tracking to once per launch.
        /// </summary>
        public bool FirstStart { get; set; } = true;

        #endregion Properties

        #region Variables

        private string token;
        private UserControl currentPartialView;

        #endregion Variables

        #region Constructor

        public MainViewModel()
        {
            Configuration.TestConfiguration();
        }

        #endregion Constructor

        #region Methods

        #region Commands

        public ICommand LogoutClick => new RelayCommand((x) => Logout(), null);

        /// <summary>
        /// Nothing happens when no credentials file exists: the token and the current view stay as
        /// they are. Deleting the file makes the next Login go straight to the login view.
        /// </summary>
        private void Logout()
        {
            if (File.Exists(Configuration.UserCredetialPath))
            {
                File.Delete(Configuration.UserCredetialPath);
                Token = string.Empty;
                CurrentPartialView = new LoginView();
            }
        }

        public ICommand WebsiteClick => new RelayCommand(async (x) => await OpenWebsite().ConfigureAwait(false), null);

        /// <summary>
        /// If the token request fails, or opening the token URL fails, the method falls back to
        /// opening the plain base URL; if even that throws, the error is dropped. IsBusy is reset
        /// after both paths because no exception leaves this method.
        /// </summary>
        private async Task OpenWebsite()
        {
            IsBusy = true;

            try
            {
                LoginTokenResponse loginTokenResponse = await WebRequest.GetDataAsync<LoginTokenResponse, ResponseException>(Configuration.URL + "loginToken", Configuration.Timeout, Token);

                Process.Start(Configuration.BASEURL + "token/" + loginTokenResponse.LoginToken);
            }
            catch (System.Exception)
            {
                try
                {
                    Process.Start(Configuration.BASEURL);
                }
                catch (System.Exception)
                {
                }
            }

            IsBusy = false;
        }

        public ICommand SettingsClick => new RelayCommand((x) => ShowSettings(), null);

        private void ShowSettings()
        {
            CurrentPartialView = new SettingsView();
        }
        public ICommand EntryListClick => new RelayCommand((x) => ShowEntryList(), null);

        private void ShowEntryList()
        {
            CurrentPartialView = new EntryListView();
        }

        public ICommand StopwatchClick => new RelayCommand((x) => ShowStopwatch(), null);

        private void ShowStopwatch()
        {
            CurrentPartialView = new StopwatchView();
        }

        public ICommand RefreshClick => new RelayCommand(async (x) => await RefreshAsync().ConfigureAwait(false), null);

        /// <summary>
        /// Only the stopwatch and entry list views have data to reload; with any other view shown
        /// the command does nothing.
        /// </summary>
        private async Task RefreshAsync()
        {
            if (CurrentPartialView is StopwatchView stopwatch)
            {
                await stopwatch.ViewModel.LoadDataAsync().ConfigureAwait(false);
            }
            else if (CurrentPartialView is EntryListView entrylist)
            {
                await entrylist.ViewModel.LoadDataAsync().ConfigureAwait(false);
            }
        }

        #endregion Commands

        public async Task Login()
        {
            IsBusy = true;

            await Task.Delay(200);

            if (File.Exists(Configuration.UserCredetialPath))
            {
                LoginData loginData = null;

                try
                {
                    Credentials credentials = JsonConvert.DeserializeObject<Credentials>(File.ReadAllText(Configuration.UserCredetialPath));

                    credentials.Decrypt();

                    loginData = new LoginData
                    {
                        Email = credentials.Email,
                        Password = credentials.Password
                    };

                    // From here on loginData is set, so the exception filter above no longer
                    // matches and failures of this request fall to the later catch clauses.
                    Token = (await WebRequest.PostDataAsync<LoginData, TokenResponse, ResponseException>(loginData, Configuration.URL + "auth", Configuration.Timeout, null)).Token;
                    CurrentPartialView = new StopwatchView();
                }
                catch (System.Exception) when (loginData == null)
                {
                    // A damaged credentials file, or one written for another user or machine, leads
                    // to the login view like rejected credentials.
                    CurrentPartialView = new LoginView();
                }
                catch (TaskCanceledException)
                {
                    MainViewModel.CurrentPartialView = new ReconnectView("Zeitüberschreitung");
                }
                catch (HttpRequestException e)
                {
                    CurrentPartialView = new ReconnectView(e.Message);
                }
                catch (ResponseException)
                {
                    // The stored credentials were read but refused by the server, so the user logs
                    // in again; the file stays and is overwritten at the next successful login.
                    CurrentPartialView = new LoginView();
                }
                catch (System.Exception e)
                {
                    // Any other failure after the credentials were read is shown with its full
                    // exception text, including the stack trace.
                    MessageBox.Show(e.ToString());
                }
            }
            else
            {
                CurrentPartialView = new LoginView();
            }

            IsBusy = false;
        }

        #endregion Methods
    }
}
