/*
 * Builds, for Entity Framework Core, the complete snapshot of the database model that exists once
 * this migration has been applied. BuildTargetModel works only on the ModelBuilder it receives. It
 * first sets model-wide annotations. It then declares each entity type by its string name, with
 * its scalar properties and CLR types, its primary key and its table. After that it declares three
 * schedule types as derived from the schedule base type, each with its own discriminator value. No
 * relationships or foreign keys are declared, so every link between tables is a plain column.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using rdrd.DAL;

namespace rdrd.Migrations
{
    [DbContext(typeof(RdrContext))]
    [Migration("20170201004127_1")]
    public partial class _1 : Migration
    {
        /// <summary>
        /// Entity Framework calls this override to learn the model as this migration leaves it. It
        /// only describes metadata and issues no SQL. Properties of non-nullable value types (int,
        /// long, bool, short, byte, DateTime, TimeSpan) become NOT NULL columns. Properties of type
        /// string and byte[] allow NULL unless they are marked IsRequired.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The IdentityColumn strategy set here means that any integer property marked
            // ValueGeneratedOnAdd maps to a SQL Server IDENTITY column. On insert, the database
            // assigns such values and Entity Framework reads them back into the entity.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.0-rtm-22752")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // The key AgentUUID carries no ValueGeneratedOnAdd, so the database will not generate
            // it. The code that adds a row must set it, and a second row with the same value
            // breaks the primary key.
            modelBuilder.Entity("zenmerio.rdr.domain.AgentConfiguration", b =>
                {
                    b.Property<long>("AgentUUID");

                    b.Property<int>("ActiveAspenBackup");

                    b.Property<int>("ActiveBackupServers");

                    b.Property<int>("ActiveConnector");

                    b.Property<int>("ArchiveStorageType");

                    b.Property<int>("BackupNowCode");

                    b.Property<string>("BackupNowExtData");

                    b.Property<string>("BackupNowParms");

                    b.Property<bool>("BackupUsingVSS");

                    b.Property<bool>("BandwidthLimitOn");

                    b.Property<int>("BandwidthLimitPer");

                    b.Property<int>("BandwidthLimitThreshold");

                    b.Property<int>("CDRSpaceNeeded");

                    b.Property<int>("ClientID");

                    b.Property<string>("ClusterInfo");

                    b.Property<int>("ConnectorProtocolSetting");

                    b.Property<string>("ConnectorTargetList");

                    b.Property<bool>("DedupPreferred");

                    b.Property<bool>("EnableRecoveryMonitoring");

                    // A byte property maps to a single-byte tinyint column, unlike the bool flags
                    // above it, which map to bit.
                    b.Property<byte>("IsDuplicatePreferred");

                    b.Property<string>("MaxActivePerProductKey");

                    b.Property<string>("NetBackupClientVersion");

                    b.Property<string>("NetBackupMasterServer");

                    b.Property<string>("OracleBreakCommand");

                    b.Property<string>("OracleClientHomeFolder");

                    b.Property<int>("OracleContinueOnError");

                    b.Property<string>("OracleDBUsername");

                    b.Property<string>("OraclePassword");

                    b.Property<string>("OracleRmanOptions");

                    b.Property<string>("OracleRmanPgm");

                    b.Property<string>("OracleSID");

                    b.Property<string>("OracleServerAddress");

                    b.Property<int>("OracleTNSPort");

                    b.Property<string>("OracleTSNName");

                    b.Property<short>("OracleVersion");

                    b.Property<int>("PurgeSchedEndDay");

                    b.Property<int>("PurgeSchedStartDay");

                    b.Property<int>("ReplicaType");

                    b.Property<bool>("SendExperienceReports");

                    b.Property<bool>("SendUsageReports");

                    b.Property<int>("SessionAttentionInterval");

                    b.Property<int>("SessionRetryDuration");

                    b.Property<int>("SessionRetryInterval");

                    b.Property<int>("SqlPort");

                    b.Property<string>("SsidExtended");

                    b.Property<string>("SsidStandard");

                    b.Property<int>("StreamingProtocolUsed");

                    b.Property<int>("StreamingTimeout");

                    b.Property<int>("StreamThreadCount");

                    b.Property<int>("StreamThreadingEnabled");

                    b.Property<string>("TruecryptHeader");

                    b.Property<long>("UserID");

                    // This is a single-column primary key. It is also the only index this entity
                    // declares.
                    b.HasKey("AgentUUID");

                    b.ToTable("AgentConfiguration");
                });

            // AgentUUID is declared with int here. Like the AgentConfiguration key, it is supplied
            // by the caller because no ValueGeneratedOnAdd is set.
            modelBuilder.Entity("zenmerio.rdr.domain.AgentVersion", b =>
                {
                    b.Property<int>("AgentUUID");

                    b.Property<int>("AgentVersion");

                    b.Property<bool>("IsCritical");

                    b.Property<bool>("IsMaintained");

                    // On SQL Server, the timestamp column type is rowversion. The server sets this
                    // 8-byte value on every insert and update, so it is not a date. IsRequired
                    // makes the column NOT NULL.
                    b.Property<byte[]>("LoadedOn")
                        .IsRequired()
                        .HasColumnType("timestamp");

                    b.HasKey("AgentUUID");

                    b.ToTable("AgentVersion");

                    // This entity-level annotation repeats the model-wide IDENTITY strategy. It
                    // has no effect on AgentUUID, because that key is not marked
                    // ValueGeneratedOnAdd.
                    b.HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);
                });

            // The key AlertSrno is supplied by the caller. The vm-prefixed columns are plain
            // numbers with no relationship to other tables.
            modelBuilder.Entity("zenmerio.rdr.domain.Alerts", b =>
                {
                    b.Property<int>("AlertSrno");

                    b.Property<string>("FilterPath");

                    b.Property<int>("Priority");

                    b.Property<int>("SeverityLevel");

                    b.Property<int>("TemplateSrno");

                    // HasDefaultValue(1) gives the column a database default of 1. Entity
                    // Framework then treats the CLR default as unset. An alert added with
                    // TemplateType 0 leaves the column out of the INSERT and is stored as 1, so 0
                    // cannot be written on insert through Entity Framework.
                    b.Property<int>("TemplateType")
                        .HasDefaultValue(1);

                    b.Property<int>("ThresholdValue");

                    b.Property<int>("VmAll");

                    b.Property<int>("vmDatastoreAll");

                    b.Property<int>("vmDatastoreSrno");

                    b.Property<long>("vmId");

                    b.Property<int>("vmRepAll");

                    b.Property<int>("vmRepSrno");

                    b.Property<long>("vmReplication");

                    b.Property<int>("vmServerAll");

                    b.Property<int>("vmServerID");

                    b.Property<long>("vmSpecBackup");

                    b.Property<int>("vmSpecSummary");

                    b.HasKey("AlertSrno");

                    b.ToTable("Alerts");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.AlertTemplates", b =>
                {
                    // Together with the model-wide strategy, this makes RdrAlertTemplateSrno an
                    // IDENTITY column. Its value is known only after SaveChanges.
                    b.Property<int>("RdrAlertTemplateSrno")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("RdrWizCategory");

                    b.Property<int>("RdrWizGeneral");

                    b.Property<string>("RdrWizMessage");

                    b.Property<int>("RdrWizType");

                    // IsRequired makes this string column NOT NULL, so saving a template with a
                    // null ReportAlertTemplate fails.
                    b.Property<string>("ReportAlertTemplate")
                        .IsRequired();

                    b.HasKey("RdrAlertTemplateSrno");

                    b.ToTable("AlertTemplates");
                });

            // The key is RdrWizCategory alone, so each category can appear in only one row,
            // whatever its RdrWizType.
            modelBuilder.Entity("zenmerio.rdr.domain.AlertTemplates_Types", b =>
                {
                    b.Property<int>("RdrWizCategory");

                    b.Property<int>("RdrWizCategoryDesc");

                    b.Property<bool>("RdrWizHasFilter");

                    b.Property<int>("RdrWizType");

                    b.HasKey("RdrWizCategory");

                    b.ToTable("AlertTemplates_Types");
                });

            // AlertSrno and VMUUID are plain columns with no foreign key. The generated surrogate
            // key means the same alert and VM pair can be stored more than once.
            modelBuilder.Entity("zenmerio.rdr.domain.AlertVMs", b =>
                {
                    b.Property<int>("AlertVMSrno")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("AlertSrno");

                    b.Property<long>("VMUUID");

                    b.HasKey("AlertVMSrno");

                    b.ToTable("AlertVMs");
                });

            // PasswordID is generated by the database. Password is nullable text with no length
            // limit declared.
            modelBuilder.Entity("zenmerio.rdr.domain.AllowedPasswords", b =>
                {
                    b.Property<int>("PasswordID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Password");

                    b.HasKey("PasswordID");

                    b.ToTable("AllowedPasswords");
                });

            // The long Id is an IDENTITY column. The int? counts allow NULL, unlike the short
            // counts in BackupErrors.
            modelBuilder.Entity("zenmerio.rdr.domain.BackupErrorMessageMap", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("AdvisedErrors");

                    b.Property<string>("DetailedMessage");

                    b.Property<int?>("FatalErrors");

                    b.Property<string>("Message");

                    b.HasKey("Id");

                    b.ToTable("BackupErrorMessageMap");
                });

            // BackupErrors is keyed by BackupSrno, which the caller supplies. This allows at most
            // one error row per backup number. The short counts map to smallint.
            modelBuilder.Entity("zenmerio.rdr.domain.BackupErrors", b =>
                {
                    b.Property<long>("BackupSrno");

                    b.Property<short>("CriticalErrors");

                    b.Property<short>("ErrorCode");

                    b.Property<short>("ErrorLevel");

                    b.Property<string>("ErrorMessage");

                    b.Property<short>("FatalErrors");

                    b.Property<short>("InformationalErrors");

                    b.Property<short>("WarningErrors");

                    b.HasKey("BackupSrno");

                    b.ToTable("BackupErrors");
                });

            // Unlike BackupErrors, this entity marks BackupSrno ValueGeneratedOnAdd, so here the
            // database assigns the number rather than copying one from another table.
            modelBuilder.Entity("zenmerio.rdr.domain.BackupFlags", b =>
                {
                    b.Property<long>("BackupSrno")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("InProgress");

                    b.HasKey("BackupSrno");

                    b.ToTable("BackupFlags");
                });

            // Srno is the generated key. BackupId, ServerId, DataDomainId and RetentionId are
            // plain columns with no declared relationships.
            modelBuilder.Entity("zenmerio.rdr.domain.BackupHistory", b =>
                {
                    b.Property<long>("Srno")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("BackupDate");

                    b.Property<int>("BackupDupAgentType");

                    // A nullable long lets rows that are not duplicates store NULL rather than a
                    // sentinel number.
                    b.Property<long?>("BackupDupOf");

                    b.Property<int>("BackupErrorCount");

                    b.Property<string>("BackupExtdata");

                    b.Property<DateTime>("BackupFileDate");

                    b.Property<string>("BackupFilePath");

                    b.Property<long>("BackupId");

                    b.Property<int>("BackupLevel");

                    // A byte[] with no column type becomes a nullable varbinary of unbounded size.
                    b.Property<byte[]>("BackupLog1");

                    b.Property<byte[]>("BackupLog2");

                    b.Property<int>("BackupMethodId");

                    b.Property<string>("BackupName");

                    b.Property<int>("BackupProgress");

                    b.Property<int>("BackupRepository");

                    b.Property<int>("BackupStatus");

                    b.Property<int>("BackupStatusCode");

                    b.Property<int>("BackupSubmitter");

                    b.Property<int>("BackupType");

                    b.Property<long>("ChangedFileBackupSize");

                    b.Property<long?>("DataDomainId");

                    b.Property<int>("DiffBlockSize");

                    b.Property<string>("FirstOpenFileList");

                    b.Property<long>("FullBackupSize");

                    b.Property<int>("IsDuplicate");

                    // TimeSpan maps to the SQL Server time type, which holds values below 24
                    // hours. An elapsed time of 25 hours does not fit this column.
                    b.Property<TimeSpan>("OrigBackupElapsedTime");

                    b.Property<int>("RetentionId");

                    b.Property<long?>("ServerId");

                    // ServerTime may be NULL, whereas BackupDate and BackupFileDate are required.
                    b.Property<DateTime?>("ServerTime");

                    b.Property<long>("SpaceSavedByDedup");

                    b.Property<string>("SsidStandard");

                    b.Property<int>("StubBlockSize");

                    b.HasKey("Srno");

                    b.ToTable("BackupHistory");
                });

            // BackupMethodID is supplied by the caller, and BackupMethodValue is required.
            modelBuilder.Entity("zenmerio.rdr.domain.BackupMethod", b =>
                {
                    b.Property<int>("BackupMethodID");

                    b.Property<string>("BackupMethodValue")
                        .IsRequired();

                    b.HasKey("BackupMethodID");

                    b.ToTable("BackupMethod");
                });

            // All three log columns are nullable unbounded binaries keyed by a caller-supplied
            // BackupNdmpId.
            modelBuilder.Entity("zenmerio.rdr.domain.BackupNdmpLog", b =>
                {
                    b.Property<long>("BackupNdmpId");

                    b.Property<byte[]>("BackupDiffFile");

                    b.Property<byte[]>("BackupDiffLog");

                    b.Property<byte[]>("BackupNdmpLog");

                    b.HasKey("BackupNdmpId");

                    b.ToTable("BackupNdmpLog");
                });

            // RetentionId is a generated long. Each period has a Days and a Keep column, and
            // MaximumRetention alone may be NULL.
            modelBuilder.Entity("zenmerio.rdr.domain.BackupRetention", b =>
                {
                    b.Property<long>("RetentionId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("DuplicateRetentionMonth");

                    b.Property<int>("DuplicateRetentionWeek");

                    b.Property<int>("DuplicateRetentionYear");

                    b.Property<int?>("MaximumRetention");

                    b.Property<int>("MonthlyRetentionDays");

                    b.Property<int>("MonthlyRetentionKeep");

                    b.Property<int>("WeeklyRetentionDays");

                    b.Property<int>("WeeklyRetentionKeep");

                    b.Property<int>("YearlyRetentionDays");

                    b.Property<int>("YearlyRetentionKeep");

                    b.HasKey("RetentionId");

                    b.ToTable("BackupRetention");
                });

            // BackupSchedule is the base type of the three schedule entities declared at the end
            // of this method. They inherit every property below and the ScheduleID key, which the
            // caller supplies.
            modelBuilder.Entity("zenmerio.rdr.domain.BackupSchedule", b =>
                {
                    b.Property<long>("ScheduleID");

                    b.Property<long>("BackupSrno");

                    b.Property<string>("BackupWindowList");

                    b.Property<int>("BackupWindowListSeconds");

                    b.Property<int>("BackupWindowListType");

                    b.Property<bool>("IsEnabled");

                    b.Property<bool>("IsMaintenance");

                    b.Property<bool>("IsTransient");

                    b.Property<int>("MethodType");

                    b.Property<string>("Name");

                    // A nullable long lets a schedule exist without a retention schedule.
                    b.Property<long?>("RetentionSchedule");

                    b.Property<int>("Type");

                    b.Property<int>("WindowDays");

                    b.HasKey("ScheduleID");

                    b.ToTable("BackupSchedule");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.BackupScripts", b =>
                {
                    b.Property<int>("ScriptSequence");

                    b.Property<long>("BackupSrno");

                    b.Property<string>("Script");

                    // The composite key allows the same ScriptSequence under different backups but
                    // not twice within one. For example, (1, 500) and (1, 501) can both be stored,
                    // but a second (1, 500) is rejected.
                    b.HasKey("ScriptSequence", "BackupSrno");

                    b.ToTable("BackupScripts");
                });

            // BackupSrno is supplied by the caller. BackupCreated is a long, not a DateTime, while
            // BackupFileDate is a DateTime.
            modelBuilder.Entity("zenmerio.rdr.domain.Backups", b =>
                {
                    b.Property<long>("BackupSrno");

                    b.Property<long>("BackupCreated");

                    b.Property<int>("BackupDupAgentType");

                    b.Property<long?>("BackupDupOf");

                    b.Property<DateTime>("BackupFileDate");

                    b.Property<string>("BackupPath");

                    b.Property<long>("BackupSize");

                    b.Property<long?>("BackupSuccess");

                    b.Property<int>("BackupSuccessCode");

                    b.HasKey("BackupSrno");

                    b.ToTable("Backups");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.BackupScheduleApproved", b =>
                {
                    // The type declares no properties of its own. Its key and columns all come
                    // from BackupSchedule.
                    b.HasBaseType("zenmerio.rdr.domain.BackupSchedule");

                    b.ToTable("BackupScheduleApproved");

                    // Entity Framework writes this string as the discriminator on insert and
                    // filters by it on query. Rows carrying it are materialized as
                    // BackupScheduleApproved.
                    b.HasDiscriminator().HasValue("BackupScheduleApproved");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.BackupScheduleProfile", b =>
                {
                    b.HasBaseType("zenmerio.rdr.domain.BackupSchedule");

                    b.ToTable("BackupScheduleProfile");

                    // Rows whose discriminator equals BackupScheduleProfile load as this type,
                    // with the same inherited columns.
                    b.HasDiscriminator().HasValue("BackupScheduleProfile");
                });

            modelBuilder.Entity("zenmerio.rdr.domain.BackupScheduleUnapproved", b =>
                {
                    b.HasBaseType("zenmerio.rdr.domain.BackupSchedule");

                    b.ToTable("BackupScheduleUnapproved");

                    // This is the last declared type, and it is told apart from its two siblings
                    // only by this discriminator value.
                    b.HasDiscriminator().HasValue("BackupScheduleUnapproved");
                });
        }
    }
}
