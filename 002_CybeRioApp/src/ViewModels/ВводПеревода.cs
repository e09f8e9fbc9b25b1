/*
 * Drives a card for entering or editing a transfer between two of the user's own accounts. The
 * constructor wires the source, destination, project and fee pickers to each other, so that
 * changing an account, the amount or the date refreshes the exchange rate, the subtitle, the debt
 * flag and the loan-overpayment preview. When the two accounts use different units, either the
 * typed rate or the received amount leads, and the other is derived from it. СохранитьЗапись
 * checks the fields first. It then writes the transfer, an optional fee expense linked to it, and
 * an optional early loan repayment, all inside one ОднойСделкой call.
 */
using System.Globalization;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Карточка перевода между своими счетами.</summary>
public sealed class ВводПеревода : ВводОперации
{
    /// <summary>
    /// Handlers are attached only after the pickers they call exist, because ОбновитьДолговой,
    /// ОбновитьПодзаголовок and ПоставитьСчётКомиссии read Откуда and Куда. The explicit calls to
    /// ОбновитьДолговой and ОбновитьПодзаголовок further down set the initial state, since the
    /// handlers fire only on later changes.
    /// </summary>
    public ВводПеревода(КонтекстБазы база) : base(база)
    {
        Проект = new ВыборПроекта(база);
        // ПоказатьПроект depends on the selected project, so it is re-announced whenever the
        // project picker's selection changes.
        Проект.PropertyChanged += (_, событие) =>
        {
            if (событие.PropertyName == nameof(ВыборПроекта.Выбранная))
                OnPropertyChanged(nameof(ПоказатьПроект));
        };
        Откуда = new ВыборСчёта(база, true, true, ОстаткиПолейСчёта);
        Куда = new ВыборСчёта(база, true, true, ОстаткиПолейСчёта);
        РазрешитьЗаведениеСчёта(Откуда);
        РазрешитьЗаведениеСчёта(Куда);
        // When КудаПеревода.Пусто is false, Куда is placed on a second account; otherwise it
        // starts empty for the user to choose.
        _кудаПусто = КудаПеревода.Пусто(база);
        if (!_кудаПусто)
            Куда.ВстатьНаВторой();
        else
            Куда.ОчиститьМолча();
        // A change of source account can change the units, the debt role and whether the
        // destination is a loan, so all four derived states are refreshed together.
        СледитьЗаСчётом(Откуда, () =>
        {
            ОбновитьКурс();
            ОбновитьПодзаголовок();
            ОбновитьИзлишек();
            ОбновитьДолговой();
        });
        // Does the same four refreshes as for Откуда, but only when Куда's Выбранная property
        // changes.
        Куда.PropertyChanged += (_, событие) =>
        {
            if (событие.PropertyName == nameof(ВыборСчёта.Выбранная))
            {
                ОбновитьКурс();
                ОбновитьПодзаголовок();
                ОбновитьИзлишек();
                ОбновитьДолговой();
            }
        };
        ОбновитьДолговой();
        ОбновитьПодзаголовок();
        СтатьяКомиссии = new ВыборСтатьи(база, ТипСтатьи.Расход);
        РазрешитьЗаведениеСтатьи(СтатьяКомиссии);
        // The fee category remembered from the last saved fee is preselected when settings hold
        // one.
        if (Настройки.СтатьяКомиссии.Прочитать(база) is { } комиссия)
            СтатьяКомиссии.ВстатьНа(комиссия);
        СчётКомиссии = new ВыборСчёта(база, true, true, ОстаткиПолейСчёта);
        _какКомиссия = Настройки.СчётКомиссии.Прочитать(база);
        // Runs before the handler below is attached, so this automatic placement is never counted
        // as a manual choice.
        ПоставитьСчётКомиссии();
        СчётКомиссии.PropertyChanged += (_, е) =>
        {
            if (е.PropertyName != nameof(ВыборСчёта.Выбранная)) return;
            // Only a change made outside ПоставитьСчётКомиссии or НайтиКомиссию (both raise
            // _ставимСчётКомиссии) marks the fee account as picked by hand. After that, changes to
            // Откуда or Куда no longer move it.
            if (!_ставимСчётКомиссии) _счётКомиссииВыбран = true;
            OnPropertyChanged(nameof(СимволКомиссии));
            OnPropertyChanged(nameof(ЗнаковКомиссии));
        };
        foreach (var поле in new[] { Откуда, Куда })
        {
            поле.PropertyChanged += (_, е) =>
            {
                if (е.PropertyName == nameof(ВыборСчёта.Выбранная)) ПоставитьСчётКомиссии();
            };
        }
        // Amount or date changes recompute the loan overpayment. An amount change also keeps the
        // rate pair consistent: with a leading typed rate the received amount is recomputed,
        // otherwise the rate is recomputed from both sums.
        PropertyChanged += (_, е) =>
        {
            if (е.PropertyName is nameof(Сколько) or nameof(Когда))
                ОбновитьИзлишек();
            if (е.PropertyName == nameof(Сколько))
            {
                if (_курсГлавный) ПосчитатьПришлоПоКурсу();
                else ПоказатьКурсИзСумм();
            }
            if (е.PropertyName == nameof(Когда)) ОбновитьКурс();
        };
    }

    protected override string Название => "Перевод";

    /// <summary>Проект перевода.</summary>
    public ВыборПроекта Проект { get; }

