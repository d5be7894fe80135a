namespace FendaVia.Em2s.Events {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Microsoft.Data.SqlClient;
    using Microsoft.Extensions.Configuration;
    using Microsoft.EntityFrameworkCore;
    using FendaVia.Em2s.Data;
    using FendaVia.Em2s.Data.Sql;
    using FendaVia.Em2s.Execution;
    using FendaVia.Em2s.TimeSeries;

    /// <summary>
    /// Provides an event repository implementation that saves events in a SQL database.
    /// </summary>
    /// <remarks>
    /// <para>This repository utilizes connection resiliency and retry logic capabilities defined in the connection strings.
    /// See <see href="https://docs.microsoft.com/en-us/ef/ef6/fundamentals/connection-resiliency/retry-logic">Connection Resiliency and Retry Logic</see>
    /// for more details.</para>
    /// <para>See <see cref="EventDatabaseContext.OnModelCreating"/> to get the connection resiliency default configuration.</para>
    /// </remarks>
    public sealed class SqlEventRepository : IEventRepository, IDisposable {
        private const String ConnectionStringName = "SqlEventRepository";

        /// <summary>
        /// This field is static, so the version check runs once per process, not once per instance.
        /// </summary>
        private static Boolean databaseVersionChecked;

        private readonly Object dataGeneratorConfigurationsLock;
        private readonly IExecutionApplication application;
        private readonly DbProviderFactory provider = SqlClientFactory.Instance;

        private IList<EventDataGeneratorRow> dataGeneratorConfigurations;
        private DbConnection connection;
        private DbTransaction currentTransaction;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlEventRepository"/> class.
        /// </summary>
        /// <param name="application">The application that will use this event repository.</param>
        public SqlEventRepository(IExecutionApplication application) {
            ValidationHelper.IsNotNull(application, nameof(application));

            var connectionString = SqlConfiguration.GetConnectionStringWithDefaultFallback(application.GetService<IConfiguration>(), ConnectionStringName);

            if (connectionString is null) {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.NoConnectionString, ConnectionStringName, nameof(SqlEventRepository)));
            }

            // The flag is set only after the check returns. If the check throws, the next instance
            // will run it again.
            if (!databaseVersionChecked) {
                // Checking if the database needs to be updated is costly in time (it takes about 2sec for each check),
                // it should be done once. All the following instances created after the check will not perform the check
                // and will have to rely upon the database being up-to-date. Checking at the start of the Em2s application should be enough
                Em2sSqlDatabase.CheckRequiredDatabaseVersion(this.provider, connectionString, this);
                databaseVersionChecked = true;
            }

            this.application = application;
            this.dataGeneratorConfigurationsLock = new Object();

            // Do NOT use a using on these or the contained reader (or underlying connection) will be closed.
            this.connection = this.provider.CreateConnection();

            this.connection.ConnectionString = connectionString;
            // The connection stays open for the lifetime of this instance and is closed only by
            // Dispose.
            this.connection.Open();
        }

        /// <summary>
        /// Finds stored events that match a given query.
        /// </summary>
        /// <param name="query">The criteria to query events.</param>
        /// <returns>An array of retrieved events.</returns>
        public IEventPersistenceInfo[] Find(EventQuery query) {
            ValidationHelper.IsNotNull(query, nameof(query));
            this.CheckObjectState();

            var events = this.FindInternal(query).ToArray();

            return events;
        }

        public IReadOnlyList<IOverlappedEventsPersistenceInfo> FindOverlaps(OverlappedEventQuery query) {
            ValidationHelper.IsNotNull(query, nameof(query));
            this.CheckObjectState();

            var results = new List<OverlappedEventsPersistenceInfo>();

            // Results are scoped to the current simulation configuration version.
            using (var command = SqlSelectEventCommandBuilder.BuildSelectOverlappedEvents(this.provider, query, this.application.ExecutionManager.EntityStore.Simulation.VersionId)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;

                using (var reader = command.ExecuteReader()) {
                    OverlappedEventsPersistenceInfo overlaps = null;
                    Int32 offset = 0;

                    // The first row is read on its own to start the first group. If the result is
                    // empty, overlaps stays null, the loop is skipped and an empty array is
                    // returned.
                    if (reader.Read()) {
                        var events = new EventPersistenceInfo(reader, query, 0);
                        // The overlapped event's columns start right after the base event's
                        // columns. This offset is computed once from the first row and reused for
                        // every later row, so it assumes every row has the same column layout.
                        offset = events.Offset; // Store the offset of the overlapping events

                        var overlappedEvent = new EventPersistenceInfo(reader, query.OverlappedEvents, offset);
                        // The overlap coefficient is the column right after the overlapped event's
                        // own columns, which is the Offset returned by its reader.
                        var overlappedCoefficient = reader.GetDouble(overlappedEvent.Offset);

                        overlaps = new OverlappedEventsPersistenceInfo(events);
                        overlaps.OverlapsCollection.Add(new OverlappedEventPersistenceInfo(overlappedEvent, overlappedCoefficient));
                    }

                    if (overlaps != null) {
                        while (reader.Read()) {
                            // Rows are grouped by the base event id in column 0, so the command
                            // must return all rows of one base event next to each other. If they
                            // were interleaved, the same base event would appear in several result
                            // entries.
                            if (overlaps.Event.Id != reader.GetInt32(0)) {
                                results.Add(overlaps); // Add the previous overlaps since we are starting over for a new set

                                // Starts a new group from the current row. The overlapped event on
                                // this same row is added to that new group just below.
                                overlaps = new OverlappedEventsPersistenceInfo(new EventPersistenceInfo(reader, query, 0));
                            }

                            var overlappedEvent = new EventPersistenceInfo(reader, query.OverlappedEvents, offset);
                            var overlappedCoefficient = reader.GetDouble(overlappedEvent.Offset);

                            overlaps.OverlapsCollection.Add(new OverlappedEventPersistenceInfo(overlappedEvent, overlappedCoefficient));
                        }

                        // The last group is never followed by a row with a different id, so it is
                        // added here after the loop ends.
                        results.Add(overlaps);
                    }
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Save an event, since the <see cref="IEventPersistenceInfo.Id"/> isn't defined the event is assumed new and will be inserted.
        /// </summary>
        /// <param name="event">The event to save.</param>
        public void Save(IEventPersistenceInfo @event) {
            ValidationHelper.IsNotNull(@event, nameof(@event));
            this.CheckObjectState();

            this.CreateTransactionIfNeeded();

            IEnumerable<EventOccurrence> savedOccurrences = null;

            if (@event.Id == 0) {
                // AddEvent writes the generated Id back into @event.
                this.AddEvent(@event);
                // A newly inserted event has no stored occurrences, so nothing can be deleted for
                // it.
                savedOccurrences = new EventOccurrence[0];
            }
            else {
                this.UpdateEvent(@event);

                var eventQuery = new EventQuery();
                eventQuery.Ids.Add(@event.Id);
                // Reloads the stored state inside the current transaction. The event is expected
                // to exist, because index 0 is read without a check.
                savedOccurrences = this.FindInternal(eventQuery)[0].Occurrences;
            }

            // Stage the modified occurrences
            var currentOccurrences = @event.Occurrences;

            // Occurrences with Id 0 have never been stored. Every other current occurrence is
            // treated as an existing row to update.
            var newOccurrences = currentOccurrences.Where(o => o.Id == 0).ToList();
            var modifiedOccurrences = currentOccurrences.Except(newOccurrences).ToList();
            var modifiedOccurrencesIds = modifiedOccurrences.Select(o => o.Id).ToList();

            var deletedOccurrences = new List<EventOccurrence>();
            // A stored occurrence whose Id is no longer among the current occurrences is deleted.
            // Comparison is by Id only.
            foreach (var occurrence in savedOccurrences) {
                if (!modifiedOccurrencesIds.Contains(occurrence.Id)) {
                    deletedOccurrences.Add(occurrence);
                }
            }

            // All three lists are computed before any write, so the Ids assigned by the inserts
            // below do not affect which rows get deleted.
            foreach (var deletedOccurrence in deletedOccurrences) {
                this.DeleteEventOccurrence(deletedOccurrence);
            }

            foreach (var occurrence in modifiedOccurrences) {
                this.UpdateEventOccurrence(occurrence);
            }

            foreach (var newOccurrence in newOccurrences) {
                this.AddEventOccurrence(newOccurrence);
            }
        }

        /// <summary>
        /// Save and entry to the event change log.
        /// </summary>
        /// <param name="event">The concerned event.</param>
        /// <param name="entry">The entry to save in the change log.</param>
        public void LogChange(IEventPersistenceInfo @event, EventChangeLogEntry entry) {
            ValidationHelper.IsNotNull(@event, nameof(@event));
            // A change log entry needs an event that is already stored, so the Id must be a valid
            // one.
            ValidationHelper.IsValidId(@event.Id, nameof(IEventPersistenceInfo.Id));
            ValidationHelper.IsNotNull(entry, nameof(entry));
            this.CheckObjectState();

            this.CreateTransactionIfNeeded();

            var statement = new SqlInsertCommandBuilder("EventChangeLog") {
                Values = {
                    new SqlColumnValue("DateTime", DbType.DateTime2, entry.DateTime),
                    new SqlColumnValue("Type", DbType.Byte, Convert.ToByte(entry.Type, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("Source", DbType.Byte, Convert.ToByte(entry.Source, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("OldValue", DbType.String, SerializeValue(entry.OldValue, entry.Type)),
                    new SqlColumnValue("NewValue", DbType.String, SerializeValue(entry.NewValue, entry.Type)),
                    new SqlColumnValue("EventId", DbType.Int32, @event.Id),
                    new SqlColumnValue("Comment", DbType.String, entry.Comment),
                    new SqlColumnValue("UserName", DbType.String, entry.UserName)
                }
            };

            using (var command = statement.Build(this.provider)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets the persistence info for a given event data generator.
        /// </summary>
        /// <param name="dataGeneratorDescription">The data generator description for which to retrieve the persistence info.</param>
        /// <returns>The requested data generator persistence info.</returns>
        public EventDataGeneratorConfigurationInfo GetDataGeneratorConfiguration(EventDataGeneratorSource dataGeneratorDescription) {
            ValidationHelper.IsNotNull(dataGeneratorDescription, nameof(dataGeneratorDescription));
            this.CheckObjectState();

            EventDataGeneratorRow row;
            // GetEventDataGeneratorRow takes the same lock. Monitor locks are reentrant, so the
            // nested acquisition does not block.
            lock (this.dataGeneratorConfigurationsLock) {
                // If no row exists yet, a row with a null LastComputedTime is inserted, so a
                // missing generator reads back as no compute time.
                row = this.GetEventDataGeneratorRow(dataGeneratorDescription.Definition.Id, dataGeneratorDescription.Entity.Id);
            }

            if (row is not null) {
                return new EventDataGeneratorConfigurationInfo(row.Configuration.LastComputeTime);
            }

            return new EventDataGeneratorConfigurationInfo(default(DateTime?));
        }

        /// <summary>
        /// Saves the persistence info for a given event data generator.
        /// </summary>
        /// <param name="dataGeneratorDescription">The data generator description for which to save the persistence info.</param>
        /// <param name="configuration">The configuration to save.</param>
        public void SaveDataGeneratorConfiguration(EventDataGeneratorSource dataGeneratorDescription, EventDataGeneratorConfigurationInfo configuration) {
            ValidationHelper.IsNotNull(dataGeneratorDescription, nameof(dataGeneratorDescription));
            ValidationHelper.IsNotNull(configuration, nameof(configuration));
            // Only a configuration that has a compute time can be saved, because .Value is read
            // below.
            ValidationHelper.IsNotNull(configuration.LastComputeTime, nameof(configuration.LastComputeTime));
            this.CheckObjectState();

            this.CreateTransactionIfNeeded();

            lock (this.dataGeneratorConfigurationsLock) {
                // This never returns null, because a missing row is inserted first. That insert
                // runs inside the transaction created above.
                var row = this.GetEventDataGeneratorRow(dataGeneratorDescription.Definition.Id, dataGeneratorDescription.Entity.Id);

                var insert = new SqlUpdateCommandBuilder("EventDataGenerator") {
                    Values = {
                        new SqlColumnValue("DefinitionId", DbType.Guid, dataGeneratorDescription.Definition.Id),
                        new SqlColumnValue("EntityId", DbType.Guid, dataGeneratorDescription.Entity.Id)
                    }
                };

                insert.Values.Add(new SqlColumnValue("LastComputedTime", DbType.DateTime2, configuration.LastComputeTime.Value));

                insert.Where.Add(new SqlColumnValue("Id", DbType.Int32, row.Id));

                using (var command = insert.Build(this.provider)) {
                    command.Connection = this.connection;
                    command.Transaction = this.currentTransaction;
                    command.ExecuteNonQuery();
                }
                // The cached row is updated only after the command succeeds. A failing update
                // leaves the cache matching the database.
                row.Configuration.LastComputeTime = configuration.LastComputeTime.Value;
            }
        }

        /// <summary>
        /// Find entries in the change log.
        /// </summary>
        /// <param name="eventChangeLogCriteria">Criteria used to find entries in the change log.</param>
        /// <returns>A page of entries in the change log.</returns>
        public Page<EventChangeLogEntry> FindChangeLogEntries(EventChangeLogCriteria eventChangeLogCriteria) {
            ValidationHelper.IsNotNull(eventChangeLogCriteria, nameof(eventChangeLogCriteria));
            this.CheckObjectState();

            var entries = new List<EventChangeLogEntry>();
            var totalResults = 0;

            using (var context = new EventDatabaseContext(this.connection)) {
                // The EF context runs on the same open connection and transaction, so it sees
                // uncommitted writes made by this instance.
                context.Database.UseTransaction(this.currentTransaction);

                var query = context.EventChangeLogs.AsQueryable();

                if (eventChangeLogCriteria.Types.Count > 0) {
                    query = query.Where(log => eventChangeLogCriteria.Types.Contains((EventChangeLogEntryType)log.Type));
                }

                if (eventChangeLogCriteria.EventId is not null) {
                    query = query.Where(log => log.EventId == eventChangeLogCriteria.EventId.Value);
                }

                // The total is counted before sorting and paging, so it covers every matching
                // entry. For example, with 95 matches, StartResults 20 and MaxResults 10, this
                // returns entries 21 to 30 with a total of 95.
                totalResults = query.Count();

                query = query.OrderBy(d => d.DateTime, eventChangeLogCriteria.SortOrder).AsQueryable();

                // A StartResults of zero skips nothing. A MaxResults of null returns every entry
                // after the skipped ones.
                if (eventChangeLogCriteria.StartResults > 0) {
                    query = query.Skip(eventChangeLogCriteria.StartResults);
                }

                if (eventChangeLogCriteria.MaxResults is not null) {
                    query = query.Take(eventChangeLogCriteria.MaxResults.Value);
                }

                foreach (var databaseEntry in query) {
                    entries.Add(
                        new EventChangeLogEntry(
                            dateTime: databaseEntry.DateTime = DateTime.SpecifyKind(databaseEntry.DateTime, DateTimeKind.Utc),
                            type: (EventChangeLogEntryType)Enum.ToObject(typeof(EventChangeLogEntryType), databaseEntry.Type),
                            source: (EventSource)Enum.ToObject(typeof(EventSource), databaseEntry.Source),
                            oldValue: DeserializeValue(databaseEntry.OldValue, (EventChangeLogEntryType)Enum.ToObject(typeof(EventChangeLogEntryType), databaseEntry.Type)),
                            newValue: DeserializeValue(databaseEntry.NewValue, (EventChangeLogEntryType)Enum.ToObject(typeof(EventChangeLogEntryType), databaseEntry.Type)),
                            comment: databaseEntry.Comment,
                            userName: databaseEntry.UserName
                        )
                    );
                }
            }

            var page = new Page<EventChangeLogEntry>(entries, totalResults);

            return page;
        }

        /// <summary>
        /// Deletes a given stored event.
        /// </summary>
        /// <param name="event">The event to delete.</param>
        public void Delete(IEventPersistenceInfo @event) {
            ValidationHelper.IsNotNull(@event, nameof(@event));
            // Only a stored event with a valid Id can be deleted.
            ValidationHelper.IsValidId(@event.Id, nameof(IEventPersistenceInfo.Id));
            this.CheckObjectState();

            this.CreateTransactionIfNeeded();

            // Occurrences and change log rows refer to the event by EventId, so they are removed
            // before the event row itself. Everything happens in one transaction.
            this.DeleteAllEventOccurrences(@event.Id);
            this.DeleteEventChangeLog(@event.Id);
            this.DeleteEvent(@event);
        }

        /// <summary>
        /// Commit all changes made to the repository.
        /// </summary>
        public void SaveChanges() {
            this.CheckObjectState();

            if (this.currentTransaction is not null) {
                // After a commit, the field is cleared so that the next write starts a fresh
                // transaction through CreateTransactionIfNeeded.
                this.currentTransaction.Commit();
                this.currentTransaction.Dispose();
                this.currentTransaction = null;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            // Writes that were never committed through SaveChanges are rolled back. Both fields
            // are nulled, so calling Dispose a second time does nothing.
            if (this.currentTransaction is not null) {
                this.currentTransaction.Rollback();
                this.currentTransaction.Dispose();
                this.currentTransaction = null;
            }

            if (this.connection is not null) {
                this.connection.Dispose();
                this.connection = null;
            }
        }
        /// <summary>
        /// Serialize the <paramref name="value"/> of the given <paramref name="type"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns>A string of the serialized value.</returns>
        private static String SerializeValue(Object value, EventChangeLogEntryType type) {
            // Values are stored as invariant culture text, so 1.5 is stored as "1.5" on any
            // machine culture and parses back with DeserializeValue.
            if (type == EventChangeLogEntryType.Quantification) {
                value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else if (type == EventChangeLogEntryType.Status) {
                // A status is stored by its Id. DeserializeValue rebuilds it with
                // EventStatus.FromId, so the two methods must stay inverses.
                value = Convert.ToString(((EventStatus)value).Id, CultureInfo.InvariantCulture);
            }
            else {
                value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            return (String)value;
        }

        /// <summary>
        /// Deserialize the <paramref name="value"/> of the given <paramref name="type"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns>The deserialized value as an object.</returns>
        private static Object DeserializeValue(String value, EventChangeLogEntryType type) {
            // Reads values back by the entry type: a double for Quantification, an EventStatus for
            // Status, text otherwise.
            switch (type) {
              case EventChangeLogEntryType.Quantification:
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
              case EventChangeLogEntryType.Status:
                return EventStatus.FromId(Convert.ToInt32(value, CultureInfo.InvariantCulture));
              default:
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Check the state of this instance, throwing if it has been disposed.
        /// </summary>
        private void CheckObjectState() {
            // A null connection is the only marker of disposal. It is set to null only in Dispose.
            if (this.connection is null) {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Create a new transaction on the underlying connection if <see cref="currentTransaction"/> is null.
        /// </summary>
        private void CreateTransactionIfNeeded() {
            // All writes until the next SaveChanges share this single transaction. Reads pass it
            // too, so they see uncommitted writes.
            if (this.currentTransaction is null) {
                this.currentTransaction = this.connection.BeginTransaction();
            }
        }

        /// <summary>
        /// Internal implementation of the find operation. This method does not check the state of this instance.
        /// </summary>
        /// <param name="query">The criteria to query events.</param>
        /// <returns>A list of retrieved events.</returns>
        private IList<EventPersistenceInfo> FindInternal(EventQuery query) {
            var events = new List<EventPersistenceInfo>();

            using (var command = SqlSelectEventCommandBuilder.BuildSelectEvents(this.provider, query, this.application.ExecutionManager.EntityStore.Simulation.VersionId)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;

                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        var @event = new EventPersistenceInfo(reader, query, 0);
                        events.Add(@event);
                    }
                }
            }

            // Occurrences are fetched with a second command after the event reader is closed,
            // because reading happens on a single connection.
            if (query.IncludeOccurrences) {
                using (var command = SqlSelectEventCommandBuilder.BuildSelectEventOccurrences(this.provider, query, this.application.ExecutionManager.EntityStore.Simulation.VersionId)) {
                    command.Connection = this.connection;
                    command.Transaction = this.currentTransaction;

                    using (var reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            var occurrence = new EventOccurrence(
                                (EventSource)Enum.ToObject(typeof(EventSource), reader.GetByte(4)),
                                DateTime.SpecifyKind(reader.GetDateTime(1), DateTimeKind.Utc),
                                reader.GetString(5)
                            );

                            // The occurrence end time may be NULL, and in that case it is left
                            // unset.
                            if (!reader.IsDBNull(2)) {
                                occurrence.EndTime = DateTime.SpecifyKind(reader.GetDateTime(2), DateTimeKind.Utc);
                            }

                            occurrence.Id = reader.GetInt32(0);
                            occurrence.Quantification = reader.GetDouble(3);
                            occurrence.Severity = (EventSeverity)Enum.ToObject(typeof(EventSeverity), reader.GetByte(8));
                            occurrence.IsClosed = reader.GetBoolean(7);

                            var eventId = reader.GetInt32(6);
                            // Single throws unless exactly one loaded event has this id, so
                            // occurrences must belong to events returned by the first command.
                            events.Single(e => e.Id == eventId).AddOccurrence(occurrence);
                        }
                    }
                }
            }

            if (query.ChangeLogCriteria is not null) {
                this.RetrieveChangeLog(query, events);
            }

            return events;
        }

        /// <summary>
        /// Retrieve the change log for the given <paramref name="events"/>.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="events"></param>
        private void RetrieveChangeLog(EventQuery query, List<EventPersistenceInfo> events) {
            // The comment and user name columns may be NULL, and they are returned as null
            // strings.
            String GetColumnValue(DbDataReader r, Byte index) {
                if (r.IsDBNull(index)) {
                    return null;
                }
                else {
                    return r.GetString(index);
                }
            }

            using (var command = SqlSelectEventCommandBuilder.BuildSelectEventChangeLog(this.provider, query, this.application.ExecutionManager.EntityStore.Simulation.VersionId)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;

                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        var type = (EventChangeLogEntryType)Enum.ToObject(typeof(EventChangeLogEntryType), reader.GetByte(2));

                        var entry = new EventChangeLogEntry(
                            dateTime: DateTime.SpecifyKind(reader.GetDateTime(1), DateTimeKind.Utc),
                            type: type,
                            source: (EventSource)Enum.ToObject(typeof(EventSource), reader.GetByte(3)),
                            oldValue: DeserializeValue(reader.GetString(4), type),
                            newValue: DeserializeValue(reader.GetString(5), type),
                            comment: GetColumnValue(reader, 7),
                            userName: GetColumnValue(reader, 8)
                        );

                        // Each change log row must match exactly one loaded event, or Single
                        // throws.
                        events.Single(e => e.Id == reader.GetInt32(6)).AddChangeLog(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the event data generator row for a given definition and entity.
        /// </summary>
        /// <param name="definitionId">The identifier of the event data generator definition.</param>
        /// <param name="entityId">The identifier of the event data generator entity.</param>
        /// <returns>The event data generator row for the specified identifiers.</returns>
        private EventDataGeneratorRow GetEventDataGeneratorRow(Guid definitionId, Guid entityId) {
            EventDataGeneratorRow row;

            lock (this.dataGeneratorConfigurationsLock) {
                // The cache is loaded once per instance and then only extended by inserts. Rows
                // written by other instances after this point are not seen.
                if (this.dataGeneratorConfigurations is null) {
                    this.dataGeneratorConfigurations = new List<EventDataGeneratorRow>();

                    using (var command = this.connection.CreateCommand()) {
                        var sqlText = new StringBuilder(
                                        "SELECT [EventDataGenerator].[Id], [EventDataGenerator].[DefinitionId], [EventDataGenerator].[EntityId], [EventDataGenerator].[LastComputedTime] " +
                                        "FROM [EventDataGenerator]"
                                    );

                        // Only generators whose entity is valid in the current simulation
                        // configuration version are loaded. Entity end version NULL means the
                        // entity is still open.
                        sqlText.Append(" INNER JOIN [Object] AS [Entity] ON ([EventDataGenerator].[EntityId] = [Entity].[Id] AND [Entity].[StartConfigurationVersionId] <= @configurationVersionId AND ([Entity].[EndConfigurationVersionId] IS NULL OR @configurationVersionId <= [Entity].[EndConfigurationVersionId]))");

                        var configurationParameter = command.CreateParameter();
                        configurationParameter.ParameterName = "@configurationVersionId";
                        configurationParameter.DbType = DbType.Int32;
                        configurationParameter.Value = this.application.ExecutionManager.EntityStore.Simulation.VersionId;

                        command.CommandText = sqlText.ToString();
                        command.Connection = this.connection;
                        command.Transaction = this.currentTransaction;
                        command.Parameters.Add(configurationParameter);
                        using (var reader = command.ExecuteReader()) {
                            while (reader.Read()) {
                                row = new EventDataGeneratorRow(reader.GetInt32(0), reader.GetGuid(1), reader.GetGuid(2), new EventDataGeneratorConfigurationInfo(DateTimeHelper.SpecifyKind(reader.GetDateTimeNull(3), DateTimeKind.Utc)));

                                this.dataGeneratorConfigurations.Add(row);
                            }
                        }
                    }
                }

                // SingleOrDefault throws if the cache holds two rows for the same definition and
                // entity pair.
                row = this.dataGeneratorConfigurations.SingleOrDefault(r => r.DefinitionId == definitionId && r.EntityId == entityId);

                // A missing pair gets a new row with no compute time. The scalar result of the
                // insert is taken as its identifier.
                if (row is null) {
                    var insert = new SqlInsertCommandBuilder("EventDataGenerator");
                    insert.Values.Add(new SqlColumnValue("DefinitionId", DbType.Guid, definitionId));
                    insert.Values.Add(new SqlColumnValue("EntityId", DbType.Guid, entityId));
                    insert.Values.Add(new SqlColumnValue("LastComputedTime", DbType.DateTime2, null));

                    using (var command = insert.Build(this.provider)) {
                        command.Connection = this.connection;
                        command.Transaction = this.currentTransaction;

                        row = new EventDataGeneratorRow(
                                        Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture),
                                        definitionId,
                                        entityId,
                                        new EventDataGeneratorConfigurationInfo(default(DateTime?))
                                    );

                        this.dataGeneratorConfigurations.Add(row);
                    }
                }
            }

            return row;
        }

        #region BackEnd interactions

        /// <summary>
        /// Adds a new event to the database.
        /// </summary>
        /// <param name="event">The event to be added.</param>
        private void AddEvent(IEventPersistenceInfo @event) {
            // Creates the generator row if it does not exist yet, so an event always has a
            // DataGeneratorId.
            EventDataGeneratorRow dataGeneratorConfiguration = this.GetEventDataGeneratorRow(@event.DefinitionId, @event.EntityId);

            var insert = new SqlInsertCommandBuilder("Event") {
                Values = {
                    new SqlColumnValue("DataGeneratorId", DbType.Int32, dataGeneratorConfiguration.Id),
                    new SqlColumnValue("DetectedTime", DbType.DateTime2, @event.DetectedTime),
                    new SqlColumnValue("LastStatusChangeReason", DbType.Int32, @event.LastStatusChangeReasonId),
                    new SqlColumnValue("LastStatusChangeDateTime", DbType.DateTime2, @event.LastStatusChangeDateTime),
                    new SqlColumnValue("EndTime", DbType.DateTime2, @event.EndTime),
                    new SqlColumnValue("Quantification", DbType.Double, @event.Quantification),
                    new SqlColumnValue("Severity", DbType.Byte, Convert.ToByte(@event.Severity, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("StartTime", DbType.DateTime2, @event.StartTime),
                    new SqlColumnValue("StatusId", DbType.Byte, @event.StatusId)
                }
            };

            using (var command = insert.Build(this.provider)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;

                // The scalar result is taken as the generated event Id and written back to the
                // caller's object.
                @event.Id = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Updates a given event into the database.
        /// </summary>
        /// <param name="event">The event to be updated.</param>
        private void UpdateEvent(IEventPersistenceInfo @event) {
            var insert = new SqlUpdateCommandBuilder("Event") {
                Values = {
                    new SqlColumnValue("DetectedTime", DbType.DateTime2, @event.DetectedTime),
                    new SqlColumnValue("LastStatusChangeReason", DbType.Int32, @event.LastStatusChangeReasonId),
                    new SqlColumnValue("LastStatusChangeDateTime", DbType.DateTime2, @event.LastStatusChangeDateTime),
                    new SqlColumnValue("StartTime", DbType.DateTime2, @event.StartTime),
                    new SqlColumnValue("EndTime", DbType.DateTime2, @event.EndTime),
                    new SqlColumnValue("Quantification", DbType.Double, @event.Quantification),
                    new SqlColumnValue("Severity", DbType.Byte, Convert.ToByte(@event.Severity, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("StatusId", DbType.Byte, @event.StatusId)
                },
                Where = {
                    new SqlColumnValue("Id", DbType.Int32, @event.Id)
                }
            };

            using (var command = insert.Build(this.provider)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Add a new event occurrence to the database.
        /// </summary>
        /// <param name="occurrence">The new event occurrence to add to the database.</param>
        private void AddEventOccurrence(EventOccurrence occurrence) {
            var insert = new SqlInsertCommandBuilder("EventOccurrence") {
                Values = {
                    new SqlColumnValue("EndTime", DbType.DateTime2, occurrence.EndTime),
                    new SqlColumnValue("EventId", DbType.Int32, occurrence.Event.Id),
                    new SqlColumnValue("Quantification", DbType.Double, occurrence.Quantification),
                    new SqlColumnValue("Source", DbType.Byte, Convert.ToByte(occurrence.Source, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("Severity", DbType.Byte, Convert.ToByte(occurrence.Severity, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("SourceDetail", DbType.String, occurrence.SourceDetail),
                    new SqlColumnValue("StartTime", DbType.DateTime2, occurrence.StartTime),
                    new SqlColumnValue("IsClosed", DbType.Byte, occurrence.IsClosed)
                }
            };

            using (var command = insert.Build(this.provider)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;
                // The generated Id is written back, so the next Save treats this occurrence as
                // existing.
                occurrence.Id = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Update an event occurrence into the database.
        /// </summary>
        /// <param name="occurrence">The event occurrence with updated values.</param>
        private void UpdateEventOccurrence(EventOccurrence occurrence) {
            var insert = new SqlUpdateCommandBuilder("EventOccurrence") {
                Values = {
                    new SqlColumnValue("StartTime", DbType.DateTime2, occurrence.StartTime),
                    new SqlColumnValue("EndTime", DbType.DateTime2, occurrence.EndTime),
                    new SqlColumnValue("Quantification", DbType.Double, occurrence.Quantification),
                    new SqlColumnValue("Severity", DbType.Byte, Convert.ToByte(occurrence.Severity, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("EventId", DbType.Int32, occurrence.Event.Id),
                    new SqlColumnValue("IsClosed", DbType.Byte, occurrence.IsClosed)
                },
                Where = {
                    new SqlColumnValue("Id", DbType.Int32, occurrence.Id)
                }
            };

            using (var command = insert.Build(this.provider)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete all event occurrences of a given event from the database.
        /// </summary>
        /// <param name="eventId">The identifier of the event to delete the occurrences of.</param>
        private void DeleteAllEventOccurrences(Int32 eventId) {
            var delete = new SqlDeleteCommandBuilder("EventOccurrence");
            delete.Where.Add(new SqlColumnValue("EventId", DbType.Int32, eventId));

            using (var command = delete.Build(this.provider)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete an event occurrence from the database.
        /// </summary>
        private void DeleteEventOccurrence(EventOccurrence occurrence) {
            var delete = new SqlDeleteCommandBuilder("EventOccurrence");
            delete.Where.Add(new SqlColumnValue("Id", DbType.Int32, occurrence.Id));

            using (var command = delete.Build(this.provider)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete the event change log for a given event.
        /// </summary>
        /// <param name="eventId">The identifier of the event to delete the event change log for.</param>
        private void DeleteEventChangeLog(Int32 eventId) {
            var delete = new SqlDeleteCommandBuilder("EventChangeLog");
            delete.Where.Add(new SqlColumnValue("EventId", DbType.Int32, eventId));

            using (var command = delete.Build(this.provider)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete an event from the database.
        /// </summary>
        private void DeleteEvent(IEventPersistenceInfo @event) {
            var delete = new SqlDeleteCommandBuilder("Event");
            delete.Where.Add(new SqlColumnValue("Id", DbType.Int32, @event.Id));

            using (var command = delete.Build(this.provider)) {
                command.Connection = this.connection;
                command.Transaction = this.currentTransaction;
                command.ExecuteNonQuery();
            }
        }

        #endregion

        /// <summary>
        /// Information related to the persistence of an event.
        /// </summary>
        private class EventPersistenceInfo : IEventPersistenceInfo, IEventChangeLogPersistenceInfo {
            private readonly Guid definitionId;
            private readonly Guid entityId;
            private readonly DateTime detectedTime;
            private readonly DateTime startTime;
            private readonly DateTime endTime;
            private readonly EventSeverity severity;
            private readonly Double quantification;
            private readonly Byte statusId;
            private readonly Int32? lastStatusChangeReasonId;
            private readonly DateTime? lastStatusChangeDateTime;
            private readonly IList<EventOccurrence> occurrences;
            private readonly ReadOnlyCollection<EventOccurrence> occurrencesCollection;
            private readonly IList<EventChangeLogEntry> changeLogs;
            private readonly Int32? userCommentsCount;
            private readonly Int32? occurrencesCount;
            private readonly Int32 offset;

            /// <summary>
            /// Initializes a new instance of the <see cref="EventPersistenceInfo"/> class.
            /// </summary>
            /// <param name="reader">The reader is assumed generated by a selected command built by <see cref="SqlSelectEventCommandBuilder"/>.</param>
            /// <param name="query">The query used to generate the <see cref="SqlDataReader"/>.</param>
            /// <param name="offset">
            /// The offset of the current instance within the reader.
            /// This allows to use theis class in a more flexible way, since an instance does not have to start reading at the reader beginning.
            /// </param>
            public EventPersistenceInfo(DbDataReader reader, EventQueryBase query, Int32 offset) {
                ValidationHelper.IsNotNull(reader, nameof(reader));
                ValidationHelper.IsNotNull(query, nameof(query));

                // Columns are read in a fixed order starting at offset: 11 fixed columns, then up
                // to two optional counts. For example, with offset 0 and no counts, Offset ends at
                // 11; with both counts, it ends at 13.
                this.Id = reader.GetInt32(offset++);
                this.definitionId = reader.GetGuid(offset++);
                this.entityId = reader.GetGuid(offset++);
                this.detectedTime = DateTime.SpecifyKind(reader.GetDateTime(offset++), DateTimeKind.Utc);
                this.startTime = DateTime.SpecifyKind(reader.GetDateTime(offset++), DateTimeKind.Utc);
                this.endTime = DateTime.SpecifyKind(reader.GetDateTime(offset++), DateTimeKind.Utc);
                this.severity = (EventSeverity)Enum.ToObject(typeof(EventSeverity), reader.GetByte(offset++));
                this.quantification = reader.GetDouble(offset++);
                this.statusId = reader.GetByte(offset++);

                // The reason column may be NULL. The offset is still advanced below so that the
                // following columns stay aligned.
                if (!reader.IsDBNull(offset)) {
                    this.lastStatusChangeReasonId = reader.GetInt32(offset);
                }
                offset++;

                // The last status change time may be NULL. It is advanced in the same way as the
                // reason column.
                if (!reader.IsDBNull(offset)) {
                    this.lastStatusChangeDateTime = DateTime.SpecifyKind(reader.GetDateTime(offset), DateTimeKind.Utc);
                }
                offset++;

                // The count columns exist only when the query asked for them, so these flags must
                // match the flags used to build the command.
                if (query.IncludeOccurrencesCount) {
                    this.occurrencesCount = reader.GetInt32(offset++);
                }

                if (query.IncludeUserCommentsCount) {
                    this.userCommentsCount = reader.GetInt32(offset++);
                }

                this.occurrences = new List<EventOccurrence>();
                this.occurrencesCollection = new ReadOnlyCollection<EventOccurrence>(this.occurrences);
                this.changeLogs = new List<EventChangeLogEntry>();
                this.ChangeLogs = new ReadOnlyCollection<EventChangeLogEntry>(this.changeLogs);

                // Stores the index just past this event's columns, where a caller can read the
                // next item on the same row.
                this.offset = offset;
            }

            /// <summary>
            /// Gets or sets the unique identifier of this instance.
            /// </summary>
            public Int32 Id { get; set; }

            /// <summary>
            /// Gets the offset at which this instance completes retrieving properties, effectively acting as the an index for the next item to add.
            /// </summary>
            public Int32 Offset {
                get { return this.offset; }
            }

            /// <summary>
            /// Gets the time at which this instance has been detected.
            /// </summary>
            public DateTime DetectedTime {
                get { return this.detectedTime; }
            }

            /// <summary>
            /// Gets the time at which this instance begins.
            /// </summary>
            public DateTime StartTime {
                get { return this.startTime; }
            }

            /// <summary>
            /// Gets the time at which this instance ends.
            /// </summary>
            public DateTime EndTime {
                get { return this.endTime; }
            }

            /// <summary>
            /// Gets the unique identifier of the type of data from which this instance has been generated.
            /// </summary>
            public Guid DefinitionId {
                get { return this.definitionId; }
            }

            /// <summary>
            /// Gets the unique identifier of the location at which this instance has been detected.
            /// </summary>
            public Guid EntityId {
                get { return this.entityId; }
            }

            /// <summary>
            /// Gets the severity level of this instance.
            /// </summary>
            public EventSeverity Severity {
                get { return this.severity; }
            }

            /// <summary>
            /// Gets the unique identifier of the status of this instance.
            /// </summary>
            public Byte StatusId {
                get { return this.statusId; }
            }

            /// <summary>
            /// Gets the quantification of this instance.
            /// </summary>
            public Double Quantification {
                get { return this.quantification; }
            }

            /// <summary>
            /// Gets the unique identifier of the reason for which this instance has last changed its status.
            /// </summary>
            public Int32? LastStatusChangeReasonId {
                get { return this.lastStatusChangeReasonId; }
            }

            /// <summary>
            /// Gets the time at which this instance has last changed its status.
            /// </summary>
            public DateTime? LastStatusChangeDateTime {
                get { return this.lastStatusChangeDateTime; }
            }

            /// <summary>
            /// Gets the occurrences of this instance.
            /// </summary>
            public ReadOnlyCollection<EventOccurrence> Occurrences {
                get { return this.occurrencesCollection; }
            }

            /// <summary>
            /// Gets the change log entries of this instance.
            /// </summary>
            public ReadOnlyCollection<EventChangeLogEntry> ChangeLogs { get; }

            /// <summary>
            /// Get the number of user comments.
            /// </summary>
            public Int32? UserCommentsCount {
                get { return userCommentsCount; }
            }

            /// <summary>
            /// Get the number of occurrences.
            /// </summary>
            public Int32? OccurrencesCount {
                get {return occurrencesCount; }
            }

            /// <summary>
            /// Add an occurrence to this instance.
            /// </summary>
            /// <param name="occurrence">The occurrence to add.</param>
            internal void AddOccurrence(EventOccurrence occurrence) {
                ValidationHelper.IsNotNull(occurrence, nameof(occurrence));

                this.occurrences.Add(occurrence);
            }

            /// <summary>
            /// Add an entry to the change log of this instance.
            /// </summary>
            /// <param name="entry">The entry to add to the change log.</param>
            internal void AddChangeLog(EventChangeLogEntry entry) {
                ValidationHelper.IsNotNull(entry, nameof(entry));

                this.changeLogs.Add(entry);
            }
        }

        /// <summary>
        /// Defines an object used to store information about the current configuration of an <see cref="EventDataGenerator"/>.
        /// </summary>
        private sealed class EventDataGeneratorRow {
            private readonly Int32 id;
            private readonly Guid definitionId;
            private readonly Guid entityId;
            private readonly EventDataGeneratorConfigurationInfo configuration;

            /// <summary>
            /// Initializes a new instance of the <see cref="EventDataGeneratorRow"/> class.
            /// </summary>
            /// <param name="id">The identifier of the event data generator.</param>
            /// <param name="definitionId">The identifier of the event data generator definition.</param>
            /// <param name="entityId">The identifier of the event data generator entity.</param>
            /// <param name="configuration">The configuration of the event data generator.</param>
            public EventDataGeneratorRow(Int32 id, Guid definitionId, Guid entityId, EventDataGeneratorConfigurationInfo configuration) {
                // All three identifiers are validated, so a row is never cached with an empty
                // definition or entity id.
                ValidationHelper.IsValidId(id, nameof(id));
                ValidationHelper.IsValidId(definitionId, nameof(definitionId));
                ValidationHelper.IsValidId(entityId, nameof(entityId));
                ValidationHelper.IsNotNull(configuration, nameof(configuration));

                this.id = id;
                this.definitionId = definitionId;
                this.entityId = entityId;
                this.configuration = configuration;
            }

            /// <summary>
            /// Gets the identifier of the event data generator.
            /// </summary>
            public Int32 Id {
                get { return this.id; }
            }

            /// <summary>
            /// Gets the identifier of the event data generator definition.
            /// </summary>
            public Guid DefinitionId {
                get { return this.definitionId; }
            }

            /// <summary>
            /// Gets the identifier of the event data generator entity.
            /// </summary>
            public Guid EntityId {
                get { return this.entityId; }
            }

            /// <summary>
            /// Gets the configuration of the event data generator.
            /// </summary>
            public EventDataGeneratorConfigurationInfo Configuration {
                get { return this.configuration; }
            }
        }

        /// <summary>
        /// Information related to the persistence of an overlapping event.
        /// </summary>
        private sealed class OverlappedEventPersistenceInfo : IOverlappedEventPersistenceInfo {
            private readonly IEventPersistenceInfo @event;
            private readonly Double coefficient;

            /// <summary>
            /// Initializes a new instance of the <see cref="OverlappedEventPersistenceInfo"/> class.
            /// </summary>
            /// <param name="event">The overlapped event.</param>
            /// <param name="coefficient">The overlap coefficient.</param>
            public OverlappedEventPersistenceInfo(IEventPersistenceInfo @event, Double coefficient) {
                ValidationHelper.IsNotNull(@event, nameof(@event));

                this.@event = @event;
                this.coefficient = coefficient;
            }

            /// <summary>
            /// Gets the overlapped event.
            /// </summary>
            public IEventPersistenceInfo Event {
                get { return this.@event; }
            }

            /// <summary>
            /// Gets the overlap coefficient.
            /// </summary>
            public Double Coefficient {
                get { return this.coefficient; }
            }
        }

        /// <summary>
        /// Information related to the persistence of multiple overlapping events.
        /// </summary>
        private sealed class OverlappedEventsPersistenceInfo : IOverlappedEventsPersistenceInfo {
            private readonly IEventPersistenceInfo @event;
            private readonly Collection<IOverlappedEventPersistenceInfo> overlaps;

            public OverlappedEventsPersistenceInfo(IEventPersistenceInfo @event) {
                ValidationHelper.IsNotNull(@event, nameof(@event));

                this.@event = @event;
                this.overlaps = new Collection<IOverlappedEventPersistenceInfo>();
            }

            /// <summary>
            /// Gets the base event.
            /// </summary>
            public IEventPersistenceInfo Event {
                get { return this.@event; }
            }

            /// <summary>
            /// Gets the collection of overlaps.
            /// </summary>
            public Collection<IOverlappedEventPersistenceInfo> OverlapsCollection {
                get { return this.overlaps; }
            }

            /// <summary>
            /// Gets a readonly collection of overlaps.
            /// </summary>
            public IReadOnlyList<IOverlappedEventPersistenceInfo> Overlaps {
                // This returns the same collection as OverlapsCollection, so items added through
                // that property appear here as well.
                get { return this.overlaps; }
            }
        }
    }
}
