/*
 * Creates and removes the whole initial PostgreSQL schema for RdrContext: eleven tables, their
 * primary keys, foreign keys that all cascade on delete, and five indexes on foreign key columns.
 * Up creates tables in dependency order, each principal before any table whose foreign key points
 * at it, and adds the indexes only once every table exists. Down drops the same tables with every
 * dependent table removed before its principal. Columns, nullability and serial keys mirror the
 * model snapshot, and the two must agree or the next computed migration will carry spurious
 * changes.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using rdrd.DAL;

namespace rdrd.Migrations
{
    [Migration("20170201004127_1")]
    [DbContext(typeof(RdrContext))]
    public partial class _1 : Migration
    {
        /// <summary>
        /// Order matters because each foreign key names a table that must already exist:
        /// job_session and profile need nothing; job needs profile; schedule and vm need job; the
        /// three _ueb tables need their base tables; vm_ip, vm_test and vm_ueb need vm;
        /// vm_test_param needs vm_test and so comes last. Moving a table ahead of its principal
        /// makes the constraint creation fail.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // job_session has no foreign key constraints, so it can be created first; its job_id
            // column is an ordinary integer that the database does not check against job.
            migrationBuilder.CreateTable(
                name: "job_session",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    debug_trace = table.Column<string>(nullable: true),
                    detail = table.Column<string>(nullable: true),
                    end_time = table.Column<DateTime>(nullable: true),
                    job_id = table.Column<int>(nullable: false),
                    operation = table.Column<short>(nullable: false),
                    result = table.Column<short>(nullable: false),
                    server_type = table.Column<int>(nullable: false),
                    start_time = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    // The serial annotation on id makes PostgreSQL number new rows automatically,
                    // so inserts can leave id out.
                    table.PrimaryKey("PK_job_session", x => x.id);
                });

            // profile is created before job because job's foreign key references profile.id;
            // columns with nullable false match the properties marked IsRequired in the snapshot.
            migrationBuilder.CreateTable(
                name: "profile",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    appliance_network = table.Column<string>(nullable: false),
                    datastore_name = table.Column<string>(nullable: false),
                    datastore_ref = table.Column<string>(nullable: false),
                    discriminator = table.Column<string>(nullable: false),
                    host_name = table.Column<string>(nullable: false),
                    host_ref = table.Column<string>(nullable: false),
                    is_compliance_enabled = table.Column<bool>(nullable: false),
                    name = table.Column<string>(nullable: false),
                    recovery_network_name = table.Column<string>(nullable: false),
                    recovery_network_ref = table.Column<string>(nullable: false),
                    recovery_network_vlan = table.Column<string>(nullable: true),
                    resource_pool_name = table.Column<string>(nullable: true),
                    resource_pool_ref = table.Column<string>(nullable: true),
                    rpo = table.Column<int>(nullable: false),
                    rpo_frequency = table.Column<int>(nullable: false),
                    rto = table.Column<int>(nullable: false),
                    rto_frequency = table.Column<int>(nullable: false),
                    server_id = table.Column<string>(nullable: false),
                    server_type = table.Column<int>(nullable: false),
                    test_network_name = table.Column<string>(nullable: false),
                    test_network_ref = table.Column<string>(nullable: false),
                    test_network_vlan = table.Column<string>(nullable: true),
                    version = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_profile", x => x.id);
                });

            // job.id has no serial annotation, so the database will not generate it and every
            // insert into job must supply an id.
            migrationBuilder.CreateTable(
                name: "job",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false),
                    discriminator = table.Column<string>(nullable: false),
                    is_enabled = table.Column<bool>(nullable: false),
                    name = table.Column<string>(nullable: false),
                    post_script_args = table.Column<string>(nullable: true),
                    post_script_cmd = table.Column<string>(nullable: true),
                    poweron_timeout = table.Column<int>(nullable: false),
                    profile_id = table.Column<int>(nullable: false),
                    status = table.Column<int>(nullable: false),
                    suffix_name = table.Column<string>(nullable: true),
                    version = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_job", x => x.id);
                    // Deleting a profile row deletes its job rows, and those deletes cascade on to
                    // schedule, vm, job_ueb and everything below vm.
                    table.ForeignKey(
                        name: "FK_job_profile_profile_id",
                        column: x => x.profile_id,
                        principalTable: "profile",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // schedule.id is both primary key and foreign key to job.id, so each job has at most
            // one schedule and it shares the job's id.
            migrationBuilder.CreateTable(
                name: "schedule",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false),
                    days_of_week = table.Column<string>(nullable: true),
                    end_time = table.Column<DateTime>(nullable: false),
                    interval_unit = table.Column<short>(nullable: false),
                    interval_value = table.Column<short>(nullable: false),
                    is_interval = table.Column<bool>(nullable: false),
                    start_time = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_schedule", x => x.id);
                    // Points the schedule's own key at job.id; removing job 7 removes schedule 7
                    // with it.
                    table.ForeignKey(
                        name: "FK_schedule_job_id",
                        column: x => x.id,
                        principalTable: "job",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // vm is created after job because its job_id column references job.id, and before
            // vm_ip, vm_test and vm_ueb, whose foreign keys reference vm.id.
            migrationBuilder.CreateTable(
                name: "vm",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    boot_order = table.Column<int>(nullable: false),
                    datastore_name = table.Column<string>(nullable: true),
                    datastore_ref = table.Column<string>(nullable: true),
                    delay = table.Column<int>(nullable: false),
                    discriminator = table.Column<string>(nullable: false),
                    failover_id = table.Column<string>(nullable: true),
                    guest_credential_id = table.Column<int>(nullable: false),
                    guest_os = table.Column<string>(nullable: true),
                    instance_id = table.Column<int>(nullable: false),
                    is_failover = table.Column<bool>(nullable: false),
                    is_poweron = table.Column<bool>(nullable: false),
                    job_id = table.Column<int>(nullable: false),
                    last_rp = table.Column<DateTime>(nullable: true),
                    last_rt = table.Column<long>(nullable: true),
                    max_recovery_point = table.Column<short>(nullable: false),
                    memory_mb = table.Column<int>(nullable: false),
                    name = table.Column<string>(nullable: false),
                    num_cpu = table.Column<int>(nullable: false),
                    recovery_network_name = table.Column<string>(nullable: true),
                    recovery_network_ref = table.Column<string>(nullable: true),
                    recovery_network_vlan = table.Column<string>(nullable: true),
                    resource_pool_name = table.Column<string>(nullable: true),
                    resource_pool_ref = table.Column<string>(nullable: true),
                    vm_ref = table.Column<string>(nullable: true),
                    vm_type = table.Column<short>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_vm", x => x.id);
                    // Cascade example: deleting job 3 that owns vms 10 and 11 removes both vm
                    // rows, then every vm_ip, vm_test and vm_ueb row for 10 and 11, then every
                    // vm_test_param row under those tests.
                    table.ForeignKey(
                        name: "FK_vm_job_job_id",
                        column: x => x.job_id,
                        principalTable: "job",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // job_ueb holds only id; every other value of a job_ueb lives in the job row with the
            // same id, whose discriminator is "job_ueb".
            migrationBuilder.CreateTable(
                name: "job_ueb",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_job_ueb", x => x.id);
                    // The key is also a foreign key to job.id, so a job_ueb row cannot exist
                    // without its job row and is removed when that row is deleted.
                    table.ForeignKey(
                        name: "FK_job_ueb_job_id",
                        column: x => x.id,
                        principalTable: "job",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // profile_ueb follows the same pattern as job_ueb: a single id column that is both
            // primary key and cascading foreign key to profile.id.
            migrationBuilder.CreateTable(
                name: "profile_ueb",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_profile_ueb", x => x.id);
                    table.ForeignKey(
                        name: "FK_profile_ueb_profile_id",
                        column: x => x.id,
                        principalTable: "profile",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // vm_ip rows link to a vm through vm_id; every descriptive column is nullable, so a
            // row may hold only its key and vm_id.
            migrationBuilder.CreateTable(
                name: "vm_ip",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    dns1 = table.Column<string>(nullable: true),
                    dns2 = table.Column<string>(nullable: true),
                    gateway = table.Column<string>(nullable: true),
                    ip_addr = table.Column<string>(nullable: true),
                    mask = table.Column<string>(nullable: true),
                    name = table.Column<string>(nullable: true),
                    vm_id = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_vm_ip", x => x.id);
                    table.ForeignKey(
                        name: "FK_vm_ip_vm_vm_id",
                        column: x => x.vm_id,
                        principalTable: "vm",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // vm_test must exist before vm_test_param, which references it; app_test_id is a
            // required uuid column.
            migrationBuilder.CreateTable(
                name: "vm_test",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    app_test_id = table.Column<Guid>(nullable: false),
                    command = table.Column<string>(nullable: true),
                    name = table.Column<string>(nullable: true),
                    priority = table.Column<int>(nullable: false),
                    timeout_m = table.Column<int>(nullable: false),
                    vm_id = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_vm_test", x => x.id);
                    table.ForeignKey(
                        name: "FK_vm_test_vm_vm_id",
                        column: x => x.vm_id,
                        principalTable: "vm",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // vm_ueb follows the same pattern as job_ueb: only an id column that is both primary
            // key and cascading foreign key to vm.id.
            migrationBuilder.CreateTable(
                name: "vm_ueb",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_vm_ueb", x => x.id);
                    table.ForeignKey(
                        name: "FK_vm_ueb_vm_id",
                        column: x => x.id,
                        principalTable: "vm",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created last because its vm_test_id foreign key needs vm_test to exist.
            migrationBuilder.CreateTable(
                name: "vm_test_param",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    name = table.Column<string>(nullable: true),
                    value = table.Column<string>(nullable: true),
                    vm_test_id = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_vm_test_param", x => x.id);
                    table.ForeignKey(
                        name: "FK_vm_test_param_vm_test_vm_test_id",
                        column: x => x.vm_test_id,
                        principalTable: "vm_test",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes go on the many-side foreign key columns, since PostgreSQL does not index
            // them on its own; schedule and the _ueb tables need none because their foreign key
            // column is already the indexed primary key.
            migrationBuilder.CreateIndex(
                name: "IX_job_profile_id",
                table: "job",
                column: "profile_id");

            migrationBuilder.CreateIndex(
                name: "IX_vm_job_id",
                table: "vm",
                column: "job_id");

            migrationBuilder.CreateIndex(
                name: "IX_vm_ip_vm_id",
                table: "vm_ip",
                column: "vm_id");

            migrationBuilder.CreateIndex(
                name: "IX_vm_test_vm_id",
                table: "vm_test",
                column: "vm_id");

            migrationBuilder.CreateIndex(
                name: "IX_vm_test_param_vm_test_id",
                table: "vm_test_param",
                column: "vm_test_id");
        }

        /// <summary>
        /// Reverses Up by dropping tables so that every table holding a foreign key is gone before
        /// the table it references; dropping a principal first would fail while its constraint
        /// still exists.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // job_session has no constraints in either direction, so its place in the drop order
            // does not matter.
            migrationBuilder.DropTable(
                name: "job_session");

            migrationBuilder.DropTable(
                name: "job_ueb");

            migrationBuilder.DropTable(
                name: "profile_ueb");

            // schedule and the _ueb tables go before job and profile because their primary keys
            // reference those tables.
            migrationBuilder.DropTable(
                name: "schedule");

            migrationBuilder.DropTable(
                name: "vm_ip");

            // vm_test_param is dropped before vm_test, which it references.
            migrationBuilder.DropTable(
                name: "vm_test_param");

            migrationBuilder.DropTable(
                name: "vm_ueb");

            migrationBuilder.DropTable(
                name: "vm_test");

            // vm is dropped only after vm_ip, vm_test and vm_ueb, the three tables whose foreign
            // keys point at it.
            migrationBuilder.DropTable(
                name: "vm");

            // job is dropped after schedule, job_ueb and vm have gone.
            migrationBuilder.DropTable(
                name: "job");

            // profile is dropped last, once job and profile_ueb no longer reference it.
            migrationBuilder.DropTable(
                name: "profile");
        }
    }
}
