/*
 * Entity Framework context for the local database, with sets for devices, measurements, vehicles,
 * locations, curve data and complete measurements. Construction initializes the database under a
 * drop-and-recreate-on-model-change policy. If that throws, it archives data.mdf under a
 * time-stamped name and deletes the database. OnModelCreating leaves certain types and image
 * properties out of the mapping.
 */
using System.Data.Entity;
using System.Threading;
using CalvoMex.EZAnything;
using CalvoMex.EZAnything.Data.Models;
using System.Windows.Media.Imaging;
using CalvoMex.Data;
using System.IO;
using System;


namespace Audit.Data
{
    public class AuditDataContext : DbContext 
    {
        public DbSet<EZDevice> EZDevices { get; set; }
        public DbSet<Measurement> Measurements { get; set; }
        public DbSet<Vehicle> Vehicles { get; set; }      
        public DbSet<Location> Locations { get; set; }
        public DbSet<CurveData> CurveData { get; set; }
        public DbSet<CompleteMeasurement> CompleteMeasurements { get; set; } 
    

        public AuditDataContext() :
            base("Database")
        {
            // The "Database" connection string attaches |DataDirectory|\data.mdf, the file the
            // catch below archives.
            AppDomain.CurrentDomain.SetData("DataDirectory", Settings.AppFullPath);
            try
            {
                // SetInitializer keeps one initializer per context type. The next call replaces
                // this one, so DropCreateDatabaseIfModelChanges is the initializer that runs.
                Database.SetInitializer<AuditDataContext>(new CreateDatabaseIfNotExists<AuditDataContext>());
                Database.SetInitializer<AuditDataContext>(new DropCreateDatabaseIfModelChanges<AuditDataContext>());
                // Make sure the database exists and is initialized. If not, create it. 
                this.Database.Initialize(false);
            }
            catch
            {
                // File.Copy throws if data.mdf is missing at this path, and that exception leaves
                // the constructor before Database.Delete runs.
                string dbFull = System.IO.Path.Combine(Settings.AppFullPath,"data.mdf");

                // ensure the directory is there
                Directory.CreateDirectory(Path.Combine(Settings.AppFullPath, "DBArchive"));
                string archivefull = Path.Combine(Settings.AppFullPath, "DBArchive", "data" + DateTime.Now.ToFileTime() + ".mdf");
                File.Copy(dbFull, archivefull);
                Database.Delete();
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Any change to these ignores changes the model, and the initializer set above treats
            // that as a model change.
            modelBuilder.Ignore<SynchronizationContext>();
            // EZ Series ignores
            modelBuilder.Ignore<EZSimpleDevice>();
            modelBuilder.Ignore<EZDevice>();

            // model ignores
            modelBuilder.Entity<Model>().Ignore<BitmapImage>(m => m.HoodImage);
            modelBuilder.Entity<Model>().Ignore<BitmapImage>(m => m.TrunkImage);
            modelBuilder.Entity<Model>().Ignore<BitmapImage>(m => m.LHFRImage);
            modelBuilder.Entity<Model>().Ignore<BitmapImage>(m => m.RHFRImage);
            modelBuilder.Entity<Model>().Ignore<BitmapImage>(m => m.LHRRImage);
            modelBuilder.Entity<Model>().Ignore<BitmapImage>(m => m.RHRRImage);
            modelBuilder.Entity<Model>().Ignore<BitmapImage>(m => m.VehicleImage);
            
            // curve data ignores
            modelBuilder.Entity<CurveData>().Ignore<double>(m => m.GraphValue);
        }


    }
}
