using System;
using System.Collections.Concurrent;
using FendaVia.Em2s.Model;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// A simple application: a registry of one service instance per service type, and an
    /// execution manager over the entity store, which is also registered as <see cref="IEntityStore"/>.
    /// </summary>
    public sealed class ExecutionApplication : IExecutionApplication
    {
        private readonly ConcurrentDictionary<Type, object> services = new ConcurrentDictionary<Type, object>();
        private readonly IExecutionManager executionManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionApplication"/> class.
        /// </summary>
        /// <param name="entityStore">The entity store of the model.</param>
        public ExecutionApplication(IEntityStore entityStore)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));

            this.executionManager = new ExecutionManager(entityStore);
            RegisterService(entityStore);
        }

        /// <summary>
        /// Gets the execution manager.
        /// </summary>
        public IExecutionManager ExecutionManager
        {
            get { return executionManager; }
        }

        /// <summary>
        /// Registers <paramref name="service"/> for the service type <typeparamref name="T"/>,
        /// replacing any instance registered before.
        /// </summary>
        public void RegisterService<T>(T service) where T : class
        {
            ValidationHelper.IsNotNull(service, nameof(service));
            services[typeof(T)] = service;
        }

        /// <summary>
        /// Gets the service registered for <typeparamref name="T"/>, or <see langword="null"/>.
        /// </summary>
        public T GetService<T>() where T : class
        {
            return services.TryGetValue(typeof(T), out var service) ? (T)service : null;
        }
    }
}
