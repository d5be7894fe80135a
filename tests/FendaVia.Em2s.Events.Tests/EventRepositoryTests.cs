/*
 * Tests how events are stored and found: first through an EventManager that computes events from
 * meter power series, then directly against SqlEventRepository. Events are built by NewEvent from
 * hour numbers passed to TestHost.At. Save commits them through one repository with one
 * SaveChanges, and Find reads them back through a fresh repository, so only committed data is
 * seen. The static definitions X, Y and Z and the workflow factory are shared by the whole class,
 * while each test owns a TestHost that is disposed at its end. Results are compared through Label,
 * the 1-based position of a found event in the test's own array.
 */
namespace FendaVia.Em2s.Events.Tests
{
    /// <summary>
    /// Finding events and their overlaps through EventManager, then the rules of SqlEventRepository as EventManager uses it.
    /// </summary>
    public class EventRepositoryTests
    {
        /// <summary>
        /// Builds each event's status workflow in NewEvent; with a null status the stored status
        /// comes back as New, as the save test asserts.
        /// </summary>
        private static readonly IEventStatusWorkflowFactory Workflows = new EventStatusWorkflowFactory(TestHost.Workflow);
        /// <summary>
        /// Static, so shared by every test in the class; tests tell their events apart by their own
        /// entities, ids or array positions.
        /// </summary>
        private static readonly EventDefinition X = TestHost.Define("Repository X");
        private static readonly EventDefinition Y = TestHost.Define("Repository Y");
        private static readonly EventDefinition Z = TestHost.Define("Repository Z");

        [Fact]
        public void FindsComputedEventsByEveryCriterionPagedAndSortedAndGetsOne()
        {
            // Named so that y sorts before x by definition name, the reverse of declaration order;
            // the sort by name below depends on it.
            var x = TestHost.Define("Repository B");
            var y = TestHost.Define("Repository A");
            // Each value is one hour from At(0): a is over 100 at hours 1, 2 and 5, b at hours 0
            // and 1, and c at hour 3, which gives one event per meter.
            var a = new Meter("A").With(50, 150, 150, 50, 50, 150, 50);
            var b = new Meter("B").With(150, 150, 50);
            var c = new Meter("C").With(50, 50, 50, 150, 50);
            a.Register = b.Register = (m, d) => d.RegisterEventDataGenerator(x, m.Over100).DependsOnTimeSeries(m.Power);
            c.Register = (m, d) => d.RegisterEventDataGenerator(y, m.Over100).DependsOnTimeSeries(m.Power);
            using var host = new TestHost(a, b, c);
            var manager = host.CreateManager();
            // Compute must succeed before anything can be found; an empty EventQuery then returns
            // every stored event.
            Assert.True(manager.Compute(new EventComputeOptions(TestHost.At(0), TestHost.At(6), new EventComputeOptionsDefinitionsCriteria { Definitions = { x, y } })).IsSucceeded);
            var all = manager.Find(new EventQuery());
            var ofA = all.Single(e => e.Entity == a);
            var ofB = all.Single(e => e.Entity == b);
            var ofC = all.Single(e => e.Entity == c);
            // Moves b's event out of New, so the Status filter below drops it.
            manager.ChangeStatus(ofB, new EventStatusChangeInfo(TestHost.Acknowledged));

            var today = DateTime.UtcNow.Date;
            // All criteria combine. b is out by status, which leaves a (start hour 1) and c (start
            // hour 3); sorted by start time, skipping one and taking one leaves only c. The
            // detected range spans a day on either side of today's UTC date, so events detected
            // during this run fall inside it.
            var query = new EventQuery
            {
                Definitions = { x, y }, Entities = { a, b, c }, Status = { EventStatus.New }, Severities = { EventSeverity.Warning },
                StartTime = TestHost.At(0), EndTime = TestHost.At(6), DetectedTime = new IntervalTime(today.AddDays(-1), today.AddDays(1)),
                SortCriteria = EventQuerySortCriteria.StartTime, SortOrder = SortOrder.Ascending, StartResults = 1, MaxResults = 1,
            };
            // Ids filter too, but here they admit all three events, so the other criteria decide.
            query.Ids.Add(ofA.Id);
            query.Ids.Add(ofB.Id);
            query.Ids.Add(ofC.Id);

            Assert.Equal(new[] { ofC.Id }, manager.Find(query).Select(e => e.Id));
            // Name order puts c's y ("Repository A") first; the two x events then come b, which
            // starts at hour 0, before a, which starts at hour 1.
            var byName = manager.Find(new EventQuery { SortCriteria = EventQuerySortCriteria.DefinitionName, SortOrder = SortOrder.Ascending });
            Assert.Equal(new[] { ofC.Id, ofB.Id, ofA.Id }, byName.Select(e => e.Id));
            // Get returns one event with its occurrences loaded: a runs from hour 1 to hour 6 with
            // two occurrences.
            var got = manager.Get(ofA.Id);
            Assert.Equal((TestHost.At(1), TestHost.At(6), 2), (got.StartTime, got.EndTime, got.Occurrences.Count));
            // Get with an id that no event has returns null.
            Assert.Null(manager.Get(ofC.Id + 100));
        }

