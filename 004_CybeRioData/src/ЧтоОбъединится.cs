namespace CybeRio.Data;

/// <summary>
/// Что случится, если два справочника объединить: счёт того, что переедет и что уйдёт,
/// и вопрос, который человек видит до того, как нажмёт «да».
/// </summary>
public sealed class ЧтоОбъединится(string? отказ, string откуда, string куда)
{
    /// <summary>Почему объединить нельзя; null — можно.</summary>
    public string? Отказ { get; } = отказ;

    /// <summary>Чьё убирают</summary>
    public string Откуда { get; } = откуда;

    /// <summary>Чьё остаётся</summary>
    public string Куда { get; } = куда;

    /// <summary>
    /// Merging is allowed exactly when no refusal reason was given; any non-null text, even empty,
    /// blocks it.
    /// </summary>
    public bool Можно => Отказ is null;
    public int Записей { get; init; }
    public int Правил { get; init; }
    public int Сценариев { get; init; }

    /// <summary>Строчек бюджета.</summary>
    public int СтрокБюджета { get; init; }

    public int Сложится { get; init; }

    /// <summary>Вложенных — сколько статей «откуда» внутри.</summary>
    public int Вложенных { get; init; }

    public int Переводов { get; init; }
    public int ПереводовСРазницей { get; init; }
    public int ПравилПереводов { get; init; }
    public int Сверок { get; init; }

    /// <summary>Человеческие слова про то, что переезжает на «куда».</summary>
    public List<string> Переедет { get; } = [];

    /// <summary>Человеческие слова про то, что уйдёт вместе с «откуда».</summary>
    public List<string> Уйдёт { get; } = [];

    /// <summary>
    /// Что было у «откуда», но не будет у «куда»: у «куда» остаётся своё.
    /// Пустой список — видимой пометки не будет.
    /// </summary>
    public List<string> Пропадёт { get; } = [];

    /// <summary>
    /// Что уходит само за собой, без пометки. Пустой список — видимой пометки не будет.
    /// </summary>
    public List<string> Заметки { get; } = [];

    /// <summary>Вопрос о слиянии: справочник куда, что переедет, что уйдёт, что пропадёт.</summary>
    public string Вопрос
    {
        get
        {
            // The lists are read on every access, so items added after building the preview still
            // appear in the question.
            var s = new System.Text.StringBuilder($"Объединить «{Откуда}» с «{Куда}»?");
            // The "nothing to move" line appears only when nothing moves and nothing goes, so an
            // entry that only loses things never claims it has no records.
            if (Переедет.Count > 0)
            {
                s.Append($" На «{Куда}» переедут: {string.Join(", ", Переедет)}.");
            }
            else if (Уйдёт.Count == 0)
            {
                s.Append($" Записей у «{Откуда}» нет — переезжать нечему.");
            }

            if (Уйдёт.Count > 0)
            {
                // Each item in Уйдёт is expected to be a whole sentence, so they are joined by a
                // space, not by commas.
                s.Append(' ' + string.Join(" ", Уйдёт));
            }

            if (Пропадёт.Count > 0)
            {
                s.Append($" У «{Откуда}» было то, чего у «{Куда}» не будет: {string.Join(", ", Пропадёт)} — у «{Куда}» остаётся своё.");
            }

            if (Заметки.Count > 0)
            {
                s.Append(' ' + string.Join(" ", Заметки));
            }

            // This closing sentence is always appended, whatever the lists hold, so the question
            // always ends with the irreversibility warning.
            s.Append($" «{Откуда}» исчезнет. Это необратимо — перед объединением снимается копия базы.");
            return s.ToString();
        }
    }

    /// <summary>«1 приложение / 3 приложения / 5 приложений».</summary>
    internal static string Число(int n, string один, string два, string пять) => $"{n} {Повторения.Расписание.Склонить(n, один, два, пять)}";

    /// <summary>«уйдёт / уйдут».</summary>
    internal static string Глагол(int n, string один, string много) => Повторения.Расписание.Склонить(n, один, много, много);
}
