/*
 * Manages license sessions on one configured license manager through a SentinelAdminEngine. The
 * constructor validates the configuration and connects once, and both methods then reuse that
 * engine. Any status other than OK is turned into an exception by
 * AdminStatus2LicenseExceptionConverter, so callers see results or exceptions, never raw statuses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SafeNet.Sentinel;
using SELRODEX.License.Admin.Internal;
using SELRODEX.License;
namespace SELRODEX.License.Admin
{
    public class WorkstationSessionAdmin
    {
        readonly SentinelAdminEngine _Engine;
        #region constructors
        /// <summary>
        /// Requires a non-empty HostName and VendorCode and a VendorId and Port above zero.
        /// Otherwise it throws ArgumentException before connecting. A failed Connect also throws,
        /// so no instance exists without a successful connect.
        /// </summary>
        public WorkstationSessionAdmin(SentinelLmsConfig lmsCfg)
        {
            if(string.IsNullOrEmpty(lmsCfg.HostName)
                || string.IsNullOrEmpty(lmsCfg.VendorCode)
                || lmsCfg.VendorId <= 0
                || lmsCfg.Port <= 0
                )
            {
                throw new ArgumentException("argument lmsCfg is not valid.");
            }
            _Engine = new SentinelAdminEngine(lmsCfg);
            SafeNet.Sentinel.AdminStatus status = _Engine.Connect();
            if (status != AdminStatus.OK)
            {
                throw Internal.AdminStatus2LicenseExceptionConverter.ToException(status);
            }
        }
        #endregion
        #region API
        /// <summary>
        /// Get login sessions
        /// </summary>
        public List<WorkstationSession> GetCurrentSessions()
        {
            List<WorkstationSession> results = new List<WorkstationSession>();
            // The engine returns a status paired with a list, and the list is used only when the
            // status is OK.
            Tuple<AdminStatus, List<WorkstationSession>> fromEngine = _Engine.GetCurrentSessions();
            if (fromEngine.Item1 == AdminStatus.OK)
            {
                results = fromEngine.Item2;
            }
            else
            {
                throw Internal.AdminStatus2LicenseExceptionConverter.ToException(fromEngine.Item1);
            }
            return results;
        }

        /// <summary>
        /// Disconnect user sessions from server
        /// </summary>
        public void DeleteSessons(List<WorkstationSession> sessions)
        {
            // The whole list goes to the engine in one call and yields one status, so a failure
            // throws once for the batch.
            AdminStatus status = _Engine.DeleteSession(sessions);
            if (status != AdminStatus.OK)
            {
                throw Internal.AdminStatus2LicenseExceptionConverter.ToException(status);
            }
        }
        #endregion
    }
}
