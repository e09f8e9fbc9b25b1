using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using System.Collections.ObjectModel;


namespace CybeRio.App.ViewModels;

/// <summary>
/// Картина разницы между записями и банком. Записи идут от начала картины по день сверки.
/// Пользователь отмечает строки, которые видит в банке, и отмеченное сводится до банка. Когда
/// остаток по записям сошёлся с банком, сверку можно записать.
/// </summary>
public sealed class ПоискРасхожденияМодель : ObservableObject
{
    private readonly КонтекстБазы _база;

    /// <summary>Записи от начала картины по день сверки, собранные по дням.</summary>
    public ObservableCollection<ДеньПоиска> Дни { get; } = new();
    /// <summary>Подсказки, где искать разницу.</summary>
    public System.Collections.Generic.IReadOnlyList<string> Подсказки { get; private set; } = Array.Empty<string>();

    private КартинаПоиска _картина;

    /// <summary>
    /// Пояснение к числам, когда они сверх обычного: сверка не с 1-го числа, запрос сверен
    /// целиком, или записи нашли на прошлой странице выверки. «» — числа обычные.
    /// </summary>
    public string ПояснениеЧисел { get; }
    /// <summary>Есть ли пояснение к числам — в панели оно отдельной строкой.</summary>
    public bool ЕстьПояснениеЧисел => ПояснениеЧисел.Length > 0;

    /// <summary>
    /// Разница не лежит за прошлой сверкой: она нарушена, значит виновное может быть раньше её и
    /// записей, с которыми мы сравниваем. «» — прошлая сверка в порядке или её нет.
    /// </summary>
    public string Предупреждение => _картина.ПрошлаяНарушена
        ? $"Прошлая сверка {_картина.Начало.AddDays(-1):dd.MM.yyyy} нарушена: записи до неё правили уже после сверки. Часть разницы " +
          "может лежать раньше этих записей — проверьте и их (в ленте) или уберите ту сверку в «Сверить с банком…»."
        : string.Empty;
    /// <summary>Есть ли предупреждение — в панели оно отдельной строкой.</summary>
    public bool ЕстьПредупреждение => Предупреждение.Length > 0;

    public ПоискРасхожденияМодель(КонтекстБазы база,
        Guid счётИд, string название, DateOnly день, long банк, int знаков, string символ,
        string? пояснениеЧисел = null)
    {
        // null becomes "" so that ЕстьПояснениеЧисел can test Length.
        ПояснениеЧисел = пояснениеЧисел ?? string.Empty;
        _база = база;
        СчётИд = счётИд;
        Название = название;
        День = день;
        Банк = банк;
        Знаков = знаков;
        Символ = символ;
        // This must stay last. Перечитать reads _база, СчётИд, День, Банк and the other values
        // assigned above, and it is what first sets _картина.
        Перечитать();
    }

    public Guid СчётИд { get; }
    public string Название { get; }
    public DateOnly День { get; }
    public long Банк { get; }
    public int Знаков { get; }
    public string Символ { get; }

    /// <summary>Есть ли подсказки.</summary>
    public bool ЕстьПодсказки => Подсказки.Count > 0;

    /// <summary>Есть записи между сверками — иначе панель скажет, что до них записей нет.</summary>
    public bool ЕстьЗаписи => Дни.Count > 0;

    /// <summary>Записи менялись — по закрытии лента перечитает счётчики и счёт.</summary>
    public bool Изменено { get; private set; }

    /// <summary>Сверку записали этой панелью — по закрытии лента перечитает всё.</summary>
    public bool Записано { get; private set; }

    /// <summary>
    /// Какую запись открыть в ленте после закрытия панели. null — ничего.
    /// </summary>
    public Guid? ПоказатьВЛенте { get; private set; }

    /// <summary>Закрыть панель — задаёт вид.</summary>
    public Action? Закрыть { get; set; }

    /// <summary>Сумма в валюте счёта: со знаком или по модулю.</summary>
    public string Сумма(long с, bool сЗнаком = false) =>
        Деньги.Показать(сЗнаком ? с : Math.Abs(с), Знаков, сЗнаком) + (Символ.Length > 0 ? " " + Символ : "");

    /// <summary>Все строки всех дней.</summary>
    private IEnumerable<СтрокаПоискаМодель> Все => Дни.SelectMany(д => д.Строки);

    /// <summary>Сумма отмеченных строк.</summary>
    private long Отмечено => Все.Where(с => с.Отмечена).Sum(с => с.С.Сумма);

    /// <summary>До сводки осталось: остаток банка минус остаток на начало картины и минус отмеченное.</summary>
    private long Осталось => Банк - _картина.ОстатокНаНачало - Отмечено;

