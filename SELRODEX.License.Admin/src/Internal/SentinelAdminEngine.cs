/*
 * Wraps the Sentinel admin API client to read and rewrite access restrictions, list and delete
 * sessions, and back up and restore settings. Each restriction change after the first read reads
 * the full list with GetAllRestrictions and edits it in memory. It then moves the 'all' entries to
 * the end, composes XML and sends it through the clear-then-add template, so the whole list is
 * replaced on each write. Reads go through AdminGet, which adds a vendor scope, and writes go
 * through AdminSet. A failed read stops the change and returns its status, while name clashes and
 * missing entries are thrown as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SELRODEX.License.Admin.Internal
{
    internal class SentinelAdminEngine
    {
        /// <summary>
        /// Built once in the constructor and shared by every get and set call.
        /// </summary>
        private SafeNet.Sentinel.AdminApi _AdminApiCore;
        /// <summary>
        /// Kept for the VendorId used in each query scope.
        /// </summary>
        private readonly SentinelLmsConfig _LmsCfg;

        public SentinelAdminEngine(SentinelLmsConfig lmsCfg)
        {
            this._LmsCfg = lmsCfg;
            // The int port is cast to ushort, so in the default unchecked context a value above
            // 65535 wraps; for example, 65536 becomes 0.
            this._AdminApiCore = new SafeNet.Sentinel.AdminApi(
                    new SafeNet.Sentinel.VendorCodeType(lmsCfg.VendorCode), lmsCfg.HostName, (ushort)lmsCfg.Port, lmsCfg.Password);
        }

        public SafeNet.Sentinel.AdminStatus Connect()
        {
            // Returns the API's connect status unchanged; none of the methods here calls or checks
            // it before the other calls.
            return this._AdminApiCore.connect();
        }

        /// <summary>
        /// Returns the read status together with the list. On a non-OK status the list is empty
        /// rather than null, so callers can iterate it either way.
        /// </summary>
        public Tuple<SafeNet.Sentinel.AdminStatus, List<AccessRestriction>> GetAllRestrictions()
        {
            var restrictions = new List<AccessRestriction>();
            string outPut = String.Empty;
            var status = AdminGet(ConfigGetXmlTemplate.GetAllRestrictionsNoArg, out outPut);
            if (status == SafeNet.Sentinel.AdminStatus.ADMIN_OK)
            {
                restrictions = XmlParse2Restrictions.Parse(outPut);
            }

            return Tuple.Create(status, restrictions);
        }

        public SafeNet.Sentinel.AdminStatus AddRestrictions(IEnumerable<SELRODEX.License.Admin.AccessRestriction> restrictions)
        {
            // An empty or null input returns OK without contacting the server.
            if (restrictions == null || !restrictions.Any())
            {
                return (SafeNet.Sentinel.AdminStatus)SafeNet.Sentinel.AdminStatus.ADMIN_OK;
            }

            var existingData = GetAllRestrictions();
            var status = existingData.Item1;
            if (status != SafeNet.Sentinel.AdminStatus.ADMIN_OK)
            {
                return status;
            }

            var existing = existingData.Item2;
            var duplicatedItem = new List<AccessRestriction>();
            foreach (var addItem in restrictions)
            {
                // Each new entry is compared only against the server's list; two entries for the
                // same computer inside restrictions itself are not compared with each other.
                if (existing.Any(existingItem => existingItem.IsSameComputer(addItem)))
                {
                    duplicatedItem.Add(addItem);
                }
            }

            if (duplicatedItem.Any())
            {
                var duplicatedNames = duplicatedItem.Select(dulpicated => dulpicated.ComputerNameOrAddress).ToList();
                // Any clash stops the whole call before anything is written, and the exception
                // carries every clashing name, not just the first.
                throw new ExceptionAccessRestrictionAlreadyExists(duplicatedNames);
            }

            var mixed = new List<AccessRestriction>(existing);
            mixed.AddRange(restrictions);
            // Example: existing [all deny, PC1 allow] plus new [PC2 allow] becomes [PC1 allow, PC2
            // allow, all deny] before composing.
            ArrangeAllRestrictionToTheEnd(mixed);

            string configMessage = XmlComposer.ComposeXmlFrom(mixed);
            return AdminSet(string.Format(
                ConfigSetXmlTemplate.ResetAndAddNewRestrictions1Arg, configMessage));
        }

        public SafeNet.Sentinel.AdminStatus DeleteRestriction(string computerNameOrAddress)
        {
            if (String.IsNullOrEmpty(computerNameOrAddress))
            {
                return (SafeNet.Sentinel.AdminStatus)SafeNet.Sentinel.AdminStatus.ADMIN_OK;
            }

            var existingData = GetAllRestrictions();
            var status = existingData.Item1;
            if (status != SafeNet.Sentinel.AdminStatus.ADMIN_OK)
            {
                return status;
            }

            var existing = existingData.Item2;
            // Find returns the first match only, so if the server list holds two entries for the
            // same computer, just one is removed per call.
            var exist = existing.Find(elem => elem.IsSameComputer(computerNameOrAddress));
            if (exist == null)
            {
                // A name that is not on the server counts as success, and nothing is written.
                return SafeNet.Sentinel.AdminStatus.ADMIN_OK;
            }

            existing.Remove(exist);

            var restrictionsToSave = existing;
            ArrangeAllRestrictionToTheEnd(restrictionsToSave);
            string configMessage = XmlComposer.ComposeXmlFrom(restrictionsToSave);
            return AdminSet(string.Format(
                ConfigSetXmlTemplate.ResetAndAddNewRestrictions1Arg, configMessage));
        }

        public SafeNet.Sentinel.AdminStatus DeleteRestrictions(List<AccessRestriction> restrictions)
        {
            if (restrictions == null || !restrictions.Any())
            {
                return (SafeNet.Sentinel.AdminStatus)SafeNet.Sentinel.AdminStatus.ADMIN_OK;
            }

            var existingData = GetAllRestrictions();
            var status = existingData.Item1;
            if (status != SafeNet.Sentinel.AdminStatus.ADMIN_OK)
            {
                return status;
            }

            var existing = existingData.Item2;
            var exists = new List<AccessRestriction>();
            foreach (var item in restrictions)
            {
                // FindAll collects every server entry that matches each requested item, so all
                // copies for a computer are removed. If two requested items match the same entry,
                // the second Remove finds nothing and changes nothing.
                var exist = existing.FindAll(elem => elem.IsSameComputer(item));
                if (exist.Any())
                {
                    exists.AddRange(exist);
                }
            }

            if (!exists.Any())
            {
                return SafeNet.Sentinel.AdminStatus.ADMIN_OK;
            }

            exists.ForEach(elem => existing.Remove(elem));

            var restrictionsToSave = existing;
            ArrangeAllRestrictionToTheEnd(restrictionsToSave);
            string configMessage = XmlComposer.ComposeXmlFrom(restrictionsToSave);
            return AdminSet(string.Format(
                ConfigSetXmlTemplate.ResetAndAddNewRestrictions1Arg, configMessage));
        }

        public SafeNet.Sentinel.AdminStatus EditRestriction(string oldComputerNameOrAddress, AccessRestriction modifiedRestriction)
        {
            // Unlike the delete methods, an empty old name throws not-found rather than returning
            // OK.
            if (string.IsNullOrEmpty(oldComputerNameOrAddress))
            {
                throw new ExceptionAccessRestrictionNotFound(oldComputerNameOrAddress);
            }

            var existingData = GetAllRestrictions();
            var status = existingData.Item1;
            if (status != SafeNet.Sentinel.AdminStatus.ADMIN_OK)
            {
                return status;
            }

            var existing = existingData.Item2;
            var exist = existing.FindIndex(elem => elem.IsSameComputer(oldComputerNameOrAddress));
            if (exist == -1)
            {
                throw new ExceptionAccessRestrictionNotFound(oldComputerNameOrAddress);
            }

            // Renaming to a computer already on the list throws. An edit that keeps the same
            // computer and changes other fields is allowed.
            if (!modifiedRestriction.IsSameComputer(oldComputerNameOrAddress) &&
                existing.Any(elem => elem.IsSameComputer(modifiedRestriction)))
            {
                throw new ExceptionAccessRestrictionAlreadyExists(modifiedRestriction.ComputerNameOrAddress);
            }

            // Replaces the entry in place at the found index, so it keeps its position apart from
            // the later move of 'all' entries.
            existing[exist] = modifiedRestriction;

            var restrictionsToSave = existing;
            ArrangeAllRestrictionToTheEnd(restrictionsToSave);
            string configMessage = XmlComposer.ComposeXmlFrom(restrictionsToSave);
            return AdminSet(string.Format(
                ConfigSetXmlTemplate.ResetAndAddNewRestrictions1Arg, configMessage));
        }

        public SafeNet.Sentinel.AdminStatus DeleteAllRestrictions()
        {
            // Sends the clear template directly, with no read first.
            return AdminSet(ConfigSetXmlTemplate.DeleteAllRestrictionsNoArg);
        }

        /// <summary>
        /// Reset restrictions to something. Used for system backup and restore
        /// </summary>
        public SafeNet.Sentinel.AdminStatus ResetRestrictionsTo(IEnumerable<AccessRestriction> restrictions)
        {
            // An empty or null set clears all restrictions instead of returning early, so the
            // server ends up matching an empty backup.
            if (restrictions == null || !restrictions.Any())
            {
                return DeleteAllRestrictions();
            }

            // Copies the input into a new list so that the reordering does not touch the caller's
            // collection. The server's current list is neither read nor merged.
            var toSave = restrictions.ToList();
            ArrangeAllRestrictionToTheEnd(toSave);
            string configMessage = XmlComposer.ComposeXmlFrom(toSave);
            return AdminSet(string.Format(
                ConfigSetXmlTemplate.ResetAndAddNewRestrictions1Arg, configMessage));
        }

        public SafeNet.Sentinel.AdminStatus ChangeAccessibilities(List<AccessRestriction> targets, bool isToAllow)
        {
            if (targets == null || !targets.Any())
            {
                return (SafeNet.Sentinel.AdminStatus)SafeNet.Sentinel.AdminStatus.ADMIN_OK;
            }

            var existingData = GetAllRestrictions();
            var status = existingData.Item1;
            if (status != SafeNet.Sentinel.AdminStatus.ADMIN_OK)
            {
                return status;
            }

            var existing = existingData.Item2;
            var existedRestrictions = new List<AccessRestriction>();
            var notExistTargets = new List<AccessRestriction>();
            foreach (var targetItem in targets)
            {
                var exist = existing.FindAll(elem => elem.IsSameComputer(targetItem));
                if (exist.Any())
                {
                    existedRestrictions.AddRange(exist);
                    continue;
                }

                // A target with no entry yet is added as a new restriction with only its name and
                // the requested flag set.
                notExistTargets.Add(new AccessRestriction()
                {
                    ComputerNameOrAddress = targetItem.ComputerNameOrAddress,
                    IsAllowed = isToAllow
                });
            }

            // These are the same objects held in existing, so the flag change reaches the list
            // that is written back below.
            existedRestrictions.ForEach(elem => elem.IsAllowed = isToAllow);

            var mixed = new List<AccessRestriction>(existing);
            mixed.AddRange(notExistTargets);
            ArrangeAllRestrictionToTheEnd(mixed);

            string configMessage = XmlComposer.ComposeXmlFrom(mixed);
            return AdminSet(string.Format(
                ConfigSetXmlTemplate.ResetAndAddNewRestrictions1Arg, configMessage));
        }

        /// <summary>
        /// Follows the same pattern as GetAllRestrictions: a failed read returns an empty list with
        /// its status.
        /// </summary>
        public System.Tuple<SafeNet.Sentinel.AdminStatus, List<WorkstationSession>> GetCurrentSessions()
        {
            var sessions = new List<WorkstationSession>();
            string outPut = String.Empty;
            var status = AdminGet(ConfigGetXmlTemplate.GetAllSessionsNoArg, out outPut);
            if (status == SafeNet.Sentinel.AdminStatus.ADMIN_OK)
            {
                sessions = XmlParse2Sessions.Parse(outPut);
            }

            return System.Tuple.Create(status, sessions);
        }

        public SafeNet.Sentinel.AdminStatus DeleteSession(IEnumerable<WorkstationSession> sessions)
        {
            if (sessions == null || !sessions.Any())
            {
                return (SafeNet.Sentinel.AdminStatus)SafeNet.Sentinel.AdminStatus.ADMIN_OK;
            }

            // Every session goes into one delete request, and no session list is read first.
            string configMessage = XmlComposer.ComposeXmlFrom(sessions);
            return AdminSet(string.Format(
                ConfigSetXmlTemplate.DeleteSessionWith1Arg, configMessage));
        }

        /// <summary>
        /// Arrange restriction to the end of the list
        /// Per Sentinel's spec: all the white list has to come before 'all' and all the black list has to come after 'all'
        /// </summary>
        private static void ArrangeAllRestrictionToTheEnd(List<AccessRestriction> restrictions)
        {
            var allRestrictions = restrictions.FindAll(elem => elem.IsSameComputer("all"));
            if (!allRestrictions.Any())
            {
                return;
            }

            // All 'all' entries are removed, then at most one deny-all followed by at most one
            // allow-all is appended, and further 'all' entries are dropped. Example: [all allow,
            // PC1 deny, all deny, all deny] becomes [PC1 deny, all deny, all allow].
            allRestrictions.ForEach(item => restrictions.Remove(item));
            var blackAll = allRestrictions.FindAll(elem => !elem.IsAllowed);
            if (blackAll.Any())
            {
                restrictions.Add(blackAll[0]);
            }

            var whiteAll = allRestrictions.FindAll(elem => elem.IsAllowed);
            if (whiteAll.Any())
            {
                restrictions.Add(whiteAll[0]);
            }
        }

        #region Backup and Restore

        internal string GetSettingsBackup()
        {
            string outPut = String.Empty;
            // The read status is discarded, and the reply text is returned as received.
            AdminGet(ConfigGetXmlTemplate.AllSettings, out outPut);
            return outPut;
        }

        internal void RestoreSettings(string backupData)
        {
            string config = string.Empty;
            // Turns the backup reply into a settable config document; for null backup data, config
            // stays empty.
            GenerateConfigFromOutput(backupData, ref config);
            //at first, reset all settings to defaul
            AdminSet(ConfigSetXmlTemplate.DeleteAllSettings);
            //then, configuration from the output
            var status = AdminSet(config);
            // Only the restore call's status is checked and turned into an exception; the status
            // of the clearing call is discarded.
            if (status != SafeNet.Sentinel.AdminStatus.ADMIN_OK)
            {
                throw AdminStatus2LicenseExceptionConverter.ToException(status);
            }
        }

        private static void GenerateConfigFromOutput(string backupData, ref string config)
        {
            if (backupData != null)
            {
                Regex regex = new Regex(
                "<admin_status>");
                // Splitting on the admin_status tag keeps only the text before it, dropping that
                // element and anything after it.
                string[] substrings = regex.Split(backupData);
                // Every closing config tag gains a writeconfig element in front of it. Example:
                // '<config><a/></config><admin_status>x</admin_status>' becomes
                // '<config><a/><writeconfig /></config>'.
                config = substrings[0].Replace("</config>", "<writeconfig /></config>");
            }
        }

        #endregion Backup and Restore

        private  SafeNet.Sentinel.AdminStatus AdminGet(string format, out string target)
        {
            // Each query is limited to the configured vendor id through the scope template.
            var scope = string.Format(ScopeXmlTemplate.ScopeWithVendorId, _LmsCfg.VendorId);
            var status = SafeNet.Sentinel.AdminStatus.ADMIN_OK;
            target = string.Empty;
            // target is set to empty before the call and then filled by reference.
            status = this._AdminApiCore.adminGet(scope, format, ref target);
            return status;
        }

        private SafeNet.Sentinel.AdminStatus AdminSet(string config)
        {
            string output = string.Empty;
            // The API's output text is discarded; callers only see the status.
            var status = this._AdminApiCore.adminSet(config, ref output);
            return status;
        }
    }
}
