/*
 * Rebuilds the event occurrences of one generator source over its time window from ordered data
 * samples. ComputeEventOccurrence first pads the window with synthetic samples at its bounds. It
 * then walks the samples as runs of empty and non-empty values. Empty runs cut or remove existing
 * occurrences through DeleteOccurrence, and non-empty runs extend, create or merge them through
 * CreateOccurrence. Every mutation goes through the nested EventOccurrenceList, which owns a
 * working copy of the old events and records each add, delete, update, merge and quantification
 * change in one EventChanges object. Purging and event-level quantification run last, after all
 * occurrences are settled.
 */
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Events
{
    internal class EventComputeManager
    {
        private readonly DateTime utcNow;
        private readonly EventManagerConfiguration configuration;

        /// <summary>
        /// Both arguments are checked up front; the time must be UTC with no millisecond part, the
        /// same whole-second rule every sample and occurrence time follows.
        /// </summary>
        public EventComputeManager(DateTime utcNow, EventManagerConfiguration configuration)
        {
            ValidationHelper.IsUtcDateTime(utcNow, "utcNow");
            ValidationHelper.HasNoMillisecond(utcNow, "utcNow");
            ValidationHelper.IsNotNull(configuration, "configuration");

            this.utcNow = utcNow;
            this.configuration = configuration;
        }

        /// <summary>
        /// Returns the changes that bring oldEvents in line with eventDataList inside source's
        /// StartTime..EndTime window. Samples must be sorted by Time. The oldEvents list itself is
        /// not modified because EventOccurrenceList copies it, but the Event and EventOccurrence
        /// objects it holds are changed in place.
        /// </summary>
        public EventChanges ComputeEventOccurrence(EventDataGenerationContextSource source, IEventFactory eventFactory,
                                                   IReadOnlyList<EventData> eventDataList,
                                                   IReadOnlyList<Event> oldEvents)
        {
            ValidationHelper.IsNotNull(source, "source");
            ValidationHelper.IsNotNull(eventFactory, "eventFactory");
            ValidationHelper.AllItemsAreNotNull(eventDataList, "eventDataList");
            ValidationHelper.AllItemsAreNotNull(oldEvents, "oldEvents");
            ContractReboot.Requires<ArgumentException>(eventDataList.IsOrdered(eventData => eventData.Time));

            // Only samples inside the closed window take part in run detection; the full list is
            // used later to quantify each occurrence.
            var currentEventDataListContext = eventDataList.Where(s => s.Time >= source.StartTime && s.Time <= source.EndTime).ToList();
            // Without a sample exactly at StartTime, the window is opened by an empty sample, so
            // the first run starts at StartTime and the span before the first real sample is
            // treated as a gap. This also guarantees the list is never empty when Last is called
            // below.
            if (!eventDataList.Any(ds => ds.Time == source.StartTime))
            {
                var data = EventData.CreateEmpty(source.StartTime);
                currentEventDataListContext.Insert(0, data);
            }

            var needToAddLastData = false;
            // lastData is taken before any synthetic end sample is appended, so it is either the
            // last real sample in the window or the empty start sample.
            var lastData = currentEventDataListContext.Last();

            // A missing sample at EndTime is filled by carrying the last sample forward: empty
            // stays empty, and a value is copied at EndTime with the default severity of
            // EventData.Create. Example: window 10:00:00..10:05:00 with last real sample 10:02:00
            // = 3.5 gives a synthetic 10:05:00 = 3.5, and needToAddLastData records that this
            // point is not real.
            if (!eventDataList.Any(ds => ds.Time == source.EndTime))
            {
                EventData data;

                if (lastData.IsEmpty)
                {
                    data = EventData.CreateEmpty(source.EndTime);
                }
                else
                {
                    data = EventData.Create(source.EndTime, lastData.Value.Value);
                }

                currentEventDataListContext.Add(data);
                needToAddLastData = true;
            }

            // lastDataInDB marks the first sample of the current run of equal emptiness; the loop
            // acts only when that run ends, either because emptiness flips or because the window
            // end is reached.
            var eventOccurrenceList = new EventOccurrenceList(oldEvents, eventFactory, source, this.configuration);
            var lastDataInDB = currentEventDataListContext[0];
            for (int i = 1; i < currentEventDataListContext.Count; i++)
            {
                if (currentEventDataListContext[i].IsEmpty != lastDataInDB.IsEmpty)
                {
                    // An empty run is ending: occurrences inside the gap, from its first sample to
                    // the first non-empty sample, are removed or trimmed.
                    if (lastDataInDB.IsEmpty)
                    {
                        DeleteOccurrence(lastDataInDB.Time, currentEventDataListContext[i].Time, eventOccurrenceList, false);
                        lastDataInDB = currentEventDataListContext[i];

                        // This is a reference comparison with lastData. When a non-empty run
                        // starts on the last real sample, an occurrence is created at that single
                        // instant and quantified here. This also covers the case where that sample
                        // sits exactly at EndTime and the loop stops.
                        if (currentEventDataListContext[i] == lastData)
                        {
                            var lastOpenEventOccurrence = CreateOccurrence(lastData.Time, lastData.Time, eventOccurrenceList, lastData);
                            var currentDataList = eventDataList.Where(s => s.Time >= lastOpenEventOccurrence.StartTime && s.Time <= lastOpenEventOccurrence.EndTime);
                            eventOccurrenceList.RecomputeEventOccurrenceQuantification(lastOpenEventOccurrence, currentDataList);
                        }
                    }
                    else
                    {
                        // A non-empty run is ending at an empty sample, so the occurrence spans
                        // from the run's first sample to that empty sample's time, and
                        // CreateOccurrence marks it closed. Example: 10:00 = 1, 10:01 = 2, 10:02 =
                        // empty gives an occurrence 10:00..10:02.
                        var eventOccurrence = CreateOccurrence(lastDataInDB.Time, currentEventDataListContext[i].Time, eventOccurrenceList, currentEventDataListContext[i]);
                        lastDataInDB = currentEventDataListContext[i];
                        // Quantification uses the full sample list restricted to the occurrence's
                        // final bounds, which can be wider than the run when an existing
                        // occurrence was reused.
                        var currentDataList = eventDataList.Where(s => s.Time >= eventOccurrence.StartTime && s.Time <= eventOccurrence.EndTime);
                        eventOccurrenceList.RecomputeEventOccurrenceQuantification(eventOccurrence, currentDataList);
                    }
                }
                else
                {
                    // Runs of equal emptiness are flushed only at the window end; earlier equal
                    // samples just extend the current run.
                    if (currentEventDataListContext[i].Time == source.EndTime)
                    {
                        var endTime = source.EndTime;
                        var startTime = lastDataInDB.Time;
                        if (lastDataInDB.IsEmpty)
                        {
                            DeleteOccurrence(startTime, endTime, eventOccurrenceList, false);
                        }
                        else
                        {
                            // When the EndTime sample is synthetic, the occurrence stops at the
                            // last real sample instead of reaching EndTime.
                            if (needToAddLastData)
                            {
                                endTime = lastData.Time;
                            }

                            // The EndTime sample is non-empty here, so whether the occurrence is
                            // closed is decided by EventOccurrenceList.IsClosed.
                            var eventOccurrence = CreateOccurrence(startTime, endTime, eventOccurrenceList,
                                                                   currentEventDataListContext[i]);
                            var currentDataList = eventDataList.Where(s => s.Time >= eventOccurrence.StartTime && s.Time <= eventOccurrence.EndTime);
                            eventOccurrenceList.RecomputeEventOccurrenceQuantification(eventOccurrence, currentDataList);

                            // Whatever lies after the last real sample up to EndTime is cleared.
                            // The true flag makes an occurrence cut by this range end on the last
                            // real sample rather than one second after it. Example: last real
                            // sample 10:02:00 and EndTime 10:05:00 clear 10:02:01..10:05:00 and
                            // trim an overlapping occurrence to end at 10:02:00.
                            if (needToAddLastData)
                            {
                                DeleteOccurrence(endTime.AddSeconds(1), source.EndTime, eventOccurrenceList, true);
                            }
                        }
                    }
                }
            }

            // Order matters: empty events are handled and event bounds are reset to their
            // occurrences before event quantification reads those occurrences.
            eventOccurrenceList.PurgeEvent(source.ComputeOptions);
            eventOccurrenceList.RecomputeEventQuantification();
            return eventOccurrenceList.Changes;
        }

        /// <summary>
        /// Clears the closed range startTime..endTime from every existing occurrence. Occurrences
        /// fully inside are deleted. One straddling both ends is split, with the left part closed
        /// at startTime and the right part starting at endTime in the same event. One straddling
        /// only startTime is cut back to end there, keeping its closed flag, and one straddling
        /// only endTime is moved to start there. The loop runs over a snapshot, so deletions and
        /// additions do not disturb it.
        /// </summary>
        private void DeleteOccurrence(DateTime startTime, DateTime endTime, EventOccurrenceList oldEventOccurrence,
                                      bool isLastAddedEventData)
        {
            var interval = new FiniteIntervalTime(startTime, endTime);
            foreach (var occurrence in oldEventOccurrence.EventOccurrences)
            {
                if (interval.Contains(occurrence.Interval))
                {
                    oldEventOccurrence.DeleteOccurrence(occurrence);
                }
                else
                {
                    if (occurrence.Interval.ContainsStrictly(startTime))
                    {
                        if (occurrence.Interval.ContainsStrictly(endTime))
                        {
                            // The right part copies the original's end before the next call
                            // shortens the original, which would otherwise change the value being
                            // copied.
                            var newOccurrence = new EventOccurrence(occurrence.Source, endTime);
                            newOccurrence.EndTime = occurrence.EndTime;
                            oldEventOccurrence.UpdateOccurrenceEndTime(occurrence, startTime, true);
                            oldEventOccurrence.AddOccurrence(newOccurrence, occurrence.Event);
                        }
                        else
                        {
                            var time = startTime;
                            if (isLastAddedEventData)
                            {
                                // With the flag set, the cleared range starts one second after the
                                // last real sample, so stepping back one second lands the end
                                // exactly on that sample.
                                time = startTime.AddSeconds(-1);
                            }

                            oldEventOccurrence.UpdateOccurrenceEndTime(occurrence, time, occurrence.IsClosed);
                        }
                    }
                    else
                    {
                        if (occurrence.Interval.ContainsStrictly(endTime))
                        {
                            oldEventOccurrence.UpdateOccurrenceStartTime(occurrence, endTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces the occurrence covering startTime..endTime. It reuses the first existing
        /// occurrence that overlaps the range or is still open, or else creates a zero-length
        /// System occurrence at startTime in the event GetEvent chooses. Occurrences starting
        /// inside the range after it are deleted, and if they belonged to another event, events are
        /// merged. The end never shrinks: it becomes the later of the current end and endTime.
        /// </summary>
        private EventOccurrence CreateOccurrence(DateTime startTime, DateTime endTime,
                                                 EventOccurrenceList oldEventOccurrence, EventData lastEventData)
        {
            var eventOccurrence = oldEventOccurrence.GetFirstOccurrence(new FiniteIntervalTime(startTime, endTime));

            if (eventOccurrence == null)
            {
                eventOccurrence = new EventOccurrence(EventSource.System, startTime);
                eventOccurrence.EndTime = startTime;
                var oe = oldEventOccurrence.GetEvent(startTime);
                oldEventOccurrence.AddOccurrence(eventOccurrence, oe);
            }

            var @event = eventOccurrence.Event;

            foreach (var occurrence in oldEventOccurrence.EventOccurrences)
            {
                // The last absorbed occurrence in snapshot order decides which event is merged.
                if (occurrence.StartTime > eventOccurrence.StartTime && occurrence.StartTime < endTime)
                {
                    @event = occurrence.Event;
                    oldEventOccurrence.DeleteOccurrence(occurrence);
                }
            }

            // MergeEvent folds every event that starts after this occurrence's event, up to the
            // absorbed event's start, into this one, so intervening events are pulled in too.
            if (@event != null && @event != eventOccurrence.Event)
            {
                oldEventOccurrence.MergeEvent(eventOccurrence.Event, @event.StartTime);
            }

            DateTime finalEndTime;
            if (eventOccurrence.EndTime > endTime)
            {
                finalEndTime = eventOccurrence.EndTime;
            }
            else
            {
                finalEndTime = endTime;
            }

            // An empty closing sample always closes the occurrence. Otherwise it stays open only
            // while it is its event's last occurrence and no event starts after endTime.
            var isClosed = lastEventData.IsEmpty || oldEventOccurrence.IsClosed(eventOccurrence, endTime);

            oldEventOccurrence.UpdateOccurrenceEndTime(eventOccurrence, finalEndTime, isClosed);
            return eventOccurrence;
        }

        /// <summary>
        /// Working set for one computation: a private copy of the old events list plus the
        /// EventChanges log. Each helper both mutates the Event or EventOccurrence objects and
        /// records the matching change, so the two stay in step.
        /// </summary>
        private class EventOccurrenceList
        {
            private readonly List<Event> events;
            private readonly EventChanges changes;
            private readonly IEventFactory eventFactory;
            private readonly EventDataGenerationContextSource source;
            private readonly EventManagerConfiguration configuration;

            public EventOccurrenceList(IReadOnlyList<Event> events, IEventFactory eventFactory,
                                       EventDataGenerationContextSource source, EventManagerConfiguration configuration)
            {
                ValidationHelper.AllItemsAreNotNull(events, "events");
                ValidationHelper.IsNotNull(eventFactory, "eventFactory");
                ValidationHelper.IsNotNull(source, "source");
                ValidationHelper.IsNotNull(configuration, "configuration");

                this.events = events.ToList();
                changes = new EventChanges();
                this.eventFactory = eventFactory;
                this.source = source;
                this.configuration = configuration;
            }

            /// <summary>
            /// Flattened into a new array on each read, ordered by event list order and then by
            /// each event's occurrence order; callers can add or remove occurrences while iterating
            /// it.
            /// </summary>
            public IReadOnlyCollection<EventOccurrence> EventOccurrences
            {
                get
                {
                    return events.SelectMany(e => e.Occurrences).ToArray();
                }
            }

            public EventChanges Changes
            {
                get{ return changes;}
            }

            /// <summary>
            /// An occurrence that is not its event's last is always closed. The last one is closed
            /// only if some event in the list starts after time.
            /// </summary>
            public bool IsClosed(EventOccurrence occurrence, DateTime time)
            {
                if (occurrence.Event.LastOccurrence == occurrence)
                {
                    if (events.Any(e => e.StartTime > time))
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    return true;
                }
            }

            /// <summary>
            /// Chooses the event that an occurrence at time should join. An event with StartTime
            /// &lt;= time &lt; EndTime wins at once. Otherwise, the last event in list order that
            /// started at or before time becomes a candidate, dropped if the configured strategy
            /// asks for a new event. With no event left, the first later event is reused if it
            /// starts by GlobalEndTime. Otherwise a new event is created. Example: an event ending
            /// exactly at time is not a match and is only a candidate.
            /// </summary>
            public Event GetEvent(DateTime time)
            {
                ValidationHelper.IsUtcDateTime(time, "time");
                ValidationHelper.HasNoMillisecond(time, "time");

                Event ret = null;
                bool needToCreateNewEvent = false;
                foreach (var e in events)
                {
                    if (e.StartTime <= time)
                    {
                        if (e.EndTime > time)
                        {
                            ret = e;
                            needToCreateNewEvent = false;
                            break;
                        }
                        else
                        {
                            ret = e;
                            needToCreateNewEvent = true;
                        }
                    }
                }

                if (needToCreateNewEvent &&
                    configuration.EventCreationStrategy.ShouldCreateNewEvent(ret, time))
                {
                    ret = null;
                }

                if (ret == null)
                {
                    var nextEvent = events.FirstOrDefault(z => z.StartTime > time);
                    if (nextEvent != null)
                    {
                        if (nextEvent.StartTime <= source.ComputeOptions.GlobalEndTime)
                        {
                            ret = nextEvent;
                        }
                        else
                        {
                            ret = eventFactory.Create(time);
                            // Ending one second before the next event keeps the new event from
                            // overlapping it.
                            ret.EndTime = nextEvent.StartTime.AddSeconds(-1);
                            changes.AddNewEvent(ret);
                            events.Add(ret);
                        }
                    }
                    else
                    {
                        ret = eventFactory.Create(time);
                        ret.EndTime = time;
                        changes.AddNewEvent(ret);
                        events.Add(ret);
                    }
                }

                return ret;
            }

            /// <summary>
            /// Links the occurrence to the event and logs it as added; it is used both for new
            /// System occurrences and for the right part of a split.
            /// </summary>
            public void AddOccurrence(EventOccurrence occurrence, Event @event)
            {
                ValidationHelper.IsNotNull(occurrence, "occurrence");
                ValidationHelper.IsNotNull(@event, "event");

                @event.AddOccurrence(occurrence);
                changes.AddOccurrence(occurrence);
            }

            /// <summary>
            /// Unlinks the occurrence from its current event and logs the deletion; the event is
            /// kept even if it becomes empty, and PurgeEvent handles it later.
            /// </summary>
            public void DeleteOccurrence(EventOccurrence occurrence)
            {
                ValidationHelper.IsNotNull(occurrence, "occurrence");

                occurrence.Event.RemoveOccurence(occurrence);
                changes.DeleteOccurrence(occurrence);
            }

            /// <summary>
            /// Moves an occurrence's start, and when it is its event's first occurrence the event
            /// start moves with it. A change is logged only if the start actually differs.
            /// </summary>
            public void UpdateOccurrenceStartTime(EventOccurrence occurrence, DateTime time)
            {
                ValidationHelper.IsNotNull(occurrence, "occurrence");
                ValidationHelper.IsNotNull(occurrence.Event, "Event");
                ValidationHelper.IsUtcDateTime(time, "time");
                ValidationHelper.HasNoMillisecond(time, "time");

                var oldTime = occurrence.StartTime;

                // Both branches assign the same two values; only the order differs: event first
                // when moving earlier, occurrence first when moving later.
                if (occurrence == occurrence.Event.FirstOccurrence)
                {
                    if (occurrence.StartTime >= time)
                    {
                        occurrence.Event.StartTime = time;
                        occurrence.StartTime = time;
                    }
                    else
                    {
                        occurrence.StartTime = time;
                        occurrence.Event.StartTime = time;
                    }
                }
                else
                {
                    occurrence.StartTime = time;
                }

                if (oldTime != occurrence.StartTime)
                {
                    changes.UpdateOccurrence(occurrence);
                }
            }


            /// <summary>
            /// Counterpart of the start update for the end: the last occurrence carries the event
            /// end along, and a change is logged when either the end or the closed flag differs.
            /// </summary>
            public void UpdateOccurrenceEndTime(EventOccurrence occurrence, DateTime time, bool isClosed)
            {
                ValidationHelper.IsNotNull(occurrence, "occurrence");
                ValidationHelper.IsNotNull(occurrence.Event, "Event");
                ValidationHelper.IsUtcDateTime(time, "time");
                ValidationHelper.HasNoMillisecond(time, "time");

                var oldTime = occurrence.EndTime;
                var oldIsClosed = occurrence.IsClosed;

                if (occurrence.Event.LastOccurrence == occurrence)
                {
                    occurrence.Event.EndTime = time;
                }

                occurrence.EndTime = time;
                occurrence.IsClosed = isClosed;
                if (oldTime != occurrence.EndTime || oldIsClosed != occurrence.IsClosed)
                {
                    changes.UpdateOccurrence(occurrence);
                }
            }

            /// <summary>
            /// Returns the first occurrence in snapshot order that overlaps interval, pulling its
            /// start back to interval.Start when it starts at or after it. An overlapping
            /// occurrence that is closed and ends exactly at interval.Start is skipped, so a
            /// touching closed occurrence is not reopened. A non-overlapping occurrence is still
            /// returned when it is open and started at or before interval.Start, since
            /// CreateOccurrence then extends it. Returns null when nothing matches.
            /// </summary>
            public EventOccurrence GetFirstOccurrence(FiniteIntervalTime interval)
            {
                ValidationHelper.IsNotNull(interval, "interval");
                foreach (var occurrence in EventOccurrences)
                {
                    if (occurrence.Interval.IntersectsWith(interval))
                    {
                        if (occurrence.StartTime >= interval.Start)
                        {
                            UpdateOccurrenceStartTime(occurrence, interval.Start);
                        }

                        if (occurrence.EndTime == interval.Start && occurrence.IsClosed)
                        {
                            continue;
                        }

                        return occurrence;
                    }
                    else
                    {
                        if (occurrence.StartTime <= interval.Start && !occurrence.IsClosed)
                        {
                            return occurrence;
                        }
                    }
                }

                return null;
            }

            public void MergeEvent(Event @event, DateTime time)
            {
                ContractReboot.Requires<ArgumentException>(Contract.ForAll(@event.Occurrences, occurrence => occurrence != null));

                ValidationHelper.IsNotNull(@event, "event");
                ValidationHelper.IsUtcDateTime(time, "time");
                ValidationHelper.HasNoMillisecond(time, "time");
                foreach (var candidate in events.Where(e => e.StartTime > @event.StartTime && e.StartTime <= time))
                {
                    @event.EndTime = candidate.EndTime;
                    var oldOccurrences = candidate.Occurrences.ToList();
                    candidate.ClearOccurrences();
                    oldOccurrences.ForEach(loc => @event.AddOccurrence(loc));
                    changes.RegisterEventToMerge(@event, candidate);
                }
            }

            /// <summary>
            /// Events left without occurrences are logged for deletion only under the Delete
            /// strategy and are otherwise left untouched. Events with occurrences have their bounds
            /// reset to their first occurrence's start and last occurrence's end.
            /// </summary>
            public void PurgeEvent(EventComputeOptions options)
            {
                ValidationHelper.IsNotNull(options, "options");

                foreach (var @event in events)
                {
                    if (!@event.Occurrences.Any())
                    {
                        if (options.Strategy == EventComputationStrategy.Delete)
                        {
                            changes.DeleteEvent(@event);
                        }
                    }
                    else
                    {
                        @event.StartTime = @event.FirstOccurrence.StartTime;
                        @event.EndTime = @event.LastOccurrence.EndTime;
                    }
                }
            }

            /// <summary>
            /// Recomputes one occurrence's quantification and severity from its event definition
            /// using the given samples; an empty sample set changes nothing. Only a quantification
            /// change is logged, and only for events with a non-zero Id; a severity change alone is
            /// not logged.
            /// </summary>
            public void RecomputeEventOccurrenceQuantification(EventOccurrence eventOccurrence, IEnumerable<EventData> eventDatas)
            {
                ValidationHelper.IsNotNull(eventOccurrence, "eventOccurrence");
                ValidationHelper.AllItemsAreNotNull(eventDatas, "eventDatas");

                if (eventDatas.Any())
                {
                    var oldQuantification = eventOccurrence.Quantification;
                    var newQuantification = eventOccurrence.Event.Definition.OccurrenceQuantificationMethod.Compute(eventDatas);
                    eventOccurrence.Quantification = newQuantification;
                    eventOccurrence.Severity = eventOccurrence.Event.Definition.OccurrenceSeverityMethod.Compute(eventDatas);

                    //Do not register inserted event occurrence
                    if (oldQuantification != newQuantification && eventOccurrence.Event.Id != 0)
                    {
                        changes.UpdateOccurrence(eventOccurrence);
                    }
                }
            }

            /// <summary>
            /// Applies the same rule at event level, computed over all of each event's occurrences
            /// after purging; the old quantification is passed along with the event.
            /// </summary>
            public void RecomputeEventQuantification()
            {
                foreach (var @event in events)
                {
                    if (@event.Occurrences.Any())
                    {
                        var oldQuantification = @event.Quantification;
                        var newQuantification = @event.Definition.EventQuantificationMethod.Compute(@event.Occurrences);
                        @event.Quantification = newQuantification;
                        @event.Severity = @event.Definition.SeverityMethod.Compute(@event.Occurrences);
                        
                        //Do not register inserted event occurrence
                        if (oldQuantification != newQuantification && @event.Id != 0)
                        {
                            changes.RegisterQuantifiationChange(@event, oldQuantification);
                        }
                    }
                }
            }
        }
    }
}
