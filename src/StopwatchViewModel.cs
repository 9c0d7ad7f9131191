/*
 * Drives the stopwatch screen: it loads customers, categories and the active time entry from the
 * server, fills the category and project choices, and starts, stops or updates the running entry.
 * Each start, stop or update posts a TimeEntryRequest through RunStopWatchActionAsync, which then
 * reloads everything with LoadDataAsync, so after a successful action the shown state comes from
 * the server. A one-second timer recomputes the elapsed time from StartTime, which LoadDataAsync
 * sets from the active entry. Editing the selection or description marks the data as changed, and
 * IsUpdatable combines that flag with a running timer.
 */
using BriveVik.Model;
using BriveVik.Model.Rest;
using BriveVik.Static;
using BriveVik.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;

namespace BriveVik.ViewModel
{
    public class StopwatchViewModel : BaseViewModel
    {
        #region Properties

        public ObservableCollection<CategoryResponse> Categories
        {
            get => categories;
            set
            {
                categories = value;
                OnPropertyChanged("Categories");
            }
        }

        public ObservableCollection<ProjectResponse> Projects
        {
            get => projects;
            set
            {
                projects = value;
                OnPropertyChanged("Projects");
            }
        }

        /// <summary>
        /// Setting the selected project, category or description marks the data as changed.
        /// LoadDataAsync sets all three and then resets the flag, so it is true only after changes
        /// made since the last load.
        /// </summary>
        public ProjectResponse SelectedProject
        {
            get => selectedProject;
            set
            {
                selectedProject = value;
                OnPropertyChanged("SelectedProject");
                IsDataChanged = true;
            }
        }

        public CategoryResponse SelectedCategory
        {
            get => selectedCategory;
            set
            {
                selectedCategory = value;
                OnPropertyChanged("SelectedCategory");
                IsDataChanged = true;
            }
        }

        public string Description
        {
            get => description;
            set
            {
                description = value;
                OnPropertyChanged("Description");
                IsDataChanged = true;
            }
        }

        public bool IsTimerRunning
        {
            get => isTimerRunning;
            set
            {
                isTimerRunning = value;
                OnPropertyChanged("IsTimerRunning");
            }
        }

