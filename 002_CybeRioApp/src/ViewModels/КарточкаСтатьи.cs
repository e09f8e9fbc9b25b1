using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Отмена = CybeRio.Data.Отмена.ЖурналОтмены;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Карточка статьи: новая или изменение. Статья — ещё и шаблон записи: можно заранее задать
/// её обычную сумму, меру и единицу, тогда выбор статьи подставит их сам.
/// </summary>
public sealed class КарточкаСтатьи : ObservableObject, IПолеСуммы
{
    private readonly КонтекстБазы _база;
    private readonly СлужбаСтатей _служба;
    private Статья? _правим;                 // null — новая
    private readonly ТипСтатьи _былТип;
    private readonly Guid? _былРодитель;

    /// <summary>Карточка новой статьи (правим — null) или выбранной.</summary>
    private КарточкаСтатьи(КонтекстБазы база, Статья? правим, ТипСтатьи тип, Guid? родительДляНовой)
    {
        _база = база;
        _служба = new СлужбаСтатей(база);
        _правим = правим;
        // Must be set before СобратьРодителей below, because the folder list is filtered by Тип.
        _тип = тип;

        // The first item has a null id and stands for "no measure". The constructor falls back to
        // Меры[0].
        Меры = new ObservableCollection<ПунктСправочника> { new(null, "не указана") };
        foreach (var м in СлужбаСправочников.Упорядочить(база.ЕдиницыИзмерения.AsNoTracking()
            .Where(е => !е.Архивная).ToList()))
            Меры.Add(new(м.Ид, $"{м.Название} · {м.Обозначение}"));
        var еды = база.Единицы.AsNoTracking().Where(е => !е.Архивная).OrderBy(е => е.Код).ToList();
        Единицы = new ObservableCollection<ПунктСправочника>(
            еды.Select(е => new ПунктСправочника(е.Ид, $"{е.Название} · {е.Код}")));
        // With a single unit there is nothing to choose, and Символ stays empty.
        ПоказатьЕдиницу = еды.Count > 1;
        // The unit marked Базовая, otherwise the first by code. With no units at all this is
        // Guid.Empty, which matches nothing, so Единица stays null.
        var базовая = (еды.FirstOrDefault(е => е.Базовая) ?? еды.FirstOrDefault())?.Ид ?? Guid.Empty;

        СобратьРодителей(база, правим?.Путь);
        if (правим is null)
        {
            // A requested folder that is absent from the list (another type, archived or unknown)
            // falls back to the top level.
            _родитель = Родители.FirstOrDefault(р => р.Ид == родительДляНовой)
                        ?? Родители[0];
            _мера = Меры[0];
            _цвет = null;
            _значок = ViewModels.Значки.Статьи[0].Код;
            _единица = Единицы.FirstOrDefault(е => е.Ид == базовая);
            Заголовок = "Новая статья";
        }
        else
        {
            _название = правим.Название;
            _родитель = Родители.FirstOrDefault(р => р.Ид == правим.РодительИд) ?? Родители[0];
            _мера = Меры.FirstOrDefault(м => м.Ид == правим.ЕдиницаИзмеренияПоУмолчаниюИд) ?? Меры[0];
            _цвет = правим.Цвет;
            _значок = правим.Значок;
            _единица = Единицы.FirstOrDefault(е => е.Ид == правим.ЕдиницаПоУмолчаниюИд)
                       ?? Единицы.FirstOrDefault(е => е.Ид == базовая);
            // Only a positive sum is shown. A stored 0 opens as an empty field, and saving then
            // stores null.
            _сколько = правим.СуммаПоУмолчанию is > 0 and var с
                ? Деньги.Показать(с, Знаков)
                : string.Empty;
            Заголовок = "Статья";
            _былТип = правим.Тип;
            _былРодитель = правим.РодительИд;
            // Both flags are computed once when the card opens and are not refreshed while it
            // stays open.
            ЕстьЗаписи = база.Разбиения.AsNoTracking().Any(р => р.СтатьяИд == правим.Ид);
            ЕстьПотомки = база.Статьи.AsNoTracking().Any(с => с.РодительИд == правим.Ид);
        }
    }