    /// <summary>Виден, когда есть что выбирать и вид не простой, а перевод — долг
    /// или уже привязан к проекту (его можно снять).</summary>
    public bool ПоказатьПроект => Проект.ЕстьЧтоВыбирать && !ПростойВид
        && (_долговой || _проектБыл || Проект.Проект is not null);

    /// <summary>
    /// _долговой caches whether either side is a debt account, so ПоказатьПроект is raised only
    /// when that actually flips. _проектБыл marks a loaded record that already carried a project.
    /// </summary>
    private bool _долговой;
    private bool _проектБыл;
    private readonly bool _кудаПусто;

    /// <summary>На одной из сторон — счёт вида «Долг» (<see cref="ВидСчёта.Долг"/>).
    /// На таком счёте проекта не бывает, поэтому проект на обычном переводе — ошибка, а на настоящем долге —
    /// то, чем он живёт: вне проекта он в «Доходах и расходах» не попадает.</summary>
    private void ОбновитьДолговой()
    {
        // Makes up to two database queries per call, one per side that has an account.
        var долговой = ЭтоДолг(Откуда?.Счёт?.Ид) || ЭтоДолг(Куда?.Счёт?.Ид);
        if (долговой == _долговой) return;
        _долговой = долговой;
        OnPropertyChanged(nameof(ПоказатьПроект));
    }

    /// <summary>
    /// A null id returns false without touching the database.
    /// </summary>
    private bool ЭтоДолг(Guid? счётИд) => счётИд is { } ид
        && База.Счета.AsNoTracking().Any(с => с.Ид == ид && с.Вид == ВидСчёта.Долг);

    /// <summary>Поменять откуда и куда местами (кнопка «⇄»).</summary>
    public void ПоменятьСчетаМестами()
    {
        // Swaps only when both sides hold an account; otherwise nothing changes.
        if (Откуда.Счёт?.Ид is not { } а || Куда.Счёт?.Ид is not { } б) return;
        Откуда.ВстатьНа(б);
        Куда.ВстатьНа(а);
    }

    /// <summary>Перенести весь остаток «Откуда» в сумму «Сколько».</summary>
    public void ПереложитьВсё()
    {
        var откуда = Откуда.Счёт;
        // A zero or negative balance leaves the amount untouched.
        if (откуда is null || откуда.Остаток <= 0) return;
        var текст = Деньги.Показать(откуда.Остаток, откуда.Знаков);
        // Every whitespace character is removed from the formatted balance, so the amount field
        // holds a plain number that parses like typed input.
        Сколько = new string(текст.Where(з => !char.IsWhiteSpace(з)).ToArray());
    }

    /// <summary>Новый перевод со страницы счёта: счёт встаёт в «Откуда».</summary>
    public override void ПредложитьСчёт(Guid счётИд)
    {
        // Edits and copies keep the accounts of the loaded record.
        if (ЭтоПравка || ЭтоКопия) return;
        Откуда.ВстатьНа(счётИд);
        // With a remembered destination, Куда moves to an account other than the source. Otherwise
        // Куда is cleared only if it equals the source, so both sides never start on the same
        // account.
        if (!_кудаПусто)
            Куда.ВстатьНаДругой(счётИд);
        else if (Куда.Счёт?.Ид == счётИд)
            Куда.ОчиститьМолча();
    }

    private void ОбновитьПодзаголовок()
    {
        // РольДолга gets both ids, either of which may be null.
        Подзаголовок = РольДолга(Откуда.Счёт?.Ид, Куда.Счёт?.Ид);
    }

    /// <summary>Новый перевод с заранее выбранными сторонами.</summary>
    public void ПредложитьСтороны(Guid откуда, Guid куда)
    {
        // Unlike ПредложитьСчёт, a copy is not excluded here; only an edit is.
        if (ЭтоПравка) return;
        Откуда.ВстатьНа(откуда);
        Куда.ВстатьНа(куда);
    }

    protected override string НазваниеРодительный => "перевода";

    public override ВидОперации ВидКарточки => ВидОперации.Перевод;

    protected override ТипСтатьи ТипЧастей => ТипСтатьи.Расход; // у перевода нет частей категорий.

    protected override void ПеренестиСтатьюВПервуюЧасть(ЧастьЧека часть) { } // у перевода нет категорий.

    protected override void ВернутьСтатьюИзЧасти(ЧастьЧека часть) { }

    /// <summary>Поле «Откуда».</summary>
    public ВыборСчёта Откуда { get; }

    /// <summary>Поле «Куда».</summary>
    public ВыборСчёта Куда { get; }

    /// <summary>
    /// The fee account is listed with the two sides, so it takes part in whatever the base class
    /// does with all account fields.
    /// </summary>
    protected override IEnumerable<ВыборСчёта> ПоляСчетов => [Откуда, Куда, СчётКомиссии];

