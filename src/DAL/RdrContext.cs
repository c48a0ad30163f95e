/*
 * Configures an Entity Framework Core context over PostgreSQL through Npgsql, reading the
 * connection string from the application config on each configure call. It maps each entity to a
 * singular table name. It also sets up table-per-hierarchy inheritance for profile, job and vm,
 * where a shared "discriminator" column marks the rows of the derived "_ueb" types.
 */
using Microsoft.EntityFrameworkCore;
using System.Configuration;
using zenmerio.rdr.domain.models;

namespace rdrd.DAL
{
    public class RdrContext : DbContext
    {
        public DbSet<job> jobs { get; set; }

        public DbSet<vm> vms { get; set; }

        public DbSet<vm_ip> vm_ips { get; set; }

        public DbSet<vm_test> vm_tests { get; set; }

        public DbSet<job_session> job_sessions { get; set; }

        public DbSet<schedule> schedules { get; set; }

        public DbSet<profile> profiles { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // If the config has no "RdrContext" entry, the indexer returns null and this line
            // throws the first time any context is used.
            string conn = ConfigurationManager.ConnectionStrings["RdrContext"].ConnectionString;
            optionsBuilder.UseNpgsql(conn);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<job>().ToTable("job");
            modelBuilder.Entity<vm>().ToTable("vm");
            modelBuilder.Entity<vm_ip>().ToTable("vm_ip");
            modelBuilder.Entity<vm_test>().ToTable("vm_test");
            // vm_test_param is mapped without a DbSet property, so code reaches it through
            // context.Set<vm_test_param>().
            modelBuilder.Entity<vm_test_param>().ToTable("vm_test_param");
            modelBuilder.Entity<job_session>().ToTable("job_session");
            modelBuilder.Entity<schedule>().ToTable("schedule");
            modelBuilder.Entity<profile>().ToTable("profile");

            // These calls register the derived types in the model so that the discriminator setup
            // below can place them in their base tables.
            modelBuilder.Entity < profile_ueb >();
            modelBuilder.Entity<vm_ueb >();
            modelBuilder.Entity < job_ueb >();
            modelBuilder.Entity<profile>()
              .HasDiscriminator<string>("discriminator")
              .HasValue<profile_ueb>("profile_ueb");
            modelBuilder.Entity<job>()
              .HasDiscriminator<string>("discriminator")
              .HasValue<job_ueb>("job_ueb");
            modelBuilder.Entity<vm>()
                .HasDiscriminator<string>("discriminator")
               .HasValue<vm_ueb>("vm_ueb");
            base.OnModelCreating(modelBuilder);
        }
    }
}
