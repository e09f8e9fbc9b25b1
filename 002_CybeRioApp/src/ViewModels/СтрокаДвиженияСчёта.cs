using Avalonia;
using Avalonia.Media;

namespace CybeRio.App.ViewModels;

/// Строка таблицы движения счёта: листовой счёт или группа
/// счетов. Уровень — отступ в дереве счетов, «Итог» — итоговая
/// строка, «Подробно» — расшифровка рядом с суммами.
///
/// «ГруппаИд» — группа счетов в таблице, «Счетов» — сколько
/// счетов она объединяет.
public sealed record СтрокаДвиженияСчёта(Guid? СчётИд,
    string Название, int Уровень, bool Группа, bool Итог,
    string НаНачало, string Пришло, string Ушло, string НаКонец,
    string Подробно, bool Минус, bool Тихий)
{
    public int Счетов { get; init; }

    public Guid? ГруппаИд { get; init; }

    /// <summary>
    /// Indent grows by 18 units per tree level, on the left only: level 2 gives 36.
    /// </summary>
    public Thickness Отступ => new(Уровень * 18, 0, 0, 0);

    /// <summary>
    /// Details show only for non-empty text, so Подробно must not be null.
    /// </summary>
    public bool ЕстьПодробно => Подробно.Length > 0;

    /// Фон строки. null — подкраски нет.
    public IBrush? ЗаливкаСтроки { get; init; }

    public bool ЕстьПодкраска => ЗаливкаСтроки is not null;
}
