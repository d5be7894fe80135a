namespace FendaVia.Em2s
{
    /// <summary>
    /// Gives the display name of an enumeration member as a resource of a resource class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LocalizableEnumMemberDisplayNameAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance with the resource class and the name of the resource.
        /// </summary>
        public LocalizableEnumMemberDisplayNameAttribute(Type resourceType, string resourceName)
        {
            this.ResourceType = resourceType;
            this.ResourceName = resourceName;
        }

        /// <summary>
        /// Gets the resource class.
        /// </summary>
        public Type ResourceType { get; }

        /// <summary>
        /// Gets the name of the resource.
        /// </summary>
        public string ResourceName { get; }
    }
}
