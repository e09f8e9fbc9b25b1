using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>Строка списка баз: название, где лежит, когда открывались, картинка базы.</summary>
public sealed class СтрокаБазы : ObservableObject
{
    /// <summary>
    /// Called from the Сразу setter only. Снять changes the flag without it, so other rows can be
    /// unchecked without writing to the list.
    /// </summary>
    private readonly Action<СтрокаБазы, bool> _отметить;
    private bool _сразу;

    public СтрокаБазы(НедавняяБаза база, Action<СтрокаБазы, bool> отметить)
    {
        _отметить = отметить;
        _сразу = база.Сразу;
        База = база;
    }

    public НедавняяБаза База { get; }
    public string Имя => База.Имя;
    public string Путь => База.Путь;
    /// <summary>
    /// Checked once per row and cached. Rows are rebuilt on every Перечитать, so a reread is what
    /// refreshes file presence.
    /// </summary>
    public bool Найдена => _найдена ??= База.Найдена;

    /// <summary>Открывается без вопросов — при запуске программы.</summary>
    public bool Сразу
    {
        get => _сразу;
        // The list is written only when the value actually changes, not on every binding push.
        set { if (SetProperty(ref _сразу, value)) _отметить(this, value); }
    }

    /// <summary>Снять, не записывая в список — у остальных строк.</summary>
    public void Снять() { SetProperty(ref _сразу, false, nameof(Сразу)); }

    /// <summary>База с паролем: файл есть, но картинку не прочитать без пароля.</summary>
    public bool Зашифрована => _зашифрована ??= Найдена && ШифрБазы.ФайлЗашифрован(Путь);

    /// <summary>Кисть-картинка в плашке — фото базы. Нет файла, не база, зашифрована —
    /// пустышкой нарисует плашка (ЕстьКартинка задаёт это).</summary>
    public IBrush? КистьКартинки
    {
        get
        {
            // The flag is set before reading, so a missing picture, a null read or a decode
            // failure is never retried for this row.
            if (_картинкаЧитана) return _кистьКартинки;
            _картинкаЧитана = true;
            if (Найдена && !Зашифрована)
            {
                var байты = КартинкаБазы.ПрочитатьИзФайла(Путь);
                if (байты is not null)
                {
                    try
                    {
                        using var поток = new MemoryStream(байты);
                        // Decoding straight to the target width keeps full-size photos out of
                        // memory.
                        _кистьКартинки = new ImageBrush(Avalonia.Media.Imaging.Bitmap.DecodeToWidth(поток, 96))
                        { Stretch = Stretch.UniformToFill };
                    }
                    catch { _кистьКартинки = null; }   // битый файл картинки — обойдёмся буквой
                }
            }
            return _кистьКартинки;
        }
    }
    /// <summary>
    /// The first read of this or БезКартинки triggers the file read in КистьКартинки.
    /// </summary>
    public bool ЕстьКартинка => КистьКартинки is not null;
    /// <summary>Плитка без своей картинки. Зашифрованная база пустышкой не считается.</summary>
    public bool БезКартинки => КистьКартинки is null && !Зашифрована;

    public string Пояснение
    {
        get
        {
            if (!Найдена) return "файла нет на месте — возможно, диск не подключён";
            var части = new List<string> { Когда(База.Открывалась) };
            if (База.Демо) части.Add("демонстрационная");
            части.Add(База.Папка);
            return string.Join("  ·  ", части);
        }
    }

    /// <summary>С кэшем: проверка файла на сетевом диске долгая, а биндинги строк
    /// спрашивают её много раз.</summary>
    private bool? _найдена, _зашифрована;
    // Кисть уже готова — незачем держать байты картинки в памяти.
    private IBrush? _кистьКартинки;
    private bool _картинкаЧитана;

    /// <summary>По-человечески, не штампом: «сегодня в 9:04», «вчера», «3 мая».</summary>
    private static string Когда(DateTimeOffset когда)
    {
        // Example: 90 seconds ago gives "только что", 5 hours ago gives "сегодня в HH:mm", 30
        // hours ago gives "вчера", 50 hours ago gives the full date. A future time gives a
        // negative span and so "только что".
        var давно = DateTimeOffset.Now - когда;
        if (давно < TimeSpan.FromMinutes(2)) return "только что";
        if (давно < TimeSpan.FromHours(20)) return "сегодня в " + когда.ToString("HH:mm");
        if (давно < TimeSpan.FromDays(2)) return "вчера";
        // A fixed ru-RU culture keeps month names Russian whatever the system culture is.
        return когда.ToString("d MMMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));
    }
}

/// <summary>Список баз: какие известны программе, какая выбрана и какая открыта.</summary>
public sealed class МенеджерБаз : ObservableObject
{
    private readonly СписокБаз _список;
    private readonly string? _папкаПоиска;
    /// <summary>Папка базы, открытой последней, или папка по умолчанию — куда класть новую:
    /// когда базы уже где-то заведены, новая рядом с ними.</summary>
    public string ПапкаДляНовой
    {
        get
        {
            // Takes the first non-demo entry in list order, so demo bases never choose the folder.
            // If that folder is gone, or the path has no folder part, it falls back to the search
            // folder.
            var последняя = _список.Прочитать().FirstOrDefault(б => !б.Демо);
            if (последняя is { } п && Path.GetDirectoryName(п.Путь) is { Length: > 0 } папка
                && Directory.Exists(папка))
                return папка;
            return _папкаПоиска ?? ПапкаПоУмолчанию;
        }
    }
    public ObservableCollection<СтрокаБазы> Недавние { get; } = [];

