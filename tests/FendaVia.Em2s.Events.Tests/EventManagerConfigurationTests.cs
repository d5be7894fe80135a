/*
 * Tests the manager configuration and the compute options: finding sources by the time series they
 * depend on, plugging in an event creation strategy, and the parallelism limit read from the
 * assembly's config file. It also checks that duplicate registrations are refused, that options
 * freeze after Compute, and that sources from another configuration are rejected. AlwaysNewEvent
 * records strategy calls for inspection, and a module initializer points System.Configuration at
 * this assembly's config file so the parallelism setting is found.
 */
using System.Runtime.CompilerServices;
using FendaVia.Em2s.TimeSeries;
using static FendaVia.Em2s.Events.Tests.ComputeTests;
using static FendaVia.Em2s.Events.Tests.TestHost;

namespace FendaVia.Em2s.Events.Tests
{
    /// <summary>
    /// The manager's configuration, and the rules of the configuration and of the compute options.
    /// </summary>
    public class EventManagerConfigurationTests
    {
        [Fact]
        public void FindSourceDependenciesByReturnsTheSourcesThatDependOnASeries()
        {
            var definition = Define("Dependent");
            var a = new Meter("A");
            var b = new Meter("B");
            a.Register = (m, dependencies) => dependencies.RegisterEventDataGenerator(definition, m.Over100).DependsOnTimeSeries(m.Power);
            // B depends on its own Power and on A's, so A's series is wanted by both sources.
            b.Register = (m, dependencies) =>
            {
                var source = dependencies.RegisterEventDataGenerator(definition, m.Over100);
                source.DependsOnTimeSeries(m.Power);
                source.DependsOnTimeSeries(a.Power);
            };
            using var host = new TestHost(a, b);
            host.CreateManager();
            var configuration = host.ManagerConfiguration;

            // The order is not relied on, hence the sort.
            Assert.Equal(new[] { "A", "B" }, configuration.FindSourceDependenciesBy(a.Power).Select(s => s.Entity.Name).OrderBy(n => n));
            Assert.Same(b, Assert.Single(configuration.FindSourceDependenciesBy(b.Power)).Entity);
            // A series that no source registered yields an empty result.
            Assert.Empty(configuration.FindSourceDependenciesBy(new MemoryTimeSeries(Guid.NewGuid(), "Unused")));
        }

        [Fact]
        public void ARegisteredEventCreationStrategyDecidesWhetherALaterRunOpensANewEvent()
        {
            var (meter, definition) = Over100Meter("Strategy");
            meter.With(80, 120, 80, 130, 80);
            using var host = new TestHost(meter);
            var strategy = new AlwaysNewEvent();
            // Registered before CreateManager, since a started configuration refuses strategies.
            host.ManagerConfiguration.RegisterEventCreationStrategy(strategy);
            var manager = host.CreateManager();

            Compute(manager, definition, At(0), At(4));

            var events = Find(manager, definition);
            // With the strategy, the second run opens a New event of its own rather than joining
            // the first.
            Assert.Equal(new[] { (At(1), At(2)), (At(3), At(4)) }, events.Select(e => (e.StartTime, e.EndTime)));
            Assert.All(events, e => Assert.Equal(EventStatus.New, e.Status));
            // Called once, for the second run only, with the first event starting at hour 1 and
            // the new occurrence at hour 3; the first run had no current event to ask about.
            Assert.Equal((At(1), At(3)), Assert.Single(strategy.Calls));
        }

        [Fact]
        public void TheConfiguredMaxDegreeOfParallelismLimitsHowManySourcesComputeAtOnce()
        {
            // App.config (copied as this assembly's .dll.config) sets maxDegreeOfParallelism="1".
            var definition = Define("Parallel");
            var sync = new object();
            int running = 0, most = 0;
            // Counts generators running at once and keeps the highest count in most; the sleep
            // holds each call open long enough for others to overlap if that were allowed.
            IEnumerable<EventData> Slow(EventDataGenerationContextSource context)
            {
                lock (sync)
                    most = Math.Max(most, ++running);
                Thread.Sleep(200);
                lock (sync)
                    running--;
                return Array.Empty<EventData>();
            }
            var meters = new[] { new Meter("A"), new Meter("B"), new Meter("C") };
            foreach (var meter in meters)
                meter.Register = (m, dependencies) => dependencies.RegisterEventDataGenerator(definition, Slow);
            using var host = new TestHost(meters);
            var options = new EventComputeOptions(At(0), At(1), new EventComputeOptionsDefinitionsCriteria { Definitions = { definition } });

            var results = host.CreateManager().Compute(options);

            // The options carry the configured limit of 1.
            Assert.Equal(1, options.MaxDegreeOfParallelism);
            Assert.Equal(3, results.ComputedSources.Count);
            // No two of the three sources ever ran together.
            Assert.Equal(1, most);
        }

