/*
 * Gives the partial migration class an explicit public constructor that takes no arguments and
 * does nothing.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CybeRio.Data;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class НапоминаниеОПлатеже : Migration
    {
        /// <summary>
        /// EF Core builds migration instances through a public parameterless constructor, so this
        /// one must stay.
        /// </summary>
        public НапоминаниеОПлатеже()
        {
        }
    }
}
