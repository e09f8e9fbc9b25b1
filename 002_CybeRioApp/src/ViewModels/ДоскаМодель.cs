/*
 * Rebuilds the dashboard's reminder list from the database on each call. The list is cleared first
 * and refilled from scratch, so there are no stale entries. Each reminder gets a key built from
 * the data it summarises, such as dates and counts, and is skipped if that key is in the stored
 * '|'-separated hidden set. A hidden reminder therefore returns once its underlying numbers
 * change. Upcoming payments and account balances come from the passed context and balance service,
 * and the display flag is refreshed at the end of every path.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ДоскаМодель : ObservableObject
{
    /// <summary>Соберёт напоминания доски: запланированные списания и разовые записи, давние записи, сроки платежей, кредитки, кончающиеся вклады и переводы в пути.</summary>
    private void ПосчитатьНапоминания(КонтекстБазы база, СлужбаОстатков остатки, DateOnly сегодня)
    {
        // The list is emptied even when reminders are switched off, so turning them off leaves
        // nothing on the board.
        Напоминания.Clear();
        if (!_естьНапоминания)
        {
            // The early return still raises the change notification, so the UI re-reads the
            // visibility property after the list was cleared.
            OnPropertyChanged(nameof(ЕстьНапоминанияПоказ));
            return;
        }
        // A missing settings row yields an empty string, which splits to an empty set, so nothing
        // is hidden.
        var скрытые = (база.Настройки.AsNoTracking().FirstOrDefault(х => х.Ключ == КлючСкрытыхНапоминаний)?.Значение ?? string.Empty)
            .Split('|', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
        // единица счёта — чтобы писать суммы понятно
        var единицы = база.Счета.AsNoTracking().Where(с => с.Единица != null)
            .Select(с => new { с.Ид, с.ЕдиницаИд, Знаков = с.Единица!.ЗнаковПослеЗапятой, Символ = с.Единица!.Символ, КодЕдиницы = с.Единица!.Код })
            .ToDictionary(x => x.Ид);
        // Russian plural choice: a count ending in 1 (but not 11) takes the singular, and one
        // ending in 2–4 (but not 12–14) takes the second form. For example, 21 gives the singular,
        // 23 the second form, and 12 or 25 the genitive plural.
        string Записей(int к) => к % 10 == 1 && к % 100 != 11 ? "запланированная запись"
            : к % 10 is >= 2 and <= 4 && к % 100 is < 12 or > 14 ? "запланированные записи" : "запланированных записей";
        string Списаний(int к) => к % 10 == 1 && к % 100 != 11 ? "списание"
            : к % 10 is >= 2 and <= 4 && к % 100 is < 12 or > 14 ? "списания" : "списаний";
        // названия повторений и признак уточняемой суммы
        var правила = база.Повторения.AsNoTracking()
            .Where(п =>  п.СтавкаСчётаИд == null && п.СценарийИд == null)
            .ToDictionary(п => п.Ид, п => (п.Название, п.СуммаУточняется));
        // The horizon is today plus the configured number of days, inclusive at both ends in the
        // queries below.
        var до = сегодня.AddDays(_заДней);
        // запланированные списания на ближайшие дни — одним напоминанием
        var скорые = база.Операции.AsNoTracking()
            .Where(о => !о.Подтверждена && о.ПовторениеИд != null && о.Вид == ВидОперации.Расход && о.Дата >= сегодня && о.Дата <= до)
            .OrderBy(о => о.Дата)
            .Select(о => new { о.Ид, о.Дата, Правило = о.ПовторениеИд!.Value })
            .AsEnumerable()
            .Where(о => !правила.TryGetValue(о.Правило, out var п) || !п.СуммаУточняется)
            .ToList();
        if (скорые.Count > 0)
        {
            var ид = скорые.Select(о => о.Ид).ToList();
            // The total per operation is the sum of its split amounts. The later division by 100
            // shows these are stored in hundredths.
            var суммы = база.Разбиения.AsNoTracking().Where(р => ид.Contains(р.ОперацияИд))
                .GroupBy(р => р.ОперацияИд).Select(г => new { Key = г.Key, Сумма = г.Sum(р => р.Сумма) })
                .ToDictionary(х => х.Key, х => х.Сумма);
            // When an operation has several movements, only the account of the first one is used
            // to choose the unit.
            var счётЗаписи = база.Движения.AsNoTracking().Where(д => ид.Contains(д.ОперацияИд))
                .Select(д => new { д.ОперацияИд, д.СчётИд })
                .AsEnumerable().GroupBy(д => д.ОперацияИд).ToDictionary(г => г.Key, г => г.First().СчётИд);
            // A combined total is shown only when every charge comes from a single rule.
            int счётПовторений = скорые.Select(о => о.Правило).Distinct().Count();
            // The key holds the first date, the count and a suffix added when the first charge is
            // today. A hidden reminder reappears when a charge is added or removed, or when the
            // first one falls due.
            string ключ = $"списания:{скорые[0].Дата:yyyyMMdd}:{скорые.Count}" + (скорые[0].Дата == сегодня ? ":сегодня" : string.Empty);
            if (!скрытые.Contains(ключ))
            {
                // With three or more charges, the text gives the count, an optional total, the
                // last date and the first three dates, plus an ellipsis if there are more. With
                // fewer, each charge is spelled out with its amount and rule name.
                var текст = скорые.Count >= 3
                    ? $"Скоро {скорые.Count} {Списаний(скорые.Count)}" + (счётПовторений == 1 ? " на " + ЕдиницаСумма(скорые.Sum(о => суммы.GetValueOrDefault(о.Ид)), счётЗаписи.GetValueOrDefault(скорые[0].Ид)) : string.Empty)
                      + " — до " + скорые[^1].Дата.ToString("d MMM", Русская).Replace(".", "") + ": " + string.Join(", ", скорые.Take(3).Select(о => о.Дата.ToString("d MMM", Русская).Replace(".", ""))) + (скорые.Count > 3 ? "…" : string.Empty)
                    : string.Join("; ", скорые.Select(о => $"{о.Дата.ToString("d MMM", Русская).Replace(".", "")}: {ЕдиницаСумма(суммы.GetValueOrDefault(о.Ид), счётЗаписи.GetValueOrDefault(о.Ид))}, {правила.GetValueOrDefault(о.Правило).Название}"));
                // Each entry line formats the amount itself (for example, 123456 becomes 1234.56).
                // It uses the unit symbol, or the unit code if there is no symbol, and falls back
                // to "руб." when the account has no unit.
                Напоминания.Add(new НапоминаниеДоски(ключ, текст, false, "В календарь", Раздел.Календарь,
                    скорые.Select(о => new ЗаписьНапоминания(о.Ид,
                        $"{о.Дата.ToString("d MMM", Русская).Replace(".", "")}: {(суммы.GetValueOrDefault(о.Ид) / 100m).ToString("0.00", Русская)} {(единицы.TryGetValue(счётЗаписи.GetValueOrDefault(о.Ид), out var с2) ? (с2.Символ ?? с2.КодЕдиницы) : "руб.")}, {правила.GetValueOrDefault(о.Правило).Название}", о.Дата, правила.GetValueOrDefault(о.Правило).Название ?? "", false, false)).ToList(),
                    Раскрыто: _раскрытыеПлашки.Contains("списания")));
            }
        }
        // разовые запланированные записи: давние (старше месяца), пора провести (за последний месяц) и скорые
        var общий = база.Операции.AsNoTracking().Where(КомиссияБанка.Простая(база))
            .Where(о => !о.Подтверждена && о.ПовторениеИд == null && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход));
        // The three counts split by date: strictly before 31 days ago, from then through today,
        // and after today up to the horizon. They cover the whole query, so they can exceed the
        // 200-per-half lists below.
        var давнее = сегодня.AddDays(-31);
        var давние = общий.Count(о => о.Дата < давнее);
        var пораВсего = общий.Count(о => о.Дата >= давнее && о.Дата <= сегодня);
        var скороВсего = общий.Count(о => о.Дата > сегодня && о.Дата <= до);
        // не больше 200 записей из каждой половины
        var разовые = общий.Where(о => о.Дата >= давнее && о.Дата <= сегодня).OrderBy(о => о.Дата).Take(200)
            .Concat(общий.Where(о => о.Дата > сегодня && о.Дата <= до).OrderBy(о => о.Дата).Take(200))
            .Select(о => new { о.Ид, о.Дата, о.Вид, о.Примечание })
            .ToList().OrderBy(о => о.Дата).ToList();
        if (разовые.Count > 0)
        {
            var иды2 = разовые.Select(о => о.Ид).ToList();
            // For each operation, the amount is the sum of its splits, and the category shown is
            // the one on the split with the lowest order value.
            var строки = база.Разбиения.AsNoTracking().Where(р => иды2.Contains(р.ОперацияИд))
                .Select(р => new { р.ОперацияИд, р.Сумма, Статья = р.Статья!.Название, р.Порядок })
                .AsEnumerable().GroupBy(р => р.ОперацияИд).ToDictionary(г => г.Key, г => (Сумма: г.Sum(р => р.Сумма), Статья: г.OrderBy(р => р.Порядок).First().Статья));
            var счётЗаписи = база.Движения.AsNoTracking().Where(д => иды2.Contains(д.ОперацияИд))
                .Select(д => new { д.ОперацияИд, д.СчётИд }).AsEnumerable().GroupBy(д => д.ОперацияИд).ToDictionary(г => г.Key, г => г.First().СчётИд);
            // The full form is "date: amount, category", and the category part is omitted when
            // empty.
            string Полная(Guid ид, DateOnly дата) => $"{дата.ToString("d MMM", Русская).Replace(".", "")}: {ЕдиницаСумма(строки.GetValueOrDefault(ид).Сумма, счётЗаписи.GetValueOrDefault(ид))}"
                + (строки.GetValueOrDefault(ид).Статья is { Length: > 0 } ст ? $", {ст}" : string.Empty);
            // The short form uses the category, or the note if there is no category. The text is
            // trimmed so a missing note leaves no trailing space.
            string Краткая(Guid ид, DateOnly дата, string? примечание) => $"{дата.ToString("d MMM", Русская).Replace(".", "")} {(строки.TryGetValue(ид, out var с) && с.Статья is { Length: > 0 } ст ? ст : примечание)}".Trim();
            // Records dated today count as due, not as upcoming.
            var пора = разовые.Where(о => о.Дата <= сегодня).ToList();
            var разовыеСкоро = разовые.Where(о => о.Дата > сегодня).ToList();
            if (пора.Count > 0)
            {
                string ключП = $"пора:{пора[^1].Дата:yyyyMMdd}:{пораВсего}"; // число к проведению — в ключе: появятся новые — плашка вернётся
                if (!скрытые.Contains(ключП))
                    Напоминания.Add(new НапоминаниеДоски(ключП, "Пора провести: " + (пораВсего < 3
                            ? string.Join("; ", пора.Select(о => Полная(о.Ид, о.Дата)))
                            : $"{пораВсего} {Записей(пораВсего)}: " + string.Join(", ", пора.Take(3).Select(о => Краткая(о.Ид, о.Дата, о.Примечание))) + (пораВсего > 3 ? "…" : string.Empty)),
                        true, "Показать", Раздел.Реестр,
                        [.. пора.Select(о => new ЗаписьНапоминания(о.Ид, Полная(о.Ид, о.Дата), о.Дата, Краткая(о.Ид, о.Дата, о.Примечание), false, о.Дата < сегодня))],
                        Раскрыто: _раскрытыеПлашки.Contains("пора")));
            }
            if (разовыеСкоро.Count > 0)
            {
                // The key uses the first upcoming date and the full upcoming count, so adding a
                // record or the first one passing changes it.
                string ключР = $"разовые:{разовыеСкоро[0].Дата:yyyyMMdd}:{скороВсего}";
                if (!скрытые.Contains(ключР))
                    Напоминания.Add(new НапоминаниеДоски(ключР, скороВсего >= 3
                            ? $"Скоро {скороВсего} {Записей(скороВсего)} — до {разовыеСкоро[^1].Дата.ToString("d MMM", Русская).Replace(".", "")}: " + string.Join(", ", разовыеСкоро.Take(3).Select(о => Краткая(о.Ид, о.Дата, о.Примечание))) + (скороВсего > 3 ? "…" : string.Empty)
                            : string.Join("; ", разовыеСкоро.Select(о => Полная(о.Ид, о.Дата))),
                        false, "Показать", Раздел.Реестр,
                        [.. разовыеСкоро.Select(о => new ЗаписьНапоминания(о.Ид, Полная(о.Ид, о.Дата), о.Дата, Краткая(о.Ид, о.Дата, о.Примечание), false, о.Дата < сегодня))],
                        Раскрыто: _раскрытыеПлашки.Contains("разовые")));
            }
        }
        // The old-records reminder has no entry list, and its key holds only the count, so it
        // returns whenever that count changes.
        if (давние > 0)
        {
            string ключД = $"давние:{давние}";
            if (!скрытые.Contains(ключД))
                Напоминания.Add(new НапоминаниеДоски(ключД, $"Давних запланированных записей (старше месяца) — {давние}: они в реестре, в группе «Запланировано». Не нужны — проведите или удалите их там.", false, "В реестр", Раздел.Реестр));
        }
        // сроки платежей, до которых осталось не больше заданного у срока числа дней
        var платежи = база.Сроки.AsNoTracking()
            .Where(с => !с.Архивный && с.Вид == ВидСрока.Платежи && с.ДействуетДо != null)
            .Select(с => new { с.Ид, с.Название, Дата = с.ОтложеноДо ?? с.ДействуетДо!.Value, с.ЗаДней, с.Сумма, с.СчётИд })
            .AsEnumerable().Where(с => с.Дата >= сегодня && с.Дата <= сегодня.AddDays(с.ЗаДней)).OrderBy(с => с.Дата).ThenBy(с => с.Название).ToList();
        string Платежей(int к) => к % 10 == 1 && к % 100 != 11 ? "платёж" : к % 10 is >= 2 and <= 4 && к % 100 is < 12 or > 14 ? "платежа" : "платежей";
        if (платежи.Count > 0)
        {
            // The key also counts deadlines with a positive amount, so filling in an amount
            // produces a new key.
            string ключ = $"платежи:{платежи[0].Дата:yyyyMMdd}:{платежи.Count}:{платежи.Count(с => с.Сумма > 0)}"; // число с суммой — в ключе: при заполнении суммы надпись обновится
            if (!скрытые.Contains(ключ))
            {
                // Entries are flagged when no positive amount is set, and marked when their date
                // is today or earlier.
                var записи = платежи.Select(с => new ЗаписьНапоминания(с.Ид, $"{с.Дата.ToString("d MMM", Русская).Replace(".", "")}: {с.Название}", с.Дата, с.Название, с.Сумма <= 0, с.Дата <= сегодня) { ЭтоПлатёж = true })
                    .ToList();
                // This counts deadlines without a positive amount, whatever their date. A non-zero
                // count adds the "пора" clause and sets the reminder's flag.
                var просроченныхБезСуммы = платежи.Count(с => с.Сумма <= 0);
                var текст = платежи.Count >= 3
                    ? $"Оплатить {платежи.Count} {Платежей(платежи.Count)}" + (просроченныхБезСуммы > 0 ? $", из них пора — {просроченныхБезСуммы}" : string.Empty) + " — до " + платежи[^1].Дата.ToString("d MMM", Русская).Replace(".", "") + ": " + string.Join(", ", платежи.Take(3).Select(п => $"«{п.Название}»")) + (платежи.Count > 3 ? "…" : string.Empty)
                    : string.Join("; ", записи.Select(з => з.Текст));
                Напоминания.Add(new НапоминаниеДоски(ключ, текст, просроченныхБезСуммы > 0, "В календарь", Раздел.Календарь, записи, Раскрыто: _раскрытыеПлашки.Contains("платежи")));
            }
        }
        // кредитные карты: долг есть и ближайший день платежа близко
        var карты = база.Счета.AsNoTracking()
            .Where(с => !с.Архивный && !с.ЭтоГруппа && с.КредитныйЛимит != null && с.ДеньПлатежа != null)
            .Select(с => new { с.Ид, с.Название, День = с.ДеньПлатежа!.Value })
            .ToList();
        foreach (var k in карты)
        {
            var долг = -остатки.НаДату(k.Ид, сегодня); // отрицательный остаток кредитки = сумма долга
            if (долг <= 0) continue;
            // The day is clamped to 1–28 so the date exists in every month. For example, a stored
            // 31 becomes the 28th.
            int день = Math.Clamp(k.День, 1, 28);
            var срок = new DateOnly(сегодня.Year, сегодня.Month, день);
            // If this month's payment day has passed, the next month's is used. For example, on
            // the 20th with day 15, the due date is the 15th of next month.
            if (срок < сегодня) срок = срок.AddMonths(1);
            var наДней = срок.DayNumber - сегодня.DayNumber;
            // The urgent suffix makes a reminder hidden earlier come back once three or fewer days
            // remain.
            string ключ = $"кредитка:{k.Ид:N}:{срок:yyyyMMdd}" + (наДней <= 3 ? ":срочно" : string.Empty);
            // The card window is the configured horizon, but never less than 7 days.
            if (наДней > Math.Max(7, _заДней) || скрытые.Contains(ключ)) continue;
            Напоминания.Add(new НапоминаниеДоски(ключ,
                $"Кредитка «{k.Название}»: {(наДней == 0 ? "платить сегодня" : "платить до " + ДатаТекст(срок))} — долг {ЕдиницаСумма(долг, k.Ид)}",
                наДней <= 3, "К счетам", Раздел.Счета));
        }
        // вклады, срок которых кончается в ближайшие дни (не меньше двух недель); за три дня и меньше — срочно
        var вклады = база.Счета.AsNoTracking()
            .Where(с => !с.Архивный && !с.ЭтоГруппа && с.ДатаОкончания != null)
            .Select(с => new { с.Ид, с.Название, с.Банк, Окончание = с.ДатаОкончания!.Value })
            .ToList();
        // Deposits are processed in order of end date. Ended ones are skipped, and the window is
        // at least 14 days.
        foreach (var в in вклады.OrderBy(в => в.Окончание))
        {
            var наДней = в.Окончание.DayNumber - сегодня.DayNumber;
            if (наДней < 0 || наДней > Math.Max(14, _заДней)) continue;
            var остаток = остатки.НаДату(в.Ид, сегодня);
            string ключ = $"вклад:{в.Ид:N}:{в.Окончание:yyyyMMdd}" + (наДней <= 3 ? ":срочно" : string.Empty);
            // Deposits with a zero or negative balance are skipped, so emptied deposits are not
            // reported.
            if (остаток <= 0 || скрытые.Contains(ключ)) continue;
            Напоминания.Add(new НапоминаниеДоски(ключ,
                "Вклад «" + в.Название + "»" + (в.Банк is { Length: > 0 } ? $" ({в.Банк})" : string.Empty) + (наДней == 0 ? " кончается сегодня" : $" кончается {ДатаТекст(в.Окончание)}") + $" — {ЕдиницаСумма(остаток, в.Ид)}. Проверьте, на каких условиях он продлится",
                наДней <= 3, "К вкладам", Раздел.Отчёты, null, false, 13));
        }
        // переводы в пути: ждут второго счёта
        var вПути = ПереводыВПути.Ждут(база).Where(п => !скрытые.Contains("в-пути")).ToList();
        if (вПути.Count > 0)
        {
            var самыйДавний = вПути.Min(п => п.Дата);
            string ключ = $"в-пути:{вПути.Count}:{самыйДавний:yyyyMMdd}";
            if (!скрытые.Contains(ключ))
            {
                // The combined absolute amount is shown only when all pending transfers share one
                // unit. It is formatted with the first transfer's path id.
                var второйСчётОдЕдиницы = вПути.Select(п => п.ЕдиницаИд).Distinct().Count() == 1;
                Напоминания.Add(new НапоминаниеДоски(ключ, $"Переводы в пути: {вПути.Count} {(вПути.Count % 10 == 1 && вПути.Count % 100 != 11 ? "перевод ждёт" : вПути.Count % 10 is >= 2 and <= 4 && (вПути.Count % 100 < 12 || вПути.Count % 100 > 14) ? "перевода ждут" : "переводов ждут")} второго счёта" + (второйСчётОдЕдиницы ? $" — {ЕдиницаСумма(вПути.Sum(п => Math.Abs(п.Сумма)), вПути[0].ПутьИд)}" : string.Empty) + $", самый давний — {самыйДавний.ToString("d MMM", Русская).Replace(".", "")} ({сегодня.DayNumber - самыйДавний.DayNumber} дн. назад). Загрузите выписку банка, куда ушли (или откуда пришли) деньги, — перевод найдёт пару сам; или откройте счёт «Переводы в пути» и укажите второй счёт у записи",
                false, "К счетам", Раздел.Счета));
            }
        }
        // The notification at the end tells bindings to re-read the visibility property after the
        // list has been rebuilt.
        OnPropertyChanged(nameof(ЕстьНапоминанияПоказ));
    }
}
