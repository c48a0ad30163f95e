/*
 * Builds the first PostgreSQL schema through the EF Core migration API: Up creates eight tables
 * and then five non-unique indexes. Rows refer to each other only through plain columns.
 * job.profile_id points at profile.id, vm.job_id at job.id, vm_ip.vm_id and vm_test.vm_id at
 * vm.id, and vm_test_param.vm_test_id at vm_test.id, while job_session and schedule name a job
 * through the job_guid text. The tables come first because each CreateIndex needs its table to
 * exist.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

namespace rdrd.Migrations
{
    public partial class _1 : Migration
    {
        /// <summary>
        /// The EF Core migrations runner calls this when the migration is applied, and the builder
        /// runs the operations in the order written. A column with the SerialColumn annotation
        /// takes its value from a PostgreSQL sequence when an insert leaves id out. job.id and
        /// schedule.id have no such annotation, so every insert into those tables must supply id.
        /// Nothing makes ids unique, so two rows with the same id are both stored.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // No constraints are declared on any table in this migration: no primary key, unique
            // or foreign key. Links such as job_guid or vm_id are plain values, and the database
            // accepts ones with no matching row. The two transferred columns are int, like the size
            // and bandwidth totals they are part of.
            migrationBuilder.CreateTable(
                name: "job_session",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    job_guid = table.Column<string>(nullable: true),
                    node_guid = table.Column<string>(nullable: true),
                    ran_on_date_time = table.Column<DateTime>(nullable: true),
                    total_vm_size_in_gb = table.Column<int>(nullable: false),
                    total_vm_transfered_in_gb = table.Column<int>(nullable: false),
                    total_vm_deduped_transferred_in_gb = table.Column<int>(nullable: false),
                    total_bandwidth_used_in_gb = table.Column<int>(nullable: false),
                    process_date_time = table.Column<DateTime>(nullable: false)
                },
                constraints: table => { });

            // Limits, retries and dates such as daily_bandwidth_limit, retry_limit, max_jobs_run,
            // start_date and end_date are stored as text, so the database does not check that they
            // hold numbers or dates. Sorting or comparing them in SQL is textual: "10" comes
            // before "9". Of the bandwidth columns, only bandwidth_limit is nullable, so an insert
            // must give daily_bandwidth_limit and max_bandwidth but may leave bandwidth_limit
            // null.
            migrationBuilder.CreateTable(
                name: "profile",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    guid = table.Column<string>(nullable: false),
                    version = table.Column<string>(nullable: false),
                    target_type = table.Column<string>(nullable: false),
                    daily_bandwidth_limit = table.Column<string>(nullable: false),
                    max_bandwidth = table.Column<string>(nullable: false),
                    data_limit = table.Column<string>(nullable: false),
                    hyperv_bkp_child_servers = table.Column<bool>(nullable: false),
                    retry_limit = table.Column<string>(nullable: false),
                    retry_delay = table.Column<string>(nullable: false),
                    max_jobs_run = table.Column<string>(nullable: false),
                    network_share_directory = table.Column<string>(nullable: true),
                    network_share_username = table.Column<string>(nullable: true),
                    network_share_password = table.Column<string>(nullable: true),
                    retention_type_id = table.Column<int>(nullable: false),
                    retention_days = table.Column<int>(nullable: false),
                    retention_count = table.Column<int>(nullable: false),
                    retention_days_full = table.Column<int>(nullable: false),
                    linux_properties = table.Column<string>(nullable: false),
                    sched_type_id = table.Column<int>(nullable: false),
                    start_date = table.Column<string>(nullable: false),
                    end_date = table.Column<string>(nullable: false),
                    bandwidth_limit = table.Column<string>(nullable: true),
                    backup_type = table.Column<int>(nullable: false)
                },
                constraints: table => { });

            // The IX_job_profile_id index below serves lookups of jobs by profile_id. days is
            // required text, but start and stop may be null, so code that reads a job's window has
            // to handle a missing start or stop. status, sched_type and priority are plain ints
            // with no range check, so any int value is accepted.
            migrationBuilder.CreateTable(
                name: "job",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false),
                    guid = table.Column<string>(nullable: false),
                    blackout_window = table.Column<bool>(nullable: false),
                    days = table.Column<string>(nullable: false),
                    start = table.Column<string>(nullable: true),
                    stop = table.Column<string>(nullable: true),
                    profile_id = table.Column<int>(nullable: false),
                    sched_type = table.Column<int>(nullable: false),
                    status = table.Column<int>(nullable: false),
                    name = table.Column<string>(nullable: true),
                    priority = table.Column<int>(nullable: false)
                },
                constraints: table => { });

            // run_count and retry_count are smallint, which holds -32768 to 32767. PostgreSQL
            // rejects any insert or update that would push a count past 32767 with an out-of-range
            // error. job_guid may be null and has no index here, so finding the schedule rows for
            // a job means scanning the table.
            migrationBuilder.CreateTable(
                name: "schedule",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false),
                    job_guid = table.Column<string>(nullable: true),
                    next_run_time = table.Column<DateTime>(nullable: false),
                    run_count = table.Column<short>(nullable: false),
                    retry_count = table.Column<short>(nullable: false),
                    trigger_state = table.Column<bool>(nullable: false),
                    last_processed_timestamp = table.Column<DateTime>(nullable: false)
                },
                constraints: table => { });

            // job_id links a VM to job.id, but only by value. xfer_size and deduped_size are
            // bigint, like size, so they hold any amount that size can. hostname and protected_as
            // are the only required text columns, so an insert without them fails.
            migrationBuilder.CreateTable(
                name: "vm",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    job_id = table.Column<int>(nullable: false),
                    hhypv_vm_guid = table.Column<string>(nullable: true),
                    name = table.Column<string>(nullable: true),
                    boot_order = table.Column<int>(nullable: false),
                    hostname = table.Column<string>(nullable: false),
                    os_type = table.Column<string>(nullable: true),
                    cpu_count = table.Column<int>(nullable: false),
                    network = table.Column<string>(nullable: true),
                    memory_mb = table.Column<int>(nullable: false),
                    power_on = table.Column<bool>(nullable: false),
                    is_test = table.Column<bool>(nullable: false),
                    status = table.Column<int>(nullable: false),
                    start = table.Column<DateTime>(nullable: true),
                    size = table.Column<long>(nullable: true),
                    xfer_size = table.Column<long>(nullable: false),
                    type = table.Column<int>(nullable: false),
                    protected_as = table.Column<string>(nullable: false),
                    platform = table.Column<int>(nullable: false),
                    setup_status = table.Column<string>(nullable: true),
                    run_status = table.Column<string>(nullable: true),
                    session_guid = table.Column<string>(nullable: true),
                    error_code = table.Column<string>(nullable: true),
                    error_string = table.Column<string>(nullable: true),
                    progress = table.Column<string>(nullable: true),
                    deduped_size = table.Column<long>(nullable: false)
                },
                constraints: table => { });

            // Every descriptive column here is nullable text, including nic_index, so NIC order
            // read from SQL is textual: "10" sorts before "2". A VM can have any number of rows,
            // and the same ip or mac_address may appear more than once.
            migrationBuilder.CreateTable(
                name: "vm_ip",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    ip = table.Column<string>(nullable: true),
                    nic_guid = table.Column<string>(nullable: true),
                    mac_address = table.Column<string>(nullable: true),
                    nic_description = table.Column<string>(nullable: true),
                    nic_index = table.Column<string>(nullable: true),
                    status = table.Column<string>(nullable: true),
                    vm_id = table.Column<int>(nullable: false)
                },
                constraints: table => { });

            // test_guid is a Guid, stored by Npgsql as uuid. It is required and not generated, so
            // the inserter must supply it. test_script_id and preference are required ints that
            // nothing indexes or checks.
            migrationBuilder.CreateTable(
                name: "vm_test",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    test_guid = table.Column<Guid>(nullable: false),
                    encrypted_params = table.Column<string>(nullable: true),
                    params_config_version = table.Column<string>(nullable: true),
                    test_script_id = table.Column<int>(nullable: false),
                    preference = table.Column<int>(nullable: false),
                    vm_id = table.Column<int>(nullable: false)
                },
                constraints: table => { });

            // Holds name/value pairs for one vm_test row. It is reached from a VM in two steps:
            // vm.id to vm_test.vm_id, then vm_test.id to vm_test_param.vm_test_id.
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
                constraints: table => { });

            // CreateIndex without unique: true builds a non-unique index, so many jobs may share
            // one profile_id. The index speeds lookups but does not require that the profile
            // exists.
            migrationBuilder.CreateIndex(
                name: "IX_job_profile_id",
                table: "job",
                column: "profile_id");

            // Lets queries for all VMs of a job find them by job_id without reading the whole vm
            // table. Duplicate job_id values are expected.
            migrationBuilder.CreateIndex(
                name: "IX_vm_job_id",
                table: "vm",
                column: "job_id");

            // Supports loading every address row of one VM at once. Deleting a vm row leaves its
            // vm_ip rows in place, since the index enforces nothing.
            migrationBuilder.CreateIndex(
                name: "IX_vm_ip_vm_id",
                table: "vm_ip",
                column: "vm_id");

            // Lets queries fetch one VM's tests by vm_id without reading the whole vm_test table.
            // Any number of tests may share a VM.
            migrationBuilder.CreateIndex(
                name: "IX_vm_test_vm_id",
                table: "vm_test",
                column: "vm_id");

            // The last step of Up. It indexes the second link of the vm to vm_test to
            // vm_test_param chain, so the parameters of one test can be fetched by vm_test_id.
            migrationBuilder.CreateIndex(
                name: "IX_vm_test_param_vm_test_id",
                table: "vm_test_param",
                column: "vm_test_id");
        }
    }
}
