using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;

using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using CybeRio.Data.Повторения;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлавнаяМодель : ObservableObject
{
    /// <summary>Раскрыть или свернуть состав чека — без перечитки: части вставляются прямо под строку чека.</summary>
    public void ПереключитьСостав(Guid операцияИд)
    {
        int индекс = -1;
        for (int i = 0; i < Реестр.Count; i++)
            if (Реестр[i].ОперацияИд == операцияИд && !Реестр[i].ЭтоЧасть) { индекс = i; break; }
        if (индекс < 0) return;
        var строка = Реестр[индекс];
        var чек = !_раскрытыеЧеки.Contains(операцияИд);
        if (чек) _раскрытыеЧеки.Add(операцияИд);
        else _раскрытыеЧеки.Remove(операцияИд);
        // The row is replaced with a copy rather than mutated so the collection raises a change
        // and the view redraws the expand marker.
        Реестр[индекс] = строка with { СоставРаскрыт = чек };
        if (чек)
        {
            // Parts go directly below the receipt row in stored order, so the receipt and its
            // items stay contiguous; collapsing relies on this to remove only the run of part rows
            // that follows.
            var вставить = индекс + 1;
            foreach (var часть in ЧастиЧека(операцияИд, строка))
            {
                // Parts are built fresh on every expand, so they take the current colouring and
                // sign settings here rather than from the parent row.
                часть.ТёплыйРасход = _окраскаРасходов;
                часть.ЗнакЦветом = !_знакСерым;
                Реестр.Insert(вставить++, часть);
            }
        }
        else
            while (индекс + 1 < Реестр.Count && Реестр[индекс + 1].ЭтоЧасть && Реестр[индекс + 1].ОперацияИд == операцияИд)
                Реестр.RemoveAt(индекс + 1);
        // Replacing the row drops the old instance, so a selection on this receipt or one of its
        // removed parts is pointed back at the receipt row; any other selection is kept.
        if (Выбранная is null || Выбранная.ОперацияИд == операцияИд) Выбранная = Реестр[индекс];
    }

    /// <summary>
    /// A receipt has contents when it has two or more parts, or a single part that carries a
    /// positive quantity, a product name or the optional extra flag. A lone bare part is just the
    /// record itself and gives nothing to expand.
    /// </summary>
    internal static bool ЕстьСостав<T>(IReadOnlyList<T> части, Func<T, long?> количество, Func<T, string?> товар,
        Func<T, bool>? особая = null)
        => части.Count > 1 || части.Count == 1
           && (количество(части[0]) is > 0 || !string.IsNullOrWhiteSpace(товар(части[0])) || особая?.Invoke(части[0]) is true);

    private static string СтатьяСТоваром(string статья, string? товар)
        => string.IsNullOrWhiteSpace(товар) ? статья : статья + " · " + товар.Trim();

    private static string СТоваром(IReadOnlyDictionary<Guid, string> товары, Guid? товарИд, string подпись)
    {
        if (товарИд is { } активныйИд && товары.TryGetValue(активныйИд, out var товар)) return СтатьяСТоваром(товар, подпись);
        return подпись;
    }

    /// <summary>
    /// When all parts share one category, repeating it on every line adds nothing, so only the
    /// product is shown; otherwise the line reads "category · product".
    /// </summary>
    private static string ПодписьЧастиВЛенте(bool однаСтатья, string статья, string товар)
        => однаСтатья && !string.IsNullOrWhiteSpace(товар) ? товар.Trim() : СтатьяСТоваром(статья, товар);

    /// <summary>Цена за единицу товарной строки (сумма/количество).</summary>
    private static string ЦенаЗаЕдиницу(long сумма, long количество, int знаковМеры)
    {
        // Without a positive quantity or a nonzero amount there is no price to show, so the suffix
        // is empty rather than a division by zero.
        if (количество <= 0 || сумма == 0) return string.Empty;
        // Quantity is stored as an integer scaled by the unit's decimal places; for example 1500
        // with 3 places is 1.5 units, so an amount of 300.00 gives " × 200.00". When the division
        // is not exact the text is marked with "≈".
        var пошло = Деньги.ПоказатьПосчитаннуюЦену(Math.Abs(сумма), (decimal)количество / Деньги.Множитель(знаковМеры), 2, out var полная);
        return (полная ? " × " : " × ≈ ") + пошло;
    }

    private List<СтрокаРеестра> ЧастиЧека(Guid операцияИд, СтрокаРеестра родитель)
    {
        using var с = Сессия.СоздатьКонтекст();
        var статьи = с.Статьи.AsNoTracking().ToDictionary(с => с.Ид, с => (с.Название, с.Цвет));
        // Branch colours are computed only when the parent row is tinted; otherwise each part
        // falls back to its own category colour.
        var цветаВетви = родитель.Подкраска ? CybeRio.Data.Настройки.ПодкраскаСтрок.ЦветаСтатей(с.Статьи.AsNoTracking().ToList()) : null;
        var значкиЧастей = CybeRio.Data.Настройки.ЗначкиВЛенте.Включены(с) ? CybeRio.Data.Настройки.ЗначкиВЛенте.ЗначкиСтатей(с.Статьи.AsNoTracking().ToList()) : null;
        var проекты = с.Проекты.AsNoTracking().ToDictionary(п => п.Ид, п => п.Название);
        var меры = с.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => (е.Обозначение, е.ЗнаковПослеЗапятой));
        // Product names are loaded only in business mode; otherwise an empty map leaves each part
        // labelled by its note alone.
        var товары = _своёДело
            ? с.Товары.AsNoTracking().ToDictionary(т => т.Ид, т => т.Название)
            : new Dictionary<Guid, string>();
        var расходный = родитель.ВидЗаписи == ВидОперации.Расход;
        // Ordering by id after position keeps parts with equal positions in a stable order between
        // expands.
        var части = с.Разбиения.AsNoTracking().Where(р => р.ОперацияИд == операцияИд).OrderBy(р => р.Порядок).ThenBy(р => р.Ид).ToList();
        var однаСтатья = части.Select(ч => ч.СтатьяИд).Distinct().Count() == 1;
        // Amount precision comes from the unit of the record's first movement; when there is no
        // movement, two decimal places are used.
        var знаковЧастей = с.Движения.AsNoTracking().Where(д => д.ОперацияИд == операцияИд)
            .Join(с.Единицы.AsNoTracking(), д => д.ЕдиницаИд, е => е.Ид, (д, е) => (int?)е.ЗнаковПослеЗапятой)
            .FirstOrDefault() ?? 2;

        return части.Select(ч =>
        {
            var пошло = Деньги.ПоказатьЦелую(ч.Сумма, знаковЧастей);
            var кэш = Деньги.ПоказатьДробную(ч.Сумма, знаковЧастей);
            var (статьяНазв, статьяЦвет) = статьи.GetValueOrDefault(ч.СтатьяИд);
            var колич = string.Empty;
            if (ч.Количество is { } кол && ч.ЕдиницаИзмеренияИд is { } мераИд && меры.TryGetValue(мераИд, out var мера))
                колич = Деньги.Показать(кол, мера.ЗнаковПослеЗапятой).TrimEnd('0').TrimEnd(',', '.')
                        + " " + мера.Обозначение + ЦенаЗаЕдиницу(ч.Сумма, кол, мера.ЗнаковПослеЗапятой);
            // Part rows carry the parent's state flags (weekend, search hit, plan, due, tomorrow,
            // tint) so they are styled like the receipt they belong to. The true flag in this list
            // marks the row as a part.
            return new СтрокаРеестра(операцияИд, false, string.Empty, null, false, string.Empty, false,
                ПодписьЧастиВЛенте(однаСтатья, статьяНазв ?? "—", СТоваром(товары, ч.ТоварИд, ч.Примечание)),
                string.Empty, string.Empty, ч.ПроектИд is { } п ? проекты.GetValueOrDefault(п, string.Empty) : string.Empty,
                расходный ? пошло : "—", расходный ? кэш : string.Empty,
                расходный ? "—" : пошло, расходный ? string.Empty : кэш,
                родитель.Выходной, string.Empty, колич, родитель.Искомое, родитель.План, 0, 0, 0, 0, false, string.Empty, string.Empty, false,
                родитель.ВидЗаписи, string.Empty, string.Empty, false,
                цветаВетви?.GetValueOrDefault(ч.СтатьяИд) ?? статьяЦвет, string.Empty, string.Empty, false, false, true, false, 0,
                родитель.ПораПровести, родитель.Завтра, string.Empty, string.Empty, null, false, false, string.Empty, 0, 0, 0,
                null, null, 2, null, родитель.Подкраска,
                значкиЧастей?.GetValueOrDefault(ч.СтатьяИд), значкиЧастей != null, 0);
        }).ToList();
    }

    /// <summary>Путь перевода «Откуда → Куда» и имена сторон; не нашлась сторона — «два счёта».</summary>
    private static (string? Путь, string? ОткудаИмя, string? КудаИмя) ПутьПеревода<Т>(
        IReadOnlyList<Т> движения, IReadOnlyDictionary<Guid, Счёт> счета,
        Func<Т, Guid> чейСчёт, Func<Т, long> сколько)
    {
        // The source is the first negative movement and the destination the first positive one; an
        // account missing from the map yields a null name.
        string? Выбыл() => движения.Where(м => сколько(м) < 0).Select(м => счета.GetValueOrDefault(чейСчёт(м))?.Название).FirstOrDefault();
        string? Вошёл() => движения.Where(м => сколько(м) > 0).Select(м => счета.GetValueOrDefault(чейСчёт(м))?.Название).FirstOrDefault();
        var откуда = Выбыл();
        var куда = Вошёл();
        // If either side cannot be named, the generic "два счёта" label is returned with empty
        // names instead of a half-filled path.
        return откуда == null || куда == null ? ("два счёта", string.Empty, string.Empty) : (откуда + " → " + куда, откуда, куда);
    }

    /// <summary>«Четверг, 7 марта» — заголовок дня; сГодом или не в этом году — «Четверг, 7 марта 2024».</summary>
    private static string ЗаголовокДня(DateOnly дата, bool сГодом)
    {
        var ру = CultureInfo.GetCultureInfo("ru-RU");
        var день = ру.DateTimeFormat.GetDayName(дата.DayOfWeek);
        // The year is omitted only for dates in the current year, and only when it is not
        // requested.
        var мес = дата.ToString(дата.Year == DateTime.Today.Year && !сГодом ? "d MMMM" : "d MMMM yyyy", ру);
        // Day names from the ru-RU culture are lowercase, so the first letter is raised for a
        // heading.
        return char.ToUpper(день[0], ру) + день[1..] + ", " + мес;
    }
    /// <summary>Свой клиент: таймаут 70 с.</summary>
    private static readonly HttpClient СетьБота = СетьПрограммы.Клиент(TimeSpan.FromSeconds(70));

    /// <summary>Вкладки, которые прячет простой вид.</summary>
    private static readonly Раздел[] СпрятаныПростымВидом =
    [
        Раздел.Главная, Раздел.Счета, Раздел.Проекты, Раздел.Справочники, Раздел.Бюджет, Раздел.Сценарии,
        Раздел.Дело, Раздел.Гараж, Раздел.Питомцы, Раздел.Семья, Раздел.Глубина,
    ];

    /// <summary>Разделы, убираемые видом.</summary>
    public static readonly Раздел[] УбираютсяВидом =
    [
        Раздел.Главная, Раздел.Счета, Раздел.Статьи, Раздел.Проекты, Раздел.Справочники, Раздел.Бюджет,
        Раздел.Сценарии, Раздел.Календарь,
    ];

    /// <summary>Основные вкладки отчётов в простом виде.</summary>
    public static readonly int[] ОсновныеВкладкиОтчётов = [0, 3, 2, 11];

    /// <summary>Задержка перед показом плашки «Не спешит…».</summary>
    public static readonly TimeSpan ПлашкаНеСпешит = TimeSpan.FromMilliseconds(500);

    /// <summary>Клавиши отмены: ⌘Z на маке, Ctrl+Z у прочих.</summary>
    public static KeyGesture КлавишиОтмены { get; } = KeyGesture.Parse(OperatingSystem.IsMacOS() ? "Meta+Z" : "Ctrl+Z");

    /// <summary>Клавиши повтора: ⌘⇧Z на маке, Ctrl+Shift+Z у прочих.</summary>
    public static KeyGesture КлавишиПовтора { get; } = KeyGesture.Parse(OperatingSystem.IsMacOS() ? "Meta+Shift+Z" : "Ctrl+Shift+Z");

    /// <summary>
    /// The Windows/Linux hint also lists Ctrl+Y, which the macOS hint does not.
    /// </summary>
    public static string ПодсказкаПовтора { get; } = OperatingSystem.IsMacOS()
        ? "Передумали отменять — сделать снова, как было до отмены; то же — Shift+Cmd+Z. Потом Cmd+Z снова отменит"
        : "Передумали отменять — сделать снова, как было до отмены; то же — Ctrl+Shift+Z или Ctrl+Y. Потом Ctrl+Z снова отменит";

    public static string ПодсказкаПовтораВМеню { get; } = OperatingSystem.IsMacOS()
        ? "Сделать снова то, что отменено последним; Cmd+Z снова отменит" : "Сделать снова то, что отменено последним; Ctrl+Z снова отменит";