    /// <summary>За какой период записи и от какого остатка они идут.</summary>
    public string ПериодТекст
    {
        get
        {
            if (!_картина.НачалоИзБанка)
            {
                // Нет годной сверки раньше этого дня: записи за последние 62 дня от остатка по записям.
                string за = _картина.Давняя is { } давняя
                    ? $"прошлая сверка давняя ({давняя:dd.MM.yyyy}), поэтому за последние {62} дня; "
                    : $"сверки до этого дня нет, поэтому за {62} дня; ";
                return $"Записи с {_картина.Начало:dd.MM} по {День:dd.MM} — {за}" +
                       $"остаток до них по записям — {Сумма(_картина.ОстатокНаНачало, true)}.";
            }
            // The day before Начало is the day of the previous check, whose bank balance the
            // picture starts from.
            return $"Записи с {_картина.Начало:dd.MM} по {День:dd.MM} — после сверки {_картина.Начало.AddDays(-1):dd.MM.yyyy}, " +
                   $"когда в банке было {Сумма(_картина.ОстатокНаНачало, true)}.";
        }
    }

    public string БанкТекст => Сумма(Банк, true);
    public string ПоЗаписямТекст => Сумма(_картина.ПоЗаписям, true);
    public string ОтмеченоТекст => Сумма(_картина.ОстатокНаНачало + Отмечено, true);
    public string ОсталосьТекст => Сумма(Осталось, true);
    public bool ОсталосьНоль => Осталось == 0;
    /// <summary>
    /// Saving depends only on this: the ledger total against the bank. Ticks play no part.
    /// </summary>
    public bool Сошлось => Банк == _картина.ПоЗаписям;

    /// <summary>Словами — искать ещё или пора сверяться.</summary>
    public string Состояние
    {
        get
        {
            var непомеченные = Все.Where(с => !с.Отмечена).ToList();
            // This differs from Осталось. Осталось counts only ticked rows from the opening
            // balance. For example, with bank 10 000, opening 7 000 and 3 000 ticked, Осталось is
            // 0. But if all rows sum to 4 000, the records give 11 000, and the difference here is
            // −1 000.
            long остаток = Банк - _картина.ПоЗаписям;
            // The order of these checks matters. A match by records wins first. Then a zero
            // remainder with unticked rows means extra entries. A zero remainder with nothing
            // unticked means earlier records were changed.
            if (Сошлось)
                return "Сошлось: остаток по записям — как в банке. Сверку можно записать.";
            if (Осталось == 0 && непомеченные.Count > 0)
                return $"Отмеченное сошлось с банком. Неотмеченные записи ({непомеченные.Count} на {Сумма(непомеченные.Sum(с => с.С.Сумма), true)}) " +
                       "в банке не видны — похоже, они лишние: двойник или запись с другого счёта. Удалите лишнее или поправьте его в ленте.";
            if (Осталось == 0)
                return $"Отмечено всё, и оно сошлось с банком, а по записям разница {Сумма(остаток, true)}: менялись записи до прошлой " +
                       $"сверки ({_картина.Начало.AddDays(-1):dd.MM.yyyy}) — она нарушена. Ищите в записях до неё.";
            // Any() keeps an empty list out of this branch, so with no rows the panel shows the
            // plain instruction instead.
            if (непомеченные.Count == 0 && Все.Any())
                return $"Отмечено всё, а до банка {(Осталось > 0 ? "не хватает поступления" : "не хватает списания")} на {Сумма(Осталось)}: " +
                       "в банке есть операция, которой нет среди этих записей. Она не записана, записана на другом счёте, запланирована и не проведена или стоит позже дня сверки" +
                       (_картина.НачалоИзБанка ? "" : $" — либо ошибка раньше {_картина.Начало:dd.MM}, до этих записей") +
                       ". Где, похоже, искать — в подсказках выше.";
            return $"Откройте операции в приложении банка и отмечайте галкой записи, которые там видите. Осталось найти {Сумма(Осталось, true)}.";
        }
    }

    /// <summary>Есть чем сказать «уберите лишнее»: сходится, а неотмеченное осталось.</summary>
    public bool ЕстьЛишнее => !Сошлось && Осталось == 0 && Все.Any(с => !с.Отмечена);

    /// <summary>Полностью перечитать картину из базы.</summary>
    public void Перечитать()
    {
        // The picture is rebuilt from the database. Saved ticks come back by matching ОперацияИд
        // against _картина.Отмечено.
        _картина = new ПоискРасхождения(_база).Собрать(СчётИд, День, Банк, Знаков, Символ);
        Дни.Clear();
        foreach (var день in _картина.Строки.GroupBy(с => с.Дата))
            Дни.Add(new ДеньПоиска(this, день.Key,
                день.Select(с => new СтрокаПоискаМодель(this, с, _картина.Отмечено.Contains(с.ОперацияИд)))));
        Подсказки = _картина.Подсказки;
        OnPropertyChanged(nameof(Подсказки));
        OnPropertyChanged(nameof(Предупреждение)); OnPropertyChanged(nameof(ЕстьПредупреждение));
        OnPropertyChanged(nameof(ЕстьПодсказки)); OnPropertyChanged(nameof(ЕстьЗаписи));
        OnPropertyChanged(nameof(ПериодТекст)); OnPropertyChanged(nameof(ПоЗаписямТекст));
        Сказать();
    }