    /// <summary>Правка проведённого расхода или дохода как перевода
    /// — та же запись, та же дата и примечание.</summary>
    private void ЗаполнитьИзРасходаИлиДохода(Guid операцияИд, СнимокОперации снимок, bool правка)
    {
        // Acts only when editing an expense or income. A copy of such a record leaves the card
        // blank.
        if (!правка || снимок.Вид is not (ВидОперации.Расход or ВидОперации.Доход)) return;
        // СменаВида makes СохранитьЗапись use СделатьПереводом on the same record, and it disables
        // the loan-overpayment logic.
        СменаВида = true;
        Правимая = операцияИд;
        Когда = new DateTimeOffset(снимок.Дата.ToDateTime(TimeOnly.MinValue));
        ВоСколько = снимок.Время?.ToString(ФорматВремени) ?? string.Empty;
        Запланировано = !снимок.Подтверждена;
        Примечание = снимок.Примечание ?? string.Empty;
        ВстатьНаУчастника(снимок.УчастникИд);
        // An expense's account becomes the source and an income's becomes the destination. The
        // other side is cleared for the user to fill in.
        if (снимок.Вид == ВидОперации.Расход)
        {
            СчётЗаписи(Откуда, снимок.СчётИд);
            Куда.ОчиститьМолча();
        }
        else
        {
            СчётЗаписи(Куда, снимок.СчётИд);
            Откуда.ОчиститьМолча();
        }
        if (снимок.ПроектИд is { } проект)
        {
            ПроектЗаписи(Проект, проект);
            _проектБыл = true;
        }
        ОбновитьДолговой();
        // The amount is the sum of all the record's rows, shown with the card's digit count.
        Сколько = Деньги.Показать(снимок.Строки.Sum(с => с.Сумма), Знаков);
        Подсказка = null;
    }

    /// <summary>Карточка перевода по записанной операции — на правку или как копия:
    /// расход или доход при правке становится переводом, его счёт встаёт на свою сторону.</summary>
    public static ВводПеревода Открыть(КонтекстБазы база, Guid операцияИд, bool правка)
    {
        var перевод = new ВводПеревода(база);
        перевод.Заполнить(операцияИд, правка);
        return перевод;
    }

    /// <summary>
    /// A missing record leaves the card empty. A record without КудаИд is not a transfer and goes
    /// to the expense or income path.
    /// </summary>
    private void Заполнить(Guid операцияИд, bool правка)
    {
        var снимок = СнимокОперации.Прочитать(База, операцияИд);
        if (снимок is null) return;
        if (снимок.КудаИд is not { } куда)
        {
            ЗаполнитьИзРасходаИлиДохода(операцияИд, снимок, правка);
            return;
        }
        // A copy gets no Правимая, so saving it creates a new transfer.
        Правимая = правка ? операцияИд : null;
        Когда = new DateTimeOffset(снимок.Дата.ToDateTime(TimeOnly.MinValue));
        ВстатьНаУчастника(снимок.УчастникИд);
        ВоСколько = снимок.Время?.ToString(ФорматВремени) ?? string.Empty;
        Запланировано = !снимок.Подтверждена;
        Примечание = снимок.Примечание ?? string.Empty;
        СчётЗаписи(Откуда, снимок.СчётИд);
        СчётЗаписи(Куда, куда);
        if (снимок.ПроектИд is { } проект)
        {
            ПроектЗаписи(Проект, проект);
            _проектБыл = true;
        }
        ОбновитьДолговой();
        // Setting Сколько fires the amount handler, and setting СколькоПришло afterwards makes the
        // sums leading. The rate field therefore shows the rate implied by the stored pair.
        Сколько = Деньги.Показать(снимок.Сумма, Знаков);
        if (снимок.СуммаПолучения is { } пришло)
            СколькоПришло = Деньги.Показать(пришло, Куда.Счёт?.Знаков ?? 2);
        ОбновитьКурс();
        // Only an edit looks up the linked fee and the loan schedule payment, so a copy never
        // offers early repayment. A copy is instead marked with the record it was based on.
        if (правка)
            НайтиКомиссию(операцияИд);
        if (правка == false)
            ОтметитьОснование(операцияИд, снимок.Дата, КопияТойЖеДатой);
        if (правка)
        {
            _платёжГрафика = new СлужбаКредитов(База).ПлатёжГрафика(операцияИд);
            ОбновитьИзлишек();
        }
    }

    /// <summary>На сколько пришло больше банковского графика — тела и процентов вместе; 0, если графика нет.</summary>
    public long ИзлишекКредита => _излишек;

    /// <summary>Показывать ли вопрос о досрочном погашении.</summary>
    public bool ЕстьИзлишек => _излишек > 0;

    /// <summary>
    /// _излишек is the amount entered above the schedule's principal, in minor units. The two
    /// ПересчётКредита fields hold the previews for reducing the payment and for shortening the
    /// term. _досрочноСрок and _излишекКакЕсть hold the user's choice among the three options.
    /// </summary>
    private long _излишек;
    private ПлатёжГрафика? _платёжГрафика;
    private ПересчётКредита? _уменьшитьПлатёж, _сократитьСрок;
    private bool _досрочноСрок, _излишекКакЕсть;

    /// <summary>Перерасчёт посчитан и не отказан — досрочное погашение возможно.</summary>
    public bool МожноДосрочно => _уменьшитьПлатёж is { Отказ: null };

    /// <summary>Режим для свободной дельты: вверху «уменьшить платёж», внизу «сократить срок».</summary>
    public bool ДосрочноУменьшитьПлатёж { get => МожноДосрочно && !_излишекКакЕсть && !_досрочноСрок;
        // The three boolean properties act like radio buttons. A setter only reacts to true and
        // routes through ВыбратьИзлишек, which re-announces all three options.
        set { if (value) ВыбратьИзлишек(срок: false); } }

    public bool ДосрочноСократитьСрок { get => МожноДосрочно && !_излишекКакЕсть && _досрочноСрок;
        set { if (value) ВыбратьИзлишек(срок: true); } }

    /// <summary>Записать платёж вписанной суммой, без перерасчёта графика.</summary>
    public bool ИзлишекКакЕсть { get => !МожноДосрочно || _излишекКакЕсть; set { if (value) ВыбратьИзлишек(_досрочноСрок, true); } }

