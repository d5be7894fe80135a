/*
 * Covers starting an EventManager and the rules of Compute: how registered generators become
 * configuration sources, how runs of data over a threshold become events with occurrences, and how
 * later computes extend, merge, split, empty or delete them. Most tests build a Meter whose
 * generator flags values over 100 on its Power series, set the series with With (one value per
 * hour from hour 0), and create the manager on a TestHost. They then call the Compute, Find and
 * Log helpers at the end of the class. Compute results list added, updated and deleted events per
 * source, and Find returns stored events by start time, so indexes follow detection order.
 */
using static FendaVia.Em2s.Events.Tests.TestHost;

namespace FendaVia.Em2s.Events.Tests
{
    /// <summary>
    /// Starting the manager and computing events, then the rules of Compute.
    /// </summary>
    public class ComputeTests
    {
        [Fact]
        public void StartingTheManagerRegistersTheEntitiesSourcesRestoresTheirLastComputeTimeAndFreezesTheConfiguration()
        {
            var plain = Define("Plain");
            var periodic = Define("Periodic");
            var meter = new Meter("M");
            meter.Register = (m, dependencies) =>
            {
                // The plain source depends on Power and declares a one-hour BeforeDuration on that
                // dependency.
                dependencies.RegisterEventDataGenerator(plain, m.Over100).DependsOnTimeSeries(m.Power).TakeBefore(TimeSpan.FromHours(1));
                // Passing a period makes this source periodic.
                dependencies.RegisterEventDataGenerator(periodic, context => EventData.CreateEmpty(context.EndTime), TimeSpan.FromHours(1));
            };
            using var host = new TestHost(meter);
            // A stored row for the periodic source, written before the manager starts, gives it a
            // last compute time of hour 5; the plain source has no row and so none.
            host.Execute("INSERT INTO [EventDataGenerator] ([DefinitionId], [EntityId], [LastComputedTime]) VALUES (@definition, @entity, @time)",
                ("@definition", periodic.Id), ("@entity", meter.Id), ("@time", At(5)));

            // Starting the manager runs each meter's Register callback, filling the shared
            // configuration.
            host.CreateManager();

            var sources = host.ManagerConfiguration.Sources;
            Assert.Equal(2, sources.Count);
            var plainSource = sources.Single(s => s.Definition == plain);
            Assert.Same(meter, plainSource.Entity);
            Assert.False(plainSource.IsPeriodic);
            var dependency = Assert.Single(plainSource.TimeSeriesDepencencies);
            Assert.Same(meter.Power, dependency.TimeSeries);
            Assert.Equal(TimeSpan.FromHours(1), dependency.BeforeDuration);
            Assert.Null(plainSource.Configuration.LastComputeTime);
            var periodicSource = sources.Single(s => s.Definition == periodic);
            Assert.True(periodicSource.IsPeriodic);
            Assert.Equal(TimeSpan.FromHours(1), ((PeriodicEventDataGeneratorConfiguration)periodicSource.Configuration).Period);
            Assert.Equal(At(5), periodicSource.Configuration.LastComputeTime);
            // Once the manager has started, the configuration refuses further sources and
            // strategies.
            Assert.Throws<InvalidOperationException>(() => host.ManagerConfiguration.RegisterSource(Define("Late"), plainSource.DataGenerator, meter));
            Assert.Throws<InvalidOperationException>(() => host.ManagerConfiguration.RegisterEventCreationStrategy(new EventManagerConfigurationTests.AlwaysNewEvent()));
        }

