namespace CybeRio.Data.Migrations;

using Microsoft.EntityFrameworkCore.Migrations;

public partial class Семья : Migration
{
}