        [Fact]
        public void FindsComputedEventsOverlappingOnTheSamePeriodOfAnotherYear()
        {
            // a is over 100 at hours 1-3, which gives an event from At(1) to At(4).
            var a = new Meter("A").With(50, 150, 150, 150, 50);
            var b = new Meter("B");
            // b's series lies a year earlier and is over 100 at hours 2-3, so its event starts at
            // At(2) one year back.
            double[] lastYear = { 50, 50, 150, 150, 50 };
            for (int hour = 0; hour < lastYear.Length; hour++)
            {
                b.Power.Add(TestHost.At(hour).AddYears(-1), lastYear[hour]);
            }
            a.Register = b.Register = (m, d) => d.RegisterEventDataGenerator(X, m.Over100).DependsOnTimeSeries(m.Power);
            using var host = new TestHost(a, b);
            var manager = host.CreateManager();
            // The compute range starts a year back so that b's event is computed too.
            Assert.True(manager.Compute(new EventComputeOptions(TestHost.At(0).AddYears(-1), TestHost.At(5), new EventComputeOptionsDefinitionsCriteria { Definitions = { X } })).IsSucceeded);

            // Moved forward a year, b's event runs from 2 to 4 against a's 1 to 4. The overlap is
            // 2 hours out of a union of 3, so the coefficient is 2/3, which is at least the 0.5
            // asked for.
            var query = new OverlappedEventQuery { Entities = { a }, OverlapCoefficient = 0.5m, SamePeriod = OverlappedEventQueryPeriod.Year };
            query.OverlappedEvents.Entities.Add(b);
            var overlaps = Assert.Single(manager.FindOverlaps(query));

            Assert.Equal((a, TestHost.At(1), TestHost.At(4)), (overlaps.Event.Entity, overlaps.Event.StartTime, overlaps.Event.EndTime));
            var overlap = Assert.Single(overlaps.Overlaps);
            Assert.Equal((b, TestHost.At(2).AddYears(-1)), (overlap.Event.Entity, overlap.Event.StartTime));
            Assert.Equal(2.0 / 3, overlap.Coefficient, 6);
        }