    /// <summary>
    /// Raises the explanation text as well, because its wording depends on which option is chosen.
    /// </summary>
    private void ВыбратьИзлишек(bool срок, bool какЕсть = false)
    {
        _досрочноСрок = срок;
        _излишекКакЕсть = какЕсть;
        OnPropertyChanged(nameof(ДосрочноУменьшитьПлатёж));
        OnPropertyChanged(nameof(ДосрочноСократитьСрок));
        OnPropertyChanged(nameof(ИзлишекКакЕсть));
        OnPropertyChanged(nameof(ПоясненияИзлишка));
    }

    /// <summary>
    /// Formats with the card's digit count and appends the source account's symbol when it has one.
    /// </summary>
    private string Д(long сумма)
    {
        var знак = Откуда.Счёт?.Символ;
        return Деньги.Показать(сумма, Знаков) + (знак is { Length: > 0 } ? " " + знак : string.Empty);
    }

    /// <summary>
    /// Empty without a schedule payment or a positive overpayment. Example: principal 10 000,
    /// interest 1 200, entered 11 200. The overpayment equals the interest, so the text adds a hint
    /// to enter only the principal, 10 000.
    /// </summary>
    public string ПодписьИзлишка
    {
        get
        {
            var г = _платёжГрафика;
            if (г is null || _излишек <= 0) return string.Empty;
            var проценты = г.Проценты > 0 ? $", проценты {Д(г.Проценты)} — своей записью (весь платёж {Д(г.Тело + г.Проценты)})" : string.Empty;
            // Излишек ровно в проценты — скорее всего, вписан весь платёж вместе с ними.
            var стерпим = г.Проценты > 0 && _излишек == г.Проценты
                ? $" Если {Д(г.Тело + _излишек)} — весь платёж вместе с процентами, впишите только тело: {Д(г.Тело)}."
                : string.Empty;
            return $"Платёж {г.Номер} из {г.Всего} по кредиту «{г.Название}»: по графику тело {Д(г.Тело)}{проценты}. " +
                   $"Вписано на {Д(_излишек)} больше графика.{стерпим} Как быть с излишком?";
        }
    }

    /// <summary>
    /// Three cases. A preview with a new schedule shows the old and new payment. A preview that is
    /// not refused but has no new schedule means the loan is paid off. No preview or a refused one
    /// shows the bare label.
    /// </summary>
    public string ПодписьУменьшитьПлатёж => _уменьшитьПлатёж is { Отказ: null, Новый: not null } п
        ? $"Досрочное погашение — уменьшить платёж: станет {Д(п.ПлатёжСтал)} вместо {Д(п.ПлатёжБыл)}, срок прежний"
        : _уменьшитьПлатёж is { Отказ: null } ? "Досрочное погашение — кредит погасится полностью" : "Досрочное погашение — уменьшить платёж";

    public string ПодписьСократитьСрок => _сократитьСрок is { Отказ: null, Новый: not null } с
        ? $"Досрочное погашение — сократить срок: платежей впереди {с.ПлатежейСтало} вместо {с.ПлатежейБыло}" +
          (с.Экономия > 0 ? ", процентов меньше на " + Д(с.Экономия) : string.Empty)
        : "Досрочное погашение — сократить срок";

    /// <summary>
    /// A refusal takes priority over the chosen option. The default branch describes writing the
    /// schedule principal plus a separate early-repayment record.
    /// </summary>
    public string ПоясненияИзлишка => _уменьшитьПлатёж?.Отказ is { } отказ
        ? "Пересчитать график нельзя: " + отказ + " Платёж запишется как есть."
        : ИзлишекКакЕсть
            ? "Платёж запишется вписанной суммой, график впереди не изменится — долг по программе "
              + "разойдётся с банком, если банк пересчитал платёж."
            : $"Как у банка: платёж запишется по графику ({Д(_платёжГрафика?.Тело ?? 0)}), излишек {Д(_излишек)} — отдельной записью " +
              "«досрочное погашение» с того же счёта, платежи впереди пересчитаются. Что менялось — в «Отчёты» → «Кредиты».";

    /// <summary>
    /// An overpayment exists only when all of these hold: a schedule payment is loaded, the kind is
    /// unchanged, the destination is that loan, the units match, the amount parses, and the amount
    /// exceeds the principal. Example: principal 10 000.00 and amount 12 500.00 give 2 500.00.
    /// </summary>
    private void ОбновитьИзлишек()
    {
        var прежний = _излишек;
        var расчет = -1L;
        if (_платёжГрафика is { } г && !СменаВида && Куда.Счёт?.Ид == г.КредитИд
            && !ЕдиницыРазные && Калькулятор.РазобратьИлиПосчитать(Сколько, Знаков, out var сумма)
            && сумма > г.Тело)
            расчет = сумма - г.Тело;
        _излишек = расчет > 0 ? расчет : 0;
        if (расчет > 0)
        {
            var служба = new СлужбаКредитов(База);
            var дата = DateOnly.FromDateTime(Когда.LocalDateTime);
            // This previews the same excess twice. КорочеСрок false is the
            // reduce-payment option, and true is the shorten-term option.
            _уменьшитьПлатёж = служба.ПредпросмотрИзменения(_платёжГрафика!.КредитИд, new(
                Дата: дата, Досрочно: расчет, НоваяСтавка: null, КорочеСрок: false,
                СоСчёта: null, ТолькоПересчитать: false));
            _сократитьСрок = служба.ПредпросмотрИзменения(_платёжГрафика!.КредитИд, new(
                Дата: дата, Досрочно: расчет, НоваяСтавка: null, КорочеСрок: true,
                СоСчёта: null, ТолькоПересчитать: false));
        }
        else _уменьшитьПлатёж = _сократитьСрок = null;
        // ЕстьИзлишек is raised only on change, while the texts and options are always
        // re-announced because the previews may differ even for the same overpayment.
        if (прежний != _излишек) OnPropertyChanged(nameof(ЕстьИзлишек));
        foreach (var имя in new[] { nameof(ИзлишекКредита), nameof(МожноДосрочно), nameof(ПодписьИзлишка),
            nameof(ПодписьУменьшитьПлатёж), nameof(ПодписьСократитьСрок), nameof(ПоясненияИзлишка), nameof(ДосрочноУменьшитьПлатёж),
            nameof(ДосрочноСократитьСрок), nameof(ИзлишекКакЕсть) })
            OnPropertyChanged(имя);
    }

