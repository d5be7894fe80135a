/*
 * Entity Framework context that maps status change reason rows to the SQL Server table
 * EventStatusChangeReason, using the connection string given at construction.
 */
using Microsoft.EntityFrameworkCore;

namespace FendaVia.Em2s.Events.Sql
{
    internal sealed class EventStatusChangeReasonContext : DbContext
    {
        private readonly string connectionString;

        public EventStatusChangeReasonContext(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DbSet<EventStatusChangeReasonPersistenceInfo> EventStatusChangeReasons => Set<EventStatusChangeReasonPersistenceInfo>();

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlServer(connectionString);            
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Id is the key, so reads, updates and inserts by the repository all match rows on it.
            modelBuilder.Entity<EventStatusChangeReasonPersistenceInfo>().ToTable("EventStatusChangeReason").HasKey(f => f.Id);
            // Names longer than 200 characters fail when the row is saved.
            modelBuilder.Entity<EventStatusChangeReasonPersistenceInfo>().Property(e => e.Name).HasMaxLength(200);
        }
    }
}
