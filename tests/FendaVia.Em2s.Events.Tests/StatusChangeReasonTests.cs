/*
 * Tests saving status change reasons, grouped by registered group definition and event status,
 * through the application's IEventStatusChangeReasonManager. Results are read back through that
 * manager, through IEventStatusChangeReasonRepository, and through an EventManager with its Get
 * extensions. Most tests start from SaveStandardGroups, which saves four reasons in two groups,
 * then check ids, names, orders and IsDeleted flags on the flat rows from Stored or on the built
 * groups. The two managers filter differently: the reason manager drops a group whose reasons are
 * all filtered out, while EventManager keeps its statuses with empty reason lists.
 */
namespace FendaVia.Em2s.Events.Tests
{
    /// <summary>
    /// Saving and finding status change reason groups (manager, repository, EventManager and
    /// its extension methods).
    /// </summary>
    public class StatusChangeReasonTests
    {
        // Group definitions are process-wide; ids high enough to stay clear of other tests.
        private static readonly EventStatusChangeReasonGroupDefinition Operations = Group(201, "Operations");
        private static readonly EventStatusChangeReasonGroupDefinition Maintenance = Group(202, "Maintenance");
        /// <summary>
        /// Registered but never saved, for the null and empty lookups of the last test.
        /// </summary>
        private static readonly EventStatusChangeReasonGroupDefinition Unused = Group(203, "Unused");

        /// <summary>
        /// TryFromId runs first, so a definition already registered in this process is reused and
        /// Register runs once per id.
        /// </summary>
        private static EventStatusChangeReasonGroupDefinition Group(byte id, string name) =>
            EventStatusChangeReasonGroupDefinition.TryFromId(id) ?? EventStatusChangeReasonGroupDefinition.Register(id, LocalizableString.FromString(name));

        /// <summary>
        /// An id of 0 marks a reason not yet stored, which the save inserts with a positive id; a
        /// non-zero id must name a stored reason, or the save throws.
        /// </summary>
        private static EventStatusChangeReason Reason(string name, int order = 1, int id = 0, bool isDeleted = false) =>
            new EventStatusChangeReason(id, LocalizableString.FromString(name), order, isDeleted);

        /// <summary>
        /// Builds one EventStatusChangeReasonStatus for each status and reasons pair.
        /// </summary>
        private static EventStatusChangeReasonGroup GroupOf(EventStatusChangeReasonGroupDefinition definition, params (EventStatus Status, EventStatusChangeReason[] Reasons)[] statuses) =>
            new EventStatusChangeReasonGroup(definition, statuses.Select(s => new EventStatusChangeReasonStatus(s.Status, s.Reasons)).ToArray());

        private static IEventStatusChangeReasonManager ReasonManager(TestHost host) => host.Application.GetService<IEventStatusChangeReasonManager>();

        private static IEventStatusChangeReasonRepository Repository(TestHost host) => host.Application.GetService<IEventStatusChangeReasonRepository>();

        /// <summary>
        /// Keys all stored rows by name, so names must be unique, as they are in every set these
        /// tests save.
        /// </summary>
        private static Dictionary<string, IEventStatusChangeReasonPersistenceInfo> Stored(TestHost host) =>
            Repository(host).FindStatusChangeReasons(new EventStatusChangeReasonCriteria()).ToDictionary(r => r.Name);

        /// <summary>
        /// Saves the shared set: Operations (Acknowledged: Seen, Checked; Closed: Fixed) and
        /// Maintenance (Closed: Ignored, deleted).
        /// </summary>
        private static void SaveStandardGroups(TestHost host) =>
            ReasonManager(host).SaveStatusChangeReasonGroups(new[]
            {
                GroupOf(Operations, (TestHost.Acknowledged, new[] { Reason("Seen", 1), Reason("Checked", 2) }), (TestHost.Closed, new[] { Reason("Fixed", 1) })),
                GroupOf(Maintenance, (TestHost.Closed, new[] { Reason("Ignored", 1, isDeleted: true) })),
            });

        private static string Names(IEnumerable<EventStatusChangeReason> reasons) => string.Join(",", reasons.Select(r => r.Name.Value).OrderBy(n => n));

