/*
 * Computes progress and forecasts for savings goals tied to an account, and keeps each goal's
 * picture as a Base64 string in its own settings row. Reading and writing goal lists go to
 * ЦелиБазы. Посчитать combines balances from СлужбаОстатков with rates from СлужбаКурсов and
 * returns an ИтогЦели with display strings, the collected share and two flags. The picture helpers
 * call SaveChanges themselves, so each write is committed at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Считает по каждой цели: прогресс, взнос к сроку, а без срока — прогноз по среднемесячному темпу (последние полгода остатка копилки). Копилка в чужой валюте переводится в основную по курсу на сегодня; без курса прогресс не считается.</summary>
public static class ЦелиНакоплений
{
    public const string Ключ = "главная.цели";

    /// <summary>Картинка цели лежит в настройке своей строкой — по одной на цель, а не общим списком: так один файл не раздувает чтение всех остальных, и цели без картинки ничего не тянут.</summary>
    public const string КлючКартинки = "главная.цель.картинка.";

    public const int НаибольшаяКартинка = 2 * 1024 * 1024;

    public static byte[]? Картинка(КонтекстБазы база, Guid ид)
    {
        // Read without tracking because the row is only displayed; malformed Base64 yields null,
        // so a damaged setting looks like no picture.
        var строка = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючКартинки + ид)?.Значение;
        if (string.IsNullOrEmpty(строка))
            return null;
        try { return Convert.FromBase64String(строка); }
        catch { return null; }
    }

    /// <summary>Пустой массив удаляет строку.</summary>
    public static void ЗаписатьКартинку(КонтекстБазы база, Guid ид, byte[]? байты)
    {
        string ключ = КлючКартинки + ид;
        // Tracked query, so the later Remove or the change to Значение is picked up by
        // SaveChanges.
        var строка = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (байты is not { Length: > 0 })
        {
            // Null and empty arrays both delete; deleting a row that does not exist returns
            // without saving.
            if (строка is null) return;
            база.Настройки.Remove(строка);
        }
        else if (строка is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = Convert.ToBase64String(байты) });
        else
            строка.Значение = Convert.ToBase64String(байты);
        база.SaveChanges();
    }

    public static List<ОписаниеЦели> Прочитать(КонтекстБазы база) => ЦелиБазы.Прочитать(база);

    public static void Записать(КонтекстБазы база, List<ОписаниеЦели> цели) => ЦелиБазы.Записать(база, цели);

    public static ИтогЦели Посчитать(КонтекстБазы база, ОписаниеЦели цель, DateOnly сегодня, int знаков)
    {
        var служба = new СлужбаОстатков(база);
        var курсы = new СлужбаКурсов(база);
        var единицаСчёта = база.Счета.AsNoTracking().Where(с => с.Ид == цель.СчётИд).Select(с => с.ЕдиницаИд).FirstOrDefault();
        // If the account is missing, has no unit, or no base currency is configured, the account
        // is treated as already in the base currency.
        bool валютная = единицаСчёта is { } я && курсы.Базовая is { } базовая && я != базовая.Ид;

        // Identity for base-currency accounts; otherwise today's rate rounded away from zero, or
        // null when ВБазовой finds no rate.
        long? Основная(long сумма)
        {
            if (!валютная)
                return сумма;
            return курсы.ВБазовой(сумма, единицаСчёта, сегодня) is { } вБазовой
                ? (long)Math.Round(вБазовой, MidpointRounding.AwayFromZero)
                : null;
        }

        long? собрано = Основная(служба.НаДату(цель.СчётИд, сегодня));
        // Without a rate the raw balance is shown in the account's own unit and decimals, the
        // share is 0 and the forecast is flagged as alarming.
        if (собрано is null)
        {
            var единица = курсы.Единица(единицаСчёта);
            string код = единица?.Код ?? "валюты копилки";
            return new ИтогЦели(
                Прогресс: $"{Деньги.Показать(Math.Max(0, служба.НаДату(цель.СчётИд, сегодня)), единица?.ЗнаковПослеЗапятой ?? знаков)} {код} из {Деньги.Показать(цель.Сумма, знаков)} — курса {код} нет",
                Доля: 0,
                Прогноз: $"Копилка в {код}, а цель — в основной валюте: внесите курс {код} в справочнике «Валюты и единицы», и прогресс посчитается.",
                Достигнута: false, ПрогнозТревожный: true);
        }
        long собраннаяСумма = Math.Max(0, собрано.Value);
        // Negative balances count as zero, and a goal sum of zero or less gives share 0 and can
        // never be reached. Example: 30 000 of 120 000 gives 0.25, shown as 25%.
        double доля = цель.Сумма <= 0 ? 0 : Math.Clamp((double)собраннаяСумма / цель.Сумма, 0, 1);

        // Replace drops a space before the percent sign where the current culture's P0 format
        // inserts one.
        var прогресс = $"{Деньги.Показать(собраннаяСумма, знаков)} из {Деньги.Показать(цель.Сумма, знаков)} — {доля:P0}".Replace(" %", "%");
        if (собраннаяСумма >= цель.Сумма && цель.Сумма > 0)
            return new ИтогЦели(прогресс, 1, "Цель достигнута — можно тратить!", Достигнута: true, ПрогнозТревожный: false);

        long осталось = цель.Сумма - собраннаяСумма;
        // Seven balances: entries 0–5 are month-end balances from six months back to the end of
        // last month, and entry 6 is today's.
        var месяцы = Enumerable.Range(0, 7).Select(н => new { Остаток = служба.НаДату(цель.СчётИд, н == 6 ? сегодня : new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(н - 5).AddDays(-1)) }).ToList();                     // текущий + 6 назад
        // Pace is the growth from the oldest entry to today divided by 6, with integer division,
        // converted at today's rate; a balance rising from 10 000 to 40 000 gives 5 000 a month,
        // and a failed conversion counts as 0.
        long заМесяц = месяцы.Count < 2 ? 0 : (Основная(месяцы[^1].Остаток - месяцы[0].Остаток) ?? 0) / Math.Max(1, месяцы.Count - 1);

        string прогноз;
        bool тревожный = false;
        if (цель.Срок is { } срок && срок > сегодня)
        {
            // Only a deadline after today uses КСроку; the forecast is alarming when the current
            // pace, including zero or negative, is below the required monthly amount. A past
            // deadline falls through to the pace forecast.
            long нужно = ЦелиБазы.КСроку(осталось, срок, сегодня).НаМесяц;
            прогноз = $"Чтобы успеть к {Месяц(срок)}, откладывайте по {Деньги.Показать(нужно, знаков)} в месяц"
                      + (заМесяц > 0 ? $" — сейчас выходит {Деньги.Показать(заМесяц, знаков)}." : ".");
            тревожный = заМесяц < нужно;
        }
        else if (заМесяц > 0)
        {
            // Ceiling counts a partial month: 25 000 left at 10 000 a month gives 3 months. Beyond
            // 120 months a nudge replaces the date; neither text is alarming.
            int месяцев = (int)Math.Ceiling((double)осталось / заМесяц);
            прогноз = месяцев <= 120
                ? $"При темпе последних месяцев ({Деньги.Показать(заМесяц, знаков)} в месяц) — цель к {Месяц(сегодня.AddMonths(месяцев))}"
                : $"При нынешнем темпе ({Деньги.Показать(заМесяц, знаков)} в месяц) впереди больше десяти лет — может, поднять взнос?";
        }
        else
        {
            // Reached when the pace is zero or negative.
            прогноз = "Последние полгода копилка не растёт — прогноза пока нет.";
            тревожный = true;
        }

        return new ИтогЦели(прогресс, доля, прогноз, Достигнута: false, ПрогнозТревожный: тревожный);
    }

    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// Month names are dative to fit the phrase «к …», indexed by Month − 1.
    /// </summary>
    private static string Месяц(DateOnly дата) => $"{Месяцы[дата.Month - 1]} {дата.Year}";
    private static readonly string[] Месяцы = ["январю", "февралю", "марту", "апрелю", "маю", "июню", "июлю", "августу", "сентябрю", "октябрю", "ноябрю", "декабрю"];
}

/// <summary>Итог разбора одной цели: строка прогресса, доля собранного, прогноз и признаки «достигнута» и «прогноз тревожный».</summary>
public sealed record ИтогЦели(string Прогресс, double Доля, string Прогноз, bool Достигнута, bool ПрогнозТревожный);
