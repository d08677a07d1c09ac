/*
 * Builds the whole SQLite schema for the API in one EF Core migration. Up creates twenty tables
 * and then twenty-six non-unique indexes, one on each foreign-key column. Down drops the same
 * twenty tables in the reverse dependency order. In Up, every table that others reference is
 * created before the tables that point at it, and Down removes the tables that hold foreign keys
 * before the tables they reference, so each step meets an existing target. Column types follow
 * SQLite storage classes: bool as INTEGER 0/1, DateTime as TEXT, double as REAL and byte[] as
 * BLOB.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using RTLS.Api.Entities;

namespace RTLS.Api.Migrations
{
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// Applies the schema when the migration is run forward. Tables come first in dependency
        /// order and indexes come last, once every table they name exists. The order is
        /// AccessLevel, then the tables with no foreign keys, then BeaconGroup, Local and Train,
        /// which reference those, then the link and data tables that reference them. Swapping a
        /// dependent table ahead of its principal would break that order, so any new table goes
        /// after everything it references.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AccessLevel is the only table whose Id has no Sqlite:Autoincrement annotation. So it
            // is a plain INTEGER primary key without AUTOINCREMENT, and SQLite's rule against
            // reusing the Ids of deleted rows does not hold for it. LevelValue is a separate
            // non-null integer, so two rows may share a value.
            migrationBuilder.CreateTable(
                name: "AccessLevel",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    LevelValue = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // A single INTEGER primary-key column becomes SQLite's rowid alias. Lookups by
                    // Id therefore need no extra index.
                    table.PrimaryKey("PK_AccessLevel", x => x.Id);
                });

            // Beacon holds one row per tracked tag. Its four flags are stored as INTEGER because
            // SQLite has no boolean type, and Size and Battery are non-null integers. Mac is
            // nullable and has no unique index, so the database accepts two beacons with the same
            // or no Mac.
            migrationBuilder.CreateTable(
                name: "Beacon",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Mac = table.Column<string>(type: "TEXT", nullable: true),
                    OnLine = table.Column<bool>(type: "INTEGER", nullable: false),
                    Tracked = table.Column<bool>(type: "INTEGER", nullable: false),
                    Removed = table.Column<bool>(type: "INTEGER", nullable: false),
                    NotifyOffline = table.Column<bool>(type: "INTEGER", nullable: false),
                    Size = table.Column<int>(type: "INTEGER", nullable: false),
                    Battery = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Beacon", x => x.Id);
                });

            // Stores files inside the database. FileData is a nullable BLOB and FileSize is a
            // separate non-null integer, so nothing here keeps the two in step. Train and
            // Parameter point at rows here through ModelFileId. Both of those foreign keys use the
            // default NoAction, so a referenced file row cannot be deleted while either still
            // points at it.
            migrationBuilder.CreateTable(
                name: "FileStorage",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FileName = table.Column<string>(type: "TEXT", nullable: true),
                    FileData = table.Column<byte[]>(type: "BLOB", nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FileSize = table.Column<long>(type: "INTEGER", nullable: false),
                    ContentType = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FileStorage", x => x.Id);
                });

            // Gateway has no foreign keys. LocalId is a non-null integer, but no constraint ties
            // it to Local, so deleting a Local leaves gateways holding its Id. Order is nullable
            // here but non-null in TrainGatewaySorted. Order is a SQL keyword that EF quotes in
            // generated SQL, so raw SQL against this column must quote it as well.
            migrationBuilder.CreateTable(
                name: "Gateway",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Mac = table.Column<string>(type: "TEXT", nullable: true),
                    Order = table.Column<int>(type: "INTEGER", nullable: true),
                    LocalId = table.Column<long>(type: "INTEGER", nullable: false),
                    OnLine = table.Column<bool>(type: "INTEGER", nullable: false),
                    Removed = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Gateway", x => x.Id);
                });

            // Notification stands alone. Time is non-null TEXT and NotificationType is free text,
            // so the database does not restrict which types appear.
            migrationBuilder.CreateTable(
                name: "Notification",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    NotificationText = table.Column<string>(type: "TEXT", nullable: true),
                    Time = table.Column<DateTime>(type: "TEXT", nullable: false),
                    NotificationType = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Notification", x => x.Id);
                });

            // Records per-user state for a notification. NotificationId and UserId are non-null,
            // but no foreign key links them to Notification or User. So deleting either of those
            // rows leaves its NotificationRead rows in place, and any Ids are accepted on insert.
            migrationBuilder.CreateTable(
                name: "NotificationRead",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    NotificationId = table.Column<long>(type: "INTEGER", nullable: false),
                    UserId = table.Column<long>(type: "INTEGER", nullable: false),
                    Deleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    Time = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NotificationRead", x => x.Id);
                });

            // FirstName, LastName, Username and Role are the non-null text columns, while Email,
            // Token and the password hash and salt may be null. Username has no unique index, so
            // uniqueness is not kept by this schema. The widget list is a single TEXT column.
            migrationBuilder.CreateTable(
                name: "User",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FirstName = table.Column<string>(type: "TEXT", nullable: false),
                    LastName = table.Column<string>(type: "TEXT", nullable: false),
                    Username = table.Column<string>(type: "TEXT", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Role = table.Column<string>(type: "TEXT", nullable: false),
                    Token = table.Column<string>(type: "TEXT", nullable: true),
                    dashboardWidgetList = table.Column<string>(type: "TEXT", nullable: true),
                    Removed = table.Column<bool>(type: "INTEGER", nullable: false),
                    PasswordHash = table.Column<byte[]>(type: "BLOB", nullable: true),
                    PasswordSalt = table.Column<byte[]>(type: "BLOB", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_User", x => x.Id);
                });

            // A BeaconGroup belongs to exactly one AccessLevel through a non-null AccessLevelId.
            // Beacons join groups through BeaconBeaconGroup, and groups get per-Local rules
            // through BeaconGroupLocalAccessLevel.
            migrationBuilder.CreateTable(
                name: "BeaconGroup",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    AccessLevelId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BeaconGroup", x => x.Id);
                    // Cascade means deleting an AccessLevel deletes its groups, and from there
                    // each group's BeaconBeaconGroup and BeaconGroupLocalAccessLevel rows. For
                    // example, deleting AccessLevel 3 removes every BeaconGroup with AccessLevelId
                    // 3 along with all their links, when SQLite foreign-key enforcement is on.
                    table.ForeignKey(
                        name: "FK_BeaconGroup_AccessLevel_AccessLevelId",
                        column: x => x.AccessLevelId,
                        principalTable: "AccessLevel",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Local forms a tree through the nullable ParentLocalId, so a row with null is a root.
            // IsMap, MapImageBase64, MapIndex and the X/Y positions hang off the same row.
            // FrontLocalId is nullable and has no foreign key, so the database does not check it
            // against Local. CurrentAccessLevelId is required while DefaultAccessLevelId is
            // optional.
            migrationBuilder.CreateTable(
                name: "Local",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    CurrentAccessLevelId = table.Column<long>(type: "INTEGER", nullable: false),
                    ParentLocalId = table.Column<long>(type: "INTEGER", nullable: true),
                    IsMap = table.Column<bool>(type: "INTEGER", nullable: false),
                    MapImageBase64 = table.Column<string>(type: "TEXT", nullable: true),
                    XPosition = table.Column<double>(type: "REAL", nullable: true),
                    YPosition = table.Column<double>(type: "REAL", nullable: true),
                    Removed = table.Column<bool>(type: "INTEGER", nullable: false),
                    ForceAllNotification = table.Column<bool>(type: "INTEGER", nullable: false),
                    NotifyAllRegularization = table.Column<bool>(type: "INTEGER", nullable: false),
                    MapIndex = table.Column<int>(type: "INTEGER", nullable: true),
                    FrontLocalId = table.Column<long>(type: "INTEGER", nullable: true),
                    DefaultAccessLevelId = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Local", x => x.Id);
                    // Cascade: deleting an AccessLevel also deletes every Local whose current
                    // level it is. From those Locals it goes on to their BeaconLocal,
                    // BeaconLastLocal, TrainBeaconLocal, TrainLocalMapIndex and
                    // BeaconGroupLocalAccessLevel rows.
                    table.ForeignKey(
                        name: "FK_Local_AccessLevel_CurrentAccessLevelId",
                        column: x => x.CurrentAccessLevelId,
                        principalTable: "AccessLevel",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // No onDelete is given, so the default NoAction applies. An AccessLevel still
                    // named as some Local's default cannot be deleted, and this can make a cascade
                    // started by deleting that AccessLevel fail.
                    table.ForeignKey(
                        name: "FK_Local_AccessLevel_DefaultAccessLevelId",
                        column: x => x.DefaultAccessLevelId,
                        principalTable: "AccessLevel",
                        principalColumn: "Id");
                    // Self-reference with NoAction. A Local that still has child Locals cannot be
                    // deleted unless the children are removed in the same statement, so the
                    // children must be moved or deleted first.
                    table.ForeignKey(
                        name: "FK_Local_Local_ParentLocalId",
                        column: x => x.ParentLocalId,
                        principalTable: "Local",
                        principalColumn: "Id");
                });

            // Train rows record one run. StartTime, EndTime and Accuracy are nullable, while the
            // GatewayTime, PredictTime and FilterWidth doubles are required. These three columns
            // and ModelFileId and Manual also appear in Parameter. Deleting a Train cascades to
            // its TrainBeaconLocal, TrainGatewaySorted, TrainLocalMapIndex and TrainRSSIData rows.
            migrationBuilder.CreateTable(
                name: "Train",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    StartTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    EndTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Accuracy = table.Column<double>(type: "REAL", nullable: true),
                    GatewayTime = table.Column<double>(type: "REAL", nullable: false),
                    PredictTime = table.Column<double>(type: "REAL", nullable: false),
                    FilterWidth = table.Column<double>(type: "REAL", nullable: false),
                    ModelFileId = table.Column<long>(type: "INTEGER", nullable: true),
                    Removed = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsRunning = table.Column<bool>(type: "INTEGER", nullable: false),
                    Manual = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Train", x => x.Id);
                    // The optional model file link uses NoAction. A FileStorage row cannot be
                    // deleted while a Train refers to it, but setting ModelFileId to null releases
                    // it.
                    table.ForeignKey(
                        name: "FK_Train_FileStorage_ModelFileId",
                        column: x => x.ModelFileId,
                        principalTable: "FileStorage",
                        principalColumn: "Id");
                });

            // SystemLog rows record a Description, a Time and a required UserId. The three type
            // columns and NewConfigValue are free text with no constraint on their values.
            migrationBuilder.CreateTable(
                name: "SystemLog",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Time = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UserId = table.Column<long>(type: "INTEGER", nullable: false),
                    SystemLogType = table.Column<string>(type: "TEXT", nullable: true),
                    SystemCategoryType = table.Column<string>(type: "TEXT", nullable: true),
                    SystemItemType = table.Column<string>(type: "TEXT", nullable: true),
                    NewConfigValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SystemLog", x => x.Id);
                    // Cascade: deleting a User deletes all of that user's SystemLog rows. If log
                    // rows must outlive users, this rule and UserId's non-null setting both have
                    // to change.
                    table.ForeignKey(
                        name: "FK_SystemLog_User_UserId",
                        column: x => x.UserId,
                        principalTable: "User",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Many-to-many link between Beacon and BeaconGroup with its own autoincrement Id. No
            // unique index covers the BeaconId and BeaconGroupId pair, so the same beacon can be
            // linked to the same group more than once.
            migrationBuilder.CreateTable(
                name: "BeaconBeaconGroup",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BeaconId = table.Column<long>(type: "INTEGER", nullable: false),
                    BeaconGroupId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BeaconBeaconGroup", x => x.Id);
                    // Deleting a BeaconGroup removes its membership rows. The beacons themselves
                    // stay.
                    table.ForeignKey(
                        name: "FK_BeaconBeaconGroup_BeaconGroup_BeaconGroupId",
                        column: x => x.BeaconGroupId,
                        principalTable: "BeaconGroup",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a Beacon removes its group memberships. The groups stay, even if
                    // that leaves one with no beacons.
                    table.ForeignKey(
                        name: "FK_BeaconBeaconGroup_Beacon_BeaconId",
                        column: x => x.BeaconId,
                        principalTable: "Beacon",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds one rule per row: for a beacon group in a Local, the AccessLevel to use plus
            // two notification flags. All three keys are required and cascade, so the rule
            // disappears when any of its group, Local or AccessLevel is deleted. No unique index
            // stops two rules for the same group and Local.
            migrationBuilder.CreateTable(
                name: "BeaconGroupLocalAccessLevel",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BeaconGroupId = table.Column<long>(type: "INTEGER", nullable: false),
                    LocalId = table.Column<long>(type: "INTEGER", nullable: false),
                    AccessLevelId = table.Column<long>(type: "INTEGER", nullable: false),
                    ForceNotification = table.Column<bool>(type: "INTEGER", nullable: false),
                    NotifyRegularization = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BeaconGroupLocalAccessLevel", x => x.Id);
                    // This is a second path from AccessLevel into these rules, besides the one
                    // through BeaconGroup. A rule whose own AccessLevelId matches the deleted
                    // level goes even if its group uses another level.
                    table.ForeignKey(
                        name: "FK_BeaconGroupLocalAccessLevel_AccessLevel_AccessLevelId",
                        column: x => x.AccessLevelId,
                        principalTable: "AccessLevel",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_BeaconGroupLocalAccessLevel_BeaconGroup_BeaconGroupId",
                        column: x => x.BeaconGroupId,
                        principalTable: "BeaconGroup",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Local: deleting a Local drops every group rule set for it.
                    table.ForeignKey(
                        name: "FK_BeaconGroupLocalAccessLevel_Local_LocalId",
                        column: x => x.LocalId,
                        principalTable: "Local",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // BeaconLastLocal and BeaconLocal have identical columns and foreign keys. Each row
            // copies BeaconSize and BeaconName from the beacon at the time it is written, so later
            // edits to Beacon do not change existing rows.
            migrationBuilder.CreateTable(
                name: "BeaconLastLocal",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BeaconId = table.Column<long>(type: "INTEGER", nullable: false),
                    LocalId = table.Column<long>(type: "INTEGER", nullable: false),
                    Time = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Online = table.Column<bool>(type: "INTEGER", nullable: false),
                    Authorized = table.Column<bool>(type: "INTEGER", nullable: false),
                    BeaconSize = table.Column<int>(type: "INTEGER", nullable: false),
                    BeaconName = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BeaconLastLocal", x => x.Id);
                    // Deleting a Beacon removes its rows here. Deleting a Local does too, through
                    // the next foreign key.
                    table.ForeignKey(
                        name: "FK_BeaconLastLocal_Beacon_BeaconId",
                        column: x => x.BeaconId,
                        principalTable: "Beacon",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_BeaconLastLocal_Local_LocalId",
                        column: x => x.LocalId,
                        principalTable: "Local",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same shape as BeaconLastLocal, with a Time per row, so one beacon can have many rows
            // across Locals and times. Both foreign keys cascade.
            migrationBuilder.CreateTable(
                name: "BeaconLocal",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BeaconId = table.Column<long>(type: "INTEGER", nullable: false),
                    LocalId = table.Column<long>(type: "INTEGER", nullable: false),
                    Time = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Online = table.Column<bool>(type: "INTEGER", nullable: false),
                    Authorized = table.Column<bool>(type: "INTEGER", nullable: false),
                    BeaconSize = table.Column<int>(type: "INTEGER", nullable: false),
                    BeaconName = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BeaconLocal", x => x.Id);
                    table.ForeignKey(
                        name: "FK_BeaconLocal_Beacon_BeaconId",
                        column: x => x.BeaconId,
                        principalTable: "Beacon",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_BeaconLocal_Local_LocalId",
                        column: x => x.LocalId,
                        principalTable: "Local",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Parameter holds the GatewayTime, PredictTime and FilterWidth tuning values, plus
            // model, training and broker settings, in ordinary rows. No constraint limits the
            // table to one row. BrokerPort is a non-null integer with no range check, so values
            // outside 0 to 65535 are stored as given.
            migrationBuilder.CreateTable(
                name: "Parameter",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    GatewayTime = table.Column<double>(type: "REAL", nullable: false),
                    PredictTime = table.Column<double>(type: "REAL", nullable: false),
                    FilterWidth = table.Column<double>(type: "REAL", nullable: false),
                    ModelFileId = table.Column<long>(type: "INTEGER", nullable: true),
                    CurrentTrainId = table.Column<long>(type: "INTEGER", nullable: true),
                    ZAccelerometerThreshold = table.Column<double>(type: "REAL", nullable: false),
                    Manual = table.Column<bool>(type: "INTEGER", nullable: false),
                    BrokerHost = table.Column<string>(type: "TEXT", nullable: true),
                    BrokerPort = table.Column<int>(type: "INTEGER", nullable: false),
                    BrokerSSL = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Parameter", x => x.Id);
                    // NoAction: a FileStorage row that a Parameter row uses as its model cannot be
                    // deleted until ModelFileId is cleared.
                    table.ForeignKey(
                        name: "FK_Parameter_FileStorage_ModelFileId",
                        column: x => x.ModelFileId,
                        principalTable: "FileStorage",
                        principalColumn: "Id");
                    // NoAction: a Train named as CurrentTrainId cannot be deleted, which also
                    // blocks the cascade to its child rows. For example, deleting Train 5 fails
                    // while any Parameter row has CurrentTrainId 5.
                    table.ForeignKey(
                        name: "FK_Parameter_Train_CurrentTrainId",
                        column: x => x.CurrentTrainId,
                        principalTable: "Train",
                        principalColumn: "Id");
                });

            // Ties a Train to a Beacon and a Local. The Test flag marks each row one way or the
            // other. All three keys are required and cascade, so deleting any of the three deletes
            // the row.
            migrationBuilder.CreateTable(
                name: "TrainBeaconLocal",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TrainId = table.Column<long>(type: "INTEGER", nullable: false),
                    BeaconId = table.Column<long>(type: "INTEGER", nullable: false),
                    LocalId = table.Column<long>(type: "INTEGER", nullable: false),
                    Test = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TrainBeaconLocal", x => x.Id);
                    // Cascade from Beacon. The other two foreign keys do the same for Local and
                    // Train.
                    table.ForeignKey(
                        name: "FK_TrainBeaconLocal_Beacon_BeaconId",
                        column: x => x.BeaconId,
                        principalTable: "Beacon",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TrainBeaconLocal_Local_LocalId",
                        column: x => x.LocalId,
                        principalTable: "Local",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TrainBeaconLocal_Train_TrainId",
                        column: x => x.TrainId,
                        principalTable: "Train",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds gateway rows per Train, each with a non-null Order. Only TrainId has a foreign
            // key. GatewayId and LocalId are plain integers, so deleting a Gateway or Local leaves
            // these rows with their Ids, and no unique index keeps the Order values distinct
            // within a Train.
            migrationBuilder.CreateTable(
                name: "TrainGatewaySorted",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TrainId = table.Column<long>(type: "INTEGER", nullable: false),
                    GatewayId = table.Column<long>(type: "INTEGER", nullable: false),
                    Mac = table.Column<string>(type: "TEXT", nullable: true),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    LocalId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TrainGatewaySorted", x => x.Id);
                    // Deleting a Train removes its gateway list with it.
                    table.ForeignKey(
                        name: "FK_TrainGatewaySorted_Train_TrainId",
                        column: x => x.TrainId,
                        principalTable: "Train",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Stores a MapIndex for each Local in a Train. Here MapIndex is required, unlike the
            // nullable column on Local. No unique index stops two rows for the same Train and
            // Local.
            migrationBuilder.CreateTable(
                name: "TrainLocalMapIndex",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TrainId = table.Column<long>(type: "INTEGER", nullable: false),
                    LocalId = table.Column<long>(type: "INTEGER", nullable: false),
                    MapIndex = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TrainLocalMapIndex", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TrainLocalMapIndex_Local_LocalId",
                        column: x => x.LocalId,
                        principalTable: "Local",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TrainLocalMapIndex_Train_TrainId",
                        column: x => x.TrainId,
                        principalTable: "Train",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Raw RSSI readings linking a Train, a Beacon and a Gateway. It is the only table with
            // a foreign key to Gateway. Time and GatewayTime are both DateTime stored as TEXT
            // here, whereas Train.GatewayTime is a double. RSSIValue is a plain integer with no
            // range check.
            migrationBuilder.CreateTable(
                name: "TrainRSSIData",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TrainId = table.Column<long>(type: "INTEGER", nullable: false),
                    BeaconId = table.Column<long>(type: "INTEGER", nullable: false),
                    GatewayId = table.Column<long>(type: "INTEGER", nullable: false),
                    Time = table.Column<DateTime>(type: "TEXT", nullable: false),
                    GatewayTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    RSSIValue = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TrainRSSIData", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TrainRSSIData_Beacon_BeaconId",
                        column: x => x.BeaconId,
                        principalTable: "Beacon",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Gateway: deleting a gateway deletes every reading it made
                    // across all Trains.
                    table.ForeignKey(
                        name: "FK_TrainRSSIData_Gateway_GatewayId",
                        column: x => x.GatewayId,
                        principalTable: "Gateway",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TrainRSSIData_Train_TrainId",
                        column: x => x.TrainId,
                        principalTable: "Train",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign-key columns by itself. These indexes serve joins and
            // the child-row lookups SQLite runs when a principal row is deleted or its key is
            // changed. Without them, each cascade or NoAction check scans the whole child table.
            migrationBuilder.CreateIndex(
                name: "IX_BeaconBeaconGroup_BeaconGroupId",
                table: "BeaconBeaconGroup",
                column: "BeaconGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_BeaconBeaconGroup_BeaconId",
                table: "BeaconBeaconGroup",
                column: "BeaconId");

            migrationBuilder.CreateIndex(
                name: "IX_BeaconGroup_AccessLevelId",
                table: "BeaconGroup",
                column: "AccessLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_BeaconGroupLocalAccessLevel_AccessLevelId",
                table: "BeaconGroupLocalAccessLevel",
                column: "AccessLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_BeaconGroupLocalAccessLevel_BeaconGroupId",
                table: "BeaconGroupLocalAccessLevel",
                column: "BeaconGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_BeaconGroupLocalAccessLevel_LocalId",
                table: "BeaconGroupLocalAccessLevel",
                column: "LocalId");

            migrationBuilder.CreateIndex(
                name: "IX_BeaconLastLocal_BeaconId",
                table: "BeaconLastLocal",
                column: "BeaconId");

            migrationBuilder.CreateIndex(
                name: "IX_BeaconLastLocal_LocalId",
                table: "BeaconLastLocal",
                column: "LocalId");

            migrationBuilder.CreateIndex(
                name: "IX_BeaconLocal_BeaconId",
                table: "BeaconLocal",
                column: "BeaconId");

            migrationBuilder.CreateIndex(
                name: "IX_BeaconLocal_LocalId",
                table: "BeaconLocal",
                column: "LocalId");

            // The three Local indexes cover the two AccessLevel links and the parent link. Finding
            // a Local's children by ParentLocalId uses the last of these.
            migrationBuilder.CreateIndex(
                name: "IX_Local_CurrentAccessLevelId",
                table: "Local",
                column: "CurrentAccessLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_Local_DefaultAccessLevelId",
                table: "Local",
                column: "DefaultAccessLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_Local_ParentLocalId",
                table: "Local",
                column: "ParentLocalId");

            // Parameter's two indexes are what make the NoAction checks cheap when a Train or
            // FileStorage row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Parameter_CurrentTrainId",
                table: "Parameter",
                column: "CurrentTrainId");

            migrationBuilder.CreateIndex(
                name: "IX_Parameter_ModelFileId",
                table: "Parameter",
                column: "ModelFileId");

            // Lets the cascade from User find that user's SystemLog rows without a table scan.
            migrationBuilder.CreateIndex(
                name: "IX_SystemLog_UserId",
                table: "SystemLog",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_Train_ModelFileId",
                table: "Train",
                column: "ModelFileId");

            migrationBuilder.CreateIndex(
                name: "IX_TrainBeaconLocal_BeaconId",
                table: "TrainBeaconLocal",
                column: "BeaconId");

            migrationBuilder.CreateIndex(
                name: "IX_TrainBeaconLocal_LocalId",
                table: "TrainBeaconLocal",
                column: "LocalId");

            migrationBuilder.CreateIndex(
                name: "IX_TrainBeaconLocal_TrainId",
                table: "TrainBeaconLocal",
                column: "TrainId");

            migrationBuilder.CreateIndex(
                name: "IX_TrainGatewaySorted_TrainId",
                table: "TrainGatewaySorted",
                column: "TrainId");

            migrationBuilder.CreateIndex(
                name: "IX_TrainLocalMapIndex_LocalId",
                table: "TrainLocalMapIndex",
                column: "LocalId");

            migrationBuilder.CreateIndex(
                name: "IX_TrainLocalMapIndex_TrainId",
                table: "TrainLocalMapIndex",
                column: "TrainId");

            migrationBuilder.CreateIndex(
                name: "IX_TrainRSSIData_BeaconId",
                table: "TrainRSSIData",
                column: "BeaconId");

            migrationBuilder.CreateIndex(
                name: "IX_TrainRSSIData_GatewayId",
                table: "TrainRSSIData",
                column: "GatewayId");

            // This is the last index. Every foreign-key column now has exactly one index, and none
            // of them is unique, so duplicate values are allowed throughout.
            migrationBuilder.CreateIndex(
                name: "IX_TrainRSSIData_TrainId",
                table: "TrainRSSIData",
                column: "TrainId");
        }

        /// <summary>
        /// Reverses Up by dropping all twenty tables. SQLite drops a table's indexes with the
        /// table, so they need no separate calls. Every table holding a foreign key is dropped
        /// before any table it references, so no drop meets a table that is still referenced.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The eleven tables dropped first are the ones no other table references. They go
            // first, starting with the link and data tables.
            migrationBuilder.DropTable(
                name: "BeaconBeaconGroup");

            migrationBuilder.DropTable(
                name: "BeaconGroupLocalAccessLevel");

            migrationBuilder.DropTable(
                name: "BeaconLastLocal");

            migrationBuilder.DropTable(
                name: "BeaconLocal");

            migrationBuilder.DropTable(
                name: "NotificationRead");

            migrationBuilder.DropTable(
                name: "Parameter");

            migrationBuilder.DropTable(
                name: "SystemLog");

            migrationBuilder.DropTable(
                name: "TrainBeaconLocal");

            migrationBuilder.DropTable(
                name: "TrainGatewaySorted");

            migrationBuilder.DropTable(
                name: "TrainLocalMapIndex");

            migrationBuilder.DropTable(
                name: "TrainRSSIData");

            // BeaconGroup can go now that both BeaconBeaconGroup and BeaconGroupLocalAccessLevel,
            // which referenced it, are gone.
            migrationBuilder.DropTable(
                name: "BeaconGroup");

            migrationBuilder.DropTable(
                name: "Notification");

            // Local's only remaining reference is to itself, so it can be dropped now. The tables
            // pointing at it were all removed above.
            migrationBuilder.DropTable(
                name: "Local");

            migrationBuilder.DropTable(
                name: "Beacon");

            migrationBuilder.DropTable(
                name: "Gateway");

            // Train follows Parameter and the four Train child tables, all of which referenced it.
            migrationBuilder.DropTable(
                name: "Train");

            migrationBuilder.DropTable(
                name: "User");

            // AccessLevel comes after BeaconGroup, Local and BeaconGroupLocalAccessLevel, the
            // three tables that referenced it.
            migrationBuilder.DropTable(
                name: "AccessLevel");

            // FileStorage goes last because Train and Parameter referenced it, and both were
            // dropped earlier.
            migrationBuilder.DropTable(
                name: "FileStorage");
        }
    }
}
