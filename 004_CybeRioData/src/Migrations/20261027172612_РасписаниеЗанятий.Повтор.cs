namespace CybeRio.Data.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(КонтекстБазы))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20261027172612_РасписаниеЗанятий")]
    public partial class РасписаниеЗанятий : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
