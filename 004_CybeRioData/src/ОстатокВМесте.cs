namespace CybeRio.Data;

/// <summary>
/// Остаток товара в одном месте — когда товар лежит в нескольких местах.
/// Количество считается в единице товара.
/// </summary>
public sealed record ОстатокВМесте(Guid? МестоИд, string Место, decimal Остаток, string Единица = "шт");

/// <summary>Строка «Товары и остатки».</summary>
/// <param name="ТоварИд">id строки: товар, раздел или непривязанный хвост.</param>
/// <param name="РодительИд">Каталожный родитель строки; отчёт разворачивает иерархию поверх плоского списка.</param>
/// <param name="Архивный">Товар отложен в архив.</param>
/// <param name="Закупки">Потрачено на закупки.</param>
/// <param name="Затраты">Ремонты и доставка по этому товару.</param>
/// <param name="ВТоваре">Сколько денег лежит в товаре сейчас.</param>
/// <param name="Заработано">Чистые деньги: что пришло, минус всё, что на него ушло.</param>
/// <param name="ПоследняяПродажа">Дата последней продажи этого товара, или null — по нему ещё ни разу не продавали.</param>
/// <param name="ПерваяЗакупка">Дата покупки, с которой товар лежит без продаж, или null — не покупался.</param>
/// <param name="ПроданоЗаВосемьНедель">Продано за восемь последних недель; в неделю — делением на восемь. Нужно для числа «нед. хватит» и продаж в неделю.</param>
/// <param name="ЦенаПродажи">Прайсовая цена продажи за единицу, или null — не задана.</param>
/// <param name="ЦенаПоследнейПродажи">Что за единицу платили в последней реальной продаже.</param>
public sealed record СтрокаТовара(
    Guid ТоварИд,
    string Название,
    Guid? РодительИд,
    bool Архивный,
    decimal КупленоШт,
    long Закупки,
    long Затраты,
    decimal ПроданоШт,
    long Продажи,
    decimal СписаноШт,
    decimal ПришлоБезДенегШт,
    decimal ОстатокШт,
    decimal СтоилоЗаШт,
    long ВТоваре,
    long Заработано,
    IReadOnlyList<ОстатокВМесте> ПоМестам,
    long Удержано = 0,
    DateOnly? ПоследняяПродажа = null,
    DateOnly? ПерваяЗакупка = null,
    decimal ПроданоЗаВосемьНедель = 0,
    string Единица = "шт",
    int СтрокиЧужойМеры = 0,
    string ЧужиеМеры = "",
    long? ЦенаПродажи = null,
    long? ЦенаПоследнейПродажи = null)
{
    /// <summary>Сколько стоит остаток по прайсу — null, если цена не задана или ничего не осталось.</summary>
    public long? ПоПрайсу
        => ЦенаПродажи is > 0 and var цена && ОстатокШт > 0
            ? (long)Math.Round(ОстатокШт * цена, MidpointRounding.AwayFromZero)
            : null;

    /// <summary>
    /// A zero or negative price counts as unset, the same test ПоПрайсу uses.
    /// </summary>
    public bool ЕстьЦена => ЦенаПродажи is > 0;

    /// <summary>Маржа по товару — доля, null, если продаж по нему ещё не было.</summary>
    public double? Маржа => Продажи <= 0 ? null : (double)Заработано / Продажи;

    /// <summary>Дней с последней продажи, а без неё — с покупки. null — ничего не лежит или нет ни продажи, ни покупки.</summary>
    public int? ДнейБезПродаж(DateOnly наДату)
    {
        // Zero or negative stock gives no idle days even with a sales history, because nothing is
        // lying unsold.
        if (ОстатокШт <= 0)
            return null;

        // The last sale always wins. The first purchase counts only when the item has never sold,
        // so an old purchase cannot lengthen the idle period after a recent sale.
        var точка = ПоследняяПродажа ?? ПерваяЗакупка;
        // Math.Max clamps to 0 when the reference date lies after наДату, so a future-dated sale
        // never gives a negative count. Otherwise it is a plain day difference: a sale on the 1st
        // checked on the 31st gives 30.
        return точка is not { } дата ? null : Math.Max(0, наДату.DayNumber - дата.DayNumber);
    }

    /// <summary>На сколько недель при текущих продажах хватит того, что лежит сейчас. null — считать нечего.</summary>
    public double? НедельХватит
        => ОстатокШт > 0 && ПроданоЗаВосемьНедель > 0
            ? (double)(ОстатокШт / (ПроданоЗаВосемьНедель / 8))
            : null;

    /// <summary>Продаётся в неделю — столько же по тем же восьми неделям, с которых считается «нед. хватит».</summary>
    public decimal ВНеделю => ПроданоЗаВосемьНедель / 8;
}
