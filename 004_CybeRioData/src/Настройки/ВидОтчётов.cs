using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Виды отчётов: как отчёт был составлен и собран, а не фильтры. Хранятся
/// в настройках базы по ключам ниже.
/// </summary>
public static class ВидОтчётов
{
    /// <summary>
    /// Saved views are found by these exact strings, including the ones without the "интерфейс."
    /// prefix. Changing a key orphans values already stored.
    /// </summary>
    public const string КлючСравнения = "интерфейс.отчёт.сравнение";
    public const string КлючСортировки = "интерфейс.отчёт.сортировка";
    public const string КлючРазреза = "интерфейс.отчёт.разрез";
    public const string КлючСредних = "интерфейс.отчёт.средние";
    public const string КлючОхватаПотока = "интерфейс.отчёт.поток.охват";
    public const string КлючШагаПотока = "интерфейс.отчёт.поток.шаг";
    public const string КлючШагаОстатков = "интерфейс.отчёт.остатки.шаг";
    public const string КлючОхватаРядом = "интерфейс.отчёт.рядом.охват";
    public const string КлючШагаРядом = "интерфейс.отчёт.рядом.шаг";
    public const string КлючВидаРядом = "интерфейс.отчёт.рядом.вид";
    public const string КлючСтатейРядом = "отчёт.рядом.статьи";
    public const string КлючДиаграммы = "интерфейс.отчёт.диаграмма";
    public const string КлючВеткиПотока = "отчёт.поток.ветка";
    public const string КлючИнфляцииПотока = "интерфейс.отчёт.поток.инфляция";
    public const string КлючСтавкиИнфляцииПотока = "интерфейс.отчёт.поток.ставка";
    public const string КлючОкнаГода = "интерфейс.отчёт.год.окно";
    public const string КлючПоказателяГода = "интерфейс.отчёт.год.показатель";

    public const string КлючСвёрнутыхДальше = "интерфейс.отчёт.дальше.свёрнуто";
    public const string КлючОснованияДальше = "интерфейс.отчёт.дальше.основание";

    /// <summary>Сохранённый вид отчёта у конкретной базы (пусто — по умолчанию).</summary>
    public static string? Прочитать(КонтекстБазы база, string ключ)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;

    /// <summary>
    /// Вид сохраняется сразу, без дополнительного подтверждения от
    /// пользователя. Пустое значение убирает запись, то же значение заново не пишется.
    /// </summary>
    public static void Записать(КонтекстБазы база, string ключ, string значение)
    {
        var s = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        // A null or empty value removes the row. If there is no row, the method returns without
        // saving.
        if (string.IsNullOrEmpty(значение))
        {
            if (s is null) return;
            база.Настройки.Remove(s);
        }
        else if (s is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else if (s.Значение == значение)
            return;
        else
            s.Значение = значение;
        // A single save covers the add, update or remove made above.
        база.SaveChanges();
    }
}
