/*
 * Rebuilds the depth tab's climate section from a fresh database context. It produces epoch rows
 * with their span and average monthly flow, composition breaks the user has not hidden, a figure
 * of years with declared points, per-year share ladders and summary texts. ПеречитатьКлимат is the
 * central refresh. ПравитьЭпохи runs an epoch edit inside an undo journal scope and then calls it.
 * НеТоПерелом only removes a break row and records its month in _неТо, so later refreshes keep
 * skipping it.
 */
using System.Globalization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;

namespace CybeRio.App.ViewModels;

/// <summary>Закладка Глубины: эпохи и переломы ломаной, фигуры и лестницы лет с заявленным.
/// Эпохи правятся прямо из строк сравнения; «не то» прячет перелом, в расчёты ничего не лезет.</summary>
public sealed partial class ГлубинаМодель : ObservableObject
{
    private void ПеречитатьКлимат()
    {
        // The key is taken before any reading and handed back to Посчитано as the last step, so
        // the computed result is tied to the moment this refresh began.
        Свежесть.Ключ свежесть = _свежестьКлимата.Начать();
        var намеренияПоГоду = new Dictionary<int, НамерениеСмыслов>();
        КартинаКлимата климат;
        IReadOnlyList<Эпоха> эпохи;
        // All database reads, including the per-year intentions, happen inside this block because
        // the context is disposed afterwards; everything below works on the built picture only.
        using (var db = _сессия.СоздатьКонтекст())
        {
            var смыслы = new СлужбаСмыслов(db);
            климат = new СлужбаКлимата(db, Сегодня, смыслы).Построить();
            foreach (ГодКлимата годК in климат.Годы)
                намеренияПоГоду[годК.Год] = смыслы.Намерение(new DateOnly(годК.Год, 1, 1), new DateOnly(годК.Год, 12, 31), Сегодня);
        }

        _климат = климат;
        if (_спиральЗапас) ПрочитатьЗапас();
        else _запас = null;
        ЭпохиКлимата.Clear();
        эпохи = климат.Эпохи;
        for (int i = 0; i < эпохи.Count; i++)
        {
            Эпоха эпоха = эпохи[i];
            DateOnly? следующая = i + 1 < эпохи.Count ? эпохи[i + 1].Начало : null;
            // An epoch ends the day before the next one starts, or today for the last one.
            DateOnly по = следующая is { } с ? с.AddDays(-1) : Сегодня;
            // Inclusive month count, clamped to at least 1 for the division below. Example: start
            // 2021-03-10 and end 2022-01-04 give 12 + 1 - 3 + 1 = 11 months.
            int месяцев = Math.Max(1, (по.Year - эпоха.Начало.Year) * 12 + по.Month - эпоха.Начало.Month + 1);
            // Only weeks starting inside the epoch count, and negative week sums are treated as
            // zero.
            long поток = климат.Недели.Where(н => н.С >= эпоха.Начало && н.С <= по).Sum(н => Math.Max(0, н.Сумма));
            // The label's end month is the month before the next epoch's start month, not the
            // month of по.
            string говоритОбОкончании = следующая is { } из ? $" по {из.AddMonths(-1):MM.yyyy}" : " по сей день";
            ЭпохиКлимата.Add(new СтрокаЭпохи(
                эпоха.Ид,
                эпоха.Название,
                эпоха.Начало,
                $"с {эпоха.Начало:MM.yyyy}{говоритОбОкончании} · {Длительность(месяцев)}",
                $"в среднем {Кратко(поток / месяцев)} в месяц",
                new Avalonia.Media.Immutable.ImmutableSolidColorBrush(ЦветаЭпох[i % ЦветаЭпох.Length])));
        }

        // The colour index uses the same modulo as the rows above, so epoch i gets the same colour
        // in the list and on the spiral.
        ЭпохиСпирали = [.. эпохи.Select((э, i) => new ЭпохаСпирали(э.Начало, ЦветаЭпох[i % ЦветаЭпох.Length]))];
        Переломы.Clear();
        // Months marked «не то» are filtered here, which keeps hidden breaks hidden across
        // rereads.
        foreach (ПереломСостава перелом in климат.Переломы.Where(п => !_неТо.Contains(п.Месяц)))
        {
            string перемены = string.Join(", ", перелом.Перемены.Take(3).Select(в => $"«{в.Ветка}» {Доля(в.Было)} → {Доля(в.Стало)}"));
            Переломы.Add(new СтрокаПерелома(
                перелом.Месяц,
                $"Перелом с {МесяцыРод[перелом.Месяц.Month - 1]} {перелом.Месяц.Year}",
                перемены,
                $"год после не похож на год до: переехало {Доля(перелом.Сила)} потока"));
        }

        НеделиСпирали = климат.Недели;
        OnPropertyChanged(nameof(КрупноеСпирали));

        // Фигуры лет: точка «как вышло» у каждого года своя; неполный последний год — со звёздочкой.
        List<ГодКлимата> полныеИВсе = [.. климат.Годы.Where(г => г.Доли.Всего > 0)];
        if (полныеИВсе.Count > 0)
        {
            // The last year with a positive total supplies the figure's shape and its vertices.
            ГодКлимата последний = полныеИВсе[^1];
            ФигураСмыслов фигура = ФигураСмыслов.Построить(последний.Доли.Смыслы.Select(д => д.Сумма).ToList(), последний.Доли.Неразнесено);
            List<ТочкаФигуры?> фигурыЛет = [.. полныеИВсе.Select(г => ФигураСмыслов.Построить(г.Доли.Смыслы.Select(д => д.Сумма).ToList(), г.Доли.Неразнесено).Точка)];
            List<ТочкаФигуры> точкиИсты = [];
            List<string> подписи = [];
            List<ТочкаФигуры?> заявлено = [];
            // Заявленное рукой — одно на все годы; без него у каждого года с бюджетом свой ромбик.
            bool общаяРукой = намеренияПоГоду.Values.Any(н => н.Откуда == ОткудаНамерение.Рукой && н.Есть);
            List<(ГодКлимата Год, НамерениеСмыслов Н)> ленты = [];
            for (int i = 0; i < полныеИВсе.Count; i++)
            {
                ТочкаФигуры? ист = фигурыЛет[i];
                // A year without a figure point is skipped entirely, so точкиИсты, подписи and
                // заявлено stay index-aligned.
                if (ист is not { } точкаИста)
                    continue;
                точкиИсты.Add(точкаИста);
                // The asterisk appears only on the final listed year, and only if that year is
                // incomplete.
                подписи.Add(полныеИВсе[i].Год.ToString(CultureInfo.InvariantCulture) + (полныеИВсе[i].Неполный && i == полныеИВсе.Count - 1 ? "*" : string.Empty));
                НамерениеСмыслов? н = намеренияПоГоду.GetValueOrDefault(полныеИВсе[i].Год);
                // When a shared hand-set intention exists, per-year declared points are
                // suppressed.
                bool заявлен = н is { Есть: true } && !общаяРукой;
                ТочкаФигуры? пост = заявлен ? ФигураСмыслов.Построить(н!.Смыслы.Select(с => с.Сумма).ToList(), н.Неразнесено).Точка : null;
                заявлено.Add(пост);
                if (заявлен)
                    ленты.Add((полныеИВсе[i], н!));
            }
            // Стрелка: заданное рукой, а без него — заявленное последнего года.
            ТочкаФигуры? стрелка = null;
            if (общаяРукой)
            {
                НамерениеСмыслов намерение = намеренияПоГоду.Values.First(н => н.Откуда == ОткудаНамерение.Рукой && н.Есть);
                стрелка = ФигураСмыслов.Построить(намерение.Смыслы.Select(с => с.Сумма).ToList(), намерение.Неразнесено).Точка;
            }
            else if (заявлено.Count > 0)
            {
                // The last declared point becomes the arrow and is cleared from the trail so it is
                // not drawn twice. It may itself be null, leaving no arrow.
                стрелка = заявлено[^1];
                заявлено[^1] = null;
            }
            // The centre is the mean of the actual points, or the origin when there are none.
            ТочкаФигуры середина = точкиИсты.Count == 0
                ? new ТочкаФигуры(0, 0)
                : new ТочкаФигуры(точкиИсты.Average(т => т.X), точкиИсты.Average(т => т.Y));
            var все = точкиИсты.Concat(заявлено.OfType<ТочкаФигуры>()).ToList();
            if (стрелка is { } стр) все.Add(стр);
            // This is the largest distance from the centre over actual, declared and arrow points,
            // or 1 when there are no points.
            double наибольшее = все.Count == 0 ? 1 : все.Max(т => Math.Sqrt((т.X - середина.X) * (т.X - середина.X) + (т.Y - середина.Y) * (т.Y - середина.Y)));
            // Magnification is floor(0.8 / distance), clamped to 1–4, and the 0.05 floor avoids
            // dividing by zero. Examples: 0.25 gives 3, 0.1 gives 8 and then 4, 0.5 gives 1.
            int лупа = Math.Clamp((int)Math.Floor(0.8 / Math.Max(0.05, наибольшее)), 1, 4);
            // A figure without a point always gets Лупа 1; Пятно is reset to empty.
            ФигураЛет = new КартинаФигуры(фигура with { Лупа = фигура.Точка is null ? 1 : лупа, Пятно = [] },
                [.. последний.Доли.Смыслы.Select(д => new ВершинаФигуры(
                    д.Название,
                    Процент(д.Сумма, последний.Доли.Всего),
                    _смыслы.TryGetValue(д.Ид, out var с) ? с.Цвет : Colors.Gray,
                    _смыслы.TryGetValue(д.Ид, out var з2) ? з2.Значок : Значки.Папка))],
                точкиИсты, Смесь(последний.Доли))
            {
                ПодписиСледа = подписи,
                Фокус = лупа > 1 ? середина : null,
                Заявлено = стрелка,
                ЗаявленоСледа = заявлено.Any(з => з is not null) ? заявлено : null,
            };
            КлиматЗаявлено = СловаЗаявленногоЛет(общаяРукой, ленты, полныеИВсе.Count);
            ЛестницыЛет = [.. полныеИВсе.Select(г => new ЛестницаГода(
                г.Год,
                г.Неполный,
                [.. г.Доли.Смыслы.Select(д => (
                    (double)Math.Max(0L, д.Сумма) / Math.Max(1L, г.Доли.Всего),
                    _смыслы.TryGetValue(д.Ид, out var с) ? с.Цвет : Colors.Gray))],
                (double)Math.Max(0L, г.Доли.Неразнесено) / Math.Max(1L, г.Доли.Всего)))];
            // The summary prefers the first and last complete years, falling back to the first and
            // last listed ones when all are incomplete.
            ГодКлимата первый = полныеИВсе.FirstOrDefault(г => !г.Неполный) ?? полныеИВсе[0];
            ГодКлимата последнийО = полныеИВсе.LastOrDefault(г => !г.Неполный) ?? полныеИВсе[^1];
            string текстЭпох = ЭпохиКлимата.Count > 0 ? $" · эпох: {ЭпохиКлимата.Count}" : string.Empty;
            string текстДо1900 = _до1900 > 0 ? $" · записей с датой раньше 1900 года: {_до1900} — не в счёте" : string.Empty;
            // The second year's flow is appended only when it differs from the first year.
            КлиматИтог = $"{ЛетСловами(климат.ЛетЗаписей)} записей · поток за год: {первый.Год} — {Кратко(первый.Доли.Всего)}{(последнийО.Год == первый.Год ? string.Empty : $", {последнийО.Год} — {Кратко(последнийО.Доли.Всего)}")}{текстЭпох}{текстДо1900}";
        }
        else
        {
            ФигураЛет = null;
            ЛестницыЛет = [];
            КлиматИтог = "Записей пока нет — климату не из чего складываться.";
            КлиматЗаявлено = string.Empty;
        }

        string[] медленные = [
            nameof(ЕстьЭпохи), nameof(ЕстьПереломы), nameof(НетНиЭпохНиПереломов),
            nameof(КлиматМалоИстории), nameof(КлиматЕсть), nameof(КлиматМалоИсторииТекст),
            nameof(НеделяТекст), nameof(ЕстьНеделя), nameof(ПодвалКлиматаВиден)];
        // These properties are derived from the state set above, so they are notified only after
        // everything is assigned.
        foreach (string изменившееся in медленные)
            OnPropertyChanged(изменившееся);
        _свежестьКлимата.Посчитано(свежесть);
    }