        [Fact]
        public void ComputingAWindowStoresTheDetectedEventWithItsOccurrenceAndASystemComment()
        {
            var (meter, definition) = Over100Meter("Overload");
            // Values at hours 0 to 4; only hours 2 and 3 exceed 100.
            meter.With(80, 90, 120, 130, 95);
            using var host = new TestHost(meter);
            var manager = host.CreateManager();

            var results = Compute(manager, definition, At(0), At(4));

            Assert.True(results.IsSucceeded);
            var computed = Assert.Single(results.ComputedSources);
            var added = Assert.Single(computed.Added);
            Assert.Empty(computed.Updated);
            var stored = Assert.Single(Find(manager, definition));
            Assert.Equal(added.Id, stored.Id);
            // The event spans hour 2 to hour 4: it ends at the first datum back under the limit
            // (95 at hour 4), and its quantification is 130.
            Assert.Equal((At(2), At(4), 130.0, EventStatus.New), (stored.StartTime, stored.EndTime, stored.Quantification, stored.Status));
            var occurrence = Assert.Single(stored.Occurrences);
            Assert.Equal((At(2), At(4), 130.0), (occurrence.StartTime, occurrence.EndTime, occurrence.Quantification));
            // A fresh event's log holds only the system comment, logged with the UserComment type
            // under the test user.
            var comment = Assert.Single(Log(manager, stored));
            Assert.Equal((EventChangeLogEntryType.UserComment, EventSource.System, "tester"), (comment.Type, comment.Source, comment.UserName));
            Assert.StartsWith("Event added", comment.Comment);
        }

        [Fact]
        public void TwoRunsShareTheEventWhileItIsNewAndOpenASecondEventOnceItHasLeftNew()
        {
            var (meter, definition) = Over100Meter("Spikes");
            meter.With(80, 120, 80, 130, 80);
            using var host = new TestHost(meter);
            var manager = host.CreateManager();

            Compute(manager, definition, At(0), At(4));
            var first = Assert.Single(Find(manager, definition));
            // While the event is New, the second run joins it as a second occurrence instead of
            // opening a new event.
            Assert.Equal(new[] { (At(1), At(2)), (At(3), At(4)) }, first.Occurrences.Select(o => (o.StartTime, o.EndTime)));
            Assert.Equal(130, first.Quantification);

            // Acknowledging moves the event out of New, which decides the split below.
            manager.ChangeStatus(first, new EventStatusChangeInfo(Acknowledged));
            // The first five hours repeat and a run at hour 6 (150) is added; recomputing from
            // hour 0 re-detects the old runs into the acknowledged event and opens a New event for
            // the hour 6 run.
            meter.With(80, 120, 80, 130, 80, 80, 150, 80);
            var results = Compute(manager, definition, At(0), At(7));

            var events = Find(manager, definition);
            Assert.Equal(2, events.Length);
            Assert.Equal((first.Id, Acknowledged, 2), (events[0].Id, events[0].Status, events[0].Occurrences.Count));
            Assert.Equal((EventStatus.New, At(6), At(7)), (events[1].Status, events[1].StartTime, events[1].EndTime));
            Assert.Single(events[1].Occurrences);
            // Only the new event counts as Added.
            Assert.Equal(events[1].Id, Assert.Single(Assert.Single(results.ComputedSources).Added).Id);
        }

        [Fact]
        public void ALaterComputeThatExtendsARunLengthensTheOccurrenceAndTheEventAndLogsTheNewQuantification()
        {
            var meter = new Meter("M");
            var definition = EventDefinition.Create(Guid.NewGuid(), EventCategory.Process, LocalizableString.FromString("Peak"),
                    StandardEventQuantificationMethods.Max, StandardEventOccurrenceQuantificationMethods.Max)
                .WithSeverityMethod(StandardEventSeverityMethods.Default)
                .WithOccurrenceSeverityMethod(StandardOccurrenceSeverityMethods.Default)
                .Register();
            // Above 140 a datum is critical.
            meter.Register = (m, dependencies) => dependencies.RegisterEventDataGenerator(definition, context => m.Over100(context)
                    .Select(d => d.IsEmpty || d.Value <= 140 ? d : EventData.Create(d.Time, d.Value.Value, EventSeverity.Critical)))
                .DependsOnTimeSeries(m.Power);
            // First compute: 120, 130 and 140 at hours 1 to 3 form one run that reaches the window
            // end; 140 is not above 140, so the event stays Warning.
            meter.With(80, 120, 130, 140);
            using var host = new TestHost(meter);
            var manager = host.CreateManager();
            Compute(manager, definition, At(0), At(3));
            var before = Assert.Single(Find(manager, definition));
            Assert.Equal((At(1), At(3), 140.0, EventSeverity.Warning), (before.StartTime, before.EndTime, before.Quantification, before.Severity));

            meter.With(80, 120, 130, 140, 150, 80);
            // Computing only hours 3 to 5 picks up the run still open at hour 3 and carries it
            // through 150 at hour 4 to 80 at hour 5.
            var results = Compute(manager, definition, At(3), At(5));

            var computed = Assert.Single(results.ComputedSources);
            Assert.Empty(computed.Added);
            // Extending an existing event is reported as an update, not an addition.
            Assert.Equal(before.Id, Assert.Single(computed.Updated).Id);
            var after = Assert.Single(Find(manager, definition));
            Assert.Equal((before.Id, At(1), At(5), 150.0, EventSeverity.Critical), (after.Id, after.StartTime, after.EndTime, after.Quantification, after.Severity));
            var occurrence = Assert.Single(after.Occurrences);
            Assert.Equal((At(1), At(5), 150.0, EventSeverity.Critical), (occurrence.StartTime, occurrence.EndTime, occurrence.Quantification, occurrence.Severity));
            var log = Log(manager, after);
            var quantification = Assert.Single(log, e => e.Type == EventChangeLogEntryType.Quantification);
            // The quantification change is logged with its old and new values, 140 and 150, boxed
            // as object.
            Assert.Equal((EventSource.System, (object)140.0, (object)150.0), (quantification.Source, quantification.OldValue, quantification.NewValue));
            var recompute = Assert.Single(log, e => e.Type == EventChangeLogEntryType.UserComment && e.Comment.StartsWith("Recomputation"));
            Assert.Equal(EventSource.System, recompute.Source);
            // The recompute also adds a system comment that counts the modified occurrences.
            Assert.Contains("1 Occurrences Modified", recompute.Comment);
        }

