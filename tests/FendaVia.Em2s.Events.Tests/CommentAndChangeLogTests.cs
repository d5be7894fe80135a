/*
 * Checks user comments and the change log of stored events through the manager: adding a comment,
 * the argument checks that reject one, reading and filtering the log, and paging it. Each test
 * builds an EventsRun and moves its clock so new entries sort after the system comment. It then
 * reads the log back through GetChangeLogEntries or the obsolete GetHistory and compares entries,
 * counts and order.
 */
namespace FendaVia.Em2s.Events.Tests
{
    /// <summary>
    /// User comments and the change log (and its obsolete history view), on events
    /// that Compute produced (each with its system "Event added" comment, at hour 24) and Find
    /// returned. The helpers EventsRun and TestClock are in StatusWorkflowTests.cs.
    /// </summary>
    public class CommentAndChangeLogTests
    {
        [Fact]
        public void AddsAUserCommentToTheChangeLogOfTheEvent()
        {
            using var run = new EventsRun(1);
            var @event = run.Manager.Find(run.Query(includeCounts: true)).Single();
            // The clock moves past hour 24 so the new comment is newer than the system one;
            // First() then picks it, because the log lists newest first by default.
            run.Clock.Now = TestHost.At(30);

            run.Manager.AddUserComment(@event, new EventUserComment("Heating left on") { UserName = "operator" });

            var entry = run.Manager.GetChangeLogEntries(new EventChangeLogCriteria { EventId = @event.Id }).First();
            // A comment entry carries no old or new value; both come back as empty strings.
            Assert.Equal((TestHost.At(30), EventChangeLogEntryType.UserComment, EventSource.User, "", ""), (entry.DateTime, entry.Type, entry.Source, entry.OldValue, entry.NewValue));
            Assert.Equal(("Heating left on", "operator"), (entry.Comment, entry.UserName));
            // The count rises both on the object passed in and on a freshly found copy, so the
            // stored count changes too.
            Assert.Equal(1, @event.UserCommentsCount);
            Assert.Equal(1, run.Manager.Find(run.Query(includeCounts: true)).Single().UserCommentsCount);
        }

        [Fact]
        public void AUserCommentNeedsACommentAndAStoredEvent()
        {
            using var run = new EventsRun(1);
            // Built in memory and never stored by the manager.
            var unsaved = new Event(run.Definition, run.Meters[0], TestHost.At(0), TestHost.At(0), run.Host.Application.GetService<IEventStatusWorkflowFactory>().Create(run.Definition, null));

            Assert.Throws<ArgumentNullException>(() => run.Manager.AddUserComment(run.Events[0], null));
            Assert.Throws<ArgumentException>(() => run.Manager.AddUserComment(unsaved, new EventUserComment("Lost")));
            // Only the system comment of the one stored event remains, so neither rejected call
            // wrote an entry.
            Assert.Equal(1, run.Manager.GetChangeLogEntries(new EventChangeLogCriteria()).TotalCount);
        }

        [Fact]
        public void ReadsTheChangeLogOfAnEventAndItsObsoleteHistoryView()
        {
            using var run = new EventsRun(1);
            var @event = run.Events[0];
            run.Clock.Now = TestHost.At(30);
            run.Manager.ChangeStatus(@event, new EventStatusChangeInfo(TestHost.Acknowledged) { UserComments = "Seen" });
            run.Clock.Now = TestHost.At(31);
            run.Manager.AddUserComment(@event, new EventUserComment("Fixed"));

            var log = run.Manager.GetChangeLogEntries(new EventChangeLogCriteria { EventId = @event.Id });
            // Comments are cut to at most 13 characters so the system comment compares by its
            // fixed prefix; Math.Min keeps short comments such as "Seen" whole. The order is
            // newest first: hour 31, hour 30, hour 24.
            Assert.Equal(new[] { "Fixed", "Seen", "Event added: " }, log.Select(e => e.Comment[..Math.Min(e.Comment.Length, 13)]));
            // The system comment is logged with the UserComment type, and the comment given with a
            // status change belongs to the Status entry.
            Assert.Equal(new[] { EventChangeLogEntryType.UserComment, EventChangeLogEntryType.Status, EventChangeLogEntryType.UserComment }, log.Select(e => e.Type));
            Assert.Equal(3, log.TotalCount);

#pragma warning disable CS0618 // the obsolete history view is still part of the public surface
            // StartResults is a zero-based offset: newest first, offset 1 with one result skips
            // "Fixed" and returns the status entry.
            var history = run.Manager.GetHistory(@event, new EventHistoryCriteria { StartResults = 1, MaxResults = 1 });
            var newest = run.Manager.GetHistory(@event, new EventHistoryCriteria()).First();
#pragma warning restore CS0618
            var status = Assert.Single(history);
            // TotalCount counts all three matches regardless of the page.
            Assert.Equal(3, history.TotalCount);
            Assert.Equal((TestHost.At(30), "tester", "Seen", "Acknowledged", EventSource.User), (status.DateTime, status.UserName, status.Comments, status.Action.Value, status.Source));
            Assert.Equal(("Fixed", EventsUIResources.AddedComment), (newest.Comments, newest.Action.Value));
        }

