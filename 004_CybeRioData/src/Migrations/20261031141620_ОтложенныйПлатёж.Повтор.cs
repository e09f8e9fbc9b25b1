using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace CybeRio.Data.Migrations;

/// <inheritdoc />
public partial class ОтложенныйПлатёж : Migration
{
}
