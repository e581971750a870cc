/*
 * Searches protocol audit records, which are kept in one table per year. A range search walks each
 * calendar year from the start year to the end year, skips years whose table is missing, and runs
 * the shared SELECT with a WHERE clause built from the criteria. The results are appended in year
 * order, and each year is sorted by timestamp ascending, so the whole list runs oldest first. The
 * before-search reads one given year with only an end bound. The oldest year comes from the
 * trailing digits of the existing table names.
 */
namespace SELRODEX.Kaluza.Database.Repositories.AuditReport.Internal.DbAccessor
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.DbSchema.DbScripts;
    using SELRODEX.Kaluza.Database.Internal.Extensions;

    /// <summary>
    /// Protocol audit report search over the tables of one year each.
    /// </summary>
    internal class ProtocolAuditSearchDbAccessor
    {
        /// <summary>
        /// Fills {0} in the SELECT, the WHERE clauses and the ORDER BY, so every part names the
        /// same alias for the year table.
        /// </summary>
        private const string ProtocolAuditHistoryTableAlias = "PH";

        /// <summary>
        /// The same columns and aliases as the user management search, which AuditRecordForReport
        /// takes by name.
        /// </summary>
        private const string SelectSql2Args =
            @"SELECT    [{0}].[UserId]       AS UserId,
                        [{0}].[Operation]    AS OperationId,
                        [{0}].[UtcTimestamp] AS UtcTimestamp,
                        [{0}].[RecordData]   AS RecordData,
                        [{0}].[OldValue]     AS OldValue,
                        [{0}].[NewValue]     AS NewValue,
                        [US].[Username]      AS UserName,
                        [US].[FullName]      AS UserFullName
                FROM [{1}] AS [{0}]
                LEFT JOIN [User] AS [US] ON [{0}].[UserId] = [US].[Id] ";

        /// <summary>
        /// Goes last, after whatever WHERE clause the caller built.
        /// </summary>
        private const string SqlOderByUtcTimestampAsc1Arg = "\r\n ORDER BY [{0}].[UtcTimestamp] ASC;";

        private readonly AppDbContext _DbContext;

        public ProtocolAuditSearchDbAccessor(AppDbContext dbContext)
        {
            _DbContext = dbContext;
        }

        /// <summary>
        /// Searches the table of every year that the range touches, oldest first.
        /// </summary>
        public AuditReportSearchResult SearchProtocolAuditReport(ProtocolAuditReportSearchCriteria criteria)
        {
            var records = new List<AuditRecordForReport>();
            // Example: a range from November 2022 to February 2024 queries the 2022, 2023 and 2024
            // tables. A start year later than the end year queries none and returns an empty list.
            for (var year = criteria.UtcStartTime.Year; year <= criteria.UtcEndTime.Year; year++)
            {
                // Each command gets parameters of its own.
                records.AddRange(this.SearchTable(year, BuildWhereClauseAndParams(criteria)));
            }

            return new AuditReportSearchResult { Records = records };
        }

        /// <summary>
        /// Every record of one year's table up to the end time.
        /// </summary>
        public AuditReportSearchResult SearchProtocolAuditReportBefore(DateTime searchEndTimeInUtc, int yearToQuery)
        {
            // The bound is inclusive, and there is no start bound, so every earlier row of that
            // year's table is returned.
            var whereSql = string.Format("\r\n WHERE [{0}].[UtcTimestamp] <= @EndTime ", ProtocolAuditHistoryTableAlias);
            var sqlParams = new[] { new SQLiteParameter("@EndTime") { Value = searchEndTimeInUtc } };

            return new AuditReportSearchResult { Records = this.SearchTable(yearToQuery, Tuple.Create(whereSql, sqlParams)) };
        }

        /// <summary>
        /// The year of the oldest protocol audit table, or null when there is none.
        /// </summary>
        public int? GetMinYearOfProtocolAuditReports()
        {
            var tableNames = _DbContext.Database.SqlQuery<string>(
                ProtocolAuditHistoryTableDefinitions.GetSqlScriptsForSelectAllProtocolAuditHistoryTables()).ToList();
            // The year is taken from the last characters of each name, as many as YearFormatString
            // is long. int.Parse throws if those characters are not digits.
            var years = tableNames.Select(
                name => int.Parse(name.Substring(name.Length - ProtocolAuditHistoryTableDefinitions.YearFormatString.Length), CultureInfo.InvariantCulture));

            // Min throws on an empty sequence, so the Any check is what turns "no tables" into
            // null.
            return years.Any() ? years.Min() : (int?)null;
        }

        private List<AuditRecordForReport> SearchTable(int year, Tuple<string, SQLiteParameter[]> whereClauseAndParams)
        {
            // A year without records has no table.
            var tableName = ProtocolAuditHistoryTableDefinitions.GetTableName(year);
            // Querying a table that does not exist would fail, so a missing year simply
            // contributes no records.
            if (!_DbContext.Database.ExistsTable(tableName))
            {
                return new List<AuditRecordForReport>();
            }

            // The order is SELECT, then WHERE, then ORDER BY, so the clause in Item1 must begin
            // with its own WHERE.
            var finalSql = string.Format(SelectSql2Args, ProtocolAuditHistoryTableAlias, tableName)
                           + whereClauseAndParams.Item1
                           + string.Format(SqlOderByUtcTimestampAsc1Arg, ProtocolAuditHistoryTableAlias);

            return _DbContext.Database.SqlQuery<AuditRecordForReport>(finalSql, whereClauseAndParams.Item2).ToList();
        }

        /// <summary>
        /// Both time bounds are inclusive; user, operation and record text filter only when set,
        /// the record text matching anywhere in the record data.
        /// </summary>
        private static Tuple<string, SQLiteParameter[]> BuildWhereClauseAndParams(ProtocolAuditReportSearchCriteria criteria)
        {
            var whereSql = new StringBuilder();
            var sqlParams = new List<SQLiteParameter>();

            // The leading line break keeps WHERE apart from the LEFT JOIN text that ends the
            // SELECT.
            whereSql.AppendFormat(
                "\r\n WHERE [{0}].[UtcTimestamp] >= @StartTime AND [{0}].[UtcTimestamp] <= @EndTime ",
                ProtocolAuditHistoryTableAlias);
            sqlParams.Add(new SQLiteParameter("@StartTime") { Value = criteria.UtcStartTime });
            sqlParams.Add(new SQLiteParameter("@EndTime") { Value = criteria.UtcEndTime });

            // Null and empty both mean "any user".
            if (!string.IsNullOrEmpty(criteria.UserId))
            {
                whereSql.AppendFormat(" AND [{0}].[UserId] = @UserId ", ProtocolAuditHistoryTableAlias);
                sqlParams.Add(new SQLiteParameter("@UserId") { Value = criteria.UserId });
            }

            // Only null skips this filter. An operation id of 0 still filters.
            if (criteria.OperationId != null)
            {
                whereSql.AppendFormat(" AND [{0}].[Operation] = @OperationId ", ProtocolAuditHistoryTableAlias);
                sqlParams.Add(new SQLiteParameter("@OperationId") { Value = criteria.OperationId.Value });
            }

            if (!string.IsNullOrEmpty(criteria.Record))
            {
                whereSql.AppendFormat(" AND [{0}].[RecordData] LIKE @Record ", ProtocolAuditHistoryTableAlias);
                // The text is wrapped in wildcards, so "abc" is sent as "%abc%" and matches
                // anywhere in RecordData.
                sqlParams.Add(new SQLiteParameter("@Record") { Value = "%" + criteria.Record + "%" });
            }

            return Tuple.Create(whereSql.ToString(), sqlParams.ToArray());
        }
    }
}