    /// <summary>Правка эпох из строки сравнения: журнал отмены плюс перечитывание закладки;
    /// почему не получилось — возвращается.</summary>
    public string? ПравитьЭпохи(string что, Func<СлужбаЭпох, ИтогЗаписи> правка, Guid? ид = null, string? имя = null)
    {
        ИтогЗаписи итог;
        using (var db = _сессия.СоздатьКонтекст())
        {
            using (var отмена = ЖурналОтмены.Начать(что))
            {
                // The edited subject is registered in the journal before the edit runs.
                отмена.Предмет<Эпоха>(ид, имя ?? string.Empty);
                итог = правка(new СлужбаЭпох(db));
            }
        }

        // Rereading happens after both scopes are disposed, so the tab is rebuilt even when the
        // edit was rejected.
        ПеречитатьКлимат();
        // Returns null on success; otherwise returns the objection texts joined with spaces.
        return итог.Удалось ? null : string.Join(" ", итог.Возражения.Select(в => в.Текст));
    }

    /// <summary>«Не то»: перелом прячется с экрана. Правит собственный список, не эпохи.</summary>
    public void НеТоПерелом(СтрокаПерелома перелом)
    {
        // The month is remembered so the next reread filters this break out as well.
        _неТо.Add(перелом.Месяц);
        Переломы.Remove(перелом);
        // Only the break list changed, so only the properties that depend on it are notified.
        OnPropertyChanged(nameof(ЕстьПереломы));
        OnPropertyChanged(nameof(НетНиЭпохНиПереломов));
    }