        public string CountUp
        {
            get => countUp;
            set
            {
                countUp = value;
                OnPropertyChanged("CountUp");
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

        /// <summary>
        /// The setter also raises IsUpdatable, which has no setter of its own to announce its
        /// changes.
        /// </summary>
        public bool IsDataChanged
        {
            get => isDataChanged;
            set
            {
                isDataChanged = value;
                OnPropertyChanged("IsDataChanged");
                OnPropertyChanged("IsUpdatable");
            }
        }

        public bool IsUpdatable => IsDataChanged && IsTimerRunning;

        #endregion Properties

        #region Constructor

        public StopwatchViewModel()
        {
            // Timer is created disabled, and LoadDataAsync enables it only when the server reports
            // an active entry, so ticks run only while an entry is open.
            Timer.Elapsed += TimerTick;
        }

        #endregion Constructor

        #region Variables

        private ObservableCollection<CategoryResponse> categories = new ObservableCollection<CategoryResponse>();
        private ObservableCollection<ProjectResponse> projects = new ObservableCollection<ProjectResponse>();

        private ProjectResponse selectedProject;
        private CategoryResponse selectedCategory;
        private string description;
        private bool isTimerRunning;
        private string countUp = "00:00";
        private string errorText;
        private bool isDataChanged;

        /// <summary>
        /// Holds the start of the running entry as reported by the server; the DateTime.Now default
        /// matters only until the first load that finds an active entry.
        /// </summary>
        private DateTime StartTime = DateTime.Now;

        private readonly Timer Timer = new Timer { Interval = 1000, AutoReset = true, Enabled = false };

        /// <summary>
        /// Holds the entry returned by the last load, or null when none is running; UpdateAsync
        /// reads its Id.
        /// </summary>
        private ActiveTimeEntryResponse activeTimeEntryResponse;

        #endregion Variables

        #region Methods

        #region Timer

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            TimeSpan diff = DateTime.Now.Subtract(StartTime);
            // Only hours and minutes are shown, so the display changes once a minute although the
            // timer fires every second. Whole hours are shown: an entry running 25h 3m shows "25:03". A
            // start time in the future shows "00:00".
            CountUp = diff.TotalMinutes >= 0 ? $"{(int)diff.TotalHours:D2}:{diff.Minutes:D2}" : "00:00";
        }

        #endregion Timer

        #region Commands

        public ICommand StartClick => new RelayCommand(async (x) => await StartAsync().ConfigureAwait(false), null);

        /// <summary>
        /// SelectedCategory must not be null because its Id is read directly. A category without an
        /// Id is sent as 0, and a missing project is sent as a null ProjectId.
        /// </summary>
        private async Task StartAsync()
        {
            TimeEntryRequest timeEntryRequest = new TimeEntryRequest
            {
                CategoryId = SelectedCategory.Id ?? 0,
                ProjectId = SelectedProject?.Id,
                Description = Description,
            };

            await RunStopWatchActionAsync(Configuration.URL + "start", Configuration.Timeout, timeEntryRequest, MainViewModel.Token);
        }

        public ICommand StopClick => new RelayCommand(async (x) => await StopAsync().ConfigureAwait(false), null);

        /// <summary>
        /// Sends the same fields as StartAsync: only the current selection and description, with no
        /// entry Id.
        /// </summary>
        private async Task StopAsync()
        {
            TimeEntryRequest timeEntryRequest = new TimeEntryRequest
            {
                CategoryId = SelectedCategory.Id ?? 0,
                ProjectId = SelectedProject?.Id,
                Description = Description,
            };

            await RunStopWatchActionAsync(Configuration.URL + "stop", Configuration.Timeout, timeEntryRequest, MainViewModel.Token);
        }

        public ICommand RefreshClick => new RelayCommand(async (x) => await RefreshAsync().ConfigureAwait(false), null);

        private async Task RefreshAsync()
        {
            await LoadDataAsync();
        }

        public ICommand UpdateClick => new RelayCommand(async (x) => await UpdateAsync().ConfigureAwait(false), null);

        /// <summary>
        /// Needs a loaded running entry, because activeTimeEntryResponse is null after a load
        /// without one and its Id names the entry to change.
        /// </summary>
        private async Task UpdateAsync()
        {
            TimeEntryRequest timeEntryRequest = new TimeEntryRequest
            {
                CategoryId = SelectedCategory.Id ?? 0,
                ProjectId = SelectedProject?.Id,
                Description = Description,
                TimeEntryId = activeTimeEntryResponse.Id
            };

            await RunStopWatchActionAsync(Configuration.URL + "update", Configuration.Timeout, timeEntryRequest, MainViewModel.Token);
        }

        /// <summary>
        /// Posts the request, reloads all data and clears the error text on success; the response
        /// body is not used because the reload brings the new state. Timeouts and transport errors
        /// replace the current view with the reconnect view, and any other exception is rethrown.
        /// </summary>
        private async Task RunStopWatchActionAsync(string url, int timeout, TimeEntryRequest timeEntryRequest, string token)
        {
            MainViewModel.IsBusy = true;

            try
            {
                await WebRequest.PostDataAsync<TimeEntryRequest, ActiveTimeEntryResponse, ResponseException>(timeEntryRequest, url, timeout, token);
                await LoadDataAsync();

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
                // Error code 100 sends the user back to the login view and 305 reloads the data;
                // in every case the server's message is shown in ErrorText.
                if (e.Errorcode == 100)
                {
                    MainViewModel.CurrentPartialView = new LoginView();
                }
                else if (e.Errorcode == 305)
                {
                    await LoadDataAsync();
                }

                ErrorText = e.ErrorMessage;
            }
            catch (Exception)
            {
                throw;
            }

            MainViewModel.IsBusy = false;
        }

        public async Task LoadDataAsync()
        {
            MainViewModel.IsBusy = true;

            try
            {
                // The three requests run one after another with the shared token. A failure in any
                // of them skips all the updates below, so the previous lists and selection stay.
                List<CustomerResponse> customerList = await WebRequest.GetListDataAsync<CustomerResponse, ResponseException>(Configuration.URL + "customer", Configuration.Timeout, MainViewModel.Token);
                List<CategoryResponse> categoryList = await WebRequest.GetListDataAsync<CategoryResponse, ResponseException>(Configuration.URL + "category", Configuration.Timeout, MainViewModel.Token);
                ActiveTimeEntryResponse activeTimeEntry = await WebRequest.GetDataAsync<ActiveTimeEntryResponse, ResponseException>(Configuration.URL + "activeTimeEntry", Configuration.Timeout, MainViewModel.Token);

                // Only categories flagged Stopable are offered, while the full categoryList is
                // kept for finding the active entry's category.
                Categories = new ObservableCollection<CategoryResponse>(categoryList.Where(category => category.Stopable));

                // Flattens every customer's projects into one list and copies the customer's name
                // onto each project object. The lazy Select runs exactly once here, through
                // ToList.
                List<ProjectResponse> projectList = customerList.SelectMany(customer =>
                {
                    return customer.Projects.Select(project =>
                    {
                        project.CustomerName = customer.Name;

                        return project;
                    });
                }).ToList();

                Projects = new ObservableCollection<ProjectResponse>(projectList);

                ErrorText = string.Empty;

                if (activeTimeEntry.Id != null)
                {
                    // A missing category id on the entry is compared as 0, so when no category has
                    // Id 0 the selection is left null.
                    CategoryResponse activeCategory = categoryList.Where(category => category.Id == (activeTimeEntry.CategoryId ?? 0)).FirstOrDefault();

                    // Categories holds the same instances as categoryList, so the active category
                    // is appended only when the stoppable filter removed it, which keeps it
                    // selectable.
                    if (activeCategory != null && !Categories.Contains(activeCategory))
                    {
                        Categories.Add(activeCategory);
                    }

                    SelectedCategory = activeCategory;
                    // The same 0 default applies to the project: an entry without a project
                    // selects none unless a project has Id 0.
                    SelectedProject = projectList.FirstOrDefault(project => project.Id == (activeTimeEntry.ProjectId ?? 0));
                    Description = activeTimeEntry.Description;
                    StartTime = activeTimeEntry.StartDateTime;
                    activeTimeEntryResponse = activeTimeEntry;
                    // StartTime is set before the timer is enabled, so the first tick already
                    // measures from the entry's start.
                    IsTimerRunning = true;
                    Timer.Enabled = true;
                }
                else 
                {
                    activeTimeEntryResponse = null;
                    SelectedCategory = Categories.FirstOrDefault();
                    SelectedProject = projectList.FirstOrDefault();
                    Description = string.Empty;
                    CountUp = "00:00";
                    Timer.Enabled = false;
                    // Mirrors the timer just disabled, so IsTimerRunning becomes false.
                    IsTimerRunning = Timer.Enabled;

                    // Auto-start happens only on the first load after launch, because FirstStart
                    // is cleared below, and only when a stoppable category is offered. The recursive
                    // RunStopWatchActionAsync call reloads the data again.
                    if (Configuration.UserSettings.StartTrackingOnStartUp.GetValueOrDefault(false) && MainViewModel.FirstStart && SelectedCategory != null)
                    {
                        TimeEntryRequest timeEntryRequest = new TimeEntryRequest
                        {
                            CategoryId = SelectedCategory.Id ?? 0,
                            ProjectId = null,
                            Description = string.Empty,
                        };

                        await RunStopWatchActionAsync(Configuration.URL + "start", Configuration.Timeout, timeEntryRequest, MainViewModel.Token);
                    }
                }

                // The flag is reset last because the selection and description setters above have
                // just set it; its setter also raises IsUpdatable after IsTimerRunning has
                // changed.
                IsDataChanged = false;
                // The flag is cleared only after any nested start and its reload have finished, so
                // that reload still sees FirstStart as true.
                MainViewModel.FirstStart = false;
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
                // Error code 100 returns the user to the login view; the server's message is shown
                // either way.
                if (e.Errorcode == 100)
                {
                    MainViewModel.CurrentPartialView = new LoginView();
                }

                ErrorText = e.ErrorMessage;
            }
            catch (Exception)
            {
                throw;
            }

            MainViewModel.IsBusy = false;
        }

        #endregion Commands

        #endregion Methods
    }
}