        [Fact]
        public void ASecondRegistrationOfTheSameDefinitionAndEntityIsRefused()
        {
            var definition = Define("Twice");
            var meter = new Meter("M");
            meter.Register = (m, dependencies) =>
            {
                dependencies.RegisterEventDataGenerator(definition, m.Over100);
                // The same definition and entity again, this time periodic.
                dependencies.RegisterEventDataGenerator(definition, context => EventData.CreateEmpty(context.EndTime), TimeSpan.FromHours(1));
            };
            using var host = new TestHost(meter);

            // Starting the manager refuses the duplicate, while the first registration stays in
            // the configuration.
            Assert.Throws<ArgumentException>(() => host.CreateManager());
            Assert.False(Assert.Single(host.ManagerConfiguration.Sources).IsPeriodic);
        }

        [Fact]
        public void ComputeFreezesItsOptionsAndRefusesAnExplicitSourceThatIsNotConfigured()
        {
            var (meter, definition) = Over100Meter("Explicit");
            meter.With(80, 120, 80);
            using var host = new TestHost(meter);
            var manager = host.CreateManager();
            // Names the one configured source explicitly instead of selecting by definition.
            var criteria = new EventComputeOptionsSourcesCriteria { Sources = { new EventComputeOptionsSourceOptions(host.ManagerConfiguration.Sources[0]) } };
            var options = new EventComputeOptions(At(0), At(2), criteria);

            var results = manager.Compute(options);

            Assert.Single(Assert.Single(results.ComputedSources).Added);
            // After Compute, the options and their criteria are frozen.
            Assert.Throws<InvalidOperationException>(() => options.Strategy = EventComputationStrategy.Delete);
            Assert.Throws<InvalidOperationException>(() => options.ShouldResetEventStatus = true);
            Assert.Throws<InvalidOperationException>(() => criteria.Sources.Clear());

            var other = new EventManagerConfiguration();
            // Constructing a manager on a second configuration registers the same meter there,
            // giving a source with the same names but from another configuration.
            new EventManager(host.Application, other);
            var foreign = new EventComputeOptions(At(0), At(2), new EventComputeOptionsSourcesCriteria { Sources = { new EventComputeOptionsSourceOptions(other.Sources[0]) } });
            // The manager refuses a source it was not configured with and lists it as
            // [entity].[definition] in the message.
            var error = Assert.Throws<InvalidOperationException>(() => manager.Compute(foreign));
            Assert.Contains("- [M].[Explicit]", error.Message);
        }

        /// <summary>
        /// A creation strategy that asks for a new event every time and records the event start and
        /// occurrence start of each call.
        /// </summary>
        internal sealed class AlwaysNewEvent : IEventComputeManagerEventCreationStrategy
        {
            public List<(DateTime EventStart, DateTime OccurrenceStart)> Calls { get; } = new List<(DateTime, DateTime)>();

            public bool ShouldCreateNewEvent(Event currentEvent, DateTime newOccurrenceStartTime)
            {
                Calls.Add((currentEvent.StartTime, newOccurrenceStartTime));
                return true;
            }
        }
    }

    internal static class TestAssemblyConfiguration
    {
        /// <summary>
        /// dotnet test runs the tests in testhost.dll, so System.Configuration would read testhost.dll.config.
        /// Points it at this assembly's .dll.config instead, before anything reads the configuration.
        /// </summary>
        [ModuleInitializer]
        internal static void Use() => AppContext.SetData("APP_CONFIG_FILE", typeof(TestAssemblyConfiguration).Assembly.Location + ".config");
    }
}
