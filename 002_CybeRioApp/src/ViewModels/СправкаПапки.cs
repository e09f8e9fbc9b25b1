/*
 * Builds a read-only summary of one account folder for display. The constructor opens a database
 * context, loads the root account with its unit, asks СлужбаОстатков for the composition of the
 * branch, and turns the numbers into formatted Russian text, visibility flags and row collections.
 * All values are computed once in the constructor. Apart from ПерейтиКСчёту, which is set at
 * initialisation, the properties are get-only and nothing raises change notifications afterwards.
 * If the composition comes back null, the constructor returns early: only the header fields copied
 * from the node and the unit are filled, and everything else keeps its empty default.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Открытие;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using еди = CybeRio.Core.Деньги;

namespace CybeRio.App.ViewModels;

public sealed class СправкаПапки : ObservableObject
{
    /// <summary>
    /// Culture that supplies Russian month names for every date printed below.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Русская = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
    public СправкаПапки(CybeRio.Data.Открытие.СессияБазы сессия, УзелСчёта узел, bool сАрхивными = false)
    {
        // Д formats an integer amount scaled by the given digit count without a forced sign, and
        // ДЗ always shows the sign; the plus or minus in the movement rows comes from their text
        // or flags, not from Д.
        string Д(long с, int зн) => еди.Показать(с, зн);
        string ДЗ(long с, int зн) => еди.Показать(с, зн, знак: true);

        // These header fields come straight from the node, so they are filled even when the
        // composition below is missing and the constructor returns early.
        СчётИд = узел.Ид;
        Название = узел.Название;
        Кисть = узел.Кисть;
        ФонЗначка = узел.ФонЗначка;
        Метка = узел.Метка;

        // The context is disposed when the constructor ends, so every query and service call that
        // uses it must finish before then.
        using var c = сессия.СоздатьКонтекст();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // Single throws if the node's id has no matching account.
        var корень = c.Счета.AsNoTracking().Include(с => с.Единица).Single(с => с.Ид == узел.Ид);
        Знаков = корень.Единица.ЗнаковПослеЗапятой;
        // The unit symbol is preferred; the unit code is used when the symbol is an empty string.
        var единицаБазы = корень.Единица.Символ.Length > 0 ? корень.Единица.Символ : корень.Единица.Код;
        Единица = единицаБазы;
        var служба = new СлужбаОстатков(c);
        // The last argument is the first day of the month eleven months back, so mid-March gives
        // the first of April a year earlier: twelve calendar months including the current one.
        if (служба.СоставВетви(узел.Ид, сегодня, сАрхивными, 6,
                new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-11)) is not { } состав) return;

        // The default kind reads as a money folder; Вложение, Имущество and any other kind map to
        // investments, property and debts respectively.
        ЧтоЭто = (корень.Вид == default(ВидСчёта) ? "папка денег" : корень.Вид == ВидСчёта.Вложение ? "папка вложений" : корень.Вид == ВидСчёта.Имущество ? "папка вещей" : "папка долгов") + " · " + Слов(состав.Части.Count, "счёт", "счёта", "счетов") + " внутри";

        // The large headline total includes card limits "as in the bank"; the bold last movement
        // row uses состав.Итог without them.
        var итог = состав.Итог + состав.ЛимитыКакВБанке;
        Итог = еди.Показать(итог, Знаков, знак: true);
        ИтогМинус = итог < 0;
        ЕстьКакВБанке = состав.ЛимитыКакВБанке > 0;
        КакВБанке = ЕстьКакВБанке
            ? "доступно, как в приложении банка" +
              (состав.ДолгБанку > 0 ? " · долг банку " + еди.Показать(состав.ДолгБанку, Знаков) + " " + единицаБазы : " · долга банку нет")
            : string.Empty;
        РазныеЕдиницы = состав.РазныеЕдиницы;
        ПоКурсу = состав.РазныеЕдиницы ? "разные валюты сведены по курсу на " + сегодня.ToString("d MMMM", Русская) : string.Empty;

        // Maps unit id to code so that a part held in another currency can show its original
        // amount; an unknown id yields an empty code.
        var символы = c.Единицы.AsNoTracking().ToDictionary(е => е.Ид, е => е.Код);
        if (состав.РазныеЕдиницы)
            foreach (var в in состав.Валюты)
            {
                // The converted amount appears only when the service produced one. For a currency
                // equal to the folder's unit, this column stays empty.
                var показанная = в.ВПоказе is { } п ? "≈ " + ДЗ(п, Знаков) + " " + единицаБазы : "курса нет";
                Валюты.Add(new ВалютаВПапке(в.Код, ДЗ(в.Остаток, в.Знаков),
                    в.ЕдиницаИд != корень.ЕдиницаИд ? показанная : string.Empty, в.Остаток < 0));
            }
        // The share denominator sums absolute shown values, so negative parts still get a positive
        // bar. For example, parts 300 and −100 give 400, and the shares are 0.75 and 0.25; a zero
        // sum gives every part 0.
        var наМесяц = состав.Части.Sum(ч => Math.Abs(ч.Показанное ?? 0L));
        foreach (var ч in состав.Части)
        {
            var часть = ч.Показанное ?? 0L;
            // A non-group part in a foreign unit shows its converted value; otherwise it shows the
            // balance plus any bank-style limit. The last argument carries the original amount
            // with its code for foreign parts only.
            Части.Add(new ДоляСчётаВПапке(ч.Ид, ч.Название, ДЗ(ч.ЕдиницаИд != корень.ЕдиницаИд && !ч.Группа ? часть : ч.Остаток + (ч.ЛимитКакВБанке ?? 0L), Знаков), единицаБазы,
                часть < 0,
                наМесяц == 0 ? 0 : Math.Clamp((double)Math.Abs(часть) / наМесяц, 0, 1), ч.Группа,
                ч.ЕдиницаИд != корень.ЕдиницаИд && !ч.Группа ? ДЗ(ч.Остаток, ч.Знаков) + " " + символы.GetValueOrDefault(ч.ЕдиницаИд, string.Empty) : string.Empty));
        }

        // Each movement row is added only when its amount is nonzero, in this fixed order, and the
        // closing total row is always added last.
        if (состав.НачальныйОстаток != 0)
            Движение.Add(new СтрокаОтчёта("Было при начале учёта", ДЗ(состав.НачальныйОстаток, Знаков), string.Empty, состав.НачальныйОстаток < 0));
        if (состав.ПришлоИзвне != 0)
            Движение.Add(new СтрокаОтчёта("+ Пришло со стороны", Д(состав.ПришлоИзвне, Знаков), "переводы с чужих счетов", Плюс: true));
        if (состав.УшлоНаружу != 0)
            Движение.Add(new СтрокаОтчёта("− Ушло на сторону", Д(состав.УшлоНаружу, Знаков), "переводы на чужие счета", Минус: true));
        if (состав.Доходов != 0)
            Движение.Add(new СтрокаОтчёта("+ Доходы", Д(состав.Доходов, Знаков), Плюс: true));
        if (состав.Расходов != 0)
            Движение.Add(new СтрокаОтчёта("− Расходы", Д(состав.Расходов, Знаков), Минус: true));
        if (состав.Переоценок != 0)
            Движение.Add(new СтрокаОтчёта("± Переоценки", ДЗ(состав.Переоценок, Знаков), "стали стоить иначе — не деньги",
                Минус: состав.Переоценок < 0, Плюс: состав.Переоценок > 0));
        if (состав.КурсоваяРазница != 0)
            Движение.Add(new СтрокаОтчёта("± Курс валюты", ДЗ(состав.КурсоваяРазница, Знаков),
                "приход и расход — по курсам своих дней, итог — по сегодняшнему",
                Минус: состав.КурсоваяРазница < 0, Плюс: состав.КурсоваяРазница > 0));
        // When limits exist, the closing row is labelled "without limit" to explain why it differs
        // from the headline.
        Движение.Add(ЕстьКакВБанке
            ? new СтрокаОтчёта("= Сейчас в папке без лимита", ДЗ(состав.Итог, Знаков) + " " + единицаБазы,
                "свои деньги и долги — в капитал идёт это число; крупно вверху — с лимитом карт «как в банке»", Минус: состав.Итог < 0, Плюс: false, Жирная: true)
            : new СтрокаОтчёта("= Сейчас в папке", ДЗ(состав.Итог, Знаков) + " " + единицаБазы, Минус: состав.Итог < 0, Плюс: false, Жирная: true));

        ЕстьВнутри = состав.ВнутриПапки != 0;
        Внутри = ЕстьВнутри
            ? $"Внутри папки переложено {Д(состав.ВнутриПапки, Знаков)} {единицаБазы} — {Слов(состав.ПереводовВнутри, "перевод", "перевода", "переводов")} между своими счетами. В приход и расход папки это не входит."
            : string.Empty;

        // The debt block shows only for a debt-kind folder where at least one direction is
        // nonzero.
        ЭтоДолги = корень.Вид == ВидСчёта.Долг && (состав.ДолжныВам != 0 || состав.ДолжныВы != 0);
        ЕстьДолжныВам = состав.ДолжныВам != 0;
        ЕстьДолжныВы = состав.ДолжныВы != 0;
        ДолжныВам = Д(состав.ДолжныВам, Знаков) + " " + единицаБазы;
        ДолжныВы = Д(состав.ДолжныВы, Знаков) + " " + единицаБазы;

        // With entries present, a null first or last date would print as an empty string inside
        // the range text.
        Записей = состав.Записей == 0
            ? "Записей по счетам папки нет"
            : $"{Слов(состав.Записей, "запись", "записи", "записей")}, с {состав.Первая?.ToString("d MMMM yyyy", Русская)} по {состав.Последняя?.ToString("d MMMM yyyy", Русская)}" +
              (состав.Неподтверждённых > 0 ? " · " + Слов(состав.Неподтверждённых, "неподтверждённая", "неподтверждённые", "неподтверждённых") : string.Empty);

        var курсы = new СлужбаКурсов(c);
        var капитал = new СлужбаКапитала(c, курсы).НаДату(сегодня);
        // The share is shown only when total capital and the folder total are both positive, a
        // base currency exists and conversion succeeds. For example, 25 000 in base against 100
        // 000 capital gives 0.25, shown as "25%".
        if (капитал.Всего > 0 && состав.Итог > 0 && курсы.Базовая is { } базовая && курсы.Перевести(состав.Итог, корень.ЕдиницаИд, базовая.Ид, сегодня) is { } вБазе)
        {
            ДоляВКапитале = Math.Clamp((double)вБазе / капитал.Всего, 0, 1);
            ПодписьДоли = $"эта папка — {ДоляВКапитале * 100:0.#}% всего капитала";
            ЕстьДоля = true;
        }

        // At most three quiet accounts are listed, in the order the service returned them.
        foreach (var т in состав.Тихие.Take(3))
            Тихие.Add(new ТихийВПапке(т.Ид, т.Название,
                т.Последняя is { } д ? "последняя запись " + д.ToString("d MMMM yyyy", Русская) : "записей нет вовсе"));

        var линия = состав.Линия;
        // Stored balances are scaled integers; dividing by the unit multiplier gives decimal
        // values for the chart.
        Точки = линия.Точки.Select(т => new Views.ТочкаЛинии(т.Дата, (decimal)т.Остаток / еди.Множитель(Знаков))).ToList();
        // A line needs at least two points and at least one entry in the folder.
        ЕстьЛиния = Точки.Count >= 2 && состав.Записей > 0;
        ЕстьАрхивные = состав.АрхивныхСкрыто > 0;
        Архивные = ЕстьАрхивные
            ? "Не в счёт: " + Слов(состав.АрхивныхСкрыто, "счёт", "счёта", "счетов") + " в архиве. Включите «показывать архивные» — попадут и они."
            : string.Empty;
        // ЕстьБезЦены is derived from this text, so it must be assigned afterwards.
        БезЦены = состав.БезЦены.Count == 0 ? string.Empty : "Не пересчитано в валюту папки: " + string.Join(", ", состав.БезЦены) + " — нет цены на сегодня.";
        ЕстьБезЦены = БезЦены.Length > 0;
    }

    public Guid СчётИд { get; }
    public string Название { get; } = string.Empty;
    public Action<Guid>? ПерейтиКСчёту { get; init; }

    public Avalonia.Media.IBrush? Кисть { get; }
    public Avalonia.Media.IBrush? ФонЗначка { get; }
    public Значок? Метка { get; }
    public bool ЕстьЗначок => Метка is not null;
    public bool БезЗначка => Метка is null;
    public string ЧтоЭто { get; } = string.Empty;
    public string Итог { get; } = string.Empty;
    public bool ИтогМинус { get; }
    public int Знаков { get; }
    public bool РазныеЕдиницы { get; }
    public bool ЕстьПоКурсу => ПоКурсу.Length > 0;
    public bool ЕстьКакВБанке { get; }
    public bool ЕстьТихие => Тихие.Count > 0;

    public string Единица { get; } = string.Empty;
    public string ПоКурсу { get; } = string.Empty;
    public string КакВБанке { get; } = string.Empty;
    public ObservableCollection<ВалютаВПапке> Валюты { get; } = new();
    public ObservableCollection<ДоляСчётаВПапке> Части { get; } = new();
    public ObservableCollection<СтрокаОтчёта> Движение { get; } = new();
    public ObservableCollection<ТихийВПапке> Тихие { get; } = new();
    public string Внутри { get; } = string.Empty;
    public bool ЕстьВнутри { get; }
    public bool ЭтоДолги { get; }
    public string ДолжныВам { get; } = string.Empty;
    public string ДолжныВы { get; } = string.Empty;
    public bool ЕстьДолжныВам { get; }
    public bool ЕстьДолжныВы { get; }
    public string Записей { get; } = string.Empty;
    public bool ЕстьДоля { get; }
    public double ДоляВКапитале { get; }
    public string ПодписьДоли { get; } = string.Empty;
    public List<Views.ТочкаЛинии> Точки { get; } = new();
    public bool ЕстьЛиния { get; }
    public string БезЦены { get; } = string.Empty;
    public bool ЕстьБезЦены { get; }
    public string Архивные { get; } = string.Empty;
    public bool ЕстьАрхивные { get; }

    /// <summary>
    /// Chooses the Russian plural form: 1, 21 → first form; 2–4, 22 → second; 0, 5–20, 111–114 →
    /// third. For example, 12 gives "12 счетов", because n % 100 in 11–14 overrides the last digit.
    /// </summary>
    private static string Слов(int n, string один, string два, string пять)
    {
        var д = n % 100;
        return д is >= 11 and <= 14 ? $"{n} {пять}" : n % 10 == 1 ? $"{n} {один}" : n % 10 is >= 2 and <= 4 ? $"{n} {два}" : $"{n} {пять}";
    }
}
