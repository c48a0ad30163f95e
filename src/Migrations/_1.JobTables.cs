/*
 * Creates the PostgreSQL tables job, schedule, vm and vm_ip, each with a long id filled by an
 * identity column and a foreign key to its parent. The tables are created in dependency order so
 * each foreign key finds its principal table: job first, then schedule and vm under job, then
 * vm_ip under vm. Deletes cascade down the chain, so removing a profile row removes its jobs,
 * their schedules and vms, and those vms' vm_ip rows. The designer part tags this class with its
 * migration id and holds the model these tables match.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace rdrd.Migrations
{
    public partial class _1 : Migration
    {
        /// <summary>
        /// The job foreign key expects a profile table with an id column to exist when this runs,
        /// or the constraint cannot be created.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // active is the only nullable boolean here, so a job row can hold true, false or no
            // value.
            migrationBuilder.CreateTable(
                name: "job",
                columns: table => new
                {
                    id = table.Column<long>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    active = table.Column<bool>(nullable: true),
                    profile_id = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_job", x => x.id);
                    // Cascade means deleting a profile deletes its jobs in the database, which in
                    // turn cascades through the tables created below.
                    table.ForeignKey(
                        name: "FK_job_profile_profile_id",
                        column: x => x.profile_id,
                        principalTable: "profile",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // cron is kept as nullable bytea, so the database stores whatever bytes are written
            // with no format check.
            migrationBuilder.CreateTable(
                name: "schedule",
                columns: table => new
                {
                    id = table.Column<long>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    cron = table.Column<byte[]>(type: "bytea", nullable: true),
                    job_id = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_schedule", x => x.id);
                    table.ForeignKey(
                        name: "FK_schedule_job_id",
                        column: x => x.job_id,
                        principalTable: "job",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Among the text columns only name is required; all of them are capped at 255
            // characters, and type is a plain int.
            migrationBuilder.CreateTable(
                name: "vm",
                columns: table => new
                {
                    id = table.Column<long>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    enable_backup = table.Column<bool>(nullable: false),
                    enable_replication = table.Column<bool>(nullable: false),
                    enable_restore = table.Column<bool>(nullable: false),
                    host = table.Column<string>(maxLength: 255, nullable: true),
                    job_id = table.Column<long>(nullable: false),
                    name = table.Column<string>(maxLength: 255, nullable: false),
                    os_version = table.Column<string>(maxLength: 255, nullable: true),
                    type = table.Column<int>(nullable: false),
                    vm_version_hw = table.Column<string>(maxLength: 255, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_vm", x => x.id);
                    table.ForeignKey(
                        name: "FK_vm_job_job_id",
                        column: x => x.job_id,
                        principalTable: "job",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created last because its foreign key points at vm; both address columns are capped
            // at 50 characters and may be null.
            migrationBuilder.CreateTable(
                name: "vm_ip",
                columns: table => new
                {
                    id = table.Column<long>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ip_address = table.Column<string>(maxLength: 50, nullable: true),
                    mac_address = table.Column<string>(maxLength: 50, nullable: true),
                    vm_id = table.Column<long>(nullable: false)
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
        }
    }
}
