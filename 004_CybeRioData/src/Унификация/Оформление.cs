/*
 * Data shapes for checking and carrying over tree-node appearance (icon, colour, path), reference
 * entries, currencies and view settings. ИтогСверки gathers, per category, the appearance entries
 * found and the names still missing. ВыборПереноса holds one flag per category. ОтчётПереноса
 * counts what was added or skipped and renders that as one Russian sentence.
 */
namespace CybeRio.Data.Унификация;

using System
;
using System.Collections.Generic
;
using System.Linq
;
using System.Text
;
using CybeRio.Core
;

/// <summary>Как оформлять узлы дерева: значок, цвет и подпись.</summary>
public sealed record Оформление(Guid СвойИд, string? Путь, string? Значок, string? Цвет);

/// <summary>Итог сверки оформления: чего хватает, а чего нет — и какие видимые настройки не задавались.</summary>
public sealed class ИтогСверки
{
    /// <summary>
    /// The six appearance lists feed Оформления and ИменаОформления; ИменаОформления reads each
    /// entry's Путь with a null-forgiving operator, so a null path comes through as null.
    /// </summary>
    public List<Оформление> ОформлениеСчетов { get; } = [];
    public List<Оформление> ОформлениеСтатей { get; } = [];
    public List<Оформление> ЦветаПроектов { get; } = [];
    public List<Оформление> ОформлениеУчастников { get; } = [];
    public List<Оформление> ОформлениеМагазинов { get; } = [];
    public List<Оформление> ОформлениеКонтактов { get; } = [];

    /// <summary>
    /// Missing items are kept only as names. Счета, Статьи, Проекты and Валюты stay outside
    /// Справочников and are checked one by one in Пусто.
    /// </summary>
    public List<string> НедостающиеСчета { get; } = [];
    public List<string> НедостающиеСтатьи { get; } = [];
    public List<string> НедостающиеПроекты { get; } = [];
    public List<string> НедостающиеМеры { get; } = [];
    public List<string> НедостающиеМагазины { get; } = [];
    public List<string> НедостающиеКонтакты { get; } = [];
    public List<string> НедостающиеУчастники { get; } = [];
    public List<string> НедостающиеВалюты { get; } = [];

    /// <summary>Сколько настроек вида можно перенести.</summary>
    public int НастроекВида { get; set; }

    public List<string> БезПары { get; } = [];

    /// <summary>Что выбрали не переносить — его и не проверяли.</summary>
    public List<string> НеПеренести { get; } = [];

    /// <summary>
    /// Sums the six appearance lists, e.g. two account entries and one colour give 3.
    /// </summary>
    public int Оформления => ОформлениеСчетов.Count + ОформлениеСтатей.Count + ЦветаПроектов.Count + ОформлениеУчастников.Count + ОформлениеМагазинов.Count + ОформлениеКонтактов.Count;
    /// <summary>
    /// Only measures, shops, contacts and participants count here, matching ИменаСправочников.
    /// </summary>
    public int Справочников => НедостающиеМеры.Count + НедостающиеМагазины.Count + НедостающиеКонтакты.Count + НедостающиеУчастники.Count;

    /// <summary>Имена всех недостающих оформлений.</summary>
    public IEnumerable<string> ИменаОформления => ОформлениеСчетов.Concat(ОформлениеСтатей).Concat(ЦветаПроектов).Concat(ОформлениеУчастников).Concat(ОформлениеМагазинов).Concat(ОформлениеКонтактов).Select(о => о.Путь!);

    /// <summary>Имена всех недостающих мер, магазинов, контактов и участников.</summary>
    public IEnumerable<string> ИменаСправочников => НедостающиеМеры.Concat(НедостающиеМагазины).Concat(НедостающиеКонтакты).Concat(НедостающиеУчастники);

    /// <summary>
    /// True only when every count is zero, НастроекВида included. БезПары and НеПеренести are not
    /// looked at, so a result holding only unpaired or deselected names still reads as empty.
    /// </summary>
    public bool Пусто => Оформления == 0 && НедостающиеСчета.Count == 0 && НедостающиеСтатьи.Count == 0 && НедостающиеПроекты.Count == 0 && Справочников == 0 && НедостающиеВалюты.Count == 0 && НастроекВида == 0;
}

/// <summary>Что переносить; по умолчанию — всё, кроме настроек вида.</summary>
public sealed record ВыборПереноса(bool Оформление = true, bool Счета = true, bool Статьи = true, bool Проекты = true, bool Справочники = true, bool Валюты = true, bool НастройкиВида = false);

/// <summary>Итог переноса: что добавлено и что не перенесено.</summary>
public sealed record ОтчётПереноса(int Оформлено, int СчетовДобавлено, int СтатейДобавлено, int ПроектовДобавлено, int СправочниковДобавлено, int ВалютДобавлено, int НастроекПеренесено, IReadOnlyList<string> Пропущено)
{
    /// <summary>Сколько смыслов добавлено.</summary>
    public int СмысловДобавлено { get; init; }

    /// <summary>Сколько раз смысл назначен статьям и счетам.</summary>
    public int СмысловНазначено { get; init; }

    /// <summary>Сколько счетов принесли лимит, ставку, портфель или проект.</summary>
    public int СвойствСчетов { get; init; }

    /// <summary>
    /// Builds the parts in a fixed order and skips any zero count, e.g. Оформлено 2 and
    /// СтатейДобавлено 5 give "Перенято — значки и цвета: 2, статей: 5."
    /// </summary>
    public string Текстом()
    {
        var итоги = new List<string>();
        // The meanings part appears if either count is positive. The bracket is added only when
        // something was assigned, so 0 added and 3 assigned give "смыслы: 0 (даны статьям и
        // счетам: 3)".
        if (СмысловДобавлено > 0 || СмысловНазначено > 0) итоги.Add($"смыслы: {СмысловДобавлено}" + (СмысловНазначено > 0 ? $" (даны статьям и счетам: {СмысловНазначено})" : string.Empty));
        if (Оформлено > 0) итоги.Add($"значки и цвета: {Оформлено}");
        if (ВалютДобавлено > 0) итоги.Add($"добавлено валют: {ВалютДобавлено}");
        if (СчетовДобавлено > 0) итоги.Add($"счетов: {СчетовДобавлено}" + (СвойствСчетов > 0 ? $" (у {СвойствСчетов} — лимит, ставка, портфель или проект)" : string.Empty));
        if (СтатейДобавлено > 0) итоги.Add($"статей: {СтатейДобавлено}");
        if (ПроектовДобавлено > 0) итоги.Add($"проектов: {ПроектовДобавлено}");
        if (СправочниковДобавлено > 0) итоги.Add($"мер, магазинов, контактов, участников: {СправочниковДобавлено}");
        if (НастроекПеренесено > 0) итоги.Add($"настроек вида: {НастроекПеренесено} (встанут после переоткрытия базы)");
        // With no parts the text reads "Переносить было нечего.", yet the skipped list below is
        // still appended.
        var текст = итоги.Count == 0 ? "Переносить было нечего." : "Перенято — " + string.Join(", ", итоги) + ".";
        // Skipped entries are joined with semicolons and closed with a full stop.
        return Пропущено.Count > 0 ? текст + " Пропущено: " + string.Join("; ", Пропущено) + "." : текст;
    }
}
