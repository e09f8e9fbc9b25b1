using CybeRio.Data.Кредиты;

namespace CybeRio.Data;

/// <summary>
/// Итог пересчёта графика: что было, что стало, сколько ушло процентов.
/// </summary>
/// <param name="Отказ">Непусто — пересчитать нельзя: остальные поля нулевые.</param>
public sealed record ПересчётКредита(string Название, DateOnly Дата,
    long ДолгНаДату, long ДолгПосле,
    int ПлатежейБыло, int ПлатежейСтало,
    long ПлатёжБыл, long ПлатёжСтал,
    long ПроцентовБыло, long ПроцентовСтало,
    decimal СтавкаБыла, decimal СтавкаСтала,
    ГрафикКредита Новый, int Знаков, string Символ, string? Отказ = null)
{
    /// <summary>Сколько процентов сэкономлено: было минус стало.</summary>
    public long Экономия => ПроцентовБыло - ПроцентовСтало;

    /// <summary>Долг по одним записям, без поправки строкой графика.</summary>
    public long ДолгПоЗаписям { get; init; }

    /// <summary>Разница между долгом из графика и долгом из записей. Не ноль — не сходится график.</summary>
    public long Поправка => ДолгНаДату - ДолгПоЗаписям;

    /// <summary>Непусто — предупреждение под таблицей.</summary>
    public string? Предупреждение { get; init; }

    /// <summary>Что банк успел начислить раньше даты пересчёта.</summary>
    public long ПроцентыРаньше { get; init; }

    /// <summary>Сколько долга банк успел снять с того же рубежа.</summary>
    public long ТелоРаньше { get; init; }

    /// <summary>Кредит закрыт на дату пересчёта — досрочных уже нет.</summary>
    public DateOnly? Закрыт { get; init; }

    /// <summary>Первая строка нового графика; пусто, когда графика или строк нет.</summary>
    public СтрокаГрафика? Следующий
        => Новый is { Строки.Count: > 0 } ? Новый.Строки[0] : null;

    /// <summary>Сколько платежа не уместилось в график.</summary>
    public long НеУместилось { get; init; }

    /// <summary>С какой даты считались проценты в «было» (пусто, когда не считались).</summary>
    public DateOnly? ПроцентыС { get; init; }

    /// <summary>Операция этого кредита за этот день уже была.</summary>
    public bool УжеДосрочноВЭтотДень { get; init; }

    /// <summary>Досрочная операция этого пересчёта в ленте.</summary>
    public Guid? ВЛенте { get; init; }

    /// <summary>
    /// Builds the refusal result: the reason goes into Отказ, and every amount, count and rate is
    /// zero, so Экономия and Поправка also come out as zero. Новый is null here even though its
    /// type is not nullable. Следующий still returns null rather than throwing, because its pattern
    /// check fails on a null schedule. Other code that reads Новый directly should check Отказ
    /// first. Знаков is set to 2, and the init-only properties keep their defaults unless a `with`
    /// expression sets them.
    /// </summary>
    public static ПересчётКредита Нельзя(string отказ) =>
        new(string.Empty, default, 0, 0, 0, 0, 0, 0, 0, 0, 0m, 0m,
            (ГрафикКредита)null!, 2, string.Empty, отказ);
}
