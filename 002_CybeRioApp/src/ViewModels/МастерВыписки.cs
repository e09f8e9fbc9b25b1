/*
 * Drives a bank-statement import wizard. It reads a file into a parsed statement and builds one
 * row per operation. It then pre-fills each row's article, project or second transfer account from
 * saved memory and rules, and writes the rows the user keeps into the database in one transaction.
 * Открыть fills _все, pairs debits with credits, filters the visible rows, gathers groups of
 * proposed new articles and marks rows against the chosen account. The window then steps through
 * the accounts step (several accounts in one file), the matching step (groups) and the table.
 * Загрузить leaves its opening-balance and reconciliation proposals in buffer fields, which
 * ЗавершитьЗагрузку publishes with the report. Batch mode starts when ПрименитьСчета fills
 * _картаСчетов; from then on each row's account comes from its statement label, not from the top
 * field.
 */
using System.Collections.ObjectModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.ИмпортВыписок;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using CybeRio.Data.Спутник;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace CybeRio.App.ViewModels;

/// <summary>Мастер загрузки выписки банка: файл → таблица строк → назначение статей.</summary>
public sealed partial class МастерВыписки : ObservableObject
{
    /// <summary>
    /// Every method opens its own short-lived context from this session inside a using block.
    /// </summary>
    private readonly СессияБазы _сессия;
    /// <summary>
    /// Stays null until a file has been read; after a queue file is opened it holds copies of the
    /// operations with СоСпутника set.
    /// </summary>
    private РазобраннаяВыписка? _выписка;

    /// <summary>
    /// Cap on notes listed in the popup; ЗамечанияНаВиду adds one summary line for the rest.
    /// </summary>
    public const int ЗамечанийНаВиду = 50;
    /// <summary>
    /// A debit and a credit can form an in-account pair only when their dates are at most this many
    /// days apart: the 5th and 6th match, the 5th and 7th do not.
    /// </summary>
    private const int ДнейВнутриСчёта = 1;
    /// <summary>
    /// Above this many visible rows МногоСтрок is raised; see ПоказатьСтроки for the order in which
    /// it changes.
    /// </summary>
    public const int ПорогВиртуализации = 1500;

    /// <summary>
    /// Id of the journal entry written by the last successful load. It is reset at the start of
    /// each load, and ПрименитьСверку and ПрименитьНачальныйОстаток append their records to it.
    /// </summary>
    private Guid? _журнал;
    /// <summary>
    /// Statement-account label whose rows are shown; null means all rows of the file.
    /// </summary>
    private string? _счётВыписки;
    private bool _шагСчетов;
    /// <summary>
    /// Label → (program account id, name), compared case-insensitively; a non-null map is what
    /// makes the wizard Пакетный.
    /// </summary>
    private Dictionary<string, (Guid, string)>? _картаСчетов;
    private bool _многоСтрок;
    private bool _толькоПомеченные;
    private bool _готово;
    /// <summary>
    /// Opening balance proposed by the last load, already converted to the account's decimal
    /// digits; _датаОстатка is the day before the first loaded operation.
    /// </summary>
    private long _входящийОстаток;
    private DateOnly _датаОстатка;
    private bool _предложитьОстаток;
    /// <summary>
    /// The load computes its proposals into these buffer fields; ЗавершитьЗагрузку copies them into
    /// the public properties, and ПрерватьЗагрузку clears them so an aborted load proposes nothing.
    /// </summary>
    private bool _предложитьБуфер;
    private bool _сверкаБуфер;
    private bool _предложитьСверку;
    /// <summary>
    /// Bank closing balance, with any credit limit already removed, and its date, kept for
    /// ПрименитьСверку.
    /// </summary>
    private long _банкНаКонец;
    private DateOnly _деньСверки;
    /// <summary>
    /// True when the proposed reconciliation counted the proposed opening balance, so
    /// reconciliation is offered only while that balance stays switched on (СверкаДоступна).
    /// </summary>
    private bool _сверкаСОстатком;
    private bool _выделеныДоходы;
    private int _выделено;
    /// <summary>
    /// All rows of the file across every statement label; _строкиСчёта is the subset currently
    /// shown and loaded.
    /// </summary>
    private readonly List<СтрокаВыписки> _все = [];
    private string _имяФайла = string.Empty;
    private List<СтрокаВыписки> _строкиСчёта = [];
    private string _итог = string.Empty;
    private string _отчёт = string.Empty;
    private bool _остатокВключен = true;
    private string _текстОстаткаБуфер = string.Empty;
    private bool _сверкаВключена = true;
    private string _текстСверкиБуфер = string.Empty;
    /// <summary>
    /// Labels already loaded in this wizard, compared case-insensitively, so СледующийСчётВыписки
    /// skips them.
    /// </summary>
    private readonly HashSet<string> _загруженныеМетки = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Rows that received an article created during the load. They get it only in
    /// ЗавершитьЗагрузку, and the list is cleared when the load throws or is aborted, so those rows
    /// keep their proposed names.
    /// </summary>
    private readonly List<(СтрокаВыписки, Guid, string)> _назначитьПосле = [];

    /// <summary>
    /// Empty unless the file has more than one account label.
    /// </summary>
    public IReadOnlyList<string> СчетаВыписки { get; private set; } = [];
    public ObservableCollection<СоответствиеСчёта> СчетаФайла { get; } = [];
    /// <summary>
    /// Rows bound to the table: _строкиСчёта, narrowed to program-marked rows when that filter is
    /// on.
    /// </summary>
    public ЗаменяемаяКоллекция<СтрокаВыписки> Строки { get; } = new();
    public string ТекстОстатка { get; private set; } = string.Empty;
    public string ТекстСверки { get; private set; } = string.Empty;

    /// <summary>
    /// All pickers are built from one context. Both account pickers are then cleared, so at start
    /// the account comes only from the memory lookup in Открыть or from the user.
    /// </summary>
    public МастерВыписки(СессияБазы сессия)
    {
        _сессия = сессия;
        using var б = сессия.СоздатьКонтекст();
        Счёт = new ВыборСчёта(б, true, false, null);
        СтатьяРасхода = new ВыборСтатьи(б, ТипСтатьи.Расход);
        СтатьяДохода = new ВыборСтатьи(б, ТипСтатьи.Доход);
        РазрешитьЗаведениеСтатьи(СтатьяРасхода, ТипСтатьи.Расход);
        РазрешитьЗаведениеСтатьи(СтатьяДохода, ТипСтатьи.Доход);
        Проект = new ВыборПроекта(б);
        СчётПеревода = new ВыборСчёта(б, true, false, null)
        {
            СвоёПриглашение = "второй счёт перевода",
        };
        Счёт.ОчиститьМолча();
        СчётПеревода.ОчиститьМолча();
        // Must run after Счёт is assigned, because the handler is attached to that picker
        // instance.
        СледитьЗаСчётом();
    }

    private bool _идёт;

    public bool Идёт { get => _идёт; set => SetProperty(ref _идёт, value); }

    /// <summary>Сколько записано и сколько всего — для строки продвижения в окне загрузки.</summary>
    private double _продвижениеДоля;
    private string _продвижениеТекст = string.Empty;
    public double ПродвижениеДоля { get => _продвижениеДоля; private set => SetProperty(ref _продвижениеДоля, value); }
    public string ПродвижениеТекст { get => _продвижениеТекст; private set => SetProperty(ref _продвижениеТекст, value); }