    public МенеджерБаз(СписокБаз? список = null, string? папкаПоиска = null)
    {
        _список = список ?? new СписокБаз();
        // An injected list without a folder leaves search off (null), so НайтиБазы and the
        // empty-list pickup do nothing. Only the default list gets the default folder.
        _папкаПоиска = папкаПоиска ?? (список is null ? ПапкаПоУмолчанию : null);
        Перечитать(null);
    }

    /// <summary>Куда класть и где искать новые базы: отдельная папка в документах.</summary>
    public static string ПапкаПоУмолчанию => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Домашние финансы");

    private string? _весть;
    /// <summary>Последняя весть — ровная подсказка, не ошибка. Своя, не Беда: та красит алым и просит действия.</summary>
    public string? Весть { get => _весть; private set { SetProperty(ref _весть, value); OnPropertyChanged(nameof(ЕстьВесть)); } }
    public bool ЕстьВесть => !string.IsNullOrEmpty(_весть);

    private CybeRio.App.Обновления.ОписаниеВерсии? _обновление;
    /// <summary>Новая версия, если проверка её нашла.</summary>
    public CybeRio.App.Обновления.ОписаниеВерсии? Обновление
    {
        get => _обновление;
        // The three dependent properties are raised only when the version really changes.
        set { if (SetProperty(ref _обновление, value)) { OnPropertyChanged(nameof(ЕстьОбновление)); OnPropertyChanged(nameof(ТекстОбновления)); OnPropertyChanged(nameof(МожноУстановить)); } }
    }
    public bool ЕстьОбновление => _обновление is not null;
    public string ТекстОбновления => _обновление is null
        ? "" : "Вышла версия " + _обновление.Версия +
               (string.IsNullOrWhiteSpace(_обновление.ЧтоНового) ? "" : " — " + _обновление.ЧтоНового.Trim());
    public bool МожноУстановить => _обновление is { } && CybeRio.App.Обновления.ПроверкаОбновлений.Установлена
        && _обновление.АдресДляЭтойМашины() is not null;

    /// <summary>Просматривает папку: забытые базы возвращаются в список.
    /// Возвращает, сколько нашлось и встало на место.</summary>
    public int НайтиБазы()
    {
        // With no search folder it returns 0 and leaves Весть untouched.
        if (_папкаПоиска is null) return 0;
        var нашлись = _список.Подобрать(_папкаПоиска);
        if (нашлись.Count > 0)
        {
            // The folder was just scanned. Scanning again would repeat the work and overwrite this
            // Весть with the empty-list message.
            Перечитать(null, подбирать: false);              // встало — перечитать, не подбирая заново
            Весть = $"В папке «{_папкаПоиска}» нашлись базы: {string.Join(", ", нашлись)} — добавлены в список.";
        }
        else Весть = $"В папке «{_папкаПоиска}» новых баз нет. Если база лежит в другом месте — «Открыть файл…».";
        return нашлись.Count;
    }

    private СтрокаБазы? _выбрана;
    public СтрокаБазы? Выбрана
    {
        get => _выбрана;
        set { if (SetProperty(ref _выбрана, value)) { OnPropertyChanged(nameof(ЕстьВыбор)); OnPropertyChanged(nameof(МожноОткрыть)); } }
    }

    public bool ЕстьВыбор => Выбрана is not null;
    public bool МожноОткрыть => Выбрана is { Найдена: true };
    public bool СписокПуст => Недавние.Count == 0;
    public string ГдеСписок => _список.Файл;

