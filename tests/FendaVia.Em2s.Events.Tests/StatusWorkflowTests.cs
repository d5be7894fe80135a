/*
 * Drives an event manager over events that EventsRun computes and finds back. Tests change
 * statuses through a query, through one event and through the event's own workflow, then check the
 * in-memory event, the stored row from a fresh Find and the change log. Each refused change must
 * leave all three as they were. The workflow is the fixed one of TestHost: New to Acknowledged to
 * Closed, and nothing else. TestClock replaces the host's time service, so the stored change times
 * are the ones the test sets.
 */
using FendaVia.Em2s.Planification;

namespace FendaVia.Em2s.Events.Tests
{
    /// <summary>
    /// Status changes, the status change reason and the workflow definition, on
    /// events that Compute produced and Find returned.
    /// </summary>
    public class StatusWorkflowTests
    {
        [Fact]
        public void ChangesTheStatusOfAllEventsThatAQueryFindsAndOfOneEvent()
        {
            using var run = new EventsRun(2);

            // The query matches both events, and New to Acknowledged is a workflow transition, so
            // both change.
            run.Manager.ChangeStatus(run.Query(), new EventStatusChangeInfo(TestHost.Acknowledged));
            var found = run.Manager.Find(run.Query());
            Assert.All(found, e => Assert.Same(TestHost.Acknowledged, e.Status));

            // Find sorts by start time ascending, so found[0] is meter M0's event (peak at hour
            // 1). Only it is closed, which gives Closed, Acknowledged in that order.
            run.Manager.ChangeStatus(found[0], new EventStatusChangeInfo(TestHost.Closed));
            Assert.Equal(new[] { TestHost.Closed, TestHost.Acknowledged }, run.Manager.Find(run.Query()).Select(e => e.Status));

            // Closed -> Acknowledged is no transition of the workflow.
            var closed = run.Query();
            // Filtering the query on Closed narrows it to the single event closed above.
            closed.Status.Add(TestHost.Closed);
            Assert.Throws<InvalidOperationException>(() => run.Manager.ChangeStatus(closed, new EventStatusChangeInfo(TestHost.Acknowledged)));
        }

        [Fact]
        public void UpdatesTheStatusChangeReasonSavedThroughTheReasonManager()
        {
            using var run = new EventsRun(1);
            // The reasons come back sorted by Order, so wrong is "Heater left on" (Order 1) and
            // right is "Sensor fault" (Order 2).
            var (wrong, right) = run.SaveReasons();
            var @event = run.Events[0];
            run.Manager.ChangeStatus(@event, new EventStatusChangeInfo(TestHost.Acknowledged) { ChangeReason = wrong });

            // The change log entry of this update keeps the reason texts: the old reason as
            // OldValue, the new one as NewValue.
            run.Manager.UpdateStatusChangeReason(@event, new UpdateEventStatusChangeReasonInfo(right, "Mistyped", "chief"));

            Assert.Same(right, @event.LastStatusChangeReason);
            // The stored row must carry the new reason id, not only the event object in memory.
            Assert.Equal(right.Id, run.Manager.Find(run.Query()).Single().LastStatusChangeReason.Id);
            var entry = run.Manager.GetChangeLogEntries(new EventChangeLogCriteria { EventId = @event.Id, Types = { EventChangeLogEntryType.ChangeReason } }).Single();
            Assert.Equal(("Heater left on", "Sensor fault", "Mistyped", "chief", EventSource.User), (entry.OldValue, entry.NewValue, entry.Comment, entry.UserName, entry.Source));
        }

        [Fact]
        public void ReadsTheStatusWorkflowDefinitionWithAndWithoutAnEventDefinition()
        {
            using var run = new EventsRun(1);

            // The workflow factory was built with TestHost.Workflow, so the same instance comes
            // back with a definition and with null.
            Assert.Same(TestHost.Workflow, run.Manager.GetEventStatusWorkflowDefinition(run.Definition));
            Assert.Same(TestHost.Workflow, run.Manager.GetEventStatusWorkflowDefinition(null));
#pragma warning disable CS0618 // the obsolete extension is still part of the public surface
            // The cast to the interface reaches the obsolete parameterless extension instead of
            // the class method.
            Assert.Same(TestHost.Workflow, ((IEventManager)run.Manager).GetEventStatusWorkflowDefinition());
#pragma warning restore CS0618
        }

        [Fact]
        public void AnEventFoundBackOffersTheTransitionsOfItsStatus()
        {
            using var run = new EventsRun(1);

            // A newly computed event is New, whose only outgoing transition leads to Acknowledged.
            Assert.Equal(new[] { TestHost.Acknowledged }, run.Events[0].GetNextPossibleTransitions());
            run.Manager.ChangeStatus(run.Events[0], new EventStatusChangeInfo(TestHost.Acknowledged));
            var acknowledged = run.Manager.Find(run.Query()).Single();
            Assert.Equal(new[] { TestHost.Closed }, acknowledged.GetNextPossibleTransitions());
            run.Manager.ChangeStatus(acknowledged, new EventStatusChangeInfo(TestHost.Closed));
            // Closed has no outgoing transition in the workflow, so the list is empty.
            Assert.Empty(run.Manager.Find(run.Query()).Single().GetNextPossibleTransitions());
        }

