namespace FendaVia.Em2s.Events
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	/// <summary>
	/// Represents the results of server's computation.
	/// </summary>
	public sealed class EventComputationResults
	{
		private readonly ReadOnlyCollection<EventDataGeneratorComputedSource> computedSources;
		private readonly ReadOnlyCollection<EventDataGeneratorFaultedSource> faultedSources;

		/// <summary>
		/// Initializes a new instance of the <see cref="EventComputationResults"/> class.
		/// </summary>
		/// <param name="computedSources">All computed vibratory channel (only include ones with at least 1 occurrence).</param>
		/// <param name="faultedSources">All faulted vibratory channel.</param>
		public EventComputationResults(IReadOnlyList<EventDataGeneratorComputedSource> computedSources, IReadOnlyList<EventDataGeneratorFaultedSource> faultedSources)
		{
			ValidationHelper.AllItemsAreNotNull(computedSources, nameof(computedSources));
			ValidationHelper.AllItemsAreNotNull(faultedSources, nameof(faultedSources));

			this.computedSources = computedSources.ToReadOnlyCollection();
			this.faultedSources = faultedSources.ToReadOnlyCollection();
		}

		/// <summary>
		/// Gets all <see cref="EventDataGeneratorComputedSource"/> that were successfully computed.
		/// </summary>
		/// <remarks>
		/// The list never contains channel with no occurrence.
		/// </remarks>
		public ReadOnlyCollection<EventDataGeneratorComputedSource> ComputedSources
		{
			get { return this.computedSources; }
		}

		/// <summary>
		/// Gets all <see cref="EventDataGeneratorComputedSource"/> that faulted.
		/// </summary>
		public ReadOnlyCollection<EventDataGeneratorFaultedSource> FaultedSources
		{
			get { return this.faultedSources; }
		}

		/// <summary>
		/// Gets a value indicating whether the computation succeeded (when the return value is <see langword="true"/>)
		///  or faulted (when it's <see langword="false"/>).
		/// </summary>
		/// <remarks>
		/// The computation is considered faulted if at least one source faulted.
		/// </remarks>
		public bool IsSucceeded
		{
			get
			{
				// A single faulted source marks the whole computation as faulted, even when other
				// sources were computed.
				return this.faultedSources.Count == 0;
			}
		}
	}
}
