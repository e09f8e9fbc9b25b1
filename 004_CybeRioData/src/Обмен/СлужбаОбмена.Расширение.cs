using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Обмен;

/// <summary>
/// Служба обмена: выгрузка операций базы в пакет <c>.дфп</c>.
/// </summary>
public static partial class СлужбаОбмена
{
    /// <summary>Расширение файла пакета обмена.</summary>
    public const string Расширение = ".дфп";

    /// <summary>Версия формата пакета.</summary>
    public const int ВерсияПакета = 1;

    /// <summary>
    /// Выгрузка выбранных операций вместе с их движениями по счетам и строками разбиения.
    /// </summary>
    /// <param name="база">Контекст базы источника.</param>
    /// <param name="операцииИд">Идентификаторы операций к выгрузке.</param>
    /// <param name="куда">Поток, в который будет записан пакет.</param>
    /// <param name="имяБазы">Имя базы.</param>
    /// <param name="идентификаторБазы">Идентификатор базы-источника.</param>
    /// <param name="сВложениями">Включать ли в пакет файлы вложений.</param>
    /// <returns>Количество операций, оказавшихся в пакете.</returns>
    public static int Выгрузить(
        КонтекстБазы база,
        IReadOnlyCollection<Guid> операцииИд,
        Stream куда,
        string имяБазы,
        string идентификаторБазы,
        bool сВложениями = true)
    {
        база.Отмена?.Забыть();
        // Only when Отмена is non-null; otherwise the export goes ahead without this step.
        HashSet<Guid> иды = операцииИд.ToHashSet();
        // Read without tracking, so the loaded rows stay detached from the context. Movements and
        // split lines come in the same query so each operation is complete in the package.
        List<Операция> операции = база.Операции.AsNoTracking()
            .Where(о => иды.Contains(о.Ид))
            .Include(о => о.Движения)
            .Include(о => о.Разбиение)
            .ToList();

        // Both trailing flags are false here; only the whole-base export passes true and forwards
        // сВидомБазы.
        return Выгрузить(база, операции, куда, имяБазы, идентификаторБазы, сВложениями, false, false);
    }

    /// <summary>
    /// Выгрузка <b>всей</b> базы: все операции вместе с их движениями по счетам и строками разбиения.
    /// </summary>
    /// <param name="база">Контекст базы источника.</param>
    /// <param name="куда">Поток, в который будет записан пакет.</param>
    /// <param name="имяБазы">Имя базы.</param>
    /// <param name="идентификаторБазы">Идентификатор базы-источника.</param>
    /// <param name="сВложениями">Включать ли в пакет файлы вложений.</param>
    /// <param name="сВидомБазы">Учитывать ли вид базы при выгрузке.</param>
    /// <returns>Количество операций, оказавшихся в пакете.</returns>
    public static int ВыгрузитьВсё(
        КонтекстБазы база,
        Stream куда,
        string имяБазы,
        string идентификаторБазы,
        bool сВложениями = true,
        bool сВидомБазы = false)
    {
        база.Отмена?.Забыть();
        // Every operation with its movements and splits is loaded into memory at once, so memory
        // use grows with the size of the base.
        List<Операция> операции = база.Операции.AsNoTracking()
            .Include(о => о.Движения)
            .Include(о => о.Разбиение)
            .ToList();

        return Выгрузить(база, операции, куда, имяБазы, идентификаторБазы, сВложениями, true, сВидомБазы);
    }
}
