namespace CybeRio.Data;

/// <summary>Дело на главном, уже посчитанное — верстка его не трогает.</summary>
public sealed record ДелоИтогов(ВидДелаИтогов Вид, string Что, string Подробно, Guid? СчётИд = null, Guid? ЗаписьИд = null);

/// <summary>Деньги месяца, остаток со вложениями и долгами выделены.</summary>
public sealed record ДеньгиМесяца(
    long Было, long Стало,
    long Доходы, long Расходы, long ВоВложения, long НаДолги)
{
    /// <summary>
    /// Whatever balance change the listed flows don't explain; it can be negative, and is zero only
    /// when they account for everything. Example: Было 1000, Стало 1500, Доходы 2000, Расходы 800,
    /// ВоВложения 300, НаДолги 200 gives 500 − 700 = −200.
    /// </summary>
    public long Прочее => Стало - Было - (Доходы - Расходы - ВоВложения - НаДолги);

    /// <summary>На какие счета пошло вложений за месяц.</summary>
    public IReadOnlyList<ДоляПотока> Вложено { get; init; } = [];

    /// <summary>На какие счета ушло в погашение долгов за месяц.</summary>
    public IReadOnlyList<ДоляПотока> Долгам { get; init; } = [];
}

/// <summary>Куда вложили: счёт и сколько ушло за месяц.</summary>
public sealed record ДоляПотока(string Счёт, long Сумма);

/// <summary>Строка "на что по плану и на что вышло": план из бюджета, факт из операций.</summary>
public sealed record СтрокаЗаПлан(string Название, long План, long Факт);

/// <summary>Крупная трата за месяц.</summary>
public sealed record КрупнаяТрата(Guid ЗаписьИд, DateOnly Дата, string Что, string Пояснение, long Сумма);

/// <summary>Что впереди: дата, что и сколько, если известно.</summary>
public sealed record ВпередиИтогов(DateOnly Дата, string Что, long? Сумма, bool Примерно);