    /// <summary>
    /// Reports progress to the UI thread. The fraction is 0 when the total is 0, so nothing divides
    /// by zero; 25 of 100 gives 0.25 and the text "Записано 25 из 100".
    /// </summary>
    private void Продвинуться(int сделано, int всего)
    {
        Action показать = () =>
        {
            ПродвижениеДоля = всего > 0 ? (double)сделано / всего : 0;
            ПродвижениеТекст = $"Записано {сделано} из {всего}";
        };
        // ExecutionContext.SuppressFlow throws if flow is already suppressed, so in that case the
        // delegate is posted directly.
        if (ExecutionContext.IsFlowSuppressed())
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(показать);
            return;
        }
        // Suppressing flow keeps the posted delegate from capturing the caller's execution
        // context.
        using (ExecutionContext.SuppressFlow())
            Avalonia.Threading.Dispatcher.UIThread.Post(показать);
    }

    // ── выбор счёта под выписку ───────────────────────────────────────────────

    private bool _требуетсяСчёт;
    /// <summary>Счёт ещё не выбран: окно подсвечивает поле «На какой счёт грузить».</summary>
    public bool ТребуетсяСчёт { get => _требуетсяСчёт; private set => SetProperty(ref _требуетсяСчёт, value); }

    /// <summary>
    /// Следит за выбранным счётом: когда он выбран, снимает требование выбрать счёт
    /// и заново отмечает строки под этот счёт.
    /// </summary>
    private void СледитьЗаСчётом()
    {
        // Reacts only when Выбранная becomes non-null; clearing the account does not re-mark rows.
        Счёт.PropertyChanged += (_, е) =>
        {
            if (е.PropertyName != nameof(ВыборСчёта.Выбранная)) return;
            if (Счёт.Выбранная is null) return;
            ТребуетсяСчёт = false;
            // Only the "choose an account first" message is removed; other errors stay on screen.
            if (Беда.StartsWith("Сначала выберите счёт", StringComparison.Ordinal))
                УбратьБеду();
            ОтметитьОжидания();
        };
    }

    /// <summary>Заново отмечает строки под выбранный счёт и пересчитывает итог.</summary>
    private void ОтметитьОжидания()
    {
        // Order matters: ОтметитьВстречныеПереводы sets ВстречныйПеревод, ЗакроетПуть and Сведено,
        // and ВспомнитьВторыеСчета then skips rows that carry any of them. Without an account, the
        // earlier counter-transfer marks stay as they were.
        if (Счёт.Выбранная is { } счёт) ОтметитьВстречныеПереводы(счёт.Ид);
        ОтметитьОжиданияПоСчёту();
        ВспомнитьВторыеСчета();
        // With the "program-marked only" filter on, marks may have changed, so the rows are
        // re-filtered; ПоказатьСтроки recalculates the total itself.
        if (ТолькоПомеченныеПрограммой) { ПоказатьСтроки(); return; }
        ПосчитатьИтог();
    }

    /// <summary>
    /// Отмечает строки процентов, которые закроют ожидаемое по ставке счёта начисление, и те,
    /// что похожи на уже проведённое по правилу начисление.
    /// </summary>
    private void ОтметитьОжиданияПоСчёту()
    {
        // Rows without an account (nothing selected, or a label missing from the batch map) end
        // with both flags false.
        using var б = _сессия.СоздатьКонтекст();
        var начисления = new СлужбаНачислений(б);
        foreach (var строка in _все)
        {
            // Only new positive rows that БанковскиеНачисления recognises as "проценты" are
            // checked against accruals.
            bool проценты = !строка.УжеЕсть && строка.Опер.Сумма > 0 && БанковскиеНачисления.Узнать(строка.Опер) == "проценты";
            var счёт = проценты ? СчётСтроки(строка) : null;
            строка.ЗакроетОжидание = счёт is { } и && начисления.НайтиОжидание(и, строка.Опер.Дата) is not null;
            // The two flags exclude each other: ПохожеПроведено is set only when the row does not
            // already close an expected accrual.
            строка.ПохожеПроведено = счёт is { } с && !строка.ЗакроетОжидание && начисления.ПохожеУжеПроведено(с, строка.Опер.Дата);
        }
    }

    /// <summary>
    /// Подставляет строкам второй счёт перевода, запомненный по прошлым загрузкам.
    /// Годится лишь счёт, что уже заведён и не в архиве.
    /// </summary>
    private void ВспомнитьВторыеСчета()
    {
        // Memory-based transfers are dropped first, so repeated runs never keep a stale account.
        // In batch mode the method stops right after this clearing.
        foreach (var с in _все) с.ЗабытьПереводПоПамяти();
        if (Пакетный) return;
        using var б = _сессия.СоздатьКонтекст();
        var памятьСчетов = new СлужбаИмпортаВыписок(б).ПамятьВторыхСчетов();
        if (памятьСчетов.Count == 0) return;
        // Only active accounts that are not groups qualify; a remembered id outside this
        // dictionary is ignored.
        var счетаПоИду = б.Счета.AsNoTracking()
            .Where(с => !с.Архивный && !с.ЭтоГруппа)
            .ToDictionary(с => с.Ид, с => с.Название);
        foreach (var строка in _все)
        {
            // Rows that are already decided, paired, reconciled, rule-assigned, marked "do not
            // load" or closing a transfer in transit keep their state.
            if (строка.УжеЕсть || строка.ВыбранаРукой || строка.ПереводНаИд is not null
                || строка.ПоловинкаПеревода || строка.ВнутриСчёта || строка.ВстречныйПеревод
                || строка.Сведено.Length > 0 || строка.ПоПравилу.Length > 0 || строка.НеГрузитьПоПамяти.Length > 0
                || строка.ЗакроетПуть is not null)
                continue;
            var своя = СчётСтроки(строка);
            if (!своя.HasValue) continue;
            // Keys are tried in order. The first key found in memory ends the search even when its
            // account turns out unusable, because the break sits outside the inner if.
            foreach (var ключ in СлужбаИмпортаВыписок.КлючиВторогоСчёта(своя.Value, строка.Опер))
            {
                if (!памятьСчетов.TryGetValue(ключ, out var памятноеИд)) continue;
                // A remembered account equal to the row's own account would make a transfer to
                // itself, so it is skipped.
                if (памятноеИд != своя.Value && счетаПоИду.TryGetValue(памятноеИд, out var имя))
                    строка.НазначитьПереводПоПамяти(памятноеИд, имя);
                break;
            }
        }
    }

    /// <summary>
    /// Отмечает встречные переводы, строки, что закроют переводы «в пути», и строки,
    /// похожие на уже загруженные другой выпиской.
    /// </summary>
    private void ОтметитьВстречныеПереводы(Guid счёт)
    {
        using var б = _сессия.СоздатьКонтекст();
        var служба = new СлужбаИмпортаВыписок(б);
        // Fingerprints cover every row, including already loaded ones, together with their
        // previous fingerprints.
        var отпечатки = _все.SelectMany(с => с.Опер.ПрежниеОтпечатки.Prepend(с.Опер.Отпечаток)).ToList();
        // Only new rows are offered as counter-transfer candidates; the returned set holds their
        // fingerprints.
        var кандидаты = служба.ВстречныеПереводы(счёт,
            _все.Where(с => !с.УжеЕсть).Select(с => с.Опер).ToList(),
            3, отпечатки);
        foreach (var с in _все) с.ВстречныйПеревод = !с.УжеЕсть && кандидаты.Contains(с.Опер.Отпечаток);
        // In batch mode no transfers in transit are looked up, so every ЗакроетПуть becomes null.
        var закроютПути = Пакетный ? new Dictionary<string, ПереводВПути>() : служба.ЗакроютПереводыВПути(счёт,
            _все.Where(с => !с.УжеЕсть && !с.ВстречныйПеревод && !с.ВнутриСчёта && с.НеГрузитьПоПамяти.Length == 0)
                .Select(с => с.Опер).ToList());
        // Rows already in the base or flagged as counter-transfers never close a transfer in
        // transit.
        foreach (var с in _все) с.ЗакроетПуть = !с.УжеЕсть && !с.ВстречныйПеревод ? закроютПути.GetValueOrDefault(с.Опер.Отпечаток) : null;
        // Each matcher sees only rows not claimed by the one before: counter-transfers, then
        // transfers in transit, then reconciled rows, then likely duplicates.
        var сведённые = служба.СведенныеСЧеком(счёт,
            _все.Where(с => !с.УжеЕсть && !с.ВстречныйПеревод && с.ЗакроетПуть is null).Select(с => с.Опер).ToList(),
            5, отпечатки, 2);
        var похожиеЗагруженные = служба.ПохожеУжеЗагруженные(счёт,
            _все.Where(с => !с.УжеЕсть && !с.ВстречныйПеревод && с.ЗакроетПуть is null && !сведённые.ContainsKey(с.Опер.Отпечаток)).Select(с => с.Опер).ToList(),
            отпечатки, 1);
        foreach (var с in _все)
        {
            // A row counts as a repeat of another statement only when it was not already matched
            // as reconciled.
            с.ПовторДругойВыписки = !с.УжеЕсть && !сведённые.ContainsKey(с.Опер.Отпечаток)
                                    && похожиеЗагруженные.ContainsKey(с.Опер.Отпечаток);
            // The label text prefers the reconciled match over the duplicate match; rows already
            // in the base get an empty text.
            с.Сведено = с.УжеЕсть ? string.Empty
                : сведённые.TryGetValue(с.Опер.Отпечаток, out var оперсчёта) ? оперсчёта
                : похожиеЗагруженные.TryGetValue(с.Опер.Отпечаток, out var имя) ? имя
                : string.Empty;
        }
    }

    /// <summary>Беда с выпиской — показывается прямо в окне, а не уезжает в строку состояния разделов.</summary>
    private string _беда = string.Empty;
    public string Беда
    {
        get => _беда;
        // ЕстьБеда is derived from Беда, so its change is raised here on every assignment.
        private set
        {
            _ = SetProperty(ref _беда, value);
            OnPropertyChanged(nameof(ЕстьБеда));
        }
    }
    public bool ЕстьБеда => Беда.Length > 0;
    public void СказатьБеду(string текст) => Беда = текст;
    public void УбратьБеду() => Беда = string.Empty;

    /// <returns>
    /// (прочиталась, почему не вышло): причину берём из самого исключения.
    /// Разбор строк отделён от чтения файла.
    /// </returns>
    public (bool ОК, string? Стон) ПопробоватьОткрыть(string путь)
    {
        // A read failure and a row-building failure produce different messages: the first comes
        // from ПочемуНеПрочитался, the second carries the exception text. A null statement gives
        // (false, null).
        РазобраннаяВыписка? выписка;
        try { выписка = РазборВыписок.ПрочитатьФайл(путь, 2); }
        catch (Exception исключение) { return (false, РазборВыписок.ПочемуНеПрочитался(исключение)); }

        try { return (Открыть(путь, выписка), null); }
        catch (Exception исключение) { return (false, $"выписка прочиталась, но разложить её строки не получилось: {исключение.Message}"); }
    }

    /// <summary>Читает файл сам.</summary>
    public bool Открыть(string путь) => Открыть(путь, РазборВыписок.ПрочитатьФайл(путь, 2));

    /// <summary>
    /// Shared by both public entry points. The statement and file name are stored even when reading
    /// gave null, so a failed open leaves the wizard with no statement.
    /// </summary>
    private bool Открыть(string путь, РазобраннаяВыписка? выписка)
    {
        _выписка = выписка;
        _имяФайла = Path.GetFileName(путь);
        if (_выписка is null) return false;
        // Operations from a queue file are replaced with record copies that have СоСпутника set.
        if (ОчередьСпутника.ЭтоФайлОчереди(путь))
            _выписка = _выписка with { Операции = _выписка.Операции.Select(о => о with { СоСпутника = true }).ToList() };

        using var б = _сессия.СоздатьКонтекст();
        var служба = new СлужбаИмпортаВыписок(б);
        // The lookup covers current and previous fingerprints, so an operation loaded under an
        // older fingerprint is still recognised.
        var загруженные = служба.УжеЗагруженные(_выписка.Операции.SelectMany(о => о.ПрежниеОтпечатки.Prepend(о.Отпечаток)));
        var статьи = б.Статьи.AsNoTracking().ToList();
        var статьиПоИду = статьи.ToDictionary(с => с.Ид);
        var памятьСтатьи = служба.ПамятьНаФайл();
        // Rules are kept only for non-archived articles, so the later живые[п.СтатьяИд] lookups
        // cannot miss.
        var живые = статьи.Where(с => !с.Архивная).ToDictionary(с => с.Ид);
        var правила = ПравилаСтатей.Прочитать(б).Where(п => живые.ContainsKey(п.СтатьяИд)).ToList();
        var правилаИзменены = ПравилаСтатей.Изменены(б);
        // Open projects are queried only when an operation names a project or some rule proposes
        // one; otherwise an empty map is used.
        var проекты = (_выписка.Операции.Any(о => о.Проект.Length > 0) || правила.Any(п => п.ПроектИд is not null))
            ? б.Проекты.AsNoTracking().Where(п => п.Открыт).ToDictionary(п => п.Ид, п => п.Название)
            : new Dictionary<Guid, string>();
        _все.Clear();
        foreach (var оп in _выписка.Операции)
        {
            // УжеЕсть is true when the current fingerprint or any previous one is already loaded.
            var строка = new СтрокаВыписки { Опер = оп, УжеЕсть = загруженные.Contains(оп.Отпечаток) || оп.ПрежниеОтпечатки.Any(загруженные.Contains) };
            if (оп.Проект.Length > 0)
            {
                // Совпадение проекта регистр не ждёт.
                var (проект, название) = проекты.FirstOrDefault(п => string.Equals(п.Value, оп.Проект.Trim(), StringComparison.OrdinalIgnoreCase));
                if (проект != Guid.Empty) строка.НазначитьПроект(проект, название);
            }

            // Articles are chosen only for new rows that do not look like transfers. Precedence: a
            // memory newer than the last rule change, then a matching rule, then older memory,
            // then an automatic new-article name.
            if (!строка.УжеЕсть && !оп.ПохожеНаПеревод)
            {
                // The row's required article type; matches of the wrong type are rejected below,
                // except for returns that are not purchase returns.
                var нужныйТип = строка.РасходнаяСтатья ? ТипСтатьи.Расход : ТипСтатьи.Доход;
                // Memory beats rules only when rules exist, a change time for them is known, the
                // article was remembered after it, and that article is still active.
                if (правила.Count > 0 && памятьСтатьи.ПамятьСтатьи(оп) is { } помнится && правилаИзменены is { } изменено
                    && помнится.Item2 > изменено
                    && статьиПоИду.TryGetValue(помнится.Item1, out var давняя) && !давняя.Архивная
                    && (давняя.Тип == нужныйТип || строка.ЭтоВозврат && !строка.ВозвратПокупки))
                    строка.НазначитьСтатью(давняя.Ид, давняя.Название);
                else if (ПравилаСтатей.Подобрать(правила.Where(п => живые[п.СтатьяИд].Тип == нужныйТип),
                             new[] { оп.Описание, оп.ТорговаяТочка, оп.КатегорияБанка },
                             new[] { оп.ТорговаяТочка }) is { } попавшее)
                {
                    строка.НазначитьСтатью(попавшее.Правило.СтатьяИд, живые[попавшее.Правило.СтатьяИд].Название);
                    строка.ПоПравилу = попавшее.Правило.ПоМагазину
                        ? $"статья по правилу магазина «{попавшее.Слово}»"
                        : $"статья по правилу «{попавшее.Слово}»";
                    // A rule's project fills in only when the row has none yet and that project is
                    // open.
                    if (попавшее.Правило.ПроектИд is { } предложенный && строка.ПроектИд is null
                        && проекты.TryGetValue(предложенный, out var имя)) строка.НазначитьПроект(предложенный, имя);
                }
                else if (памятьСтатьи.ВспомнитьСтатью(оп) is { } вспомненный && статьиПоИду.TryGetValue(вспомненный, out var утверждённая)
                    && (утверждённая.Тип == нужныйТип || строка.ЭтоВозврат && !строка.ВозвратПокупки))
                    строка.НазначитьСтатью(вспомненный, утверждённая.Название);
                else
                    строка.НазначитьНовуюСтатью(ИмяАвтоСтатьи(оп, строка.РасходнаяСтатья));
            }
            _все.Add(строка);
        }

        // Возврат покупки без статьи получает статью покупки в той же торговой точке.
        foreach (var возврат in _все.Where(с => с.ВозвратПокупки && с.СтатьяИд is null && с.Опер.ТорговаяТочка.Length > 0))
        {
            var покупка = _все.FirstOrDefault(с => с.Опер.Сумма < 0 && !с.УжеЕсть && с.Опер.ТорговаяТочка == возврат.Опер.ТорговаяТочка);
            if (покупка is null) continue;
            if (покупка.СтатьяИд is { } статья) возврат.НазначитьСтатью(статья, покупка.Статья);
            else if (покупка.НоваяСтатьяИмя.Length > 0) возврат.НазначитьНовуюСтатью(покупка.НоваяСтатьяИмя);
        }

        // Несколько счетов в выписке: пользователь связывает каждый со счётом программы.
        СчетаВыписки = _выписка.СчетаВыписки.Count > 1 ? _выписка.СчетаВыписки : [];
        if (СчетаВыписки.Count > 1)
        {
            СчетаФайла.Clear();
            foreach (var ключ in СчетаВыписки)
            {
                var свои = _все.Where(с => с.Опер.СчётВыписки == ключ).ToList();
                ВыборСчёта выбор = new(б, true, false, null);
                выбор.Очистить();
                // A label mapped on an earlier load is preselected; otherwise the picker stays
                // empty until the user chooses.
                if (служба.ВспомнитьСчёт(ключ) is { } пришлый)
                    выбор.ВстатьНа(пришлый, false);
                СчетаФайла.Add(new СоответствиеСчёта
                {
                    Метка = ключ,
                    Подпись = $"{свои.Count} {Операций(свои.Count)} на {Деньги.Показать(свои.Sum(с => Math.Abs(с.Опер.Сумма)), 2, false)}",
                    Предложение = ИмяДляМетки(ключ),
                    Счёт = выбор,
                });
            }
            ШагСчетов = true;
        }
        else СчётВыписки = СчетаВыписки.FirstOrDefault();

        // Pairs are found before rows are shown so the first total already counts them.
        // ОбновитьСчётПодВыписку may select the account and fire the handler, but marking is still
        // called explicitly because no remembered account may exist.
        НайтиВнутренниеПереводы();
        ПоказатьСтроки();
        СобратьГруппы(б);
        ОбновитьСчётПодВыписку();
        ОтметитьОжидания();

        // These properties derive from _выписка, so their changes are raised here.
        OnPropertyChanged(nameof(Шапка));
        OnPropertyChanged(nameof(Сверки));
        OnPropertyChanged(nameof(Замечания));
        OnPropertyChanged(nameof(ЗамечанияНаВиду));
        OnPropertyChanged(nameof(ЕстьЗамечания));
        OnPropertyChanged(nameof(ЕстьНесколькоСчетов));
        return true;
    }

    /// <summary>Имя счёта по выписке — подсказка для заведения счёта.</summary>
    private string ИмяСчётаИзВыписки()
    {
        if (_выписка is null) return string.Empty;
        // The bank name is cut at " (". With number "12-3456" the digits "123456" give "Bank
        // •3456". With fewer than four digits the number is appended after a dash unless it equals
        // the bank name.
        var банк = _выписка.Банк.Split(" (")[0];
        var номер = (СчётВыписки ?? _выписка.Счёт).Trim();
        var цифры = new string([.. номер.Where(char.IsDigit)]);
        return цифры.Length >= 4
            ? $"{банк} •{цифры[^4..]}"
            : номер.Length > 0 && !string.Equals(номер, банк, StringComparison.OrdinalIgnoreCase)
                ? $"{банк} — {номер}"
                : банк;
    }

    /// <summary>
    /// The period appears only when both the start and end dates are present.
    /// </summary>
    public string Шапка => _выписка is null ? string.Empty
        : $"{_выписка.Банк} · счёт {_выписка.Счёт}"
          + (_выписка.С is { } с && _выписка.По is { } по ? $" · {с:dd.MM.yyyy} — {по:dd.MM.yyyy}" : string.Empty)
          + $" · операций: {_выписка.Операции.Count}";
    public IReadOnlyList<string> Сверки => _выписка?.Сверки ?? [];
    public IReadOnlyList<string> Замечания => _выписка?.Замечания ?? [];
    public bool ЕстьЗамечания => Замечания.Count > 0;

    /// <summary>Замечания для всплывающего окна: больше порога — первые и счётчик, не тучу в тысячу строк.</summary>
    public IReadOnlyList<string> ЗамечанияНаВиду => Замечания.Count <= ЗамечанийНаВиду ? Замечания
        : [.. Замечания.Take(ЗамечанийНаВиду), $"…и ещё {ПомощникВыписок.Сколько(Замечания.Count - ЗамечанийНаВиду, "замечание", "замечания", "замечаний")} (всего {Замечания.Count}) — " +
           $"показаны первые {ЗамечанийНаВиду}."];

    // ── сопоставление статей с ветками программы ──────────────────────────────

    private bool _шагСоответствий;

    /// <summary>
    /// The setter also raises the two visibility properties that depend on this step.
    /// </summary>
    public bool ШагСоответствий { get => _шагСоответствий; private set { SetProperty(ref _шагСоответствий, value); OnPropertyChanged(nameof(ШагТаблицы)); OnPropertyChanged(nameof(ШагСоответствийВиден)); } }

    /// <summary>Таблица строк показывается, пока загрузка не завершена и не идут шаги сопоставления.</summary>
    public bool ШагТаблицы => НеГотово && !ШагСоответствий && !ШагСчетов;
    public ObservableCollection<ГруппаСоответствия> Группы { get; } = [];
    private string _предложениеСчёта = string.Empty;

    /// <summary>Имя счёта из выписки — подсказка для заведения счёта.</summary>
    public string ПредложениеИмениСчёта { get => _предложениеСчёта; set => SetProperty(ref _предложениеСчёта, value); }

    /// <summary>
    /// Rows with a proposed new-article name are grouped by name and expense flag, so the same name
    /// for income and expense gives two groups. The largest groups come first.
    /// </summary>
    private void СобратьГруппы(CybeRio.Data.КонтекстБазы база)
    {
        Группы.Clear();
        foreach (var группа in _все
                     .Where(с => с.НоваяСтатьяИмя.Length > 0)
                     .GroupBy(с => (с.НоваяСтатьяИмя, расход: с.РасходнаяСтатья))
                     .OrderByDescending(г => г.Count()))
        {
            var сумма = группа.Sum(с => Math.Abs(с.Опер.Сумма));
            // Sample texts: the shop, or the description when there is no shop, cut to 30
            // characters; the three most frequent distinct ones are kept.
            var примеры = группа.Select(с => с.Опер.ТорговаяТочка.Length > 0 ? с.Опер.ТорговаяТочка : с.Опер.Описание)
                .Where(т => т.Length > 0).Select(т => т.Length > 30 ? т[..30] : т).GroupBy(х => х)
                .OrderByDescending(х => х.Count()).Take(3).Select(х => х.Key);
            Группы.Add(new ГруппаСоответствия
            {
                Имя = группа.Key.НоваяСтатьяИмя,
                Расход = группа.Key.расход,
                Строки = [.. группа],
                Статья = new ВыборСтатьи(база, группа.Key.расход ? ТипСтатьи.Расход : ТипСтатьи.Доход),
                Подпись = $"{Записей(группа.Count())} на {Деньги.Показать(сумма, 2, false)}"
                          + (группа.Key.расход ? string.Empty : " · поступления"),
                Примеры = string.Join(" · ", примеры),
                НеГрузить = new СлужбаИмпортаВыписок(база).Мимо(группа.Key.расход, группа.Key.НоваяСтатьяИмя),
            });
        }
        // Все группы уже решено не грузить — шаг сопоставления не нужен.
        if (Группы.Count > 0 && Группы.All(г => г.НеГрузить))
        {
            foreach (var г in Группы) foreach (var с in г.Строки) с.СнятьПоПрежнемуРешению(г.Имя);
            ШагСоответствий = false;
            ПосчитатьИтог();
            return;
        }
        ШагСоответствий = Группы.Count > 0;
    }

    /// <summary>
    /// Russian plural for the count: 11–14 take "операций", 21 takes "операция", 3 takes
    /// "операции", 25 takes "операций".
    /// </summary>
    private static string Записей(int n) => (n % 100) switch
    {
        >= 11 and <= 14 => $"{n} операций",
        _ when n % 10 == 1 => $"{n} операция",
        _ when n % 10 is >= 2 and <= 4 => $"{n} операции",
        _ => $"{n} операций",
    };

    /// <summary>Применить решения по группам: статья программы или свой текст; строки группы получают назначение.</summary>
    public void ПрименитьСоответствия()
    {
        using var б = _сессия.СоздатьКонтекст();
        var служба = new СлужбаИмпортаВыписок(б);
        foreach (var группа in Группы)
        {
            // The choice is stored for every group, including false, so unticking overrides an
            // earlier "do not load".
            служба.ЗапомнитьМимо(группа.Расход, группа.Имя, группа.НеГрузить);
            if (группа.НеГрузить)
            {
                foreach (var строка in группа.Строки)
                {
                    // The "do not load" and chosen-article branches both drop memory-based
                    // transfers; the free-text branch below leaves rows that have one untouched.
                    строка.ЗабытьПереводПоПамяти();
                    строка.Брать = false;
                    строка.ВыбранаРукой = true;
                }
                continue;
            }
            if (группа.Статья.Выбранная is { } утверждённая)
            {
                foreach (var строка in группа.Строки)
                {
                    строка.ЗабытьПереводПоПамяти();
                    строка.НазначитьСтатью(утверждённая.Ид, утверждённая.Название);
                    строка.ВыбранаРукой = true;
                }
                continue;
            }
            // An empty edited name leaves the group's rows as they were.
            var предложение = группа.Имя.Trim();
            if (предложение.Length > 0)
                foreach (var строка in группа.Строки.Where(с => с.ПереводПоПамяти.Length == 0))
                    строка.НазначитьНовуюСтатью(предложение);
        }
        ШагСоответствий = false;
        ПосчитатьИтог();
    }

    // ── несколько счетов в файле ──────────────────────────────────────────────

    public bool ЕстьНесколькоСчетов => СчетаВыписки.Count > 0;

    public string? СчётВыписки
    {
        get => _счётВыписки;
        set
        {
            // Re-filtering and the account lookup run only when the label really changes.
            if (!SetProperty(ref _счётВыписки, value)) return;
            ПоказатьСтроки();
            ОбновитьСчётПодВыписку();
        }
    }

    private void ОбновитьСчётПодВыписку()
    {
        if (_выписка is null) return;
        using var б = _сессия.СоздатьКонтекст();
        // The remembered account for the label, or for the statement's own account number,
        // replaces the selection; when nothing is remembered the current choice stays.
        if (new СлужбаИмпортаВыписок(б).ВспомнитьСчёт(СчётВыписки ?? _выписка.Счёт) is { } счёт)
            Счёт.ВстатьНа(счёт, false);
        ПредложениеИмениСчёта = ИмяСчётаИзВыписки();
    }

    public bool ШагСчетов
    {
        get => _шагСчетов;
        private set
        {
            SetProperty(ref _шагСчетов, value);
            OnPropertyChanged(nameof(ШагТаблицы));
            OnPropertyChanged(nameof(ПолеСчётаВидно));
            OnPropertyChanged(nameof(ШагСоответствийВиден));
        }
    }

    public bool ШагСоответствийВиден => ШагСоответствий && !ШагСчетов;
    public bool Пакетный => _картаСчетов is not null;
    public bool ПолеСчётаВидно => !ШагСчетов && !Пакетный;

    /// <summary>
    /// Same naming rule as ИмяСчётаИзВыписки, applied to one label.
    /// </summary>
    private string ИмяДляМетки(string метка)
    {
        var банк = _выписка?.Банк.Split(" (")[0] ?? string.Empty;
        var цифры = new string([.. метка.Where(char.IsDigit)]);
        return цифры.Length >= 4
            ? $"{банк} •{цифры[^4..]}"
            : метка.Length > 0 && !string.Equals(метка, банк, StringComparison.OrdinalIgnoreCase)
                ? $"{банк} — {метка}"
                : банк;
    }

    /// <summary>
    /// Creates a money account with zero opening balance for each label that is neither skipped nor
    /// mapped, under the root "Деньги" group when it exists. Returns an empty string on success.
    /// </summary>
    public string ЗавестиНедостающиеСчета()
    {
        using var б = _сессия.СоздатьКонтекст();
        var единица = б.Единицы.FirstOrDefault(е => е.Базовая);
        if (единица is null) return "В базе нет основной единицы учёта — заведите счета в разделе «Счета».";
        var деньги = б.Счета.FirstOrDefault(с => с.ЭтоГруппа && с.РодительИд == null && с.Название == "Деньги");
        var служба = new СлужбаСчетов(б);
        var заведённые = new Dictionary<string, Guid>();
        foreach (var соответствие in СчетаФайла.Where(с => !с.НеГрузить && с.Счёт.Выбранная is null))
        {
            var итог = служба.Создать(соответствие.Предложение, единица.Ид, ВидСчёта.Деньги, деньги?.Ид, 0, null, null, false, null);
            // Stops at the first failure; accounts created before it stay in the base and in
            // _заведённыеСчета.
            if (!итог.Удалось) return Беды(итог);
            заведённые[соответствие.Метка] = итог.Запись.Value;
            // Tracked so УбратьПустыеЗаведённые can try to remove them if the load is not
            // finished.
            _заведённыеСчета.Add(итог.Запись.Value);
        }
        if (заведённые.Count == 0) return "Всем счетам файла уже подобраны счета программы.";
        // Every mapping gets a fresh picker from this context so new accounts appear in its list,
        // with the new or previous choice reselected.
        foreach (var соответствие in СчетаФайла)
        {
            Guid? ид = заведённые.TryGetValue(соответствие.Метка, out var новый) ? новый : соответствие.Счёт.Выбранная?.Ид;
            var выбор = new ВыборСчёта(б, true, false, null);
            выбор.Очистить();
            if (ид is { } есть) выбор.ВстатьНа(есть, false);
            соответствие.Счёт = выбор;
        }
        return string.Empty;
    }

    public bool ПрименитьСчета()
    {
        УбратьБеду();
        // Labels still without a program account; skipped labels do not count.
        var безСчёта = СчетаФайла.Where(с => !с.НеГрузить && с.Счёт.Выбранная is null).Select(с => с.Метка).ToList();
        if (безСчёта.Count > 0)
        {
            СказатьБеду("Выберите счёт программы для: " + string.Join(", ", безСчёта) + " — или отметьте «не грузить». Кнопка «Завести недостающие» создаст счета сама.");
            return false;
        }
        // The check above has already returned when any kept label lacks a selection, so Выбранная
        // is set for every entry taken here.
        _картаСчетов = СчетаФайла.Where(с => !с.НеГрузить)
            .ToDictionary(с => с.Метка, с => (с.Счёт.Выбранная!.Ид, с.Счёт.Выбранная.Название), StringComparer.OrdinalIgnoreCase);
        // Rows of skipped labels are unticked and drop out of the visible set once the map filters
        // them.
        foreach (var строка in _все)
            if (!_картаСчетов.ContainsKey(строка.Опер.СчётВыписки)) строка.Брать = false;
        // Transfers in transit are not closed in batch mode.
        if (Пакетный)
            foreach (var строка in _все) строка.ЗакроетПуть = null;
        СоединитьПереводы();
        // Now in batch mode, this only clears memory-based transfers.
        ВспомнитьВторыеСчета();
        ШагСчетов = false;
        OnPropertyChanged(nameof(Пакетный));
        OnPropertyChanged(nameof(ПолеСчётаВидно));
        ПоказатьСтроки();
        return true;
    }

    /// <summary>Пары «списание — зачисление» одной суммы в пределах счёта: сперва похожие на перевод между картами, затем прочие как возможные.</summary>
    private void НайтиВнутренниеПереводы()
    {
        // Each row joins at most one pair: a matched debit and credit leave свободные. The first
        // pass takes only pairs that look like transfers between cards and marks them exact; the
        // second takes any remaining pair and marks it as possible.
        var свободные = new HashSet<СтрокаВыписки>(_все.Where(с => !с.УжеЕсть));
        var приходы = _все.Where(с => !с.УжеЕсть && с.Опер.Сумма > 0)
            .GroupBy(с => с.Опер.Сумма)
            .ToDictionary(г => г.Key, г => г.ToList());
        var точных = 0;
        var возможных = 0;
        foreach (var похожиеНаПеревод in new[] { true, false })
        {
            foreach (var расход in _все.Where(с => !с.УжеЕсть && с.Опер.Сумма < 0))
            {
                if (!свободные.Contains(расход) || !приходы.TryGetValue(-расход.Опер.Сумма, out var кандидаты)) continue;
                // The first free candidate in file order is taken.
                var приход = кандидаты.FirstOrDefault(с => свободные.Contains(с) && ПараВнутриСчёта(расход, с)
                    && (!похожиеНаПеревод || ПомощникВыписок.ПохожеНаПереводМеждуКартами(расход.Опер, с.Опер)));
                if (приход is null) continue;
                if (похожиеНаПеревод)
                {
                    расход.ПометитьВнутреннимПереводом();
                    приход.ПометитьВнутреннимПереводом();
                    точных++;
                }
                else
                {
                    расход.ПометитьВозможнымВнутренним(приход);
                    приход.ПометитьВозможнымВнутренним(расход);
                    возможных++;
                }
                свободные.Remove(расход);
                свободные.Remove(приход);
            }
        }
        ВнутреннихПереводов = точных;
        ВозможныхВнутреннихПереводов = возможных;
    }

    /// <summary>
    /// A pair must agree on ПохожеНаПеревод, lie within ДнейВнутриСчёта days, share a label
    /// (case-insensitive), and the credit must not be a purchase return.
    /// </summary>
    private static bool ПараВнутриСчёта(СтрокаВыписки расход, СтрокаВыписки с) =>
        с.Опер.ПохожеНаПеревод == расход.Опер.ПохожеНаПеревод
        && Math.Abs(с.Опер.Дата.DayNumber - расход.Опер.Дата.DayNumber) <= ДнейВнутриСчёта
        && string.Equals(с.Опер.СчётВыписки, расход.Опер.СчётВыписки, StringComparison.OrdinalIgnoreCase)
        && !с.ВозвратПокупки;

    public int ВнутреннихПереводов { get; private set; }
    public int ВозможныхВнутреннихПереводов { get; private set; }

    /// <summary>Переводы между счетами одного файла: списание одного счёта и зачисление другого в тот же день.</summary>
    private void СоединитьПереводы()
    {
        // Works only in batch mode, pairing transfers between different accounts of one file.
        if (_картаСчетов is null) return;
        var переводы = _все.Where(с => !с.УжеЕсть && с.Опер.ПохожеНаПеревод && _картаСчетов.ContainsKey(с.Опер.СчётВыписки)).ToList();
        var свободные = new HashSet<СтрокаВыписки>(переводы);
        var соединено = 0;
        foreach (var расход in переводы.Where(с => с.Опер.Сумма < 0))
        {
            if (!свободные.Contains(расход)) continue;
            // The credit must have the opposite amount, the same date and a different label. The
            // debit gets a transfer to the credit's account; the credit is marked as the second
            // half, which the total reports among rows removed by the program.
            var приход = свободные.FirstOrDefault(с => с.Опер.Сумма == -расход.Опер.Сумма && с.Опер.Дата == расход.Опер.Дата
                && !string.Equals(с.Опер.СчётВыписки, расход.Опер.СчётВыписки, StringComparison.OrdinalIgnoreCase));
            if (приход is null) continue;
            var (ид, название) = _картаСчетов[приход.Опер.СчётВыписки];
            расход.НазначитьПеревод(ид, название);
            приход.ПометитьПоловинкой();
            свободные.Remove(расход);
            свободные.Remove(приход);
            соединено++;
        }
        ПереводовСоединено = соединено;
    }

    public int ПереводовСоединено { get; private set; }

    /// <summary>
    /// Plural for counts: 1 → "операция", 11 → "операций", 22 → "операции", 13 → "операций".
    /// </summary>
    private static string Операций(int н) =>
        н % 10 == 1 && н % 100 != 11 ? "операция"
        : н % 10 is >= 2 and <= 4 && (н % 100 is < 12 or > 14) ? "операции"
        : "операций";

    // ── таблица строк ─────────────────────────────────────────────────────────

    public bool МногоСтрок { get => _многоСтрок; private set => SetProperty(ref _многоСтрок, value); }

    public bool ТолькоПомеченныеПрограммой
    {
        get => _толькоПомеченные;
        set
        {
            if (SetProperty(ref _толькоПомеченные, value)) ПоказатьСтроки();
        }
    }

    public bool ЕстьПометкиПрограммы => _строкиСчёта.Any(с => с.ПомеченаПрограммой);

    private void ПоказатьСтроки()
    {
        // In batch mode the visible rows are those of mapped labels. Otherwise a null label shows
        // every row, and a set label requires exact, case-sensitive equality.
        _строкиСчёта = _все.Where(с => _картаСчетов is { } карта
            ? карта.ContainsKey(с.Опер.СчётВыписки)
            : СчётВыписки is null || с.Опер.СчётВыписки == СчётВыписки).ToList();
        OnPropertyChanged(nameof(ЕстьПометкиПрограммы));
        // The marked-only filter switches itself off when no marked rows remain, rather than
        // showing an empty table.
        if (_толькоПомеченные && !_строкиСчёта.Any(с => с.ПомеченаПрограммой))
        {
            _толькоПомеченные = false;
            OnPropertyChanged(nameof(ТолькоПомеченныеПрограммой));
        }
        var видимые = _толькоПомеченные ? _строкиСчёта.Where(с => с.ПомеченаПрограммой).ToList() : _строкиСчёта;
        // For a large list the flag is raised before the rows are replaced; for a small one it is
        // lowered only after. So a list above the threshold never arrives while МногоСтрок is off.
        var много = видимые.Count > ПорогВиртуализации;
        if (много) МногоСтрок = true;
        Строки.Заменить(видимые);
        if (!много) МногоСтрок = false;
        ПосчитатьИтог();
    }

    public string Итог { get => _итог; private set => SetProperty(ref _итог, value); }

    public void ПосчитатьИтог()
    {
        var строки = _строкиСчёта;
        // Only the current account's rows are counted, not the whole file.
        var готово = строки.Count(с => с.Брать && !с.НужнаСтатья);
        var безСтатьи = строки.Count(с => с.НужнаСтатья);
        var ужеЕсть = строки.Count(с => с.УжеЕсть);
        var отСебя = ПереводыОтСебяБезСчёта;
        var пришло = отСебя.Where(с => с.Опер.Сумма > 0).Sum(с => с.Опер.Сумма);
        var ушло = -отСебя.Where(с => с.Опер.Сумма < 0).Sum(с => с.Опер.Сумма);
        var снято = строки.Select(с => с.ПричинаСнятия).Where(п => п != ПричинаСнятия.Нет).ToList();

        // Example: three rows removed as already recorded and two as counter-transfers give "уже
        // записаны 3; встречные переводы 2".
        string Часть(ПричинаСнятия причина, string как)
        {
            var сколько = снято.Count(п => п == причина);
            return сколько > 0 ? $"{как} {сколько}" : string.Empty;
        }

        var причины = string.Join("; ", new[]
        {
            Часть(ПричинаСнятия.УжеЗаписана, "уже записаны"),
            Часть(ПричинаСнятия.ВстречныйПеревод, "встречные переводы"),
            Часть(ПричинаСнятия.ВнутриСчёта, "внутри счёта"),
            Часть(ПричинаСнятия.ПохожеУжеЗагружена, "похоже, уже загружены"),
            Часть(ПричинаСнятия.ПоловинкаПеревода, "вторые половинки переводов"),
            Часть(ПричинаСнятия.НеГрузитьПоПамяти, "по прежнему «не грузить»"),
        }.Where(ч => ч.Length > 0));
        // Possible in-account pairs stay ticked, so they are counted only while still taken.
        var возможныхСвоих = строки.Count(с => с.ВозможноВнутриСчёта.Length > 0 && с.Брать);
        Итог = $"К загрузке готово: {готово}"
               + (безСтатьи > 0 ? $"   ·   отмечено, но без статьи: {безСтатьи}" : string.Empty)
               + (ужеЕсть > 0 ? $"   ·   уже загружено раньше: {ужеЕсть}" : string.Empty)
               + (снято.Count > 0 ? $"   ·   снято программой: {снято.Count} ({причины})" : string.Empty)
               + (возможныхСвоих > 0 ? "   ·   возможно, переводы между своими картами: " + ПомощникВыписок.Сколько(возможныхСвоих, "строка", "строки", "строк") + " — галочки оставлены, проверьте" : string.Empty)
               + (отСебя.Count > 0
                   ? $"   ·   переводы от вас самих без второго счёта: {отСебя.Count}"
                     + (пришло > 0 ? ", пришло на " + Деньги.Показать(пришло, 2, false) : string.Empty)
                     + (ушло > 0 ? ", ушло " + Деньги.Показать(ушло, 2, false) : string.Empty)
                     + " — без них остаток не сойдётся с банком"
                   : string.Empty);
        // These properties are computed from the rows, so they are refreshed with the total.
        OnPropertyChanged(nameof(ЕстьПереводыОтСебя));
        OnPropertyChanged(nameof(ПодсказкаПереводовОтСебя));
        OnPropertyChanged(nameof(ЕстьПометкиПрограммы));
    }

    /// <summary>
    /// New transfer-looking rows with no decision at all: not paired, reconciled, closing a
    /// transfer in transit, assigned an article or given a second account. Each access builds a new
    /// list.
    /// </summary>
    public List<СтрокаВыписки> ПереводыОтСебяБезСчёта => _строкиСчёта
        .Where(с => !с.УжеЕсть && с.Опер.ПохожеНаПеревод && !с.ПоловинкаПеревода && !с.ВнутриСчёта && !с.ВстречныйПеревод
                    && с.Сведено.Length == 0 && с.ПереводНаИд is null && с.СтатьяИд is null && с.НоваяСтатьяИмя.Length == 0
                    && !с.ЗакроетПутьСейчас)
        .ToList();

    public bool ЕстьПереводыОтСебя => ПереводыОтСебяБезСчёта.Count > 0;

    public string ПодсказкаПереводовОтСебя
    {
        get
        {
            var строки = ПереводыОтСебяБезСчёта;
            if (строки.Count == 0) return string.Empty;
            return $"Все {строки.Count} строк, похожих на переводы от вас самих, — переводами со счёта, выбранного слева: пришло на "
                   + Деньги.Показать(строки.Where(с => с.Опер.Сумма > 0).Sum(с => с.Опер.Сумма), 2, false)
                   + ", ушло "
                   + Деньги.Показать(-строки.Where(с => с.Опер.Сумма < 0).Sum(с => с.Опер.Сумма), 2, false)
                   + ". Выделять их по одной не нужно.";
        }
    }

    public int НазначитьПереводВсемОтСебя(Guid счётИд, string название)
    {
        // Rows whose own account equals the chosen one are left out. When every candidate is left
        // out an error is shown; when there were no candidates, 0 is returned quietly.
        var строки = ПереводыОтСебяБезСчёта.Where(с => СчётСтроки(с) != счётИд).ToList();
        if (строки.Count == 0 && ЕстьПереводыОтСебя)
        {
            СказатьБеду("Это тот же счёт, по которому выписка. Второй счёт перевода — откуда вы переводили себе (или куда).");
            return 0;
        }
        foreach (var строка in строки)
        {
            строка.НазначитьПеревод(счётИд, название);
            строка.ВыбранаРукой = true;
        }
        ПосчитатьИтог();
        return строки.Count;
    }

    /// <summary>
    /// Outside batch mode this is the top field's selection; in batch mode it comes from the row's
    /// label, and is null when the label is not mapped.
    /// </summary>
    private Guid? СчётСтроки(СтрокаВыписки с)
    {
        if (_картаСчетов is null) return Счёт.Выбранная?.Ид;
        return _картаСчетов.TryGetValue(с.Опер.СчётВыписки, out var свой) ? свой.Item1 : null;
    }

    /// <summary>Счёт, на который грузится выписка (поле вверху).</summary>
    public ВыборСчёта Счёт { get; private set; }
    public ВыборСтатьи СтатьяРасхода { get; }
    public ВыборСтатьи СтатьяДохода { get; }

    /// <summary>Разрешает завести новую статью прямо из поля выбора.</summary>
    private void РазрешитьЗаведениеСтатьи(ВыборСтатьи выбор, ТипСтатьи тип)
    {
        выбор.ПодписьЗаведения = "Завести статью";
        выбор.ЗавестиНовую = п =>
        {
            using var б = _сессия.СоздатьКонтекст();
            // Creates a new article or brings back an existing one. On error the message is shown
            // and null tells the picker nothing was created.
            var статья = ВыборСтатьи.ЗавестиИлиОживить(б, п, тип, out _, out var беда);
            if (беда is not null)
            {
                СказатьБеду(беда);
                return null;
            }

            // Clears only errors that mention articles.
            if (Беда.Contains("стать", StringComparison.OrdinalIgnoreCase)) УбратьБеду();
            // Group pickers re-read their lists so the new article is offered in them too.
            foreach (var г in Группы) г.Статья.Перечитать(б);
            return статья;
        };
    }

    public ВыборПроекта Проект { get; }

    /// <summary>
    /// With убрать the project is cleared; otherwise the chosen project is required. Rows already
    /// in the base are skipped and not counted.
    /// </summary>
    public int НазначитьПроект(IReadOnlyList<СтрокаВыписки> кому, bool убрать)
    {
        var проект = убрать ? null : Проект.Выбранная;
        if (!убрать && проект is null)
        {
            СказатьБеду("Сначала выберите проект в поле слева — или нажмите «Без проекта», чтобы снять его.");
            return 0;
        }
        var назначено = 0;
        foreach (var строка in кому.Where(с => !с.УжеЕсть))
        {
            строка.НазначитьПроект(проект?.Ид, проект?.Название ?? string.Empty);
            назначено++;
        }
        // The error is cleared only when at least one row changed.
        if (назначено > 0) УбратьБеду();
        return назначено;
    }

    /// <summary>Второй счёт перевода.</summary>
    public ВыборСчёта СчётПеревода { get; private set; }

    /// <summary>Счета, заведённые в этой загрузке.</summary>
    private readonly List<Guid> _заведённыеСчета = [];

    public int УбратьПустыеЗаведённые()
    {
        if (_заведённыеСчета.Count == 0) return 0;
        using var база = _сессия.СоздатьКонтекст();
        var служба = new СлужбаСчетов(база);
        // Tries to delete each tracked account that still exists and counts the successes; the
        // list is emptied either way.
        var убрано = _заведённыеСчета.Count(ид => база.Счета.Any(с => с.Ид == ид) && служба.Удалить(ид).Удалось);
        _заведённыеСчета.Clear();
        return убрано;
    }

    /// <summary>
    /// Creates a money account like ЗавестиНедостающиеСчета but for the top field, and returns an
    /// empty string on success.
    /// </summary>
    public string ЗавестиСчёт(string название)
    {
        using var б = _сессия.СоздатьКонтекст();
        var единица = б.Единицы.FirstOrDefault(е => е.Базовая);
        if (единица is null) return "В базе нет основной единицы учёта — заведите счёт в разделе «Счета».";
        var деньги = б.Счета.FirstOrDefault(с => с.ЭтоГруппа && с.РодительИд == null && с.Название == "Деньги");
        var итог = new СлужбаСчетов(б).Создать(название, единица.Ид, ВидСчёта.Деньги, деньги?.Ид, 0, null, null, false, null);
        if (!итог.Удалось) return Беды(итог);
        _заведённыеСчета.Add(итог.Запись.Value);
        // Fresh pickers pick up the new account. The change handler is re-attached because the old
        // one is bound to the replaced picker.
        Счёт = new ВыборСчёта(б, true, false, null);
        СчётПеревода = new ВыборСчёта(б, true, false, null) { СвоёПриглашение = "второй счёт перевода" };
        СледитьЗаСчётом();
        OnPropertyChanged(nameof(Счёт));
        OnPropertyChanged(nameof(СчётПеревода));
        // Selecting the new account fires the handler, which re-marks the rows.
        Счёт.ВстатьНа(итог.Запись.Value, false);
        return string.Empty;
    }

    /// <summary>
    /// With иПохожим, other rows of the whole file that share a non-empty Признак with a selected
    /// row get the article too. Rows of the wrong sign are counted as unsuitable.
    /// </summary>
    public (int Назначено, int НеПодошло) Назначить(IReadOnlyList<СтрокаВыписки> кому, Guid статьяИд, string название, bool иПохожим)
    {
        var строки = new List<СтрокаВыписки>(кому);
        if (иПохожим)
        {
            var признаки = кому.Select(Признак).Where(п => п.Length > 0).ToHashSet();
            строки.AddRange(_все.Where(с => !кому.Contains(с) && признаки.Contains(Признак(с))));
        }
        var назначено = 0;
        var неПодошло = 0;
        // +1 for an income article; -1 for anything else, including an article that was not found.
        var знак = ЗнакСтатьи(статьяИд);
        foreach (var строка in строки)
        {
            // Returns count as expense (-1), other rows go by amount sign; purchase returns also
            // accept income articles. Example: a +300 return with an expense article gives -1 ==
            // -1 and is assigned.
            if ((строка.ЭтоВозврат ? -1 : Знак(строка)) != знак && !(строка.ВозвратПокупки && знак == 1))
            {
                неПодошло++;
                continue;
            }
            // A row closing a transfer in transit that was only pulled in as similar is skipped
            // without being counted. A selected one gives up the transit close.
            if (строка.ЗакроетПуть is not null && !кому.Contains(строка)) continue;
            if (строка.ЗакроетПуть is not null) строка.ОтказОтПути = true;
            строка.НазначитьСтатью(статьяИд, название);
            строка.ВыбранаРукой = true;
            назначено++;
        }
        ПосчитатьИтог();
        return (назначено, неПодошло);
    }

    public string? НазначитьВПуть(IReadOnlyList<СтрокаВыписки> кому)
    {
        if (кому.Count == 0) return НичегоНеВыделено("Счёт позже");
        // The own account comes from the first selected row only.
        if (СчётСтроки(кому[0]) is not { } свой) return "Сначала выберите счёт, на который грузить, — «в путь» уходит с него.";
        using var б = _сессия.СоздатьКонтекст();
        // The transit account is obtained for the currency unit of the own account, then assigned
        // as the second account of every selected row.
        var единица = б.Счета.AsNoTracking().Where(с => с.Ид == свой).Select(с => с.ЕдиницаИд).First();
        var итог = ПереводыВПути.Завести(б, единица);
        if (!итог.Удалось) return Беды(итог);
        var название = б.Счета.Where(с => с.Ид == итог.Запись.Value).Select(с => с.Название).First();
        НазначитьПеревод(кому, итог.Запись.Value, название);
        return null;
    }

    public void НазначитьПеревод(IReadOnlyList<СтрокаВыписки> кому, Guid счётИд, string название)
    {
        foreach (var строка in кому)
        {
            // An explicit transfer replaces any pending transit close for the row.
            if (строка.ЗакроетПуть is not null) строка.ОтказОтПути = true;
            строка.НазначитьПеревод(счётИд, название);
            строка.ВыбранаРукой = true;
        }
        ПосчитатьИтог();
    }

    /// <summary>
    /// Similarity key in priority order: accrual kind, shop, bank category, MCC. Prefixes keep
    /// kinds apart, so shop "ABC" ("т:ABC") never matches category "ABC" ("к:ABC"). An empty key
    /// matches nothing.
    /// </summary>
    private static string Признак(СтрокаВыписки с)
    {
        var начисление = БанковскиеНачисления.Узнать(с.Опер);
        if (начисление is { Length: > 0 }) return "н:" + начисление;
        if (с.Опер.ТорговаяТочка.Length > 0) return "т:" + с.Опер.ТорговаяТочка.ToUpperInvariant();
        if (с.Опер.КатегорияБанка.Length > 0) return "к:" + с.Опер.КатегорияБанка.ToUpperInvariant();
        return с.Опер.Мсс.Length > 0 ? "м:" + с.Опер.Мсс : string.Empty;
    }

    private static int Знак(СтрокаВыписки с) => с.Опер.Сумма >= 0 ? 1 : -1;

    private int ЗнакСтатьи(Guid ид)
    {
        using var б = _сессия.СоздатьКонтекст();
        var статья = б.Статьи.FirstOrDefault(с => с.Ид == ид);
        return статья is not null && статья.Тип == ТипСтатьи.Доход ? 1 : -1;
    }

    /// <summary>
    /// Finds or creates the root "Из выписок" branch of the row's type, then creates the article
    /// under it. When creation fails but an article of that name already sits under the branch,
    /// that article is returned instead of an error.
    /// </summary>
    public (Guid? Ид, string Название, string Беда) НоваяСтатья(СтрокаВыписки строка, string название)
    {
        var тип = строка.РасходнаяСтатья ? ТипСтатьи.Расход : ТипСтатьи.Доход;
        using var б = _сессия.СоздатьКонтекст();
        var служба = new СлужбаСтатей(б);
        var ветка = б.Статьи.FirstOrDefault(с => с.Тип == тип && с.РодительИд == null && с.Название == "Из выписок");
        Guid веткаИд;
        if (ветка is not null) веткаИд = ветка.Ид;
        else
        {
            var создана = служба.Создать("Из выписок", тип, null, null, null, null, null, null);
            if (!создана.Удалось) return (null, string.Empty, Беды(создана));
            веткаИд = создана.Запись.Value;
        }
        var итог = служба.Создать(название.Trim(), тип, веткаИд, null, null, null, null, null);
        if (!итог.Удалось)
        {
            var есть = б.Статьи.FirstOrDefault(с => с.РодительИд == веткаИд && с.Название == название.Trim());
            if (есть is null) return (null, string.Empty, Беды(итог));
            return (есть.Ид, есть.Название, string.Empty);
        }
        return (итог.Запись, название.Trim(), string.Empty);
    }

    /// <summary>
    /// Name proposal: bank category, then shop, then the description cut to 40 characters.
    /// </summary>
    public static string ИмяНовойСтатьи(СтрокаВыписки строка)
    {
        if (строка.Опер.КатегорияБанка.Length > 0) return строка.Опер.КатегорияБанка;
        if (строка.Опер.ТорговаяТочка.Length > 0) return строка.Опер.ТорговаяТочка;
        return строка.Опер.Описание.Length > 40 ? строка.Опер.Описание[..40] : строка.Опер.Описание;
    }

    private static string ИмяАвтоСтатьи(ОперацияВыписки оп, bool расход)
    {
        if (оп.КатегорияБанка.Length > 0) return оп.КатегорияБанка;
        return ПомощникВыписок.ИмяПоМсс(оп.Мсс) ?? (расход ? "Прочие расходы" : "Прочие поступления");
    }

    /// <summary>
    /// Joins the texts of all objections with spaces.
    /// </summary>
    private static string Беды(ИтогЗаписи итог) => string.Join(" ", итог.Возражения.Select(в => в.Текст));

    // ── остаток и сверка после загрузки ───────────────────────────────────────

    public DateOnly? СтарейшаяЗагруженная { get; private set; }

    public bool ПредложитьОстаток { get => _предложитьОстаток; private set => SetProperty(ref _предложитьОстаток, value); }

    public bool ОстатокВключен
    {
        get => _остатокВключен;
        set
        {
            // СверкаДоступна depends on this switch, so its change is raised too.
            if (SetProperty(ref _остатокВключен, value)) OnPropertyChanged(nameof(СверкаДоступна));
        }
    }

    public bool ПредложитьСверку { get => _предложитьСверку; private set => SetProperty(ref _предложитьСверку, value); }

    public bool СверкаВключена { get => _сверкаВключена; set => SetProperty(ref _сверкаВключена, value); }

    /// <summary>
    /// A reconciliation text without a proposal means the balances differ.
    /// </summary>
    public bool ЕстьРасхождениеСверки => !ПредложитьСверку && ТекстСверки.Length > 0;

    public bool СверкаДоступна => !_сверкаСОстатком || ОстатокВключен;

    public bool ПрименитьСверку()
    {
        // Needs a pending proposal, the switch on, its opening-balance condition met and an
        // account selected.
        if (!ПредложитьСверку || !СверкаВключена || !СверкаДоступна || Счёт.Выбранная is not { } счёт) return false;
        using var б = _сессия.СоздатьКонтекст();
        var служба = new СлужбаСверки(б);
        // The calculated balance is checked again; if records changed since the load and it no
        // longer equals the bank figure, nothing is recorded.
        if (служба.Расчётный(счёт.Ид, _деньСверки) != _банкНаКонец) return false;
        var итог = служба.Свериться(счёт.Ид, _деньСверки, _банкНаКонец, false);
        // The reconciliation record is appended to this load's journal entry, so undoing the load
        // can cover it.
        if (итог.Удалось && _журнал is { } журнал && итог.Запись is { } сверка)
            ЖурналЗагрузок.Дописать(б, журнал, null, [сверка]);
        return итог.Удалось;
    }

    public string ПрименитьНачальныйОстаток()
    {
        // Returns an empty string both on success and when there is nothing to apply.
        if (!ПредложитьОстаток || Счёт.Выбранная is not { } счёт) return string.Empty;
        using var б = _сессия.СоздатьКонтекст();
        // The start time is set one second early so the query below still finds opening-balance
        // operations created by this call despite clock rounding.
        var началоUtc = DateTime.UtcNow.AddSeconds(-1);
        var итог = new СлужбаСчетов(б).ПоставитьНачальныйОстаток(счёт.Ид, _входящийОстаток, _датаОстатка);
        if (итог.Удалось && _журнал is { } журнал)
        {
            var операции = (from о in б.Операции.AsNoTracking()
                            join д in б.Движения.AsNoTracking() on о.Ид equals д.ОперацияИд
                            where о.Вид == ВидОперации.НачальныйОстаток && д.СчётИд == счёт.Ид && о.СозданоUtc >= началоUtc
                            select о.Ид).ToList();
            if (операции.Count > 0) ЖурналЗагрузок.Дописать(б, журнал, операции, null);
        }
        return итог.Удалось ? string.Empty : Беды(итог);
    }

    // ── состояние окна ────────────────────────────────────────────────────────

    public bool Готово
    {
        // The table step depends on this flag, so the dependent properties are raised too.
        get => _готово;
        private set
        {
            SetProperty(ref _готово, value);
            OnPropertyChanged(nameof(НеГотово));
            OnPropertyChanged(nameof(ШагТаблицы));
        }
    }

    public bool НеГотово => !Готово;

    public string Отчёт { get => _отчёт; private set => SetProperty(ref _отчёт, value); }

    public bool ВыделеныДоходы
    {
        get => _выделеныДоходы;
        set
        {
            if (SetProperty(ref _выделеныДоходы, value)) OnPropertyChanged(nameof(ВыделеныРасходы));
        }
    }

    public bool ВыделеныРасходы => !_выделеныДоходы;

    public int Выделено
    {
        get => _выделено;
        set
        {
            if (SetProperty(ref _выделено, value)) OnPropertyChanged(nameof(ПодписьВыделения));
        }
    }

    public string ПодписьВыделения => _выделено != 0
        ? "Выделено: " + ПомощникВыписок.Сколько(_выделено, "строка", "строки", "строк") + " — кнопки ниже действуют на них. Галочка слева решает только, попадёт ли строка в загрузку."
        : "Ничего не выделено. Кнопки ниже действуют на выделенные строки (щелчок по строке, несколько — Ctrl или Shift), а не на отмеченные галочкой.";

    /// <summary>
    /// Explains that buttons act on highlighted rows, not on ticked ones.
    /// </summary>
    public static string НичегоНеВыделено(string кнопка) =>
        "«" + кнопка + "» действует на выделенные строки — подсвеченные щелчком по строке (несколько — с Ctrl или Shift), а не на отмеченные галочкой. Выделите нужные строки и нажмите ещё раз.";

    /// <summary>
    /// Checks an account outside batch mode, then at least one ticked new row with an article.
    /// Messages in order: rows without article, all already loaded (e.g. 10 of 10), some loaded,
    /// none ticked.
    /// </summary>
    public bool ПроверкаПередЗагрузкой()
    {
        УбратьБеду();
        if (!Пакетный && Счёт.Выбранная is null)
        {
            СказатьБеду("Сначала выберите счёт, на который грузить, — поле «На какой счёт грузить» вверху.");
            ТребуетсяСчёт = true;
            return false;
        }
        if (_строкиСчёта.Count(с => с.Брать && !с.УжеЕсть && !с.НужнаСтатья) == 0)
        {
            var безСтатьи = _строкиСчёта.Count(с => с.НужнаСтатья);
            var ужеЕсть = _строкиСчёта.Count(с => с.УжеЕсть);
            СказатьБеду(безСтатьи > 0
                ? $"Отмеченным строкам ({безСтатьи}) не назначена статья — выделите их щелчком и назначьте статью кнопками ниже, тогда они загрузятся."
                : ужеЕсть > 0 && ужеЕсть == _строкиСчёта.Count
                    ? $"Эта выписка уже загружена: все операции ({ужеЕсть}) есть в базе, брать из неё нечего. "
                      + "Записи на месте — найдите их отбором по этому счёту и датам выписки."
                    : ужеЕсть > 0
                        ? $"Ни одна строка не отмечена. Загружены прежде: {ужеЕсть} из {_строкиСчёта.Count} — у них галочка не нажимается; "
                          + "остальные отметьте галочкой слева или выделите щелчком и назначьте им статью."
                        : "Ни одна строка не отмечена: поставьте галочку слева — или выделите строки щелчком и назначьте им статью, тогда галочка встанет сама.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Buffers and pending assignments are dropped, so finishing shows only the abort text with no
    /// proposals.
    /// </summary>
    public void ПрерватьЗагрузку(string причина)
    {
        _предложитьБуфер = false;
        _текстОстаткаБуфер = string.Empty;
        _сверкаБуфер = false;
        _текстСверкиБуфер = string.Empty;
        _назначитьПосле.Clear();
        ЗавершитьЗагрузку("Загрузка прервалась: " + причина + "\nИз этой выписки ничего не записано — база осталась как была. Откройте файл снова и загрузите ещё раз.");
    }

    /// <summary>
    /// Rows get the articles created during the load, the buffered proposals become visible, and
    /// the current label is marked loaded before Готово switches the window.
    /// </summary>
    public void ЗавершитьЗагрузку(string отчёт)
    {
        foreach (var (строка, ид, название) in _назначитьПосле) строка.НазначитьСтатью(ид, название);
        _назначитьПосле.Clear();
        ПродвижениеДоля = 0;
        ПродвижениеТекст = string.Empty;
        ТекстОстатка = _текстОстаткаБуфер;
        OnPropertyChanged(nameof(ТекстОстатка));
        ПредложитьОстаток = _предложитьБуфер;
        ТекстСверки = _текстСверкиБуфер;
        OnPropertyChanged(nameof(ТекстСверки));
        ПредложитьСверку = _сверкаБуфер;
        OnPropertyChanged(nameof(ЕстьРасхождениеСверки));
        Отчёт = отчёт;
        if (СчётВыписки is { Length: > 0 } метка) _загруженныеМетки.Add(метка);
        Готово = true;
    }

    /// <summary>
    /// First label other than the current one that is not loaded yet, in file order; null in batch
    /// mode.
    /// </summary>
    public string? СледующийСчётВыписки => Пакетный ? null
        : СчетаВыписки.FirstOrDefault(с => !string.Equals(с, СчётВыписки, StringComparison.OrdinalIgnoreCase) && !_загруженныеМетки.Contains(с));

    public void ПерейтиКСледующемуСчёту()
    {
        var следующий = СледующийСчётВыписки;
        if (следующий is null) return;
        Готово = false;
        УбратьБеду();
        // Setting the label re-filters rows and looks up its remembered account.
        СчётВыписки = следующий;
    }

    /// <summary>
    /// Returns the account, the statement (or its part for the current label) and the file name, or
    /// null after showing the reason.
    /// </summary>
    public (Guid Счёт, РазобраннаяВыписка Выписка, string Файл)? ДляСверки()
    {
        if (_выписка is null) return null;
        if (ШагСчетов || Пакетный)
        {
            Беда = "Сверка идёт по одному счёту, а в этом файле их несколько. Сохраните в банке выписку одного счёта — или загрузите этот файл, а сверьте потом: «Сверить с банком…» → «Найти расхождение…» → «По файлу выписки…».";
            return null;
        }
        if (Счёт.Счёт?.Ид is not { } счёт)
        {
            ТребуетсяСчёт = true;
            Беда = "Сначала выберите счёт — с ним выписка и сверится.";
            return null;
        }
        var выписка = _выписка;
        // With several labels only the current label's operations are kept, and the header
        // balances are dropped.
        if (ЕстьНесколькоСчетов && СчётВыписки is { } свой)
            выписка = выписка with
            {
                Операции = выписка.Операции.Where(о => о.СчётВыписки == свой).ToList(),
                ВходящийОстаток = null,
                ИсходящийОстаток = null,
            };
        if (выписка.Операции.Count == 0)
        {
            Беда = "В выписке этого счёта нет операций — сверять нечего.";
            return null;
        }
        return (счёт, выписка, _имяФайла);
    }

    /// <summary>
    /// Synchronous path: check, load, then publish the result.
    /// </summary>
    public bool ВыполнитьЗагрузку()
    {
        if (!ПроверкаПередЗагрузкой()) return false;
        ЗавершитьЗагрузку(Загрузить());
        return true;
    }

    /// <summary>
    /// On an exception the pending assignments are cleared and the earliest-date marker is restored
    /// before rethrowing.
    /// </summary>
    public string Загрузить()
    {
        _назначитьПосле.Clear();
        var старейшая = СтарейшаяЗагруженная;
        try
        {
            return ЗагрузитьВнутри();
        }
        catch
        {
            _назначитьПосле.Clear();
            СтарейшаяЗагруженная = старейшая;
            throw;
        }
    }

    /// <summary>
    /// Writes the ticked new rows of the current view in one transaction and returns the report
    /// text. Proposals go into buffers for ЗавершитьЗагрузку.
    /// </summary>
    private string ЗагрузитьВнутри()
    {
        if (!Пакетный && Счёт.Выбранная is null) return "Сначала выберите счёт, на который грузить.";
        _журнал = null;
        using var база = _сессия.СоздатьКонтекст();
        // Nothing is written until Commit below; an exception before it disposes the transaction
        // uncommitted, and EF Core rolls it back.
        using var транзакция = база.Database.BeginTransaction();
        var служба = new СлужбаИмпортаВыписок(база);
        var знакиПоСчёту = new Dictionary<Guid, int>();
        var счётИд = Пакетный ? Guid.Empty : Счёт.Выбранная!.Ид;
        // Outside batch mode one account's digits serve every row; in batch mode they are looked
        // up per row and cached.
        var знаков = Пакетный ? 2 : ЗнаковСчёта(счётИд);
        var брать = _строкиСчёта.Where(с => с.Брать && !с.УжеЕсть).ToList();
        DateOnly? первая = брать.Count > 0 ? брать.Min(с => с.Опер.Дата) : null;
        // Balance at the end of the day before the first loaded row. An opening balance is
        // proposed only when this is zero.
        var остатокДо = !Пакетный && первая is { } день ? new СлужбаОпераций(база).Остаток(счётИд, день.AddDays(-1)) : 0;
        var записей = 0;
        var переводов = 0;
        var безСтатьи = 0;
        var новыхСтатей = 0;
        var закрытоПутей = 0;
        var вПуть = 0;
        // Set of transit accounts, used to count transfers sent "в путь".
        var пути = ПереводыВПути.Все(база);
        var началоUtc = DateTime.UtcNow;
        var записи = new List<Guid>();
        var ошибки = new List<string>();
        var службаСтатей = new СлужбаСтатей(база);
        var веткиПоТипу = new Dictionary<ТипСтатьи, Guid>();
        var поИмени = new Dictionary<(ТипСтатьи, string), Guid>();
        var сделано = 0;
        var вторыеСчета = new List<(Guid, ОперацияВыписки, Guid?)>();
        foreach (var строка in брать)
        {
            // Tracking is cleared per row so each write starts with nothing tracked from earlier
            // rows.
            база.ChangeTracker.Clear();
            сделано++;
            // Progress is posted every tenth row and on the last: 25 rows report at 10, 20 and 25.
            if (сделано % 10 == 0 || сделано == брать.Count) Продвинуться(сделано, брать.Count);
            var счёт = СчётДля(строка);
            var оп = ПодЗнаки(строка.Опер, Пакетный ? ЗнаковСчёта(счёт) : знаков);
            var статьяИд = строка.СтатьяИд;
            var закрытьПуть = !Пакетный && строка.ЗакроетПутьСейчас;
            // A proposed name becomes an article only here, created or found by name; the row
            // records it after the load via _назначитьПосле.
            if (!закрытьПуть && строка.НоваяСтатьяИмя.Length > 0
                && СтатьяПоИмени(строка.РасходнаяСтатья ? ТипСтатьи.Расход : ТипСтатьи.Доход, строка.НоваяСтатьяИмя) is { } новая)
            {
                статьяИд = новая;
                _назначитьПосле.Add((строка, новая, строка.НоваяСтатьяИмя));
            }
            ИтогЗаписи итог;
            if (закрытьПуть)
            {
                итог = ПереводыВПути.Закрыть(база, строка.ЗакроетПуть!.ОперацияИд, счёт);
                if (итог.Удалось) закрытоПутей++;
            }
            else if (строка.ПереводНаИд is { } второй)
            {
                // A negative amount is written from the own account to the second one, a positive
                // one from the second to the own.
                итог = оп.Сумма < 0
                    ? служба.ЗаписатьПеревод(оп, счёт, второй, строка.ПроектИд)
                    : служба.ЗаписатьПеревод(оп, второй, счёт, строка.ПроектИд);
                if (итог.Удалось)
                {
                    переводов++;
                    if (пути.Contains(второй)) вПуть++;
                    вторыеСчета.Add((счёт, строка.Опер, второй));
                }
            }
            else if (статьяИд is { } статья)
            {
                итог = служба.Записать(оп, счёт, статья, строка.ПроектИд, строка.Опер);
                if (итог.Удалось)
                {
                    записей++;
                    вторыеСчета.Add((счёт, строка.Опер, null));
                    if (итог.Запись is { } запись) записи.Add(запись);
                }
            }
            else
            {
                // Rows with no article, transfer or transit close are counted as skipped and write
                // nothing.
                безСтатьи++;
                continue;
            }
            // Transfer record ids also go into the journal list.
            if (итог.Удалось && итог.Запись is { } ид && строка.ПереводНаИд.HasValue) записи.Add(ид);
            // Failures are collected with date and description; only successes can move the
            // earliest date.
            if (!итог.Удалось) ошибки.Add($"{строка.Дата} {строка.Описание}: {Беды(итог)}");
            else if (СтарейшаяЗагруженная is null || строка.Опер.Дата < СтарейшаяЗагруженная)
                СтарейшаяЗагруженная = строка.Опер.Дата;
        }

        if (вторыеСчета.Count > 0)
        {
            // Tracking is cleared again before storing which second accounts were used.
            база.ChangeTracker.Clear();
            служба.ЗапомнитьВторыеСчета(вторыеСчета);
        }
        var загружено = записей + переводов + закрытоПутей;
        if (загружено > 0 && _выписка is not null)
        {
            // Label-to-account mappings are remembered only when something was loaded.
            if (_картаСчетов is { } картаСчетов)
                foreach (var (метка, свой) in картаСчетов) служба.ЗапомнитьСчёт(метка, свой.Item1);
            else
                служба.ЗапомнитьСчёт(СчётВыписки ?? _выписка.Счёт, счётИд);
        }

        _предложитьБуфер = false;
        _текстОстаткаБуфер = string.Empty;
        // Proposed only outside batch mode, with a nonzero header opening balance, something
        // loaded and a zero balance before the first day. Example: first row on 10.03 gives the
        // balance on 09.03.
        if (!Пакетный && _выписка?.ВходящийОстаток is { } входящий && входящий != 0 && загружено > 0
            && первая is { } начало && остатокДо == 0)
        {
            _входящийОстаток = ПодЗнаки(new ОперацияВыписки(начало, "", входящий, "", ""), знаков).Сумма;
            _датаОстатка = начало.AddDays(-1);
            _текстОстаткаБуфер = $"Записать остаток на начало выписки: {Деньги.Показать(входящий, 2, true)} "
                                 + $"на {_датаОстатка:dd.MM.yyyy} — как в шапке банка. Выписка не с начала жизни счёта, "
                                 + "и без этого остаток счёта уйдёт в минус.";
            _предложитьБуфер = true;
        }

        _сверкаБуфер = false;
        _текстСверкиБуфер = string.Empty;
        // Reconciliation is considered only when the statement has a closing balance and an end
        // date not in the future.
        if (!Пакетный && _выписка is { ИсходящийОстаток: { } исходящий, По: { } конец } && загружено > 0
            && конец <= DateOnly.FromDateTime(DateTime.Today))
        {
            var сверки = new СлужбаСверки(база);
            var вБанке = ПодЗнаки(new ОперацияВыписки(конец, "", исходящий, "", ""), знаков).Сумма;
            // The proposed opening balance is added because it is not written yet.
            var поЗаписям = сверки.Расчётный(счётИд, конец) + (_предложитьБуфер ? _входящийОстаток : 0);
            var последняя = сверки.Последняя(счётИд);
            var ужеСверено = последняя is not null && последняя.Дата >= конец;
            var пояснение = string.Empty;
            // Example: bank 60 000, limit 50 000, records 10 000. 60 000 − 50 000 equals the
            // records, so the bank figure is treated as available funds including the limit and
            // reduced to 10 000.
            if (вБанке != поЗаписям && база.Счета.Find(счётИд)?.КредитныйЛимит is { } лимит && лимит > 0 && вБанке - лимит == поЗаписям)
            {
                пояснение = $" (в выписке {Деньги.Показать(вБанке, знаков, true)} — доступно вместе с кредитным лимитом {Деньги.Показать(лимит, знаков, true)})";
                вБанке -= лимит;
            }
            // When the balances match but a reconciliation already exists on or after the end
            // date, no text is produced.
            if (вБанке == поЗаписям && !ужеСверено)
            {
                _банкНаКонец = вБанке;
                _деньСверки = конец;
                _сверкаБуфер = true;
                _сверкаСОстатком = _предложитьБуфер && _входящийОстаток != 0;
                _текстСверкиБуфер = $"Зафиксировать сверку с банком по {конец:dd.MM.yyyy}: остаток по записям {Деньги.Показать(вБанке, знаков, true)} — как в выписке"
                                    + пояснение
                                    + (_сверкаСОстатком ? " (вместе с остатком на начало — галка выше)." : ".");
            }
            else if (вБанке != поЗаписям)
            {
                _текстСверкиБуфер = $"Остаток по записям на {конец:dd.MM.yyyy} — {Деньги.Показать(поЗаписям, знаков, true)}, "
                                    + $"в выписке банка — {Деньги.Показать(вБанке, знаков, true)}: разница {Деньги.Показать(вБанке - поЗаписям, знаков, true)}. Сверка не зафиксирована — обычно "
                                    + "это невзятые переводы или записи раньше начала выписки.";
            }
        }

        var отчёт = $"Загружено записей: {записей}"
                    + (переводов > 0 ? $", переводов: {переводов}" : string.Empty)
                    + (новыхСтатей > 0 ? $". Новых статей в ветке «Из выписок»: {новыхСтатей} — их можно перетащить в свои места дерева, записи не потеряются." : string.Empty);
        if (вПуть > 0)
            отчёт += $"\nВ «Переводы в пути»: {вПуть} — второй счёт уточнится сам, когда загрузите выписку банка, куда пришли (или откуда "
                     + "ушли) деньги. Пока он не найден, «Главная» напомнит, а остаток «Переводов в пути» показывает, сколько ждёт.";
        if (закрытоПутей > 0)
            отчёт += $"\nПереводов «в пути» нашли вторую сторону: {закрытоПутей} — они стали обычными переводами, новых записей не появилось.";
        if (служба.Запланировано > 0)
            отчёт += $"\nС будущей датой — запланированными: {служба.Запланировано}. В остаток они войдут, когда "
                     + "наступит срок и вы их проведёте, — как будущие записи, введённые руками.";
        // Transfer-looking rows left unticked that no matcher explained.
        var невзятыеПереводы = _строкиСчёта.Where(с => !с.Брать && !с.УжеЕсть && с.Опер.ПохожеНаПеревод && !с.ПоловинкаПеревода
                                                        && !с.ВстречныйПеревод && с.Сведено.Length == 0 && с.ЗакроетПуть is null).ToList();
        var незакрытыхПутей = Пакетный ? 0 : _строкиСчёта.Count(с => !с.Брать && !с.УжеЕсть && с.ЗакроетПутьСейчас);
        if (незакрытыхПутей > 0)
            отчёт += $"\nНе загружены вторые стороны переводов «в пути»: {незакрытыхПутей} — эти переводы так и ждут на «Переводах в пути». "
                     + "Поставьте строкам галочку и загрузите снова: перевод станет обычным, уже загруженное не задвоится.";
        if (невзятыеПереводы.Count > 0)
        {
            var пришло = невзятыеПереводы.Where(с => с.Опер.Сумма > 0).Sum(с => с.Опер.Сумма);
            var ушло = -невзятыеПереводы.Where(с => с.Опер.Сумма < 0).Sum(с => с.Опер.Сумма);
            отчёт += $"\nНе загружены переводы между своими счетами: {невзятыеПереводы.Count}"
                     + (пришло > 0 ? ", пришло на " + Деньги.Показать(пришло, 2, false) : string.Empty)
                     + (ушло > 0 ? ", ушло " + Деньги.Показать(ушло, 2, false) : string.Empty)
                     + ". Пока их нет, остаток счёта не сойдётся с банковским: вернитесь к таблице позже, выделите их и отметьте кнопкой «Это перевод» — или «Счёт позже», если второй счёт по выписке не понять (повторная загрузка того же файла ничего не задвоит).";
        }
        if (безСтатьи > 0)
            отчёт += $". Осталось без статьи и не загружено: {безСтатьи} — им можно назначить статью и загрузить снова: уже загруженное не задвоится.";

        // The journal entry is written inside the same transaction, with the record ids and the
        // accounts created in this wizard.
        var журнал = ЖурналЗагрузок.Записать(база, "Выписка", (_выписка?.Банк + " · " + _имяФайла).Trim(' ', '·'),
            записи, началоUtc, _заведённыеСчета);
        транзакция.Commit();
        if (журнал is not null)
        {
            _журнал = журнал.Ид;
            // After the commit the created accounts belong to the load, so УбратьПустыеЗаведённые
            // no longer touches them.
            _заведённыеСчета.Clear();
            отчёт += "\nПередумали — правой кнопкой по ленте → «Отменить загрузку…»: уберёт " + Записей(журнал.Записи.Count) + " этой загрузки.";
        }
        // At most the first five failures are listed.
        if (ошибки.Count > 0)
            отчёт += "\nНе получилось: " + string.Join("; ", ошибки.Take(5));
        return отчёт;

        int ЗнаковСчёта(Guid ид)
        {
            // Digits per account are cached for the rest of the load.
            if (!знакиПоСчёту.TryGetValue(ид, out var к))
                знакиПоСчёту[ид] = к = база.Счета.Where(с => с.Ид == ид).Select(с => с.Единица.ЗнаковПослеЗапятой).First();
            return к;
        }

        // In batch mode the row's label picks the account; otherwise, or for an unmapped label,
        // the top field's selection is used.
        Guid СчётДля(СтрокаВыписки с) =>
            _картаСчетов is { } карта && карта.TryGetValue(с.Опер.СчётВыписки, out var найденный)
                ? найденный.Item1
                : Счёт.Выбранная!.Ид;

        // Lookup order: this load's cache, an active article of that type and name, the target of
        // a merged article, then a new article under "Из выписок". The branch is created once per
        // type, and null is returned if any creation fails.
        Guid? СтатьяПоИмени(ТипСтатьи тип, string имя)
        {
            if (поИмени.TryGetValue((тип, имя), out var известная)) return известная;
            var есть = база.Статьи.FirstOrDefault(с => с.Тип == тип && !с.Архивная && с.Название == имя);
            if (есть is not null) return поИмени[(тип, имя)] = есть.Ид;
            if (службаСтатей.ЦельСлитойПоИмени(имя, тип, false) is { } слитая) return поИмени[(тип, имя)] = слитая;
            if (!веткиПоТипу.TryGetValue(тип, out var веткаИд))
            {
                var ветка = база.Статьи.FirstOrDefault(с => с.Тип == тип && с.РодительИд == null && с.Название == "Из выписок");
                if (ветка is not null) веткаИд = ветка.Ид;
                else
                {
                    var создана = службаСтатей.Создать("Из выписок", тип, null, null, null, null, null, null);
                    if (!создана.Удалось) return null;
                    веткаИд = создана.Запись.Value;
                }
                веткиПоТипу[тип] = веткаИд;
            }
            var заведена = службаСтатей.Создать(имя, тип, веткаИд, null, null, null, null, null);
            if (!заведена.Удалось) return null;
            новыхСтатей++;
            поИмени[(тип, имя)] = заведена.Запись.Value;
            return заведена.Запись;
        }
    }

    /// <summary>
    /// Rescales an amount from two decimal digits to the account's digits; multiplying before
    /// dividing keeps precision, and two digits return the operation unchanged.
    /// </summary>
    private static ОперацияВыписки ПодЗнаки(ОперацияВыписки оп, int знаков) =>
        знаков != 2 ? оп with { Сумма = оп.Сумма * Деньги.Множитель(знаков) / Деньги.Множитель(2) } : оп;

    public static string КакиеФорматы => РазборВыписок.КакиеФорматы;
}
