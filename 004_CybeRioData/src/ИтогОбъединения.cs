namespace CybeRio.Data;
/// <summary>Итог слияния записей.</summary>
/// <param name="Итог">Итог слияния записей одного вида.</param>
/// <param name="Переехало">Сколько операций перенесли из ненужного вида.</param>
public sealed record ИтогОбъединения(ИтогЗаписи Итог, int Переехало)
{
    /// <summary>Итог слияния записей прошёл успешно.</summary>
    public bool Удалось => Итог.Удалось;

    /// <summary>Сколько правил календаря перевелось на нужный вид.</summary>
    public int Правил { get; init; }

    /// <summary>Сколько сценариев перевелось на нужный вид.</summary>
    public int Сценариев { get; init; }

    /// <summary>Человеческий рассказ: сколько операций перенесли, а если перевелись также
    /// правила календаря и (или) сценарии — и их.</summary>
    public string Рассказ
    {
        get
        {
            // Plural form follows the last two digits: 22 gives (2, 22), so "операции"; 112 gives
            // (2, 12) and 11 gives (1, 11), so both fall through to "операций".
            var словоОперации = Переехало switch
            {
                0 => "Операций переносить не пришлось.",
                1 => "Перенесена 1 операция.",
                _ => (Переехало % 10, Переехало % 100) switch
                {
                    (1, not 11) => $"Перенесена {Переехало} операция.",                             // 21 операция, 101 операция
                    (>= 2 and <= 4, < 12 or > 14) => $"Перенесено {Переехало} операции.",         // 2–4, 22–24 операции
                    _ => $"Перенесено {Переехало} операций.",                                          // 5–20, 125 операций
                },
            };
            // A zero count becomes null and OfType<string> drops it, so the list names only the
            // kinds that actually moved.
            var также = Правил + Сценариев != 0
                ? " Также переведены: " + string.Join(", ", new[]
                {
                    Правил > 0 ? ЧтоОбъединится.Число(Правил, "правило календаря", "правила календаря", "правил календаря") : null,
                    Сценариев > 0 ? ЧтоОбъединится.Число(Сценариев, "сценарий", "сценария", "сценариев") : null,
                }.OfType<string>()) + "."
                : string.Empty;
            // The tail starts with a space, so the two sentences join cleanly, and it is empty
            // when nothing else moved.
            return словоОперации + также;
        }
    }
}