        [Fact]
        public void TheChangeLogIsFilteredByTypeAndByEvent()
        {
            using var run = new EventsRun(2);
            var (first, second) = (run.Events[0], run.Events[1]);
            run.Clock.Now = TestHost.At(30);
            run.Manager.AddUserComment(first, new EventUserComment("On the first"));
            run.Manager.ChangeStatus(second, new EventStatusChangeInfo(TestHost.Acknowledged) { UserComments = "On the second" });

            var statuses = run.Manager.GetChangeLogEntries(new EventChangeLogCriteria { Types = { EventChangeLogEntryType.Status } });
            var ofFirst = run.Manager.GetChangeLogEntries(new EventChangeLogCriteria { EventId = first.Id });
            // EventId and Types must both match, while the listed types are alternatives; the
            // second event's status entry is left out, leaving only its system comment.
            var commentsOfSecond = run.Manager.GetChangeLogEntries(new EventChangeLogCriteria { EventId = second.Id, Types = { EventChangeLogEntryType.UserComment, EventChangeLogEntryType.Quantification } });

            Assert.Equal((1, "On the second"), (statuses.TotalCount, statuses.Single().Comment));
            // User entries map to their comment and system ones to the source name, newest first.
            Assert.Equal(new[] { "On the first", EventSource.System.ToString() }, ofFirst.Select(e => e.Source == EventSource.User ? e.Comment : e.Source.ToString()));
            Assert.Equal((1, EventSource.System), (commentsOfSecond.TotalCount, commentsOfSecond.Single().Source));
            // Unfiltered: two system comments, one user comment and one status entry.
            Assert.Equal(4, run.Manager.GetChangeLogEntries(new EventChangeLogCriteria()).TotalCount);
        }

        [Fact]
        public void TheChangeLogIsPagedInBothSortOrdersWithTheTotalOfAllMatches()
        {
            using var run = new EventsRun(1);
            for (int i = 0; i < 4; i++)
            {
                run.Clock.Now = TestHost.At(30 + i);
                run.Manager.AddUserComment(run.Events[0], new EventUserComment("c" + i));
            }

            // Reads one page of the event's log with the given order, offset and size.
            Page<EventChangeLogEntry> Read(SortOrder order, int start, int? max) => run.Manager.GetChangeLogEntries(new EventChangeLogCriteria
            {
                EventId = run.Events[0].Id, SortOrder = order, StartResults = start, MaxResults = max,
            });

            // Ascending, the five entries are the system comment then c0 to c3; descending, c3 to
            // c0 then the system comment. Offset 1 with size 2 gives c0, c1 and c2, c1; offset 4
            // reaches c3 alone; offset 5 is past the end.
            var ascending = Read(SortOrder.Ascending, 1, 2);
            var descending = Read(SortOrder.Descending, 1, 2);
            var tail = Read(SortOrder.Ascending, 4, null);
            var beyond = Read(SortOrder.Descending, 5, 10);

            Assert.Equal(new[] { "c0", "c1" }, ascending.Select(e => e.Comment));
            Assert.Equal(new[] { "c2", "c1" }, descending.Select(e => e.Comment));
            Assert.Equal(new[] { "c3" }, tail.Select(e => e.Comment));
            Assert.Empty(beyond);
            // Every page reports all 5 matches, the four comments plus the system comment, even
            // when the page itself is empty.
            Assert.All(new[] { ascending, descending, tail, beyond }, page => Assert.Equal(5, page.TotalCount));
        }
    }
}