    /// <summary>Новая статья выбранного вида в указанной папке.</summary>
    public static КарточкаСтатьи Новая(КонтекстБазы база, ТипСтатьи тип, Guid? родитель)
        => new(база, null, тип, родитель);

    /// <summary>Правка выбранной.</summary>
    public static КарточкаСтатьи Правка(КонтекстБазы база, Guid ид)
    {
        var статья = база.Статьи.FirstOrDefault(с => с.Ид == ид)
                     ?? throw new InvalidOperationException("Статья не найдена.");
        return new КарточкаСтатьи(база, статья, статья.Тип, статья.РодительИд);
    }

    public string Заголовок { get; }
    public bool ЭтоПравка => _правим is not null;

    /// <summary>Есть записи в статье: тогда вид менять нельзя.</summary>
    public bool ЕстьЗаписи { get; }
    public bool ЕстьПотомки { get; }

    /// <summary>В какую папку положить.</summary>
    public ObservableCollection<ПунктСправочника> Родители { get; } = new();

    /// <summary>Меры из справочника: литр, кубометр; первая — «не указана».</summary>
    public ObservableCollection<ПунктСправочника> Меры { get; }

    /// <summary>Единицы учёта: рубли, баллы. Выбор показывается, только когда их несколько.</summary>
    public ObservableCollection<ПунктСправочника> Единицы { get; }
    public bool ПоказатьЕдиницу { get; }

    /// <summary>
    /// Единица по умолчанию: от неё зависят символ и число знаков суммы.
    /// </summary>
    public ПунктСправочника? Единица
    {
        get => _единица;
        set
        {
            if (!SetProperty(ref _единица, value)) return;
            OnPropertyChanged(nameof(Символ));
            OnPropertyChanged(nameof(Знаков));
        }
    }
    private ПунктСправочника? _единица;

    /// <summary>Палитра цветов меток.</summary>
    public IReadOnlyList<ЦветМетки> Палитра => ЦветМетки.Палитра;

    public string Название
    {
        get => _название;
        set => SetProperty(ref _название, value);
    }
    private string _название = string.Empty;

    /// <summary>Вид статьи: расход или доход. Смена пересобирает список папок.</summary>
    public ТипСтатьи Тип
    {
        get => _тип;
        set
        {
            if (!SetProperty(ref _тип, value)) return;
            OnPropertyChanged(nameof(ЭтоРасход));
            OnPropertyChanged(nameof(ЭтоДоход));
            ПересобратьРодителей();
        }
    }
    private ТипСтатьи _тип;

    public bool ЭтоРасход
    {
        get => Тип == ТипСтатьи.Расход;
        set { if (value) Тип = ТипСтатьи.Расход; }
    }

    public bool ЭтоДоход
    {
        get => Тип == ТипСтатьи.Доход;
        set { if (value) Тип = ТипСтатьи.Доход; }
    }

    /// <summary>Вид не меняют, если статья в деле.</summary>
    public bool МожноМенятьТип => !ЭтоПравка || (!ЕстьЗаписи && !ЕстьПотомки);

    public ПунктСправочника? Родитель
    {
        get => _родитель;
        set { if (SetProperty(ref _родитель, value)) OnPropertyChanged("НеВКорне"); }
    }
    private ПунктСправочника? _родитель;

    public void ВКорень() => Родитель = Родители[0];

    /// <summary>
    /// Мера по умолчанию из справочника мер.
    /// </summary>
    public ПунктСправочника? Мера
    {
        get => _мера;
        set => SetProperty(ref _мера, value);
    }
    private ПунктСправочника? _мера;

