namespace CybeRio.Data;

/// <summary>Из чего сложился остаток на счёте — по записям и по переводам.</summary>
public sealed record СоставОстатка(
    long НачальныйОстаток, long ПришлоПереводами, long УшлоПереводами,
    long Доходов, long Расходов, long Переоценок, long Остаток, int Записей, int Неподтверждённых,
    DateOnly? Первая, DateOnly? Последняя);

/// <summary>Точка остатка счёта во времени.</summary>
public sealed record ТочкаОстатка(DateOnly Дата, long Остаток);

/// <summary>Что записано на будущие даты: сумма войдёт в остаток в свой день, а не сегодня.</summary>
public sealed record ЗаписаноВперёд(long Сумма, DateOnly Первая, DateOnly Последняя, int Записей)
{
    /// <summary>Подпись о сумме, записанной вперёд, и, если дан показанный остаток, каким он с ней станет.</summary>
    public string Подпись(int знаков, string символ, long? показано = null, bool доступно = false)
    {
        // The plus goes only on positive amounts when asked, and the symbol only when non-empty.
        string Деньгами(long сколько, bool сПлюсом)
            => (сПлюсом && сколько > 0 ? "+" : "") + Core.Деньги.Показать(сколько, знаков, true) + (символ.Length > 0 ? " " + символ : "");

        static string Слово(int н)
        {
            // Last two digits 11–14 always take "записей"; otherwise the last digit decides: 21 →
            // "запись", 112 → "записей", 3 → "записи".
            var с = н % 100;
            if (с is >= 11 and <= 14) return "записей";
            return (с % 10) switch { 1 => "запись", 2 or 3 or 4 => "записи", _ => "записей" };
        }

        // A single date is shown for one record, or when all records share one day.
        var к_одной_дате = Записей == 1 || Первая == Последняя;
        var до = к_одной_дате
            ? $"на {Первая:dd.MM.yyyy}"
            : $"вперёд ({Записей} {Слово(Записей)}, {Первая:dd.MM.yyyy} — {Последняя:dd.MM.yyyy})";
        var сказать = $"Ещё {Деньгами(Сумма, true)} записано {до} — в остаток войдёт в свой день.";
        if (показано is { } было)
        {
            // The projected balance is the shown one plus Сумма, printed without a forced plus.
            var стало = Деньгами(было + Сумма, false);
            var будет = доступно ? "будет доступно" : "на счёте будет";
            сказать += к_одной_дате
                ? (Записей == 1 ? $" С этой записью {будет} {стало}." : $" С этими записями {будет} {стало}.")
                : $" Со всеми этими записями к {Последняя:dd.MM.yyyy} {будет} {стало}.";
        }
        return сказать;
    }
}
