// The host's part, and no more: it wires the events module to a SQLite file through the SQL Server
// stand-in, computes the events of one meter over a day, then finds them and moves one through
// the status workflow.
using System.Security.Principal;
using FendaVia.Em2s;
using FendaVia.Em2s.Events;
using FendaVia.Em2s.Events.Sql;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Model;
using FendaVia.Em2s.Planification;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

// Sets the default principal for this domain's threads: a generic identity named "operator" with
// no roles. Code that reads the current thread principal sees that name.
AppDomain.CurrentDomain.SetThreadPrincipal(new GenericPrincipal(new GenericIdentity("operator"), null));

// Holds the only connection string, "Default", in memory. The raw insert below reads the same
// entry.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:Default"] = "Data Source=events.db" })
    .Build();

var acknowledged = EventStatus.Register(2, LocalizableString.FromString("Acknowledged"));
// The workflow starts every event at New and allows one move, New to Acknowledged. That move asks
// for no change reasons.
var workflow = new EventStatusWorkflowDefinition(EventStatus.New, new[]
{
    new EventStatusTransition(LocalizableString.FromString("Acknowledge"), EventStatus.New, acknowledged,
        Array.Empty<EventStatusChangeReason>(), LocalizableString.FromString("The operator has seen the event")),
});

var overconsumption = EventDefinition.Create(new Guid("5d2c9a55-9f3e-4d35-a7a4-1f3f1c1e0a01"), EventCategory.Process,
        LocalizableString.FromString("Overconsumption"), StandardEventQuantificationMethods.Max, StandardEventOccurrenceQuantificationMethods.Max)
    .WithSeverityMethod(StandardEventSeverityMethods.Critical)
    .WithOccurrenceSeverityMethod(StandardOccurrenceSeverityMethods.Critical)
    .Register();

// One meter whose power is read every hour; above 100 kW it overconsumes.
var day = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
var power = new MemoryTimeSeries(new Guid("0b6f1e0e-6a55-4f57-9c39-7e6a6f9d0b02"), "Power");
// Readings above 100 fall at 02:00-03:00 (120, 130) and 06:00-08:00 (110, 140, 150). Those are the
// two runs the generator turns into occurrences, with maxima 130 and 150.
double[] values = { 80, 90, 120, 130, 95, 85, 110, 140, 150, 90, 80, 70 };
for (int hour = 0; hour < values.Length; hour++)
{
    // Sample i is stamped day plus i hours, so the twelve samples run from 00:00 to 11:00.
    power.Add(day.AddHours(hour), values[hour]);
}

var meter = new Meter(new Guid("8e1d7c3a-2b4f-4e6a-9d1c-3f2a5b6c7d03"), "Meter 1", "M1", power, overconsumption);
var store = new EntityStore(1);
store.Add(meter);

var application = new ExecutionApplication(store);
application.RegisterService<IConfiguration>(configuration);
application.RegisterService<ITimeService>(new TimeService());
application.RegisterService<IEventRepositoryFactory>(new SqlEventRepositoryFactory(application));
application.RegisterService<IEventStatusChangeReasonRepository>(new SqlEventStatusChangeReasonRepository(configuration));
application.RegisterService<IEventStatusChangeReasonManager>(new EventStatusChangeReasonManager(application));
application.RegisterService<IEventStatusWorkflowFactory>(new EventStatusWorkflowFactory(workflow));

// The model's row of the meter, visible from configuration version 1 on.
using (var connection = SqlClientFactory.Instance.CreateConnection())
{
    connection.ConnectionString = configuration.GetConnectionString("Default");
    connection.Open();
    using var command = connection.CreateCommand();
    // The NOT EXISTS guard lets a second run against the same events.db file skip the row instead
    // of inserting it again.
    command.CommandText = "INSERT INTO [Object] ([Id], [StartConfigurationVersionId], [EndConfigurationVersionId]) SELECT @id, 1, NULL WHERE NOT EXISTS (SELECT 1 FROM [Object] WHERE [Id] = @id)";
    var id = command.CreateParameter();
    id.ParameterName = "@id";
    id.Value = meter.Id;
    command.Parameters.Add(id);
    command.ExecuteNonQuery();
}

