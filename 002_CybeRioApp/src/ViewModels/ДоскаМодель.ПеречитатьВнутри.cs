/*
 * Recomputes the dashboard's figures from the database in one pass. It opens a single data context
 * and reads the base unit's decimals and symbol, which every later figure is formatted with. Each
 * tile section then runs only when its Есть… flag is set and Нужно accepts the section's key.
 * Sections either assign display properties directly or call Посчитать… helpers and rebuild
 * collections such as Последние, Ближайшие, Цели and Свои. The pass ends by clearing
 * _составМенялся and calling СобратьПлитки, so the tile layout is rebuilt after the data.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ДоскаМодель : ObservableObject
{
    private void ПеречитатьВнутри()
    {
        // When ЕстьЧтоСчитать returns false, no database work is done, but a pending layout change
        // still gets its tiles rebuilt before returning.
        if (!ЕстьЧтоСчитать())
        {
            if (_составМенялся)
            {
                _составМенялся = false;
                СобратьПлитки();
            }
            return;
        }
        // Counts only passes that actually read data; the early return above does not increment
        // it.
        Подсчётов++;
        // One context serves every section of this pass and is disposed when the method exits.
        using var ctx = _сессия.СоздатьКонтекст();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // базовая валюта — цифры с её знаками и значком
        Нужно("основа");
        // The base-unit block has no condition on Нужно's result, so decimals and symbol are
        // refreshed on every counting pass.
        var деф = ctx.Единицы.AsNoTracking().FirstOrDefault(e => e.Базовая);
        // Falls back to 2 decimal places when no unit is marked as base.
        Знаков = деф?.ЗнаковПослеЗапятой ?? 2;
        // Uses the symbol if it is non-empty, otherwise the unit code, and an empty string when
        // there is no base unit at all.
        Символ = (деф?.Символ is { Length: > 0 } с ? с : деф?.Код) ?? "";
        OnPropertyChanged(nameof(Знаков));
        OnPropertyChanged(nameof(Символ));
        // All units keyed by Ид, used by ПоказатьСумму to format a record in its own unit.
        var единицыБазы = ctx.Единицы.AsNoTracking().ToDictionary(e => e.Ид);
        // One balance service is shared by the reminders, capital line and balance-dynamics line.
        var службаОстатков = new СлужбаОстатков(ctx);

        // The key embeds _естьНапоминания and _заДней, so changing either setting yields a
        // different key.
        if (Нужно("напоминания:" + _естьНапоминания + ":" + _заДней))
            ПосчитатьНапоминания(ctx, службаОстатков, сегодня);

        if (ЕстьКапитал && Нужно("капитал"))
        {
            // The null argument is cast to СлужбаКурсов? to pick a constructor overload.
            var срез = new СлужбаКапитала(ctx, (СлужбаКурсов?)null).НаДату(сегодня);
            var смеш = срез.Счета.Any(s => s.БезЦены);
            // Prefixes "≈ " when any account in the snapshot has no price, marking the total as
            // approximate.
            КапиталРубли = (смеш ? "≈ " : "") + Деньги.ПоказатьЦелую(срез.Всего, Знаков);
            КапиталКопейки = Деньги.ПоказатьДробную(срез.Всего, Знаков) + " " + Символ;

            // Capital line covers accounts that are not archived, not groups and not excluded from
            // totals.
            var счетаКапитала = ctx.Счета.AsNoTracking()
                .Where(x => !x.Архивный && !x.ЭтоГруппа && !x.ВнеИтогов)
                .Select(x => x.Ид).ToList();
            ЛинияКапитала = Линия(ctx, службаОстатков, счетаКапитала, деф, сегодня);

            if (_своёДело && ЛинияКапитала.Count > 0)
            {
                var запас = new CybeRio.Data.СлужбаТоваров(ctx)
                    .ВТовареПоДатам(ЛинияКапитала.Select(т => т.Дата).ToList());
                ЛинияКапитала = ЛинияКапитала
                    .Select(т =>
                    {
                        // Dates with no stock value, or a zero value, keep their point unchanged.
                        if (!запас.TryGetValue(т.Дата, out var зп) || зп == 0) return т;
                        // Stock values are in minor units; with Знаков = 2, a value of 12345 adds
                        // 123.45 to that day's point.
                        return т with { Значение = т.Значение + зп / (decimal)Math.Pow(10, Знаков) };
                    })
                    .ToList();
            }
        }

        if (ЕстьОсталось && Нужно("осталось"))
        {
            var весМесяц = new CybeRio.Data.СлужбаПотока(ctx).ЭтотМесяц(сегодня);
            var доход = весМесяц.Доход;
            var расход = весМесяц.Расход;
            var разница = доход - расход;
            ОсталосьСумма = Деньги.Показать(разница, Знаков, true) + " " + Символ;
            ОсталосьМинус = разница < 0;
            // Caption percentages use P0 on расход/доход; income 1000 and spending 250 give "ушло
            // 25%". With no income it falls back to a spending-only or an empty-month text.
            ОсталосьПодпись = доход > 0
                ? $"Заработано {Деньги.Показать(доход, Знаков, true)}, потрачено {Деньги.Показать(расход, Знаков, true)} — ушло {(double)расход / доход:P0}"
                : расход > 0
                    ? $"Потрачено {Деньги.Показать(расход, Знаков, true)}; доходов в этом месяце ещё не было"
                    : "В этом месяце записей ещё нет";
        }

        if (ЕстьБюджет && Нужно("бюджет"))
        {
            // бюджет: полоса по месяцу — сколько план назвал, а сколько ушло
            // (факт по плановым статьям)
            var начало = new DateOnly(сегодня.Year, сегодня.Month, 1);
            // Last day of the current month: first day plus one month minus one day.
            var конец = начало.AddMonths(1).AddDays(-1);
            // The month's budget result is also kept in _бюджетМесяца besides feeding the bar
            // below.
            var отрезок = _бюджетМесяца = new СлужбаБюджета(ctx)
                .Показать(начало, конец, Array.Empty<(DateOnly, DateOnly)>(), сегодня);
            ЕстьПланБюджета = отрезок.ПланВсего > 0;
            if (ЕстьПланБюджета)
            {
                // Bar fraction is clamped to 0..1 while the caption is not; fact 1200 against plan
                // 1000 gives a full bar, Перерасход true and "120%" in the text.
                БюджетДоля = Math.Clamp(
                    (double)отрезок.ФактПоПлановым / отрезок.ПланВсего, 0, 1);
                БюджетПерерасход = отрезок.ФактПоПлановым > отрезок.ПланВсего;
                БюджетПодпись = $"Потрачено {Деньги.Показать(отрезок.ФактПоПлановым, Знаков, true)} из {Деньги.Показать(отрезок.ПланВсего, Знаков, true)} — {(double)отрезок.ФактПоПлановым / отрезок.ПланВсего:P0}";
            }
            else
            {
                БюджетПодпись = "План на месяц не заполнен — раздел «Бюджет» ждёт.";
                БюджетДоля = 0;
                БюджетПерерасход = false;
            }
        }

        if (ЕстьМожно && Нужно("можно"))
        {
            ПосчитатьМожно(ctx, сегодня);
        }

        if (ЕстьДинамика && Нужно("динамика"))
        {
            // Same account filter as the capital line, narrowed to accounts of kind Деньги.
            var сыроНадёжно = ctx.Счета.AsNoTracking()
                .Where(x => !x.Архивный && !x.ЭтоГруппа && !x.ВнеИтогов
                    && (x.Вид == ВидСчёта.Деньги))
                .Select(x => x.Ид).ToList();
            ЛинияОстатков = Линия(ctx, службаОстатков, сыроНадёжно, деф, сегодня);
        }

        if (ЕстьЗаписи && Нужно("записи"))
        {
            // последние записи: разбиения всем id пачкой, одним запросом
            Последние.Clear();
            var статьи = ctx.Статьи.AsNoTracking().ToDictionary(ст => ст.Ид, ст => ст.Название);
            // Only confirmed expenses, incomes and transfers, newest first by date and then by
            // order within the day, at most six.
            var только6Последних = ctx.Операции.AsNoTracking()
                .Where(o => o.Подтверждена
                    && (o.Вид == ВидОперации.Расход || o.Вид == ВидОперации.Доход
                        || o.Вид == ВидОперации.Перевод))
                .OrderByDescending(o => o.Дата).ThenByDescending(o => o.ПорядокВДне)
                .Select(o => new { o.Ид, o.Дата, o.Вид })
                .Take(6).ToList();
            // Splits for all six operations come in one query via Contains over the id list, then
            // are grouped in memory by operation.
            var раз = ctx.Разбиения.AsNoTracking()
                .Where(р => только6Последних.Select(o => o.Ид).Contains(р.ОперацияИд))
                .ToList()
                .GroupBy(р => р.ОперацияИд)
                .ToDictionary(g => g.Key, g => g.ToList());
            var единицыЗаписей = ЕдиницаЗаписи.Для(ctx,
                только6Последних.Select(x => x.Ид));
            foreach (var x in только6Последних)
            {
                // An operation without splits gets an empty list, so its description is "—" and
                // its sum is 0.
                var разбиения = раз.GetValueOrDefault(x.Ид) ?? [];
                // For three splits whose first article is named X, the text reads "X и ещё 2";
                // transfers get a fixed text and ignore splits.
                var описание = x.Вид == ВидОперации.Перевод
                    ? "Перевод между счетами"
                    : разбиения.Count == 0
                        ? "—"
                        : статьи.GetValueOrDefault(разбиения[0].СтатьяИд, "—") +
                          (разбиения.Count > 1 ? " и ещё " + (разбиения.Count - 1) : "");
                var сумма = разбиения.Sum(р => р.Сумма);
                // Dots are stripped from the "d MMM" date in the Русская culture; transfers show
                // "⇄" instead of an amount.
                var плитка = new СтрокаПлитки(
                    x.Дата.ToString("d MMM", Русская).Replace(".", ""),
                    описание,
                    x.Вид == ВидОперации.Перевод
                        ? "⇄"
                        : ПоказатьСумму(сумма, единицыЗаписей.TryGetValue(x.Ид, out var ед) ? ед : default(Guid?)),
                    x.Вид == ВидОперации.Расход, x.Вид == ВидОперации.Доход);
                Последние.Add(плитка);
            }
            ПустоПоследние = Последние.Count == 0;
        }

        if (ЕстьПлатежи && Нужно("платежи"))
        {
            Ближайшие.Clear();
            var статьи = ctx.Статьи.AsNoTracking().ToDictionary(ст => ст.Ид, ст => ст.Название);
            // Unconfirmed operations dated today or later, the five earliest.
            var планы = ctx.Операции.AsNoTracking()
                .Where(о => !о.Подтверждена && о.Дата >= сегодня)
                .OrderBy(о => о.Дата).ThenBy(о => о.ПорядокВДне)
                .Select(о => new { о.Ид, о.Дата, о.Вид }).Take(5).ToList();
            var раз = ctx.Разбиения.AsNoTracking()
                .Where(р => планы.Select(п => п.Ид).Contains(р.ОперацияИд))
                .ToList()
                .GroupBy(р => р.ОперацияИд)
                .ToDictionary(g => g.Key, g => g.ToList());

            // переводы: сумма — по списаниям со счетов, единица — по счёту списания
            var переводы = планы.Where(п => п.Вид == ВидОперации.Перевод)
                .Select(п => п.Ид).ToList();
            // Only debit movements (negative amounts) are loaded, and the query is skipped when
            // there are no planned transfers.
            var движения = переводы.Count != 0
                ? ctx.Движения.AsNoTracking()
                    .Where(дв => переводы.Contains(дв.ОперацияИд) && дв.Сумма < 0)
                    .ToList()
                : [];
            var суммыПереводов = движения.GroupBy(дв => дв.ОперацияИд)
                .ToDictionary(g => g.Key, g => g.Sum(дв => дв.Сумма));
            // Units for non-transfers come from ЕдиницаЗаписи; each transfer's unit is then set
            // from its first debit movement.
            var единицы = ЕдиницаЗаписи.Для(ctx,
                планы.Where(п => п.Вид != ВидОперации.Перевод).Select(п => п.Ид));
            foreach (var группа in движения.GroupBy(дв => дв.ОперацияИд))
                единицы[группа.Key] = группа.First().ЕдиницаИд;

            foreach (var x in планы)
            {
                var разбиения = раз.GetValueOrDefault(x.Ид) ?? [];
                var описание = x.Вид == ВидОперации.Перевод
                    ? "Перевод между счетами"
                    : разбиения.Count == 0
                        ? "—"
                        : статьи.GetValueOrDefault(разбиения[0].СтатьяИд, "—");
                var знак = x.Вид switch
                {
                    ВидОперации.Расход => "− ",
                    ВидОперации.Доход => "+ ",
                    _ => "⇄ ",
                };
                // A transfer with no debit movement sums to 0; transfer sums are negative, but
                // ПоказатьСумму shows the absolute value after the "⇄ " sign.
                var сумма = x.Вид != ВидОперации.Перевод
                    ? разбиения.Sum(р => р.Сумма)
                    : суммыПереводов.GetValueOrDefault(x.Ид);
                var ты = new СтрокаПлитки(x.Дата.ToString("d MMM", Русская).Replace(".", ""),
                    описание,
                    знак + ПоказатьСумму(сумма, единицы.TryGetValue(x.Ид, out var ед) ? ед : default(Guid?)),
                    x.Вид == ВидОперации.Расход, x.Вид == ВидОперации.Доход);
                Ближайшие.Add(ты);
            }
            ПустоБлижайшие = Ближайшие.Count == 0;
        }

        if ((ЕстьСкорость || ЕстьДни) && Нужно("скорость"))
            ПосчитатьСкорость(ctx, сегодня);
        if (ЕстьДоходРасход && Нужно("доходрасход"))
            ПосчитатьДоходРасход(ctx, сегодня);

        if (ЕстьСчета && Нужно("счета"))
            ПосчитатьСчета(ctx, сегодня);

        if (ЕстьТовары && Нужно("товары"))
            ПосчитатьТовары(ctx, сегодня);

        if (ЕстьСроки && Нужно("сроки"))
            ПосчитатьСроки(ctx, сегодня);

        if (ЕстьРитм && Нужно("ритм"))
            ПосчитатьРитм(ctx, сегодня);

        if (ЕстьИтоги && Нужно("итоги"))
            ПосчитатьИтоги(ctx, сегодня);
        if (ЕстьПрочность && Нужно("прочность"))
        {
            // счёт здоровья: плитка — число и пояснение, плюс полоски подушки,
            // долгов и нормы сбережений
            var запас = new CybeRio.Data.СлужбаПрочности(ctx).Посчитать(сегодня);
            var текст = new ПрочностьМодель(_сессия);
            текст.Заполнить(запас, new CybeRio.Data.СлужбаКурсов(ctx).Базовая);
            ПрочностьСтрока = текст.Строка;
            ПрочностьПояснение = текст.МалоДанных
                ? текст.МалоТекст
                : "Щелчок — отчёт с формулами";
            var строкиПрочности = new List<СтрокаПрочности>();
            {
                // Cushion bar fills at 12 months (6 months gives 0.5), text switches to "больше 2
                // лет" from 24 months, and under 1 month is flagged.
                if (запас.ПодушкаМесяцев is { } ж)
                    строкиПрочности.Add(new СтрокаПрочности("Подушка", ж >= 24 ? "больше 2 лет" : ПоказатьМесяцы(ж),
                        Math.Min(1, (double)ж / 12), ж < 1));
                // Debt bar fills at a 50% load (0.25 gives 0.5) and is flagged above one third;
                // debts without a load value show "без дохода".
                if (запас.ЕстьДолги && запас.ДолговаяНагрузка is { } д)
                    строкиПрочности.Add(new СтрокаПрочности("Долги", $"{ПоказатьПроцент(д)} дохода",
                        Math.Min(1, (double)д / 0.5), д > 0.3333333333333333333333333333m));
                else
                    строкиПрочности.Add(new СтрокаПрочности("Долги", запас.ЕстьДолги ? "без дохода" : "нет", 0, false));
                // A negative savings rate keeps its minus in the text, while the bar uses the
                // absolute value scaled so 50% fills it.
                if (запас.НормаСбережений is { } н)
                    строкиПрочности.Add(new СтрокаПрочности("Остаётся от дохода",
                        (н < 0 ? "−" : "") + ПоказатьПроцент(Math.Abs(н)),
                        Math.Min(1, (double)Math.Abs(н) / 0.5), н < 0));
            }
            // With too little data the rows are dropped and only the caption text is shown.
            ПрочностьРяды = текст.МалоДанных ? [] : строкиПрочности;
        }

        if (Нужно("цели"))
        {
            Цели.Clear();
            // Goal tiles are rebuilt from scratch on each pass, one per stored goal.
            foreach (var опц in ЦелиНакоплений.Прочитать(ctx))
            {
                var расчёт = ЦелиНакоплений.Посчитать(ctx, опц, сегодня, Знаков);
                Цели.Add(new ПлиткаЦели(опц.Ид, опц.Название, расчёт.Прогресс,
                    расчёт.Доля, расчёт.Прогноз, расчёт.Достигнута, расчёт.ПрогнозТревожный,
                    КартинкаЦели(ctx, опц.Ид)));
            }
        }

        if (Нужно("свои"))
        {
            Свои.Clear();
            foreach (var оп in СвоиВиджеты.Прочитать(ctx))
            {
                var и = СвоиВиджеты.Посчитать(ctx, оп, сегодня, Знаков, Символ);
                // Sparkline totals are converted from minor units by dividing by 10^Знаков.
                Свои.Add(new СвояПлитка(оп.Ид, оп.Название, и.Значение, и.Подпись,
                    и.Минус, и.Дельта, и.ДельтаХорошо, и.ДельтаПлохо,
                    и.Искра.Select(т => new ТочкаЛинии(т.Дата, т.Итог / (decimal)Math.Pow(10, Знаков))).ToList(),
                    СвояПлитка.Кисть(оп.Цвет), оп.Вид,
                    и.Доля, оп.Показ == ПоказВиджета.ПроцентОтВторого));
            }
        }

        // The flag is cleared before rebuilding so the next pass does not redo the layout without
        // a change.
        _составМенялся = false;
        СобратьПлитки();

        // Formats with the record's own unit decimals and symbol (or code) when its id is known,
        // otherwise with the base Знаков and Символ; the value is always absolute, so callers
        // convey the sign separately.
        string ПоказатьСумму(long сумма, Guid? единица) =>
            единица is { } ид && единицыБазы.TryGetValue(ид, out var ед)
                ? Деньги.Показать(Math.Abs(сумма), ед.ЗнаковПослеЗапятой, true) + " " +
                  (ед.Символ is { Length: > 0 } сим ? сим : ед.Код)
                : Деньги.Показать(Math.Abs(сумма), Знаков, true) + " " + Символ;
    }
}
