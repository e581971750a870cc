/*
 * Backs a user-management screen by holding a list of UserViewModel rows loaded from a user
 * repository, the selected row and commands to create, modify, delete, unlock and reset passwords.
 * Changing the search text, creating or modifying a user, and each confirmed delete reload the
 * whole list from the repository. All dialogs and message boxes go through the
 * IUserManagerViewInteractions given to the constructor, so this class opens no windows itself.
 * The repository is created on first use and released by Dispose. Modifying the logged-in user
 * also pushes the reloaded record into UserSession.
 */
using SELRODEX.Kaluza.CFR.UserMgnt.Constants;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.MicroMvvm;
using RelayCommand = SELRODEX.MicroMvvm.RelayCommand;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels
{
	public class UserManagerViewModel : ObservableObject, IDisposable
	{
		string _TextToSearch;
		public string TextToSearch
		{
			get { return _TextToSearch; }
			set
			{
				// An equal value returns early with no notification and no reload; any other value
				// reloads the list at once.
				if (StringEx.EqualOrdinal(_TextToSearch, value, true))
				{
					return;
				}
				_TextToSearch = value;
				RaisePropertyChanged(nameof(TextToSearch));
				RefreshUsersList();
			}
		}

		/// <summary>
		/// The setter always raises a change, even for the same row; every command's can-execute
		/// check reads this value.
		/// </summary>
		UserViewModel _SelectedUser;
		public UserViewModel SelectedUser
		{
			get { return _SelectedUser; }
			set
			{
				_SelectedUser = value;
				RaisePropertyChanged(nameof(SelectedUser));
			}
		}
		
		IUserManagerViewInteractions UserManagerView { get; set; }

		#region Constructors

		/// <summary>
		/// The list is created before the first refresh because RefreshUsersList clears it; that
		/// first refresh also creates the repository through UserRepo.
		/// </summary>
		public UserManagerViewModel(IUserManagerViewInteractions userManagerView)
		{
			UserManagerView = userManagerView;

			UsersList = new ObservableCollection<UserViewModel>();

			RefreshUsersList();
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Only a repository that was actually created is disposed; setting it to null means a
		/// later UserRepo access builds a new one.
		/// </summary>
		public void Dispose()
		{
			if (UserRepo != null)
			{
				UserRepo.Dispose();
				UserRepo = null;
			}
		}

		#endregion

		#region User Repository

		IUserRepository _UserRepo;

		/// <summary>
		/// The repository is built by the factory on first read; a value assigned through the
		/// setter is used instead and is never replaced.
		/// </summary>
		internal IUserRepository UserRepo
		{
			get
			{
				if (_UserRepo == null)
				{
					_UserRepo = RepositoryFactory.CreateUserRepository();
				}
				return _UserRepo;
			}
			set { _UserRepo = value; }
		}

		#endregion

		#region Users

		public ObservableCollection<UserViewModel> UsersList { get; set; }

		/// <summary>
		/// Rebuilds the list from scratch with new UserViewModel objects, so an earlier reference
		/// such as SelectedUser no longer belongs to the list afterwards.
		/// </summary>
		private void RefreshUsersList()
		{
			UsersList.Clear();

			var users = UserRepo.GetAllUsers();
			foreach (var user in users)
			{
				// The search keeps the users whose user name or full name holds the text, in any case.
				if (!string.IsNullOrEmpty(TextToSearch) && !IsFound(user.Username) && !IsFound(user.FullName))
				{
					continue;
				}
				var userViewModel = new UserViewModel(user);
				UsersList.Add(userViewModel);
			}
		}

		/// <summary>
		/// A null name counts as no match. For example, TextToSearch "min" finds "Admin" because
		/// IndexOf returns 2.
		/// </summary>
		private bool IsFound(string text)
		{
			return text != null && text.IndexOf(TextToSearch, StringComparison.OrdinalIgnoreCase) >= 0;
		}
		#endregion


		#region Show Modify Dialog

		/// <summary>
		/// Applies the same guard as ModifyUserCommand, so no selection or a built-in user does
		/// nothing.
		/// </summary>
		public void ShowModifyDialog()
		{
			if (CanOperate())
			{
				ModifyUser();
			}
		}

		#endregion
		
		#region New User Command

		RelayCommand _NewUserCommand;
		public RelayCommand NewUserCommand
		{
			// This command has no can-execute check, so it is enabled whatever is selected.
			get { return _NewUserCommand ?? (_NewUserCommand = new RelayCommand(() => { NewUser(); })); }
		}

		/// <summary>
		/// The list is reloaded after the dialog returns, whether or not a user was created.
		/// </summary>
		private void NewUser()
		{
			UserManagerView.ShowCreateUserDialog();

			RefreshUsersList();
		}

		#endregion

		#region Delete User Command

		RelayCommand _DeleteUserCommand;
		public RelayCommand DeleteUserCommand
		{
			get
			{
				return _DeleteUserCommand ??
					   (_DeleteUserCommand = new RelayCommand(() => { DeleteUser(); },
															  () => { return CanOperate(); }));
			}
		}

		/// <summary>
		/// Shared by the delete and modify commands: false with no selection or for a built-in
		/// user.
		/// </summary>
		private bool CanOperate()
		{
			if (SelectedUser == null)
			{
				return false;
			}

			if (SelectedUser.IsBuiltin)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The checks run in order (own account, built-in, signed-in, then confirmation), and each
		/// refusal shows a message and stops before anything is deleted.
		/// </summary>
		private void DeleteUser()
		{
			var currentUser = UserRepo.GetCurrentLoginUser();
			
			if (SelectedUser.Id.Equals(currentUser.Id))
			{
				UserManagerView.ShowMessageBox(Resources.UserCannotBeDeletedCurrentUser,
											   Resources.Confirm_Dialog_Title,
											   MessageBoxButton.OK,
											   MessageBoxImage.Exclamation);
				return;
			}

			if (SelectedUser.IsBuiltin)
			{
				UserManagerView.ShowMessageBox(Resources.UserCannotBeDeletedBuiltin,
											   Resources.Confirm_Dialog_Title,
											   MessageBoxButton.OK,
											   MessageBoxImage.Exclamation);
				return;
			}

			// The repository decides this; such a user is kept and only a message is shown.
			if (UserRepo.HasUserSignedIn(SelectedUser.Id))
			{
				UserManagerView.ShowMessageBox(Resources.UserCannotBeDeletedHasSignedIn,
											   Resources.Confirm_Dialog_Title,
											   MessageBoxButton.OK,
											   MessageBoxImage.Exclamation);
				return;
			}

			// Only a true answer from the Yes/No box goes on to the delete.
			var continueDelete = UserManagerView.ShowMessageBox(Resources.WhetherDeleteCurrentUser,
										   				  Resources.Confirm_Dialog_Title,
										   				  MessageBoxButton.YesNo,
										   				  MessageBoxImage.Exclamation);
			if (!continueDelete)
			{
				return;
			}

			UserRepo.DeleteUser(SelectedUser.Id);
			
			RefreshUsersList();
		}

		#endregion

		#region Modify User Command

		RelayCommand _ModifyUserCommand;
		public RelayCommand ModifyUserCommand
		{
			get
			{
				return _ModifyUserCommand ?? (_ModifyUserCommand = new RelayCommand(() => { ModifyUser(); },
															   () => { return CanOperate(); }));
			}
		}

		/// <summary>
		/// The id is read before the dialog, so the lookup and session check below use the user
		/// that was opened, whatever SelectedUser holds afterwards.
		/// </summary>
		private void ModifyUser()
		{
			var userIdToBeModified = SelectedUser.Id;

			UserManagerView.ShowModifyUserDialog(SelectedUser);

			// Runs even if the dialog was cancelled, replacing every row with a fresh copy.
			RefreshUsersList();

			// Refresh modified user
			var updatedUser = UserRepo.GetUserById(userIdToBeModified);

			// If the modified user is current login user, we have to update UserSession
			if (StringEx.EqualOrdinal(userIdToBeModified, UserSession.CurrentLoginUser.Id, true))
			{
				UserSession.UpdateLoginUserInfo(updatedUser);
			}
		}

		#endregion

		#region Unlock Command

		RelayCommand _UnlockCommand;
		public RelayCommand UnlockCommand
		{
			get
			{
				return _UnlockCommand ?? (_UnlockCommand = new RelayCommand(() => { UnlockUser(); },
															() => { return CanUnlockUser(); }));
			}
		}

		/// <summary>
		/// Only a locked user can be unlocked; built-in users are not excluded here.
		/// </summary>
		private bool CanUnlockUser()
		{
			if (SelectedUser == null)
			{
				return false;
			}

			if (SelectedUser.Status != AccountStatus.Locked)
			{
				return false;
			}

			return true;
		}

		private void UnlockUser()
		{
			// The row's status is set locally instead of reloading the list, and its Status setter
			// raises the change for the view.
			UserRepo.UnlockUser(SelectedUser.Id);

			SelectedUser.Status = AccountStatus.Enabled;

			UserManagerView.ShowMessageBox(Resources.UnlockUserSuccessfully,
										   Resources.Confirm_Dialog_Title,
										   MessageBoxButton.OK,
										   MessageBoxImage.Information);
		}


		#endregion
		
		#region Reset Password Command

		RelayCommand _ResetPasswordCommand;
		public RelayCommand ResetPasswordCommand
		{
			get
			{
				return _ResetPasswordCommand ?? (_ResetPasswordCommand = new RelayCommand(() => { ResetPassword(); },
															() => { return CanResetPassword(); }));
			}
		}

		/// <summary>
		/// Any selected user qualifies, including built-in users and the logged-in user.
		/// </summary>
		private bool CanResetPassword()
		{
			if (SelectedUser == null)
			{
				return false;
			}

			return true;
		}

		private void ResetPassword()
		{
			var reset = UserManagerView.ShowMessageBox(Resources.WhetherResetCurrentUsersPassword,
													  Resources.Confirm_Dialog_Title,
													  MessageBoxButton.YesNo,
													  MessageBoxImage.Exclamation);
			if (!reset)
			{
				return;
			}

			// After confirmation the password is overwritten with UserConstants.DefaultPassword,
			// and a success message follows.
			UserRepo.ChangePassword(SelectedUser.Id, UserConstants.DefaultPassword);

			UserManagerView.ShowMessageBox(Resources.ResetPasswordSuccessfully,
										   Resources.Confirm_Dialog_Title,
										   MessageBoxButton.OK,
										   MessageBoxImage.Information);
		}

		#endregion
	}
}
