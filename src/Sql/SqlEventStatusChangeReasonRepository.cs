/*
 * Reads and saves event status change reasons in SQL Server through a new context for each call.
 * Finding applies the optional criteria filters one after another. Saving updates existing rows,
 * inserts new ones and marks any stored reason missing from the input as deleted, then saves all
 * of it in one call.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s.Data.Sql;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events.Sql
{
    public sealed class SqlEventStatusChangeReasonRepository : IEventStatusChangeReasonRepository
    {
        private const string ConnectionStringName = "SqlEventStatusChangeReasonRepository";

        private string connectionString;

        public SqlEventStatusChangeReasonRepository(IConfiguration configuration)
        {
            // The constructor fails early when no connection string resolves for the repository's
            // own name.
            this.connectionString = SqlConfiguration.GetConnectionStringWithDefaultFallback(configuration, ConnectionStringName);
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                EventsResources.NoConnectionString, ConnectionStringName, typeof(SqlEventStatusChangeReasonRepository).Name));
            }

            // The database version check runs once, at construction.
            Em2sSqlDatabase.CheckRequiredDatabaseVersion(SqlClientFactory.Instance, this.connectionString, this);
        }

        public IReadOnlyCollection<IEventStatusChangeReasonPersistenceInfo> FindStatusChangeReasons(EventStatusChangeReasonCriteria criteria)
        {
            ValidationHelper.IsNotNull(criteria, nameof(criteria));

            using (var context = new EventStatusChangeReasonContext(connectionString))
            {
                // Because this is typed IEnumerable, the Where filters below run in memory over
                // the rows read, not as SQL.
                IEnumerable<EventStatusChangeReasonPersistenceInfo> reasons = context.EventStatusChangeReasons;

                if (criteria.Id.HasValue)
                {
                    reasons = reasons.Where(r => criteria.Id.Value == r.Id);
                }

                if (criteria.GroupId.HasValue)
                {
                    reasons = reasons.Where(r => criteria.GroupId.Value == r.GroupId);
                }

                if (criteria.StatusId.HasValue)
                {
                    reasons = reasons.Where(r => criteria.StatusId.Value == r.StatusId);
                }

                if (criteria.IsDeleted.HasValue)
                {
                    reasons = reasons.Where(r => criteria.IsDeleted.Value == r.IsDeleted);
                }

                // The results are materialized before the context is disposed.
                return reasons.ToArray();
            }
        }

        public void SaveStatusChangeReasons(IReadOnlyCollection<IEventStatusChangeReasonPersistenceInfo> changeReasons)
        {
            ValidationHelper.AllItemsAreNotNull(changeReasons, nameof(changeReasons));

            using (var context = new EventStatusChangeReasonContext(connectionString))
            {
                foreach (var changeReason in changeReasons)
                {
                    // Any item that is not an EventStatusChangeReasonPersistenceInfo throws an
                    // InvalidCastException here.
                    var reason = (EventStatusChangeReasonPersistenceInfo)changeReason;

                    // An Id of 0 marks a new reason to insert; any other Id must already exist in
                    // the table.
                    if (reason.Id != 0)
                    {
                        EventStatusChangeReasonPersistenceInfo r = context.EventStatusChangeReasons.SingleOrDefault(r => r.Id == reason.Id);
                        if (r == null)
                        {
                            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                                EventsResources.EventStatusChangeReasonPersistenceInfoNotFound, reason.Id));
                        }

                        // IsDeleted is not copied, so the stored flag stays as it was.
                        r.GroupId = reason.GroupId;
                        r.Name = reason.Name;
                        r.StatusId = reason.StatusId;
                        r.Order = reason.Order;
                    }
                    else
                    {
                        context.EventStatusChangeReasons.Add(reason);
                    }
                }

                // Stored reasons whose Id is absent from the input are soft-deleted. For example,
                // with stored ids 1, 2 and 3 and input of id 1 plus a new reason with Id 0, reason
                // 1 is updated, the new one is inserted, and 2 and 3 get IsDeleted set.
                foreach (var r in context.EventStatusChangeReasons.AsEnumerable().Where(r => !changeReasons.Any(cr => cr.Id == r.Id)))
                {
                    r.IsDeleted = true;
                }

                // Updates, inserts and deletion flags all go to the database in this single save.
                context.SaveChanges();
            }
        }
    }
}
