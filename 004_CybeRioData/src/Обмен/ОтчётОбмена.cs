/*
 * Collects the counters and messages of one exchange run and renders them as text for the person.
 * The exchange code fills the properties and the two lists; Текстом then builds the report. It
 * always writes the source line and the added/updated/unchanged line. Each other group appears
 * only when its counters sum above zero. The conflict and skipped lists are capped at 30 lines
 * each.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Обмен;

/// <summary>Что и откуда принесли (отчёт показывается человеку сразу).</summary>
public sealed class ОтчётОбмена
{
    public string Откуда { get; set; } = string.Empty;
    public string ИмяБазы { get; set; } = string.Empty;
    public int Добавлено { get; set; }
    public int Обновлено { get; set; }
    public int БезИзменений { get; set; }
    /// <summary>Запись пришла ссылкой на пункт справочника, которого здесь ещё нет (новый счёт или магазин) -- его завели сами.</summary>
    public int СправочниковЗаведено { get; set; }
    public int Вложений { get; set; }
    public int ВложенийНеВоскрешено { get; set; }
    public int Удалено { get; set; }
    public int ПравилЗаведено { get; set; }
    public int СценариевЗаведено { get; set; }
    public int ПравилУдалено { get; set; }
    public int ДвойниковУбрано { get; set; }
    public int УдалённыхНеВоскрешено { get; set; }
    public int СправочниковУдалено { get; set; }
    public int СчётчиковЗаведено { get; set; }
    public int ПоказанийПринято { get; set; }
    public int МашинЗаведено { get; set; }
    public int ПробегаПринято { get; set; }
    public int СроковЗаведено { get; set; }
    public int ПитомцевЗаведено { get; set; }
    public int ВесаПринято { get; set; }
    public int ЛюдейЗаведено { get; set; }
    public int ЗанятийСемьиПринято { get; set; }
    public int ПосещенийПринято { get; set; }
    public int ЛекарствПринято { get; set; }
    public int КассПринято { get; set; }
    public int СборовПринято { get; set; }
    public int ВзносовПринято { get; set; }
    /// <summary>Статьи и счета, слитые там в другие, здесь перенесены так же, как там.</summary>
    public int Объединено { get; set; }
    /// <summary>
    /// Both lists are get-only and filled by adding strings; each string is printed as is, so it
    /// must carry its own explanation of what was decided.
    /// </summary>
    public List<string> Конфликты { get; } = new();
    public List<string> Пропущено { get; } = new();

    public string Текстом()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("Откуда: " + Откуда);
        // This summary line is written even when all three counts are zero.
        sb.AppendLine($"Записей добавлено {Добавлено}, обновлено {Обновлено}, без изменений {БезИзменений}.");
        if (СправочниковЗаведено > 0) sb.AppendLine($"Заведено справочников (счета, статьи, проекты, места, люди), которых у нас не было: {СправочниковЗаведено}.");
        if (Вложений > 0) sb.AppendLine($"Вложений принято: {Вложений}.");
        if (ВложенийНеВоскрешено > 0) sb.AppendLine($"Вложения, убранные здесь, заново не приняты: {ВложенийНеВоскрешено}.");
        if (Удалено > 0) sb.AppendLine($"Удалено записей, которые удалили там: {Удалено}.");
        // A grouped line appears when any counter in its group is non-zero and then shows every
        // counter, zeros included; for example, 2 rules and 0 scenarios prints "правил календаря:
        // 2, сценариев: 0".
        if (ПравилЗаведено + СценариевЗаведено > 0) sb.AppendLine($"Заведено правил календаря: {ПравилЗаведено}, сценариев: {СценариевЗаведено}.");
        // ПравилУдалено is a single number covering both deleted rules and deleted scenarios.
        if (ПравилУдалено > 0) sb.AppendLine($"Удалено правил и сценариев, которые удалили там: {ПравилУдалено}.");
        if (ДвойниковУбрано > 0) sb.AppendLine($"Убрано задвоенных запланированных записей: {ДвойниковУбрано}.");
        if (СправочниковУдалено > 0) sb.AppendLine($"Удалено проектов, магазинов, контактов и участников, которые удалили там: {СправочниковУдалено}.");
        if (УдалённыхНеВоскрешено > 0) sb.AppendLine($"Удалённые здесь счета, статьи, проекты и справочники из пакета заново не заведены: {УдалённыхНеВоскрешено}.");
        if (Объединено > 0) sb.AppendLine($"Объединено статей и счетов так же, как там: {Объединено}.");
        if (СчётчиковЗаведено + ПоказанийПринято > 0) sb.AppendLine($"Счётчиков заведено: {СчётчиковЗаведено}, показаний принято: {ПоказанийПринято}.");
        if (МашинЗаведено + ПробегаПринято + СроковЗаведено > 0) sb.AppendLine($"Машин заведено: {МашинЗаведено}, записей пробега принято: {ПробегаПринято}, сроков заведено: {СроковЗаведено}.");
        if (ПитомцевЗаведено + ВесаПринято > 0) sb.AppendLine($"Питомцев заведено: {ПитомцевЗаведено}, записей веса принято: {ВесаПринято}.");
        if (ЛюдейЗаведено + ЗанятийСемьиПринято + ПосещенийПринято + ЛекарствПринято > 0) sb.AppendLine($"«Семья»: людей заведено {ЛюдейЗаведено}, занятий принято {ЗанятийСемьиПринято}, отметок «был / пропустил» — {ПосещенийПринято}, лекарств — {ЛекарствПринято}.");
        if (КассПринято + СборовПринято + ВзносовПринято > 0) sb.AppendLine($"Общая касса: касс принято {КассПринято}, сборов — {СборовПринято}, отметок «сдал» — {ВзносовПринято}.");
        if (Конфликты.Count > 0)
        {
            sb.AppendLine($"Конфликты ({Конфликты.Count}) — запись трогали с обеих сторон; что решено, написано в каждой строке:");
            // Only the first 30 conflicts are listed; with 45 conflicts the tail line reads "… и
            // ещё 15".
            foreach (var к in Конфликты.Take(30)) sb.AppendLine("  · " + к);
            if (Конфликты.Count > 30) sb.AppendLine($"  · … и ещё {Конфликты.Count - 30}");
        }
        // Skipped entries are also cut at 30, but no "and more" line follows, so the full count
        // appears only in the header.
        if (Пропущено.Count > 0)
        {
            sb.AppendLine($"Пропущено ({Пропущено.Count}):");
            foreach (var п in Пропущено.Take(30)) sb.AppendLine("  · " + п);
        }
        return sb.ToString();
    }
}
