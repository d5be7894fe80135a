/*
 * Configuration element exposing the optional maxDegreeOfParallelism attribute as a nullable int;
 * EventComputeOptions uses it when it has a value and otherwise computes a default.
 */
using System.Configuration;

namespace FendaVia.Em2s.Events
{
    internal sealed class EventComputeManagerElement : ConfigurationElement
    {
        private const string MaxDegreeOfParallelismAttributeName = "maxDegreeOfParallelism";

        public EventComputeManagerElement()
        {
        }

        [ConfigurationProperty(MaxDegreeOfParallelismAttributeName)]
        public int? MaxDegreeOfParallelism
        {
            get
            {
                return (int?)this[MaxDegreeOfParallelismAttributeName];
            }
            set
            {
                this[MaxDegreeOfParallelismAttributeName] = value;
            }
        }
    }
}