    /// <summary>При последней записи излишек записан досрочным погашением с перерасчётом графика.</summary>
    public bool ДосрочноПрименено { get; private set; }

    private bool _ставимСчётКомиссии, _счётКомиссииВыбран;
    /// <summary>
    /// The remembered side the fee is taken from, plus the specific account when that side is
    /// Другой.
    /// </summary>
    private (ОткудаКомиссия где, Guid? другой) _какКомиссия;

    /// <summary>Найти записанную вместе с переводом комиссию банка или проценты по кредиту —
    /// расход той же группы.</summary>
    private void НайтиКомиссию(Guid переводИд)
    {
        // A transfer without a group has no linked fee to find.
        if (База.Операции.AsNoTracking().Where(о => о.Ид == переводИд)
            .Select(о => о.ГруппаИд).FirstOrDefault() is not { } группа) return;
        // Комиссия и проценты узнаются по примечанию своей записи.
        if (База.Операции.AsNoTracking().Include(о => о.Движения)
                .Where(о => о.ГруппаИд == группа && о.Ид != переводИд && о.Вид == ВидОперации.Расход
                            && (о.Примечание == "комиссия за перевод" || о.Примечание.StartsWith("Кредит «")))
                .AsEnumerable().FirstOrDefault() is not { } расход) return;
        // The movement sum is negated to give the amount shown. прочитан is true for a
        // loan-interest record rather than a bank fee.
        var сумма = -расход.Движения.Sum(д => д.Сумма);
        var прочитан = расход.Примечание != "комиссия за перевод";
        if (расход.Движения.Select(д => (Guid?)д.СчётИд).FirstOrDefault() is { } счёт)
        {
            // The flag keeps the handler from treating this placement as a manual choice. The
            // account is set before the message is built, because the message uses the fee
            // account's symbol and digits.
            _ставимСчётКомиссии = true;
            try { СчётКомиссии.ВстатьНа(счёт); }
            finally { _ставимСчётКомиссии = false; }
        }
        КомиссияУжеЕсть = $"К {(прочитан ? "платежу записаны проценты по кредиту" : "переводу записана комиссия банка")} " +
            $"{Деньги.Показать(сумма, ЗнаковКомиссии)} {СимволКомиссии} — {(прочитан ? "они правятся" : "она правится")} своей карточкой в ленте, рядом с переводом.";
    }

    /// <summary>Отпечаток карточки — вместе с полями перевода и комиссии.</summary>
    protected override string Отпечаток() =>
        base.Отпечаток() + $"|{Откуда.Счёт?.Ид}|{Куда.Счёт?.Ид}|{Проект.Проект?.Ид}|{СколькоПришло.Trim()}|{Комиссия.Trim()}|{СтатьяКомиссии.Статья?.Ид}|{СчётКомиссии.Счёт?.Ид}";

    public string КомиссияУжеЕсть
    {
        get => _комиссияУжеЕсть;
        private set
        {
            // МожноДобавитьКомиссию depends on this text, so it is raised only when the text
            // actually changes.
            if (SetProperty(ref _комиссияУжеЕсть, value))
                OnPropertyChanged(nameof(МожноДобавитьКомиссию));
        }
    }

    /// <summary>Кнопка «+ комиссия банка» видна, пока поля комиссии скрыты и своей записи о процентах или комиссии нет.</summary>
    public bool МожноДобавитьКомиссию => !КомиссияВидна && КомиссияУжеЕсть.Length == 0;

