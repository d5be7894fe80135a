namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Specifies the source of event computation.
    /// </summary>
    public enum EventSource
    {
        /// <summary>
        /// Computation was triggered by the system.
        /// </summary>
        System,

        /// <summary>
        /// Computation was triggered by the model.
        /// </summary>
        Model,

        /// <summary>
        /// Computation was triggered by the user.
        /// </summary>
        User
    }    
}
