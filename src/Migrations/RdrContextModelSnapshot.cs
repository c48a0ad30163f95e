/*
 * Describes the whole relational model of RdrContext as EF Core sees it after the latest
 * migration: eleven entity types with their columns, keys, indexes, inheritance and relationships,
 * all addressed by string names rather than CLR types. EF Core's migration tooling compares this
 * snapshot with the live model to work out what the next migration must change, so it has to stay
 * in step with the migrations beside it. BuildModel first declares every entity's scalar shape,
 * then the three derived types, and only at the end the foreign keys, so each entity a
 * relationship names is already defined when it is wired.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using rdrd.DAL;

namespace rdrd.Migrations
{
    /// <summary>
    /// Ties this snapshot to RdrContext; the migration tooling uses this attribute to find the
    /// snapshot belonging to a given context.
    /// </summary>
    [DbContext(typeof(RdrContext))]
    class RdrContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// EF Core calls this with an empty builder and reads the finished model back from it;
        /// nothing is returned and no database is touched.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // Sets the model-wide default so integer keys generated on add become PostgreSQL
            // serial columns; the ProductVersion annotation records which tooling produced the
            // snapshot.
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "1.1.0-rtm-22752");

            // Unlike most keys in this model, job.id is declared without ValueGeneratedOnAdd, and
            // the matching migration column has no serial annotation, so an inserted job row must
            // carry its own id.
            modelBuilder.Entity("zenmerio.rdr.domain.models.job", b =>
                {
                    b.Property<int>("id");

                    // Required string that records which concrete type a row belongs to;
                    // HasDiscriminator at the end of this block fills it with "job", and the
                    // derived job_ueb entity uses "job_ueb".
                    b.Property<string>("discriminator")
                        .IsRequired();

                    b.Property<bool>("is_enabled");

                    b.Property<string>("name")
                        .IsRequired();

                    b.Property<string>("post_script_args");

                    b.Property<string>("post_script_cmd");

                    b.Property<int>("poweron_timeout");

                    // Non-nullable int, so every job must point at a profile; the foreign key and
                    // its cascade rule are declared near the end of BuildModel.
                    b.Property<int>("profile_id");

                    b.Property<int>("status");

                    b.Property<string>("suffix_name");

                    b.Property<int>("version");

                    b.HasKey("id");

                    // Index on the foreign key column, so finding the jobs of a profile, including
                    // during a cascading delete, needs no full scan; the migration creates it as
                    // IX_job_profile_id.
                    b.HasIndex("profile_id");

                    b.ToTable("job");

                    // Rows saved as a plain job get "job" in the discriminator column, and queries
                    // for job_ueb filter on the value "job_ueb".
                    b.HasDiscriminator<string>("discriminator").HasValue("job");
                });

            // job_session carries a job_id column, but no relationship is configured for it in
            // this model, so no foreign key, index or cascade links a session to a job and session
            // rows are not removed with their job.
            modelBuilder.Entity("zenmerio.rdr.domain.models.job_session", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn);

                    b.Property<string>("debug_trace");

                    b.Property<string>("detail");

                    // end_time is a nullable DateTime and maps to a nullable column, while
                    // start_time is required, so a session can exist with a start time and no end
                    // time.
                    b.Property<DateTime?>("end_time");

                    b.Property<int>("job_id");

                    b.Property<short>("operation");

                    b.Property<short>("result");

                    b.Property<int>("server_type");

                    b.Property<DateTime>("start_time");

                    b.HasKey("id");

                    b.ToTable("job_session");
                });

            // For profile, every string marked IsRequired becomes NOT NULL; strings without it,
            // such as the vlan and resource pool fields, default to nullable.
            modelBuilder.Entity("zenmerio.rdr.domain.models.profile", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn);

                    b.Property<string>("appliance_network")
                        .IsRequired();

                    b.Property<string>("datastore_name")
                        .IsRequired();

                    b.Property<string>("datastore_ref")
                        .IsRequired();

                    b.Property<string>("discriminator")
                        .IsRequired();

                    b.Property<string>("host_name")
                        .IsRequired();

                    b.Property<string>("host_ref")
                        .IsRequired();

                    b.Property<bool>("is_compliance_enabled");

                    b.Property<string>("name")
                        .IsRequired();

                    b.Property<string>("recovery_network_name")
                        .IsRequired();

                    b.Property<string>("recovery_network_ref")
                        .IsRequired();

                    b.Property<string>("recovery_network_vlan");

                    b.Property<string>("resource_pool_name");

                    b.Property<string>("resource_pool_ref");

                    b.Property<int>("rpo");

                    b.Property<int>("rpo_frequency");

                    b.Property<int>("rto");

                    b.Property<int>("rto_frequency");

                    b.Property<string>("server_id")
                        .IsRequired();

                    b.Property<int>("server_type");

                    b.Property<string>("test_network_name")
                        .IsRequired();

                    b.Property<string>("test_network_ref")
                        .IsRequired();

                    b.Property<string>("test_network_vlan");

                    b.Property<int>("version");

                    b.HasKey("id");

                    b.ToTable("profile");

                    // Rows saved as a plain profile get "profile" in the discriminator column;
                    // profile_ueb rows get "profile_ueb".
                    b.HasDiscriminator<string>("discriminator").HasValue("profile");
                });

            // schedule.id is not generated because it is also the foreign key to job, set up at
            // the end of BuildModel; a schedule for job 7 must therefore have id 7, and a job can
            // have at most one schedule.
            modelBuilder.Entity("zenmerio.rdr.domain.models.schedule", b =>
                {
                    b.Property<int>("id");

                    b.Property<string>("days_of_week");

                    // Both schedule times are required, unlike the nullable end_time of
                    // job_session.
                    b.Property<DateTime>("end_time");

                    b.Property<short>("interval_unit");

                    b.Property<short>("interval_value");

                    b.Property<bool>("is_interval");

                    b.Property<DateTime>("start_time");

                    b.HasKey("id");

                    b.ToTable("schedule");
                });

            // vm uses a serial key, requires a name and a job_id, and is itself the base type of
            // vm_ueb through the discriminator declared below.
            modelBuilder.Entity("zenmerio.rdr.domain.models.vm", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn);

                    b.Property<int>("boot_order");

                    b.Property<string>("datastore_name");

                    b.Property<string>("datastore_ref");

                    b.Property<int>("delay");

                    b.Property<string>("discriminator")
                        .IsRequired();

                    b.Property<string>("failover_id");

                    b.Property<int>("guest_credential_id");

                    b.Property<string>("guest_os");

                    b.Property<int>("instance_id");

                    b.Property<bool>("is_failover");

                    b.Property<bool>("is_poweron");

                    b.Property<int>("job_id");

                    // last_rp and last_rt are nullable, so a vm row can exist with neither value
                    // set.
                    b.Property<DateTime?>("last_rp");

                    b.Property<long?>("last_rt");

                    b.Property<short>("max_recovery_point");

                    b.Property<int>("memory_mb");

                    b.Property<string>("name")
                        .IsRequired();

                    b.Property<int>("num_cpu");

                    b.Property<string>("recovery_network_name");

                    b.Property<string>("recovery_network_ref");

                    b.Property<string>("recovery_network_vlan");

                    b.Property<string>("resource_pool_name");

                    b.Property<string>("resource_pool_ref");

                    b.Property<string>("vm_ref");

                    b.Property<short>("vm_type");

                    b.HasKey("id");

                    // Index on job_id serves the job-to-vms lookup and the cascade from job; the
                    // migration names it IX_vm_job_id.
                    b.HasIndex("job_id");

                    b.ToTable("vm");

                    b.HasDiscriminator<string>("discriminator").HasValue("vm");
                });

            // vm_ip rows belong to one vm through vm_id; all of their string columns are nullable.
            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_ip", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn);

                    b.Property<string>("dns1");

                    b.Property<string>("dns2");

                    b.Property<string>("gateway");

                    b.Property<string>("ip_addr");

                    b.Property<string>("mask");

                    b.Property<string>("name");

                    b.Property<int>("vm_id");

                    b.HasKey("id");

                    b.HasIndex("vm_id");

                    b.ToTable("vm_ip");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_test", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn);

                    // app_test_id is a non-nullable Guid, so every vm_test row must carry one.
                    b.Property<Guid>("app_test_id");

                    b.Property<string>("command");

                    b.Property<string>("name");

                    b.Property<int>("priority");

                    b.Property<int>("timeout_m");

                    b.Property<int>("vm_id");

                    b.HasKey("id");

                    b.HasIndex("vm_id");

                    b.ToTable("vm_test");
                });

            // vm_test_param rows hang off vm_test through vm_test_id and form the deepest level of
            // the cascade chain that starts at profile.
            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_test_param", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn);

                    b.Property<string>("name");

                    b.Property<string>("value");

                    b.Property<int>("vm_test_id");

                    b.HasKey("id");

                    b.HasIndex("vm_test_id");

                    b.ToTable("vm_test_param");
                });

            // job_ueb inherits every job property and the job key through HasBaseType; ToTable
            // gives it its own table, which the migration creates holding only the shared id.
            modelBuilder.Entity("zenmerio.rdr.domain.models.job_ueb", b =>
                {
                    b.HasBaseType("zenmerio.rdr.domain.models.job");

                    b.ToTable("job_ueb");

                    b.HasDiscriminator().HasValue("job_ueb");
                });

            // profile_ueb inherits from profile in the same way, storing "profile_ueb" in the base
            // table's discriminator column.
            modelBuilder.Entity("zenmerio.rdr.domain.models.profile_ueb", b =>
                {
                    b.HasBaseType("zenmerio.rdr.domain.models.profile");

                    b.ToTable("profile_ueb");

                    b.HasDiscriminator().HasValue("profile_ueb");
                });

            // vm_ueb inherits from vm in the same way, storing "vm_ueb" in the base table's
            // discriminator column.
            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_ueb", b =>
                {
                    b.HasBaseType("zenmerio.rdr.domain.models.vm");

                    b.ToTable("vm_ueb");

                    b.HasDiscriminator().HasValue("vm_ueb");
                });

            // Relationships are declared after all entities exist. Many jobs point at one profile;
            // WithMany() without a name means profile has no collection navigation back to its
            // jobs, and deleting a profile deletes its jobs.
            modelBuilder.Entity("zenmerio.rdr.domain.models.job", b =>
                {
                    b.HasOne("zenmerio.rdr.domain.models.profile", "profile")
                        .WithMany()
                        .HasForeignKey("profile_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // One-to-one between job and schedule where schedule's primary key doubles as the
            // foreign key, so the two rows share an id and the schedule is deleted with its job.
            modelBuilder.Entity("zenmerio.rdr.domain.models.schedule", b =>
                {
                    b.HasOne("zenmerio.rdr.domain.models.job", "job")
                        .WithOne("schedule")
                        .HasForeignKey("zenmerio.rdr.domain.models.schedule", "id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.vm", b =>
                {
                    // Many vms per job, reachable from job through the vms collection; deleting a
                    // job deletes its vms, which in turn cascades to their ips and tests.
                    b.HasOne("zenmerio.rdr.domain.models.job", "job")
                        .WithMany("vms")
                        .HasForeignKey("job_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_ip", b =>
                {
                    // Many vm_ip rows per vm, exposed on vm as vm_ips, deleted along with their
                    // vm.
                    b.HasOne("zenmerio.rdr.domain.models.vm", "vm")
                        .WithMany("vm_ips")
                        .HasForeignKey("vm_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_test", b =>
                {
                    // Many vm_test rows per vm, exposed on vm as vm_tests, deleted along with
                    // their vm and taking their parameters with them.
                    b.HasOne("zenmerio.rdr.domain.models.vm", "vm")
                        .WithMany("vm_tests")
                        .HasForeignKey("vm_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_test_param", b =>
                {
                    // Many parameters per vm_test, exposed as vm_test_params, deleted along with
                    // their test.
                    b.HasOne("zenmerio.rdr.domain.models.vm_test", "vm_test")
                        .WithMany("vm_test_params")
                        .HasForeignKey("vm_test_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
