#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class Примерка : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