#if ПОВТОР // построено: _кисти в ГлавнаяМодель.ПосчитатьВыделенное.cs
    // Кисти строк реестра по #RRGGBB цвета — один объект на цвет на всё приложение.
    private static readonly Dictionary<string, IBrush> _кисти = [];
#endif

    /// <summary>
    /// The two extremes of DateOnly serve as sentinel days; real dates never reach them.
    /// </summary>
    public static readonly DateOnly ДеньПланов = DateOnly.MinValue;
    public static readonly DateOnly ДеньВперёд = DateOnly.MaxValue;

    /// <summary>Аватар участника по его id; нет такого — пусто.</summary>
    private Bitmap? АватарУчастника(object? ключ) => ключ is Guid участникИд && _аватарыУчастников.TryGetValue(участникИд, out var аватар) ? аватар : null;

    /// <summary>
    /// Incoming notifications may arrive off the UI thread, so the refresh is posted to the
    /// dispatcher.
    /// </summary>
    private void ПриНовыхВходящих()
        => Dispatcher.UIThread.Post(() => ОбновитьВходящие(true));

    private void ПриПравкеСчетов()
    {
        ПеречитатьЕслиВидна();
        Справочник.Перечитать();
    }

    private void ПриПравкеЗаписей()
    {
        ПеречитатьЕслиВидна();
        Справочник.Перечитать();
    }

    private void ПоказатьДеньВРеестре(DateOnly д) => ПоказатьВРеестре(Guid.Empty, ТипСтатьи.Расход, Отрезок.Свой(д, д));

    private void ПоказатьВесьСрок() => ЗадатьГоризонт(ГоризонтПланов.Тег(Горизонт.ВесьСрок));

    private void ЗаписьИзСценария(Guid сценарийИд)
    {
        using var с = Сессия.СоздатьКонтекст();
        var служба = new CybeRio.Data.Сценарии.СлужбаСценариев(с);
        if (служба.Прочитать(сценарийИд) is not { } сценарий) return;
        var итог = служба.Провести(сценарийИд, служба.Умолчания(сценарий), DateOnly.FromDateTime(DateTime.Today), false);
        if (!итог.Удалось) return;
        Календарь.Перечитать(итог.Записи.FirstOrDefault());
        Открыть(Раздел.Календарь);
    }

    private void ПоказатьСтатьюИзОтчёта(Guid статья, Отрезок отрезок, bool сама)
    {
        // Лента берёт тот же отбор счёта и человека, что стоит в отчёте.
        var отбор = Отчёт?.Отбор?.Отбор;
        // Only a single account or a single person can be carried over to the ledger; wider
        // filters are dropped and reported to the user just below.
        ПоказатьВРеестре(статья, ТипСтатьи.Расход, отрезок, отбор?.ОдинСчёт, отбор?.ОдинКто,
            сама);
        СказатьПроОтборОтчёта(отбор);
    }

    private void ПоказатьРазрезИзОтчёта(РазрезРасходов разрез, Guid? ключ, Отрезок отрезок)
    {
        var отбор = Отчёт?.Отбор?.Отбор;
        ПоказатьРазрезВРеестре(разрез, ключ, отрезок, отбор?.ОдинСчёт, отбор?.ОдинКто);
        СказатьПроОтборОтчёта(отбор);
    }

    private void ПоказатьПереходРитма(ПереходРитма п) => ПоказатьВРеестре(п.СтатьяИд ?? Guid.Empty, п.Тип, п.Дни, п.СчётИд, п.УчастникИд);

    private void ПоказатьСчётЗаСрок(Guid счёт, Отрезок отрезок) => ПоказатьВРеестре(Guid.Empty, ТипСтатьи.Расход, отрезок, счёт);

    private void ПоказатьЗаписьИзСчетов(Guid счёт, Guid запись) => ПоказатьЗаписьСчёта(счёт, запись);

    private void ПриПравкеСправочников()
    {
        ПеречитатьЕслиВидна();
        Справочник.Перечитать();
    }

    private void ОткрытьВКалендаре(Guid ид)
    {
        Календарь.Перечитать(ид);
        Открыть(Раздел.Календарь);
    }

    private void ПеречитатьСчета() => Справочник.Перечитать();

    private void ПоказатьЗаписьИзКалендаря(Guid счёт, Guid запись) => ПоказатьЗаписьСчёта(счёт, запись);

    private void ПоказатьМесяцВОтчёте(DateOnly месяц)
    {
        Отчёт.ПоказатьМесяц(месяц);
        ЭтоОтчётКуда = true;
    }

    private void ПоказатьПериодИзОтчёта(DateOnly начало, ШагОтчёта шаг)
    {
        ПоказатьПериодВОтчёте(начало, шаг);
        ЭтоОтчётКуда = true;
    }

    /// <summary>
    /// An id that matches no unit keeps the current unit instead of clearing it.
    /// </summary>
    private void ПриВыбореЕдиницы(Guid? ид)
        => Отчёт.ВЧём = Отчёт.Единицы.FirstOrDefault(е => е.Ид == ид) ?? Отчёт.ВЧём;