        [Fact]
        public void SavesGroupsThroughTheApplicationsManagerAndFindsThemThroughEventManager()
        {
            using var host = new TestHost();
            SaveStandardGroups(host);
            var manager = host.CreateManager();

            // Groups saved through the reason manager are visible from an EventManager created
            // afterwards.
            var groups = manager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria());
            Assert.Equal(new[] { Operations, Maintenance }, groups.Select(g => g.Definition).OrderBy(d => d.Id));

            var operations = manager.GetEventStatusChangeReasonGroup(Operations);
            Assert.Same(Operations, operations.Definition);
            Assert.Equal(new[] { TestHost.Acknowledged, TestHost.Closed }, operations.Statuses.Select(s => s.Status).OrderBy(s => s.Id));

            var acknowledgedReasons = manager.GetEventStatusChangeReasons(Operations, TestHost.Acknowledged);
            Assert.Equal("Checked,Seen", Names(acknowledgedReasons));
            var checkedReason = acknowledgedReasons.Single(r => r.Name.Value == "Checked");
            Assert.Equal(2, checkedReason.Order);
            // Ids are assigned on save: the reason went in with id 0 and comes back above 0.
            Assert.True(checkedReason.Id > 0);

            var found = manager.GetEventStatusChangeReason(checkedReason.Id);
            Assert.Equal("Checked", found.Name.Value);
            Assert.Equal(checkedReason.Id, found.Id);
            // Deleted reasons are still returned by these lookups, flagged IsDeleted.
            Assert.True(manager.GetEventStatusChangeReasons(Maintenance, TestHost.Closed).Single().IsDeleted);
        }

        [Fact]
        public void SaveInsertsNewReasonsUpdatesChangedOnesAndFlagsMissingOnesDeleted()
        {
            using var host = new TestHost();
            SaveStandardGroups(host);
            // After the first save there are four rows with distinct ids, and Ignored is already
            // deleted because it was saved that way.
            var first = Stored(host);
            Assert.Equal(4, first.Count);
            Assert.Equal(4, first.Values.Select(r => r.Id).Distinct().Count());
            Assert.Equal(new[] { false, false, false, true }, new[] { "Seen", "Checked", "Fixed", "Ignored" }.Select(n => first[n].IsDeleted));

            // Seen is renamed, reordered and moved to Maintenance/Closed; Fixed is kept as it is;
            // Checked and Ignored are left out; Escalated is new.
            ReasonManager(host).SaveStatusChangeReasonGroups(new[]
            {
                GroupOf(Operations, (TestHost.Closed, new[] { Reason("Fixed", 1, first["Fixed"].Id), Reason("Escalated", 5) })),
                GroupOf(Maintenance, (TestHost.Closed, new[] { Reason("Seen again", 7, first["Seen"].Id) })),
            });

            // Reasons left out are kept and flagged deleted rather than removed, so five names
            // remain, Checked and Ignored among them.
            var second = Stored(host);
            Assert.Equal(new[] { "Checked", "Escalated", "Fixed", "Ignored", "Seen again" }, second.Keys.OrderBy(k => k));

            // Matched by id, the row of Seen takes the new name, group, status and order, and is
            // no longer deleted.
            var changed = second["Seen again"];
            Assert.Equal(first["Seen"].Id, changed.Id);
            // GroupId is stored as an int, hence the cast of the definition's id.
            Assert.Equal((int)Maintenance.Id, changed.GroupId);
            Assert.Equal(TestHost.Closed.Id, changed.StatusId);
            Assert.Equal(7, changed.Order);
            Assert.False(changed.IsDeleted);

            Assert.True(second["Checked"].IsDeleted);
            Assert.True(second["Ignored"].IsDeleted);
            Assert.Equal(first["Fixed"].Id, second["Fixed"].Id);
            Assert.False(second["Fixed"].IsDeleted);

            // A reason sent with id 0 becomes a new row with an id that none of the first rows
            // had.
            var added = second["Escalated"];
            Assert.DoesNotContain(added.Id, first.Values.Select(r => r.Id));
            Assert.Equal((int)Operations.Id, added.GroupId);
            Assert.Equal(TestHost.Closed.Id, added.StatusId);
            Assert.Equal(5, added.Order);
            Assert.False(added.IsDeleted);
        }

