using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>
/// <para type="summary">Во что обойдётся снять сверку.</para>
/// </summary>
/// <param name="СверкаИд">
/// <para type="element">Ид сверки.</para>
/// </param>
/// <param name="Дата">
/// <para type="element">Дата сверки.</para>
/// </param>
/// <param name="Остаток">
/// <para type="element">Копейки банка — для вопроса: «в банке было 150 000,00 ₽».</para>
/// </param>
/// <param name="Поправка">
/// <para type="element">Запись-поправка, или пусто, если её нет.</para>
/// </param>
/// <param name="Знаков">
/// <para type="element">Знаков после запятой в валюте счёта.</para>
/// </param>
/// <param name="Символ">
/// <para type="element">Видимый знак валюты счёта.</para>
/// </param>
public sealed record ЧтоУйдётСоСверкой(Guid СверкаИд, DateOnly Дата, long Остаток, ПоправкаСверки? Поправка, int Знаков, string Символ)
{
    /// <summary>
    /// <para type="summary">Есть ли запись-поправка.</para>
    /// </summary>
    public bool ЕстьПоправка => Поправка != null;

    /// <summary>
    /// <para type="summary">Вопрос человеку перед снятием сверки.</para>
    /// </summary>
    public string Вопрос =>
        $"Убрать сверку от {Дата:dd.MM.yyyy} (в банке было {Деньги.Показать(Остаток, Знаков, true)} {Символ})? Записи по счёту не меняются.";

    /// <summary>
    /// <para type="summary">Подпись к поправке рядом с настройкой «Убрать и запись-поправку».</para>
    /// </summary>
    public string ПодписьПоправки =>
        Поправка is { } p
            ? $"Убрать и запись-поправку на {(p.Сумма > 0 ? "+" : string.Empty)}{Деньги.Показать(p.Сумма, Знаков, true)} {Символ}"
            : string.Empty;
}
