using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;
using CybeRio.Data.Импорт;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Как DbContext.Статьи.AsNoTracking().ToList() — для строк, которые тут же выбрасываются (во ВМ только читают значения).
/// </summary>
internal static class РасширенияСтатей
{
    /// <summary>
    /// Rows are not tracked, so the context does not hold them after the list is built.
    /// </summary>
    public static List<CybeRio.Core.Сущности.Статья> AsNoTrackingList(this Microsoft.EntityFrameworkCore.DbSet<CybeRio.Core.Сущности.Статья> статьи)
        => статьи.AsNoTracking().ToList();
}

/// <summary>
/// Мастер «Перенести базу старой версии»: выбор папки старой базы, пароля, имени и папки новой,
/// проверка места, перенос с прогрессом и итоговый отчёт. Когда отчёт показан, наружу отдаётся
/// готовая сессия на новую базу — её и открываем вместо базы, которая была на экране.
/// </summary>
public sealed class МастерИмпорта : ObservableObject
{
    private string _папка = string.Empty;
    private string _найдено = string.Empty;
    private string _пароль = string.Empty;
    private bool _безПароля;
    private string _имя = "Из старой версии";
    private string _папкаНовой;
    private string? _беда;
    private string _ход = string.Empty;
    private string _отчёт = string.Empty;
    private bool _готово;
    private bool _идёт;
    private СтараяБаза? _старая;
    /// <summary>
    /// Сколько ждать, пока допечатают путь к папке, прежде чем проверять — иначе проверка шла бы на каждой букве.
    /// </summary>
    public static readonly TimeSpan ПаузаНабора = TimeSpan.FromMilliseconds(500);

    private Timer? _пауза;
    private int _номерПроверки;
    private bool _проверкаОтложена;