        [Fact]
        public void SavesAnEventWithTwoOccurrencesFindsItBackAndUpdatesIt()
        {
            var meter = new Meter("A");
            using var host = new TestHost(meter);
            using (var repository = Open(host))
            {
                repository.Save(NewEvent(X, meter, 1, 6)); // no SaveChanges: rolled back on Dispose
            }
            Assert.Empty(Find(host, new EventQuery()));

            // Critical, detected at hour 20, with a closed occurrence from 1 to 3 and an open one
            // from 5 to 6. NewEvent sets Quantification to end - start, here 6 - 1 = 5.
            var @event = NewEvent(X, meter, 1, 6, EventSeverity.Critical, null, 20, (1, 3, true), (5, 6, false));
            Save(host, @event);
            var stored = Assert.Single(Find(host, new EventQuery()));
            Assert.Equal((@event.Id, X.Id, meter.Id, TestHost.At(20), TestHost.At(1), TestHost.At(6)), (stored.Id, stored.DefinitionId, stored.EntityId, stored.DetectedTime, stored.StartTime, stored.EndTime));
            // No status was given, so the stored status is New with no change reason or time;
            // OccurrencesCount is 2, and UserCommentsCount is 0 because nothing was logged.
            Assert.Equal((EventSeverity.Critical, 5.0, EventStatus.New.Id, (int?)null, (DateTime?)null, (int?)2, (int?)0),
                (stored.Severity, stored.Quantification, stored.StatusId, stored.LastStatusChangeReasonId, stored.LastStatusChangeDateTime, stored.OccurrencesCount, stored.UserCommentsCount));
            // Times come back with Kind Utc.
            Assert.Equal(DateTimeKind.Utc, stored.StartTime.Kind);
            Assert.Equal(new[] { "1-3 closed 1.5 Model 'detail 1' Critical", "5-6 open 5.5 Model 'detail 5' Critical" }, stored.Occurrences.Select(Describe));

            // kept is the 5-6 occurrence: the 1-3 one is removed, kept is edited in place, and a
            // new 2-3 occurrence is added.
            var kept = @event.Occurrences[1];
            @event.RemoveOccurence(@event.Occurrences[0]);
            kept.EndTime = TestHost.At(7);
            kept.IsClosed = true;
            kept.Quantification = 9;
            @event.AddOccurrence(Occurrence(2, 3, true));
            @event.EndTime = TestHost.At(9);
            @event.Quantification = 42;
            @event.Severity = EventSeverity.Warning;
            @event.StatusWorkflow.ChangeStatus(new EventStatusChangeInfo(TestHost.Acknowledged));
            @event.LastStatusChangeReason = new EventStatusChangeReason(7, LocalizableString.FromString("Seen on site"), 1);
            @event.LastStatusChangeDateTime = TestHost.At(10);
            // Saving the same Event object again updates the stored event: Find below still
            // returns a single one.
            Save(host, @event);

            stored = Assert.Single(Find(host, new EventQuery()));
            Assert.Equal((TestHost.At(9), EventSeverity.Warning, 42.0, TestHost.Acknowledged.Id, (int?)7, (DateTime?)TestHost.At(10)),
                (stored.EndTime, stored.Severity, stored.Quantification, stored.StatusId, stored.LastStatusChangeReasonId, stored.LastStatusChangeDateTime));
            // The removed 1-3 occurrence is gone, and occurrences are listed by start time, so the
            // one added last comes first.
            Assert.Equal(new[] { "2-3 closed 2.5 Model 'detail 2' Critical", "5-7 closed 9 Model 'detail 5' Critical" }, stored.Occurrences.Select(Describe));
            // The edited occurrence keeps the id it got on the first save.
            Assert.Equal(kept.Id, stored.Occurrences[1].Id);
        }

