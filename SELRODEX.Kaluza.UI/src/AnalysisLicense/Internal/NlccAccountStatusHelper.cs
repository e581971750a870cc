using SELRODEX.MicroMvvm;
using System.Windows;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    /// <summary>
    /// Used to present the status image and message in NlccLoginView.
    /// </summary>
    internal class NlccAccountStatusHelper : ObservableObject
    {
        private string _StatusImageSource;
        private string _StatusMesage;
        private Visibility _AccountStatusVisibility;

        
        private string _NlccServerUrl;
        private string _Password;
        private string _UsernameOrEmail;
        private const string SuccessStatusImageSource = "/Kaluza.UI;component/Common/Images/32x32/check.png";
        private const string FailureStatusImageSource = "/Kaluza.UI;component/Common/Images/32x32/error.png";

        /// <summary>
        /// Initializes a new instance of the <see cref="NlccAccountStatusHelper"/> class.
        /// </summary>
        /// <param name="ownerWindow">The owner window used as parent.</param>
        public NlccAccountStatusHelper(Window ownerWindow)
        {
            OwnerWindow = ownerWindow;
            ResetAccountStatus();
        }


        /// <summary>
        /// Gets or sets the account status source image file path.
        /// </summary>
        /// <value>
        /// The account status source image file path.
        /// </value>
        public string StatusImageSource
        {
            get
            {
                return _StatusImageSource;
            }
            set
            {
                if (_StatusImageSource != value)
                {
                    _StatusImageSource = value;
                    RaisePropertyChanged("StatusImageSource");
                }
            }
        }
        /// <summary>
        /// Gets or sets the account status test message.
        /// </summary>
        /// <value>
        /// The account status message.
        /// </value>
        public string StatusMesage
        {
            get
            {
                return _StatusMesage;
            }
            set
            {
                if (_StatusMesage != value)
                {
                    _StatusMesage = value;
                    RaisePropertyChanged("StatusMesage");
                }
            }
        }

        /// <summary>
        /// Gets or sets  the account status visibility.
        /// </summary>
        /// <value>
        /// The account status visibility, which are controlled by parent folder to decide if the image will shown or not.
        /// </value>
        public Visibility AccountStatusVisibility
        {
            get
            {
                return _AccountStatusVisibility;
            }
            set
            {
                if (_AccountStatusVisibility != value)
                {
                    _AccountStatusVisibility = value;
                    RaisePropertyChanged("AccountStatusVisibility");
                }
            }
        }

        /// <summary>
        /// Check if all required info is fulfilled in UI form.
        /// </summary>
        /// <returns><c>true</c> if all is ok.</returns>
        internal bool AllLoginInfoIsFilled()
        {
            // The password is checked with IsNullOrEmpty, so a password made only of whitespace
            // still counts as filled.
            return !string.IsNullOrWhiteSpace(NlccServerUrl) && !string.IsNullOrWhiteSpace(UsernameOrEmail) && !string.IsNullOrEmpty(Password); 
        }


        /// <summary>
        /// Resets the account status icon and message.
        /// </summary>
        public void ResetAccountStatus()
        {
            AccountStatusVisibility = Visibility.Hidden;
            // Resetting hides the indicator but preloads the success image.
            StatusImageSource = SuccessStatusImageSource;
            StatusMesage = string.Empty; 
        }

        /// <summary>
        /// Updates the account status indicator icon in te right side account view window.
        /// </summary>
        /// <param name="isSuccess">Tell if the result was successfull [on] or failuer [off]; Null indicates no status visual indicator will be shown.</param>
        /// <param name="testResultMessage">The test result message.</param>
        public void UpdateAccountStatus(bool? isSuccess, string testResultMessage)
        {
            // A null result hides the indicator and clears the image and the message.
            AccountStatusVisibility = isSuccess.HasValue ? Visibility.Visible : Visibility.Hidden;
            if (isSuccess.HasValue)
            {
                StatusImageSource = isSuccess.Value ? SuccessStatusImageSource : FailureStatusImageSource;
                StatusMesage = testResultMessage;
            }
            else
            {
                StatusImageSource = null;
                StatusMesage = string.Empty;
            }
        }
        /// <summary>User Interface's Nlcc Server URL.</summary>
        public string NlccServerUrl
        {
            get
            {
                return _NlccServerUrl;
            }
            set
            {
                _NlccServerUrl = value;
                // Any edit to the URL, the user name or the password clears the previous test
                // result shown in the view.
                ResetAccountStatus();
            }
        }
        /// <summary>User Interface's Nlcc Username</summary>
        public string UsernameOrEmail
        {
            get
            {
                return _UsernameOrEmail;
            }
            set
            {
                _UsernameOrEmail = value;
                ResetAccountStatus();
            }
        }
        /// <summary>The window that owns NlccLoginView, used as parent for some modal dialogs.</summary>
        public Window OwnerWindow
        {
            get;
            set;
        }
        /// <summary>User Interface's Password.</summary>
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
                ResetAccountStatus();
            }
        }
    }
}
