#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations;

public partial class Питомцы : Migration
{
}