        /// <summary>
        /// StartTime keeps events still running after it, so at hour 7 events 3 (ending at 8) and 4
        /// remain. With IncludeOpenedEvents at hour 13, event 4 comes back although it ended at 12;
        /// it is the only event with an occurrence left open. A start and end window keeps
        /// overlapping events, so 4-7 catches 2 (3-5) and 3 (6-8). The detected range counts both
        /// bounds, matching events detected at 11 and at 12.
        /// </summary>
        [Theory]
        [InlineData("one definition", "1 3")]
        [InlineData("several definitions", "2 4")]
        [InlineData("one entity", "1 2")]
        [InlineData("several entities", "3 4")]
        [InlineData("status", "1 3 4")]
        [InlineData("severities", "2 4")]
        [InlineData("one id", "3")]
        [InlineData("several ids", "1 4")]
        [InlineData("start time", "3 4")]
        [InlineData("start time with opened events", "4")]
        [InlineData("start and end time", "2 3")]
        [InlineData("detected time", "2 3")]
        public void FindFiltersByEachCriterion(string criterion, string expected)
        {
            Meter a = new Meter("A"), b = new Meter("B"), c = new Meter("C");
            using var host = new TestHost(a, b, c);
            // Event 1 is X/a, hours 0-2, Warning, New, detected at 10. Event 2 is Y/a, 3-5,
            // Critical, Acknowledged, detected at 11. Event 3 is X/b, 6-8, Warning, Closed,
            // detected at 12. Event 4 is Z/c, 9-12, Critical, New, detected at 13.
            var events = new[]
            {
                NewEvent(X, a, 0, 2, EventSeverity.Warning, null, 10, (0, 1, true)),
                NewEvent(Y, a, 3, 5, EventSeverity.Critical, TestHost.Acknowledged, 11, (3, 5, true)),
                NewEvent(X, b, 6, 8, EventSeverity.Warning, TestHost.Closed, 12, (6, 8, true)),
                NewEvent(Z, c, 9, 12, EventSeverity.Critical, null, 13, (9, 10, false)),
            };
            Save(host, events);
            var query = new EventQuery { SortCriteria = EventQuerySortCriteria.StartTime, SortOrder = SortOrder.Ascending };
            switch (criterion)
            {
                case "one definition": query.Definitions.Add(X); break;
                case "several definitions": query.Definitions.Add(Y); query.Definitions.Add(Z); break;
                case "one entity": query.Entities.Add(a); break;
                case "several entities": query.Entities.Add(b); query.Entities.Add(c); break;
                case "status": query.Status.Add(EventStatus.New); query.Status.Add(TestHost.Closed); break;
                case "severities": query.Severities.Add(EventSeverity.Critical); break;
                case "one id": query.Ids.Add(events[2].Id); break;
                case "several ids": query.Ids.Add(events[0].Id); query.Ids.Add(events[3].Id); break;
                case "start time": query.StartTime = TestHost.At(7); break;
                case "start time with opened events": query.StartTime = TestHost.At(13); query.IncludeOpenedEvents = true; break;
                case "start and end time": query.StartTime = TestHost.At(4); query.EndTime = TestHost.At(7); break;
                case "detected time": query.DetectedTime = new IntervalTime(TestHost.At(11), TestHost.At(12)); break;
            }

            // Labels sorts the found labels, so each expected string lists positions in ascending
            // order whatever order the store returns.
            Assert.Equal(expected, Labels(events, Find(host, query)));
        }

        /// <summary>
        /// With the events ordered 1 2 3 4 by start time, StartResults skips and MaxResults takes:
        /// (0, 2) gives 1 2, (1, 2) gives 2 3, and 3 with no maximum gives the rest, 4.
        /// </summary>
        [Theory]
        [InlineData(0, 2, "1 2")]
        [InlineData(1, 2, "2 3")]
        [InlineData(3, null, "4")]
        public void FindPagesWithMaxResultsAloneAndWithStartResults(int startResults, int? maxResults, string expected)
        {
            Meter a = new Meter("A"), b = new Meter("B");
            using var host = new TestHost(a, b);
            var events = SaveSortable(host, a, b);

            var found = Find(host, new EventQuery { SortCriteria = EventQuerySortCriteria.StartTime, SortOrder = SortOrder.Ascending, StartResults = startResults, MaxResults = maxResults });

            Assert.Equal(expected, Labels(events, found));
            // Each paged event still carries all of its occurrences; event 1, for example, keeps
            // both of its two.
            Assert.All(found, e => Assert.Equal(e.OccurrencesCount, e.Occurrences.Count));
        }

