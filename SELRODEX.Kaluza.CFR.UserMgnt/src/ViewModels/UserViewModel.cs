/*
 * Wraps one User entity as a bindable row. The constructor copies its fields, converts UTC times
 * to local time and uses a shared default image as bytes when the user has no avatar. Each setter
 * returns early when the new value matches and otherwise raises a change notification. Id and
 * IsBuiltin are set only by the constructor.
 */
using SELRODEX.Kaluza.CFR.UserMgnt.Constants;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using System;
using System.Linq;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.MicroMvvm;
using System.Drawing;

namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels
{
	public class UserViewModel : ObservableObject
	{
		string _Username;
		string _FullName;
		Role _Role;
		DateTime? _CreationTimeInLocal;
		DateTime? _LastLoginTimeInLocal;

		AccountStatus _Status;
		byte[] _Avatar;

	
		/// <summary>
		/// Loaded once for the type and shared by every row without an avatar, each of which
		/// converts it to its own byte array.
		/// </summary>
		public static readonly Image DefaultAvatar = Properties.Resources.UserDefaultPhoto;

		/// <summary>
		/// Leaves every field at its default, so Role, Id and the times stay null.
		/// </summary>
		public UserViewModel()
		{
			
		}

		/// <summary>
		/// Needs a non-null user whose Roles holds at least one entry, since First throws on an
		/// empty sequence.
		/// </summary>
		public UserViewModel(User user)
		{
			if (user.Avatar != null)
			{
				_Avatar = user.Avatar;
			}
			else
			{
				// Load default avatar
				_Avatar = ByteArrayImageConverter.ToByteArray(DefaultAvatar);
			}

			_Username = user.Username;
			_FullName = user.FullName;
			// User only contains one role
			_Role = user.Roles.First();
			// A null UTC time stays null; otherwise ToLocalTime converts it to the machine's time
			// zone.
			_CreationTimeInLocal = user.CreationTimeInUtc == null ? null : (DateTime?)user.CreationTimeInUtc.Value.ToLocalTime();
			_LastLoginTimeInLocal = user.LastLoginTimeInUtc == null ? null : (DateTime?)user.LastLoginTimeInUtc.Value.ToLocalTime();
			_Status = user.Status;

			Id = user.Id;
			IsBuiltin = user.IsBuiltin;
		}

		public string Id { get; private set; }

		public bool IsBuiltin { get; private set; }

		public byte[] Avatar
		{
			get { return _Avatar; }
			set
			{
				// References are compared, so a new array with the same bytes still replaces the
				// value and raises a change.
				var newValueReferenceEqualsCurrentValue = ReferenceEquals(_Avatar, value);
				if (newValueReferenceEqualsCurrentValue)
				{
					return;
				}
				_Avatar = value;

				RaisePropertyChanged(nameof(Avatar));
			}
		}

		public string Username
		{
			get { return _Username; }
			set
			{
				if (StringEx.EqualOrdinal(_Username, value, true))
				{
					return;
				}
				_Username = value;
				RaisePropertyChanged(nameof(Username));
			}
		}

		public string FullName
		{
			get { return _FullName; }
			set
			{
				if (StringEx.EqualOrdinal(_FullName, value, true))
				{
					return;
				}
				_FullName = value;

				RaisePropertyChanged(nameof(FullName));
			}
		}

		
		public Role Role
		{
			get { return _Role; }
			set
			{
				// A role with the same Id causes no notification; while _Role is still null, any
				// assignment notifies.
				if (_Role != null && StringEx.EqualOrdinal(_Role.Id, value.Id, true))
				{
					return;
				}
				_Role = value;

				RaisePropertyChanged(nameof(Role));
			}
		}

		public DateTime? CreationTimeInLocal
		{
			get { return _CreationTimeInLocal; }
			set
			{
				// Nullable comparison treats two nulls as equal, so setting null over null raises
				// nothing.
				if (_CreationTimeInLocal != value)
				{
					_CreationTimeInLocal = value;
					RaisePropertyChanged(nameof(CreationTimeInLocal));
				}
			}
		}

		public DateTime? LastLoginTimeInLocal
		{
			get { return _LastLoginTimeInLocal; }
			set
			{
				if (_LastLoginTimeInLocal != value)
				{
					_LastLoginTimeInLocal = value;
					RaisePropertyChanged(nameof(LastLoginTimeInLocal));
				}
			}
		}

		public AccountStatus Status
		{
			get { return _Status; }
			set
			{
				if (_Status != value)
				{
					_Status = value;
					RaisePropertyChanged(nameof(Status));
				}
			}
		}


	}
}