    /// <summary>
    /// Цвет метки; null — без цвета.
    /// </summary>
    public string? Цвет
    {
        get => _цвет;
        set
        {
            if (!SetProperty(ref _цвет, value)) return;
            OnPropertyChanged(nameof(ВыбранныйЦвет));
            OnPropertyChanged(nameof(ЕстьЦвет));
            OnPropertyChanged(nameof(КистьЗначка));
            OnPropertyChanged(nameof(ФонЗначка));
        }
    }
    private string? _цвет;

    public ЦветМетки? ВыбранныйЦвет
    {
        // Case-insensitive match. A stored code missing from the palette gives null while Цвет
        // keeps it.
        get => ЦветМетки.Палитра.FirstOrDefault(
            ц => string.Equals(ц.Код, _цвет, StringComparison.OrdinalIgnoreCase));
        set
        {
            // A null coming from the view does not clear the colour. Re-raising makes the view
            // read the selection again; СнятьЦвет clears it.
            if (value is not null) Цвет = value.Код;
            else OnPropertyChanged();
        }
    }

    public bool ЕстьЦвет => !string.IsNullOrWhiteSpace(_цвет);

    public void СнятьЦвет() => Цвет = null;

    /// <summary>Значки статей на выбор.</summary>
    public IReadOnlyList<Значок> Значки { get; } = ViewModels.Значки.Статьи;

    public Значок? ВыбранныйЗначок
    {
        get => Значки.Найти(_значок);
        set
        {
            if (!SetProperty(ref _значок, value?.Код)) return;
            OnPropertyChanged(nameof(ЕстьЗначок));
        }
    }

    private string? _значок;

    public bool ЕстьЗначок => ВыбранныйЗначок is not null;
    public IBrush КистьЗначка => Кисти.Разобрать(Цвет);
    public IBrush? ФонЗначка => Кисти.Приглушить(Цвет);
    public void СнятьЗначок() => ВыбранныйЗначок = null;

    /// <summary>Обычная сумма статьи: подставится в запись при выборе статьи. Можно набрать
    /// выражение.</summary>
    public string Сколько
    {
        get => _сколько;
        set { if (SetProperty(ref _сколько, value)) OnPropertyChanged(nameof(ЕстьЧтоСчитать)); }
    }
    private string _сколько = string.Empty;

    /// <summary>
    /// В поле выражение, которое можно посчитать.
    /// </summary>
    public bool ЕстьЧтоСчитать => Калькулятор.ЭтоВыражение(Сколько);

    /// <summary>Символ выбранной единицы, если единиц несколько; иначе пусто.</summary>
    public string Символ
        => ПоказатьЕдиницу && ВыбраннаяЕдиница is { } е ? е.Символ is { Length: > 0 } s ? s : е.Код : string.Empty;

    /// <summary>
    /// Two decimal places when no unit is chosen.
    /// </summary>
    public int Знаков => ВыбраннаяЕдиница?.ЗнаковПослеЗапятой ?? 2;

    /// <summary>
    /// Queried from the database on every read, so each read of Символ and Знаков costs a query.
    /// </summary>
    private ЕдиницаУчёта? ВыбраннаяЕдиница
        => Единица?.Ид is { } ид
            ? _база.Единицы.AsNoTracking().FirstOrDefault(е => е.Ид == ид)
            : null;

    /// <summary>Подпись к полю суммы.</summary>
    public string ПодписьПоля => "Обычная сумма — подставится при выборе статьи";

    /// <summary>
    /// Карточка фокус в поле суммы не просит.
    /// </summary>
    public bool ФокусСюда => false;

    public bool РазобратьСумму(out long сумма)
        => Калькулятор.ЭтоВыражение(Сколько)
            ? Калькулятор.Вычислить(Сколько, Знаков, out сумма)
            : Деньги.Разобрать(Сколько, Знаков, out сумма);

    /// <summary>Выражение в поле — в посчитанную сумму.</summary>
    public bool ПосчитатьВПоле()
    {
        // On failure the field is left exactly as typed.
        if (!Калькулятор.ЭтоВыражение(Сколько) || !Калькулятор.Вычислить(Сколько, Знаков, out var с))
            return false;
        Сколько = Деньги.Показать(с, Знаков, true);
        return true;
    }