        /// <summary>
        /// End times are 12, 5, 8 and 9, so descending gives 1 4 3 2. Last occurrence starts are
        /// 10, 2, 7 and 6, so ascending gives 2 4 3 1. All four events share X, and the name sort
        /// comes back as 4 3 2 1.
        /// </summary>
        [Theory]
        [InlineData(EventQuerySortCriteria.StartTime, SortOrder.Ascending, "1 2 3 4")]
        [InlineData(EventQuerySortCriteria.EndTime, SortOrder.Descending, "1 4 3 2")]
        [InlineData(EventQuerySortCriteria.LastOccurrenceStartTime, SortOrder.Ascending, "2 4 3 1")]
        [InlineData(EventQuerySortCriteria.DefinitionName, SortOrder.Descending, "4 3 2 1")] // the store orders it by start time; EventManager by name
        public void FindOrdersByEachSortCriterion(EventQuerySortCriteria criterion, SortOrder order, string expected)
        {
            Meter a = new Meter("A"), b = new Meter("B");
            using var host = new TestHost(a, b);
            var events = SaveSortable(host, a, b);

            // sort: false keeps the order in which the repository returned them.
            Assert.Equal(expected, Labels(events, Find(host, new EventQuery { SortCriteria = criterion, SortOrder = order }), sort: false));
        }

        /// <summary>
        /// The coefficient is the overlap divided by the union of the two spans: event 1 (0-10)
        /// against 3 (2-8) is 6/10 = 0.6, and against 2 (5-20) it is 5/20 = 0.25. With Year, event
        /// 4, at 1-9 a year back, is compared across the year: 8/10 = 0.8 with event 1, and as an
        /// event of c against 3 it is 6/8 = 0.75. Event 4 against 2 gives 4/19 and is dropped at
        /// 0.5.
        /// </summary>
        [Theory]
        [InlineData(OverlappedEventQueryPeriod.None, 0.5, "1: 3=0.6")]
        [InlineData(OverlappedEventQueryPeriod.None, 0.25, "1: 2=0.25 3=0.6")]
        [InlineData(OverlappedEventQueryPeriod.Year, 0.5, "1: 3=0.6 4=0.8 | 4: 3=0.75")]
        public void FindOverlapsReturnsPairsAtOrOverTheCoefficient(OverlappedEventQueryPeriod period, double coefficient, string expected)
        {
            Meter a = new Meter("A"), b = new Meter("B"), c = new Meter("C");
            using var host = new TestHost(a, b, c);
            // Event 5 is of Y, so Definitions = { X } leaves it out; 8760 hours is 365 days, which
            // places event 4 a year before the others.
            var events = new[]
            {
                NewEvent(X, a, 0, 10),
                NewEvent(X, b, 5, 20),
                NewEvent(X, b, 2, 8),
                NewEvent(X, c, -8760 + 1, -8760 + 9), // 2025-01-01 01:00 to 09:00
                NewEvent(Y, a, 0, 10),
            };
            Save(host, events);
            // Entities pick the events to check and OverlappedEvents.Entities the events they may
            // overlap. c is in both, yet no event is paired with itself: with None, event 4 never
            // appears.
            var query = new OverlappedEventQuery { Definitions = { X }, Entities = { a, c }, OverlapCoefficient = (decimal)coefficient, SamePeriod = period };
            query.OverlappedEvents.Entities.Add(b);
            query.OverlappedEvents.Entities.Add(c);

            using var repository = Open(host);
            // Each result is printed as "event: other=coefficient ..." with coefficients rounded
            // to four places, and results are sorted so the store's order does not matter.
            var found = repository.FindOverlaps(query)
                .Select(o => Label(events, o.Event) + ":" + string.Concat(o.Overlaps.OrderBy(p => Label(events, p.Event)).Select(p => $" {Label(events, p.Event)}={Math.Round(p.Coefficient, 4)}")))
                .OrderBy(s => s);

            Assert.Equal(expected, string.Join(" | ", found));
        }

