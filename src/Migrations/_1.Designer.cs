using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using rdrd.DAL;

namespace rdrd.Migrations
{
    [DbContext(typeof(RdrContext))]
    [Migration("20170201004127_1")]
    partial class _1
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.0-rtm-22752")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            modelBuilder.Entity("zenmerio.rdr.domain.job", b =>
                {
                    b.Property<long>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.Property<bool?>("active")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("profile_id");

                    b.HasKey("id");

                    b.HasIndex("profile_id");

                    b.ToTable("job");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.profile", b =>
                {
                    b.Property<long>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.HasKey("id");

                    b.ToTable("profile");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.schedule", b =>
                {
                    b.Property<long>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.Property<byte[]>("cron")
                        .HasColumnType("bytea");

                    b.Property<long>("job_id");

                    b.HasKey("id");

                    b.HasIndex("job_id");

                    b.ToTable("schedule");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.vm", b =>
                {
                    b.Property<long>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.Property<bool>("enable_backup")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("enable_replication")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("enable_restore")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("host")
                        .HasMaxLength(255);

                    b.Property<long>("job_id");

                    b.Property<string>("name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<string>("os_version")
                        .HasMaxLength(255);

                    b.Property<int>("type");

                    b.Property<string>("vm_version_hw")
                        .HasMaxLength(255);

                    b.HasKey("id");

                    b.HasIndex("job_id");

                    b.ToTable("vm");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.vm_ip", b =>
                {
                    b.Property<long>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.Property<string>("ip_address")
                        .HasMaxLength(50);

                    b.Property<string>("mac_address")
                        .HasMaxLength(50);

                    b.Property<long>("vm_id");

                    b.HasKey("id");

                    b.HasIndex("vm_id");

                    b.ToTable("vm_ip");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.job", b =>
                {
                    b.HasOne("zenmerio.rdr.domain.profile", "profile")
                        .WithMany("jobs")
                        .HasForeignKey("profile_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.schedule", b =>
                {
                    b.HasOne("zenmerio.rdr.domain.job", "job")
                        .WithMany("schedules")
                        .HasForeignKey("job_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.vm", b =>
                {
                    b.HasOne("zenmerio.rdr.domain.job", "job")
                        .WithMany("vms")
                        .HasForeignKey("job_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("zenmerio.rdr.domain.vm_ip", b =>
                {
                    b.HasOne("zenmerio.rdr.domain.vm", "vm")
                        .WithMany("ips")
                        .HasForeignKey("vm_id")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
