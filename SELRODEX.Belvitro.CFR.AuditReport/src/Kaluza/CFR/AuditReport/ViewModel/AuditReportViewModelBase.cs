using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SELRODEX.Kaluza.CFR.AuditReport.Report;
using SELRODEX.Kaluza.CFR.AuditReport.View;
using SELRODEX.Kaluza.CFR.AuditTrail;
using SELRODEX.Kaluza.CFR.AuditReport.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.CFR.AuditReport.ViewModel
{
    /// <summary>
    /// Audit Report view-model base.
    /// </summary>
    public abstract class AuditReportViewModelBase : ObservableObject, IDisposable, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Gets the audit report title which would be displayed on the report.
        /// </summary>
        protected abstract string AuditReportTitle { get; }

        /// <summary>
        /// Gets the Audit Report category.
        /// </summary>
        public abstract AuditReportCategory ReportCategory { get; }

        /// <summary>
        /// Gets the query criteria that the QueryRecordsInteral method used to query audit records. If the QueryRecordsInteral method has not been called before, this would be null.
        /// </summary>
        protected AuditReportQueryCriteria QueryCriteria { get; set; }

        /// <summary>
        /// Gets or sets the view interaction.
        /// </summary>
        /// <value>The view interaction.</value>
        private IAuditReportViewInteraction ViewInteraction { get; set; }

        /// <summary>
        /// The command fields are created on first access of their properties, so each property
        /// always hands out the same command instance.
        /// </summary>
        private RelayCommand _QueryCmd;
        private RelayCommand _ClearUserCriteriaCmd;
        private RelayCommand _PrintExportCmd;
        private DateTime _StartedQueryTime;
        private DateTime _EndQueryTime;

        /// <summary>
        /// Created on first use and disposed by Dispose only if it was ever created; the setter
        /// lets a different repository be supplied before first use.
        /// </summary>
        internal IAuditTrailReportRepository AuditTrailReportRepository
        {
            get { return _AuditTrailReportRepo ?? (_AuditTrailReportRepo = RepositoryFactory.CreateAuditTrailReportRepository()); }
            set { _AuditTrailReportRepo = value; }
        }

        internal IUserRepository UserRepository
        {
            get { return _UserRepo ?? (_UserRepo = RepositoryFactory.CreateUserRepository()); }
            set { _UserRepo = value; }
        }

        private UserViewModel _SelectedUser;

        /// <summary>
        /// Defaults to the DevExpress implementation on first use; the setter allows another
        /// implementation to be assigned first.
        /// </summary>
        internal IAuditReporting Reporting
        {
            get { return _Reporting ?? (_Reporting = new DevExpressAuditReporting()); }
            set { _Reporting = value; }
        }

        private List<IPresentableAuditRecord> _AuditReportList = new List<IPresentableAuditRecord>();
        private bool _IsDisposed;
        private IAuditTrailReportRepository _AuditTrailReportRepo;
        private IUserRepository _UserRepo;
        private IAuditReporting _Reporting;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditReportViewModelBase"/> class.
        /// </summary>
        /// <param name="viewInteraction">The view interaction interface for this view model.</param>
        protected AuditReportViewModelBase(IAuditReportViewInteraction viewInteraction)
        {
            this.ViewInteraction = viewInteraction;
            // The default range is the last month up to the last instant of today, which passes
            // the one-year validation at start-up.
            this.StartedQueryTime = DateTime.Today.AddMonths(-1);
            this.EndQueryTime = DateTimeUtilities.GetLastInstant(DateTime.Today);
            this.UsersList = new ObservableCollection<UserViewModel>();
        }

        /// <summary>
        /// Loads the user list.
        /// </summary>
        public void LoadUserList()
        {
            this.RefreshUsersList();
        }

        /// <summary>
        /// Gets or sets the started query time.
        /// </summary>
        public DateTime StartedQueryTime
        {
            get { return _StartedQueryTime; }

            set
            {
                if (_StartedQueryTime != value)
                {
                    _StartedQueryTime = value;
                    this.RaisePropertyChanged("StartedQueryTime");

                    //The EndQueryTime validation executes the validation on StartQueryTime also, but might call after this.EndQueryTime is set. So notify here.
                    this.RaisePropertyChanged("EndQueryTime");
                }
            }
        }

        /// <summary>
        /// Gets or sets the _Users list for display.
        /// </summary>
        /// <value>The _Users list.</value>
        public ObservableCollection<UserViewModel> UsersList { get; set; }

        /// <summary>
        /// Gets or sets the end query time.
        /// </summary>
        public DateTime EndQueryTime
        {
            get { return _EndQueryTime; }


            set
            {
                if (_EndQueryTime != value)
                {
                    _EndQueryTime = value;
                    this.RaisePropertyChanged("EndQueryTime");
                    // Raised for the same reason as in the StartedQueryTime setter, so both fields
                    // re-run ValidateTimeRange.
                    this.RaisePropertyChanged("StartedQueryTime");
                }
            }
        }

        /// <summary>
        /// Gets the query records command.
        /// </summary>
        public RelayCommand QueryCmd
        {
            // CanQuery reads Error, so the query button is disabled while the time range is
            // invalid.
            get { return _QueryCmd ?? (_QueryCmd = new RelayCommand(this.QueryRecords, this.CanQuery)); }
        }

        /// <summary>
        /// Gets the clear user search criteria command.
        /// </summary>
        public RelayCommand ClearUserCriteriaCmd
        {
            get { return _ClearUserCriteriaCmd ?? (_ClearUserCriteriaCmd = new RelayCommand(this.ClearUserCriteria)); }
        }

        /// <summary>
        /// Gets the print/export command.
        /// </summary>
        public RelayCommand PrintExportCmd
        {
            // Print and export is only enabled once a query has returned at least one record.
            get { return _PrintExportCmd ?? (_PrintExportCmd = new RelayCommand(this.PrintAndExport, this.CanPrintAndExport)); }
        }

        /// <summary>
        /// Gets or sets the audit report list. This property is notifiable.
        /// </summary>
        public List<IPresentableAuditRecord> AuditReportList
        {
            get { return _AuditReportList; }

            set
            {
                // The whole list is replaced instead of being changed in place, so bindings see
                // the change through the property notification.
                _AuditReportList = value;
                this.RaisePropertyChanged("AuditReportList");
            }
        }

        /// <summary>
        /// Gets or sets the selected user. This property is notifiable.
        /// </summary>
        public UserViewModel SelectedUser
        {
            get { return _SelectedUser; }
            set
            {
                _SelectedUser = value;
                this.RaisePropertyChanged("SelectedUser");
            }
        }

        /// <summary>
        /// Determines whether this instance can query.
        /// </summary>
        /// <returns><c>true</c> if this instance can query; otherwise, <c>false</c>.</returns>
        private bool CanQuery()
        {
            // An empty Error string means both time fields are valid.
            return string.IsNullOrEmpty(this.Error);
        }

        /// <summary>
        /// Calls a virtual method called QueryRecords method.
        /// </summary>
        private async void QueryRecords()
        {
            // The criteria are cached before the query so that the report shows what was searched
            // even if the inputs change afterwards.
            this.CacheQueryCriteria();
            await this.QueryRecordsInteral();

            //If after querying the records, nothing is stored in AuditReportList, notify the user.
            if (!this.AuditReportList.Any())
            {
                this.ViewInteraction.ShowEmptyResultMessage(this.ReportCategory);
            }
        }

        protected virtual async Task QueryRecordsInteral()
        {
        }

        /// <summary>
        /// Caches the query criteria, so that the query criteria used could be retrieved by public property.
        /// </summary>
        protected virtual void CacheQueryCriteria()
        {
            // Username and full name stay unset when no user is selected.
            this.QueryCriteria = new AuditReportQueryCriteria
            {
                StartTimestamp = this.StartedQueryTime,
                EndTimestamp = this.EndQueryTime
            };

            if (this.SelectedUser != null)
            {
                this.QueryCriteria.Username = this.SelectedUser.Username;
                this.QueryCriteria.UserFullName = this.SelectedUser.FullName;
            }
        }

        /// <summary>
        /// As a view-model pattern, it implements the IDisposable interface, it is used to dispose the repositories.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing, so each repository is disposed at most once.
            if (_IsDisposed)
            {
                return;
            }

            if (_AuditTrailReportRepo != null)
            {
                _AuditTrailReportRepo.Dispose();
            }

            if (_UserRepo != null)
            {
                _UserRepo.Dispose();
            }

            _IsDisposed = true;
        }

        /*******************     Validation         *********************/
        /// <summary>
        /// Data validation error handling.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string errMsg = string.Empty;
                switch (columnName)
                {
                    // Both names share one check, because a range is only valid or invalid as a
                    // whole.
                    case "StartedQueryTime":
                    case "EndQueryTime":
                        errMsg = ValidateTimeRange(this.StartedQueryTime, this.EndQueryTime);
                        break;
                }

                return errMsg;
            }
        }

        /// <summary>
        /// Gets the error message after validation.
        /// </summary>
        public string Error
        {
            get
            {
                // Both names give the same message, so the second lookup only matters if one of
                // them is changed to validate differently.
                string result = this["StartedQueryTime"];
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                result = this["EndQueryTime"];
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Validates the time range.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <returns>Error message.</returns>
        internal static string ValidateTimeRange(DateTime startTime, DateTime endTime)
        {
            // Equal start and end times are allowed.
            if (startTime > endTime)
            {
                return Resources.AuditReport_ErrMsg_StartTimeIsLaterThanEndTime;
            }

            // AddYears keeps the calendar date, so a start of 2023-03-01 allows an end up to
            // 2024-03-01 exactly. From Feb 29 the limit becomes Feb 28 of the next year.
            if (endTime > startTime.AddYears(1))
            {
                return Resources.AuditReport_ErrMsg_TimeRangeCannotExceed1Year;
            }

            return string.Empty;
        }

        /********************** Action handling ***********************/
        /// <summary>
        /// Handles the Clear User Search button click action. Clear the selected user.
        /// </summary>
        private void ClearUserCriteria()
        {
            this.SelectedUser = null;
        }

        /// <summary>
        /// Determines whether this instance can print and export.
        /// </summary>
        /// <returns><c>true</c> if this instance can print/export; otherwise, <c>false</c>.</returns>
        private bool CanPrintAndExport()
        {
            return this.AuditReportList != null && this.AuditReportList.Count > 0;
        }

        /// <summary>
        /// Loads the Users into list.
        /// </summary>
        private void RefreshUsersList()
        {
            // The list is cleared in place rather than replaced, so the existing
            // ObservableCollection binding stays attached.
            this.UsersList.Clear();

            IReadOnlyList<SELRODEX.Kaluza.Entities.UserMgnt.User> users = null;
            users = this.UserRepository.GetAllUsers();

            UserViewModel userViewModel;
            foreach (SELRODEX.Kaluza.Entities.UserMgnt.User item in users)
            {
                userViewModel = new UserViewModel(item);
                this.UsersList.Add(userViewModel);
            }
        }

        /// <summary>
        /// Handles the Print and Export button click action.
        /// </summary>
        private void PrintAndExport()
        {
            AuditReportContextEventArgs reportingContext = new AuditReportContextEventArgs(this.AuditReportList)
            {
                ReportTitle = this.AuditReportTitle,
                QueryCriteria = this.QueryCriteria,
                TimezoneDescription = System.TimeZoneInfo.Local.DisplayName
            };

            this.Reporting.ExportPreviewForAuditReport(this.ReportCategory, reportingContext);
        }
    }
}