        [Fact]
        public void LogsChangesAndFindsThemByTypeAndEventPagedInBothOrders()
        {
            var meter = new Meter("A");
            using var host = new TestHost(meter);
            var first = NewEvent(X, meter, 0, 2);
            var second = NewEvent(X, meter, 3, 4);
            using (var repository = Open(host))
            {
                repository.Save(first);
                repository.Save(second);
                // The log entries are written in the same repository as the saves and committed by
                // the one SaveChanges below.
                repository.LogChange(first, new EventChangeLogEntry(TestHost.At(1), EventChangeLogEntryType.Status, EventSource.User, EventStatus.New, TestHost.Acknowledged, "seen", "ann"));
                repository.LogChange(first, new EventChangeLogEntry(TestHost.At(2), EventChangeLogEntryType.Quantification, EventSource.System, 1.5, 2.5, "recomputed", null));
                // Comment entries carry empty strings as their old and new values.
                repository.LogChange(first, new EventChangeLogEntry(TestHost.At(3), EventChangeLogEntryType.UserComment, EventSource.User, "", "", "note", "bob"));
                repository.LogChange(second, new EventChangeLogEntry(TestHost.At(4), EventChangeLogEntryType.UserComment, EventSource.System, "", "", "computed", null));
                repository.SaveChanges();
            }

            using (var repository = Open(host))
            {
                // Ascending follows entry time: At(1), At(2), At(3); TotalCount counts the entries
                // of first only.
                var ofFirst = repository.FindChangeLogEntries(new EventChangeLogCriteria { EventId = first.Id, SortOrder = SortOrder.Ascending });
                Assert.Equal(3, ofFirst.TotalCount);
                Assert.Equal(new[] { EventChangeLogEntryType.Status, EventChangeLogEntryType.Quantification, EventChangeLogEntryType.UserComment }, ofFirst.Select(e => e.Type));
                // Old and new values come back as the types that were logged: EventStatus objects
                // equal to New and Acknowledged, and doubles for the quantification.
                Assert.Equal((TestHost.At(1), EventSource.User, (object)EventStatus.New, (object)TestHost.Acknowledged, "seen", "ann"),
                    (ofFirst[0].DateTime, ofFirst[0].Source, ofFirst[0].OldValue, ofFirst[0].NewValue, ofFirst[0].Comment, ofFirst[0].UserName));
                Assert.Equal(((object)1.5, (object)2.5), (ofFirst[1].OldValue, ofFirst[1].NewValue));

                // Without an EventId the criteria span every event. The three comment and
                // quantification entries come newest first: At(4) computed, At(3) note, At(2)
                // recomputed.
                var ofTypes = repository.FindChangeLogEntries(new EventChangeLogCriteria { Types = { EventChangeLogEntryType.UserComment, EventChangeLogEntryType.Quantification }, SortOrder = SortOrder.Descending });
                Assert.Equal(new[] { "computed", "note", "recomputed" }, ofTypes.Select(e => e.Comment));

                // In descending order first's entries are At(3), At(2), At(1); skipping one and
                // taking one gives At(2), while TotalCount still counts all 3 matches.
                var page = repository.FindChangeLogEntries(new EventChangeLogCriteria { EventId = first.Id, SortOrder = SortOrder.Descending, StartResults = 1, MaxResults = 1 });
                Assert.Equal((3, TestHost.At(2)), (page.TotalCount, Assert.Single(page).DateTime));

                // ChangeLogCriteria on an event query picks which log entries are loaded with each
                // found event.
                var query = new EventQuery { ChangeLogCriteria = new EventChangeLogCriteria { Types = { EventChangeLogEntryType.Status, EventChangeLogEntryType.UserComment } } };
                query.Ids.Add(first.Id);
                var found = Assert.Single(repository.Find(query));
                // With these criteria UserCommentsCount is 2, the number of first's entries of the
                // two requested types, although only one of them is a UserComment.
                Assert.Equal((int?)2, found.UserCommentsCount);
                // The loaded log holds only the Status and UserComment entries, in time order.
                Assert.Equal(new[] { "seen", "note" }, ((IEventChangeLogPersistenceInfo)found).ChangeLogs.Select(e => e.Comment));
            }
        }