    private string? _беда;
    public string? Беда { get => _беда; private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); } }

    private string? _совет;
    public string? Совет { get => _совет; private set => SetProperty(ref _совет, value); }

    public bool ЕстьБеда => !string.IsNullOrEmpty(_беда);

    /// <summary>Файл последней неудачной попытки.</summary>
    public string? ПутьБеды { get; private set; }
    /// <summary>Исход последней неудачной попытки.</summary>
    public ИсходОткрытия? ИсходБеды { get; private set; }
    /// <summary>Неудача из-за повреждённого файла.</summary>
    public bool БедаПовреждение => ИсходБеды == ИсходОткрытия.Повреждена;
    /// <summary>Кто держит базу, если она сейчас занята.</summary>
    public СведенияОЗамке? Держатель { get; private set; }
    /// <summary>Базу держит процесс на этом же компьютере — перейти можно к нему,
    /// а разговор с компьютером держателя бесполезен.</summary>
    public bool ОкноЗдесь => ИсходБеды == ИсходОткрытия.Занята
        && Держатель is { Процесс: > 0 } д && string.Equals(д.Устройство, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
    public int ПроцессДержателя => Держатель?.Процесс ?? 0;

    public СессияБазы? Открыта { get; private set; }

    public void Перечитать(string? встатьНа = null) => Перечитать(встатьНа, подбирать: true);
    /// <summary>Переставить выбранную на одну позицию выше (минус одна) или ниже (плюс одна).</summary>
    public void Переставить(int направление)
    {
        // Rows are recreated on reread, so the selected path must be taken before the list is
        // touched.
        var выбранная = Выбрана;                         // перечитывание сбросит выбор тихо
        if (выбранная is null) return;
        _список.Переставить(выбранная.Путь, направление);
        Перечитать(выбранная.Путь, подбирать: false);
    }
    private void Перечитать(string? встатьНа, bool подбирать)
    {
        // Rows are new objects after a reread, so the selection is restored by path, not by
        // reference.
        встатьНа ??= Выбрана?.Путь;
        var стояли = встатьНа;
        var базы = _список.Прочитать();
        // Automatic pickup happens only when the stored list is empty. A non-empty list is never
        // extended here.
        if (подбирать && базы.Count == 0 && _папкаПоиска is not null)
        {
            var нашлись = _список.Подобрать(_папкаПоиска);
            if (нашлись is { Count: > 0 })               // список пуст, а базы в папке есть — вернуть
            {
                базы = _список.Прочитать();
                Весть = $"Список баз был пуст, а в папке «{_папкаПоиска}» нашлись базы: {string.Join(", ", нашлись)} — они снова в списке.";
            }
        }
        Недавние.Clear();
        foreach (var б in базы) Недавние.Add(new СтрокаБазы(б, Отметить));
        OnPropertyChanged(nameof(СписокПуст));
        // If the previous row is gone, selection falls to the first row whose file exists. It is
        // null when none exists, so a missing file is kept selected only if it was selected
        // before.
        Выбрана = стояли is null
            ? Недавние.FirstOrDefault(б => б.Найдена)
            : Недавние.FirstOrDefault(б => б.Путь == стояли) ?? Недавние.FirstOrDefault(б => б.Найдена);
    }

    /// <summary>Открыть по пути и запомнить базу в списке.</summary>
    public bool Открыть(string путь, string? пароль = null)
        => РазложитьИтог(путь, ОткрытьВФоне(путь, пароль, журнал: null));

    /// <summary>Поток-совместимая половина Открыть: можно бросать в Task.Run,
    /// а итог потом разложить РазложитьИтог в потоке интерфейса.</summary>
    public static РезультатОткрытия ОткрытьВФоне(string путь, string? пароль = null, Action<string>? журнал = null)
    {
        var открыватель = new ОткрывательБазы();
        return открыватель.Открыть(путь, new ПараметрыОткрытия
        { ИмяБазы = Path.GetFileNameWithoutExtension(путь), Пароль = пароль, Журнал = журнал });
    }

    public bool РазложитьИтог(string путь, РезультатОткрытия итог)
    {
        // ОкноЗдесь and БедаПовреждение are computed from fields that raise no notification of
        // their own, so they are raised by hand after each change.
        Беда = null; Совет = null; ПутьБеды = null; ИсходБеды = null; Держатель = null;
        OnPropertyChanged(nameof(БедаПовреждение));
        OnPropertyChanged(nameof(ОкноЗдесь));
        if (итог.Сессия is null)
        {
            ПутьБеды = путь; ИсходБеды = итог.Исход; Держатель = итог.Держатель;
            OnPropertyChanged(nameof(БедаПовреждение));
            OnPropertyChanged(nameof(ОкноЗдесь));
            // True only for a busy base whose holder has a process id above zero and the same
            // machine name, compared case-insensitively.
            if (ОкноЗдесь)                           // тот же компьютер — разговор с компьютером держателя бессмыслен
            {
                Беда = "Эта база уже открыта в другом окне программы на этом компьютере.";
                Совет = "Перейдите в то окно — или закройте его и откройте базу здесь.";
            }
            else
            {
                Беда = итог.Сообщение ?? "Открыть не получилось.";
                // A busy base on another computer replaces the opener's message with the holder's
                // device. The user part is added only when non-empty.
                if (итог.Исход == ИсходОткрытия.Занята && итог.Держатель is { } д)
                    Беда = "База открыта на компьютере «" + д.Устройство + "»"
                        + (д.Пользователь.Length > 0 ? " (пользователь " + д.Пользователь + ")." : ".");
                // At most three damage details are appended, to keep the message short.
                if (итог.Повреждения is { Count: > 0 } повреждения)
                    Беда += " " + string.Join(" ", повреждения.Take(3));
                var бедаОткрытия = new БазаНеОткрылась(путь, итог.Исход, Беда);
                // Совет is derived from the final Беда text, so it must come after all the appends
                // above.
                Совет = бедаОткрытия.Совет;
            }
            return false;
        }
        ПутьБеды = null; ИсходБеды = null; Держатель = null;     // удачная попытка стирает причину прежней неудачи
        OnPropertyChanged(nameof(БедаПовреждение));
        OnPropertyChanged(nameof(ОкноЗдесь));
        Открыта = итог.Сессия;
        // Only a successful open is remembered. подвинуть: false keeps the base's place in the
        // list.
        _список.Запомнить(путь, Path.GetFileNameWithoutExtension(путь), подвинуть: false);
        return true;
    }

    /// <summary>
    /// A missing file returns false without setting Беда.
    /// </summary>
    public bool ОткрытьВыбранную() => Выбрана is { Найдена: true } в && Открыть(в.Путь);

    /// <summary>Освободить открытую базу.</summary>
    public void Отпустить()
    {
        Открыта?.Dispose();
        // Cleared after Dispose, so a second call does nothing.
        Открыта = null;
    }

    /// <summary>Забыть выбранную запись списка — базы на диске это не касается.</summary>
    public void Забыть()
    {
        var в = Выбрана; if (в is null) return;
        _список.Забыть(в.Путь);
        // Cleared first so the reread does not try to stay on the forgotten path and picks the
        // first found row instead.
        Выбрана = null;
        Перечитать(null, подбирать: false);
    }

    private void Отметить(СтрокаБазы строка, bool сразу)
    {
        // Only one row may be checked. The others are unchecked through Снять, which does not call
        // back, so only this row's choice is written.
        if (сразу) foreach (var другая in Недавние) if (!ReferenceEquals(другая, строка)) другая.Снять();
        _список.Открывать(строка.Путь, сразу);
    }

    public void Принять(СессияБазы сессия, string имя)
    {
        // Unlike РазложитьИтог, this leaves Беда and the failure fields as they are.
        Открыта = сессия;
        _список.Запомнить(сессия.Путь, имя, подвинуть: false);
    }

    /// <summary>Повреждённая база — в новый файл рядом (ВрачБазы.ВытащитьЧтоМожно): новая встаёт в список выбранной,
    /// что вытащено — в Весть. Прежний файл не трогается.</summary>
    public async System.Threading.Tasks.Task<ОтчётСпасения?> Спасти()
    {
        if (!БедаПовреждение || ПутьБеды is not { } путь) return null;
        var основа = Path.Combine(Path.GetDirectoryName(путь)!, Path.GetFileNameWithoutExtension(путь) + " — спасённое");
        var новый = основа + ".дф";
        for (int н = 2; File.Exists(новый); н++) новый = $"{основа} {н}.дф";
        var отчёт = await System.Threading.Tasks.Task.Run(() => ВрачБазы.ВытащитьЧтоМожно(путь, новый));
        Беда = null; Совет = null; ПутьБеды = null; ИсходБеды = null;
        OnPropertyChanged(nameof(БедаПовреждение));
        _список.Запомнить(новый, Path.GetFileNameWithoutExtension(новый), подвинуть: false);
        Перечитать(новый, подбирать: false);
        var пострадали = отчёт.Таблицы.Where(т => т.Пострадала is not null).Select(т => т.Таблица).ToList();
        Весть = $"Что читалось в «{Path.GetFileName(путь)}», перенесено в новую базу «{Path.GetFileName(новый)}» — она выбрана в списке. "
            + $"Записей: {отчёт.Таблицы.FirstOrDefault(т => т.Таблица == "Операции").Строк}, строк всего: {отчёт.Таблицы.Sum(т => т.Строк)}"
            + (пострадали.Count > 0 ? "; не целиком: " + string.Join(", ", пострадали) : string.Empty)
            + (отчёт.Проверка.Count == 0 ? ". Новая база цела." : ". Проверка новой базы: " + string.Join("; ", отчёт.Проверка.Take(3)));
        return отчёт;
    }
}