        [Fact]
        public void DataThatJoinsTwoEventsMergesThemIntoOneThatCarriesTheAbsorbedEventsLog()
        {
            var (meter, definition) = Over100Meter("Gap");
            // Two runs, at hour 1 and hour 3, separated by 80 at hour 2.
            meter.With(80, 120, 80, 120, 80);
            using var host = new TestHost(meter);
            var manager = host.CreateManager();
            // Computing the runs separately, with an acknowledgement in between, makes them two
            // events, since the first has left New when the second is found.
            Compute(manager, definition, At(0), At(2));
            var first = Assert.Single(Find(manager, definition));
            manager.ChangeStatus(first, new EventStatusChangeInfo(Acknowledged));
            Compute(manager, definition, At(2), At(4));
            var second = Find(manager, definition)[1];
            manager.AddUserComment(second, new EventUserComment("second event note"));

            // Hour 2 now exceeds 100, so one run spans hours 1 to 4 and covers both events.
            meter.With(80, 120, 120, 120, 80);
            var results = Compute(manager, definition, At(0), At(4));

            var computed = Assert.Single(results.ComputedSources);
            // The later event is deleted, and the earlier one is kept and lengthened.
            Assert.Equal(second.Id, Assert.Single(computed.Deleted).Id);
            Assert.Equal(first.Id, Assert.Single(computed.Updated).Id);
            var merged = Assert.Single(Find(manager, definition));
            Assert.Equal((first.Id, At(1), At(4)), (merged.Id, merged.StartTime, merged.EndTime));
            var occurrence = Assert.Single(merged.Occurrences);
            Assert.Equal((At(1), At(4)), (occurrence.StartTime, occurrence.EndTime));
            var log = Log(manager, merged);
            // The absorbed event's user comment moves to the survivor along with a system comment
            // on the merge, and nothing stays under the deleted event's id.
            Assert.Contains(log, e => e.Comment == "second event note");
            Assert.Contains(log, e => e.Type == EventChangeLogEntryType.UserComment && e.Comment.Contains("1 merged successfully"));
            Assert.Empty(Log(manager, second));
        }

        [Fact]
        public void AnEventWhoseDataARecomputeRemovesLosesItsOccurrenceAndIsDeletedUnderTheDeleteStrategy()
        {
            var (meter, definition) = Over100Meter("Transient");
            // Hours 1 and 2 form a run that the flat data below removes.
            meter.With(80, 120, 130, 80, 80);
            using var host = new TestHost(meter);
            var manager = host.CreateManager();
            Compute(manager, definition, At(0), At(4));
            var detected = Assert.Single(Find(manager, definition));

            meter.With(80, 80, 80, 80, 80);
            // Under the default strategy the recompute keeps the event, now without occurrences.
            var kept = Assert.Single(Compute(manager, definition, At(0), At(4)).ComputedSources);

            Assert.Empty(kept.Deleted);
            var stored = Assert.Single(Find(manager, definition));
            Assert.Equal(detected.Id, stored.Id);
            Assert.Empty(stored.Occurrences);

            // The same recompute under the Delete strategy removes the now empty event.
            var deleted = Assert.Single(Compute(manager, definition, At(0), At(4), o => o.Strategy = EventComputationStrategy.Delete).ComputedSources);

            Assert.Equal(detected.Id, Assert.Single(deleted.Deleted).Id);
            Assert.Empty(Find(manager, definition));
        }

