/*
 * Builds a purchase summary for a date range. It loads operations that have a receipt fingerprint
 * or a split line with a quantity, and turns their split lines into positions. Positions are
 * grouped into products by normalized name, then totaled. The currency display comes from the base
 * unit, falling back to "₽".
 */
using CybeRio.Core;
using CybeRio.Data.ИмпортЧеков;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed class СлужбаПокупок(КонтекстБазы база)
{
    /// <summary>
    /// Сводка чеков за отрезок: чек — запись с отпечатком чека, позиция — строка её разбиения;
    /// запись без отпечатка даёт позициями строки, где указано количество.
    /// Позиции одного названия (без справочного хвоста «· 2 × 45,00», регистр и пробелы не важны)
    /// сводятся в один товар; количество — в тысячных, как его пишет загрузка чеков.
    /// </summary>
    public СводкаПокупок Посчитать(DateOnly с, DateOnly по)
    {
        var базовая = база.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
        var чеки = база.Операции.AsNoTracking()
            .Where(о => (о.ОтпечатокЧека != null || о.Разбиение.Any(р => р.Количество > 0)) && о.Дата >= с && о.Дата <= по)
            .Include(о => о.Разбиение).ThenInclude(р => р.ЕдиницаИзмерения)
            .Include(о => о.Движения).Include(о => о.Магазин)
            .OrderBy(о => о.Дата).ThenBy(о => о.ПорядокВДне).ToList();
        var позиции = чеки.SelectMany(о => о.Разбиение.Where(р => о.ОтпечатокЧека != null || р.Количество > 0).OrderBy(р => р.Порядок).Select(р =>
        {
            // The stored integer is divided by 10 raised to the unit's decimal places, or by 1000
            // with no unit, so 1500 gives 1.5; a zero or missing quantity gives null.
            decimal? количество = р.Количество is > 0 and { } к
                ? к / (decimal)Math.Pow(10, р.ЕдиницаИзмерения?.ЗнаковПослеЗапятой ?? 3) : null;
            var название = СлужбаИмпортаЧеков.БезСправочногоХвоста(р.Примечание ?? string.Empty).Trim();
            // Unit price is the absolute amount divided by the quantity, then rounded; without a
            // quantity it is the whole amount.
            return (Название: название, Вхождение: new ВхождениеТовара(о.Ид, о.Движения.FirstOrDefault()?.СчётИд ?? Guid.Empty,
                о.Дата, о.Магазин?.Название ?? о.Примечание ?? string.Empty, Math.Abs(р.Сумма), количество,
                р.ЕдиницаИзмерения?.Обозначение ?? string.Empty,
                количество is { } кол ? (Копейки?)(long)Math.Round(Math.Abs(р.Сумма) / кол) : Math.Abs(р.Сумма)));
        })).Where(п => п.Название.Length > 0).ToList();
        // The key is uppercased and each run of whitespace becomes one space, so "Milk  1l" and
        // "milk 1l" merge; the group's first name is shown.
        var товары = позиции
            .GroupBy(п => System.Text.RegularExpressions.Regex.Replace(п.Название.ToUpperInvariant(), @"\s+", " "))
            .Select(г =>
            {
                var вхождения = г.Select(п => п.Вхождение).ToList();
                // Receipts are distinct operations. Total quantity is set only when every entry
                // has one, and the unit only when all entries agree. First and last prices follow
                // date order.
                return new ТоварПокупок(г.First().Название, вхождения.Select(в => в.ОперацияИд).Distinct().Count(),
                    вхождения.Sum(в => (long)в.Сумма),
                    вхождения.All(в => в.Количество is not null) ? вхождения.Sum(в => в.Количество) : null,
                    вхождения.Select(в => в.Мера).Distinct().Count() == 1 ? вхождения[0].Мера : string.Empty,
                    вхождения[0].ЦенаЗаЕдиницу, вхождения[^1].ЦенаЗаЕдиницу, вхождения);
            }).ToList();
        long всего = позиции.Sum(п => (long)п.Вхождение.Сумма);
        // The average per receipt uses integer division and is zero when there are no receipts.
        return new СводкаПокупок(чеки.Count, позиции.Count, чеки.Count == 0 ? 0 : всего / чеки.Count, всего, товары,
            базовая?.ЗнаковПослеЗапятой ?? 2, базовая is null ? "₽" : базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код);
    }
}
