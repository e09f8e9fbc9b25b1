using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace CybeRio.Data.Migrations;

[Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(CybeRio.Data.КонтекстБазы))]
[Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20261025144907_ПитомцыЗанятия")]
public partial class ПитомцыЗанятия : Migration
{
}
