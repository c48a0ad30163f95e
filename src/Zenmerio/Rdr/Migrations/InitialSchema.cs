/*
 * Defines an Entity Framework Core migration over a PostgreSQL schema of profiles, jobs, job
 * sessions, schedules, VMs, VM IP settings, VM tests and test parameters. Down removes the tables,
 * dropping each dependent table before the table its foreign key points at. BuildTargetModel
 * records the entity model as it stands after this migration, and EF compares later model changes
 * against it. Relationships run from profile to job to vm to vm_test to vm_test_param, with vm_ip
 * hanging off vm and schedule sharing its key with job, and every relationship configured here
 * cascades deletes to dependents. Two static helpers put named primary keys on typed table
 * builders for job_session and profile.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using rdrd.DAL;
using ColumnBuilder = Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.OperationBuilder<Microsoft.EntityFrameworkCore.Migrations.Operations.AddColumnOperation>;

namespace Zenmerio.Rdr.Migrations
{
    [DbContext(typeof(RdrContext))]
    [Migration("20170201004127_1")]
    public partial class InitialSchema : Migration
    {
        /// <summary>
        /// Reverts the schema by dropping tables in an order where no table is dropped while
        /// another still holds a foreign key to it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No relationship is configured for job_session in the model below, so its place in
            // the drop order is not tied to any constraint.
            migrationBuilder.DropTable(
                name: "job_session");

            // schedule holds a foreign key to job, so it is dropped before job.
            migrationBuilder.DropTable(
                name: "schedule");

            // vm_ip references vm and must go before vm.
            migrationBuilder.DropTable(
                name: "vm_ip");

            // vm_test_param references vm_test, so it is dropped first of the test tables.
            migrationBuilder.DropTable(
                name: "vm_test_param");

            // vm_test can only be dropped once its parameters are gone, and it must itself go
            // before vm.
            migrationBuilder.DropTable(
                name: "vm_test");

            // vm is dropped after its IP and test rows and before job, which it references.
            migrationBuilder.DropTable(
                name: "vm");

            // job is dropped after schedule and vm, which both point at it, and before profile,
            // which it points at.
            migrationBuilder.DropTable(
                name: "job");

            // profile is the root of the chain and has no outgoing foreign key, so it goes last.
            migrationBuilder.DropTable(
                name: "profile");
        }

        /// <summary>
        /// Describes every entity, its columns, keys, indexes, inheritance and relationships as
        /// strings and generic property types. Entities are declared first and their relationships
        /// are added in a second pass further down.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Sets serial columns as the default key-generation strategy for the PostgreSQL
            // provider across the model.
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "1.1.0-rtm-22752");

            // Base job entity. The discriminator column holds "job" for plain rows, which
            // separates them from the derived job_ueb type declared later.
            modelBuilder.Entity("zenmerio.rdr.domain.models.job", b =>
                {
                    b.Property<int>("id");

                    b.Property<string>("discriminator")
                        .IsRequired();

                    b.Property<bool>("is_enabled");

                    b.Property<string>("name")
                        .IsRequired();

                    b.Property<string>("post_script_args");

                    b.Property<string>("post_script_cmd");

                    b.Property<int>("poweron_timeout");

                    // Foreign key to profile. The relationship is configured further down, and the
                    // index on this column is declared just below.
                    b.Property<int>("profile_id");

                    b.Property<int>("status");

                    b.Property<string>("suffix_name");

                    b.Property<int>("version");

                    b.HasKey("id");

                    b.HasIndex("profile_id");

                    b.ToTable("job");

                    b.HasDiscriminator<string>("discriminator").HasValue("job");
                });

            // job_session has a job_id column, but no relationship is configured for it here, so
            // the model gives it no foreign-key constraint.
            modelBuilder.Entity("zenmerio.rdr.domain.models.job_session", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn);

                    b.Property<string>("debug_trace");

                    b.Property<string>("detail");

                    // end_time is nullable, while start_time is a non-nullable DateTime and so
                    // always present.
                    b.Property<DateTime?>("end_time");

                    b.Property<int>("job_id");

                    b.Property<short>("operation");

                    b.Property<short>("result");

                    b.Property<int>("server_type");

                    b.Property<DateTime>("start_time");

                    b.HasKey("id");

                    b.ToTable("job_session");
                });

            // For string columns, IsRequired makes them NOT NULL. Non-nullable value types such as
            // rpo and rto are required without it.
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

                    // The two vlan strings and both resource pool fields lack IsRequired, so
                    // unlike the network names and refs they may be null.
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

                    b.HasDiscriminator<string>("discriminator").HasValue("profile");
                });

            // schedule's id has no value generation because it is also the foreign key to job. Its
            // value comes from the owning job.
            modelBuilder.Entity("zenmerio.rdr.domain.models.schedule", b =>
                {
                    b.Property<int>("id");

                    b.Property<string>("days_of_week");

                    b.Property<DateTime>("end_time");

                    b.Property<short>("interval_unit");

                    b.Property<short>("interval_value");

                    b.Property<bool>("is_interval");

                    b.Property<DateTime>("start_time");

                    b.HasKey("id");

                    b.ToTable("schedule");
                });

            // Base vm entity, indexed on job_id and discriminated the same way as job and profile.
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

                    // last_rp and last_rt are nullable, so a vm row can exist with neither set.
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

                    b.HasIndex("job_id");

                    b.ToTable("vm");

                    b.HasDiscriminator<string>("discriminator").HasValue("vm");
                });

            // vm_ip rows carry per-VM network settings, all optional strings, tied to a vm by
            // vm_id.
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

            // vm_test rows belong to a vm. app_test_id is a non-nullable Guid, and priority and
            // timeout_m are plain ints.
            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_test", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn);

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

            // vm_test_param holds name/value string pairs attached to one vm_test.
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

            // Derived types name job as their base. Their rows are told apart by the discriminator
            // value "job_ueb".
            modelBuilder.Entity("zenmerio.rdr.domain.models.job_ueb", b =>
                {
                    b.HasBaseType("zenmerio.rdr.domain.models.job");

                    b.ToTable("job_ueb");

                    b.HasDiscriminator().HasValue("job_ueb");
                });

            // Same inheritance pattern for profile, with discriminator value "profile_ueb".
            modelBuilder.Entity("zenmerio.rdr.domain.models.profile_ueb", b =>
                {
                    b.HasBaseType("zenmerio.rdr.domain.models.profile");

                    b.ToTable("profile_ueb");

                    b.HasDiscriminator().HasValue("profile_ueb");
                });

            // Same inheritance pattern for vm, with discriminator value "vm_ueb".
            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_ueb", b =>
                {
                    b.HasBaseType("zenmerio.rdr.domain.models.vm");

                    b.ToTable("vm_ueb");

                    b.HasDiscriminator().HasValue("vm_ueb");
                });

            // Relationships are configured in a second pass, once every entity type referenced by
            // name has been declared.
            modelBuilder.Entity("zenmerio.rdr.domain.models.job", b =>
                {
                    // Many jobs per profile. WithMany takes no navigation name, so profile exposes
                    // no job collection. Deleting a profile deletes its jobs.
                    b.HasOne("zenmerio.rdr.domain.models.profile", "profile")
                        .WithMany()
                        .HasForeignKey("profile_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.schedule", b =>
                {
                    // One-to-one with shared key: schedule.id is both primary key and foreign key.
                    // For example, the schedule for job 7 must have id 7, and deleting job 7
                    // removes it.
                    b.HasOne("zenmerio.rdr.domain.models.job", "job")
                        .WithOne("schedule")
                        .HasForeignKey("zenmerio.rdr.domain.models.schedule", "id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.vm", b =>
                {
                    // Many VMs per job, reached through the job's vms navigation. Deleting a job
                    // cascades to its VMs and from there to their IPs, tests and test parameters.
                    b.HasOne("zenmerio.rdr.domain.models.job", "job")
                        .WithMany("vms")
                        .HasForeignKey("job_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_ip", b =>
                {
                    // Many IP entries per vm, exposed as vm_ips and removed with their vm.
                    b.HasOne("zenmerio.rdr.domain.models.vm", "vm")
                        .WithMany("vm_ips")
                        .HasForeignKey("vm_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_test", b =>
                {
                    // Many tests per vm, exposed as vm_tests and removed with their vm.
                    b.HasOne("zenmerio.rdr.domain.models.vm", "vm")
                        .WithMany("vm_tests")
                        .HasForeignKey("vm_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.models.vm_test_param", b =>
                {
                    // Many parameters per test, exposed as vm_test_params and removed with their
                    // test.
                    b.HasOne("zenmerio.rdr.domain.models.vm_test", "vm_test")
                        .WithMany("vm_test_params")
                        .HasForeignKey("vm_test_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }

        /// <summary>
        /// Adds the primary key named PK_job_session on id. The nine column builders in the type
        /// match job_session's nine columns, so the argument must come from a CreateTable call with
        /// exactly that column set.
        /// </summary>
        private static void SetJobSessionPrimaryKey(
            CreateTableBuilder<ColumnTupleA<
                ColumnBuilder, ColumnBuilder, ColumnBuilder,
                ColumnBuilder, ColumnBuilder, ColumnBuilder,
                ColumnBuilder, ColumnBuilder, ColumnBuilder>> table)
        {
            table.PrimaryKey("PK_job_session", x => x.id);
        }

        /// <summary>
        /// Adds the primary key named PK_profile on id. The twenty-four column builders in the type
        /// match the twenty-four profile columns in the model above.
        /// </summary>
        private static void SetProfilePrimaryKey(
            CreateTableBuilder<ColumnTupleB<
                ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder,
                ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder,
                ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder,
                ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder,
                ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder,
                ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder>> table)
        {
            table.PrimaryKey("PK_profile", x => x.id);
        }
    }
}