    /// <summary>
    /// Validation runs in this order: both sides, amount, received amount when units differ, then
    /// the fee. Each failure sets Беда and stops before anything is written.
    /// </summary>
    protected override bool СохранитьЗапись()
    {
        Беда = null;
        if (Откуда.Счёт is not { } откуда || Куда.Счёт is not { } куда)
        {
            Беда = Откуда.Счёт is null
                ? "Откуда переводите? Выберите счёт в поле «Откуда»."
                : "Куда переводите? Выберите счёт в поле «Куда».";
            return false;
        }
        if (!СуммаПонятна(out var сумма))
            return false;
        long? пришло = null;
        // Different units require a positive received amount, parsed with the destination's
        // digits.
        if (ЕдиницыРазные)
        {
            if (!Калькулятор.РазобратьИлиПосчитать(СколькоПришло, куда.Знаков, out var одно) || одно <= 0)
            {
                Беда = "Счета в разных единицах — укажите, сколько пришло на второй счёт.";
                return false;
            }
            пришло = одно;
        }
        var дата = DateOnly.FromDateTime(Когда.LocalDateTime);
        long комиссия = 0;
        Guid? статьяКомиссии = null;
        var счётКомиссии = откуда.Ид; // по умолчанию — со счёта «Откуда».
        // An empty fee field means no fee. Zero parses but writes nothing, and negative values are
        // rejected. Only a positive fee requires a category and an account.
        if (Комиссия.Trim().Length > 0)
        {
            if (!Калькулятор.РазобратьИлиПосчитать(Комиссия, ЗнаковКомиссии, out комиссия) || комиссия < 0)
            {
                Беда = "Комиссия непонятна — наберите сумму числом или очистите поле.";
                return false;
            }
            if (комиссия > 0)
            {
                if (СтатьяКомиссии.Статья?.Ид is not { } статья)
                {
                    Беда = "Выберите статью для комиссии банка — например, «Комиссии банка» (её можно завести прямо в поле).";
                    return false;
                }
                if (СчётКомиссии.Счёт is not { } счёт)
                {
                    Беда = "Выберите счёт, с которого банк взял комиссию.";
                    return false;
                }
                статьяКомиссии = статья;
                счётКомиссии = счёт.Ид;
            }
        }
        var досрочно = 0L;
        // Early repayment applies only when editing, with the kind unchanged and the "as is"
        // option not chosen. The transfer is then written for the principal alone, and the
        // overpayment goes through ПрименитьИзменение.
        if (ЕстьИзлишек && МожноДосрочно && !ИзлишекКакЕсть && Правимая is { } && !СменаВида)
        {
            досрочно = _излишек;
            сумма = _платёжГрафика!.Тело; // платёж по графику, излишек отдельным шагом.
        }
        var досрочноПрошло = false;
        var сохранено = ОднойСделкой(() =>
        {
            // A new transfer gets its project directly. Edits, including a kind change, set it
            // afterwards with ПоставитьПроектПеревода.
            var итог = Правимая is not { } правимая
                ? Служба.ЗаписатьПеревод(дата, откуда.Ид, куда.Ид, сумма, пришло, Примечание, УчастникИд, Проект.Проект?.Ид)
                : СменаВида ? Служба.СделатьПереводом(правимая, дата, откуда.Ид, куда.Ид, сумма, пришло, Примечание, УчастникИд)
                : Служба.ПереписатьПеревод(правимая, дата, откуда.Ид, куда.Ид, сумма, пришло, Примечание, УчастникИд);
            if (!Удалось(итог)) return false;
            if (Правимая is { } ид && !Удалось(Служба.ПоставитьПроектПеревода(ид, Проект.Проект?.Ид))) return false;
            if (комиссия > 0)
            {
                // The fee is written as a separate expense carrying the note that НайтиКомиссию
                // searches for, then linked to the transfer. Its side and category are remembered
                // for the next card.
                var итогКомиссии = Служба.ЗаписатьРасход(дата, счётКомиссии, new[] { new СтрокаВвода(статьяКомиссии!.Value, комиссия) },
                    участникИд: УчастникИд, примечание: "комиссия за перевод");
                if (!Удалось(итогКомиссии) || !Удалось(Служба.Связать(итог.Запись!.Value, итогКомиссии.Запись!.Value))) return false;
                ЗапомнитьСчётКомиссии(счётКомиссии, откуда.Ид, куда.Ид);
                Настройки.СтатьяКомиссии.Записать(База, статьяКомиссии.Value);
            }
            // The repayment is taken from the source account, with the term-or-payment choice the
            // user made.
            if (досрочно > 0 && !Удалось(new СлужбаКредитов(База).ПрименитьИзменение(_платёжГрафика!.КредитИд,
                    new(дата, Досрочно: досрочно, КорочеСрок: _досрочноСрок, СоСчёта: откуда.Ид), DateOnly.FromDateTime(DateTime.Today))))
                return false;
            // Every step above returns false on the first failure, so Принять and the
            // early-repayment flag are reached only when all writes succeed.
            Принять(итог);
            досрочноПрошло = досрочно > 0;
            return true;
        });
        if (сохранено && досрочноПрошло)
            ДосрочноПрименено = true;
        return сохранено;
    }

    /// <summary>
    /// Everything that depends on the two accounts' units or the date is re-announced here,
    /// including the fee symbol.
    /// </summary>
    private void ОбновитьКурс()
    {
        OnPropertyChanged(nameof(ЕдиницыРазные));
        OnPropertyChanged(nameof(СимволПолучения));
        OnPropertyChanged(nameof(ЗнаковПришло));
        OnPropertyChanged(nameof(Курс));
        OnPropertyChanged(nameof(СимволДорогой));
        OnPropertyChanged(nameof(СимволДешёвой));
        OnPropertyChanged(nameof(КурсСлева));
        OnPropertyChanged(nameof(ПодсказкаКурса));
        OnPropertyChanged(nameof(ЕстьПодсказкаКурса));
        OnPropertyChanged(nameof(СимволКомиссии));
        if (_курсГлавный) // твёрдый курс пересчитывает «Пришло».
            ПосчитатьПришлоПоКурсу();
    }

    public override ПунктСчёта СчётСуммы => Откуда.Счёт;

    /// <summary>Счета в разных единицах — тогда нужны «Сколько пришло» и курс.</summary>
    public bool ЕдиницыРазные => Откуда.Счёт is not null && Куда.Счёт is not null
                                 && Откуда.Счёт.ЕдиницаИд != Куда.Счёт.ЕдиницаИд;

    /// <summary>
    /// An empty destination gives an empty symbol and 2 digits.
    /// </summary>
    public string СимволПолучения => Куда.Счёт?.Символ ?? string.Empty;