    /// <summary>Слова про заявленное — из того же, чем рисуется: одно на все годы задано рукой
    /// или по году на бюджет года.</summary>
    private static string СловаЗаявленногоЛет(bool рукой, List<(ГодКлимата Год, НамерениеСмыслов Н)> лет, int всегоЛет)
    {
        if (рукой)
            return "Ромбик — заявленное, как вы задали рукой: одно на все годы, стрелка — к этому году.";
        if (лет.Count == 0)
            return "Ромбиков нет: ни у одного года нет бюджета. Заявленное появится у лет, где он есть, а у этого года — и у целей накоплений со сроком.";
        string отрезками = лет.Any(л => л.Н.ЦелиЗаОтрезок > 0) ? "бюджет года и цели накоплений" : "бюджет года";
        // The genitive after «у N» is «года» when N ends in 1 but not 11 (1, 21), and «лет»
        // otherwise (2, 11).
        string про = $"Ромбики — заявленное у {лет.Count} {(лет.Count % 10 == 1 && лет.Count % 100 != 11 ? "года" : "лет")} из {всегоЛет} ({отрезками}), пунктир — к тому, как вышло.";
        var расхождения = лет
            .Select(л => (л.Год.Год, Разница: л.Н.Расхождения(л.Год.Доли)))
            .Where(м => м.Разница.Count > 0)
            .Select(м => (м.Год, м.Разница, Сумма: м.Разница.Sum(р => Math.Abs(р.Разница)) / 2))
            .ToList();
        // Fewer than two differing years leave no best and worst to contrast, so only the base
        // sentence is returned.
        if (расхождения.Count < 2) return про;
        var лучшее = расхождения.MinBy(м => м.Сумма);
        var худшее = расхождения.MaxBy(м => м.Сумма);
        // The worst year is illustrated by the first entry of its difference list.
        var р = худшее.Разница[0];
        return про + $" Ближе всего к задуманному — {лучшее.Год} (разошлось на {Пункты(лучшее.Сумма)}), дальше всего — {худшее.Год}: «{р.Название}» задумано {Доля(р.Заявлено)}, на деле {Доля(р.НаДеле)}.";
    }

    /// <summary>Доля округлённо до целого процента.</summary>
    private static string Доля(double д) => Math.Round(д * 100).ToString("0", CultureInfo.GetCultureInfo("ru-RU")) + " %";
}
