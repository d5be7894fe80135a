using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a factory of SQL event repositories.
    /// </summary>
    public sealed class SqlEventRepositoryFactory : IEventRepositoryFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlEventRepositoryFactory"/> class.
        /// </summary>
        /// <param name="application">The execution application.</param>
        public SqlEventRepositoryFactory(IExecutionApplication application)
        {
            // The application is checked once here, so every repository this factory creates
            // shares the same non-null execution application.
            ValidationHelper.IsNotNull(application, "application");

            this.application = application;
        }

        /// <summary>
        /// Creates an event repository.
        /// </summary>
        /// <returns>A new event repository.</returns>
        public IEventRepository Create()
        {
            // Each call returns a new repository, so callers do not share repository state.
            return new SqlEventRepository(this.application);
        }

        private readonly IExecutionApplication application;
    }
}
