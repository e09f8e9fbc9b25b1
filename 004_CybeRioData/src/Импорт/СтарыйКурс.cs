using System;

namespace CybeRio.Data.Импорт {

    /// <summary>
    /// Курс валюты в старом формате.
    /// </summary>
    public sealed record СтарыйКурс(
        long ЕдиницаИд,
        double Курс,
        DateOnly? Дата);

    /// <summary>
    /// Счёт в старом формате.
    /// </summary>
    public sealed record СтарыйСчёт(
        long Ид,
        string Название,
        long? РодительИд,
        bool Папка,
        long ЕдиницаИд,
        double НачальныйОстаток,
        long ЕдиницаОстаткаИд,
        long Порядок,
        bool Скрыт);

    /// <summary>
    /// Статья в старом формате.
    /// </summary>
    public sealed record СтараяСтатья(
        long Ид,
        string Название,
        long? РодительИд,
        bool Папка,
        bool Доходная,
        long КодСлужебной,
        long ЗнакСлужебной,
        bool Скрыта,
        double СуммаПоУмолчанию,
        long? ПроектПоУмолчанию);

    /// <summary>
    /// Клиент в старом формате.
    /// </summary>
    public sealed record СтарыйКлиент(
        long Ид,
        string Название,
        long? РодительИд,
        bool Папка,
        long Порядок,
        string? Телефон,
        string? Адрес,
        string? Почта,
        string? Примечание);
}
