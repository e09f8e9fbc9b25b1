using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace CybeRio.Data.Migrations
{
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261116052856_РевизияСмысла")]
    public partial class РевизияСмысла : Migration
    {
    }
}