        [Fact]
        public void SaveOfAReasonIdThatIsNotStoredThrowsAndSavesNothing()
        {
            using var host = new TestHost();
            SaveStandardGroups(host);
            var before = Stored(host);
            // 100 above the highest stored id gives an id that no row has.
            var unknownId = before.Values.Max(r => r.Id) + 100;

            // "Brand new" is listed before the unknown id, so the check below shows that even it
            // is not saved.
            Assert.Throws<InvalidOperationException>(() => ReasonManager(host).SaveStatusChangeReasonGroups(new[]
            {
                GroupOf(Operations, (TestHost.Closed, new[] { Reason("Brand new", 1), Reason("Ghost", 1, unknownId) })),
            }));

            // The names and IsDeleted flags are the same as before, so the failed save changed no
            // row.
            var after = Stored(host);
            Assert.Equal(before.Keys.OrderBy(k => k), after.Keys.OrderBy(k => k));
            Assert.Equal(before.Values.Select(r => r.IsDeleted), after.Values.Select(r => r.IsDeleted));
        }

        [Fact]
        public void RepositoryFindsReasonsByEachCriterion()
        {
            using var host = new TestHost();
            SaveStandardGroups(host);
            var repository = Repository(host);
            var ids = Stored(host).ToDictionary(p => p.Key, p => p.Value.Id);

            string Find(EventStatusChangeReasonCriteria criteria) =>
                string.Join(",", repository.FindStatusChangeReasons(criteria).Select(r => r.Name).OrderBy(n => n));

            // Empty criteria return all four reasons, deleted ones included.
            Assert.Equal("Checked,Fixed,Ignored,Seen", Find(new EventStatusChangeReasonCriteria()));
            Assert.Equal("Checked", Find(new EventStatusChangeReasonCriteria { Id = ids["Checked"] }));
            Assert.Equal("Checked,Fixed,Seen", Find(new EventStatusChangeReasonCriteria { GroupId = Operations.Id }));
            Assert.Equal("Fixed,Ignored", Find(new EventStatusChangeReasonCriteria { StatusId = TestHost.Closed.Id }));
            Assert.Equal("Ignored", Find(new EventStatusChangeReasonCriteria { IsDeleted = true }));
            Assert.Equal("Checked,Fixed,Seen", Find(new EventStatusChangeReasonCriteria { IsDeleted = false }));
            // Criteria combine: Operations, Closed and not deleted leave only Fixed.
            Assert.Equal("Fixed", Find(new EventStatusChangeReasonCriteria { GroupId = Operations.Id, StatusId = TestHost.Closed.Id, IsDeleted = false }));
            // An id paired with an IsDeleted value it does not have gives nothing.
            Assert.Equal("", Find(new EventStatusChangeReasonCriteria { Id = ids["Ignored"], IsDeleted = false }));
        }

        [Fact]
        public void ManagerBuildsGroupsOfStatusesFromStoredReasonsFilteredByGroupAndIsDeleted()
        {
            using var host = new TestHost();
            var reasonManager = ReasonManager(host);
            // With nothing saved yet the result is an empty list, not null.
            Assert.Empty(reasonManager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria()));

            SaveStandardGroups(host);

