/*
 * Builds one host per test: an ExecutionApplication over an EntityStore at configuration version
 * 1. Its services are the SQL event repository factory, the reason repository and manager, and a
 * workflow factory fixed to Workflow. Each entity passed in is added to the store and gets an
 * Object row visible from version 1 onward. The database is a new temp file, deleted on Dispose.
 * Tests in the assembly run one at a time. Meter holds an in-memory Power series and a Register
 * callback, which InitializeEventDependencies calls to declare its generators.
 */
using System.Security.Principal;
using FendaVia.Em2s.Events.Sql;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Model;
using FendaVia.Em2s.Planification;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FendaVia.Em2s.Events.Tests
{
    /// <summary>
    /// The host's part, as the example does it, on a new SQLite file per test: the application with
    /// its real services, the entity store (configuration version 1) and the manager configuration.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        /// <summary>
        /// Statuses are registered statically, once per process, and shared by all tests.
        /// </summary>
        public static readonly EventStatus Acknowledged = EventStatus.Register(2, LocalizableString.FromString("Acknowledged"));
        public static readonly EventStatus Closed = EventStatus.Register(3, LocalizableString.FromString("Closed"));

        /// <summary>
        /// The only transitions are New to Acknowledged and Acknowledged to Closed, each without
        /// reasons; any other change is refused.
        /// </summary>
        public static readonly EventStatusWorkflowDefinition Workflow = new EventStatusWorkflowDefinition(EventStatus.New, new[]
        {
            new EventStatusTransition(LocalizableString.FromString("Acknowledge"), EventStatus.New, Acknowledged, Array.Empty<EventStatusChangeReason>(), LocalizableString.FromString("Seen")),
            new EventStatusTransition(LocalizableString.FromString("Close"), Acknowledged, Closed, Array.Empty<EventStatusChangeReason>(), LocalizableString.FromString("Done")),
        });

        /// <summary>
        /// A new file name per host, so no two tests share a database.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), $"events-{Guid.NewGuid():N}.db");

        static TestHost()
        {
            // Runs once per process, since an AppDomain's thread principal can be set only once.
            AppDomain.CurrentDomain.SetThreadPrincipal(new GenericPrincipal(new GenericIdentity("tester"), null));
        }

        public TestHost(params EntityBase[] entities)
        {
            Configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:Default"] = "Data Source=" + path })
                .Build();
            // The store's configuration version 1 matches the start version of the Object rows
            // written below.
            Store = new EntityStore(1);
            Application = new ExecutionApplication(Store);
            Application.RegisterService(Configuration);
            Application.RegisterService<ITimeService>(new TimeService());
            Application.RegisterService<IEventRepositoryFactory>(new SqlEventRepositoryFactory(Application));
            Application.RegisterService<IEventStatusChangeReasonRepository>(new SqlEventStatusChangeReasonRepository(Configuration));
            Application.RegisterService<IEventStatusChangeReasonManager>(new EventStatusChangeReasonManager(Application));
            // Every workflow the factory creates uses this one definition.
            Application.RegisterService<IEventStatusWorkflowFactory>(new EventStatusWorkflowFactory(Workflow));
            foreach (var entity in entities)
            {
                Store.Add(entity);
                // A null end version leaves the entity visible with no end.
                AddObject(entity.Id, 1, null);
            }
        }

        public IConfiguration Configuration { get; }

        public EntityStore Store { get; }

        public ExecutionApplication Application { get; }

        public EventManagerConfiguration ManagerConfiguration { get; } = new EventManagerConfiguration();

        /// <summary>
        /// Each call gives a new manager over the same application and configuration.
        /// </summary>
        public EventManager CreateManager() => new EventManager(Application, ManagerConfiguration);

        /// <summary>
        /// Writes the model's row of an entity, visible from one configuration version to another.
        /// </summary>
        public void AddObject(Guid id, int startVersion, int? endVersion)
        {
            // The cast to object lets ?? pick DBNull.Value, so a null end version is written as
            // NULL.
            Execute("INSERT INTO [Object] ([Id], [StartConfigurationVersionId], [EndConfigurationVersionId]) VALUES (@id, @start, @end)",
                ("@id", id), ("@start", startVersion), ("@end", (object)endVersion ?? DBNull.Value));
        }

        /// <summary>
        /// Opens a new connection per call and passes each pair as a named parameter.
        /// </summary>
        public object Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = SqlClientFactory.Instance.CreateConnection();
            connection.ConnectionString = Configuration.GetConnectionString("Default");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = name;
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
            // Returns the first column of the first row, or null when there is no row.
            return command.ExecuteScalar();
        }

        public void Dispose()
        {
            // Pooled connections would keep the file open; clearing them first lets the delete go
            // through.
            SqliteConnection.ClearAllPools();
            File.Delete(path);
        }

        /// <summary>
        /// A new id on each call, so each run registers its own definition.
        /// </summary>
        public static EventDefinition Define(string name) =>
            EventDefinition.Create(Guid.NewGuid(), EventCategory.Process, LocalizableString.FromString(name), StandardEventQuantificationMethods.Max, StandardEventOccurrenceQuantificationMethods.Max).Register();

        /// <summary>
        /// Counts hours from a fixed UTC midnight: At(50) is two days and two hours after At(0).
        /// </summary>
        public static DateTime At(int hour) => new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(hour);
    }

    /// <summary>
    /// An entity of the host's model whose generators are registered by the test.
    /// </summary>
    internal sealed class Meter : EntityBase, IEventDependency
    {
        /// <summary>
        /// The name is used for both name arguments.
        /// </summary>
        public Meter(string name) : base(Guid.NewGuid(), name, name) { }

        public MemoryTimeSeries Power { get; } = new MemoryTimeSeries(Guid.NewGuid(), "Power");

        /// <summary>
        /// By default, a meter registers no generator.
        /// </summary>
        public Action<Meter, IEventDependencies> Register { get; set; } = (meter, dependencies) => { };

        public void InitializeEventDependencies(IReadOnlyEntitiesCollection entities, IEventDependencies dependencies) => Register(this, dependencies);

        /// <summary>
        /// Adds hourly power values from <see cref="TestHost.At"/>(0); null adds nothing.
        /// </summary>
        public Meter With(params double?[] values)
        {
            // The index is the hour: values[1] goes at At(1).
            for (int hour = 0; hour < values.Length; hour++)
            {
                // A null leaves a gap at that hour.
                if (values[hour].HasValue)
                    Power.Add(TestHost.At(hour), values[hour]);
            }
            return this;
        }

        /// <summary>
        /// A generator: a value above the threshold is an event datum, any other an empty one.
        /// </summary>
        public IEnumerable<EventData> Over100(EventDataGenerationContextSource context) =>
            context.InputDataSamples[Power].Where(s => s.Value.HasValue)
                .Select(s => s.Value > 100 ? EventData.Create(s.Time, s.Value.Value) : EventData.CreateEmpty(s.Time));
    }
}
