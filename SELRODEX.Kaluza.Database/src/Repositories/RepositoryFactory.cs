/*
 * Chooses the concrete Kaluza A or Kaluza C implementation for each repository interface from
 * ApplicationMode.CurrentMode, which is read anew on every call. Analysis mode yields the
 * ForKaluzaA classes and Clinical mode the ForKaluzaC classes; any other mode throws
 * NotSupportedException naming that mode. A returned repository keeps the context it was built
 * with, so a later mode change affects only repositories created afterwards. The user repository
 * is given the shared DbContextInstance context, while the audit history repositories use
 * parameterless constructors that each create a new context.
 */
namespace SELRODEX.Kaluza.Database.Repositories
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Repositories.AccountPolicy;
    using SELRODEX.Kaluza.Database.Repositories.AccountPolicy.Internal;
    using SELRODEX.Kaluza.Database.Repositories.AuditReport;
    using SELRODEX.Kaluza.Database.Repositories.AuditReport.Internal;
    using SELRODEX.Kaluza.Database.Repositories.AuditTrail;
    using SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal;
    using SELRODEX.Kaluza.Database.Repositories.UserConfigs;
    using SELRODEX.Kaluza.Database.Repositories.UserConfigs.Internal;
    using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
    using SELRODEX.Kaluza.Database.Repositories.UserMgnt.Internal;

    /// <summary>
    /// Repository Resovler - used to create the apropriate repository depending on the mode
    /// </summary>
    public static class RepositoryFactory
    {
        /// <summary>
        /// Creates the user repository.
        /// </summary>
        /// <returns>
        /// A user repository instance.
        /// </returns>
        public static IUserRepository CreateUserRepository()
        {
            switch (ApplicationMode.CurrentMode)
            {
                case KaluzaModes.Analysis:
                    // Unlike the other factory methods, this one passes the shared
                    // DbContextInstance.DbContextForKaluzaA, so every user repository created in
                    // Analysis mode works on that single context.
                    return new UserRepositoryForKaluzaA(DbContextInstance.DbContextForKaluzaA);
                case KaluzaModes.Clinical:
                    // This is the Clinical counterpart, and it shares
                    // DbContextInstance.DbContextForKaluzaC in the same way.
                    return new UserRepositoryForKaluzaC(DbContextInstance.DbContextForKaluzaC);
                default:
                    {
                        // Reached for any mode other than Analysis or Clinical; the message embeds
                        // the current mode value, so a mode X gives "Does not support the mode
                        // 'X'.".
                        throw new NotSupportedException(string.Format("Does not support the mode '{0}'.", ApplicationMode.CurrentMode));
                    }
            }
        }

        /// <summary>
        /// Creates the account policy repository.
        /// </summary>
        /// <returns>
        /// A account policy repository instance.
        /// </returns>
        public static IAccountPolicyRepository CreateAccountPolicyRepository()
        {
            switch (ApplicationMode.CurrentMode)
            {
                case KaluzaModes.Analysis:
                    // Parameterless constructor: the context this repository uses is chosen inside
                    // that class, not passed in here.
                    return new AccountPolicyRepositoryForKaluzaA();
                case KaluzaModes.Clinical:
                    return new AccountPolicyRepositoryForKaluzaC();
                default:
                    {
                        throw new NotSupportedException(string.Format("Does not support the mode '{0}'.", ApplicationMode.CurrentMode));
                    }
            }
        }

        /// <summary>
        /// Creates the user configuration repository.
        /// </summary>
        /// <returns>
        /// A user configuration repository instance.
        /// </returns>
        public static IUserConfigRepository CreateUserConfigRepository()
        {
            switch (ApplicationMode.CurrentMode)
            {
                case KaluzaModes.Analysis:
                    return new UserConfigRepositoryForKaluzaA();
                case KaluzaModes.Clinical:
                    return new UserConfigRepositoryForKaluzaC();
                default:
                    {
                        throw new NotSupportedException(string.Format("Does not support the mode '{0}'.", ApplicationMode.CurrentMode));
                    }
            }
        }

        /// <summary>
        /// Creates the user management audit history repository.
        /// </summary>
        /// <returns>
        /// User management audit history repository instance.
        /// </returns>
        public static IUserManagementAuditHistoryRepository CreateUserManagementAuditHistoryRepository()
        {
            switch (ApplicationMode.CurrentMode)
            {
                case KaluzaModes.Analysis:
                    // The parameterless constructor builds a new AppDbContextForKaluzaA, so each
                    // call returns a repository with its own context. Its writes are still
                    // serialized with every other audit write through the static
                    // DbSyncLock.Locker.
                    return new UserManagementAuditHistoryRepositoryForKaluzaA();
                case KaluzaModes.Clinical:
                    return new UserManagementAuditHistoryRepositoryForKaluzaC();
                default:
                    {
                        throw new NotSupportedException(string.Format("Does not support the mode '{0}'.", ApplicationMode.CurrentMode));
                    }
            }
        }

        /// <summary>
        /// Creates the protocol audit history repository.
        /// </summary>
        /// <returns>
        /// protocol audit history repository instance.
        /// </returns>
        public static IProtocolAuditHistoryRepository CreateProtocolAuditHistoryRepository()
        {
            switch (ApplicationMode.CurrentMode)
            {
                case KaluzaModes.Analysis:
                    // Same pattern for protocol audit history, with a new AppDbContextForKaluzaA
                    // on each call. Its AddRecord prepends the timestamp-dependent table script to
                    // every insert.
                    return new ProtocolAuditHistoryRepositoryForKaluzaA();
                case KaluzaModes.Clinical:
                    return new ProtocolAuditHistoryRepositoryForKaluzaC();
                default:
                    {
                        throw new NotSupportedException(string.Format("Does not support the mode '{0}'.", ApplicationMode.CurrentMode));
                    }
            }
        }

        /// <summary>
        /// Creates the audit trail report repository.
        /// </summary>
        /// <returns>
        /// A audit trail repository instance.
        /// </returns>
        public static IAuditTrailReportRepository CreateAuditTrailReportRepository()
        {
            switch (ApplicationMode.CurrentMode)
            {
                case KaluzaModes.Analysis:
                    return new AuditTrailReportRepositoryForKaluzaA();
                case KaluzaModes.Clinical:
                    return new AuditTrailReportRepositoryForKaluzaC();
                default:
                    {
                        // This is the same fallback as in the other methods, so an unsupported
                        // mode fails when the repository is requested, before any database access.
                        throw new NotSupportedException(string.Format("Does not support the mode '{0}'.", ApplicationMode.CurrentMode));
                    }
            }
        }
    }
}