            var all = reasonManager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria());
            Assert.Equal(2, all.Count);
            var operations = all.Single(g => g.Definition == Operations);
            // Reasons are grouped under each status of their group.
            Assert.Equal("Checked,Seen", Names(operations.Statuses.Single(s => s.Status == TestHost.Acknowledged).Reasons));
            Assert.Equal("Fixed", Names(operations.Statuses.Single(s => s.Status == TestHost.Closed).Reasons));

            var maintenance = Assert.Single(reasonManager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria { GroupId = Maintenance.Id }));
            Assert.Same(Maintenance, maintenance.Definition);
            var ignored = Assert.Single(Assert.Single(maintenance.Statuses).Reasons);
            Assert.True(ignored.IsDeleted);

            // The repository filters the rows, so a group whose reasons are all filtered out is absent.
            var notDeleted = reasonManager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria { IsDeleted = false });
            Assert.Same(Operations, Assert.Single(notDeleted).Definition);
            // Maintenance holds only its deleted reason, so filtering to it with IsDeleted false
            // leaves no group at all.
            Assert.Empty(reasonManager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria { GroupId = Maintenance.Id, IsDeleted = false }));
        }

        /// <summary>
        /// The first case stores a row of unregistered group 249; the second stores a row of
        /// Operations (201) with unregistered status 240.
        /// </summary>
        [Theory]
        [InlineData(249, 2)]
        [InlineData(201, 240)]
        public void FindThrowsWhenAStoredGroupOrStatusIsNotRegistered(int groupId, int statusId)
        {
            // Checks the premise: neither id is registered in this process.
            Assert.Null(EventStatusChangeReasonGroupDefinition.TryFromId(249));
            Assert.Null(EventStatus.TryFromId(240));
            using var host = new TestHost();
            SaveStandardGroups(host);
            // The stray row is inserted straight into the table, without going through either
            // manager's save.
            host.Execute("INSERT INTO [EventStatusChangeReason] ([GroupId], [StatusId], [Name], [Order], [IsDeleted]) VALUES (@group, @status, 'Stray', 1, 0)",
                ("@group", groupId), ("@status", statusId));

            // Building groups that include the stray row throws in the reason manager.
            Assert.Throws<InvalidOperationException>(() => ReasonManager(host).FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria()));
            // EventManager throws too, even with GroupId set to Maintenance, a group the stray row
            // does not belong to in either case.
            Assert.Throws<InvalidOperationException>(() => host.CreateManager().FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria { GroupId = Maintenance.Id }));
        }

        [Fact]
        public void EventManagerFiltersGroupsByGroupAndIsDeletedKeepingStatusesLeftEmpty()
        {
            using var host = new TestHost();
            SaveStandardGroups(host);
            var manager = host.CreateManager();

            // Filtered by group, EventManager gives Operations with all three of its reasons.
            var operations = Assert.Single(manager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria { GroupId = Operations.Id }));
            Assert.Same(Operations, operations.Definition);
            Assert.Equal(3, operations.Statuses.Sum(s => s.Reasons.Count));

            // Unlike the reason manager, EventManager keeps Maintenance when IsDeleted false
            // removes its only reason: its Closed status remains, with no reasons.
            var notDeleted = manager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria { IsDeleted = false });
            Assert.Equal(2, notDeleted.Count);
            Assert.Equal("Checked,Fixed,Seen", Names(notDeleted.Single(g => g.Definition == Operations).Statuses.SelectMany(s => s.Reasons)));
            var emptied = Assert.Single(notDeleted.Single(g => g.Definition == Maintenance).Statuses);
            Assert.Same(TestHost.Closed, emptied.Status);
            Assert.Empty(emptied.Reasons);

            // IsDeleted true within Maintenance keeps Ignored. Operations has no deleted reason,
            // so its group and statuses remain, but every reason list is empty.
            var deleted = Assert.Single(manager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria { GroupId = Maintenance.Id, IsDeleted = true }));
            Assert.Equal("Ignored", Names(deleted.Statuses.SelectMany(s => s.Reasons)));
            Assert.All(manager.FindStatusChangeReasonGroups(new EventStatusChangeReasonGroupCriteria { GroupId = Operations.Id, IsDeleted = true }).Single().Statuses,
                s => Assert.Empty(s.Reasons));
        }

        [Fact]
        public void ExtensionsGiveNullOrNothingForWhatIsNotSaved()
        {
            using var host = new TestHost();
            SaveStandardGroups(host);
            var manager = host.CreateManager();
            var maxId = Stored(host).Values.Max(r => r.Id);

            // An id one past the highest stored id finds no reason and gives null.
            Assert.Null(manager.GetEventStatusChangeReason(maxId + 1));
            // Unused was registered but never saved, so its group is null and its reasons are
            // empty.
            Assert.Null(manager.GetEventStatusChangeReasonGroup(Unused));
            Assert.Empty(manager.GetEventStatusChangeReasons(Unused, TestHost.Closed));
            // Maintenance was saved with Closed only, so it has no reasons under Acknowledged.
            Assert.Empty(manager.GetEventStatusChangeReasons(Maintenance, TestHost.Acknowledged));
        }
    }
}
