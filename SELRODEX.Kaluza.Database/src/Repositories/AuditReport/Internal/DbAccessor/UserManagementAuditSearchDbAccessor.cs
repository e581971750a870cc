namespace SELRODEX.Kaluza.Database.Repositories.AuditReport.Internal.DbAccessor
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.SQLite;
    using System.Linq;
    using System.Text;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.DbSchema.DbScripts;
    using SELRODEX.Kaluza.Database.Repositories.AuditTrail;

    /// <summary>
    /// User Management Trail report search Database accessor
    /// </summary>
    internal class UserManagementAuditSearchDbAccessor
    {
        /// <summary>
        /// The user management audit history table alias 
        /// </summary>
        private const string UserMgtAuditHistoryTableAlias = "UH";

        /// <summary>
        /// The SQL oder by utc timestamp ORDER BY [{0}].[UtcTimestamp] ASC 
        /// </summary>
        private const string SqlOderByUtcTimestampAsc1Arg = "\r\n ORDER BY [{0}].[UtcTimestamp] ASC ";

        /// <summary>
        /// The _ db context
        /// </summary>
        private readonly AppDbContext _DbContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementAuditSearchDbAccessor" /> class.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        public UserManagementAuditSearchDbAccessor(AppDbContext dbContext)
        {
            _DbContext = dbContext;
        }

       
        /// <summary>
        /// Searches the user management trail report internal.
        /// </summary>
        /// <param name="whereClauseAndParams">The where clause and parameters.</param>
        /// <param name="queryCounter">The query counter.</param>
        /// <param name="maxCount">The maximum count.</param>
        /// <returns>
        /// Audit Report Search Result
        /// </returns>
        private AuditReportSearchResult SearchUserManagementTrailReportInternal(
            Tuple<string, SQLiteParameter[]> whereClauseAndParams, 
            int queryCounter = 0, 
            long maxCount = 0)
        {
            // The select names each column with an alias matching a property of
            // AuditRecordForReport, because SqlQuery maps result columns to properties by name;
            // renaming an alias leaves that property at its default. The LEFT JOIN keeps audit
            // rows whose user no longer exists in the User table, with UserName and UserFullName
            // null.
            var selectSql = string.Format(
                @"SELECT    [{0}].[UserId]       AS UserId,
                                            [{0}].[Operation]    AS OperationId,
                                            [{0}].[UtcTimestamp] AS UtcTimestamp,
                                            [{0}].[RecordData]   AS RecordData, 
                                            [{0}].[OldValue]     AS OldValue, 
                                            [{0}].[NewValue]     AS NewValue, 
                                            [US].[Username]      AS UserName,
                                            [US].[FullName]      AS UserFullName 
                                    FROM {1} AS [{0}]
                                    LEFT JOIN [User] AS [US] ON [{0}].[UserId] = [US].[Id] ",
                 UserMgtAuditHistoryTableAlias,
                 "UserManagementAuditHistory");

            var orderBySql = string.Format(SqlOderByUtcTimestampAsc1Arg, UserMgtAuditHistoryTableAlias);

            // The WHERE clause must sit between the FROM/JOIN and the ORDER BY, and LIMIT/OFFSET
            // may only follow the ORDER BY, so this concatenation order is fixed.
            var finalSql = selectSql + whereClauseAndParams.Item1 + orderBySql;


            // Paging applies only when both values are positive; the defaults of zero return every
            // matching row in one list.
            if (maxCount > 0 && queryCounter > 0)
            {
                // The page counter is 1-based, so page 1 has offset 0; with maxCount 1000 and
                // queryCounter 3 the offset is 2000 and rows 2001 to 3000 are returned.
                var smtOffset = (queryCounter - 1) * maxCount;

                // The ORDER BY text ends in a space, so LIMIT can be appended directly. Both
                // numbers are integers formatted by this method, and only the WHERE values are
                // bound as parameters.
                finalSql += string.Format("LIMIT {0} OFFSET {1}", maxCount, smtOffset);
            }

            finalSql = finalSql + ";";

            // These parameter names must match the @ placeholders in the WHERE text built
            // alongside them.
            var sqlArgs = whereClauseAndParams.Item2;

            var auditRecords =

                _DbContext.Database.SqlQuery<AuditRecordForReport>(finalSql, sqlArgs).ToList();

            return new AuditReportSearchResult { Records = auditRecords };
        }

        /// <summary>
        /// Builds the where clause and parameters.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <returns>
        /// Audit Report Search Result
        /// </returns>
        private static Tuple<string, SQLiteParameter[]> BuildWhereClauseAndParams(
            UserManagementAuditReportSearchCriteria criteria)
        {
            // The time range is always filtered and both bounds are inclusive. The user and
            // operation filters are added only when they are set.
            var whereSql = new StringBuilder();

            var sqlParams = new List<SQLiteParameter>();

            whereSql.Append("\r\n WHERE ");

            whereSql.AppendFormat(
                " [{0}].[UtcTimestamp] >= @StartTime AND [{0}].[UtcTimestamp] <= @EndTime ", 
                UserMgtAuditHistoryTableAlias);

            sqlParams.Add(new SQLiteParameter("@StartTime") { Value = criteria.UtcStartTime });

            sqlParams.Add(new SQLiteParameter("@EndTime") { Value = criteria.UtcEndTime });

            // A null or empty user id means any user, so no user filter is added.
            if (!string.IsNullOrEmpty(criteria.UserId))
            {
                whereSql.AppendFormat(" AND [{0}].[UserId] = @UserId ", UserMgtAuditHistoryTableAlias);

                sqlParams.Add(new SQLiteParameter("@UserId") { Value = criteria.UserId });
            }

            // A null operation id means any operation; when it is set, its int value is bound.
            if (criteria.OperationId != null)
            {
                whereSql.AppendFormat(" AND [{0}].[Operation] = @OperationId ", UserMgtAuditHistoryTableAlias);

                sqlParams.Add(
                    new SQLiteParameter("@OperationId") { Value = criteria.OperationId.Value });
            }

            return Tuple.Create(whereSql.ToString(), sqlParams.ToArray());
        }

        /// <summary>
        /// Builds the where clause and parameters.
        /// </summary>
        /// <param name="searchEndTimeInUtc">The search end time UTC.</param>
        /// <returns>
        /// Build Result
        /// </returns>
        private static Tuple<string, SQLiteParameter[]> BuildWhereClauseAndParams(DateTime searchEndTimeInUtc)
        {
            // This overload filters only on an inclusive upper bound, so it matches every record
            // at or before the given time.
            var whereSql = new StringBuilder();

            var sqlParams = new List<SQLiteParameter>();

            whereSql.Append("\r\n WHERE ");

            whereSql.AppendFormat(" [{0}].[UtcTimestamp] <= @EndTime ", UserMgtAuditHistoryTableAlias);

            sqlParams.Add(new SQLiteParameter("@EndTime") { Value = searchEndTimeInUtc });

            return Tuple.Create(whereSql.ToString(), sqlParams.ToArray());
        }

        /// <summary>
        /// Searches the user management trail report.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <returns>
        /// Search result
        /// </returns>
        public AuditReportSearchResult SearchUserManagementTrailReport(UserManagementAuditReportSearchCriteria criteria)
        {
            // No paging arguments are passed, so all matching records come back at once. The
            // criteria constructor limits the range to one year.
            var whereClauseAndParams = BuildWhereClauseAndParams(criteria);

            return this.SearchUserManagementTrailReportInternal(whereClauseAndParams);
        }

        /// <summary>
        /// Searches the user management audit report before.
        /// </summary>
        /// <param name="searchEndTimeInUtc">The search end time UTC.</param>
        /// <param name="queryCounter1Based">The query counter1 based.</param>
        /// <param name="maxCount">The maximum count.</param>
        /// <returns>
        /// Audit Report Search Result
        /// </returns>
        public AuditReportSearchResult SearchUserManagementAuditReportBefore(
            DateTime searchEndTimeInUtc, 
            int queryCounter1Based, 
            long maxCount = 1000000)
        {
            // The default page size of 1000000 applies when the caller gives none. A
            // queryCounter1Based of zero or less turns paging off and returns everything up to the
            // end time.
            var whereClauseAndParams = BuildWhereClauseAndParams(searchEndTimeInUtc);

            var searchResult = this.SearchUserManagementTrailReportInternal(
                whereClauseAndParams, 
                queryCounter1Based, 
                maxCount);

            return searchResult;
        }


        
    }
}