        [Fact]
        public void AGeneratorThatThrowsFaultsItsSourceWhileTheOtherSourcesCompute()
        {
            var definition = Define("Shared");
            var healthy = new Meter("A").With(80, 120, 80);
            healthy.Register = (m, dependencies) => dependencies.RegisterEventDataGenerator(definition, m.Over100).DependsOnTimeSeries(m.Power);
            var broken = new Meter("B").With(80, 120, 80);
            // This generator throws on every call.
            broken.Register = (m, dependencies) => dependencies.RegisterEventDataGenerator(definition, context => throw new InvalidOperationException("boom"));
            using var host = new TestHost(healthy, broken);
            var manager = host.CreateManager();
            var progress = new RecordingProgress();

            // Progress is recorded so the failure message can be checked.
            var results = Compute(manager, definition, At(0), At(2), o => o.Progress = progress);

            // One faulted source marks the whole result as failed, yet the healthy source's event
            // is still stored.
            Assert.False(results.IsSucceeded);
            var faulted = Assert.Single(results.FaultedSources);
            Assert.Same(broken, faulted.Source.Entity);
            Assert.Equal("boom", faulted.Exception.Message);
            var computed = Assert.Single(results.ComputedSources);
            Assert.Same(healthy, computed.Source.Entity);
            Assert.Single(computed.Added);
            Assert.Equal(healthy.Id, Assert.Single(Find(manager, definition)).Entity.Id);
            // Trim allows for padding around the progress message.
            Assert.Contains(progress.Reports, r => r.Message?.Trim() == "Failed computation for event generator [B].[Shared]");
        }

        [Fact]
        public void APeriodicSourceGeneratesOneDatumPerIntervalAndResumesFromItsStoredLastComputeTime()
        {
            var definition = Define("Hourly");
            // Collects each interval the generator is called with.
            var intervals = new List<(DateTime, DateTime)>();
            var meter = new Meter("M");
            meter.Register = (m, dependencies) => dependencies.RegisterEventDataGenerator(definition, context =>
            {
                // The lock guards the list in case the compute calls the generator from several
                // threads.
                lock (intervals)
                    intervals.Add((context.StartTime, context.EndTime));
                // Only the intervals ending at hours 2 and 3 yield a value; the rest yield an
                // empty datum at their end.
                return context.EndTime == At(2) || context.EndTime == At(3) ? EventData.Create(context.EndTime, 120) : EventData.CreateEmpty(context.EndTime);
            }, TimeSpan.FromHours(1));
            using var host = new TestHost(meter);
            var manager = host.CreateManager();

            // The window from 0:30 to 4:30 is cut into whole-hour intervals: the start moves back
            // to hour 0 and the end down to hour 4, giving four intervals.
            Compute(manager, definition, At(0).AddMinutes(30), At(4).AddMinutes(30));

            Assert.Equal(new[] { (At(0), At(1)), (At(1), At(2)), (At(2), At(3)), (At(3), At(4)) }, intervals);
            // Data at hours 2 and 3 followed by an empty datum at hour 4 give one occurrence from
            // hour 2 to hour 4.
            var occurrence = Assert.Single(Assert.Single(Find(manager, definition)).Occurrences);
            Assert.Equal((At(2), At(4), 120.0), (occurrence.StartTime, occurrence.EndTime, occurrence.Quantification));

            intervals.Clear();
            // A new manager on a fresh configuration registers the sources again and reads back
            // hour 4, the last compute time saved by the first run.
            var restarted = new EventManager(host.Application, new EventManagerConfiguration());
            Compute(restarted, definition, At(6), At(8));

            // Though asked for hours 6 to 8, the source resumes at hour 4, so the gap from hour 4
            // to hour 6 is computed too.
            Assert.Equal(new[] { (At(4), At(5)), (At(5), At(6)), (At(6), At(7)), (At(7), At(8)) }, intervals);
        }

