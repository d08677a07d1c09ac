/*
 * Defines the Entity Framework Core context that exposes one DbSet per entity and adjusts how some
 * columns are stored. OnConfiguring adds sensitive-data logging and a shared logger factory on top
 * of the options passed to the constructor. OnModelCreating maps the decimal properties of Train
 * and Settings to double and stops key generation for AccessLevel.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;
using System;

namespace RTLS.Api.Entities
{
    public class DatabaseContext : DbContext
    {
        /// <summary>
        /// One static factory is shared by every context instance, so all of them log through the
        /// same providers.
        /// </summary>
        public static readonly LoggerFactory DbCommandDebugLoggerFactory = new LoggerFactory();

        public DatabaseContext(DbContextOptions<DatabaseContext> options) : base(options)
        {
        }

        public virtual DbSet<AccessLevel> AccessLevel { get; set; }
        public virtual DbSet<Beacon> Beacon { get; set; }
        public virtual DbSet<BeaconGroup> BeaconGroup { get; set; }
        public virtual DbSet<BeaconBeaconGroup> BeaconBeaconGroup { get; set; }
        public virtual DbSet<BeaconLocal> BeaconLocal { get; set; }
        public virtual DbSet<BeaconLastLocal> BeaconLastLocal { get; set; }
        public virtual DbSet<Gateway> Gateway { get; set; }
        public virtual DbSet<Local> Local { get; set; }
        public virtual DbSet<Train> Train { get; set; }
        /// <summary>
        /// TrainBeacon and TrainBeaconLocal both expose the TrainBeaconLocal entity type.
        /// </summary>
        public virtual DbSet<TrainBeaconLocal> TrainBeacon { get; set; }
        public virtual DbSet<TrainRSSIData> TrainRSSIData { get; set; }
        public virtual DbSet<BeaconGroupLocalAccessLevel> BeaconGroupLocalAccessLevel { get; set; }
        public virtual DbSet<FileStorage> FileStorage { get; set; }
        public virtual DbSet<User> User { get; set; }
        public virtual DbSet<Notification> Notification { get; set; }
        public virtual DbSet<NotificationRead> NotificationRead { get; set; }
        /// <summary>
        /// The Settings entity is exposed under the property name Parameter.
        /// </summary>
        public virtual DbSet<Settings> Parameter { get; set; }
        public virtual DbSet<TrainGatewaySorted> TrainGatewaySorted { get; set; }
        public virtual DbSet<TrainLocalMapIndex> TrainLocalMapIndex { get; set; }
        public virtual DbSet<TrainBeaconLocal> TrainBeaconLocal { get; set; }
        public virtual DbSet<SystemLog> SystemLog { get; set; }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Runs in addition to the options given to the constructor, so these settings apply to
            // every instance whatever options it receives.
            optionsBuilder
                .EnableSensitiveDataLogging(true)
                .UseLoggerFactory(DbCommandDebugLoggerFactory)
                ;
        }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Train>().Property(e => e.StartTime).HasConversion<DateTime>();
            modelBuilder.Entity<Train>().Property(e => e.EndTime).HasConversion<DateTime>();
            // Decimal values are converted to double for storage, so they keep only double
            // precision when saved and read back.
            modelBuilder.Entity<Train>().Property(e => e.Accuracy).HasConversion<double>();
            modelBuilder.Entity<Train>().Property(e => e.GatewayTime).HasConversion<double>();
            modelBuilder.Entity<Train>().Property(e => e.FilterWidth).HasConversion<double>();
            modelBuilder.Entity<Train>().Property(e => e.PredictTime).HasConversion<double>();


            modelBuilder.Entity<Settings>().Property(e => e.GatewayTime).HasConversion<double>();
            modelBuilder.Entity<Settings>().Property(e => e.FilterWidth).HasConversion<double>();
            modelBuilder.Entity<Settings>().Property(e => e.PredictTime).HasConversion<double>();
            modelBuilder.Entity<Settings>().Property(e => e.ZAccelerometerThreshold).HasConversion<double>();
            modelBuilder.Entity<Settings>().Property(e => e.Manual).HasConversion<bool>();


            // AccessLevel ids are never generated by the database, so every insert must set Id
            // itself.
            modelBuilder.Entity<AccessLevel>().Property(x => x.Id).ValueGeneratedNever();


        }
    }
}