    public string? Беда
    {
        get => _беда;
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }
    private string? _беда;
    public bool ЕстьБеда => !string.IsNullOrEmpty(_беда);

    public Guid? Записана { get; private set; }

    /// <summary>
    /// Сохраняет новую статью или правку выбранной в транзакции (<see cref="СохранитьСделкой"/>)
    /// и записывает действие в журнал отмены.
    /// </summary>
    public bool Сохранить()
    {
        var сделано = false;
        // Reset on every attempt, so a failure from an earlier try cannot trigger the cleanup in
        // finally when this attempt fails before the transaction starts.
        _сделкаНачата = false;
        // The undo scope is open for the whole save, but an item is recorded only after a
        // successful save.
        using var отмена = Отмена.Начать(_правим is null ? "новая статья" : "изменение статьи");
        try
        {
            сделано = СохранитьСделкой();
            if (сделано && Записана is { } статья)
                отмена.Предмет<Статья>(статья, Название.Trim());
            return сделано;
        }
        finally
        {
            // неудача после начала транзакции: сбросить отслеживание и перечитать статью
            if (!сделано && _сделкаНачата)
            {
                // The transaction was disposed without Commit, so the database is rolled back, but
                // tracked entities still hold the unsaved values. Clearing the tracker and
                // re-reading the article makes the next attempt compare against what is really
                // stored. _былТип and _былРодитель still hold the values from when the card was
                // opened.
                _база.ChangeTracker.Clear();
                if (_правим is { } было)
                    _правим = _база.Статьи.First(с => с.Ид == было.Ид);
            }
        }
    }

    /// <summary>
    /// <c>true</c> — транзакция начата: при неудаче надо сбросить отслеживание изменений.
    /// </summary>
    private bool _сделкаНачата;

    /// <summary>
    /// Проверяет сумму и сохраняет в транзакции; сменённый значок папки раздаётся потомкам
    /// в той же транзакции.
    /// </summary>
    private bool СохранитьСделкой()
    {
        Беда = null;

        long? умолчание = null;
        // A blank field means no default sum (null), not zero.
        if (Сколько.Trim().Length > 0)
        {
            if (!РазобратьСумму(out var сумма))
            {
                Беда = Калькулятор.ЭтоВыражение(Сколько)
                    ? "Выражение не считается. Проверьте скобки и знаки."
                    : "Сумма непонятна. Можно набрать выражение, например 340+128*2.";
                return false;
            }
            // Zero passes this check; only negative results are rejected.
            if (сумма < 0)
            {
                Беда = "Обычная сумма не может быть отрицательной: знак задаёт вид операции, а не статья.";
                return false;
            }
            умолчание = сумма;
        }

        // The sum is checked before the transaction opens, so an input error leaves no transaction
        // and nothing to roll back.
        using var сделка = _база.Database.BeginTransaction();
        _сделкаНачата = true;

        // Read before Применить, so the comparison below uses the icon the article had when the
        // card was loaded.
        var старый = _правим?.Значок;
        var итог = _правим is null
            ? _служба.Создать(Название, Тип, Родитель?.Ид, Цвет, _значок, умолчание, Мера?.Ид, Единица?.Ид)
            : Применить(умолчание);
        if (!итог.Удалось)
        {
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            return false;
        }
        // сменённый значок папки раздать потомкам
        if (_правим is not null && ЕстьПотомки && _значок != старый)
            РаздатьЗначок(_правим.Ид, старый, _значок);
        // Commit comes only after the icon has been handed down, so a failure in any step,
        // including РаздатьЗначок, rolls back the whole save.
        сделка.Commit();
        Записана = итог.Запись;
        return true;
    }

