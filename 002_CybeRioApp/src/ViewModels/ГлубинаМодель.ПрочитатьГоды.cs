/*
 * Builds the year choices and rebuilds every collection of the depth view from the current
 * _картина. ПрочитатьГоды queries the database for the span of years and keeps _год pointing at a
 * valid year. Собрать then turns _картина into the meaning tiles, branch rows, vessels, heaps,
 * figure, strip and steps, in that order, and keeps a trail of figure points between calls. It
 * restores the selected plate, the expanded heaps and the paint after the rebuild. It finishes by
 * raising change notifications for the derived properties.
 */
using System.Globalization;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлубинаМодель : ObservableObject
{
    /// <summary>
    /// Годы — от первой операции до текущего, по одному, а в конце «все»:
    /// глубина бывает и за назначенный год, и за всё сразу. Без операций
    /// год один — текущий.
    /// </summary>
    private void ПрочитатьГоды(КонтекстБазы база)
    {
        // Dates before СлужбаСмыслов.Правдоподобно are ignored here. Projecting to DateOnly? makes
        // an empty table give null rather than a default date.
        var первый = база.Операции.AsNoTracking().Where(о => о.Дата >= СлужбаСмыслов.Правдоподобно).OrderBy(о => о.Дата).Select(о => (DateOnly?)о.Дата).FirstOrDefault();
        _до1900 = база.Операции.AsNoTracking().Count(о => о.Дата < СлужбаСмыслов.Правдоподобно);
        // Math.Min keeps the range from being empty when the earliest date lies after the current
        // year. With no operations the range falls back to the current year alone.
        var нижний = Math.Min(первый?.Year ?? Сегодня.Year, Сегодня.Year);
        var верхний = Сегодня.Year;

        // For a first operation in 2021 and a current year of 2024, the list is 2021, 2022, 2023,
        // 2024 and then «все», which spans 1 Jan 2021 to 31 Dec 2024.
        var списком = Enumerable.Range(нижний, верхний - нижний + 1)
            .Select(г => new ГодГлубины(г.ToString(CultureInfo.InvariantCulture), new(г, 1, 1), new(г, 12, 31), false))
            .Append(new ГодГлубины("все", new(нижний, 1, 1), new(верхний, 12, 31), true)).ToList();
        // Пересобираем только когда состав лет изменился, и тогда же чиним
        // выбор: он мог уехать с удалённого года.
        if (Годы.Select(г => г.Подпись).SequenceEqual(списком.Select(г => г.Подпись)) && _год is not null) { return; }

        var был = _год?.Подпись;
        Годы.Clear();
        foreach (var г in списком) { Годы.Add(г); }
        // The previous label is kept if it still exists. Otherwise Годы[^2] picks the last real
        // year, which is the current one, because «все» is always last.
        _год = Годы.FirstOrDefault(г => г.Подпись == был) ?? Годы[^2];
        OnPropertyChanged(nameof(Год));
    }

    /// <summary>
    /// Unknown ids fall back to "?" and gray, so a plate whose meaning was removed still renders.
    /// </summary>
    private string ИмяСмысла(Guid ид) => _смыслы.TryGetValue(ид, out var сч) ? сч.Имя : "?";
    private IBrush КистьСмысла(Guid ид) => new ImmutableSolidColorBrush(_смыслы.TryGetValue(ид, out var сч) ? сч.Цвет : Colors.Gray);

    /// <summary>Тот же цвет, только просвечивает.</summary>
    private static IBrush Слой(Color цвет, byte прозрачность)
        => new ImmutableSolidColorBrush(Color.FromArgb(прозрачность, цвет.R, цвет.G, цвет.B));
    /// <summary>
    /// A colour code that does not parse gets a fixed fallback colour instead of throwing.
    /// </summary>
    private static Color Цвет(string код) => Color.TryParse(код, out var к) ? к : Color.FromRgb(141, 134, 119);

    // ---- картина ---------------------------------------------------------

    private void Собрать()
    {
        var доли = _картина.Доли;
        // ToDictionary throws on duplicate meaning ids. The lookups below also require every
        // share's Ид to be present here.
        _смыслы = _картина.Смыслы.ToDictionary(с => с.Ид, с => (с.Название, Цвет(с.Цвет), Значки.ГлубинаЗначки.Смысла(с.Значок)));
        var всего = доли.Всего;
        var был = _выбрано?.Ид;

        Смыслы.Clear();
        foreach (var кусок in доли.Смыслы)
        {
            var (_, цвет, значок) = _смыслы[кусок.Ид];
            Смыслы.Add(new ПлиткаСмысла
            {
                Ид = кусок.Ид,
                Название = кусок.Название,
                Значок = значок,
                Кисть = new ImmutableSolidColorBrush(цвет),
                ФонКруга = Слой(цвет, 0x30),
                Итог = $"{Кратко(кусок.Сумма)} · {Процент(кусок.Сумма, всего)}",
                ЭтоКисть = кусок.Ид == Кисть,
            });
        }
        // Краска осталась на смысле, которого больше нет в картине: кисть
        // красила бы невидимым цветом — лучше снять.
        if (Кисть is { } кр && !_смыслы.ContainsKey(кр)) { _кисть = null; }

        var статьи = _картина.Статьи.ToDictionary(с => с.Ид);
        // ToLookup returns an empty group for a missing key, so leaves need no check. Guid.Parse
        // throws on a malformed parent id.
        var дети = _картина.Статьи.Where(с => с.РодительИд is not null).ToLookup(с => Guid.Parse(с.РодительИд!));
        var корни = _картина.Статьи.Where(с => с.РодительИд is null).ToList();

        Ветки.Clear();
        foreach (var ветвь in корни.OrderByDescending(с => с.Сумма).ThenBy(с => с.Название))
        {
            var потомки = new List<(СтатьяГлубины Статья, string Глубина)>();
            // Walks the tree depth-first and adds one "·" per level, so a grandchild of the root
            // is labelled "··name".
            void Обойти(СтатьяГлубины статья, string глубина)
            {
                foreach (var дитя in дети[статья.Ид].OrderByDescending(с => с.Сумма).ThenBy(с => с.Название))
                {
                    потомки.Add((дитя, глубина + "·"));
                    Обойти(дитя, глубина + "·");
                }
            }
            Обойти(ветвь, string.Empty);
            var пусто = потомки.Count == 0;
            // The flat list is re-sorted by sum across all levels, so rows are ordered by amount
            // rather than by tree position.
            var плашки = потомки.Select(п => Плашка(п.Статья, ВидПлашкиГлубины.Норма, п.Статья.Сумма, п.Глубина)).OrderByDescending(п => п.Сумма).ThenBy(п => п.Название).ToList();
            // A root with no descendants becomes a Лист plate.
            Ветки.Add(new ВеткаГлубины(Плашка(ветвь, пусто ? ВидПлашкиГлубины.Лист : ВидПлашкиГлубины.Норма, ветвь.Сумма, null), плашки));
        }

        Сосуды.Clear();
        foreach (var с in _картина.Счета.OrderByDescending(с => с.Оборот).ThenBy(с => с.Название))
        {
            Сосуды.Add(Сделать(с.Ид, ВидПлашкиГлубины.Счёт, с.Название, с.Название, с.Приток, с.Свой, с.Свой, подсказка: с.Подсказка));
        }

        // Expanded state is remembered by the head's Ид so that rebuilding does not collapse the
        // heaps the user opened.
        var раскрытые = Кучи.Where(к => к.Раскрыта).Select(к => к.Голова.Ид).ToHashSet();
        Кучи.Clear();
        foreach (var куча in корни.Where(ЭтоКуча))
        {
            var н = new List<ПлашкаГлубины>();
            Обход(куча, ref н);
            н = н.OrderByDescending(с => с.Сумма).ThenBy(с => с.Название).ToList();
            // Only non-zero goods count towards the "разнесено X из Y" figure.
            var помечены = н.Where(с => с.Сумма != 0).ToList();
            var оборот = Оборот(куча);
            var голова = Сделать(куча.Ид, ВидПлашкиГлубины.Ветка, куча.Название, куча.ПутьИмён, оборот, куча.Свой, куча.Смысл,
                подсказка: new ПодсказкаСмысла(ВидПодсказки.ВеткаКучи, null, "Ветка импорта: смысл ставится каждому товару, а не ветке целиком."));
            Кучи.Add(new КучаГлубины
            {
                Голова = голова,
                Товары = н,
                Раскрыта = раскрытые.Contains(куча.Ид),
                Пояснение = $"{н.Count} {Товаров(н.Count)} · {Кратко(оборот)} {ГодСловами} · разнесено {помечены.Count(с => с.Смысл is not null)} из {помечены.Count} · смысл ставится товару",
            });
        }

        // Every root that has children also gets a head-only heap with no Товары.
        foreach (var куча in корни.Where(с => дети[с.Ид].Any()))
        {
            Кучи.Add(new КучаГлубины { Голова = Плашка(куча, ВидПлашкиГлубины.Статья, куча.Сумма, null), Пояснение = "траты вперемешку — смысл ставится записям, поправкой у строки" });
        }

        var фигура = ФигураСмыслов.Построить(доли.Смыслы.Select(с => с.Сумма).ToList(), доли.Неразнесено);

        // Одинаковые точки подряд в след не попадают, а хранится он не длиннее
        // сорока точек. Год в ключе: иначе прыжок между годами протянул бы
        // траекторию через оба.
        var для = (_год.С, _год.По, string.Join(",", _картина.Смыслы.Select(с => с.Ид)));
        // A change of year range or meaning set starts a fresh trail.
        if (для != _следДля) { _след.Clear(); _следДля = для; }
        if (фигура.Точка is { } к)
        {
            // A point is appended only if its Manhattan distance from the last point exceeds 1e-6.
            // Past 40 points the oldest is dropped.
            if (_след.Count == 0 || Math.Abs(_след[^1].X - к.X) + Math.Abs(_след[^1].Y - к.Y) > 1e-6)
            {
                _след.Add(к);
                if (_след.Count > 40) { _след.RemoveAt(0); }
            }
        }

        var заявлено = СобратьНамерение(доли);
        ТочкаФигуры? фокус = null;
        if (заявлено is { } нам && фигура.Точка is { } факт)
        {
            var центр = new ТочкаФигуры((нам.X + факт.X) / 2, (нам.Y + факт.Y) / 2);
            // The zoom covers half the distance between the declared and actual points plus a 0.1
            // margin. For example, (0,0) and (0.6,0.8) are 1 apart, giving ЛупаДо(0.6).
            var нужна = ФигураСмыслов.ЛупаДо(Math.Sqrt((нам.X - факт.X) * (нам.X - факт.X) + (нам.Y - факт.Y) * (нам.Y - факт.Y)) / 2 + 0.1);
            if (нужна > 1) { фигура = фигура with { Лупа = нужна }; фокус = центр; }
            else { фигура = фигура with { Лупа = Math.Min(фигура.Лупа, ФигураСмыслов.ЛупаДо(нам.Удаление)) }; }
        }

        Фигура = new КартинаФигуры(
            фигура, [.. доли.Смыслы.Select(с => new ВершинаФигуры(с.Название, Процент(с.Сумма, всего), _смыслы[с.Ид].Цвет, _смыслы[с.Ид].Значок))],
            [.. _след], Смесь(доли))
        { Заявлено = заявлено, Фокус = фокус };

        var полоса = new List<ДоляПолосы>();
        полоса.AddRange(доли.Смыслы.Select(с => new ДоляПолосы(с.Сумма, _смыслы[с.Ид].Цвет)));
        // Negative unallocated amounts are clamped to zero. The null colour marks the unallocated
        // segment.
        полоса.Add(new ДоляПолосы(Math.Max(0L, доли.Неразнесено), null));
        Полоса = полоса;

        Ступени.Clear();
        // The ceiling is at least 1, so the divisions below never divide by zero. For sums 300 and
        // 100 with 50 unallocated, the widths are 1.0, 0.333 and 0.167.
        var потолок = Math.Max(1, доли.Смыслы.Select(с => с.Сумма).Append(доли.Неразнесено).Max());
        // The unallocated step is added first and only when it is positive. The meanings follow in
        // reverse share order.
        if (доли.Неразнесено > 0) { Ступени.Add(new СтупеньГлубины("не разнесено", доли.Неразнесено / (double)потолок, null, Кратко(доли.Неразнесено), Процент(доли.Неразнесено, всего))); }
        foreach (var с in доли.Смыслы.AsEnumerable().Reverse())
        { Ступени.Add(new СтупеньГлубины(с.Название, Math.Max(0L, с.Сумма) / (double)потолок, _смыслы[с.Ид].Цвет, Кратко(с.Сумма), Процент(с.Сумма, всего))); }

        // Reselects by Ид across all rebuilt plates. If the plate no longer exists, the selection
        // becomes null.
        Выбрано = был is null ? null : Все().FirstOrDefault(с => с.Ид == был);

        // These properties are computed from the rebuilt collections, so they are raised only
        // after everything above is done.
        foreach (var св in new[] { nameof(ЕстьСмыслы), nameof(МастерскаяСоСмыслами), nameof(МастерскаяБезСмыслов),
            nameof(МожноПредложить), nameof(МожноДобавитьСмысл), nameof(ПодписьСмыслов), nameof(Кисть), nameof(ПояснениеКисти),
            nameof(ЕстьСосуды), nameof(ЕстьКучи), nameof(ПодписьСтатей), nameof(СЧегоНачать),
            nameof(ГодСловами), nameof(ПотокТекст), nameof(ПотокПодпись), nameof(РазнесеноТекст), nameof(НеразнесеноТекст) })
        { OnPropertyChanged(св); }
    }

    /// <summary>
    /// Examples: 1 and 21 give "товар"; 22 gives "товара"; 5, 11 and 12 give "товаров".
    /// </summary>
    private static string Товаров(int n)
        => n % 10 == 1 && n % 100 != 11 ? "товар" : n % 10 is >= 2 and <= 4 && n % 100 is < 12 or > 14 ? "товара" : "товаров";

    /// <summary>Плашка статьи картины; глубина — точки уровня перед названием.</summary>
    private ПлашкаГлубины Плашка(СтатьяГлубины статья, ВидПлашкиГлубины вид, long сумма, string? глубина)
        => Сделать(статья.Ид, вид, глубина + статья.Название, статья.ПутьИмён, сумма, статья.Свой, статья.Смысл,
            статья.ОтКого, статья.Подсказка, статья.Куча, статья.СПоправкой);

    /// <summary>
    /// Matching is done on the text of the parent id, so РодительИд must use the same form that
    /// Guid.ToString produces.
    /// </summary>
    private IEnumerable<СтатьяГлубины> Дети(СтатьяГлубины статья) => _картина!.Статьи.Where(с => с.РодительИд == статья.Ид.ToString());

    /// <summary>Товары кучи: все её потомки плашками статей.</summary>
    private void Обход(СтатьяГлубины статья, ref List<ПлашкаГлубины> н)
    {
        // Every descendant is added, not just direct children. The scan over all articles is
        // repeated for each node.
        foreach (var дитя in Дети(статья))
        {
            н.Add(Плашка(дитя, ВидПлашкиГлубины.Статья, дитя.Сумма, null));
            Обход(дитя, ref н);
        }
    }

    /// <summary>Сумма статьи вместе со всеми потомками.</summary>
    private long Оборот(СтатьяГлубины статья) => статья.Сумма + Дети(статья).Sum(Оборот);

    /// <summary>
    /// Each branch root comes before its rows, and each heap head comes before its goods. Vessels
    /// sit between the branches and the heaps.
    /// </summary>
    private IEnumerable<ПлашкаГлубины> Все() => Ветки.SelectMany(в => в.Статьи.Prepend(в.Корень)).Concat(Сосуды).Concat(Кучи.SelectMany(к => к.Товары.Prepend(к.Голова)));
}
