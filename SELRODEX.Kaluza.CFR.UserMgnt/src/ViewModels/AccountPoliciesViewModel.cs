/*
 * Edits the password-expiry and account-lockout policy in a dialog. The constructor reads six
 * stored text values into bound properties, WPF binding checks four of them through the string
 * indexer, and Submit turns all six back into text and saves them in one repository call. The
 * repository made in the constructor is shared by construction, Submit and Dispose. Dispose sets
 * it to null, so Submit must not run after Dispose. The view interaction shows the warnings and
 * closes the owner window, both after a save and on cancel.
 */
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.AccountPolicy;
using SELRODEX.MicroMvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels
{
    /// <summary>
    /// Loads the six account policy settings when constructed and writes them all back together on
    /// submit, after validation.
    /// </summary>
    public class AccountPoliciesViewModel : ObservableObject, IDisposable, IDataErrorInfo
    {
        #region private member
        /// <summary>
        /// Set once in the constructor without a null check, so a null argument fails only when
        /// Submit or the cancel command uses it.
        /// </summary>
        private ICFRViewInteractions ViewInteraction { get; set; }

        #endregion

        public AccountPoliciesViewModel(ICFRViewInteractions viewInteraction)
        {
            this.ViewInteraction = viewInteraction;
            
            // The repository is created here and released only by Dispose, so the owner must
            // dispose this view model.
            this.AccountPolicyRepo = RepositoryFactory.CreateAccountPolicyRepository();
            // Submit writes back exactly these six ids. An id added here also needs a property
            // read below and an entry in Submit's list, or it is loaded but never saved.
            var accountPolicyItemIds = new List<AccountPolicySettingItemId>() 
            {
                AccountPolicySettingItemId.EnablePasswordExpiration,
                AccountPolicySettingItemId.PasswordExpiredInDays,
                AccountPolicySettingItemId.PasswordExpiredReminderBeforeDays,
                AccountPolicySettingItemId.EnableAccountLock,
                AccountPolicySettingItemId.MaxLoginAttemptsTimes,
                AccountPolicySettingItemId.LockoutDurationInMinutes
            };

            // The indexer throws KeyNotFoundException if the repository returns no entry for one
            // of these ids.
            var dict = this.AccountPolicyRepo.GetSettings(accountPolicyItemIds);

            // Only the exact text "False" maps to false; any other stored text, including empty or
            // "false", reads as enabled.
            this.EnablePasswordExpired = (false.ToString() == dict[AccountPolicySettingItemId.EnablePasswordExpiration] ? false : true);
            // Convert.ToInt32 gives 0 for a null string and throws FormatException for non-numeric
            // text.
            this.PasswordExpiredDays = Convert.ToInt32(dict[AccountPolicySettingItemId.PasswordExpiredInDays]);
            // Reminder and expiry days are read independently here. Their relationship is checked
            // only later by the indexer, so stored values that break the reminder rule load
            // without error and show as invalid in the view.
            this.PasswordExpiredReminderDays = Convert.ToInt32(dict[AccountPolicySettingItemId.PasswordExpiredReminderBeforeDays]);
            this.EnableAccountLock = (false.ToString() == dict[AccountPolicySettingItemId.EnableAccountLock] ? false : true);
            this.MaxLoginAttemptsTimes = Convert.ToInt32(dict[AccountPolicySettingItemId.MaxLoginAttemptsTimes]);
            // The stored value is in minutes, matching the LockoutDurationInMinutes id;
            // LockOutTime keeps that unit and Submit writes it back unchanged.
            this.LockOutTime = Convert.ToInt32(dict[AccountPolicySettingItemId.LockoutDurationInMinutes]);
        }

        /// <summary>
        /// Each setter below raises PropertyChanged only when the value differs. The constructor's
        /// assignments start from the field defaults, so loading false or 0 raises no notification,
        /// which does not matter because they run before any view binds.
        /// </summary>
        public bool EnablePasswordExpired
        {
            get
            {
                return _EnablePasswordExpired;
            }

            set
            {
                if (value != _EnablePasswordExpired)
                {
                    _EnablePasswordExpired = value;
                    // The literal must match the property name exactly, as the indexer's case
                    // labels do, or bindings and validation stop refreshing for this property.
                    this.RaisePropertyChanged("EnablePasswordExpired");
                }
            }
        }
        private bool _EnablePasswordExpired;

        public int PasswordExpiredDays
        {
            get
            {
                return _PasswordExpiredDays;
            }

            set
            {
                if (value != _PasswordExpiredDays)
                {
                    _PasswordExpiredDays = value;
                    this.RaisePropertyChanged("PasswordExpiredDays");
                }
            }
        }
        private int _PasswordExpiredDays;

        /// <summary>
        /// Valid or not depending on PasswordExpiredDays too; see the indexer case that passes both
        /// values to the validator.
        /// </summary>
        public int PasswordExpiredReminderDays            
        {
            get
            {
                return _PasswordExpiredReminderDays;
            }

            set
            {
                if (value != _PasswordExpiredReminderDays)
                {
                    _PasswordExpiredReminderDays = value;
                    this.RaisePropertyChanged("PasswordExpiredReminderDays");
                }
            }
        }
        private int _PasswordExpiredReminderDays;

        public bool EnableAccountLock
        {
            get
            {
                return _EnableAccountLock;
            }

            set
            {
                if (value != _EnableAccountLock)
                {
                    _EnableAccountLock = value;
                    this.RaisePropertyChanged("EnableAccountLock");
                }
            }
        }
        private bool _EnableAccountLock;

        public int MaxLoginAttemptsTimes
        {
            get
            {
                return _MaxLoginAttemptsTimes;
            }

            set
            {
                if (value != _MaxLoginAttemptsTimes)
                {
                    _MaxLoginAttemptsTimes = value;
                    this.RaisePropertyChanged("MaxLoginAttemptsTimes");
                }
            }
        }
        private int _MaxLoginAttemptsTimes;

        /// <summary>
        /// Named differently from its storage id, LockoutDurationInMinutes; the constructor and
        /// Submit map between the two.
        /// </summary>
        public int LockOutTime            
        {
            get
            {
                return _LockOutTime;
            }

            set
            {
                if (value != _LockOutTime)
                {
                    _LockOutTime = value;
                    this.RaisePropertyChanged("LockOutTime");
                }
            }
        }
        private int _LockOutTime;

        /// <summary>
        /// Not loaded from the repository or saved by Submit.
        /// </summary>
        public int InvalidLoginAttemptsTimes
        {
            get
            {
                return _InvalidLoginAttemptsTimes;
            }

            set
            {
                if (value != _InvalidLoginAttemptsTimes)
                {
                    _InvalidLoginAttemptsTimes = value;
                    this.RaisePropertyChanged("InvalidLoginAttemptsTimes");
                }
            }
        }
        private int _InvalidLoginAttemptsTimes;

        /// <summary>
        /// Publicly settable, so a caller can swap the repository after construction. Only Submit
        /// and Dispose use the new instance, and Dispose disposes whichever instance is held at
        /// that moment.
        /// </summary>
        public IAccountPolicyRepository AccountPolicyRepo { get; set; }

        /// <summary>
        /// A second call does nothing, because the property is set to null after the first
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            if (this.AccountPolicyRepo != null)
            {
                this.AccountPolicyRepo.Dispose();
                this.AccountPolicyRepo = null;
            }
        }

        #region SubmitCommand
        /// <summary>
        /// Created on first read and then reused. Only the execute delegate is passed, so invalid
        /// input is caught inside Submit by the Error check, not by disabling the command.
        /// </summary>
        public RelayCommand SubmitCommand
        {
            get
            {
                return _SubmitCommand
                    ?? (_SubmitCommand = new RelayCommand(Submit));
            }
        }
        private RelayCommand _SubmitCommand;
        internal void Submit()
        {
            // Error is rebuilt from every field on each read, so it is computed twice when
            // invalid; the first failing field's message is shown.
            if (!string.IsNullOrEmpty(this.Error))
            {
                // Returning here keeps the dialog open with the user's edits, so the field can be
                // corrected and submitted again.
                this.ViewInteraction.ShowMessageBox(this.Error, Resources.Confirm_Dialog_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Booleans are saved with Convert.ToString, giving "True" or "False", which matches
            // the comparison used when loading.
            var accountPolicySettingItems = new List<AccountPolicySettingItem>()
            {
                new AccountPolicySettingItem(AccountPolicySettingItemId.EnablePasswordExpiration, Convert.ToString(this.EnablePasswordExpired)),
                new AccountPolicySettingItem(AccountPolicySettingItemId.PasswordExpiredInDays, Convert.ToString(this.PasswordExpiredDays)),
                new AccountPolicySettingItem(AccountPolicySettingItemId.PasswordExpiredReminderBeforeDays, Convert.ToString(this.PasswordExpiredReminderDays)),
                new AccountPolicySettingItem(AccountPolicySettingItemId.EnableAccountLock, Convert.ToString(this.EnableAccountLock)),
                new AccountPolicySettingItem(AccountPolicySettingItemId.MaxLoginAttemptsTimes, Convert.ToString(this.MaxLoginAttemptsTimes)),
                new AccountPolicySettingItem(AccountPolicySettingItemId.LockoutDurationInMinutes, Convert.ToString(this.LockOutTime))
            };
            // Saving comes before closing. AddOrUpdateSettings has no try block around it, so if
            // it throws, the window stays open and the exception leaves the command.
            this.AccountPolicyRepo.AddOrUpdateSettings(accountPolicySettingItems);
            this.ViewInteraction.CloseOwnerWindow();
        }

        #endregion

        /// <summary>
        /// Closes the window without saving.
        /// </summary>
        public RelayCommand ButtonCancelCommand
        {
            get
            {
                return _ButtonCancelCommand
                    ?? (_ButtonCancelCommand = new RelayCommand(() => this.ViewInteraction.CloseOwnerWindow()));
            }
        }
        private RelayCommand _ButtonCancelCommand;

        #region IDataErrorInfo support
        /// <summary>
        /// Runs the four indexer checks in fixed order and returns the first non-empty message, or
        /// an empty string when all pass. For example, if both MaxLoginAttemptsTimes and
        /// LockOutTime are invalid, only the attempts message is returned.
        /// </summary>
        public string Error
        {
            get
            {
                // Order matters: an invalid PasswordExpiredDays is reported before the reminder
                // check, which depends on it.
                string error = this["PasswordExpiredDays"];
                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }

                error = this["PasswordExpiredReminderDays"];
                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }

                error = this["MaxLoginAttemptsTimes"];
                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }

                error = this["LockOutTime"];
                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }

                return string.Empty;
            }
        }

        // IDataErrorInfo interface
        // plz refer to http://blogs.msdn.com/b/msdnts/archive/2012/02/29/how-to-implement-idataerrorinfo-interface-for-wpf-binding-validation.aspx
        public string this[string columnName]
        {
            get
            {
                // Unlisted properties, including the two enable flags and
                // InvalidLoginAttemptsTimes, are never validated.
                switch (columnName)
                {
                    // Each case hands the current value to a Validator method and returns its
                    // message unchanged. Error and Submit treat a null or empty result as valid.
                    case "PasswordExpiredDays":
                        return Validator.ValidatePasswordExpiredDays(this.PasswordExpiredDays);
                    case "PasswordExpiredReminderDays":
                        // Because the reminder rule depends on PasswordExpiredDays, changing that
                        // field can make this one invalid without it raising its own change
                        // notification.
                        return Validator.ValidatePasswordExpiredReminderDays(this.PasswordExpiredReminderDays, this.PasswordExpiredDays);
                    case "MaxLoginAttemptsTimes":
                        return Validator.ValidateMaxLoginAttemptsTimes(this.MaxLoginAttemptsTimes);
                    case "LockOutTime":
                        // The lockout time is validated on its own, with no dependency on
                        // MaxLoginAttemptsTimes or EnableAccountLock.
                        return Validator.ValidateMLockOutTime(this.LockOutTime);
                }

                return string.Empty;
            }
        }

        #endregion

    }
}