var manager = new EventManager(application, new EventManagerConfiguration());

// The window ends at day plus 11 hours (12 - 1), the time of the last sample.
var computeOptions = new EventComputeOptions(day, day.AddHours(values.Length - 1), new EventComputeOptionsDefinitionsCriteria { Definitions = { overconsumption } });
var results = manager.Compute(computeOptions);
Console.WriteLine($"Computed: {results.ComputedSources.Count} source(s), faulted: {results.FaultedSources.Count}");

var query = new EventQuery { Definitions = { overconsumption }, IncludeOccurrences = true, SortCriteria = EventQuerySortCriteria.StartTime, SortOrder = SortOrder.Ascending };
var events = manager.Find(query);
foreach (var @event in events)
{
    Console.WriteLine($"Event {@event.Id}: {@event.StartTime:HH:mm}-{@event.EndTime:HH:mm} max {@event.Quantification} kW, {@event.Severity}, {@event.Status}");
    foreach (var occurrence in @event.Occurrences)
    {
        Console.WriteLine($"  occurrence {occurrence.StartTime:HH:mm}-{occurrence.EndTime:HH:mm} max {occurrence.Quantification} kW");
    }
}

// First throws when the query found no event.
var first = events.First();
// The workflow defines a move only from New. This check skips the change when the event is already
// in another status, for example Acknowledged from an earlier run on the same file.
if (first.Status == EventStatus.New)
{
    manager.ChangeStatus(first, new EventStatusChangeInfo(acknowledged) { UserComments = "Checked on site" });
}
manager.AddUserComment(first, new EventUserComment("The heating was left on."));
Console.WriteLine($"Event {first.Id} is now {first.Status}");

// Reads the log entries of the first event only.
var log = manager.GetChangeLogEntries(new EventChangeLogCriteria { EventId = first.Id });
Console.WriteLine($"Change log of event {first.Id} ({log.TotalCount} entries):");
foreach (var entry in log)
{
    Console.WriteLine($"  {entry.DateTime:u} {entry.Type} {entry.OldValue} -> {entry.NewValue} {entry.UserName}: {entry.Comment}");
}

/// <summary>
/// A meter of the host's model: its overconsumption events are generated from its power series.
/// </summary>
internal sealed class Meter : EntityBase, IEventDependency
{
    private readonly MemoryTimeSeries power;
    private readonly EventDefinition overconsumption;

    public Meter(Guid id, string name, string mnemonic, MemoryTimeSeries power, EventDefinition overconsumption)
        : base(id, name, mnemonic)
    {
        this.power = power;
        this.overconsumption = overconsumption;
    }

    public void InitializeEventDependencies(IReadOnlyEntitiesCollection entities, IEventDependencies dependencies)
    {
        // The generator is tied to the power series, so the context it receives carries that
        // series' samples under the power key.
        dependencies.RegisterEventDataGenerator(overconsumption, Generate).DependsOnTimeSeries(power);
    }

    // A value above 100 kW is an event datum; any other is an empty one, which ends the occurrence.
    private IEnumerable<EventData> Generate(EventDataGenerationContextSource context)
    {
        // Samples without a value are dropped, so they neither extend nor end a run. A value of
        // exactly 100 is not above the threshold and gives an empty datum. For example, 95 at
        // 04:00 closes the run that 120 began at 02:00.
        return context.InputDataSamples[power]
            .Where(sample => sample.Value.HasValue)
            .Select(sample => sample.Value > 100 ? EventData.Create(sample.Time, sample.Value.Value) : EventData.CreateEmpty(sample.Time));
    }
}
