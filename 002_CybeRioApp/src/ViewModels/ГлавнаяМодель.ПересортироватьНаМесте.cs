/*
 * Reorders the already loaded register (Реестр) by the chosen column without rereading the
 * database, and draws the sort arrows in column headers. Rows come in records: a record row
 * followed by its part rows. ПоЗаписям cuts rows into such records, and Разложить orders whole
 * records, so parts never leave their record. The file also holds the column-visibility and
 * capital-strip properties, the tooltip for the filtered account's share of capital, and the
 * wiring of the undo and redo stacks to the window, their menu items and the undo banner.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Core.Сущности;
using CybeRio.Data.Отмена;
using CybeRio.Data.Открытие;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлавнаяМодель : ObservableObject
{
    /// <summary>Пересортировать уже загруженный реестр, не перечитывая базу. Возвращает false, если в реестре есть
    /// заголовки обычных дней — тогда нужна полная перестройка.</summary>
    private bool ПересортироватьНаМесте()
    {
        // Only the plans and forward headers can be rebuilt here. Any other header is a day
        // header, and reordering could not keep its rows under it.
        var заголовки = Реестр.Where(с => с.Заголовок).ToList();
        if (заголовки.Any(с => с.День != ДеньПланов && с.День != ДеньВперёд))
            return false;

        // OrderBy is stable and Разложить sorts with stable LINQ ordering. Putting records in
        // Порядок first means records that tie on the chosen field keep their stored order.
        List<СтрокаРеестра> ПоСборке(List<СтрокаРеестра> строки) =>
            ПоЗаписям(строки).OrderBy(к => к[0].Порядок).SelectMany(к => к).ToList();

        var планы = new List<СтрокаРеестра>();
        var вперёд = new List<СтрокаРеестра>();
        var прочие = new List<СтрокаРеестра>();
        // Each record goes to a bucket by its first row only, so its parts always move with it.
        // Headers are left out here and put back by hand below.
        foreach (var запись in ПоЗаписям(Реестр.Where(с => !с.Заголовок)))
        {
            var первая = запись[0];
            var куда = первая.План ? планы
                : первая.ОперацияИд is Guid ид && _идыВперёд.Contains(ид) ? вперёд
                : прочие;
            куда.AddRange(запись);
        }

        // Rebuilt layout: plans header, plans, forward header, forward records, then everything
        // else. A header that was absent is not added.
        var новые = new List<СтрокаРеестра>(Реестр.Count);
        var заголовокПланов = заголовки.FirstOrDefault(с => с.День == ДеньПланов);
        if (заголовокПланов != null)
            новые.Add(заголовокПланов);
        новые.AddRange(Разложить(ПоСборке(планы)));
        var заголовокВперёд = заголовки.FirstOrDefault(с => с.День == ДеньВперёд);
        if (заголовокВперёд != null)
            новые.Add(заголовокВперёд);
        новые.AddRange(Разложить(ПоСборке(вперёд)));
        новые.AddRange(Разложить(ПоСборке(прочие)));

        // The selection is taken by operation id before the replace and found again by that id
        // afterwards. If the operation is no longer present, or the selected row had no id, the
        // selection is cleared.
        var выбранныйИд = Выбранная?.ОперацияИд;
        Реестр.Заменить(новые);
        Выбранная = выбранныйИд is Guid ид2 ? Реестр.FirstOrDefault(с => с.ОперацияИд == ид2) : null;
        ВстатьВКонецТаблицы();
        return true;
    }

    /// <summary>Стрелка направления сортировки у заголовка столбца таблицы.</summary>
    public string СтрелкаСортировки(ПолеСортировки поле)
    {
        // The arrow shows only in table view and only on the active column. ▼ means descending.
        if (Таблицей && _сортировка.Поле == поле)
            return _сортировка.Убывание ? " ▼" : " ▲";
        return string.Empty;
    }

    public string СтрелкаДаты => СтрелкаСортировки(ПолеСортировки.Дата);
    public string СтрелкаСтатьи => СтрелкаСортировки(ПолеСортировки.Статья);
    public string СтрелкаПроекта => СтрелкаСортировки(ПолеСортировки.Проект);
    public string СтрелкаМеста => СтрелкаСортировки(ПолеСортировки.Где);
    public string СтрелкаСчёта => СтрелкаСортировки(ПолеСортировки.Счёт);
    public string СтрелкаКто => СтрелкаСортировки(ПолеСортировки.Кто);
    public string СтрелкаКому => СтрелкаСортировки(ПолеСортировки.Кому);
    public string СтрелкаПримечания => СтрелкаСортировки(ПолеСортировки.Примечание);
    public string СтрелкаРасхода => СтрелкаСортировки(ПолеСортировки.Расход);
    public string СтрелкаДохода => СтрелкаСортировки(ПолеСортировки.Доход);

    /// <summary>
    /// The arrow properties are computed and have no backing fields, so bindings see a new sort
    /// only when these change notifications are raised.
    /// </summary>
    private void ОбъявитьСтрелки()
    {
        foreach (var имя in new[]
                 {
                     nameof(СтрелкаДаты), nameof(СтрелкаСтатьи), nameof(СтрелкаПроекта), nameof(СтрелкаМеста),
                     nameof(СтрелкаСчёта), nameof(СтрелкаКто), nameof(СтрелкаКому), nameof(СтрелкаПримечания),
                     nameof(СтрелкаРасхода), nameof(СтрелкаДохода),
                 })
            OnPropertyChanged(имя);
        ОбъявитьЗаголовки();
    }

    /// <summary>Строки записей кусками: запись и следующие за ней части.</summary>
    private static List<List<СтрокаРеестра>> ПоЗаписям(IEnumerable<СтрокаРеестра> строки)
    {
        // A part row extends the last chunk. Example: A, a1, a2, B, b1, where the lowercase rows
        // are parts, gives [A,a1,a2] and [B,b1]. A part row at the very start has no chunk to
        // join, so it opens its own chunk.
        var куски = new List<List<СтрокаРеестра>>();
        foreach (var строка in строки)
        {
            if (строка.ЭтоЧасть && куски.Count > 0)
                куски[^1].Add(строка);
            else
                куски.Add(new List<СтрокаРеестра> { строка });
        }
        return куски;
    }

    /// <summary>Порядок записей по выбранному полю сортировки; части остаются под своей записью.</summary>
    private List<СтрокаРеестра> Разложить(List<СтрокаРеестра> строки)
    {
        static List<СтрокаРеестра> Собрать(IEnumerable<List<СтрокаРеестра>> группы) =>
            группы.SelectMany(к => к).ToList();

        // A record with no day counts as day 0, so it sorts before every dated record in ascending
        // order.
        static int ДеньКуска(List<СтрокаРеестра> кусок) => кусок[0].День?.DayNumber ?? 0;

        var куски = ПоЗаписям(строки);

        List<СтрокаРеестра> Ключом(Func<СтрокаРеестра, string> ключ)
        {
            // Text comparison uses Russian culture rules and ignores case. Ties are broken by day
            // with newer records first, whatever the direction.
            var сравнение = StringComparer.Create(CultureInfo.GetCultureInfo("ru-RU"), true);
            var порядок = _сортировка.Убывание
                ? куски.OrderByDescending(к => ключ(к[0]), сравнение)
                : куски.OrderBy(к => ключ(к[0]), сравнение);
            return Собрать(порядок.ThenByDescending(к => ДеньКуска(к)));
        }

        List<СтрокаРеестра> Числом(Func<СтрокаРеестра, decimal> ключ)
        {
            var порядок = _сортировка.Убывание
                ? куски.OrderByDescending(к => ключ(к[0]))
                : куски.OrderBy(к => ключ(к[0]));
            return Собрать(порядок.ThenByDescending(к => ДеньКуска(к)));
        }

        switch (_сортировка.Поле)
        {
            case ПолеСортировки.Статья:
                return Ключом(с => с.Статья);
            case ПолеСортировки.Проект:
                return Ключом(с => с.Проект);
            case ПолеСортировки.Где:
                return Ключом(с => с.Где);
            case ПолеСортировки.Счёт:
                return Ключом(с => с.Счёт);
            case ПолеСортировки.Кто:
                return Ключом(с => с.Кто);
            case ПолеСортировки.Кому:
                return Ключом(с => с.Кому);
            case ПолеСортировки.Примечание:
                return Ключом(с => с.Примечание);
            case ПолеСортировки.Расход:
                // Each amount is divided by Деньги.Множитель for that row's Знаков. Rows stored
                // with different Знаков then compare as decimal values, not as raw stored
                // integers.
                return Числом(с => (decimal)с.РасходПоказ / (decimal)Деньги.Множитель(с.Знаков));
            case ПолеСортировки.Доход:
                return Числом(с => (decimal)с.ДоходПоказ / (decimal)Деньги.Множитель(с.Знаков));
            // Ascending date is built as the exact mirror of descending. Descending (the default
            // branch) keeps the input order within a day, because the sort is stable. Here the
            // same-day records are reversed by original position. Example: same-day X, Y gives X,
            // Y when descending and Y, X when ascending.
            case ПолеСортировки.Дата when !_сортировка.Убывание:
                return Собрать(куски
                    .Select((к, место) => (к, место))
                    .OrderBy(х => ДеньКуска(х.к))
                    .ThenByDescending(х => х.место)
                    .Select(х => х.к));
            default:
                return Числом(с => с.День?.DayNumber ?? 0);
        }
    }

    public void ОсвежитьСтолбцы()
    {
        // The context lives only for this read and is disposed on return.
        using var контекст = Сессия.СоздатьКонтекст();
        _столбцы = СтолбцыЛенты.Прочитать(контекст);
        ОповеститьСтолбцы();
    }

    private void ОповеститьСтолбцы()
    {
        OnPropertyChanged(nameof(СтолбецГде));
        OnPropertyChanged(nameof(СтолбецСчёт));
        OnPropertyChanged(nameof(СтолбецПримечание));
        OnPropertyChanged(nameof(СтолбецВремя));
        OnPropertyChanged(nameof(СтолбецКто));
        OnPropertyChanged(nameof(СтолбецКому));
        OnPropertyChanged(nameof(СтолбецПроект));
        OnPropertyChanged(nameof(ПроектВторойСтрокой));
    }

    /// <summary>Новые столбцы ленты: объявить и сохранить; смена столбца времени перечитывает реестр.</summary>
    private void СменитьСтолбцы(ВидимостьСтолбцов новые, string имя)
    {
        // Nothing is notified or written when the visibility is unchanged.
        if (_столбцы == новые)
            return;
        // Only the time column changes what is loaded, so only that change schedules a reread.
        // Other columns just notify the one property named by the caller.
        var времяСменилось = !(_столбцы.Время == новые.Время);
        _столбцы = новые;
        OnPropertyChanged(имя);
        using var контекст = Сессия.СоздатьКонтекст();
        СтолбцыЛенты.Записать(контекст, новые);
        if (времяСменилось)
            ПеречитатьПозже();
    }

    public string КапиталРубли
    {
        get => _капиталРубли;
        private set => SetProperty(ref _капиталРубли, value);
    }

    public string КапиталБезЦены
    {
        get => _капиталБезЦены;
        private set
        {
            // ЕстьКапиталБезЦены is raised even when SetProperty reports no change.
            SetProperty(ref _капиталБезЦены, value);
            OnPropertyChanged(nameof(ЕстьКапиталБезЦены));
        }
    }

    public bool ЕстьКапиталБезЦены => _капиталБезЦены.Length > 0;

    public string КапиталКопейки
    {
        get => _капиталКопейки;
        private set => SetProperty(ref _капиталКопейки, value);
    }

    public double ШиринаДенег
    {
        get => _ширинаДенег;
        private set => SetProperty(ref _ширинаДенег, value);
    }

    public double ШиринаТовара
    {
        get => _ширинаТовара;
        private set => SetProperty(ref _ширинаТовара, value);
    }

    /// <summary>Ширина полосы капитала; изменения меньше полупикселя не раскладываются заново.</summary>
    public double ШиринаПолосы
    {
        get => _ширинаПолосы;
        set
        {
            // Negative widths count as 0. A change under half a pixel is dropped, so small layout
            // jitter does not recalculate the five segment widths.
            value = Math.Max(0, value);
            if (Math.Abs(value - _ширинаПолосы) < 0.5)
                return;
            _ширинаПолосы = value;
            РазложитьПолосу();
        }
    }

    private void РазложитьПолосу()
    {
        // Each segment is its share of the strip rounded down to a whole pixel. Example: width 801
        // with share 0.25 gives Floor(200.25) = 200.
        ШиринаДенег = Math.Floor(_ширинаПолосы * _долиПолосы.Item1);
        ШиринаВложений = Math.Floor(_ширинаПолосы * _долиПолосы.Item2);
        ШиринаВещей = Math.Floor(_ширинаПолосы * _долиПолосы.Item3);
        ШиринаТовара = Math.Floor(_ширинаПолосы * _долиПолосы.Item4);
        ШиринаСектораСчёта = Math.Floor(_ширинаПолосы * _долиПолосы.Item5);
    }

    public double ШиринаСектораСчёта
    {
        get => _ширинаСектораСчёта;
        private set => SetProperty(ref _ширинаСектораСчёта, value);
    }

    public string ПодсказкаПолосы
    {
        get => _подсказкаПолосы;
        private set
        {
            // A null tooltip means there is no account sector. ЕстьСекторСчёта is raised only when
            // the tooltip really changed.
            if (SetProperty(ref _подсказкаПолосы, value))
                OnPropertyChanged(nameof(ЕстьСекторСчёта));
        }
    }

    public bool ЕстьСекторСчёта => ПодсказкаПолосы != null;

    /// <summary>Счета, по которым прошла операция.</summary>
    private HashSet<Guid> СчетаЗаписи(Guid операцияИд)
    {
        using var контекст = Сессия.СоздатьКонтекст();
        // The hash set removes duplicates, so an account moved several times by one operation
        // appears once. The query runs before the context is disposed.
        return контекст.Движения
            .AsNoTracking()
            .Where(д => д.ОперацияИд == операцияИд)
            .Select(д => д.СчётИд)
            .ToHashSet();
    }

    /// <summary>Счета под строкой отбора: сам счёт или все счета ветви/группы ниже неё по отступу.</summary>
    private HashSet<Guid> СчетаОтбора(СтрокаСчёта строка)
    {
        var счета = new HashSet<Guid>();
        // A row without an id yields an empty set. A plain account row yields just itself.
        if (строка.Ид is not Guid свой)
            return счета;
        if (!строка.Ветвь && !строка.Группа)
        {
            счета.Add(свой);
            return счета;
        }
        // Walks the rows after this one while they are indented further right, which means they
        // are below it. Only non-group rows are collected, so the branch or group row itself is
        // never in the result.
        for (var i = Счета.IndexOf(строка) + 1; i < Счета.Count && Счета[i].Отступ.Left > строка.Отступ.Left; i++)
        {
            if (Счета[i].Ид is Guid ид && !Счета[i].Группа)
                счета.Add(ид);
        }
        return счета;
    }

    /// <summary>Доля отобранного счёта в капитале и подсказка к ней.</summary>
    private (double, string) СекторСчёта(СрезКапитала срез, long положительное, int знаков, string символ)
    {
        var отбор = _отборСчёта;
        // (0, null) means no sector at all. No account filter, or the "all" filter, hides the
        // sector.
        if (отбор == null || отбор.Всё)
            return (0, null);

        var свои = СчетаОтбора(отбор);
        var доли = срез.Счета.Where(с => свои.Contains(с.Ид)).ToList();
        var вИтоге = доли.Where(с => _составКапитала.Включён(с.Вид)).ToList();
        // Matching accounts exist, but every one of their kinds is switched off in the capital
        // composition.
        if (вИтоге.Count == 0 && доли.Count > 0)
            return (0, отбор.Название + ": не в итоге — этот вид счетов выключен в составе капитала");

        var неВсеВИтоге = вИтоге.Count < доли.Count ? "   ·   часть счетов не в итоге" : string.Empty;
        // No account in the slice matched, so there is no balance today. With totals hidden, the
        // text is masked instead.
        if (вИтоге.Count == 0)
            return (0, ИтогиСкрыты ? отбор.Название + ": •••" : отбор.Название + ": остатка на сегодня нет");

        // A missing base-currency value counts as 0. The share is clamped to 0..1 and is 0 when
        // there is no positive capital. Example: 2500 of 10000 gives 0.25, shown as 25%.
        var сумма = вИтоге.Sum(с => с.ВБазовой.GetValueOrDefault());
        var доля = положительное > 0 ? Math.Clamp((double)сумма / положительное, 0, 1) : 0;
        if (ИтогиСкрыты)
            return (доля, $"{отбор.Название}: •••   ·   {доля:P0} капитала".Replace(" %", "%"));

        string сколько;
        if (вИтоге.Count != 1)
        {
            сколько = $"{Деньги.Показать(сумма, знаков, true)} {символ} на {вИтоге.Count} счетах";
        }
        else
        {
            var одна = вИтоге[0];
            // One account is shown in its own unit and precision. The base-currency equivalent
            // after ≈ is added only when the account was converted and has a base value.
            var пересчёт = одна.Пересчитан && одна.ВБазовой is long вБазовой
                ? " ≈ " + Деньги.Показать(вБазовой, знаков, true) + " " + символ
                : string.Empty;
            сколько = Деньги.Показать(одна.Своё, одна.Знаков, true) + " " + одна.Единица + пересчёт;
        }

        var естьБезЦены = вИтоге.Any(с => с.БезЦены);
        return (доля, $"{отбор.Название}: {сколько}   ·   {доля:P0} капитала".Replace(" %", "%")
                      + (естьБезЦены ? "   ·   часть без цены на сегодня" : string.Empty)
                      + неВсеВИтоге);
    }

    public double ШиринаВложений
    {
        get => _ширинаВложений;
        private set => SetProperty(ref _ширинаВложений, value);
    }

    public double ШиринаВещей
    {
        get => _ширинаВещей;
        private set => SetProperty(ref _ширинаВещей, value);
    }

    public string ПодписьДолей
    {
        get => _подписьДолей;
        private set => SetProperty(ref _подписьДолей, value);
    }

    public string Подвал
    {
        get => _подвал;
        private set => SetProperty(ref _подвал, value);
    }

    /// <summary>Пункты меню «Отменить» и «Сделать ещё раз».</summary>
    public ПунктОтмены ПунктОтмены { get; private set; }

    public event Action<ДействиеОтмены> Отменено;

    private void ПодписатьсяНаОтмену()
    {
        ПунктОтмены = new ПунктОтмены(this);
        // Undo-stack changes are marshalled to the window thread. The cached action names are
        // dropped so labels are rebuilt. The banner is hidden once the action it shows is no
        // longer on top of its stack: the redo top for a redo banner, otherwise the undo top.
        Сессия.Отмена.Изменился += () => ВыполнитьВОкне(() =>
        {
            _названо = null;
            _названоПовтор = null;
            if (ЕстьПлашкаОтмены && _действиеПлашки is { } плашка
                && !ReferenceEquals(_плашкаСПовтором ? Сессия.Отмена.Повторимое : Сессия.Отмена.Последнее, плашка))
                СкрытьПлашкуОтмены();
            OnPropertyChanged(nameof(МожноОтменить));
            OnPropertyChanged(nameof(ПодписьОтмены));
            OnPropertyChanged(nameof(ЧтоОтменится));
            OnPropertyChanged(nameof(МожноПовторить));
            OnPropertyChanged(nameof(ПодписьПовтора));
            OnPropertyChanged(nameof(ЧтоПовторится));
            OnPropertyChanged(nameof(ЕстьОтменаИлиПовтор));
            OnPropertyChanged("ПлашкаСКнопкой");
            OnPropertyChanged(nameof(ПлашкаСПовтором));
            ПунктОтмены.Обновить();
        });
        Сессия.Отмена.Записано += действие =>
        {
            // The section is stored at the moment of recording, outside the marshalled callback,
            // so it is the section that was current when the action was recorded.
            _разделыДействий.AddOrUpdate(действие, new StrongBox<Раздел>(_раздел));
            ВыполнитьВОкне(() =>
            {
                if (НужнаПлашка(действие))
                    ПоказатьПлашкуОтмены(Заглавной(Назвать(действие)), действие, true, false);
                else
                    СкрытьПлашкуОтмены();
            });
        };
    }

    /// <summary>
    /// Undo asks about the latest action. Redo asks about the redoable one and passes true for the
    /// redo direction.
    /// </summary>
    public ВопросОтмены ВопросПередОтменой(ОткудаОтмена откуда) => Вопрос(откуда, Сессия.Отмена.Последнее, false);

    public ВопросОтмены ВопросПередПовтором(ОткудаОтмена откуда) => Вопрос(откуда, Сессия.Отмена.Повторимое, true);
}