        [Fact]
        public void ProgressIsReportedFromZeroToOneWithAStepPerSourceAndStage()
        {
            var (meter, definition) = Over100Meter("Tracked");
            meter.With(80, 120, 80);
            using var host = new TestHost(meter);
            var progress = new RecordingProgress();

            Compute(host.CreateManager(), definition, At(0), At(2), o => o.Progress = progress);

            // Distinct values only: the single source advances by 0.3333333333 per step, so three
            // steps sum to 0.9999999999, and a final report sets exactly 1.
            Assert.Equal(new[] { 0m, 0.3333333333m, 0.6666666666m, 0.9999999999m, 1m }, progress.Reports.Select(r => r.Value).Distinct());
            Assert.StartsWith("Computing. Start time: ", progress.Reports[0].Message);
            Assert.Contains(progress.Reports, r => r.Message?.Trim() == "Computed successfully event generator [M].[Tracked]");
        }

        [Fact]
        public void ShouldResetEventStatusBringsAChangedEventBackToTheInitialStatus()
        {
            var (meter, definition) = Over100Meter("Reset");
            meter.With(80, 120, 130, 80);
            using var host = new TestHost(meter);
            var manager = host.CreateManager();
            Compute(manager, definition, At(0), At(3));
            manager.ChangeStatus(Assert.Single(Find(manager, definition)), new EventStatusChangeInfo(Acknowledged));

            meter.With(80, 120, 140, 80);
            // A changed quantification alone leaves the status the user set.
            Compute(manager, definition, At(0), At(3));
            Assert.Equal(Acknowledged, Assert.Single(Find(manager, definition)).Status);

            meter.With(80, 120, 150, 80);
            // With ShouldResetEventStatus, the recompute returns the event to New.
            Compute(manager, definition, At(0), At(3), o => o.ShouldResetEventStatus = true);
            var reset = Assert.Single(Find(manager, definition));
            Assert.Equal((EventStatus.New, 150.0), (reset.Status, reset.Quantification));
        }

        /// <summary>
        /// Builds a meter named M with one non-periodic generator, the over-100 detector on its
        /// Power series, registered under a fresh definition.
        /// </summary>
        internal static (Meter, EventDefinition) Over100Meter(string name)
        {
            var definition = Define(name);
            var meter = new Meter("M");
            meter.Register = (m, dependencies) => dependencies.RegisterEventDataGenerator(definition, m.Over100).DependsOnTimeSeries(m.Power);
            return (meter, definition);
        }

        /// <summary>
        /// Limits the compute to one definition; configure edits the options before Compute, since
        /// they cannot be changed after it.
        /// </summary>
        internal static EventComputationResults Compute(EventManager manager, EventDefinition definition, DateTime start, DateTime end, Action<EventComputeOptions> configure = null)
        {
            var options = new EventComputeOptions(start, end, new EventComputeOptionsDefinitionsCriteria { Definitions = { definition } });
            configure?.Invoke(options);
            return manager.Compute(options);
        }

        /// <summary>
        /// Stored events of the definition with their occurrences, earliest start first, so index 0
        /// is the first event detected.
        /// </summary>
        internal static Event[] Find(EventManager manager, EventDefinition definition) =>
            manager.Find(new EventQuery { Definitions = { definition }, IncludeOccurrences = true, SortCriteria = EventQuerySortCriteria.StartTime, SortOrder = SortOrder.Ascending });

        /// <summary>
        /// The whole change log of one event in the default order, newest first.
        /// </summary>
        private static EventChangeLogEntry[] Log(EventManager manager, Event @event) =>
            manager.GetChangeLogEntries(new EventChangeLogCriteria { EventId = @event.Id }).ToArray();

        /// <summary>
        /// Records every progress report; the lock covers reports arriving from several compute
        /// threads.
        /// </summary>
        private sealed class RecordingProgress : IProgress
        {
            public List<(decimal Value, string Message)> Reports { get; } = new List<(decimal, string)>();

            public void Report(decimal value, string message)
            {
                lock (Reports)
                    Reports.Add((value, message));
            }
        }
    }
}