    public int ЗнаковПришло => Куда.Счёт?.Знаков ?? 2;

    /// <summary>Сколько пришло на второй счёт — разбирается так же, как «Сколько».</summary>
    public string СколькоПришло
    {
        get => _сколькоПришло;
        set
        {
            // An unchanged value does nothing. Text typed by the user (not set by code while
            // _считаем is raised) makes the sums leading, and the rate field is refilled from
            // them.
            if (!SetProperty(ref _сколькоПришло, value)) return;
            OnPropertyChanged(nameof(Курс));
            if (!_считаем)
            {
                _курсГлавный = false;
                ПоказатьКурсИзСумм();
            }
        }
    }

    public string КурсВвод
    {
        get => _курсВвод;
        set
        {
            // A non-empty typed rate becomes leading and recomputes the received amount. Clearing
            // the field hands the lead back to the sums without recomputing anything.
            if (!SetProperty(ref _курсВвод, value) || _считаем) return;
            _курсГлавный = value.Trim().Length > 0;
            if (_курсГлавный) ПосчитатьПришлоПоКурсу();
        }
    }

    /// <summary>Цены обеих единиц в базовой на дату перевода, или пусто, если хоть одной нет.</summary>
    private (decimal цена, decimal целевая)? ЦеныСторон()
    {
        // Returns null when either side is empty, when a unit record is missing, or when either
        // price is missing or not positive.
        if (Откуда.Счёт is not { } откуда || Куда.Счёт is not { } куда) return null;
        var день = DateOnly.FromDateTime(Когда.LocalDateTime);
        var службаКурсов = new СлужбаКурсов(База);
        if (База.Единицы.AsNoTracking().FirstOrDefault(е => е.Ид == откуда.ЕдиницаИд) is not { } _откуда
            || База.Единицы.AsNoTracking().FirstOrDefault(е => е.Ид == куда.ЕдиницаИд) is not { } _куда
            || службаКурсов.ЦенаЗаОдну(_откуда, день) is not { } цена || цена <= 0
            || службаКурсов.ЦенаЗаОдну(_куда, день) is not { } целевая || целевая <= 0) return null;
        return (цена, целевая);
    }

    /// <summary>Более дорогая валюта из пары — к ней «1» в записи «1 $ = 91 ₽».
    /// Без цен дороже «Куда», если «Откуда» — в базовой единице.</summary>
    private bool ДорогаяКуда
    {
        get
        {
            // A tie in price counts Куда as the dearer unit. Without prices, Куда is dearer only
            // when Откуда is in the base unit.
            if (ЦеныСторон() is { } c) return c.целевая >= c.цена;
            if (Откуда.Счёт is not { } о
                || База.Единицы.AsNoTracking().FirstOrDefault(е => е.Ид == о.ЕдиницаИд) is not { } откуда)
                return false;
            return откуда.Базовая;
        }
    }

    public string СимволДорогой => ДорогаяКуда ? Куда.Счёт?.Символ ?? string.Empty : Откуда.Счёт?.Символ ?? string.Empty;

    public string СимволДешёвой => ДорогаяКуда ? Откуда.Счёт?.Символ ?? string.Empty : Куда.Счёт?.Символ ?? string.Empty;

    /// <summary>Подпись слева от поля «Курс» — «1 $ =».</summary>
    public string КурсСлева => "1 " + СимволДорогой + " =";

    private bool РазобратьКурс(out decimal курс)
    {
        курс = 0;
        // Ordinary spaces and non-breaking spaces are dropped and a dot becomes a comma before
        // parsing in ru-RU, so "91.5" and "91,5" both read as 91.5. Zero or negative rates fail.
        return decimal.TryParse(_курсВвод.Trim().Replace(" ", "").Replace('\u00A0'.ToString(), "").Replace('.', ','),
            NumberStyles.Number, CultureInfo.GetCultureInfo("ru-RU"), out курс) && курс > 0;
    }

    /// <summary>
    /// _курсГлавный tells which of the rate and the received amount leads. _считаем marks writes
    /// made by code, so the setters don't treat them as user input.
    /// </summary>
    private bool _курсГлавный, _считаем, _комиссияВидна;
    private string _сколькоПришло = string.Empty, _курсВвод = string.Empty, _комиссия = string.Empty, _комиссияУжеЕсть = string.Empty;

    /// <summary>
    /// Nothing happens unless the units differ and both the rate and a positive amount parse.
    /// Example: 9 100 ₽ out, Куда is dollars and dearer, rate 91. Then 9 100 / 91 gives 100 $,
    /// rounded half away from zero to the received digits.
    /// </summary>
    private void ПосчитатьПришлоПоКурсу()
    {
        if (!ЕдиницыРазные || !РазобратьКурс(out var курс) || !РазобратьСумму(out var сумма) || сумма <= 0)
            return;
        var откуда = (decimal)сумма / Деньги.Множитель(Знаков);
        var пришло = (long)Math.Round((ДорогаяКуда ? откуда / курс : откуда * курс) * Деньги.Множитель(ЗнаковПришло),
            MidpointRounding.AwayFromZero);
        // The flag stops the СколькоПришло setter from taking the lead away from the rate.
        _считаем = true;
        try { СколькоПришло = Деньги.Показать(пришло, ЗнаковПришло); }
        finally { _считаем = false; }
    }

    private void ПоказатьКурсИзСумм()
    {
        var текст = КурсИзСумм() is { } курс ? ПоказатьЧислоКурса(курс) : string.Empty;
        _считаем = true;
        try { КурсВвод = текст; }
        finally { _считаем = false; }
    }