    /// <summary>Запомнить отметки, обновить дни и пересказать сводку.</summary>
    public void ГалкаСменилась()
    {
        // While a batch runs, every moved tick would otherwise save the marks and raise the
        // summary again. Here that happens once, when Пачкой calls this method after the batch
        // ends.
        if (_пачкой) return;
        // Both the whole set of rows and the ticked subset are passed. That way rows the user
        // unticked can be told apart from rows never shown.
        new ПоискРасхождения(_база).Запомнить(СчётИд,
            Все.Select(с => с.С), Все.Where(с => с.Отмечена).Select(с => с.С));
        foreach (var день in Дни) день.Обновить();
        Сказать();
    }

    /// <summary>Идёт дело пачкой: без запоминания и без сводки — их позовёт Пачкой.</summary>
    private bool _пачкой;

    /// <summary>Перенести день целиком одним делом: галки двигает дело, отметки запоминаем
    /// и сводку считаем один раз в конце.</summary>
    public void Пачкой(Action дело)
    {
        _пачкой = true;
        try { дело(); } finally { _пачкой = false; }
        // This call must come after the flag is cleared, or the guard above would return at once.
        // If дело throws, the flag is still cleared, but the marks are not saved and the summary
        // is not refreshed.
        ГалкаСменилась();
    }

    private void Сказать()
    {
        // Only the values that move with ticks are raised here. The values that change only on a
        // reload are raised in Перечитать.
        OnPropertyChanged(nameof(ОтмеченоТекст)); OnPropertyChanged(nameof(ОсталосьТекст));
        OnPropertyChanged(nameof(ОсталосьНоль)); OnPropertyChanged(nameof(Сошлось));
        OnPropertyChanged(nameof(Состояние)); OnPropertyChanged(nameof(ЕстьЛишнее));
    }

    private string? _беда;
    /// <summary>Почему не записались — пусто, когда всё легло.</summary>
    public string? Беда
    {
        get => _беда;
        // ЕстьБеда is computed, so it has to be raised by hand alongside Беда.
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }
    public bool ЕстьБеда => _беда != null;

    /// <summary>
    /// Удалить запись прямо из панели. Картина перечитывается целиком: удалённая запись
    /// меняет остатки и отметки.
    /// </summary>
    public void Удалить(СтрокаПоискаМодель строка)
    {
        Беда = null;
        // The deletion runs inside an undo-journal scope. The early return on failure still leaves
        // the scope through using.
        using (ЖурналОтмены.Начать("удаление записи"))
        {
            var итог = new СлужбаОпераций(_база).Удалить(строка.С.ОперацияИд);
            if (!итог.Удалось)
            {
                Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
                // Снять запрос подтверждения на строке — почему не вышло, сказано в Беде.
                строка.СпрашиваемУдалить = false;
                return;
            }
        }
        // This is set only after a successful delete, so a refused delete leaves the ledger
        // without a reload.
        Изменено = true;
        Перечитать();
    }

    /// <summary>Показать запись в ленте и закрыть панель.</summary>
    public void ВЛенту(СтрокаПоискаМодель строка)
    {
        ПоказатьВЛенте = строка.С.ОперацияИд;
        // If no view has set Закрыть, the record id is still remembered, but the panel stays open.
        Закрыть?.Invoke();
    }

    /// <summary>Попросили сверяться по файлу — лента узнает об этом по закрытии панели.</summary>
    public bool ПоФайлу { get; private set; }
    /// <summary>Окно закрывается, а ленте велят сверяться по файлу: панель снимает запрос, без записи.</summary>
    public void СверитьПоФайлу()
    {
        ПоФайлу = true;
        Закрыть?.Invoke();
    }

    /// <summary>
    /// Записать сверку на день сверки, если остаток по записям сошёлся с банком.
    /// Возвращает true — окно можно закрыть; false — записать не вышло, и сказано почему.
    /// </summary>
    public bool ЗаписатьСверку()
    {
        Беда = null;
        // The match is checked again here and not taken from the view, because the records may
        // have changed since the button state was last refreshed.
        if (!Сошлось)
        {
            Беда = "Остаток по записям ещё не сходится с банком — сверку записать нельзя. Поправкой разницу закрывает «Сверить с банком…».";
            return false;
        }
        var итог = new СлужбаСверки(_база).Свериться(СчётИд, День, Банк, сПоправкой: false);
        if (!итог.Удалось)
        {
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            return false;
        }
        Записано = Изменено = true;
        return true;
    }
}
