/*
 * Handles several jobs of the main view model: it sums the marked register rows into a caption,
 * reacts to a change of selection by raising availability flags and recomputing account balances
 * after the selected operation, and fully reloads the register feed. A reload covers display
 * settings, recurrences, side panel trees and filters, the capital snapshot and the register rows.
 * Reloads can also be deferred, and a statement import can be undone. The counter _перечитано and
 * the flag _перечитатьОтложено tie the deferred reload to Перечитать. _лентаПрочитана decides
 * whether the feed is stale, and the base unit digits and symbol stored during a reload are later
 * used by ПодписьПодсчёта.
 */
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Отмена;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлавнаяМодель
{
    /// <summary>Сумма отмеченных записей со знаком. Записи в чужой валюте берутся
    /// в базовой единице, и такой итог помечается как приблизительный.</summary>
    public void ПосчитатьВыделенное(IEnumerable<СтрокаРеестра> строки)
    {
        // Sums are kept as long values and passed to Деньги.Показать with the base unit's digit
        // count, so expense and income stay separate until the caption is built.
        int записей = 0; long расход = 0, доход = 0;
        bool чужая = false;
        // Only rows flagged ЭтоЗапись are offered to ЗаписиОтмеченных, which picks the marked
        // ones, so non-record rows are never counted.
        foreach (СтрокаРеестра с in ЗаписиОтмеченных(строки.Where(с => с.ЭтоЗапись)))
        {
            записей++;
            // A row in a foreign currency contributes its base-unit amounts, and one such row
            // makes the whole total approximate. For example, a base row with expense 500 plus a
            // foreign row with РасходВБазовой 1200 gives расход 1700, flagged approximate.
            if (ЧужаяВалюта(с))
            {
                чужая = true;
                расход += с.РасходВБазовой;
                доход += с.ДоходВБазовой;
            }
            else
            {
                расход += с.РасходСумма;
                доход += с.ДоходСумма;
            }
        }
        // The count is stored after the caption is built, and the change of ПодписьУдаления is
        // announced only once the field holds the new value.
        ИтогВыделенного = ПодписьПодсчёта(записей, расход, доход, чужая);
        _отмеченоЗаписей = записей;
        OnPropertyChanged(nameof(ПодписьУдаления));
    }

    private string ПодписьПодсчёта(int записей, long расход, long доход, bool прибл = false)
    {
        // With nothing marked, a hint is returned instead of numbers, whatever the approximate
        // flag says.
        if (записей == 0) return "Отмечайте записи щелчками — их суммы сложатся здесь.";
        // The total is income minus expense. With доход 3000 and расход 1200, итог is 1800 and is
        // shown with an explicit "+". A zero total gets no plus, and a negative one is formatted
        // by Деньги.Показать.
        long итог = доход - расход;
        string пр = прибл ? "≈ " : string.Empty;
        // The base symbol is appended only to approximate totals, and only when it is non-empty.
        // Exact totals are shown without a unit.
        string сим = прибл && _символБазовой.Length > 0 ? " " + _символБазовой : string.Empty;
        return $"Отмечено записей: {записей}" +
               $"   ·   Расходы {пр}{Деньги.Показать(расход, _знаковБазовой)}" + сим +
               $"   ·   Доходы {пр}{Деньги.Показать(доход, _знаковБазовой)}" + сим +
               $"   ·   Итог {пр}{(итог > 0 ? "+" : string.Empty)}{Деньги.Показать(итог, _знаковБазовой)}" + сим;
    }

    /// <summary>Выбранная запись; при смене пересчитывается остаток после неё.</summary>
    public СтрокаРеестра? Выбранная
    {
        get => _выбранная;
        set
        {
            // The flags are raised and balances recomputed only when SetProperty reports an actual
            // change, so assigning the same row again does nothing.
            if (SetProperty(ref _выбранная, value))
            {
                OnPropertyChanged(nameof(ЕстьЗапись));
                OnPropertyChanged(nameof(МожноДвигатьВДне));
                OnPropertyChanged(nameof(ЕстьПокупка));
                OnPropertyChanged(nameof(МожноВПеревод));
                OnPropertyChanged(nameof(МожноВРасход));
                OnPropertyChanged(nameof(МожноВДоход));
                OnPropertyChanged(nameof(МожноПодтвердить));
                OnPropertyChanged(nameof(МожноПропустить));
                OnPropertyChanged(nameof(ВыбраннаяСВложениями));
                // Each real change of selection opens a database context to recompute the
                // balances.
                ПосчитатьПослеЗаписи();
            }
        }
    }

    /// <summary>К выбранной записи приложены файлы.</summary>
    public bool ВыбраннаяСВложениями => Выбранная?.Вложения ?? false;

    /// <summary>Остатки счетов сразу после выбранной записи. Пересчитывается при смене
    /// выбранной записи; нет выбранной записи — пусто.</summary>
    public string ПослеЗаписи
    {
        get => _послеЗаписи;
        private set { SetProperty(ref _послеЗаписи, value); OnPropertyChanged(nameof(ЕстьПослеЗаписи)); }
    }

    /// <summary>
    /// An empty string is the "nothing to show" state set by ПосчитатьПослеЗаписи.
    /// </summary>
    public bool ЕстьПослеЗаписи => _послеЗаписи.Length > 0;

    private void ПосчитатьПослеЗаписи()
    {
        // No selection, or a selected row without an operation id, clears the text rather than
        // leaving the previous row's balances.
        if (Выбранная?.ОперацияИд is not { } id) { ПослеЗаписи = string.Empty; return; }
        using КонтекстБазы ctx = Сессия.СоздатьКонтекст();
        // A short-lived context of its own is opened and disposed when the method returns.
        List<ОстатокПослеЗаписи> остаток = new СлужбаОстатков(ctx).ПослеЗаписи(id);
        // Hidden totals mask every amount. An account with a bank-style limit shows available
        // funds as balance plus limit: Остаток −2000 with limit 10000 shows "доступно 8000".
        ПослеЗаписи = остаток.Count == 0 ? string.Empty
            : "После этой записи:  " + string.Join(
                "   ·   ", остаток.Select(о => ИтогиСкрыты ? о.Счёт + ": •••"
                    : о.ЛимитКакВБанке is { } отДо ? $"{о.Счёт}: доступно {Деньги.Показать(о.Остаток + отДо, о.Знаков)} {о.Единица}"
                    : $"{о.Счёт}: {Деньги.Показать(о.Остаток, о.Знаков)} {о.Единица}"));
    }

    /// <summary>Двигать запись в пределах дня можно у записи без указанного времени.</summary>
    public bool МожноДвигатьВДне => Выбранная is { ОперацияИд: not null, ЕстьВремя: false };

    /// <summary>Покупка — у расхода, который не план.</summary>
    public bool ЕстьПокупка => Выбранная is { ОперацияИд: not null, ВидЗаписи: ВидОперации.Расход, План: false };

    /// <summary>В перевод — расход или доход, не часть разбивки.</summary>
    public bool МожноВПеревод => !_толькоКвартира
        && Выбранная is { ОперацияИд: not null, ЭтоЧасть: false }
        && Выбранная.ВидЗаписи is ВидОперации.Расход or ВидОперации.Доход;

    /// <summary>
    /// Turning into an expense is offered only for income or a transfer, never for an expense
    /// itself or a part of a split.
    /// </summary>
    public bool МожноВРасход => Выбранная is { ОперацияИд: not null, ЭтоЧасть: false }
        && Выбранная.ВидЗаписи is ВидОперации.Доход or ВидОперации.Перевод;
    /// <summary>
    /// This mirrors МожноВРасход: only an expense or a transfer that is not part of a split can
    /// become income.
    /// </summary>
    public bool МожноВДоход => Выбранная is { ОперацияИд: not null, ЭтоЧасть: false }
        && Выбранная.ВидЗаписи is ВидОперации.Расход or ВидОперации.Перевод;

    /// <summary>Своё недолгое подключение; вызывающий оформляет using.</summary>
    public КонтекстБазы СоздатьКонтекст() => Сессия.СоздатьКонтекст();

    /// <summary>Перечитать и выделить запись по ключу.</summary>
    public void ПеречитатьИВыбрать(Guid? операция)
    {
        // Перечитать restores the old selection by id. When an id is passed here, it overrides
        // that selection, and an id not found in the rebuilt register leaves nothing selected.
        Перечитать();
        if (операция is { } ид) Выбранная = Реестр.FirstOrDefault(с => с.ОперацияИд == ид);
    }

    /// <summary>Перечитать отложенно и один раз: если лента тем временем уже перечитана,
    /// повтора не будет.</summary>
    private void ПеречитатьПозже()
    {
        // While a reload is already posted, further calls add nothing, so a burst of requests
        // produces at most one deferred reload.
        if (_перечитатьОтложено) return;
        _перечитатьОтложено = true;
        // The counter is snapshotted here because every Перечитать increments it.
        int было = _перечитано;
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // If any reload ran between posting and running, the counter differs and this one is
            // skipped. That reload has already cleared the flag itself.
            if (_перечитано != было) return;
            _перечитатьОтложено = false;
            // This runs later from the UI thread's dispatcher queue, not inside the caller's
            // current work.
            Перечитать();
        });
    }

    // ===== Отмена загрузки выписки =====

    /// <summary>Журнал загрузок выписок для отмены.</summary>
    public List<ИмпортВыписок.СостояниеЗагрузки> ЗагрузкиДляОтмены()
    {
        using КонтекстБазы ctx = Сессия.СоздатьКонтекст();
        return ИмпортВыписок.ЖурналЗагрузок.Список(ctx);
    }

    /// <summary>Отменить загрузку выписки; перед этим снимается копия базы, если её не сняли
    /// заранее. Ошибка приходит текстом; после удачной отмены лента перечитывается.</summary>
    public (ИмпортВыписок.ИтогОтменыЗагрузки? Результат, string? Ошибка) ОтменитьЗагрузку(Guid ид, bool копияСнята = false)
    {
        // A backup is taken first unless the caller says one exists. If it fails, the method
        // returns an error text before the import journal is touched. OutOfMemoryException is not
        // caught here and propagates.
        if (!копияСнята)
            try { Сессия.СнятьКопию(); }
            catch (Exception ошибка) when (ошибка is not OutOfMemoryException) { return (null, "Перед отменой не удалось снять копию базы: " + ошибка.Message); }
        ИмпортВыписок.ИтогОтменыЗагрузки итог;
        try
        {
            using КонтекстБазы ctx = Сессия.СоздатьКонтекст();
            // The context lives only for the undo itself and is disposed before the feed is
            // reloaded.
            итог = ИмпортВыписок.ЖурналЗагрузок.Отменить(ctx, ид);
        }
        catch (Exception ошибка) when (ошибка is not OutOfMemoryException) { return (null, "Отменить загрузку не вышло, база не изменилась: " + ошибка.Message); }
        // The feed is reloaded only after a successful undo. Both failure paths return before this
        // point.
        Перечитать();
        return (итог, null);
    }

    /// <summary>Счётчик полных чтений ленты.</summary>
    public int ЧтенийЛенты { get; private set; }

    /// <summary>Версия данных и день последнего чтения ленты.</summary>
    private (long Версия, DateOnly День)? _лентаПрочитана;

    /// <summary>Лента прочитана при нынешней версии данных и в нынешний день.</summary>
    private bool ЛентаСвежа => _лентаПрочитана is var (версия, день)
        && версия == Сессия.ВерсияДанных && день == DateOnly.FromDateTime(DateTime.Today);

    /// <summary>Перечитать ленту только если она устарела.</summary>
    public void ОсвежитьЛенту() { if (!ЛентаСвежа) Перечитать(); }

    /// <summary>Обновить ленту, только когда открыт её раздел.</summary>
    public void ПеречитатьЕслиВидна()
    {
        // Outside the register section nothing is read, and the staleness check is left for when
        // the section is shown.
        if (_раздел == Раздел.Реестр) ОсвежитьЛенту();
    }

    /// <summary>Перечитать ленту: повторения по сегодня, остатки по счетам, строки реестра.</summary>
    public void Перечитать()
    {
        // The whole reload runs inside the scope returned by ЖурналОтмены.Вне(), which is disposed
        // at the end even if a step throws.
        using (ЖурналОтмены.Вне())
        {
        // Incrementing the counter cancels any posted deferred reload, and clearing the flag lets
        // a new one be posted later.
        _перечитано++;
        ЧтенийЛенты++;
        _перечитатьОтложено = false;
        ОсвежитьПериод(DateOnly.FromDateTime(DateTime.Today));
        // The selected operation's id is kept before the rows are rebuilt, so the same operation
        // can be reselected at the end.
        Guid? остался = Выбранная?.ОперацияИд;
        using КонтекстБазы ctx = Сессия.СоздатьКонтекст();
        bool секунды = CybeRio.Data.Настройки.СекундыВремени.Включены(ctx);
        // Each display setting is compared with its cached value, and its change is announced only
        // when it actually differs.
        if (секунды != _секундыВремени) { _секундыВремени = секунды; OnPropertyChanged(nameof(СекундыВремени)); }
        bool год = CybeRio.Data.Настройки.ГодВЛенте.Включён(ctx);
        if (год != _годВЛенте) { _годВЛенте = год; OnPropertyChanged(nameof(ГодВЛенте)); }
        ВидимостьСтолбцов столбцы = CybeRio.Data.Настройки.СтолбцыЛенты.Прочитать(ctx);
        if (столбцы != _столбцы) { _столбцы = столбцы; ОповеститьСтолбцы(); }
        // новый день вошёл в ленту — довести его повторения
        DateOnly деньНовый = DateOnly.FromDateTime(DateTime.Today);
        // Recurrences are brought up to date only when the day differs from the one last recorded,
        // so repeated reloads on the same day skip this work.
        if (_деньЗаведения != деньНовый)
        {
            _деньЗаведения = деньНовый;
            new CybeRio.Data.Повторения.СлужбаПовторений(ctx).Довести(деньНовый);
        }
        ПосчитатьНаступившие(ctx);
        ПосчитатьСкоро(ctx);
        СобратьИзбранное(ctx);
        List<Счёт> счета = ctx.Счета.AsNoTracking().ToList();
        DateOnly день = DateOnly.FromDateTime(DateTime.Today);
        СлужбаКурсов курсы = new(ctx);
        СлужбаКапитала служба = new(ctx, курсы);
        // одно чтение остатков на весь перерисов
        IReadOnlyDictionary<Guid, long> остаткиНаДату = служба.ОстаткиНаДату(день);
        _вперёд = new CybeRio.Data.СлужбаОстатков(ctx).ВперёдПоСчетам(день);

        // При открытии — счёт, выбранный в прошлый раз.
        Guid? стоялиНаСчёте = _отборСчёта is null ? ОтборСчётаРеестра.Прочитать(ctx) : _отборСчёта.Ид;
        _перечитываем = true;
        Guid? стоялиНаСтатье = ОтборСтатьи?.Ид;
        // A whole-type category filter is matched by its type, other category filters by id.
        ТипСтатьи? весьТипСтоял = ОтборСтатьи?.ВесьТип;
        Guid? стоялиНаПроекте = ОтборПроекта?.Ид;
        _всеСчета = ПостроитьДерево(ctx, счета, остаткиНаДату, ИтогиСкрыты, курсы);
        СобратьГруппыПанели();
        if (ЖдущиеСверки) ОбновитьЖдущие(ctx);
        _всеСтатьи = ПостроитьСтатьи(ctx, курсы);
        _всеПроекты = ПостроитьПроекты(ctx, курсы);
        РаскрытьКОтбору(_свёрнутыеСчетаПанели, "интерфейс.панель.свёрнутые.счета", ctx, _всеСчета.FirstOrDefault(с => с.Ид == стоялиНаСчёте)?.Путь);
        РаскрытьКОтбору(_свёрнутыеСтатьиПанели, "интерфейс.панель.свёрнутые.статьи", ctx, _всеСтатьи.FirstOrDefault(с => с.Ид == стоялиНаСтатье)?.Путь);
        РаскрытьКОтбору(_свёрнутыеПроектыПанели, "интерфейс.панель.свёрнутые.проекты", ctx, _всеПроекты.FirstOrDefault(с => с.Ид == стоялиНаПроекте)?.Путь);
        НаполнитьПанели();
        // отбор — та же строка новой панели; нет её — первая
        _отборСчёта = (стоялиНаСчёте is { } том ? СчётВПанели(том) : null) ?? Счета[0];
        // отбор по всем счетам снимает группу панели
        if (_отборСчёта is { Всё: true } && _группаПанели?.Ид is not null) СнятьГруппуПанели();
        _отборСтатьи = весьТипСтоял is { } весьТип
            ? Статьи.FirstOrDefault(с => с.ВесьТип == весьТип) ?? Статьи[0]
            : Статьи.FirstOrDefault(с => с.Ид == стоялиНаСтатье) ?? Статьи[0];
        _отборПроекта = Проекты.FirstOrDefault(с => с.Ид == стоялиНаПроекте) ?? Проекты[0];
        _перечитываем = false;
        ОтборСчётаРеестра.Записать(ctx, _отборСчёта?.Ид);
        OnPropertyChanged(nameof(ОтборСтатьи)); OnPropertyChanged(nameof(ОтборПроекта)); Оповестить();
        OnPropertyChanged(nameof(ОтборСчёта));
        OnPropertyChanged(nameof(ЕстьОтбор)); OnPropertyChanged(nameof(ПодписьОтбора));

        // ===== снимок «на дату» — внизу панели =====
        СрезКапитала счётДня = служба.НаДату(день);
        ЕдиницаУчёта? базовая = ctx.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
        // Without a base unit, two digits and an empty symbol are used. A base unit with an empty
        // symbol is labelled by its code.
        int знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
        string символ = базовая is null ? string.Empty : базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код;
        (_знаковБазовой, _символБазовой) = (знаков, символ);
        long деньги = счётДня.ПоВиду(ВидСчёта.Деньги), вложения = счётДня.ПоВиду(ВидСчёта.Вложение),
             имущество = счётДня.ПоВиду(ВидСчёта.Имущество), долги = счётДня.ПоВиду(ВидСчёта.Долг),
             товар = счётДня.Запас;
        ПрочитатьСоставКапитала(ctx);
        СоставКапитала.Части состав = _составКапитала;
        ЧастиКапитала[3].Видна = _своёДело;
        // Capital is the full total when everything is included, otherwise the sum of the chosen
        // kinds. For example, money 100000 plus debts −30000 with both chosen gives 70000.
        long капитал = состав.ВсёВключено ? счётДня.Всего
            : (состав.Деньги ? деньги : 0) + (состав.Вложения ? вложения : 0)
              + (состав.Имущество ? имущество : 0) + (состав.Товар ? товар : 0)
              + (состав.Долги ? долги : 0);
        // One recalculated account is enough to prefix the capital with "≈ ".
        bool приближённо = счётДня.Счета.Any(д => д.Пересчитан);
        КапиталРубли = ИтогиСкрыты ? "•••" : (приближённо ? "≈ " : string.Empty) + Деньги.ПоказатьЦелую(капитал, знаков);
        КапиталКопейки = ИтогиСкрыты ? символ : Деньги.ПоказатьДробную(капитал, знаков) + " " + символ;
        // бумаги без цены на сегодня в итог не вошли
        List<ДоляСчёта> безЦены = счётДня.БезЦены.ToList();
        КапиталБезЦены = безЦены.Count == 0 ? string.Empty
            : "Не вошли в итог — нет цены на сегодня: " + string.Join(", ", безЦены.Select(с => с.Название));
        // The base for the shares sums only the positive parts of the chosen asset kinds, and
        // debts never enter it. With money 60000, investments 40000 and property −5000, часть is
        // 100000 and the shares are 60%, 40% and 0%.
        long часть = (состав.Деньги ? Math.Max(0, деньги) : 0) + (состав.Вложения ? Math.Max(0, вложения) : 0) +
                     (состав.Имущество ? Math.Max(0, имущество) : 0) + (состав.Товар ? Math.Max(0, товар) : 0);
        double долДеньги = состав.Деньги ? Доля(деньги, часть) : 0;
        double долВложения = состав.Вложения ? Доля(вложения, часть) : 0;
        double долИмущество = состав.Имущество ? Доля(имущество, часть) : 0;
        double долЗапас = состав.Товар ? Доля(товар, часть) : 0;
        List<string> доли = [];
        // Money and investments are listed whenever chosen, property and goods only when positive,
        // and debts only when negative. Non-breaking spaces keep each label with its value.
        if (состав.Деньги) доли.Add($"Деньги\u00A0{долДеньги:P0}");
        if (состав.Вложения) доли.Add($"Вложения\u00A0{долВложения:P0}");
        if (состав.Имущество && имущество > 0) доли.Add($"Вещи\u00A0{долИмущество:P0}");
        if (состав.Товар && товар > 0) доли.Add($"Товар\u00A0{долЗапас:P0}");
        if (состав.Долги && долги < 0) доли.Add("долги\u00A0" + (ИтогиСкрыты ? "•••" : Деньги.Показать(долги, знаков)));
        // The replace removes a space before the percent sign that the P0 format can produce.
        ПодписьДолей = string.Join(" · ", доли).Replace(" %", "%");
        var (секторСчёта, подсказкаПолосы) = СекторСчёта(счётДня, часть, знаков, символ);
        _долиПолосы = (долДеньги, долВложения, долИмущество, долЗапас, секторСчёта);
        РазложитьПолосу();
        ПодсказкаПолосы = подсказкаПолосы;
        ЧастиКапитала[0].Сумма = Видима(деньги); ЧастиКапитала[1].Сумма = Видима(вложения); ЧастиКапитала[2].Сумма = Видима(имущество);
        ЧастиКапитала[3].Сумма = Видима(товар); ЧастиКапитала[4].Сумма = Видима(долги);
        ПодписьКапитала = состав.ВсёВключено ? "Капитал на сегодня" : состав.ТолькоДеньги ? "Деньги на сегодня" : "Итог по выбранному";
        // The price-list note is reset on every reload. It is filled only for an own business with
        // stock on hand, visible totals and at least one product with a sale price.
        _прайсТовара = string.Empty;
        if (_своёДело && товар > 0 && !ИтогиСкрыты
            && ctx.Товары.Any(т => т.ЦенаПродажи > 0))
        {
            DateOnly день0 = DateOnly.FromDateTime(DateTime.Today);
            var сч = new CybeRio.Data.СлужбаТоваров(ctx).Посчитать(день0, день0);
            var то = CybeRio.Data.СлужбаТоваров.Итог(сч);
            if (то.ЕстьПрайс)
            {
                _прайсТовара = " (по прайсу " + Видима(то.ПоПрайсу)
                    + (то.ВТовареСЦеной < то.ВТоваре ? " — у товара с ценой)" : ")");
            }
        }
        // The whole-capital line is added only when the composition is partial and the totals are
        // not hidden.
        ПодсказкаКапитала = string.Join("\n", ЧастиКапитала.Where(ч => ч.Видна).Select(СтрокаЧасти))
            + (состав.ВсёВключено || ИтогиСкрыты ? string.Empty : "\nКапитал целиком: " + Видима(счётДня.Всего))
            + "\nЩёлкните, чтобы изменить состав.";

        // сброс выделения до перестройки реестра
        Выбранная = null;

        // Reset so that the value compared after the build reflects only this build.
        _знаковДатыСобрано = 0;
        IReadOnlyList<СтрокаРеестра> книга = ПостроитьРеестр(ctx, счета, остаткиНаДату, курсы);
        List<СтрокаРеестра> стало = книга.ToList();
        foreach (СтрокаРеестра строка in стало)
        {
            строка.ТёплыйРасход = _окраскаРасходов;
            строка.ЗнакЦветом = !_знакСерым;
        }
        // Rows kept in hidden days get the same styling flags as the new rows, so they look alike
        // once shown.
        foreach (СтрокаРеестра строка in _спрятанныеДни.Values.SelectMany(д => д))
        {
            строка.ТёплыйРасход = _окраскаРасходов;
            строка.ЗнакЦветом = !_знакСерым;
        }
        Реестр.Заменить(стало);
        if (_знаковДатыСобрано != ЗнаковДаты) { ЗнаковДаты = _знаковДатыСобрано; OnPropertyChanged(nameof(ЗнаковДаты)); }
        ЗакреплённаяШапка.Clear();
        // The pinned header is rebuilt from scratch and shown only when _шапкаПланов holds a row.
        if (_шапкаПланов is { } шапка)
        {
            шапка.ТёплыйРасход = _окраскаРасходов;
            шапка.ЗнакЦветом = !_знакСерым;
            ЗакреплённаяШапка.Add(шапка);
        }
        OnPropertyChanged(nameof(ЕстьЗакреплённаяШапка));
        // If the operation is no longer in the register, the selection stays empty.
        if (остался is { } ид) Выбранная = Реестр.FirstOrDefault(с => с.ОперацияИд == ид);
        ВстатьВКонецТаблицы();
        // The day recorded is the one taken before the work started, so a reload that crosses
        // midnight is treated as stale by the next ОсвежитьЛенту.
        _лентаПрочитана = (Сессия.ВерсияДанных, деньНовый);
        }
    }

    /// <summary>В табличном виде, когда в реестре есть конец таблицы, один раз встать на
    /// последнюю запись — если таблица идёт по дате по возрастанию, ничего не выбрано
    /// и нет группового подсчёта.</summary>
    private void ВстатьВКонецТаблицы()
    {
        // _кКонцуТаблицы is cleared only once an end row exists, so the attempt repeats on later
        // reloads until then.
        if (!_таблицей || !_кКонцуТаблицы) return;
        if (Реестр.Any(с => с.ЭтоКонецТаблицы))
        {
            _кКонцуТаблицы = false;
            var сорт = _сортировка;
            if (сорт is { Поле: ПолеСортировки.Дата, Убывание: false } && Выбранная is null && !ГрупповойПодсчёт)
                Выбранная = Реестр.LastOrDefault(с => !с.ЭтоПредложение && !с.ЭтоДень && !с.ЭтоКонецТаблицы);
        }
    }

    /// <summary>
    /// For example, 250 of 1000 gives 0.25, a negative part gives 0, and a whole of 0 or below also
    /// gives 0.
    /// </summary>
    private static double Доля(long часть, long целое)
        // делить можно только на положительное целое; иначе ноль
        => целое > 0 ? Math.Max(0, (double)часть / целое) : 0;

    // кисти по коду цвета: одни и те же коды разбираются один раз
    private static readonly Dictionary<string, Avalonia.Media.IBrush> _кисти = [];
    /// <summary>
    /// The cache is static and shared by all instances. A null colour uses a fixed default code,
    /// and a code that fails to parse is cached as gray so it is not parsed again.
    /// </summary>
    private static Avalonia.Media.IBrush Кисть(string? цвет)
    {
        string код = цвет ?? "#8A8375";
        if (_кисти.TryGetValue(код, out Avalonia.Media.IBrush? готовая)) return готовая;
        Avalonia.Media.IBrush кисть;
        try { кисть = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(код), 1d); }
        catch { кисть = Avalonia.Media.Brushes.Gray; }
        _кисти[код] = кисть;
        return кисть;
    }
}