    /// <summary>
    /// Раздать значок всем потомкам папки. Новый значок ставится всем; при снятии значка
    /// (<c>null</c>) он снимается только у тех, у кого был значок папки.
    /// </summary>
    private void РаздатьЗначок(Guid папка, string? былУПапки, string? значок)
    {
        // Breadth-first walk down from the folder over all articles, tracked so that SaveChanges
        // writes the new icons. Walking continues under a child even when its own icon was left
        // alone. Example: the folder's icon "a" is removed; a child with "a" gets null, and a
        // child with "c" keeps "c".
        var все = _база.Статьи.ToList();
        var очередь = new Queue<Guid>([папка]);
        while (очередь.TryDequeue(out var родитель))
        {
            foreach (var прямая in все.Where(с => с.РодительИд == родитель))
            {
                if (значок is not null || прямая.Значок == былУПапки)
                    прямая.Значок = значок;
                очередь.Enqueue(прямая.Ид);
            }
        }
        _база.SaveChanges();
    }

    /// <summary>Применяет правку: вид, название, папку и оформление.</summary>
    private ИтогЗаписи Применить(long? умолчание)
    {
        var ид = _правим!.Ид;

        // Order is type, name, folder, then decoration. The first failure returns at once, and the
        // steps already done are undone by the uncommitted transaction.
        if (Тип != _былТип)
        {
            var смена = _служба.СменитьТип(ид, Тип);
            if (!смена.Удалось) return смена;
        }

        // The trimmed name is compared, so edits that only add spaces are not sent as a rename.
        if (Название.Trim() != _правим.Название)
        {
            var переименование = _служба.Переименовать(ид, Название);
            if (!переименование.Удалось) return переименование;
        }

        // Compared with the folder at opening, not with the re-read article.
        if (Родитель?.Ид != _былРодитель)
        {
            var перенос = _служба.Перенести(ид, Родитель?.Ид);
            if (!перенос.Удалось) return перенос;
        }

        return _служба.Оформить(ид, Цвет, _значок, умолчание, Мера?.Ид, Единица?.Ид);
    }

    /// <summary>
    /// Родители на выбор: только того же вида — расход не ляжет внутрь дохода и наоборот.
    /// Себя и свои ветви не показывают: перенос замкнулся бы в круг.
    /// </summary>
    private void СобратьРодителей(КонтекстБазы база, string? свойПуть)
    {
        var все = база.Статьи.AsNoTracking().ToList();
        var поИд = все.ToDictionary(с => с.Ид);

        Родители.Clear();
        Родители.Add(new ПунктСправочника(null, "Верхний уровень"));
        // Only non-archived articles of the current type, sorted by full name in the current
        // culture.
        foreach (var с in все
            .Where(с => с.Тип == Тип && !с.Архивная)
            .OrderBy(с => ПолноеИмя(с, поИд), StringComparer.CurrentCulture))
        {
            // The article itself and everything under its path are left out. A new article has no
            // path, so nothing is excluded.
            if (свойПуть is not null && Путь.ВходитВ(с.Путь, свойПуть)) continue;
            Родители.Add(new ПунктСправочника(с.Ид, ПолноеИмя(с, поИд)));
        }
    }

    /// <remarks>
    /// Имя собирается через все уровни, включая архивные папки.
    /// </remarks>
    private static string ПолноеИмя(Статья статья, Dictionary<Guid, Статья> поИд)
    {
        var части = new List<string> { статья.Название };
        var родитель = статья.РодительИд;
        // Stops at the top or at a parent missing from the dictionary. Example: "Дом · Свет".
        while (родитель is { } ид && поИд.TryGetValue(ид, out var ур))
        {
            части.Insert(0, ур.Название);
            родитель = ур.РодительИд;
        }
        return string.Join(" · ", части);
    }

    /// <summary>Перебрать родителей заново — после смены вида.</summary>
    private void ПересобратьРодителей()
    {
        var былВыбран = Родитель?.Ид;
        СобратьРодителей(_база, _правим?.Путь);
        // Keeps the chosen folder if it is still offered after the type change, otherwise falls
        // back to the top level.
        Родитель = Родители.FirstOrDefault(р => р.Ид == былВыбран) ?? Родители[0];
    }
}
