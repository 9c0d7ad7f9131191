/*
 * Validates the entered email and password, posts them to the auth endpoint and, on success,
 * stores the encrypted credentials on disk, hands the returned token to MainViewModel and switches
 * the shown view to the stopwatch. Every failure ends in one of two ways: timeouts and transport
 * errors show a reconnect view, and anything else puts a message in ErrorText. The busy flag is
 * cleared in all cases.
 */
using BriveVik.Model;
using BriveVik.Static;
using BriveVik.View;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BriveVik.ViewModel
{
    class LoginViewModel : BaseViewModel
    {
        #region Properties

        public string Email
        {
            get => email;
            set
            {
                email = value;
                OnPropertyChanged("Email");
            }
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                OnPropertyChanged("Password");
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

        private string email;
        private string password;
        private string errorText;

        #endregion Variables

        #region Methods

        #region Commands

        /// <summary>
        /// Each read of LoginClick builds a new RelayCommand. The async lambda makes the command
        /// fire and forget, which works only because Login catches every exception itself.
        /// </summary>
        public ICommand LoginClick => new RelayCommand(async (x) => await Login().ConfigureAwait(false), null);

        private async Task Login()
        {
            try
            {
                MainViewModel.IsBusy = true;

                // Empty or whitespace-only input throws a plain Exception, which the last catch
                // turns into ErrorText, so no request is sent.
                if (string.IsNullOrWhiteSpace(Email))
                {
                    throw new Exception("Die E-Mailadresse darf nicht leer sein!");
                }

                if (string.IsNullOrWhiteSpace(Password))
                {
                    throw new Exception("Das Passwort darf nicht leer sein!");
                }

                LoginData loginData = new LoginData
                {
                    Email = Email,
                    Password = Password
                };

                TokenResponse result = await WebRequest.PostDataAsync<LoginData, TokenResponse, ResponseException>(loginData, Configuration.URL + "auth", Configuration.Timeout, null);

                // Credentials are written only after the auth call has returned, so a rejected
                // login leaves any existing file untouched; they are encrypted before being
                // serialized to JSON.
                Credentials credentials = new Credentials
                {
                    Email = Email,
                    Password = Password
                };

                credentials.Encrypt();

                string resultCredentials = JsonConvert.SerializeObject(credentials);

                File.WriteAllText(Configuration.UserCredetialPath, resultCredentials);

                MainViewModel.Token = result.Token;
                MainViewModel.CurrentPartialView = new StopwatchView();
            }
            catch (TaskCanceledException)
            {
                MainViewModel.CurrentPartialView = new ReconnectView("Zeitüberschreitung");
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                MainViewModel.CurrentPartialView = new ReconnectView(e.Message);
            }
            catch (ResponseException e)
            {
                // A ResponseException carries the server's own message, which is shown while the
                // login view stays in place.
                ErrorText = e.ErrorMessage;
            }
            catch (Exception e)
            {
                ErrorText = e.Message;
            }
            finally
            {
                MainViewModel.IsBusy = false;
            }
        }

        #endregion Commands

        #endregion Methods
    }
}
