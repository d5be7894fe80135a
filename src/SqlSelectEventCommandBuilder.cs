/*
 * Generates the SQL Server text and bound parameters for reading events, their occurrences, their
 * change logs and pairs of overlapping events. Each public static entry point creates a fresh
 * builder and writes an outer statement around one or two event subqueries produced by
 * BuildCommandText. BuildCommand then copies the accumulated text and parameter list into a
 * provider command. BuildCommandText adds joins, filters through BuildCriteria, and sorting and
 * paging. Every filter passes through AddAndOrWhereClause, whose flag makes the first filter write
 * WHERE and later ones AND. Parameter names carry a prefix so that two event subqueries in one
 * command get distinct names.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using FendaVia.Em2s.Data.Sql;
using System.Linq;
using System.Text;
using System.Globalization;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a SQL select events command builder.
    /// </summary>
    internal sealed class SqlSelectEventCommandBuilder
    {
        /// <summary>
        /// The text and parameter list start empty, and addWhereClause starts true so that the
        /// first criterion written opens the WHERE clause. The flag is never reset, so each builder
        /// serves a single command, and every entry point creates its own.
        /// </summary>
        private SqlSelectEventCommandBuilder(DbProviderFactory provider)
        {
            ValidationHelper.IsNotNull(provider, "provider");

            this.provider = provider;
            this.commandBuilder = new SqlCommandBuilder(provider);
            this.parameters = new List<DbParameter>();
            addWhereClause = true;
        }

        /// <summary>
        /// Builds a command for selecting events.
        /// </summary>
        /// <param name="provider">The database provider factory.</param>
        /// <param name="query">The event query.</param>
        /// <param name="configurationVersionId">The configuration version id.</param>
        /// <returns>A select events command.</returns>
        public static DbCommand BuildSelectEvents(DbProviderFactory provider, EventQuery query, int configurationVersionId)
        {
            ValidationHelper.IsNotNull(provider, "provider");
            ValidationHelper.IsNotNull(query, "query");
            ValidationHelper.IsValidId(configurationVersionId, "configurationVersionId");

            var builder = new SqlSelectEventCommandBuilder(provider);

            // The whole command is the plain event subquery with no parameter prefix. Passing
            // false for selectOccurrences lets it write ORDER BY and the user comments count.
            builder.BuildCommandText(query, false, query.IncludeOccurrencesCount, configurationVersionId, string.Empty);

            return builder.BuildCommand();
        }

        /// <summary>
        /// Builds a command for selecting overlapped events.
        /// </summary>
        /// <param name="provider">The database provider factory.</param>
        /// <param name="query">The event query.</param>
        /// <param name="configurationVersionId">The configuration version id.</param>
        /// <returns>A select events command.</returns>
        public static DbCommand BuildSelectOverlappedEvents(DbProviderFactory provider, OverlappedEventQuery query, int configurationVersionId)
        {
            ValidationHelper.IsNotNull(provider, "provider");
            ValidationHelper.IsNotNull(query, "query");
            ValidationHelper.IsValidId(configurationVersionId, "configurationVersionId");

            var builder = new SqlSelectEventCommandBuilder(provider);

            // The statement nests four levels. The innermost level cross-joins the two event
            // subqueries and picks the earliest and latest start and end of each pair. The level
            // above it computes Coefficient from those times, and the outer level filters on it.
            // The two outer levels repeat the flattened column list from
            // BuildSelectOverlappedEventsFirstLevel, which ends with a comma so that Coefficient
            // completes it.
            builder.commandBuilder.Write("SELECT ");
            BuildSelectOverlappedEventsFirstLevel(builder, query, "Events");
            BuildSelectOverlappedEventsFirstLevel(builder, query.OverlappedEvents, "OverlappedEvents");
            builder.commandBuilder.Write("Coefficient");
            builder.commandBuilder.WriteLine();
            builder.commandBuilder.WriteLine("FROM (");
            builder.commandBuilder.Indent();

            builder.commandBuilder.Write("SELECT ");
            BuildSelectOverlappedEventsFirstLevel(builder, query, "Events");
            BuildSelectOverlappedEventsFirstLevel(builder, query.OverlappedEvents, "OverlappedEvents");
            // Coefficient is the shared time divided by the combined span, both in seconds. For
            // example, events 10:00–10:30 and 10:10–10:40 share 10:10–10:30 (1200 s) out of
            // 10:00–10:40 (2400 s), which gives 0.5. A zero combined span yields 0 instead of a
            // division by zero.
            builder.commandBuilder.Write("CASE WHEN CAST(DATEDIFF(ss, MinStartTime, MaxEndTime) AS float) = 0 THEN 0 ELSE (CAST(DATEDIFF(ss, MaxStartTime, MinEndTime) AS float)) / (CAST(DATEDIFF(ss, MinStartTime, MaxEndTime) AS float)) END AS Coefficient");
            builder.commandBuilder.WriteLine();
            builder.commandBuilder.WriteLine("FROM (");
            builder.commandBuilder.Indent();

            builder.commandBuilder.Write("SELECT ");
            BuildSelectOverlappedEventsSecondLevel(builder, query, "Events");
            BuildSelectOverlappedEventsSecondLevel(builder, query.OverlappedEvents, "OverlappedEvents");
            // For the Year period, every time is shifted by whole years so that its own event's
            // start lands in 2000, and each event keeps its duration. Both events are then
            // compared as if they happened in the same year. An event from 2008-12-20 to
            // 2009-01-05 becomes 2000-12-20 to 2001-01-05.
            if (query.SamePeriod == OverlappedEventQueryPeriod.Year)
            {
                // For example started in 2008 ended in 2009
                builder.commandBuilder.Write("CASE WHEN DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].StartTime) < DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].StartTime) THEN DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].StartTime) ELSE DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].StartTime) END AS [MinStartTime],");
                builder.commandBuilder.Write("CASE WHEN DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].StartTime) > DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].StartTime) THEN DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].StartTime) ELSE DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].StartTime) END AS [MaxStartTime],");
                builder.commandBuilder.Write("CASE WHEN DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].EndTime) < DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].EndTime) THEN DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].EndTime) ELSE DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].EndTime) END AS [MinEndTime],");
                builder.commandBuilder.Write("CASE WHEN DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].EndTime) > DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].EndTime) THEN DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].EndTime) ELSE DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].EndTime) END AS [MaxEndTime]");
            }
            else
            {
                // Otherwise the pair is compared on its real timestamps.
                builder.commandBuilder.Write("CASE WHEN [Events].StartTime < [OverlappedEvents].StartTime THEN [Events].StartTime ELSE [OverlappedEvents].StartTime END AS [MinStartTime],");
                builder.commandBuilder.Write("CASE WHEN [Events].StartTime > [OverlappedEvents].StartTime THEN [Events].StartTime ELSE [OverlappedEvents].StartTime END AS [MaxStartTime],");
                builder.commandBuilder.Write("CASE WHEN [Events].EndTime < [OverlappedEvents].EndTime THEN [Events].EndTime ELSE [OverlappedEvents].EndTime END AS [MinEndTime],");
                builder.commandBuilder.Write("CASE WHEN [Events].EndTime > [OverlappedEvents].EndTime THEN [Events].EndTime ELSE [OverlappedEvents].EndTime END AS [MaxEndTime]");
            }
            builder.commandBuilder.WriteLine();
            builder.commandBuilder.WriteLine("FROM (");
            builder.commandBuilder.Indent();
            // Each subquery gets its own prefix, so its configurationVersionId and other
            // parameters become distinct names, such as eventsconfigurationVersionId and
            // overlappedEventsconfigurationVersionId.
            builder.BuildCommandText(query, false, query.IncludeOccurrencesCount, configurationVersionId, "events");
            builder.commandBuilder.Unindent();
            builder.commandBuilder.WriteLine(") AS [Events], (");
            builder.commandBuilder.Indent();
            builder.BuildCommandText(query.OverlappedEvents, false, query.OverlappedEvents.IncludeOccurrencesCount, configurationVersionId, "overlappedEvents");
            builder.commandBuilder.Unindent();
            builder.commandBuilder.WriteLine(") AS [OverlappedEvents]");
            // Pairs of an event with itself are dropped. The following conditions keep only pairs
            // whose intervals intersect, and touching endpoints count as an overlap.
            builder.commandBuilder.WriteLine("WHERE [Events].Id <> [OverlappedEvents].Id");
            builder.commandBuilder.Indent();
            if (query.SamePeriod == OverlappedEventQueryPeriod.Year)
            {
                // For example started in 2008 ended in 2009
                builder.commandBuilder.WriteLine("AND DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].StartTime) <= DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].EndTime) ");
                builder.commandBuilder.WriteLine("AND DATEADD(year, (2000 - YEAR([Events].StartTime)), [Events].EndTime) >= DATEADD(year, (2000 - YEAR([OverlappedEvents].StartTime)), [OverlappedEvents].StartTime) ");
            }
            else
            {
                builder.commandBuilder.WriteLine("AND [Events].StartTime <= [OverlappedEvents].EndTime ");
                builder.commandBuilder.WriteLine("AND [Events].EndTime >= [OverlappedEvents].StartTime");
            }
            builder.commandBuilder.Unindent();
            builder.commandBuilder.Unindent();
            builder.commandBuilder.WriteLine(") AS T");
            builder.commandBuilder.Unindent();
            builder.commandBuilder.WriteLine(") AS Overlaps");
            // Only pairs with at least the requested overlap coefficient are returned. That value
            // is bound once, without a prefix.
            builder.commandBuilder.WriteLine("WHERE [Overlaps].Coefficient >= @coefficient");
            builder.AddParameter("coefficient", string.Empty, query.OverlapCoefficient, DbType.Double);

            return builder.BuildCommand();
        }

        /// <summary>
        /// Builds a command for selecting event occurrences.
        /// </summary>
        /// <param name="provider">The database provider factory.</param>
        /// <param name="query">The event query.</param>
        /// <param name="configurationVersionId">The configuration version id.</param>
        /// <returns>A select event occurrences command.</returns>
        public static DbCommand BuildSelectEventOccurrences(DbProviderFactory provider, EventQuery query, int configurationVersionId)
        {
            ValidationHelper.IsNotNull(provider, "provider");
            ValidationHelper.IsNotNull(query, "query");
            ValidationHelper.IsValidId(configurationVersionId, "configurationVersionId");

            var builder = new SqlSelectEventCommandBuilder(provider);

            // Selects the occurrences of every event that the event query matches, using that
            // query as derived table T. Ordering by EventId and then StartTime keeps each event's
            // occurrences together and in time order.
            builder.commandBuilder.WriteLine("SELECT [EventOccurrence].[Id], [EventOccurrence].[StartTime], [EventOccurrence].[EndTime], [EventOccurrence].[Quantification], [EventOccurrence].[Source], [EventOccurrence].[SourceDetail], [EventOccurrence].[EventId], [EventOccurrence].[IsClosed], [EventOccurrence].[Severity]");
            builder.commandBuilder.WriteLine("FROM");
            builder.commandBuilder.WriteLine("(");
            // Because selectOccurrences is true, the subquery skips the user comments count and
            // writes ORDER BY only when paging needs it. SQL Server rejects ORDER BY in a derived
            // table unless TOP or OFFSET is present.
            builder.BuildCommandText(query, true, query.IncludeOccurrencesCount, configurationVersionId, string.Empty);
            builder.commandBuilder.Write(") AS [T]");
            builder.commandBuilder.Write(" INNER JOIN [EventOccurrence] ON ([T].[Id] = [EventOccurrence].[EventId])");
            builder.commandBuilder.WriteLine();
            builder.commandBuilder.WriteLine("ORDER BY [EventOccurrence].[EventId] ASC, [EventOccurrence].[StartTime] ASC");

            return builder.BuildCommand();
        }

        /// <summary>
        /// Builds a command for selecting event change logs.
        /// </summary>
        /// <param name="provider">The database provider factory.</param>
        /// <param name="query">The event query.</param>
        /// <param name="configurationVersionId">The configuration version id.</param>
        /// <returns>A select event change logs command.</returns>
        public static DbCommand BuildSelectEventChangeLog(DbProviderFactory provider, EventQuery query, int configurationVersionId)
        {
            ValidationHelper.IsNotNull(provider, "provider");
            ValidationHelper.IsNotNull(query, "query");
            // ChangeLogCriteria must be set, because its Types are read below.
            ValidationHelper.IsNotNull(query.ChangeLogCriteria, null);
            ValidationHelper.IsValidId(configurationVersionId, null);

            var builder = new SqlSelectEventCommandBuilder(provider);

            builder.commandBuilder.WriteLine("SELECT [EventChangeLog].[Id], [EventChangeLog].[DateTime], [EventChangeLog].[Type], [EventChangeLog].[Source], [EventChangeLog].[OldValue], [EventChangeLog].[NewValue], [EventChangeLog].[EventId], [EventChangeLog].[Comment], [EventChangeLog].[UserName]");
            builder.commandBuilder.WriteLine("FROM");
            builder.commandBuilder.WriteLine("(");
            // The occurrences count is switched off because the join uses only [T].[Id].
            builder.BuildCommandText(query, true, false, configurationVersionId, string.Empty);
            builder.commandBuilder.Write(") AS [T]");
            builder.commandBuilder.Write(" INNER JOIN [EventChangeLog] ON ([T].[Id] = [EventChangeLog].[EventId])");
            builder.commandBuilder.WriteLine();

            // With no types listed, every change log entry of the matched events is returned.
            // Otherwise, a Type filter is added with byte parameters.
            if (query.ChangeLogCriteria.Types.Any())
            {
                builder.AddCriteria("EventChangeLog", "Type", string.Empty, query.ChangeLogCriteria.Types, DbType.Byte);
            }


            builder.commandBuilder.WriteLine("ORDER BY [EventChangeLog].[EventId] ASC, [EventChangeLog].[DateTime] ASC");

            return builder.BuildCommand();
        }

        /// <summary>
        /// Writes the flattened column names, such as [EventsId], that
        /// BuildSelectOverlappedEventsSecondLevel produces, each followed by a comma. The optional
        /// count columns are written under the same flags as in the second level, so every name
        /// referenced here exists one level down.
        /// </summary>
        private static void BuildSelectOverlappedEventsFirstLevel(SqlSelectEventCommandBuilder builder, EventQueryBase query, string tableAlias)
        {
            builder.commandBuilder.Write("[{0}Id], [{0}DefinitionId], [{0}EntityId], [{0}DetectedTime], [{0}StartTime], [{0}EndTime], [{0}Severity], ", tableAlias);
            builder.commandBuilder.Write("[{0}Quantification], [{0}StatusId], [{0}LastStatusChangeReason], [{0}LastStatusChangeDateTime], ", tableAlias);

            if (query.IncludeOccurrencesCount)
            {
                builder.commandBuilder.Write("[{0}OccurrencesCount], ", tableAlias);
            }

            if (query.IncludeUserCommentsCount)
            {
                builder.commandBuilder.Write("[{0}UserCommentsCount], ", tableAlias);
            }
        }

        /// <summary>
        /// Renames each column of the aliased event subquery to the alias followed by the column
        /// name, so the two cross-joined sides can be told apart in the levels above. The count
        /// columns appear only under the same query flags that make BuildCommandText produce them.
        /// </summary>
        private static void BuildSelectOverlappedEventsSecondLevel(SqlSelectEventCommandBuilder builder, EventQueryBase query, string tableAlias)
        {
            builder.commandBuilder.Write("[{0}].[Id] AS [{0}Id], [{0}].[DefinitionId] AS [{0}DefinitionId], [{0}].[EntityId] AS [{0}EntityId], [{0}].[DetectedTime] AS [{0}DetectedTime], [{0}].[StartTime] AS [{0}StartTime], [{0}].[EndTime] AS [{0}EndTime], [{0}].[Severity] AS [{0}Severity], ", tableAlias);
            builder.commandBuilder.Write("[{0}].[Quantification] AS [{0}Quantification], [{0}].[StatusId] AS [{0}StatusId], [{0}].[LastStatusChangeReason] AS [{0}LastStatusChangeReason], [{0}].[LastStatusChangeDateTime] AS [{0}LastStatusChangeDateTime], ", tableAlias);

            if (query.IncludeOccurrencesCount)
            {
                builder.commandBuilder.Write("[{0}].[OccurrencesCount] AS [{0}OccurrencesCount], ", tableAlias);
            }

            if (query.IncludeUserCommentsCount)
            {
                builder.commandBuilder.Write("[{0}].[UserCommentsCount] AS [{0}UserCommentsCount], ", tableAlias);
            }
        }

        /// <summary>
        /// Turns a sort criterion into an ORDER BY term. LastOccurrenceStartTime sorts on the
        /// [LastOccurrence] table that BuildCommandText joins for that case, and DefinitionName is
        /// replaced by StartTime. Any other value is written as an [Event] column named after the
        /// enum member, so StartTime with Ascending gives "[Event].[StartTime] ASC". Any order
        /// other than Ascending gives DESC.
        /// </summary>
        private static string GetSqlSortCriteria(EventQuerySortCriteria criteria, SortOrder order)
        {
            StringBuilder builder = new StringBuilder();

            if (criteria == EventQuerySortCriteria.LastOccurrenceStartTime)
            {
                builder.Append("[LastOccurrence].[StartTime]");
            }
            else
            {
                if (criteria == EventQuerySortCriteria.DefinitionName)
                {
                    criteria = EventQuerySortCriteria.StartTime;
                }

                builder.AppendFormat("[Event].[{0}]", Convert.ToString(criteria, CultureInfo.InvariantCulture));
            }

            if (order == SortOrder.Ascending)
            {
                builder.Append(" ASC");
            }
            else
            {
                builder.Append(" DESC");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Writes one complete event SELECT into the shared text and adds its parameters. The query
        /// supplies filters and sorting, and the paging fields are used only when it is an
        /// EventQuery. selectOccurrences marks the result as a derived table, where ORDER BY is
        /// limited to paging. includeOccurrencesCount adds the count column, and parameterPrefix
        /// goes in front of every parameter name that this call adds.
        /// </summary>
        private void BuildCommandText(EventQueryBase query, bool selectOccurrences, bool includeOccurrencesCount, int configurationVersionId, string parameterPrefix)
        {
            commandBuilder.Write("SELECT ");

            EventQuery queryEvent = query as EventQuery;

            // Without an offset, a result limit becomes TOP n, with n written into the text. With
            // an offset, the limit becomes FETCH NEXT further below instead.
            if (queryEvent != null &&
                queryEvent.StartResults == 0)
            {
                if (queryEvent.MaxResults.HasValue)
                {
                    commandBuilder.Write("TOP {0} ", queryEvent.MaxResults.Value);
                }
            }

            // DefinitionId and EntityId come from the joined EventDataGenerator row, not from
            // Event.
            commandBuilder.Write("[Event].[Id], [EventDataGenerator].[DefinitionId], [EventDataGenerator].[EntityId], [Event].[DetectedTime], [Event].[StartTime], [Event].[EndTime], [Event].[Severity], ");
            commandBuilder.Write("[Event].[Quantification], [Event].[StatusId], [Event].[LastStatusChangeReason], [Event].[LastStatusChangeDateTime]");

            if (includeOccurrencesCount)
            {
                commandBuilder.Write(", (SELECT COUNT(1) FROM [EventOccurrence] WHERE [EventOccurrence].[EventId] = [Event].[Id]) AS [OccurrencesCount]");
            }

            if (selectOccurrences == false &&
                query.IncludeUserCommentsCount)
            {
                // Counts change log rows from the user source that carry a non-empty comment, with
                // the source written as its integer value. This column is left out when
                // selectOccurrences is true.
                commandBuilder.Write(StringHelper.FormatInvariantCulture(", (SELECT COUNT(1) FROM [EventChangeLog] WHERE [EventChangeLog].[Source] = {0} AND [EventChangeLog].[EventId] = [Event].[Id] AND [EventChangeLog].[Comment] IS NOT NULL AND [EventChangeLog].[Comment] != '') AS [UserCommentsCount]", Convert.ToInt32(EventSource.User, CultureInfo.InvariantCulture)));
            }

            commandBuilder.WriteLine();
            commandBuilder.WriteLine("FROM [Event] INNER JOIN [EventDataGenerator] ON ([Event].[DataGeneratorId] = [EventDataGenerator].[Id])");
            // Keeps only events whose entity is valid in the requested configuration version. The
            // entity's start version must be at or before it, and its end version must be open or
            // at or after it. For version 5, an entity spanning versions 3 to 5 passes, but one
            // spanning 6 to null does not.
            commandBuilder.Write("INNER JOIN [Object] AS [Entity] ON ([EventDataGenerator].[EntityId] = [Entity].[Id] AND [Entity].[StartConfigurationVersionId] <= @{0}configurationVersionId AND ([Entity].[EndConfigurationVersionId] IS NULL OR @{0}configurationVersionId <= [Entity].[EndConfigurationVersionId]))", parameterPrefix);
            commandBuilder.WriteLine();

            // A single parameter serves both references in the join text.
            AddParameter("configurationVersionId", parameterPrefix, configurationVersionId, DbType.Int32);

            // This join provides the [LastOccurrence].[StartTime] column that GetSqlSortCriteria
            // writes for this criterion. As an inner join, it also drops events that have no
            // occurrence.
            if (query.SortCriteria == EventQuerySortCriteria.LastOccurrenceStartTime)
            {
                commandBuilder.WriteLine("INNER JOIN (SELECT [EventId], MAX([StartTime]) AS [StartTime] FROM [EventOccurrence] GROUP BY [EventId]) AS [LastOccurrence] ON ([Event].[Id] = [LastOccurrence].[EventId])");
            }

            BuildCriteria(query, parameterPrefix);

            if (queryEvent != null)
            {
                // ORDER BY is written for a top-level event list and whenever TOP or OFFSET is
                // used. OFFSET requires ORDER BY in SQL Server, and TOP without an order would
                // pick arbitrary rows.
                if ((selectOccurrences == false && !(query is OverlappedEventQuery)) ||
                    queryEvent.StartResults > 0 ||
                    queryEvent.MaxResults.HasValue)
                {
                    commandBuilder.Write("ORDER BY ");
                    commandBuilder.Write(GetSqlSortCriteria(query.SortCriteria, query.SortOrder));
                    commandBuilder.WriteLine();
                }

                // Skipping rows uses OFFSET and FETCH with bound values. With StartResults 20 and
                // MaxResults 10, the result is rows 21 to 30 in sort order, and OFFSET alone
                // returns every remaining row.
                if (queryEvent.StartResults > 0)
                {
                    commandBuilder.Write("OFFSET @{0}startResults ROWS", parameterPrefix);
                    commandBuilder.WriteLine();
                    AddParameter("startResults", parameterPrefix, queryEvent.StartResults, DbType.Int32);

                    if (queryEvent.MaxResults.HasValue)
                    {
                        commandBuilder.Write("FETCH NEXT @{0}maxResults ROWS ONLY", parameterPrefix);
                        commandBuilder.WriteLine();
                        AddParameter("maxResults", parameterPrefix, queryEvent.MaxResults.Value, DbType.Int32);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the command from the provider and attaches every parameter collected across all
        /// text-building calls, in the order they were added.
        /// </summary>
        private DbCommand BuildCommand()
        {
            DbCommand command = this.provider.CreateCommand();
            command.CommandText = this.commandBuilder.ToString();

            foreach (DbParameter parameter in this.parameters)
            {
                command.Parameters.Add(parameter);
            }

            return command;
        }

        /// <summary>
        /// Appends each filter that the query sets, joined by AND after a leading WHERE. A list
        /// filter is used only when the list has at least one entry, so AddCriteria and
        /// AddConcatenatedCriteria never receive an empty list from here.
        /// </summary>
        private void BuildCriteria(EventQueryBase query, string parameterPrefix)
        {
            if (query.Definitions.Count > 0)
            {
                AddCriteria("EventDataGenerator", "DefinitionId", parameterPrefix, query.Definitions.Select(definition => definition.Id).ToArray(), DbType.Guid);
            }

            if (query.Entities.Count > 0)
            {
                // When several entity or event ids are given, they are written into the text as
                // literals, so long id lists add no parameters.
                AddConcatenatedCriteria("EventDataGenerator", "EntityId", parameterPrefix, query.Entities.Select(entity => entity.Id).ToArray(), DbType.Guid);
            }

            if (query.Status.Count > 0)
            {
                AddCriteria("Event", "StatusId", parameterPrefix, query.Status.Select(status => status.Id).ToArray(), DbType.Byte);
            }

            if (query.Severities.Count > 0)
            {
                // Severities are converted to byte to match the byte parameter type.
                AddCriteria("Event", "Severity", parameterPrefix, query.Severities.Select(severity => Convert.ToByte(severity, CultureInfo.InvariantCulture)).ToArray(), DbType.Byte);
            }

            if (query.Ids.Count > 0)
            {
                AddConcatenatedCriteria("Event", "Id", parameterPrefix, query.Ids, DbType.Int32);
            }

            // An event qualifies when it ends at or after startTime; together with the endTime
            // filter below, this keeps events that overlap the requested window. With
            // IncludeOpenedEvents, events with an unclosed occurrence that started by startTime
            // also qualify. The outer parentheses keep that OR from mixing with the surrounding
            // ANDs.
            if (query.StartTime.HasValue)
            {
                AddAndOrWhereClause();

                if (query.IncludeOpenedEvents)
                {
                    commandBuilder.Write("(");
                }

                commandBuilder.Write("(@{0}startTime <= [EndTime])", parameterPrefix);

                if (query.IncludeOpenedEvents)
                {
                    commandBuilder.Write(" OR ");
                    commandBuilder.Write("(");
                    commandBuilder.Write("[Event].[Id] IN (");
                    commandBuilder.Write("SELECT [Event].[Id] FROM [EventOccurrence] AS [OpenedOccurrence] WHERE [OpenedOccurrence].[EventId] = [Event].[Id] AND [OpenedOccurrence].[IsClosed] = 0 AND [OpenedOccurrence].[StartTime] <= @{0}startTime)", parameterPrefix);
                    commandBuilder.Write(")");
                }

                if (query.IncludeOpenedEvents)
                {
                    commandBuilder.Write(")");
                }

                commandBuilder.WriteLine();
                // Both references to startTime share this single parameter.
                AddParameter("startTime", parameterPrefix, query.StartTime.Value, DbType.DateTime2);
            }

            if (query.EndTime.HasValue)
            {
                AddCriteria("Event", "StartTime", "<=", query.EndTime.Value, "endTime", parameterPrefix, DbType.DateTime2);
            }

            // Either bound of the detected time range can be given on its own.
            if (query.DetectedTime != null)
            {
                if (query.DetectedTime.Start.HasValue)
                {
                    AddCriteria("Event", "DetectedTime", ">=", query.DetectedTime.Start.Value, "detectedStartTime", parameterPrefix, DbType.DateTime2);
                }

                if (query.DetectedTime.End.HasValue)
                {
                    AddCriteria("Event", "DetectedTime", "<=", query.DetectedTime.End.Value, "detectedEndTime", parameterPrefix, DbType.DateTime2);
                }
            }
        }

        /// <summary>
        /// Writes WHERE the first time it runs on this builder and AND every time after that, so
        /// criteria can be added in any order without tracking which one comes first.
        /// </summary>
        private void AddAndOrWhereClause()
        {
            if (addWhereClause == true)
            {
                commandBuilder.Write("WHERE ");
                addWhereClause = false;
            }
            else
            {
                commandBuilder.Write("AND ");
            }
        }

        /// <summary>
        /// A single value becomes an equality test. Several values become an IN list of bound
        /// parameters, each named from the column with its index 0, 1 and so on appended. Two
        /// values therefore add two placeholders and two parameters.
        /// </summary>
        private void AddCriteria<T>(string table, string column, string parameterPrefix, IList<T> values, DbType parameterType)
        {
            if (values.Count == 1)
            {
                AddCriteria(table, column, "=", values[0], parameterPrefix, parameterType);
                return;
            }

            AddAndOrWhereClause();

            commandBuilder.Write("([{0}].[{1}] IN (", table, column);

            BuildParameter(StringHelper.ToLowerFirstLetter(column) + "0", parameterPrefix, values[0], parameterType);

            for (int index = 1; index < values.Count; ++index)
            {
                commandBuilder.Write(", ");
                BuildParameter(StringHelper.ToLowerFirstLetter(column) + index.ToString(), parameterPrefix, values[index], parameterType);
            }
            commandBuilder.WriteLine("))");
        }

        /// <summary>
        /// Works like the generic AddCriteria, except that several values are written into the text
        /// using the format for their type: Int32 bare and Guid in quotes. A single value is still
        /// bound as a parameter. Any other type has no format, so the dictionary lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private void AddConcatenatedCriteria<T>(string table, string column, string parameterPrefix, IList<T> values, DbType parameterType)
        {
            if (values.Count == 1)
            {
                AddCriteria(table, column, "=", values[0], parameterPrefix, parameterType);
                return;
            }

            var parameterFormat = parameterFormats[parameterType];
            AddAndOrWhereClause();

            commandBuilder.Write("([{0}].[{1}] IN (", table, column);

            commandBuilder.Write(parameterFormat, values[0]);

            for (int index = 1; index < values.Count; ++index)
            {
                commandBuilder.Write(", ");
                commandBuilder.Write(parameterFormat, values[index]);
            }
            commandBuilder.WriteLine("))");
        }

        /// <summary>
        /// Uses the column-derived name as the parameter name. Callers that need other names, such
        /// as the two DetectedTime bounds, call the overload below.
        /// </summary>
        private void AddCriteria(string table, string column, string @operator, object value, string parameterPrefix, DbType parameterType)
        {
            AddCriteria(table, column, @operator, value, StringHelper.ToLowerFirstLetter(column), parameterPrefix, parameterType);
        }

        private void AddCriteria(string table, string column, string @operator, object value, string parameterName, string parameterPrefix, DbType parameterType)
        {
            AddAndOrWhereClause();

            commandBuilder.Write("([{0}].[{1}] ", table, column);
            commandBuilder.Write(@operator);

            if (value != null)
            {
                commandBuilder.Write(" ");
                BuildParameter(parameterName, parameterPrefix, value, parameterType);
            }

            commandBuilder.WriteLine(")");
        }

        /// <summary>
        /// Writes the placeholder as @ followed by the prefix and name, and registers the parameter
        /// under the same prefix and name, so the text and the parameter list match.
        /// </summary>
        private void BuildParameter(string name, string parameterPrefix, object value, DbType type)
        {
            commandBuilder.Write("@");
            commandBuilder.Write(parameterPrefix);
            commandBuilder.Write(name);

            AddParameter(name, parameterPrefix, value, type);
        }

        /// <summary>
        /// Parameter names are the prefix plus the name, without @. A DateTime value is sent as
        /// DateTime2, which avoids the coarser precision of the SQL Server datetime type.
        /// </summary>
        private void AddParameter(string name, string parameterPrefix, object value, DbType type)
        {
            DbParameter parameter = provider.CreateParameter();
            parameter.ParameterName = parameterPrefix + name;
            parameter.Value = value;

            if (value is DateTime)
            {
                parameter.DbType = DbType.DateTime2;
            }

            parameters.Add(parameter);
        }

        /// <summary>
        /// Literal formats used by AddConcatenatedCriteria. Only Int32 and Guid have entries.
        /// </summary>
        private static readonly IDictionary<DbType, string> parameterFormats = new Dictionary<DbType, string>()
        {
            { DbType.Int32, "{0}" },
            { DbType.Guid, "'{0}'" }
        };

        /// <summary>
        /// Collects the command text across all writes and is shared by the nested subqueries of
        /// one command.
        /// </summary>
        private readonly SqlCommandBuilder commandBuilder;
        /// <summary>
        /// Holds every parameter added while writing; BuildCommand later copies them to the
        /// command.
        /// </summary>
        private readonly IList<DbParameter> parameters;
        private readonly DbProviderFactory provider;
        /// <summary>
        /// Stays true until the first criterion writes WHERE.
        /// </summary>
        private bool addWhereClause;
    }
}