        [Fact]
        public void AnAllowedStatusChangeIsStoredAndLoggedWithItsOldAndNewStatus()
        {
            using var run = new EventsRun(1);
            var (reason, _) = run.SaveReasons();
            var @event = run.Events[0];
            // Hour 50 differs from the clock's default of hour 24, so the asserts show that the
            // change time comes from this clock.
            run.Clock.Now = TestHost.At(50);

            run.Manager.ChangeStatus(@event, new EventStatusChangeInfo(TestHost.Acknowledged) { ChangeReason = reason, UserComments = "On site", UserName = "operator" });

            Assert.Equal((TestHost.Acknowledged, TestHost.At(50), reason), (@event.Status, @event.LastStatusChangeDateTime, @event.LastStatusChangeReason));
            // includeCounts makes Find load UserCommentsCount; the single "On site" comment counts
            // as 1.
            var stored = run.Manager.Find(run.Query(includeCounts: true)).Single();
            Assert.Equal((TestHost.Acknowledged, TestHost.At(50), reason.Id, 1), (stored.Status, stored.LastStatusChangeDateTime, stored.LastStatusChangeReason.Id, stored.UserCommentsCount));
            var entry = run.Manager.GetChangeLogEntries(new EventChangeLogCriteria { EventId = @event.Id, Types = { EventChangeLogEntryType.Status } }).Single();
            Assert.Equal((TestHost.At(50), EventSource.User, "On site", "operator"), (entry.DateTime, entry.Source, entry.Comment, entry.UserName));
            // Statuses are registered once, so the log holds the very same instances.
            Assert.Same(EventStatus.New, entry.OldValue);
            Assert.Same(TestHost.Acknowledged, entry.NewValue);
        }

        [Fact]
        public void AStatusTheWorkflowDoesNotAllowIsRefusedAndTheEventLeftAsItWas()
        {
            using var run = new EventsRun(1);
            var @event = run.Events[0];
            // The total before the refused change lets the assert at the end catch any log entry
            // written by a partial change.
            var logBefore = run.Manager.GetChangeLogEntries(new EventChangeLogCriteria()).TotalCount;

            Assert.Throws<InvalidOperationException>(() => run.Manager.ChangeStatus(@event, new EventStatusChangeInfo(TestHost.Closed) { UserComments = "Too early" }));

            // The event object keeps New and no change time; its comment count stays null because
            // it was found without counts.
            Assert.Equal((EventStatus.New, (DateTime?)null, (int?)null), (@event.Status, @event.LastStatusChangeDateTime, @event.UserCommentsCount));
            var stored = run.Manager.Find(run.Query(includeCounts: true)).Single();
            // Reading back with counts shows that no comment was stored for the refused change.
            Assert.Equal((EventStatus.New, (DateTime?)null, 0), (stored.Status, stored.LastStatusChangeDateTime, stored.UserCommentsCount));
            Assert.Equal(logBefore, run.Manager.GetChangeLogEntries(new EventChangeLogCriteria()).TotalCount);
        }

        [Fact]
        public void TheWorkflowOfAnEventMovesAlongItsTransitionsAndRefusesAnyOther()
        {
            using var run = new EventsRun(1);
            // Status changes made on the event's own workflow show on the event itself. A refused
            // change throws InvalidChangeEventStatusException.
            var workflow = run.Events[0].StatusWorkflow;

            Assert.Throws<InvalidChangeEventStatusException>(() => workflow.ChangeStatus(new EventStatusChangeInfo(TestHost.Closed)));
            Assert.Same(EventStatus.New, workflow.CurrentStatus);
            workflow.ChangeStatus(new EventStatusChangeInfo(TestHost.Acknowledged));
            Assert.Same(TestHost.Acknowledged, run.Events[0].Status);
            // No transition leads back to New.
            Assert.Throws<InvalidChangeEventStatusException>(() => workflow.ChangeStatus(new EventStatusChangeInfo(EventStatus.New)));
            Assert.Same(TestHost.Acknowledged, workflow.CurrentStatus);
        }

        [Fact]
        public void AnEventNotYetStoredGetsNoStatusChangeNorReasonUpdate()
        {
            using var run = new EventsRun(1);
            // Built directly and never saved, so the manager refuses it with ArgumentException.
            var unsaved = new Event(run.Definition, run.Meters[0], TestHost.At(0), TestHost.At(0), run.Host.Application.GetService<IEventStatusWorkflowFactory>().Create(run.Definition, null));
            // A reason that was never saved through the reason manager.
            var reason = new EventStatusChangeReason(1, LocalizableString.FromString("Any"), 0);

            Assert.Throws<ArgumentException>(() => run.Manager.ChangeStatus(unsaved, new EventStatusChangeInfo(TestHost.Acknowledged)));
            Assert.Throws<ArgumentException>(() => run.Manager.UpdateStatusChangeReason(unsaved, new UpdateEventStatusChangeReasonInfo(reason)));
            // The refusal leaves the unsaved event at New.
            Assert.Same(EventStatus.New, unsaved.Status);
        }
    }

