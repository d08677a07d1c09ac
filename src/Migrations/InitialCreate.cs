using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using RTLS.Api.Entities;

namespace RTLS.Api.Migrations
{
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// Reverts the initial schema by dropping every table it created. Each table must be
        /// dropped only after the tables whose foreign keys point to it, or the database rejects
        /// the drop, so new drops belong above the tables they reference.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Join and child tables go first because they hold foreign keys to BeaconGroup, Local,
            // Beacon, Notification, User and Train.
            migrationBuilder.DropTable(
                name: "BeaconBeaconGroup");

            migrationBuilder.DropTable(
                name: "BeaconGroupLocalAccessLevel");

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

            // Parent tables follow once nothing references them.
            migrationBuilder.DropTable(
                name: "BeaconGroup");

            migrationBuilder.DropTable(
                name: "Notification");

            migrationBuilder.DropTable(
                name: "Local");

            migrationBuilder.DropTable(
                name: "Beacon");

            migrationBuilder.DropTable(
                name: "Gateway");

            migrationBuilder.DropTable(
                name: "Train");

            migrationBuilder.DropTable(
                name: "User");

            // AccessLevel and FileStorage come last.
            migrationBuilder.DropTable(
                name: "AccessLevel");

            migrationBuilder.DropTable(
                name: "FileStorage");
        }
    }
}