        [Fact]
        public void DeleteRemovesTheEventWithItsOccurrencesAndLog()
        {
            var meter = new Meter("A");
            using var host = new TestHost(meter);
            var deleted = NewEvent(X, meter, 0, 4, EventSeverity.Warning, null, 20, (0, 1, true), (3, 4, true));
            var kept = NewEvent(X, meter, 5, 6, EventSeverity.Warning, null, 20, (5, 6, true));
            using (var repository = Open(host))
            {
                repository.Save(deleted);
                repository.Save(kept);
                repository.LogChange(deleted, new EventChangeLogEntry(TestHost.At(1), EventChangeLogEntryType.UserComment, EventSource.User, "", "", "gone", "ann"));
                repository.LogChange(kept, new EventChangeLogEntry(TestHost.At(2), EventChangeLogEntryType.UserComment, EventSource.User, "", "", "stays", "ann"));
                repository.SaveChanges();
                // Delete acts on rows already committed by the first SaveChanges, and it needs a
                // SaveChanges of its own.
                repository.Delete(deleted);
                repository.SaveChanges();
            }

            var found = Assert.Single(Find(host, new EventQuery()));
            Assert.Equal((kept.Id, 1), (found.Id, found.Occurrences.Count));
            using var reader = Open(host);
            Assert.Equal("stays", Assert.Single(reader.FindChangeLogEntries(new EventChangeLogCriteria())).Comment);
            // Only kept's single occurrence row is left in the table, so both of deleted's
            // occurrence rows went with it.
            Assert.Equal(1L, host.Execute("SELECT COUNT(*) FROM [EventOccurrence]"));
        }

        [Fact]
        public void DataGeneratorLastComputeTimeRoundTrips()
        {
            var meter = new Meter("A");
            meter.Register = (m, d) => d.RegisterEventDataGenerator(X, m.Over100).DependsOnTimeSeries(m.Power);
            using var host = new TestHost(meter);
            // CreateManager runs first; after it, ManagerConfiguration holds the single source
            // made by the meter's one registration.
            host.CreateManager();
            var source = Assert.Single(host.ManagerConfiguration.Sources);

            using (var repository = Open(host))
            {
                // A source with nothing saved reports a null LastComputeTime.
                Assert.Null(repository.GetDataGeneratorConfiguration(source).LastComputeTime);
                repository.SaveDataGeneratorConfiguration(source, new EventDataGeneratorConfigurationInfo(TestHost.At(5)));
                repository.SaveChanges();
                Assert.Equal(TestHost.At(5), repository.GetDataGeneratorConfiguration(source).LastComputeTime);
            }

            // A second repository shows that the time was committed and that it keeps Kind Utc.
            using (var repository = Open(host))
            {
                var time = repository.GetDataGeneratorConfiguration(source).LastComputeTime;
                Assert.Equal((TestHost.At(5), DateTimeKind.Utc), (time, time?.Kind));
            }
        }

        /// <summary>
        /// The cases fit a current configuration version of 1 that must lie within
        /// startVersion..endVersion, both inclusive, where a null end sets no upper bound. (1,
        /// null) and (0, 1) contain it; (2, null) and (0, 0) do not.
        /// </summary>
        [Theory]
        [InlineData(1, null, true)]
        [InlineData(0, 1, true)]
        [InlineData(2, null, false)]
        [InlineData(0, 0, false)]
        public void FindsOnlyEventsOfEntitiesVisibleInTheStoreConfigurationVersion(int startVersion, int? endVersion, bool found)
        {
            var meter = new Meter("A");
            // No meter is passed to TestHost here, so the meter's version range comes from
            // AddObject alone.
            using var host = new TestHost();
            host.Store.Add(meter);
            host.AddObject(meter.Id, startVersion, endVersion);
            var @event = NewEvent(X, meter, 0, 2, EventSeverity.Warning, null, 20, (0, 2, true));
            Save(host, @event);

            Assert.Equal(found ? 1 : 0, Find(host, new EventQuery()).Length);
        }

        /// <summary>
        /// Each call gets a new repository from the application's factory, cast to the
        /// SqlEventRepository type that the tests drive directly.
        /// </summary>
        private static SqlEventRepository Open(TestHost host) => (SqlEventRepository)new SqlEventRepositoryFactory(host.Application).Create();

