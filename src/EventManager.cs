/*
 * Loads stored events through a repository, rebuilds them, records user status changes, reason
 * changes and comments, and computes new events from the registered data generators. Each
 * operation creates its own repository from the factory and disposes it at the end of its using
 * block. Compute runs three parallel stages over the requested sources. The first stage builds a
 * generation context for each source. The second runs each data generator over its contexts. The
 * third merges the generated data into old events and saves the result under saveSync. The
 * constructor must finish entity registration and load each source's last compute time before it
 * freezes the configuration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Em2s.ComponentModel;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Model;
using FendaVia.Em2s.Planification;
using FendaVia.Em2s.Threading;
using FendaVia.Em2s.TimeSeries;
using System.Text;
using System.Globalization;
using System.Resources;

namespace FendaVia.Em2s.Events
{
    
    /// <summary>
    /// Instances hold no per-call repository, so concurrent calls each work on their own
    /// repository; only the compute save phase and the progress total are coordinated through
    /// locks.
    /// </summary>
    public sealed class EventManager
        : IEventManager
    {
        #region Fields

        /// <summary>
        /// Passed into every EventDataGenerationContext so generators can reach application
        /// services.
        /// </summary>
        private readonly IExecutionApplication application;

        private readonly IEventRepositoryFactory repositoryFactory;
        /// <summary>
        /// Filled by entity registrations in the constructor and then frozen; every source lookup
        /// in Find, CreateEvent and Compute reads it.
        /// </summary>
        private readonly EventManagerConfiguration configuration;
        private readonly IEventStatusWorkflowFactory statusWorkflowFactory;
        private readonly ITimeService timeService;

        private readonly IEntityStore entityStore;

        /// <summary>
        /// Serialises the save phase of ComputeEventData across the parallel third stage of
        /// Compute. Without it, one source's deletions, merges and LastComputeTime writes could
        /// interleave with another's.
        /// </summary>
        private readonly object saveSync;

        private readonly IEventStatusChangeReasonManager statusChangeReasonManager;

        private readonly object statusChangeReasonGroupsLock;
        /// <summary>
        /// Filled on the first FindStatusChangeReasonGroups call with every group, and never
        /// reloaded afterwards.
        /// </summary>
        private IReadOnlyCollection<EventStatusChangeReasonGroup> statusChangeReasonGroups;

        #endregion

        #region Constructors

        public EventManager(IExecutionApplication application, EventManagerConfiguration configuration)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.IsNotNull(configuration, nameof(configuration));

            this.saveSync = new object();

            this.application = application;
            this.configuration = configuration;
            this.timeService = application.GetService<ITimeService>();
            this.statusChangeReasonManager = application.GetService<IEventStatusChangeReasonManager>();
            this.repositoryFactory = application.GetService<IEventRepositoryFactory>();
            this.statusWorkflowFactory = application.GetService<IEventStatusWorkflowFactory>();
            this.entityStore = application.GetService<IEntityStore>();

            // Each entity that declares event dependencies registers its generators here through
            // the helper below, which adds sources to the configuration. This has to run before
            // InitializeEventDataGeneratorConfiguration reads configuration.Sources and before
            // Freeze.
            foreach (var element in this.entityStore.Entities.OfType<IEventDependency>())
            {
                // The cast throws InvalidCastException for an IEventDependency entity that does
                // not derive from EntityBase.
                var dependencies = new EntityEventDataGeneratorMethodDependencies((EntityBase)element, this.configuration);
                element.InitializeEventDependencies(this.entityStore.Entities, dependencies);
            }

            // Restores each registered source's persisted LastComputeTime, which
            // CreateContextDefinitionItem later uses to widen periodic windows.
            this.InitializeEventDataGeneratorConfiguration();

            // Freezing comes last, once every source is registered and its last compute time is
            // loaded.
            this.configuration.Freeze();

            this.statusChangeReasonGroupsLock = new object();
        }

        #endregion

        #region IEventManager (methods)

        /// <summary>
        /// Reads raw records, turns each into an Event, and drops those whose definition and entity
        /// have no configured source. Only DefinitionName sorting is applied here; for any other
        /// criterion the repository order is kept.
        /// </summary>
        public Event[] Find(EventQuery query)
        {
            ValidationHelper.IsNotNull(query, nameof(query));

            IEventPersistenceInfo[] rawEvents;

            // The repository is disposed before the events are rebuilt, so CreateEvent works only
            // on the already-read records.
            using (var repository = new DisposableObject<IEventRepository>(this.repositoryFactory.Create()))
            {
                rawEvents = repository.Object.Find(query);
            }

            var ret = new List<Event>();

            for (int i = 0; i < rawEvents.Length; i++)
            {
                var eventsInfo = rawEvents[i];
                // CreateEvent returns null for records without a configured source and throws when
                // the record's entity is unknown, so one orphan record fails the whole query.
                var @event = this.CreateEvent(eventsInfo);
                if (@event != null)
                    ret.Add(@event);
            }

            if (query.SortCriteria == EventQuerySortCriteria.DefinitionName)
                ret = ret.OrderBy(e => e.Definition.Name.Value, query.SortOrder).ToList();

            return ret.ToArray();
        }

        /// <summary>
        /// Builds one OverlappedEvents per stored primary event. A primary event with no configured
        /// source is dropped together with all its overlaps, and each overlap is also dropped on
        /// its own when it has no source.
        /// </summary>
        public OverlappedEvents[] FindOverlaps(OverlappedEventQuery query)
        {
            ValidationHelper.IsNotNull(query, nameof(query));

            IReadOnlyList<IOverlappedEventsPersistenceInfo> info;

            using (var repository = new DisposableObject<IEventRepository>(this.repositoryFactory.Create()))
            {
                info = repository.Object.FindOverlaps(query);
            }

            var ret = new List<OverlappedEvents>();
            foreach (var element in info)
            {
                var evt = this.CreateEvent(element.Event);
                if (evt != null)
                {
                    var overlapped = new OverlappedEvents(evt);
                    foreach (var overlap in element.Overlaps)
                    {
                        var ovtEvt = this.CreateEvent(overlap.Event);
                        if (ovtEvt != null)
                            overlapped.Overlaps.Add(new OverlappedEvent(ovtEvt, overlap.Coefficient));
                    }

                    ret.Add(overlapped);
                }
            }

            // Like Find, only DefinitionName sorting is done in memory, keyed on the primary
            // event's definition name.
            if (query.SortCriteria == EventQuerySortCriteria.DefinitionName)
                ret = ret.OrderBy(e => e.Event.Definition.Name.Value, query.SortOrder).ToList();

            return ret.ToArray();
        }

        /// <summary>
        /// Updates the event's workflow in memory, then saves the event and a Status change-log
        /// entry in one repository. Because the in-memory change comes first, a failing save leaves
        /// the caller's Event object already moved to the new status.
        /// </summary>
        public void ChangeStatus(Event @event, EventStatusChangeInfo changeInfo)
        {
            ValidationHelper.IsNotNull(@event, nameof(@event));
            ValidationHelper.IsNotNull(changeInfo, nameof(changeInfo));
            // The event must already be persisted; Id 0 or less is rejected before any change.
            ValidationHelper.IsTrue(@event.Id > 0, nameof(@event.Id));

            // Rejects any target status the workflow does not offer as a next transition, and puts
            // the allowed names in the message. For example, moving to a status outside the
            // allowed list lists those allowed statuses joined with ", ".
            if (!@event.StatusWorkflow.GetNextPossibleTransitions().Any(t => t == changeInfo.NewStatus))
            {
                string possibleStatus = string.Join(", ", @event.StatusWorkflow.GetNextPossibleTransitions().Select(t => t.Name));
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.InvalidChangeStatus, changeInfo.NewStatus, @event.Id, @event.Status, possibleStatus));
            }

            // Captured before the workflow changes so the log entry records both old and new
            // status.
            var oldStatus = @event.Status;

            // One timestamp feeds both LastStatusChangeDateTime and the log entry, so they always
            // match.
            var now = this.timeService.GetCurrentUtcTimeInSeconds();

            @event.StatusWorkflow.ChangeStatus(changeInfo);
            @event.LastStatusChangeDateTime = now;
            @event.LastStatusChangeReason = changeInfo.ChangeReason;

            var changeLog = new EventChangeLogEntry
                                (
                                    now,
                                    EventChangeLogEntryType.Status,
                                    EventSource.User,
                                    oldStatus,
                                    changeInfo.NewStatus,
                                    changeInfo.UserComments,
                                    changeInfo.UserName
                                );

            // Save, LogChange and SaveChanges share one repository, so the event row and its log
            // entry are committed together by SaveChanges.
            using (var repository = new DisposableObject<IEventRepository>(this.repositoryFactory.Create()))
            {
                repository.Object.Save(@event);
                repository.Object.LogChange(@event, changeLog);
                repository.Object.SaveChanges();
            }

            // Keeps the local count in step with the entry just written, without reloading the
            // event.
            @event.UserCommentsCount = (@event.UserCommentsCount + 1);
        }

        /// <summary>
        /// Replaces the event's last status change reason and logs the old and new reason names.
        /// Unlike ChangeStatus, no workflow rule is checked.
        /// </summary>
        public void UpdateStatusChangeReason(Event @event, UpdateEventStatusChangeReasonInfo changeReasonInfo)
        {
            ValidationHelper.IsNotNull(@event, nameof(@event));
            ValidationHelper.IsNotNull(changeReasonInfo, nameof(changeReasonInfo));
            ValidationHelper.IsTrue(@event.Id > 0, nameof(@event.Id));

            var updateTime = this.timeService.GetCurrentUtcTimeInSeconds();

            // Precondition: the event must already carry a reason, because its Name is read below;
            // a null previous reason throws NullReferenceException before anything is saved.
            var previousReason = @event.LastStatusChangeReason;
            @event.LastStatusChangeReason = changeReasonInfo.NewChangeReason;

            var changeLog = new EventChangeLogEntry
                (
                    updateTime,
                    EventChangeLogEntryType.ChangeReason,
                    EventSource.User,
                    previousReason.Name.Value,
                    changeReasonInfo.NewChangeReason.Name.Value,
                    changeReasonInfo.UserComments,
                    changeReasonInfo.UserName
                );

            using(var repository = new DisposableObject<IEventRepository>(this.repositoryFactory.Create()))
            {
                repository.Object.Save(@event);
                repository.Object.LogChange(@event, changeLog);
                repository.Object.SaveChanges();
            }

            @event.UserCommentsCount = (@event.UserCommentsCount + 1);
        }

        /// <summary>
        /// Stage 1 builds a context per source, stage 2 runs each generator on its contexts, stage
        /// 3 merges and saves. A source that fails at any stage lands in the faulted list and is
        /// removed from sourcesContext, so later stages skip it.
        /// </summary>
        public EventComputationResults Compute(EventComputeOptions options)
        {

            {
                ValidationHelper.IsNotNull(options, nameof(options));

                // Frozen before the parallel stages read it from several threads.
                options.Freeze();

                var startTime = this.timeService.ConvertTimeToLocal(options.StartTime).ToString("g", CultureInfo.CurrentCulture);
                var endTime = this.timeService.ConvertTimeToLocal(options.EndTime).ToString("g", CultureInfo.CurrentCulture);
                options.Progress.Report(0, StringHelper.FormatInvariantCulture(EventsUIResources.StartingEventsComputation, startTime, endTime));

                var sources = options.Sources.Get(this.configuration);

                var faultedSources = new ConcurrentBag<EventDataGeneratorFaultedSource>();

                var list = sources.ToList();

                // One timestamp for the whole run, shared by context building, event merging and
                // saving, so all events touched in a run get the same detection time.
                var utcNow = this.timeService.GetCurrentUtcTimeInSeconds();
                // Each source gets its own list of old events. CreateContextDefinitionItem fills
                // it and ComputeEventData reads it, so no two threads write the same list.
                // ToDictionary throws if the same source appears twice.
                var sourceAndEvents = list.Select(s => s.Source).ToDictionary(description => description, description => new List<Event>());
                var sourcesContext = new List<EventDataGenerationContextSource>(list.Count);

                var level1IndentedProgress = new IndentedProgress(options.Progress);

                // Returning here also avoids the division by zero at the next step.
                if (list.Count == 0)
                {
                    level1IndentedProgress.Report(1, EventsUIResources.NoSourceToCompute);
                    options.Progress.Report(1, EventsUIResources.EventsComputationCompleted);
                    return new EventComputationResults(Array.Empty<EventDataGeneratorComputedSource>(), Array.Empty<EventDataGeneratorFaultedSource>());
                }

                // Three steps per source, one per stage. For 4 sources the step is 1 / 12 ≈ 0.0833
                // before MathHelper.Floor, and 12 steps bring the total near 1. A source that
                // fails in stage 1 contributes only one step, so the total can stay below 1 until
                // the final report of 1.
                var progressValueStep = MathHelper.Floor(1.0m / (list.Count * 3), 10);

                level1IndentedProgress.Report(EventsUIResources.InitializingEventsSources);

                decimal totalProgressValue = 0.0m;
                // The stages run in parallel, and adding to a decimal is not atomic.
                var progressSync = new object();

                // No value means -1, which ParallelOptions treats as no limit.
                var parallelOptions = new ParallelOptions();
                if (options.MaxDegreeOfParallelism.HasValue == true)
                    parallelOptions.MaxDegreeOfParallelism = options.MaxDegreeOfParallelism.Value;
                else
                    parallelOptions.MaxDegreeOfParallelism = -1;

                // Stage 1: a source whose context cannot be built is recorded as faulted and never
                // added to sourcesContext.
                list.ForEach
                        (
                            parallelOptions,
                            source =>
                            {
                                try
                                {
                                    lock (progressSync)
                                        totalProgressValue += progressValueStep;
                                    level1IndentedProgress.Report(totalProgressValue);

                                    var context = this.CreateContextDefinitionItem(source, options, sourceAndEvents[source.Source], utcNow);
                                    // List<T> is not thread-safe, so every add and remove on
                                    // sourcesContext goes through this lock.
                                    lock (sourcesContext)
                                        sourcesContext.Add(context);
                                }
                                catch (Exception ex)
                                {
                                    faultedSources.Add(new EventDataGeneratorFaultedSource(source.Source, ex));
                                }
                            }
                        );

                level1IndentedProgress.Report(EventsUIResources.EventsSourcesInitializationCompleted);

                level1IndentedProgress.Report(EventsUIResources.CalculatingEvents);

                // Concurrent because generator groups add entries in parallel. Add through
                // IDictionary throws on a duplicate key, which cannot happen since each context
                // belongs to exactly one group.
                IDictionary<EventDataGenerationContextSource, IReadOnlyList<EventData>> sourcesContextEventData = new ConcurrentDictionary<EventDataGenerationContextSource, IReadOnlyList<EventData>>();

                var level2IndentedProgress = new IndentedProgress(level1IndentedProgress);

                // Grouping by generator lets one generator handle all its non-periodic contexts in
                // a single Generate call. Contexts are ordered by entity name and then definition
                // name, so the generator gets a stable input order. GroupBy reads the whole list
                // before the first group is handed out, so removals below do not disturb this
                // enumeration.
                sourcesContext.GroupBy(sourceContext => sourceContext.Source.DataGenerator)
                                .ForEach
                                (
                                    parallelOptions,
                                    generator =>
                                            {
                                                try
                                                {
                                                    var eventData = this.GetEventData(generator.Key, options, generator.OrderBy(sourceContext => sourceContext.Entity.Name).ThenBy(sourceContext => sourceContext.Definition.Name.Value).ToArray());

                                                    foreach (var element in generator)
                                                    {
                                                        // Takes this source's slice of the generator's
                                                        // combined output by definition and entity.
                                                        sourcesContextEventData.Add(element, eventData.Get(element.Definition, element.Entity));

                                                        lock (progressSync)
                                                            totalProgressValue += progressValueStep;
                                                        level2IndentedProgress.Report(totalProgressValue, StringHelper.FormatCurrentCulture(EventsUIResources.GeneratorComputationSucceeded, element.ToString()));
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    // One exception faults every source of the generator
                                                    // group, even ones whose data was already added
                                                    // above, because the group shares one generator
                                                    // call.
                                                    foreach (var element in generator)
                                                    {
                                                        faultedSources.Add(new EventDataGeneratorFaultedSource(element.Source, ex));
                                                        lock (progressSync)
                                                            totalProgressValue += progressValueStep;
                                                        level2IndentedProgress.Report(totalProgressValue, StringHelper.FormatCurrentCulture(EventsUIResources.GeneratorComputationFailed, element.ToString()));
                                                    }

                                                    // Removing the group's contexts keeps stage 3 from
                                                    // reading data the failed group never produced.
                                                    lock (sourcesContext)
                                                    {
                                                        foreach (var element in generator)
                                                            sourcesContext.Remove(element);
                                                    }
                                                }
                                            }
                                );

                level1IndentedProgress.Report(EventsUIResources.EventsCalculationCompleted);
                level1IndentedProgress.Report(EventsUIResources.SavingEvents);

                var computedSources = new ConcurrentBag<EventDataGeneratorComputedSource>();

                // Stage 3: merges and saves each surviving context's data; the actual repository
                // writes inside ComputeEventData are serialised by saveSync.
                sourcesContext.ForEach
                    (
                        parallelOptions,
                         sourceContext =>
                            {
                                try
                                {
                                    lock (progressSync)
                                        totalProgressValue += progressValueStep;
                                    level1IndentedProgress.Report(totalProgressValue);

                                    // A new factory per context binds new events to this source's
                                    // definition and entity.
                                    var factory = new EventFactory(sourceContext, this.timeService, this.statusWorkflowFactory);
                                    // Every context left in sourcesContext has an entry from stage
                                    // 2, and its old-events list comes from stage 1.
                                    computedSources.Add(this.ComputeEventData(sourceContext, factory, sourcesContextEventData[sourceContext], sourceAndEvents[sourceContext.Source], utcNow));

                                    level2IndentedProgress.Report(totalProgressValue, StringHelper.FormatCurrentCulture(EventsUIResources.GeneratorComputationSucceeded, sourceContext.ToString()));
                                }
                                catch (Exception ex)
                                {
                                    // A save failure faults this source only; other sources keep
                                    // their own results.
                                    faultedSources.Add(new EventDataGeneratorFaultedSource(sourceContext.Source, ex));
                                    level2IndentedProgress.Report(totalProgressValue, StringHelper.FormatCurrentCulture(EventsUIResources.GeneratorComputationFailed, sourceContext.ToString()));

                                    lock (sourcesContext)
                                        sourcesContext.Remove(sourceContext);
                                }
                            }
                    );

                level1IndentedProgress.Report(EventsUIResources.EventsSaveCompleted);

                // Forces the final report to 1 whatever the accumulated total is.
                options.Progress.Report(1, EventsUIResources.EventsComputationCompleted);

                // Sort sources for serialization.
                return new EventComputationResults
                                (
                                    computedSources
                                        .OrderBy(source => source.Source.Entity.Name)
                                        .ThenBy(sourceContext => sourceContext.Source.Definition.Name.Value)
                                        .ToArray(),
                                    faultedSources
                                        .OrderBy(source => source.Source.Entity.Name)
                                        .ThenBy(source => source.Source.Definition.Name.Value).ToArray()
                                );
            }
        }
        [Obsolete("Dot not use. Use the GetChangeLogEntries() method")]
        public Page<EventHistoryEntry> GetHistory(Event @event, EventHistoryCriteria criteria)
        {
            // Kept for callers that want the older history shape; it is built entirely on
            // GetChangeLogEntries.
            ValidationHelper.IsNotNull(@event, nameof(@event));
            ValidationHelper.IsNotNull(criteria, nameof(criteria));
            ValidationHelper.IsTrue(@event.Id > 0, nameof(@event.Id));

            var changeLogCriteria = new EventChangeLogCriteria();
            // Only Status and UserComment entries are asked for, newest first, so GetHistoryAction
            // only sees these two types.
            changeLogCriteria.Types.AddRange(new EventChangeLogEntryType[] { EventChangeLogEntryType.Status, EventChangeLogEntryType.UserComment });
            changeLogCriteria.SortOrder = SortOrder.Descending;
            changeLogCriteria.EventId = @event.Id;

            // Paging is passed through unchanged, and the returned page keeps the change log's
            // TotalCount.
            changeLogCriteria.StartResults = criteria.StartResults;
            changeLogCriteria.MaxResults = criteria.MaxResults;

            var changeLogs = this.GetChangeLogEntries(changeLogCriteria);

            var entries = new List<EventHistoryEntry>();

            foreach (var changeLog in changeLogs)
            {
                var action = GetHistoryAction(changeLog);
                entries.Add(new EventHistoryEntry(changeLog.DateTime, changeLog.UserName, changeLog.Comment, action, changeLog.Source));
            }

            return new Page<EventHistoryEntry>(entries.ToArray(), changeLogs.TotalCount);
        }

        public Page<EventChangeLogEntry> GetChangeLogEntries(EventChangeLogCriteria criteria)
        {
            // Reads one page of change-log entries with a short-lived repository that is disposed
            // as the method returns.
            ValidationHelper.IsNotNull(criteria, null);

            using (var repository = new DisposableObject<IEventRepository>(this.repositoryFactory.Create()))
            {
                return repository.Object.FindChangeLogEntries(criteria);
            }
        }

        /// <summary>
        /// Writes only a UserComment log entry with empty old and new values. The event itself is
        /// not saved.
        /// </summary>
        public void AddUserComment(Event @event, EventUserComment userComment)
        {
            ValidationHelper.IsNotNull(@event, nameof(@event));
            ValidationHelper.IsTrue(@event.Id > 0, nameof(@event.Id));
            ValidationHelper.IsNotNull(userComment, nameof(userComment));
            // An empty comment string passes; only null is rejected.
            ValidationHelper.IsNotNull(userComment.Comment, nameof(userComment.Comment));

            using (var repository = new DisposableObject<IEventRepository>(this.repositoryFactory.Create()))
            {
                repository.Object.LogChange
                    (
                        @event,
                        new EventChangeLogEntry
                            (
                                this.timeService.GetCurrentUtcTimeInSeconds(),
                                EventChangeLogEntryType.UserComment,
                                EventSource.User,
                                String.Empty,
                                String.Empty,
                                userComment.Comment,
                                userComment.UserName
                            )
                    );
                repository.Object.SaveChanges();
            }

            // Adjusted after SaveChanges succeeds, so a failed write leaves the count unchanged.
            @event.UserCommentsCount = (@event.UserCommentsCount + 1);
        }

        /// <summary>
        /// A null definition returns the factory's default workflow definition instead of a
        /// per-definition one.
        /// </summary>
        public EventStatusWorkflowDefinition GetEventStatusWorkflowDefinition(EventDefinition definition)
        {
            if (definition == null)
                return this.statusWorkflowFactory.WorkflowDefinition;
            return this.statusWorkflowFactory.GetWorkflowDefinition(definition);
        }

        /// <summary>
        /// The first call caches all groups using empty criteria, and later calls filter that
        /// cache. GroupId keeps the matching group. Without IsDeleted, the cached group objects are
        /// returned as they are.
        /// </summary>
        public IReadOnlyCollection<EventStatusChangeReasonGroup> FindStatusChangeReasonGroups(EventStatusChangeReasonGroupCriteria criteria)
        {
            ValidationHelper.IsNotNull(criteria, nameof(criteria));

            if (this.statusChangeReasonGroups == null)
                this.statusChangeReasonGroups = this.statusChangeReasonManager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria());

            IEnumerable<EventStatusChangeReasonGroup> selectedGroups = this.statusChangeReasonGroups;
            if (criteria.GroupId.HasValue == true)
                selectedGroups = selectedGroups.Where(g => criteria.GroupId.Value == g.Definition.Id);

            if (criteria.IsDeleted.HasValue == false)
                return selectedGroups.ToArray();

            // With IsDeleted set, new group and status objects are built that hold only the
            // reasons with that flag, so the cache is not changed. A status keeps its place even
            // when none of its reasons remain.
            List<EventStatusChangeReasonGroup> result = new List<EventStatusChangeReasonGroup>();
            foreach (EventStatusChangeReasonGroup group in selectedGroups)
            {
                List<EventStatusChangeReasonStatus> filteredStatuses = new List<EventStatusChangeReasonStatus>();
                foreach (EventStatusChangeReasonStatus statusItem in group.Statuses)
                {
                    filteredStatuses.Add(new EventStatusChangeReasonStatus(statusItem.Status, statusItem.Reasons.Where(r => r.IsDeleted == criteria.IsDeleted.Value).ToArray()));
                }


                result.Add(new EventStatusChangeReasonGroup(group.Definition, filteredStatuses));
            }

            return result;
        }
        #endregion
        /// <summary>
        /// A Status entry's NewValue must be an EventStatus, since it is cast to read the status
        /// name. Any other type gets the added-comment text.
        /// </summary>
        private static LocalizableString GetHistoryAction(EventChangeLogEntry changeLog)
        {
            LocalizableString action;
            if (changeLog.Type == EventChangeLogEntryType.Status)
                action = ((EventStatus)changeLog.NewValue).Name;
            else
                action = LocalizableString.FromResource(() => EventsUIResources.AddedComment);

            return action;
        }

        /// <summary>
        /// Rebuilds an Event from one stored record. A missing entity throws, and a definition and
        /// entity pair with no configured source yields null, which the callers skip.
        /// </summary>
        private Event CreateEvent(IEventPersistenceInfo eventsInfo)
        {
            var entity = this.entityStore.GetEntity<EntityBase>(eventsInfo.EntityId);
            if (entity == null)
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EntityOfEventNotFound, eventsInfo.EntityId));

            var status = EventStatus.FromId(eventsInfo.StatusId);
            var definition = EventDefinition.FromId(eventsInfo.DefinitionId);

            if (this.configuration.GetSource(definition, entity) == null)
                return null;

            // The workflow is created at the stored status, so allowed transitions continue from
            // where the event was left.
            var @event = new Event(definition, entity, eventsInfo.DetectedTime, eventsInfo.StartTime, this.statusWorkflowFactory.Create(definition, status));
            @event.Id = eventsInfo.Id;
            @event.EndTime = eventsInfo.EndTime;
            @event.Quantification = eventsInfo.Quantification;
            @event.Severity = eventsInfo.Severity;
            @event.UserCommentsCount = eventsInfo.UserCommentsCount;
            @event.OccurrencesCount = eventsInfo.OccurrencesCount;
            // Reasons are resolved only when the record stores one; otherwise
            // LastStatusChangeReason keeps the Event default.
            if (eventsInfo.LastStatusChangeReasonId.HasValue == true)
                @event.LastStatusChangeReason = this.GetEventStatusChangeReason(eventsInfo.LastStatusChangeReasonId.Value);
            @event.LastStatusChangeDateTime = eventsInfo.LastStatusChangeDateTime;

            // Occurrences are cleared first so the event ends up holding exactly the stored
            // occurrences.
            @event.ClearOccurrences();
            @event.AddOccurrences(eventsInfo.Occurrences);

            // The record must also implement IEventChangeLogPersistenceInfo; the cast throws
            // InvalidCastException otherwise.
            @event.AddChangeLogEntries(((IEventChangeLogPersistenceInfo)eventsInfo).ChangeLogs);

            return @event;
        }
        /// <summary>
        /// Runs the generator once for all non-periodic contexts, then splits the output per
        /// context and orders it by time. A context's LastComputeTime moves to its latest data time
        /// and stays as it was when nothing was produced; for data at 10:00 and 10:05 it becomes
        /// 10:05.
        /// </summary>
        private IReadOnlyCollection<GeneratedEventDataSource> GetNonPeriodicEventData(IEventDataGenerator generator, EventComputeOptions info, IReadOnlyList<EventDataGenerationContextSource> sourcesContext)
        {
            var list = new List<GeneratedEventDataSource>();

            if (sourcesContext.Count > 0)
            {
                var context = new EventDataGenerationContext(this.application, info, sourcesContext);
                var contextEventData = generator.Generate(context);

                foreach (var sceContext in sourcesContext)
                {
                    var eventData = contextEventData.Get(sceContext.Definition, sceContext.Entity)
                                                    .OrderBy(d => d.Time);

                    var eventDataArray = eventData.ToArray();

                    var lastEventData = eventDataArray.LastOrDefault();
                    if (lastEventData != null)
                        sceContext.Source.Configuration.LastComputeTime = lastEventData.Time;

                    list.Add(new GeneratedEventDataSource(sceContext.Definition, sceContext.Entity, eventDataArray));
                }
            }

            return list;
        }

        /// <summary>
        /// Splits one generator's contexts into non-periodic and periodic ones and merges both
        /// results into one GeneratedEventData, which Compute then queries per definition and
        /// entity.
        /// </summary>
        private GeneratedEventData GetEventData(IEventDataGenerator generator, EventComputeOptions info, IReadOnlyList<EventDataGenerationContextSource> sourcesContext)
        {
            var list = new List<GeneratedEventDataSource>();

            list.AddRange(this.GetNonPeriodicEventData(generator, info, sourcesContext.Where(description => !description.IsPeriodic).ToArray()));
            
            list.AddRange(this.GetPeriodicEventData(generator, info, sourcesContext.Where(description => description.IsPeriodic).ToArray()));

            return new GeneratedEventData(list);
        }

        /// <summary>
        /// For each periodic context, the window is cut into intervals of the configured period,
        /// and the generator runs once per interval on a single-source context. The source's data
        /// from all intervals is then ordered by time.
        /// </summary>
        private IReadOnlyList<GeneratedEventDataSource> GetPeriodicEventData(IEventDataGenerator generator, EventComputeOptions info, IList<EventDataGenerationContextSource> sourcesContext)
        {
            var list = new List<GeneratedEventDataSource>();

            if (sourcesContext.Count > 0)
            {
                foreach (var source in sourcesContext)
                {
                    // Periodic contexts must carry a PeriodicEventDataGeneratorConfiguration; the
                    // cast throws otherwise.
                    var config = (PeriodicEventDataGeneratorConfiguration)source.Source.Configuration;

                    var sourceEventData = new List<EventData>();

                    var intervalTimeSequenceCreationOptions = new IntervalTimeSequenceCreationOptions(source.StartTime, source.EndTime, config.Period);
                    intervalTimeSequenceCreationOptions.IncludeStartIntervalOverlapped = true;
                    foreach (var interval in IntervalTimeHelper.CreateSequence(intervalTimeSequenceCreationOptions))
                    {
                        var context = new EventDataGenerationContext(this.application, info, new[] { new EventDataGenerationContextSource(source, interval.Start, interval.End) });

                        var contextEventData = generator.Generate(context);

                        sourceEventData.AddRange(contextEventData.Get(source.Definition, source.Entity));

                        // Advanced after every interval. If a later interval throws, the in-memory
                        // value stays at the last completed interval's end, and it is persisted
                        // only if ComputeEventData runs for this source.
                        config.LastComputeTime = interval.End;
                    }

                    var eventData = sourceEventData.OrderBy(d => d.Time);
                    var eventDataArray = eventData.ToArray();

                    list.Add(new GeneratedEventDataSource(source.Definition, source.Entity, eventDataArray));
                }
            }

            return list;
        }

        /// <summary>
        /// Reads each registered source's stored configuration and copies only its LastComputeTime
        /// into the in-memory configuration.
        /// </summary>
        private void InitializeEventDataGeneratorConfiguration()
        {
            using (var repository = new DisposableObject<IEventRepository>(this.repositoryFactory.Create()))
            {
                foreach (var source in this.configuration.Sources)
                {
                    var eventDataGeneratorConfigurationInfo = repository.Object.GetDataGeneratorConfiguration(source);
                    source.Configuration.LastComputeTime = eventDataGeneratorConfigurationInfo.LastComputeTime;
                }
            }
        }

        /// <summary>
        /// Builds the generation window for one source, collects its existing events and loads its
        /// time-series inputs.
        /// </summary>
        private EventDataGenerationContextSource CreateContextDefinitionItem(EventComputeOptionsSourceOptions sourceOptions, EventComputeOptions info, List<Event> oldEvents, DateTime utcNow)
        {
            // A per-source start overrides the run's start time.
            var startTime = sourceOptions.StartTime.HasValue ? sourceOptions.StartTime.Value : info.StartTime;
            if (sourceOptions.Source.IsPeriodic == true)
            {
                // A periodic source can only move back to an earlier LastComputeTime: requested
                // 12:00 with last compute 09:00 starts at 09:00, while a later LastComputeTime
                // leaves 12:00.
                if (sourceOptions.Source.Configuration.LastComputeTime.HasValue == true)
                    startTime = startTime.Min(sourceOptions.Source.Configuration.LastComputeTime.Value);
            }

            var endTime = sourceOptions.EndTime.HasValue ? sourceOptions.EndTime.Value : info.EndTime;

            // Existing events are searched over the run's global window rather than this source's
            // window. They go into this source's shared list, which ComputeEventData later treats
            // as the old events.
            var events = this.GetExistingEvents(sourceOptions.Source, info.GlobalStartTime, info.GlobalEndTime);
            oldEvents.AddRange(events);

            var interval = new FiniteIntervalTime(startTime, endTime);
            // The window widens to cover stored occurrences that overlap it or end by its start
            // while still open. For a 10:00 to 11:00 window and an open occurrence 08:30 to 09:45,
            // the start becomes 08:30.
            var occurrences = events.SelectMany(e => e.Occurrences)
                            .Where(z => z.Interval.OverlapsWith(interval) || z.EndTime <= (startTime) && !z.IsClosed)
                            .ToList();
            if (occurrences.Any())
            {
                // Uses the first and last occurrence in list order, not the minimum and maximum
                // over all of them.
                startTime = occurrences.First().StartTime.Min(startTime);

                var lastOccurrence = occurrences.Last();
                endTime = lastOccurrence.EndTime.Max(endTime);
            }

            var builder = new TimeSeriesInputsDataSamplesBuilder();

            foreach (var tsDependency in sourceOptions.Source.TimeSeriesDepencencies)
            {
                // Each dependency reads further back by its BeforeDuration; a 09:00 start with 30
                // minutes gives 08:30.
                DateTime timeSeriesStartTime = startTime - tsDependency.BeforeDuration;

                var query = new IntervalTimeSeriesQuery(timeSeriesStartTime, endTime);
                // Samples of any quality other than Ok are dropped before the beginning-sample
                // check.
                var samples = tsDependency.TimeSeries.GetDataSamplesInternal(query).Where(ds => ds.Quality == DataSampleQuality.Ok).ToList();

                if (tsDependency.IncludeBeginningDataSample)
                {
                    // When no sample falls exactly at the query start, the value at that instant
                    // is prepended so the generator has a starting value.
                    if (samples.Count == 0 || samples[0].Time > timeSeriesStartTime)
                    {
                        var instantQuery = new InstantTimeSeriesQuery(timeSeriesStartTime);
                        var candidateSample = tsDependency.TimeSeries.GetDataSampleInternal(instantQuery);
                        if(candidateSample == null)
                        {
                            // Without a value at that instant, a missing-quality sample stamped
                            // UtcMinValueInSeconds is inserted, so index 0 is always filled when
                            // this option is set.
                            candidateSample = tsDependency.TimeSeries.CreateMissingDataSample(DateTimeHelper.UtcMinValueInSeconds);
                        }
                        samples.Insert(0, candidateSample);
                    }
                }


                builder.Add(tsDependency.TimeSeries, samples);
            }

            return new EventDataGenerationContextSource(sourceOptions.Source, startTime, endTime, info, builder.Build());
        }

        /// <summary>
        /// Returns stored events for the source's definition and entity, opened ones included.
        /// Those starting by endTime are kept, plus one event starting after it.
        /// </summary>
        private IReadOnlyList<Event> GetExistingEvents(EventDataGeneratorSource source, DateTime startTime, DateTime endTime)
        {
            var result = new List<Event>();

            var criteria = new EventQuery();
            criteria.Definitions.Add(source.Definition);
            criteria.Entities.Add(source.Entity);
            criteria.StartTime = startTime;
            criteria.IncludeOpenedEvents = true;

            var events = this.Find(criteria);

            // Add events that start before the period end time.
            result.AddRange(events.Where(e => e.StartTime <= endTime));

            // Add the event that starts just after the period end time.
            var next = events.FirstOrDefault(e => e.StartTime > endTime);
            if (next != null)
                result.Add(next);

            return result;
        }
        /// <summary>
        /// Gives EventComputeManager a way to create new events for the one source it is computing.
        /// </summary>
        private sealed class EventFactory : IEventFactory
        {
            private readonly EventDataGenerationContextSource source;
            private readonly ITimeService timeService;
            private readonly IEventStatusWorkflowFactory workflowFactory;

            public EventFactory(EventDataGenerationContextSource source, ITimeService timeService, IEventStatusWorkflowFactory workflowFactory)
            {
                ValidationHelper.IsNotNull(source, nameof(source));
                ValidationHelper.IsNotNull(timeService, nameof(timeService));
                ValidationHelper.IsNotNull(workflowFactory, nameof(workflowFactory));

                this.source = source;
                this.timeService = timeService;
                this.workflowFactory = workflowFactory;
            }

            /// <summary>
            /// The start time must be UTC with no milliseconds. The detection time is read from the
            /// time service at creation, not the run's shared timestamp.
            /// </summary>
            public Event Create(DateTime startTime)
            {
                ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));
                ValidationHelper.HasNoMillisecond(startTime, nameof(startTime));

                // A null status asks the workflow factory for a workflow of a new event.
                return new Event(this.source.Definition, this.source.Entity, this.timeService.GetCurrentUtcTimeInSeconds(), startTime, this.workflowFactory.Create(this.source.Definition, null));
            }
        }

        /// <summary>
        /// Turns one source's generated data into changes and writes them in one SaveChanges under
        /// saveSync, then reports new, updated and removed events. The change computation runs
        /// outside the lock, and only the repository work is serialised.
        /// </summary>
        private EventDataGeneratorComputedSource ComputeEventData(EventDataGenerationContextSource source, IEventFactory eventFactory, IReadOnlyList<EventData> eventDataList, List<Event> oldEvents, DateTime utcNow)
        {
            var cultureInfo = source.ComputeOptions.UserCommentUICulture;
            var resourceManager = EventsUIResources.ResourceManager;

            var eventComputeManager = new EventComputeManager(utcNow, this.configuration);

            var startTime = source.StartTime;
            var endTime = source.EndTime;

            var eventChanges = eventComputeManager.ComputeEventOccurrence(source, eventFactory, eventDataList, oldEvents);

            // Each event merged into another is keyed here; ToDictionary throws if one event
            // appears in two merge lists.
            var sourceMergedEvents = eventChanges.EventToSave.SelectMany(es => es.EventToMerge).ToDictionary(e => e, e => new List<EventChangeLogEntry>());

            using (var repository = new DisposableObject<IEventRepository>(this.repositoryFactory.Create()))
            {
                lock (this.saveSync)
                {
                    foreach (var mergedEvent in sourceMergedEvents)
                    {
                        // Merged events' change logs are read before any deletion, so their
                        // history can be copied onto the surviving event.
                        var changeLogs = repository.Object.FindChangeLogEntries(new EventChangeLogCriteria() { EventId = mergedEvent.Key.Id });
                        sourceMergedEvents[mergedEvent.Key].AddRange(changeLogs);
                    }

                    foreach (var eventToDelete in eventChanges.EventToDelete)
                    {
                        repository.Object.Delete(eventToDelete);
                    }

                    foreach (var eventToSave in eventChanges.EventToSave)
                    {
                        // For an existing event (updated or a new base event) reset all the statuses
                        // from the last to the event initial status
                        if ((eventToSave.IsNewEvent == false) && (source.ComputeOptions.ShouldResetEventStatus == true))
                        {
                            eventToSave.Event.StatusWorkflow.Reset();
                            // The detection time moves to the run's shared timestamp, so a reset
                            // event reads as newly detected.
                            eventToSave.Event.DetectedTime = utcNow;
                        }

                        foreach (var removedEvent in eventToSave.EventToMerge)
                        {
                            // Each merged event's history is logged on the surviving event, and
                            // then the merged event is deleted.
                            var eventChangeLogs = sourceMergedEvents[removedEvent];
                            eventChangeLogs.ForEach
                                                    (
                                                    log =>
                                                    {
                                                        repository.Object.LogChange(eventToSave.Event, log);
                                                    }
                                                );
                            repository.Object.Delete(removedEvent);
                        }

                        repository.Object.Save(eventToSave.Event);

                        // The comment text uses UserCommentUICulture, while its dates use the
                        // current culture. Those dates are the source's compute window, not the
                        // event's own times.
                        if (source.ComputeOptions.LogEventChangesInUserComment == true)
                        {
                            if (eventToSave.IsNewEvent)
                            {
                                string st = this.timeService.ConvertTimeToLocal(startTime).ToString("g", CultureInfo.CurrentCulture);
                                string et = this.timeService.ConvertTimeToLocal(endTime).ToString("g", CultureInfo.CurrentCulture);
                                string comment = string.Format(cultureInfo, resourceManager.GetString("EventAdded", cultureInfo), st, et);
                                var changeLog = new EventChangeLogEntry(utcNow, EventChangeLogEntryType.UserComment, EventSource.System, String.Empty, String.Empty, comment, source.ComputeOptions.CommentsUserName);
                                repository.Object.LogChange(eventToSave.Event, changeLog);
                            }
                            else
                            {
                                // Existing events get a summary of what changed in their
                                // occurrences and merges.
                                var changeLog = this.BuildExistingEventLogChange(eventToSave, source);
                                repository.Object.LogChange(eventToSave.Event, changeLog);
                            }
                        }

                        if (eventToSave.QuantificationHasChanged == true)
                        {
                            // Logged whenever quantification changed, independent of the comment
                            // option. It is stamped with a fresh current time rather than utcNow.
                            var changeLog = new EventChangeLogEntry(this.timeService.GetCurrentUtcTimeInSeconds(), EventChangeLogEntryType.Quantification, EventSource.System, eventToSave.OldQuantification, eventToSave.Event.Quantification);
                            repository.Object.LogChange(eventToSave.Event, changeLog);
                        }
                    }

                    // Persists the source's LastComputeTime once, even when no event is saved,
                    // inside the same transaction.
                    if (source.Source.Configuration.LastComputeTime.HasValue)
                        repository.Object.SaveDataGeneratorConfiguration(source.Source, new EventDataGeneratorConfigurationInfo(source.Source.Configuration.LastComputeTime));

                    // Deletes, merges, saves, logs and LastComputeTime are committed together
                    // here.
                    repository.Object.SaveChanges();
                }
            }

            // All old modified events are deleted and recreated using the base event
            var events = new List<Event>();
            // The removed list holds both explicitly deleted events and merged ones; both are
            // already deleted in storage.
            events.AddRange(eventChanges.EventToDelete);
            // Merged event have already been removed
            events.AddRange(eventChanges.EventToSave.SelectMany(es => es.EventToMerge));

            return new EventDataGeneratorComputedSource
                        (
                            source.Source,
                            source.StartTime,
                            source.EndTime,
                            eventChanges.EventToSave.Where(es => es.IsNewEvent).Select(e => e.Event).ToList(),
                            eventChanges.EventToSave.Where(es => es.IsNewEvent == false).Select(e => e.Event).ToList(),
                            events
                        );
        }

        /// <summary>
        /// Builds a localized comment: a header with the source window, then a count for each kind
        /// of change that occurred. For 2 added occurrences and 1 merged event, only the added and
        /// merged lines follow the header.
        /// </summary>
        private EventChangeLogEntry BuildExistingEventLogChange(EventSaveChanges eventChanges, EventDataGenerationContextSource source)
        {
            var cultureInfo = source.ComputeOptions.UserCommentUICulture;
            var resourceManager = EventsUIResources.ResourceManager;

            var st = this.timeService.ConvertTimeToLocal(source.StartTime).ToString("g", CultureInfo.CurrentCulture);
            var et = this.timeService.ConvertTimeToLocal(source.EndTime).ToString("g", CultureInfo.CurrentCulture);

            var comment = new StringBuilder(string.Format(cultureInfo, resourceManager.GetString("RecomputationEventChanges", cultureInfo), st, et));

            if (eventChanges.AddedOccurrences.Any())
                comment.AppendLine(string.Format(cultureInfo, resourceManager.GetString("OccurrencesAdded", cultureInfo), eventChanges.AddedOccurrences.Count));

            if (eventChanges.DeletedOccurrences.Any())
                comment.AppendLine(string.Format(cultureInfo, resourceManager.GetString("OccurrencesDeleted", cultureInfo), eventChanges.DeletedOccurrences.Count));

            if (eventChanges.UpdatedOccurrences.Any())
                comment.AppendLine(string.Format(cultureInfo, resourceManager.GetString("OccurrencesModified", cultureInfo), eventChanges.UpdatedOccurrences.Count));

            if (eventChanges.EventToMerge.Any())
                comment.AppendLine(string.Format(cultureInfo, resourceManager.GetString("EventsMerged", cultureInfo), eventChanges.EventToMerge.Count));

            return new EventChangeLogEntry(this.timeService.GetCurrentUtcTimeInSeconds(), EventChangeLogEntryType.UserComment, EventSource.System, String.Empty, String.Empty, comment.ToString(), source.ComputeOptions.CommentsUserName);
        }
        #region Helpers

        /// <summary>
        /// Handed to each dependent entity in the constructor. Every registration binds the
        /// generator to that entity and adds it as a source in the shared configuration.
        /// </summary>
        private class EntityEventDataGeneratorMethodDependencies
            : IEventDependencies
        {
            private readonly EntityBase entity;
            private readonly EventManagerConfiguration configuration;

            public EntityEventDataGeneratorMethodDependencies(EntityBase entity, EventManagerConfiguration configuration)
            {
                ValidationHelper.IsNotNull(entity, nameof(entity));
                ValidationHelper.IsNotNull(configuration, nameof(configuration));

                this.entity = entity;
                this.configuration = configuration;
            }

            #region IEventDependencies (methods)

            /// <summary>
            /// A plain delegate is wrapped so the compute stages can call it as any other
            /// IEventDataGenerator.
            /// </summary>
            public IEventDataGeneratorSource RegisterEventDataGenerator(EventDefinition definition, EventDataGeneratorMethod method)
            {
                ValidationHelper.IsNotNull(definition, nameof(definition));
                ValidationHelper.IsNotNull(method, nameof(method));

                return this.configuration.RegisterSource(definition, new EventDataGeneratorMethodWrapper(method), this.entity);
            }


            /// <summary>
            /// The period must be positive and whole seconds. It is stored in a periodic
            /// configuration, which GetPeriodicEventData later casts back to split the window.
            /// </summary>
            public IEventDataGeneratorSource RegisterEventDataGenerator(EventDefinition definition, PeriodicEventDataGeneratorMethod method, TimeSpan period)
            {
                ValidationHelper.IsNotNull(definition, nameof(definition));
                ValidationHelper.IsNotNull(method, nameof(method));
                ValidationHelper.IsGreaterThan(period, TimeSpan.Zero, null);
                ValidationHelper.HasNoMillisecond(period, nameof(period));

                var eventDataGeneratorOptions = new PeriodicEventDataGeneratorConfiguration(period);
                return this.configuration.RegisterPeriodicSource(definition, new PeriodicEventDataGeneratorMethodWrapper(method), this.entity, eventDataGeneratorOptions);
            }

            #endregion

            /// <summary>
            /// Adapts a delegate that yields a sequence of event data to IEventDataGenerator.
            /// </summary>
            private class EventDataGeneratorMethodWrapper
                : IEventDataGenerator
            {
                private readonly EventDataGeneratorMethod method;

                public EventDataGeneratorMethodWrapper(EventDataGeneratorMethod method)
                {
                    ValidationHelper.IsNotNull(method, nameof(method));

                    this.method = method;
                }

                #region IEventDataGenerator (methods)

                public GeneratedEventData Generate(EventDataGenerationContext context)
                {
                    ValidationHelper.IsNotNull(context, nameof(context));

                    // Only the first context source is passed to the delegate, and the result is
                    // attributed to that source's definition and entity.
                    return new GeneratedEventData(new[] { new GeneratedEventDataSource(context.Sources[0].Definition, context.Sources[0].Entity, this.method(context.Sources[0])) });
                }

                #endregion
            }

            /// <summary>
            /// Adapts a delegate that yields one event data per call. GetPeriodicEventData calls it
            /// once per interval, with a single-source context.
            /// </summary>
            private class PeriodicEventDataGeneratorMethodWrapper
                : IEventDataGenerator
            {
                private readonly PeriodicEventDataGeneratorMethod method;

                public PeriodicEventDataGeneratorMethodWrapper(PeriodicEventDataGeneratorMethod method)
                {
                    ValidationHelper.IsNotNull(method, nameof(method));

                    this.method = method;
                }

                #region IEventDataGenerator (methods)

                public GeneratedEventData Generate(EventDataGenerationContext context)
                {
                    ValidationHelper.IsNotNull(context, nameof(context));

                    // The single result is wrapped in a one-element array so it fits the same
                    // GeneratedEventDataSource shape as the non-periodic wrapper.
                    return new GeneratedEventData(new[] { new GeneratedEventDataSource(context.Sources[0].Definition, context.Sources[0].Entity, new[] { this.method(context.Sources[0]) }) });
                }

                #endregion
            }
        }

        #endregion
    }
}
