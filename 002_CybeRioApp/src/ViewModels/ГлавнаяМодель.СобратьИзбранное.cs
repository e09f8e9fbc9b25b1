/*
 * Gathers favourite chips from the database, builds the reminder caption for scheduled entries
 * that have come due, and manages the register's filters: it clears them, describes them in one
 * caption and widens them step by step until a requested entry shows up. Filter resets write
 * backing fields directly. They then raise change notifications, run Оповестить and end with
 * Перечитать to reload the register. The hide-totals switch is saved through Настройки before
 * reloading. Column toggles pass a modified copy of the column record to СменитьСтолбцы.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлавнаяМодель : ObservableObject
{
    /// <summary>Собирает кнопки избранного — в базе это поля на записи — и пропускает архивные.</summary>
    private void СобратьИзбранное(КонтекстБазы база)
    {
        // Both collections are emptied first, so calling this again rebuilds the chips rather than
        // appending duplicates.
        ИзбранныеДействия.Clear();
        ИзбранныеОтборы.Clear();
        // Articles and scenarios share one ordering by their ПорядокИзбранного, so they are
        // collected with that key and sorted together. For example, an article with order 2 and a
        // scenario with order 1 show the scenario first. OrderBy is stable, so on equal keys the
        // articles, added first, stay ahead.
        var действия = new List<(int порядок, ЧипИзбранного чип)>();
        foreach (var статья in база.Статьи.AsNoTracking().Where(х => х.Избранное && !х.Архивная).ToList())
            действия.Add((статья.ПорядокИзбранного, new ЧипИзбранного(ВидЧипа.Статья, статья.Ид, статья.Название, статья.Тип)));
        foreach (var сценарий in база.Сценарии.AsNoTracking().Where(х => х.Избранное && !х.Архивный).ToList())
            действия.Add((сценарий.ПорядокИзбранного, new ЧипИзбранного(ВидЧипа.Сценарий, сценарий.Ид, сценарий.Название, null)));
        foreach (var (_, чип) in действия.OrderBy(х => х.порядок))
            ИзбранныеДействия.Add(чип);
        // Accounts form a separate group of filter chips. Group accounts are skipped as well as
        // archived ones, and the sorting is done in the query.
        foreach (var счёт in база.Счета.AsNoTracking().Where(х => х.Избранное && !х.Архивный && !х.ЭтоГруппа)
                                     .OrderBy(х => х.ПорядокИзбранного).ToList())
            ИзбранныеОтборы.Add(new ЧипИзбранного(ВидЧипа.Счёт, счёт.Ид, счёт.Название, null));
        // Both flags are computed from the collection counts, so they have to be raised by hand
        // after the rebuild.
        OnPropertyChanged(nameof(ЕстьИзбранное));
        OnPropertyChanged(nameof(ЕстьОбеГруппыИзбранного));
    }

    /// <summary>Считает, что наступило по расписанию, — для подписи напоминания.</summary>
    private void ПосчитатьНаступившие(КонтекстБазы база)
    {
        // Срок наступает по календарному дню: отложенную на вчера видно сегодня, вот почему сравнение идёт с сегодняшним днём.
        // Одним запросом соединяются операции и движения: сумма берётся по движениям, каждое в своей единице.
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // The join yields one row per movement, so an operation with two movements appears twice.
        // The counts below therefore use Distinct on Ид. Only unconfirmed operations that came
        // from a repetition rule are taken.
        var запросОперации = база.Операции.AsNoTracking();
        var запросДвижения = база.Движения.AsNoTracking();
        var наступившие = (from о in запросОперации
                           join д in запросДвижения on о.Ид equals д.ОперацияИд
                           where !о.Подтверждена && о.ПовторениеИд != null && о.Дата <= сегодня
                           select new { о.Ид, о.Дата, д.Сумма, д.ЕдиницаИд }).ToList();
        // With nothing due the caption is emptied, so the reminder has no text to show.
        if (наступившие.Count == 0)
        {
            СрокиНаступили = string.Empty;
            return;
        }

        var службаКурсов           = new СлужбаКурсов(база);
        // Without a base unit the precision falls back to 2 and the currency label stays empty.
        // Otherwise the symbol is used, or the code when the symbol is an empty string.
        var знакПослеЗапятой = службаКурсов.Базовая?.ЗнаковПослеЗапятой ?? 2;
        var валюта          = службаКурсов.Базовая is { } р ? (р.Символ.Length > 0 ? р.Символ : р.Код) : string.Empty;
        decimal расходов            = 0;
        // Only outflows (negative amounts) are summed. Each is negated and converted to the base
        // unit at the operation's own date. If a conversion returns null, that movement is left
        // out of the total.
        foreach (var н in наступившие.Where(н => н.Сумма < 0))
        {
            if (службаКурсов.ВБазовой(-н.Сумма, н.ЕдиницаИд, н.Дата) is { } ск) расходов += ск;
        }
        // штук counts distinct due operations. простр counts only those dated strictly before
        // today. For example, three due operations with one dated yesterday give штук 3 and простр
        // 1, while an operation dated today is due but not overdue.
        int штук            = наступившие.Select(н => н.Ид).Distinct().Count(),
            простр = наступившие.Where(н => н.Дата < сегодня).Select(н => н.Ид).Distinct().Count();
        // The amount fragment appears only when some outflow converted to a positive total. The
        // total is rounded to a whole long before formatting; decimal Math.Round defaults to
        // banker's rounding.
        СрокиНаступили = $"По правилам календаря наступило: {штук} {CybeRio.Data.Повторения.Расписание.Склонить(штук, "запись", "записи", "записей")}" +
                         (расходов > 0 ? $" на {Деньги.Показать((long)Math.Round(расходов), знакПослеЗапятой, false)} {валюта}" : string.Empty) +
                       (простр > 0 ? $", из них просрочено {простр}" : string.Empty);
    }

    public СтрокаРеестра? ПерваяНаступившая()
    {
        // Строка полосы считает только записи правил (ПосчитатьНаступившие): давние запланированные вручную сюда не идут.
        return Реестр.FirstOrDefault(с => с.ЭтоЗапись && с.ПораПровести && с.ИзПравила);
    }

    public void ПоказатьВсёВремя()
    {
        ОтобратьОтрезок("всё");
    }

    /// <summary>
    /// Each read opens a fresh context and counts every operation in the database, then compares
    /// the count with the ЗаписейДляПлашки threshold.
    /// </summary>
    public bool ДолгоВсёВремя
    {
        get
        {
            using var база = Сессия.СоздатьКонтекст();
            return база.Операции.AsNoTracking().Count() > ЗаписейДляПлашки;
        }
    }

    /// <summary>
    /// Widens to all dates through ВсёВремяНеЗапоминая, which does not go through ОтобратьОтрезок
    /// the way ПоказатьВсёВремя does.
    /// </summary>
    public void ПоказатьВсёВремяНеЗапоминая()
    {
        ВсёВремяНеЗапоминая();
    }

    /// <summary>
    /// Looks only among the rows already loaded into Реестр. It returns false without changing the
    /// selection when the entry is not there.
    /// </summary>
    public bool ВстатьНаЗапись(Guid операцияИд)
    {
        var строка = Реестр.FirstOrDefault(с => с.ЭтоЗапись && с.ОперацияИд == операцияИд);
        if (строка is null)
            return false;
        Выбранная = строка;
        return true;
    }

    /// <summary>
    /// Relaxes the view in steps of growing breadth, re-reading after each step and stopping as
    /// soon as the entry is found. The steps are: expand collapsed plan or forward sections, drop
    /// an account filter that misses the entry, leave the awaiting-reconciliation view, drop the
    /// project filter, widen to all dates, and finally clear every filter.
    /// </summary>
    public bool ПоказатьИВстать(Guid операцияИд, bool датыГотовы = false)
    {
        if (ВстатьНаЗапись(операцияИд))
            return true;

        if (_планыСвёрнуты || _вперёдСвёрнуто)
        {
            _планыСвёрнуты = false;
            _вперёдСвёрнуто = false;
            Перечитать();
            if (ВстатьНаЗапись(операцияИд))
                return true;
        }

        var счёт = _отборСчёта;
        // The account filter is dropped only when none of the entry's accounts belong to it. If
        // they overlap, this filter is not what hides the entry.
        if (счёт is not null && !счёт.Всё && !СчетаЗаписи(операцияИд).Overlaps(СчетаОтбора(счёт)))
        {
            СнятьОтборСчёта();
            Перечитать();
            if (ВстатьНаЗапись(операцияИд))
                return true;
        }

        // When the "all" account row is selected while in awaiting-reconciliation mode, that mode
        // alone can hide the entry.
        if (ЖдущиеСверки && _отборСчёта is { Всё: true })
        {
            ПоказатьВсеСчетаПанели();
            Перечитать();
            if (ВстатьНаЗапись(операцияИд))
                return true;
        }

        if (ЕстьОтборПроекта)
        {
            СнятьОтборПроекта();
            Перечитать();
            if (ВстатьНаЗапись(операцияИд))
                return true;
        }

        // A true датыГотовы means the caller has already set the dates, so only the final reset
        // below may change them.
        if (!датыГотовы)
        {
            ВсёВремяНеЗапоминая();
            if (ВстатьНаЗапись(операцияИд))
                return true;
        }

        // Clears every filter but keeps all-time dates, and returns whether the entry was found
        // after this last attempt.
        СнятьОтбор(true);
        return ВстатьНаЗапись(операцияИд);
    }

    private void ВсёВремяНеЗапоминая()
    {
        _всёВремя = true;
        _отборДат = null;
        OnPropertyChanged(nameof(ОтборДат));
        Оповестить();
        Перечитать();
    }

    /// <summary>
    /// The account filter counts as active either with a specific account chosen or in
    /// awaiting-reconciliation mode.
    /// </summary>
    public bool ЕстьОтборСчёта => ОтборСчёта is { Всё: false } || ЖдущиеСверки;

    public bool ЕстьОтборСтатьи => ОтборСтатьи is { Всё: false };

    public string ОтборСчётаПодпись
    {
        get
        {
            var счёт = ОтборСчёта;
            if (счёт is null || счёт.Всё)
                return ЖдущиеСверки ? "ждут сверки" : string.Empty;
            return счёт.Название;
        }
    }

    public string ОтборСтатьиПодпись => ОтборСтатьи?.Название ?? string.Empty;

    /// <summary>
    /// In awaiting-reconciliation mode with "all" already selected, reassigning the "all" row would
    /// change nothing, so the mode is left instead.
    /// </summary>
    public void СнятьОтборСчёта()
    {
        if (ОтборСчёта is { Всё: true } && ЖдущиеСверки)
        {
            ПоказатьВсеСчетаПанели();
            return;
        }
        ОтборСчёта = Счета.FirstOrDefault(с => с.Всё);
    }

    public void СнятьОтборСтатьи()
    {
        ОтборСтатьи = Статьи.FirstOrDefault(с => с.Всё);
    }

    /// <summary>
    /// Parts are added in a fixed order and joined with a spaced dot. A funnel with zero selected
    /// shows a "none" word instead of 0, and no active filter gives an empty string.
    /// </summary>
    public string ПодписьОтбора
    {
        get
        {
            var части = new List<string>();
            var счёт = ОтборСчёта;
            if (счёт is not null && !счёт.Всё)
                части.Add("счёт: " + счёт.Название);
            else if (ЖдущиеСверки)
                части.Add("счета, ждущие сверки");
            var статья = ОтборСтатьи;
            if (статья is not null && !статья.Всё)
                части.Add("статья: " + статья.Название);
            var проект = ОтборПроекта;
            if (проект is not null && !проект.Всё)
                части.Add("проект: " + проект.Название);
            var вид = ОтборВида;
            if (вид is not null && !вид.Всё)
                части.Add("вид: " + вид.Название);
            if (ЕстьОтборДат)
                части.Add("даты: " + ОтборДатПодпись);
            if (ВоронкаМест.Есть)
                части.Add("места: " + (ВоронкаМест.Отобрано == 0 ? "ни одного" : ВоронкаМест.Отобрано.ToString()));
            if (ВоронкаСтатей.Есть)
                части.Add("статьи: " + (ВоронкаСтатей.Отобрано == 0 ? "ни одной" : ВоронкаСтатей.Отобрано.ToString()));
            if (ВоронкаСчетов.Есть)
                части.Add("счета: " + (ВоронкаСчетов.Отобрано == 0 ? "ни одного" : ВоронкаСчетов.Отобрано.ToString()));
            if (ВоронкаПроектов.Есть)
                части.Add("проекты: " + (ВоронкаПроектов.Отобрано == 0 ? "ни одного" : ВоронкаПроектов.Отобрано.ToString()));
            if (ВоронкаУчастников.Есть)
                части.Add("кто: " + (ВоронкаУчастников.Отобрано == 0 ? "ни одного" : ВоронкаУчастников.Отобрано.ToString()));
            if (ВоронкаКонтактов.Есть)
                части.Add("кому: " + (ВоронкаКонтактов.Отобрано == 0 ? "ни одного" : ВоронкаКонтактов.Отобрано.ToString()));
            if (ВоронкаРасхода.Есть)
                части.Add("расход: " + ВоронкаРасхода.Подпись);
            if (ВоронкаДохода.Есть)
                части.Add("доход: " + ВоронкаДохода.Подпись);
            if (ВоронкаПримечания.Есть)
                части.Add("примечания: " + (ВоронкаПримечания.Отобрано == 0 ? "ни одного" : ВоронкаПримечания.Отобрано.ToString()));
            if (УсловиеПримечания.Есть)
                части.Add("примечание: " + УсловиеПримечания.Подпись);
            if (ВоронкаТегов.Есть)
                части.Add("теги: " + (ВоронкаТегов.Отобрано == 0 ? "ни одного" : ВоронкаТегов.Отобрано.ToString()));
            // The search is trimmed, so a search of spaces only adds no part.
            if (Поиск.Trim().Length > 0)
                части.Add("поиск: " + Поиск.Trim());
            return части.Count != 0 ? string.Join("   ·   ", части) : string.Empty;
        }
    }

    public void СнятьОтбор()
    {
        СнятьОтбор(false);
    }

    /// <summary>
    /// Assigns backing fields directly and then raises each property once, followed by a single
    /// Оповестить and a single Перечитать. The kind filter takes element 0, so ВидыЗаписей must not
    /// be empty.
    /// </summary>
    private void СнятьОтбор(bool всёВремя)
    {
        СнятьЖдущиеТихо();
        ЗабытьПереход();
        _поиск = string.Empty;
        _отборСчёта = Счета.FirstOrDefault(с => с.Всё);
        _отборСтатьи = Статьи.FirstOrDefault(с => с.Всё);
        _отборПроекта = Проекты.FirstOrDefault(п => п.Всё);
        _отборВида = ВидыЗаписей[0];
        _отборДат = null;
        _всёВремя = всёВремя;
        СброситьВоронкиТихо();
        OnPropertyChanged(nameof(Поиск));
        OnPropertyChanged(nameof(ОтборДат));
        OnPropertyChanged(nameof(ОтборПроекта));
        OnPropertyChanged(nameof(ОтборВида));
        OnPropertyChanged(nameof(ОтборСчёта));
        OnPropertyChanged(nameof(ОтборСтатьи));
        Оповестить();
        Перечитать();
    }

    /// <summary>
    /// Each funnel and the note condition are reset through their quiet reset.
    /// </summary>
    private void СброситьВоронкиТихо()
    {
        ВоронкаМест.СброситьТихо();
        ВоронкаСтатей.СброситьТихо();
        ВоронкаСчетов.СброситьТихо();
        ВоронкаПроектов.СброситьТихо();
        ВоронкаУчастников.СброситьТихо();
        ВоронкаКонтактов.СброситьТихо();
        ВоронкаРасхода.СброситьТихо();
        ВоронкаДохода.СброситьТихо();
        ВоронкаПримечания.СброситьТихо();
        ВоронкаТегов.СброситьТихо();
        УсловиеПримечания.СброситьТихо();
    }

    private void ОбъяснитьПогашенныеВоронки()
    {
        // A funnel that fits the current left-panel choice loses any old explanation. One that
        // does not fit is reset quietly and given the text to show. A null left-panel selection
        // leaves an empty name inside the quotes.
        void Погасить(ВоронкаОтбора воронка, bool уместна, string объяснение)
        {
            if (уместна)
            {
                воронка.ЗадалиСлева = null;
                return;
            }
            воронка.СброситьТихо();
            воронка.ЗадалиСлева = объяснение;
        }

        Погасить(ВоронкаСчетов, ВоронкаСчетовУместна,
            "Слева выбран счёт «" + _отборСчёта?.Название + "» — отбор уже задан им. Чтобы отбирать галками сразу несколько счетов, нажмите слева «Все счета».");
        Погасить(ВоронкаСтатей, ВоронкаСтатейУместна,
            "Слева выбрана статья «" + _отборСтатьи?.Название + "» — отбор уже задан ею. Чтобы отбирать галками сразу несколько статей, нажмите слева «Все записи».");
        Погасить(ВоронкаПроектов, ВоронкаПроектовУместна,
            "Слева выбран проект «" + _отборПроекта?.Название + "» — отбор уже задан им. Чтобы отбирать галками сразу несколько проектов, нажмите слева «Все проекты».");
    }

    /// <summary>
    /// ОбъяснитьПогашенныеВоронки runs before ПодписьОтбора is raised, so the caption already
    /// reflects funnels it just reset.
    /// </summary>
    private void Оповестить()
    {
        OnPropertyChanged(nameof(ЕстьОтбор));
        OnPropertyChanged(nameof(ЕстьПолосаОтбора));
        OnPropertyChanged(nameof(ЕстьОтборСчёта));
        OnPropertyChanged(nameof(ЕстьОтборСтатьи));
        OnPropertyChanged(nameof(ОтборСчётаПодпись));
        OnPropertyChanged(nameof(ОтборСтатьиПодпись));
        OnPropertyChanged(nameof(ЕстьОтборДат));
        OnPropertyChanged(nameof(ОтборДатПодпись));
        OnPropertyChanged(nameof(ЕстьОтборПроекта));
        OnPropertyChanged(nameof(ОтборПроектаПодпись));
        OnPropertyChanged(nameof(ПроектПоУмолчанию));
        OnPropertyChanged(nameof(СчётПоУмолчанию));
        OnPropertyChanged(nameof(ЕстьКолонкаОстатка));
        OnPropertyChanged(nameof(МожноСверить));
        ОпределитьЛентуДолга();
        OnPropertyChanged(nameof(ЕстьОтборВида));
        OnPropertyChanged(nameof(ОтборВидаПодпись));
        ОбъяснитьПогашенныеВоронки();
        OnPropertyChanged(nameof(ПодписьОтбора));
        ОбъявитьЗаголовки();
    }

    public ЗаменяемаяКоллекция<СтрокаРеестра> Реестр { get; }

    public ObservableCollection<ЧипИзбранного> ИзбранныеДействия { get; }

    public ObservableCollection<ЧипИзбранного> ИзбранныеОтборы { get; }

    public bool ЕстьИзбранное => ИзбранныеДействия.Count > 0 || ИзбранныеОтборы.Count > 0;

    public bool ЕстьОбеГруппыИзбранного => ИзбранныеДействия.Count > 0 && ИзбранныеОтборы.Count > 0;

    public bool ИтогиСкрыты
    {
        get => _итогиСкрыты;
        set
        {
            // SetProperty returns false when the value is unchanged, which skips the icon updates,
            // the settings write and the reload.
            if (!SetProperty(ref _итогиСкрыты, value))
                return;
            OnPropertyChanged(nameof(ЗначокГлаза));
            OnPropertyChanged(nameof(ПодсказкаГлаза));
            // The setting is written through a short-lived context that is disposed before the
            // register is re-read.
            using (var база = Сессия.СоздатьКонтекст())
                Настройки.СкрытиеИтогов.Записать(база, value);
            Перечитать();
        }
    }

    public Значок ЗначокГлаза => ИтогиСкрыты ? Значки.Действия.ГлазЗакрыт : Значки.Действия.Глаз;

    public string ПодсказкаГлаза => ИтогиСкрыты ? "Показать итоги" : "Скрыть итоги";

    /// <summary>
    /// Each column toggle builds a copy of the column record with one field changed and passes its
    /// own property name along.
    /// </summary>
    public bool СтолбецГде
    {
        get => _столбцы.Где;
        set => СменитьСтолбцы(_столбцы with { Где = value }, nameof(СтолбецГде));
    }

    public bool СтолбецСчёт
    {
        get => _столбцы.Счёт;
        set => СменитьСтолбцы(_столбцы with { Счёт = value }, nameof(СтолбецСчёт));
    }

    public bool СтолбецПримечание
    {
        get => _столбцы.Примечание;
        set => СменитьСтолбцы(_столбцы with { Примечание = value }, nameof(СтолбецПримечание));
    }

    public bool СтолбецВремя
    {
        get => _столбцы.Время;
        set => СменитьСтолбцы(_столбцы with { Время = value }, nameof(СтолбецВремя));
    }

    public bool СтолбецКто
    {
        get => _столбцы.Кто;
        set => СменитьСтолбцы(_столбцы with { Кто = value }, nameof(СтолбецКто));
    }

    public bool СтолбецКому
    {
        get => _столбцы.Кому;
        set => СменитьСтолбцы(_столбцы with { Кому = value }, nameof(СтолбецКому));
    }
}