        /// <summary>
        /// Saves every event through one repository and commits them together with a single
        /// SaveChanges; afterwards the Event objects carry the ids the tests compare.
        /// </summary>
        private static void Save(TestHost host, params Event[] events)
        {
            using var repository = Open(host);
            foreach (var @event in events)
            {
                repository.Save(@event);
            }
            repository.SaveChanges();
        }

        /// <summary>
        /// Reads through a fresh repository, so only committed saves are seen.
        /// </summary>
        private static IEventPersistenceInfo[] Find(TestHost host, EventQuery query)
        {
            using var repository = Open(host);
            return repository.Find(query);
        }

        /// <summary>
        /// An event as EventManager builds one: its definition's workflow, occurrences of source Model.
        /// </summary>
        private static Event NewEvent(EventDefinition definition, EntityBase entity, int start, int end, EventSeverity severity = EventSeverity.Warning, EventStatus status = null, int detected = 20, params (int Start, int End, bool Closed)[] occurrences)
        {
            // Time arguments are hours passed to TestHost.At; a null status lets the workflow
            // factory set the initial one, which is New in these tests.
            var @event = new Event(definition, entity, TestHost.At(detected), TestHost.At(start), Workflows.Create(definition, status));
            @event.EndTime = TestHost.At(end);
            @event.Severity = severity;
            // Quantification is the span in hours; for example, 1 to 6 gives 5.
            @event.Quantification = end - start;
            foreach (var (s, e, closed) in occurrences)
            {
                @event.AddOccurrence(Occurrence(s, e, closed));
            }
            return @event;
        }

        /// <summary>
        /// Every occurrence gets source Model, detail "detail {start}", Critical severity and a
        /// quantification of start + 0.5, for example 1.5 for a start at 1; Describe prints these
        /// fields back.
        /// </summary>
        private static EventOccurrence Occurrence(int start, int end, bool closed) =>
            new EventOccurrence(EventSource.Model, TestHost.At(start), $"detail {start}") { EndTime = TestHost.At(end), Quantification = start + 0.5, Severity = EventSeverity.Critical, IsClosed = closed };

        /// <summary>
        /// Four events of X, saved as 3 1 4 2: 1 (0-12, occurrences from 0 and 10), 2 (2-5, from 2), 3 (4-8, from 4 and 7), 4 (6-9, from 6).
        /// </summary>
        private static Event[] SaveSortable(TestHost host, Meter a, Meter b)
        {
            var events = new[]
            {
                NewEvent(X, a, 0, 12, EventSeverity.Warning, null, 20, (0, 1, true), (10, 11, true)),
                NewEvent(X, a, 2, 5, EventSeverity.Warning, null, 20, (2, 3, true)),
                NewEvent(X, b, 4, 8, EventSeverity.Warning, null, 20, (4, 5, true), (7, 8, true)),
                NewEvent(X, b, 6, 9, EventSeverity.Warning, null, 20, (6, 7, true)),
            };
            Save(host, events[2], events[0], events[3], events[1]); // not in any sort order
            return events;
        }

        /// <summary>
        /// Gives the 1-based position of the found event in the test's array; an id not in the
        /// array gives 0.
        /// </summary>
        private static string Label(Event[] events, IEventPersistenceInfo found) => (Array.FindIndex(events, e => e.Id == found.Id) + 1).ToString();

        /// <summary>
        /// Labels are single digits in these tests, so the string sort is also numeric order.
        /// </summary>
        private static string Labels(Event[] events, IEnumerable<IEventPersistenceInfo> found, bool sort = true)
        {
            var labels = found.Select(e => Label(events, e));
            return string.Join(" ", sort ? labels.OrderBy(l => l) : labels);
        }

        /// <summary>
        /// Only the hour of each time is printed, so occurrences are told apart by hour alone.
        /// </summary>
        private static string Describe(EventOccurrence o) =>
            $"{o.StartTime.Hour}-{o.EndTime.Hour} {(o.IsClosed ? "closed" : "open")} {o.Quantification} {o.Source} '{o.SourceDetail}' {o.Severity}";
    }
}
