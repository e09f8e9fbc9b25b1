using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations;

/// <inheritdoc />
[DbContext(typeof(КонтекстБазы))]
[Migration("20260819174926_Повторения")]
public partial class Повторения : Migration
{
}
