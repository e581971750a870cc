namespace SELRODEX.License.Admin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SELRODEX.License.Admin.Internal;
    using SELRODEX.License.Licensing;
    using SafeNet.Sentinel;

    /// <summary>
    /// Administrator of access restriction.
    /// </summary>
    /// <remarks>
    /// Created upon management by admin-console.
    /// </remarks>
    public class AccessRestrictionAdmin
    {
        /// <summary>
        /// Made and connected once in the constructor; every call below goes through this one
        /// session.
        /// </summary>
        private readonly SentinelAdminEngine _AdminEngine;
        private readonly SentinelLmsConfig _LmsCfg;

        #region Public Methods
        #region Constructors
        /// <summary>
        /// Create instance by license-management-server.
        /// </summary>
        /// <param name="lmsCfg">Configuration of server which is to be managed.</param>
        /// <exception cref="ArgumentException">Thrown when session on lmsCfg is invalid.</exception>
        public AccessRestrictionAdmin(SentinelLmsConfig lmsCfg)
        {
            // Host, vendor code, vendor id and port are checked before any connection is tried, so
            // a bad config fails with ArgumentException rather than a server error. A null lmsCfg
            // is not checked and fails on the first property read.
            if (string.IsNullOrEmpty(lmsCfg.HostName)) { throw new ArgumentException("argument lmsCfg.HostName is null or empty."); }
            if (string.IsNullOrEmpty(lmsCfg.VendorCode)) { throw new ArgumentException("argument lmsCfg.VendorCode is null or empty."); }
            if (lmsCfg.VendorId <= 0) { throw new ArgumentException("argument lmsCfg.VendorId <= 0."); }
            if (lmsCfg.Port <= 0) { throw new ArgumentException("argument lmsCfg.Port <= 0."); }

            this._LmsCfg = lmsCfg;
            this._AdminEngine = new SentinelAdminEngine(this._LmsCfg);

            // Connect runs inside the constructor, so a created instance always holds a session
            // that connected with StatusOk.
            AdminStatus status = this._AdminEngine.Connect();

            if (status != AdminStatus.StatusOk)
            {
                // A missing API library gets its own fatal error, shown to the user, with code
                // 11032; every other failed status goes through the shared converter.
                if (status == AdminStatus.NoApiDylib)
                {
                    var logMessage = new LicenseMessage(
                        LicenseMessageType.Error,
                        11032,
                        Properties.Resources.Hasp_No_Api_Dylib)
                    {
                        IsFatalError = true,
                        ShowMessageToUI = true
                    };
                    throw new LicenseException(logMessage)
                    {
                        DiagnoticsLog = "the dll (hasp_windows_87749.dll, hasp_windows_x64_87749.dll) is missing."
                    };
                }
                else { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
            }
        }
        #endregion

        #region Get restrictions
        /// <summary>
        /// Get all access restrictions.
        /// </summary>
        /// <returns>List of access restriction on target license management service.</returns>
        public List<AccessRestriction> GetAllRestrictions()
        {
            List<AccessRestriction> restrictions = new List<AccessRestriction>();

            // The engine returns the status and the list together; the list is only used when the
            // status is StatusOk.
            Tuple<AdminStatus, List<AccessRestriction>> r = this._AdminEngine.GetAllRestrictions();
            if (r.Item1 != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(r.Item1); }
            // The empty list made above is replaced by the engine's list, so a caller gets
            // whatever list the engine returned.
            restrictions = r.Item2;

            return restrictions;
        }
        #endregion

        #region Add restrictions
        /// <summary>
        /// Add restrictions to access restriction list.
        /// </summary>
        /// <param name="restrictions">List of access restriction to be added.</param>
        /// <exception cref="ExceptionAccessRestrictionAlreadyExists">Thrown if any of access restriction in list is already exists.</exception>
        /// <remarks>
        /// Throw exception without inserting any data if exception.
        /// </remarks>
        public void AddRestrictions(List<AccessRestriction> restrictions)
        {
            // The whole list goes to the engine in one call, and any status other than StatusOk
            // becomes a licence exception.
            AdminStatus status = this._AdminEngine.AddRestrictions(restrictions);
            if (status != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
        }
        #endregion

        #region Delete restrictions
        /// <summary>
        /// Delete one of the restriction entry.
        /// </summary>
        /// <param name="computerNameOrAddress">Target computer's info to be deleted.</param>
        /// <exception cref="ExceptionAccessRestrictionNotFound">Thrown if entry is not found in current access restriction list.</exception>
        public void DeleteRestriction(string computerNameOrAddress)
        {
            // The entry is picked by computer name or address only, not by its allow flag.
            AdminStatus status = this._AdminEngine.DeleteRestriction(computerNameOrAddress);
            if (status != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
        }

        /// <summary>
        /// Delete specified restriction set.
        /// </summary>
        /// <param name="restrictions">List of restriction to be deleted.</param>
        /// <exception cref="ExceptionAccessRestrictionNotFound">Thrown if entry is not found in current access restriction list. If specified list includes multiple invalid entries, they are packed into exception as ExceptionData of ExceptionAccessRestrictionNotFound object.</exception>
        /// <remarks>
        /// It throws exception when exception - no data is deleted in its transaction.
        /// </remarks>
        public void DeleteRestrictions(List<AccessRestriction> restrictions)
        {
            AdminStatus status = this._AdminEngine.DeleteRestrictions(restrictions);
            if (status != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
        }

        /// <summary>
        /// Delete all configured restrictions on target license server.
        /// </summary>
        /// <remarks>
        /// If endpoints are configured before setting up license server, it may not be able to obtain license. Use SetDefaultRestriction([isAllowed]) to specify default behavior.
        /// </remarks>
        public void DeleteAllRestrictions()
        {
            // This also removes the "all" rule, so the default behaviour needs to be set again
            // through SetDefaultRestriction.
            AdminStatus status = this._AdminEngine.DeleteAllRestrictions();
            if (status != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
        }
        #endregion

        #region Change restrictions' accessibility
        /// <summary>
        /// This license server does not allow communication with specified client.
        /// </summary>
        /// <param name="restrictions">Target computer information which is not allowed.</param>
        /// <exception cref="ExceptionAccessRestrictionNotFound">Thrown if any of target entry is not configured on server.</exception>
        public void Deny(List<AccessRestriction> restrictions)
        {
            // Every rule in the list is set to deny, whatever its own IsAllowed value says.
            AdminStatus status = this._AdminEngine.ChangeAccessibilities(restrictions, false);
            if (status != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
        }

        /// <summary>
        /// This license server allows communication with specified client.
        /// </summary>
        /// <param name="restrictions">Target computer information which is allowed.</param>
        /// <exception cref="ExceptionAccessRestrictionNotFound">Thrown if any of target entry is not configured on server.</exception>
        public void Allow(List<AccessRestriction> restrictions)
        {
            // Every rule in the list is set to allow, whatever its own IsAllowed value says.
            AdminStatus status = this._AdminEngine.ChangeAccessibilities(restrictions, true);
            if (status != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
        }

        /// <summary>
        /// Specifies default access rule when no specific rule is applied.
        /// </summary>
        /// <param name="isAllowed">True when unknown client is allowed.</param>
        public void SetDefaultRestriction(bool isAllowed)
        {
            // The default is stored as the rule for "all", changed through the same call used for
            // a single computer.
            AdminStatus status = this._AdminEngine.ChangeAccessibilities(new List<AccessRestriction>() { AccessRestriction.CreateAllRestriction(isAllowed) }, isAllowed);
            if (status != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
        }
        /// <summary>
        /// Gets default access rule when no specific rule is applied.
        /// </summary>
        /// <returns>True when unknown client is allowed.</returns>
        public bool GetDefaultRestriction()
        {
            Tuple<AdminStatus, List<AccessRestriction>> r = this._AdminEngine.GetAllRestrictions();
            if (r.Item1 != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(r.Item1); }

            // Rules for "all" are found by name, ignoring case.
            List<AccessRestriction> defaultRestriction = r.Item2.FindAll(delegate(AccessRestriction elem) { return elem.IsSameComputer("all"); });
            // With no "all" rule the default counts as allowed; with several, only the first one
            // found is used.
            return (!(defaultRestriction.Any()) || defaultRestriction[0].IsAllowed);
        }

        /// <summary>
        /// Edit existing restriction to new entry.
        /// </summary>
        /// <param name="oldComputerNameOrAddress">Existing entry.</param>
        /// <param name="newValue">New value.</param>
        /// <exception cref="ExceptionAccessRestrictionNotFound">Thrown if oldComputerNameOrAddress entry is not configured on server.</exception>
        /// <exception cref="ExceptionAccessRestrictionAlreadyExists">Thrown if newValue entry is already exists on server.</exception>
        /// <remarks>
        /// Restrictions are edited in transaction. Thus if error, new values aren't pushed.
        /// </remarks>
        public void EditRestriction(string oldComputerNameOrAddress, AccessRestriction newValue)
        {
            // The old entry is picked by name, while newValue carries both the new name and the
            // new allow flag.
            AdminStatus status = this._AdminEngine.EditRestriction(oldComputerNameOrAddress, newValue);
            if (status != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
        }
        #endregion

        /// <summary>
        /// Reset all access restrictions with specified restriction list.
        /// </summary>
        /// <param name="restrictions">New list of restrictions.</param>
        public void ResetRestrictionsTo(List<AccessRestriction> restrictions)
        {
            // The engine call replaces the whole server list with the given one.
            AdminStatus status = this._AdminEngine.ResetRestrictionsTo(restrictions);
            if (status != AdminStatus.StatusOk) { throw AdminStatus2LicenseExceptionConverter.ToException(status); }
        }

        /// <summary>
        /// Share license server settings data of current reservation.
        /// </summary>
        /// <returns>Data to be restored.</returns>
        internal string GetSettingsBackup() { return this._AdminEngine.GetSettingsBackup(); }

        /// <summary>
        /// Restore license server settings from previously created data.
        /// </summary>
        /// <param name="backupData"></param>
        internal void RestoreSettings(string backupData) { this._AdminEngine.RestoreSettings(backupData); }
        #endregion
    }
}