    /// <summary>
    /// Returns the dearer unit per cheaper one. Example: 9 100 ₽ out and 100 $ in, with dollars
    /// dearer, gives 9 100 / 100 = 91.
    /// </summary>
    private decimal? КурсИзСумм()
    {
        if (!ЕдиницыРазные || !РазобратьСумму(out var сумма) || сумма <= 0) return null;
        if (!Калькулятор.РазобратьИлиПосчитать(СколькоПришло, ЗнаковПришло, out var пришло) || пришло <= 0) return null;
        var откуда = (decimal)сумма / Деньги.Множитель(Знаков);
        var куда = (decimal)пришло / Деньги.Множитель(ЗнаковПришло);
        return ДорогаяКуда ? откуда / куда : куда / откуда;
    }

    /// <summary>Без разделителей разрядов и хвостовых нулей — число для поля ввода и для чтения.</summary>
    private static string ПоказатьЧислоКурса(decimal курс) =>
        Math.Round(курс, 4).ToString("0.####", CultureInfo.GetCultureInfo("ru-RU"));

    /// <summary>Курс перевода по двум суммам — «1 $ = 91 ₽».</summary>
    public string Курс => КурсИзСумм() is { } курс ? $"1 {СимволДорогой} = {ПоказатьЧислоКурса(курс)} {СимволДешёвой}" : string.Empty;

    /// <summary>Справочный курс по ценам в базовой на дату перевода — подсказка у курса.</summary>
    private decimal? КурсБазы()
    {
        // Uses the same orientation as the typed rate. Example: a dollar priced 91 and a rouble
        // priced 1 in the base unit give 91 when Куда is the dollar.
        if (ЕдиницыРазные && ЦеныСторон() is { } c)
            return ДорогаяКуда ? c.целевая / c.цена : c.цена / c.целевая;
        return null;
    }

    public string ПодсказкаКурса => КурсБазы() is { } курс
        ? $"в базе на {Когда.LocalDateTime:dd.MM.yyyy}: 1 {СимволДорогой} = {ПоказатьЧислоКурса(курс)} {СимволДешёвой}"
        : string.Empty;

    public bool ЕстьПодсказкаКурса => ПодсказкаКурса.Length > 0;

    public void ПодставитьКурсБазы()
    {
        // Goes through the КурсВвод setter, so the base rate becomes leading and the received
        // amount is recomputed.
        if (КурсБазы() is { } курс) КурсВвод = ПоказатьЧислоКурса(курс);
    }

    /// <summary>Комиссия, которую банк взял за перевод.</summary>
    public string Комиссия
    {
        get => _комиссия;
        set => SetProperty(ref _комиссия, value);
    }

    public ВыборСтатьи СтатьяКомиссии { get; }

    public ВыборСчёта СчётКомиссии { get; }

    public string СимволКомиссии => СчётКомиссии.Счёт?.Символ ?? string.Empty;

    public int ЗнаковКомиссии => СчётКомиссии.Счёт?.Знаков ?? 2;

    /// <summary>Поставить счёт комиссии по запомненной стороне, пока его не выбрали рукой.</summary>
    private void ПоставитьСчётКомиссии()
    {
        if (_счётКомиссииВыбран) return; // счёт выбран рукой — заново не ставим.
        // The remembered side picks the preferred account. When that side has no account (or
        // Другой stored none), the source account is used.
        var предпочтительный = _какКомиссия.где switch
        {
            ОткудаКомиссия.Куда => Куда.Счёт?.Ид,
            ОткудаКомиссия.Другой => _какКомиссия.другой,
            _ => Откуда.Счёт?.Ид
        } ?? Откуда.Счёт?.Ид;
        // Returns early when there is nothing to place or the account is already set, which avoids
        // a redundant change notification.
        if (предпочтительный is not { } счёт || СчётКомиссии.Счёт?.Ид == счёт)
            return;
        _ставимСчётКомиссии = true;
        try
        {
            СчётКомиссии.ВстатьНа(счёт);
            // Встать не удалось — берём счёт «Откуда».
            if (СчётКомиссии.Счёт?.Ид != счёт)
                if (Откуда.Счёт?.Ид is { } отк) СчётКомиссии.ВстатьНа(отк);
        }
        finally { _ставимСчётКомиссии = false; }
    }

    /// <summary>Запомнить, с какой стороны перевода банк берёт комиссию.</summary>
    private void ЗапомнитьСчётКомиссии(Guid счёт, Guid откуда, Guid куда)
    {
        // A fee taken from a third account stores that account's id along with the Другой side.
        if (счёт == откуда)
            Настройки.СчётКомиссии.Записать(База, ОткудаКомиссия.Откуда);
        else if (счёт == куда)
            Настройки.СчётКомиссии.Записать(База, ОткудаКомиссия.Куда);
        else
            Настройки.СчётКомиссии.Записать(База, ОткудаКомиссия.Другой, счёт);
    }

    /// <summary>
    /// Raising МожноДобавитьКомиссию on change hides the "+ fee" button once the fee fields are
    /// shown.
    /// </summary>
    public bool КомиссияВидна { get => _комиссияВидна; set { if (SetProperty(ref _комиссияВидна, value)) OnPropertyChanged(nameof(МожноДобавитьКомиссию)); } }

    /// <summary>Кнопка «+ комиссия банка» — раскрывает поля комиссии.</summary>
    public void ПоказатьКомиссию() => КомиссияВидна = true;
}