    /// <summary>
    /// A clock the test sets, so log entries get the times the test chooses.
    /// </summary>
    internal sealed class TestClock : ITimeService
    {
        /// <summary>
        /// Hour 24 is later than every hour that a run computes.
        /// </summary>
        public DateTime Now { get; set; } = TestHost.At(24);

        /// <summary>
        /// Returns Now as set, with no rounding.
        /// </summary>
        public DateTime GetCurrentUtcTimeInSeconds() => Now;

        /// <summary>
        /// Treats local time as UTC, so the times the tests compare need no offset.
        /// </summary>
        public DateTime ConvertTimeToLocal(DateTime utcTime) => utcTime;
    }

    /// <summary>
    /// The host with one meter per event (meter i has power 150 at hour i + 1, else 50), the events
    /// computed over the hours and found back, earliest first.
    /// </summary>
    internal sealed class EventsRun : IDisposable
    {
        /// <summary>
        /// The group registration is process-wide; TryFromId reuses it, so it is registered only
        /// once, whichever run needs it first.
        /// </summary>
        private static readonly EventStatusChangeReasonGroupDefinition ReasonGroup =
            EventStatusChangeReasonGroupDefinition.TryFromId(213) ?? EventStatusChangeReasonGroupDefinition.Register(213, LocalizableString.FromString("Status tests"));

        public EventsRun(int events)
        {
            Definition = TestHost.Define("Overload");
            // Meter i has events + 2 hourly values, with 150 only at hour i + 1. For events = 2:
            // M0 = 50,150,50,50 and M1 = 50,50,150,50, so each meter yields one event and they
            // start in meter order.
            Meters = Enumerable.Range(0, events).Select(i => new Meter("M" + i).With(Enumerable.Range(0, events + 2).Select(h => (double?)(h == i + 1 ? 150 : 50)).ToArray())).ToArray();
            foreach (var meter in Meters)
                meter.Register = (m, dependencies) => dependencies.RegisterEventDataGenerator(Definition, m.Over100).DependsOnTimeSeries(m.Power);
            Host = new TestHost(Meters);
            // Registered after the host's own time service; the tests expect change times equal to
            // Clock.Now.
            Host.Application.RegisterService<ITimeService>(Clock);
            Manager = Host.CreateManager();
            // Computes from hour 0 to hour events + 1, which covers every spike at hours 1 to
            // events.
            var results = Manager.Compute(new EventComputeOptions(TestHost.At(0), TestHost.At(events + 1), new EventComputeOptionsDefinitionsCriteria { Definitions = { Definition } }));
            Assert.Empty(results.FaultedSources);
            // Events found back are the stored ones, with ids, which status changes need.
            Events = Manager.Find(Query());
            // Exactly one event per meter.
            Assert.Equal(events, Events.Length);
        }

        public TestClock Clock { get; } = new TestClock();

        public EventDefinition Definition { get; }

        public Meter[] Meters { get; }

        public TestHost Host { get; }

        public EventManager Manager { get; }

        public Event[] Events { get; }

        /// <summary>
        /// A new query on each call, so a test can add filters (as with Closed) without changing
        /// other queries. Sorting by start time ascending puts meter Mi's event at index i.
        /// </summary>
        public EventQuery Query(bool includeCounts = false) => new EventQuery
        {
            Definitions = { Definition },
            IncludeUserCommentsCount = includeCounts,
            SortCriteria = EventQuerySortCriteria.StartTime,
            SortOrder = SortOrder.Ascending,
        };

        /// <summary>
        /// Saves two reasons for Acknowledged through the reason manager and reads them back through
        /// the event manager.
        /// </summary>
        public (EventStatusChangeReason, EventStatusChangeReason) SaveReasons()
        {
            // The reasons are passed with id 0; their ids are only known once they are read back
            // below.
            Host.Application.GetService<IEventStatusChangeReasonManager>().SaveStatusChangeReasonGroups(new[]
            {
                new EventStatusChangeReasonGroup(ReasonGroup, new[]
                {
                    new EventStatusChangeReasonStatus(TestHost.Acknowledged, new[]
                    {
                        new EventStatusChangeReason(0, LocalizableString.FromString("Heater left on"), 1),
                        new EventStatusChangeReason(0, LocalizableString.FromString("Sensor fault"), 2),
                    }),
                }),
            });
            // Sorting by Order fixes which reason comes first, whatever order the manager returns.
            var reasons = Manager.GetEventStatusChangeReasons(ReasonGroup, TestHost.Acknowledged).OrderBy(r => r.Order).ToArray();
            return (reasons[0], reasons[1]);
        }

        /// <summary>
        /// Deletes the host's database file.
        /// </summary>
        public void Dispose() => Host.Dispose();
    }
}
