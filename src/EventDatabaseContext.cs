/*
 * Maps event change log entries onto a SQL Server database through Entity Framework Core, using a
 * connection the caller supplies. The constructor only stores that connection; OnConfiguring hands
 * it to the SQL Server provider when the context is first used, and OnModelCreating fixes the
 * table name and column types.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Data.Common;

namespace FendaVia.Em2s.Events
{
    internal class EventDatabaseContext : DbContext
    {
        private DbConnection connection;

        public EventDatabaseContext(DbConnection connection)
        {
            ValidationHelper.IsNotNull(connection, "connection");
            this.connection = connection;
        }

        public DbSet<EventChangeLogEntryDatabase> EventChangeLogs
        {
            get
            {
                return Set<EventChangeLogEntryDatabase>();
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The provider gets the stored connection instead of a connection string, so the
            // context works against whatever database that connection points to.
            optionsBuilder.UseSqlServer(connection);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<EventChangeLogEntryDatabase>().ToTable("EventChangeLog");
            // datetime2 keeps the full DateTime range and precision, which the older SQL Server
            // datetime type would narrow.
            modelBuilder.Entity<EventChangeLogEntryDatabase>().Property(e => e.DateTime).HasColumnType("datetime2");
            // IsUnicode(false) maps the column to varchar, and the value is required and limited
            // to 50 characters.
            modelBuilder.Entity<EventChangeLogEntryDatabase>().Property(e => e.OldValue).IsUnicode(false).IsRequired().HasMaxLength(50);
            modelBuilder.Entity<EventChangeLogEntryDatabase>().Property(e => e.NewValue).IsUnicode(false).IsRequired().HasMaxLength(50);
            modelBuilder.Entity<EventChangeLogEntryDatabase>().Property(e => e.Comment).IsUnicode(false);
            modelBuilder.Entity<EventChangeLogEntryDatabase>().Property(e => e.UserName).IsUnicode(false).HasMaxLength(50);
        }
    }
}