#if ПОВТОР // построено: ПриСменеОтчёта в ГлавнаяМодель.ПриСменеШага.cs
    private void ПриСменеОтчёта(object? отправитель, PropertyChangedEventArgs е)
    {
        // The report name and section caption depend on the step, so both are refreshed when it
        // changes.
        if (е.PropertyName == nameof(ОтчётМодель.Шаг)) { OnPropertyChanged(nameof(ИмяОтчёта)); OnPropertyChanged(nameof(ПодписьРаздела)); }
    }

#endif

    private void ПоказатьСтатьюИзРядом(Guid статья, ТипСтатьи тип, Отрезок отрезок)
    {
        // Лента берёт тот же отбор, что у «Статей рядом».
        var отбор = Рядом?.Отбор.Отбор;
        ПоказатьВРеестре(статья, тип, отрезок, отбор?.ОдинСчёт, отбор?.ОдинКто, false);
        // Несколько счетов или людей разом лента не повторяет — так и скажем,
        // иначе клик молча показывает не всё.
        if (отбор is { } и && ((и.Счета is not null && и.ОдинСчёт is null) || (и.Кто is not null && и.ОдинКто is null)))
            ПереходНеНашёл = "Лента показывает все записи статьи за период: отбор «Статей рядом» по нескольким счетам или людям она не повторяет.";
    }

    private void ПриВыбореЕдиницыВОтчёте(Guid? ид)
        => Отчёт.ВЧём = Отчёт.Единицы.FirstOrDefault(е => е.Ид == ид) ?? Отчёт.ВЧём;
}