    public МастерИмпорта()
    {
        _папкаНовой = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "Домашние финансы");
        // Распаковка .hom живёт до конца жизни процесса (см. СтараяБаза.Распаковать), а сюда ВМ попадает
        // рано — вычищаем всё, что наделали прежние запуски и уже не нужно.
        СтараяБаза.УбратьСтарыеРаспаковки();
    }

    /// <summary>
    /// Проверка уходит на короткую паузу: база старой версии проверяется вскрытием, и делать это на каждой
    /// вводимой букве было бы и долго, и шумело в Найдено строками «такой папки нет».
    /// </summary>
    public string Папка
    {
        get => _папка;
        set
        {
            if (SetProperty(ref _папка, value))
            {
                ОтложитьПроверку();
            }
        }
    }

    private void ОтложитьПроверку()
    {
        _проверкаОтложена = true;
        // Each call takes a new number; a timer callback whose number is no longer current belongs
        // to an earlier keystroke and does nothing.
        var номер = ++_номерПроверки;
        var окно = SynchronizationContext.Current;
        // Without a synchronization context (for example in tests) there is no window thread to
        // return to, so the check runs at once instead of after the pause.
        if (окно is null)
        {
            ПроверитьЕслиОтложено();
            return;
        }
        // Таймер срабатывает в пуле, а саму проверку возвращаем в окно: всё, на что смотрит разметка,
        // меняется из одного потока. Устаревший номер — значит, после этого ввели ещё что-то.
        _пауза?.Dispose();
        // One-shot timer: the period is infinite, so it fires once after ПаузаНабора. The callback
        // only posts to the window thread, so _номерПроверки and the bound properties are read and
        // changed on that thread.
        _пауза = new Timer(_ => окно.Post(_ =>
        {
            if (номер == _номерПроверки)
            {
                ПроверитьЕслиОтложено();
            }
        }, null), null, ПаузаНабора, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Выполняет проверку, отложенную паузой набора, не дожидаясь таймера — например, когда «Перенести»
    /// нажали сразу после выбора папки.
    /// </summary>
    public void ПроверитьЕслиОтложено()
    {
        if (!_проверкаОтложена)
        {
            return;
        }

        // The flag is cleared before checking, so a timer that fires later finds nothing pending
        // and does not check a second time.
        _проверкаОтложена = false;
        _пауза?.Dispose();
        _пауза = null;
        Проверить();
    }

    public string Найдено
    {
        get => _найдено;
        private set
        {
            SetProperty(ref _найдено, value);
            OnPropertyChanged(nameof(ЕстьНайденное));
        }
    }

    public bool ЕстьНайденное => _найдено.Length > 0;
    public bool БазаНайдена => _старая is not null;
    public bool ЕстьПароль => _старая?.ЕстьПароль == true;

    public string Пароль { get => _пароль; set => SetProperty(ref _пароль, value); }
    public bool БезПароля { get => _безПароля; set => SetProperty(ref _безПароля, value); }

    public string Имя
    {
        get => _имя;
        set
        {
            if (!SetProperty(ref _имя, value))
            {
                return;
            }

            OnPropertyChanged(nameof(Путь));
            OnPropertyChanged(nameof(ИмяЗанято));
            OnPropertyChanged(nameof(ПодписьДействия));
            // A free name cannot be added to, so the add-to-existing choice is dropped when the
            // name is no longer taken.
            if (!ИмяЗанято)
            {
                ОбновитьСуществующую = false;
            }
            OnPropertyChanged(nameof(ПредложитьДозагрузку));
            ЗабытьУстаревшийОтказ();
        }
    }

    public string ПапкаНовой
    {
        get => _папкаНовой;
        set
        {
            if (!SetProperty(ref _папкаНовой, value))
            {
                return;
            }

            OnPropertyChanged(nameof(Путь));
            OnPropertyChanged(nameof(ИмяЗанято));
            OnPropertyChanged(nameof(ПредложитьДозагрузку));
            ЗабытьУстаревшийОтказ();
        }
    }

    /// <summary>Файл новой базы: папка и очищенное название.</summary>
    public string Путь => Path.Combine(ПапкаНовой, ЧистоеИмя(Имя) + ".дф");

    /// <summary>
    /// Дописать перенос в уже существующую базу с этим названием вместо того, чтобы заводить новую.
    /// </summary>
    private bool _обновитьСуществующую;
    public bool ОбновитьСуществующую
    {
        get => _обновитьСуществующую;
        set
        {
            if (SetProperty(ref _обновитьСуществующую, value))
            {
                OnPropertyChanged(nameof(ПодписьДействия));
                OnPropertyChanged(nameof(ПредложитьДозагрузку));
            }
        }
    }

    /// <summary>
    /// Looks at the disk on every read, so a file created or removed outside the wizard shows up
    /// the next time the binding asks.
    /// </summary>
    public bool ИмяЗанято => File.Exists(Путь);
    public bool ПредложитьДозагрузку => ИмяЗанято && !ОбновитьСуществующую;
    private bool _предложитьСлияние;
    /// <summary>Перенос отказался из-за чужих данных в базе — можно предложить слить их.</summary>
    public bool ПредложитьСлияние { get => _предложитьСлияние; private set => SetProperty(ref _предложитьСлияние, value); }
    /// <summary>Нажали «слить пользователей»: следующий перенос сливает чужое, а не отказывается.</summary>
    public bool СливатьЧужое { get; private set; }

    private bool _комментарийВМесто;
    /// <summary>
    /// В старой базе «Комментарием» часто шло место — магазин. Флажок переносит комментарий в место;
    /// мастер ставит его сам, когда распознал такое.
    /// </summary>
    public bool КомментарийВМесто { get => _комментарийВМесто; set => SetProperty(ref _комментарийВМесто, value); }
    private string _подсказкаКомментария = string.Empty;
    public string ПодсказкаКомментария { get => _подсказкаКомментария; private set { SetProperty(ref _подсказкаКомментария, value); OnPropertyChanged(nameof(ЕстьКомментарии)); } }
    public bool ЕстьКомментарии => _подсказкаКомментария.Length > 0;

    /// <summary>
    /// Похоже ли «Комментарий» старой базы на список мест: заполнен хотя бы у двадцати записей, а разных
    /// значений не больше пятисот и не больше пятой части заполненных.
    /// </summary>
    internal static (bool Распознано, int Разных, int НепустойКомментарий) ПохожеНаМеста(СтараяБаза старая)
    {
        // Records with a paired id are skipped, so each paired record is counted once, not twice.
        var значения = старая.Операции.Where(о => !о.ПарнаяИд.HasValue && !string.IsNullOrWhiteSpace(о.Заметка))
            .Select(о => о.Заметка!.Trim()).ToList();
        var разных = значения.Distinct(StringComparer.CurrentCultureIgnoreCase).Count();
        // All three conditions must hold. Example: 100 filled notes with 15 distinct values pass
        // (15*5=75<=100); 19 notes never pass, whatever the spread.
        return (значения.Count >= 20 && разных <= 500 && разных * 5 <= значения.Count, разных, значения.Count);
    }

    public string? Беда
    {
        get => _беда;
        private set
        {
            SetProperty(ref _беда, value);
            OnPropertyChanged(nameof(ЕстьБеда));
        }
    }

    public void СлитьУчёты()
    {
        СливатьЧужое = true;
        ПредложитьСлияние = false;
        Беда = null;
    }

    public void ДобавитьВСуществующую()
    {
        ОбновитьСуществующую = true;
        Беда = null;
    }

    /// <summary>Смена названия или папки снимает отказ «уже есть» и прежнее согласие на слияние.</summary>
    private void ЗабытьУстаревшийОтказ()
    {
        // Only the "already exists" refusal depends on the name and folder; other errors stay on
        // screen.
        if (Беда is not null && Беда.Contains("уже есть"))
        {
            Беда = null;
        }

        СливатьЧужое = false;
        ПредложитьСлияние = false;
    }

    public string ПодписьДействия => ОбновитьСуществующую ? "Добавить новые записи в базу «" + ЧистоеИмя(Имя) + "»" : "Создать базу «" + ЧистоеИмя(Имя) + "»";

    public string Ход { get => _ход; private set => SetProperty(ref _ход, value); }
    public string Отчёт { get => _отчёт; private set => SetProperty(ref _отчёт, value); }
    public bool ЕстьБеда => !string.IsNullOrEmpty(Беда);

    public bool Готово { get => _готово; private set { SetProperty(ref _готово, value); OnPropertyChanged(nameof(НеГотово)); OnPropertyChanged(nameof(ПоказатьФорму)); } }
    public bool НеГотово => !_готово;
    public bool Идёт { get => _идёт; private set { SetProperty(ref _идёт, value); OnPropertyChanged(nameof(НеИдёт)); OnPropertyChanged(nameof(ПоказатьФорму)); } }
    public bool НеИдёт => !_идёт;
    public bool ПоказатьФорму => !_готово && !_идёт;

    /// <summary>Новая база после успешного переноса; окно открывает её сессию и закрывает мастер.</summary>
    public СессияБазы? Создана { get; private set; }

    private void Проверить()
    {
        // State is reset first, so a failed or empty check never leaves the previous base, its
        // password flag or an old message visible.
        _старая = null;
        Беда = null;
        Найдено = string.Empty;
        OnPropertyChanged(nameof(ЕстьПароль));
        OnPropertyChanged(nameof(БазаНайдена));
        if (string.IsNullOrWhiteSpace(_папка))
        {
            return;
        }

        string? корень;
        try
        {
            корень = СтараяБаза.ГдеВнутри(_папка.Trim());
        }
        catch (Exception ex)
        {
            Найдено = "Не удалось распаковать копию: " + ex.Message;
            return;
        }

        if (корень is null)
        {
            var выбранное = _папка.Trim();
            Найдено = Directory.Exists(выбранное)
                ? "В этой папке нет таблиц старой базы (NOpM.DB). Нужна папка старой программы или её папка DATA — либо файл копии .hom."
                : File.Exists(выбранное)
                    ? "Это не копия старой программы: внутри нет таблиц базы."
                    : "Такой папки или файла нет.";
            return;
        }

        try
        {
            _старая = СтараяБаза.Прочитать(корень);
        }
        catch (Exception ex)
        {
            Найдено = "Папка похожа на старую базу, но прочитать её не удалось: " + ex.Message;
            // Для копии .hom, таблицу которой не пустили прочитать, добавляем, что об этой таблице известно в самой копии.
            if (ex is IOException && ex.InnerException is UnauthorizedAccessException && File.Exists(_папка.Trim()))
            {
                var таблица = System.Text.RegularExpressions.Regex.Match(ex.Message, @"Таблица (\w+)\.DB");
                if (таблица.Success)
                {
                    Найдено += " В копии: " + СтараяБаза.ОписатьВКопии(_папка.Trim(), таблица.Groups[1].Value + ".DB") + ".";
                }
            }
            return;
        }
        finally
        {
            // Runs on success and on failure, so the extracted copy is removed as soon as the
            // tables are read; the data stays in _старая.
            СтараяБаза.УбратьРаспаковку(корень);
        }

        var база = _старая;
        var сСемьёй = база.Семья?.Название is { Length: > 0 } название ? " · семья «" + название + "»" : string.Empty;
        Найдено = $"Найдена старая база{сСемьёй}: счетов {база.Счета.Count(x => !x.Папка)}, статей {база.Статьи.Count(x => !x.Папка)}, записей {база.Операции.Count}, единиц учёта {база.Единицы.Count}, клиентов {база.Клиенты.Count(x => !x.Папка)}, проектов и долгов {база.ДолгиИПроекты.Count(x => !x.Папка)}."
                  + (база.ЕстьПароль ? " На входе стоял пароль." : string.Empty)
                  + (база.Предупреждения.Count > 0 ? " Есть предупреждения по таблицам — они войдут в отчёт." : string.Empty);
        // The family name replaces only the default name, never one the user typed; a name that
        // has nothing left after cleaning keeps the default.
        if (база.Семья?.Название is { Length: > 0 } названиеСемьи && _имя == "Из старой версии")
        {
            Имя = ЧистоеИмя(названиеСемьи).Length > 0 ? названиеСемьи : _имя;
        }

        var (похоже, разных, непустой) = ПохожеНаМеста(база);
        КомментарийВМесто = похоже;
        ПодсказкаКомментария = непустой == 0 ? string.Empty
            : похоже ? $"В старой базе «Комментарий» заполнен у {непустой} записей, а разных значений всего {разных} — похоже, туда писали магазин или место."
                     : $"В старой базе «Комментарий» заполнен у {непустой} записей, разных значений {разных} — похоже на заметки, а не на список мест.";
        OnPropertyChanged(nameof(ЕстьПароль));
        OnPropertyChanged(nameof(БазаНайдена));
    }

    /// <summary>Папку удалось создать, а базы с таким названием в ней нет (или её дополняют). Иначе объяснение — в Беда.</summary>
    public bool МестоСвободно()
    {
        try
        {
            Directory.CreateDirectory(ПапкаНовой);
        }
        catch (Exception ex)
        {
            Беда = "Не получилось создать папку: " + ex.Message + "\n\nЧаще всего так защищены «Документы»: Безопасность Windows → «Защита от программ-шантажистов» → «Контролируемый доступ к папкам» — разрешите там доступ этой программе. Или выберите другую папку — например, рядом с самой программой.";
            return false;
        }

        // A taken name is allowed only when the user chose to add to the existing base.
        if (!File.Exists(Путь) || ОбновитьСуществующую)
        {
            return true;
        }

        Беда = "База «" + Path.GetFileName(Путь) + "» здесь уже есть. Можно добавить в неё только те записи, которых в ней ещё нет, — или выбрать другое название и завести вторую.";
        OnPropertyChanged(nameof(ИмяЗанято));
        OnPropertyChanged(nameof(ПредложитьДозагрузку));
        return false;
    }

    /// <summary>Создаёт или открывает базу и переносит в неё старую. При неудаче объяснение — в Беда.</summary>
    public async Task<bool> ПеренестиAsync()
    {
        // A path typed just before pressing the button may still be waiting for the timer; this
        // runs its check now so _старая matches the current text.
        ПроверитьЕслиОтложено();
        Беда = null;
        var база = _старая;
        if (база is null)
        {
            Беда = "Сначала укажите папку старой базы.";
            return false;
        }

        if (база.ЕстьПароль && !БезПароля && !база.ПарольВерен(Пароль))
        {
            Беда = Пароль.Length == 0
                ? "В старой базе стоял пароль — введите его. Если пароль забыт, отметьте «Переносить без пароля»."
                : "Пароль не подходит. Если он забыт — отметьте «Переносить без пароля».";
            return false;
        }

        var имя = ЧистоеИмя(Имя);
        if (имя.Length == 0)
        {
            Беда = "У новой базы должно быть название — по нему называется её файл.";
            return false;
        }

        if (!МестоСвободно())
        {
            return false;
        }

        var проба = МастерНовойБазы.ПробаЗаписи(ПапкаНовой);
        if (проба is not null)
        {
            Беда = проба;
            return false;
        }

        // Adding to an existing base also needs the file to still be there; if it has gone, a new
        // base is created instead.
        var дозагрузка = ОбновитьСуществующую && File.Exists(Путь);
        Идёт = true;
        Ход = дозагрузка ? "Открывается база…" : "Создаётся новая база…";
        try
        {
            var путь = Путь;
            var результат = await Task.Run(() => new ОткрывательБазы().Открыть(путь, new ПараметрыОткрытия { СоздатьЕслиНет = !дозагрузка, ИмяБазы = имя }));
            if (результат.Сессия is null)
            {
                Беда = результат.Сообщение ?? "Создать базу не получилось.";
                return false;
            }

            var сессия = результат.Сессия;
            ОтчётИмпорта отчёт;
            try
            {
                // Progress comes from a pool thread and is posted to the UI thread, because Ход is
                // bound to the view.
                отчёт = await Task.Run(() => ИмпортСтаройБазы.Перенести(база, сессия, ш => Dispatcher.UIThread.Post(() => Ход = ш), дозагрузка, СливатьЧужое, КомментарийВМесто));
            }
            catch (ЧужойФайлПереноса чужой)
            {
                // The session is disposed before returning, so the file is not left open;
                // ПредложитьСлияние lets the next attempt merge instead of refusing.
                сессия.Dispose();
                Беда = чужой.Message;
                ПредложитьСлияние = true;
                return false;
            }
            catch (Exception ex)
            {
                сессия.Dispose();
                Беда = "Перенос прервался: " + ex.Message;
                // Only a base created by this attempt is removed; when adding to an existing base,
                // the user's file is never deleted.
                if (!дозагрузка && !УбратьНеудавшуюся(Путь))
                {
                    Беда += " Пустой файл базы остался: " + Путь + ". Удалите его или назовите базу иначе, иначе следующая попытка упрётся в «база с таким названием уже есть».";
                }
                return false;
            }

            // Default settings go only into a freshly created base, so settings in an existing one
            // are not overwritten.
            if (!дозагрузка)
            {
                using var контекст = сессия.СоздатьКонтекст();
                global::CybeRio.Data.Настройки.ПереносНастроек.ПрименитьУмолчания(контекст);
            }

            Отчёт = отчёт.Текстом();
            // The open session is handed to the window, which from now on is responsible for
            // disposing it.
            Создана = сессия;
            Готово = true;
            return true;
        }
        finally
        {
            Идёт = false;
        }
    }

    /// <summary>
    /// Удаляет базу, созданную прервавшимся переносом, чтобы следующая попытка с тем же названием не упёрлась
    /// в «база с таким названием уже есть». Пулы SQLite сначала закрываются — иначе файл ещё занят.
    /// Не получилось удалить — false.
    /// </summary>
    private static bool УбратьНеудавшуюся(string путь)
    {
        // Pooled connections keep the file open, so deleting it would fail without this.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // Up to three tries 150 ms apart for a file that is still busy; a denied access stops at
        // once, because waiting will not change it.
        for (var попытка = 0; попытка < 3; попытка++)
        {
            try
            {
                if (File.Exists(путь))
                {
                    File.Delete(путь);
                }
                return true;
            }
            catch (IOException)
            {
                System.Threading.Thread.Sleep(150);
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        // After three busy failures, success means only that the file no longer exists.
        return !File.Exists(путь);
    }

    /// <summary>Название без символов, недопустимых в имени файла (название семьи бывает любым).</summary>
    private static string ЧистоеИмя(string имя)
    {
        var плохие = Path.GetInvalidFileNameChars();
        // Trimmed both before and after removal, so a name like " a/ " becomes "a"; a name made
        // only of invalid characters becomes empty, and the caller refuses it.
        return new string(имя.Trim().Where(с => Array.IndexOf(плохие, с) < 0).ToArray()).Trim();
    }
}
