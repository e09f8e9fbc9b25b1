using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Migrations;

partial class КонтекстБазыModelSnapshot
{
    /// <summary>Строит модель снимка в построителе контекста (<see cref="КонтекстБазы"/>).</summary>
    internal void Построить(ModelBuilder модель) => BuildModel(модель);
}
