using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Строка на полоске кружка: название, кто, оплата, итог, тон срока, цена и дни.</summary>
public sealed record СтрокаЗанятияСемьи(Guid Ид, string Название, string Кто, string Оплата, string Итог, ТонСрока Тон, string Цена, bool Закрыто, string Был = "Был", string Пропуск = "Пропустил")
{
    /// <summary>Сегодня оплачивать.</summary>
    public bool Пора => Тон == ТонСрока.Пора;

    /// <summary>Скоро на оплату.</summary>
    public bool Скоро => Тон == ТонСрока.Скоро;

    /// <summary>Указано ли, кто ходит.</summary>
    public bool ЕстьКто => Кто.Length > 0;

    /// <summary>Есть ли подпись с итогом.</summary>
    public bool ЕстьИтог => Итог.Length > 0;

    /// <summary>Есть ли у занятия цена.</summary>
    public bool ЕстьЦена => Цена.Length > 0;

    /// <summary>Занятие ещё не закрыто — идёт.</summary>
    public bool Идёт => !Закрыто;

    /// <summary>Подпись «когда».</summary>
    public string Когда { get; init; } = string.Empty;

    /// <summary>Есть ли подпись «когда».</summary>
    public bool ЕстьКогда => Когда.Length > 0;

    /// <summary>У занятия есть расписание — его дни можно отмечать по отдельности: был или пропустил.</summary>
    public bool ЕстьРасписание { get; init; }

    /// <summary>Можно сделать перерыв: пропустить разом.</summary>
    public bool МожноПерерыв { get; init; }

    /// <summary>Дни на полоске: что было, что пропустил, что ждет.</summary>
    public IReadOnlyList<ДеньНаПолоске> Дни { get; init; } = Array.Empty<ДеньНаПолоске>();

    /// <summary>Есть ли дни на полоске.</summary>
    public bool ЕстьДни => Дни.Count > 0;
}

/// <summary>День на полоске кружка: дата, подпись, подсказка и состояние дня.</summary>
public sealed record ДеньНаПолоске(
    Guid ЗанятиеИд,
    DateOnly Дата,
    string Подпись,
    string Подсказка,
    ДеньЗанятия Что,
    bool ВПлане = true)
{
    /// <summary>Слово для состояния «был».</summary>
    public string СловоБыл { get; init; } = "Был";

    /// <summary>Слово для состояния «пропустил».</summary>
    public string СловоПропуск { get; init; } = "Пропустил";

    /// <summary>День закрыт — было или пропустил.</summary>
    public bool Отмечен => Что is ДеньЗанятия.Был or ДеньЗанятия.Пропуск;

    /// <summary>На этот день был.</summary>
    public bool Был => Что == ДеньЗанятия.Был;

    /// <summary>На этот день был пропуск.</summary>
    public bool Пропуск => Что == ДеньЗанятия.Пропуск;

    /// <summary>На этот день идёт занятие само, без учёта.</summary>
    public bool Сам => Что == ДеньЗанятия.Сам;

    /// <summary>Еще не наступивший день.</summary>
    public bool Впереди => Что == ДеньЗанятия.Впереди;

    /// <summary>День уже прошёл.</summary>
    public bool Прошёл => !Впереди;
}
