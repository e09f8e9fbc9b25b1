using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Свой виджет на главной: описание цифры запрос собирает сам, без кода, — выбирается
/// из списка. Экран правки не знает про виды расчёта, он показывает то, что есть, и
/// складывает выбранное обратно в описание.
/// </summary>
public sealed class ВиджетМодель : ObservableObject
{
    private readonly КонтекстБазы _база;
    private readonly Guid _ид;
    private readonly int _знаков;
    private readonly string _символ;
    private int _период;
    private int _показ;
    private int _видА;
    private int _цвет;
    private int _вид;
    private ВыборСтатьи _статьяА;
    private ВыборСтатьи _статьяБ;
    private string? _беда;

    // Состояние набираемого в полях — прямо в модели, поля с начальными значениями
    // для нового виджета; при правке конструктор заполняет их из описания.
    private string _название = string.Empty;
    private int _видБ = 1;
    private string _доля = "10";
    private bool _сравнение = true;
    private bool _искра = true;
    private string _предпросмотр = string.Empty;

    /// <summary>Периоды — в том порядке, что у <see cref="ПериодВиджета"/>, индекс = значение.</summary>
    public string[] Периоды { get; } =
        ["Этот месяц", "Прошлый месяц", "Этот год", "Последние 12 месяцев"];

    /// <summary>Показы — и строкой под каждый: переключатель без подписей никто не поймёт на слух.</summary>
    public string[] Показы { get; } =
        ["Просто сумма", "Процент от второго числа", "Сколько осталось до доли от второго числа"];

    public string[] Виды { get; } = ["Расходы", "Доходы"];

    /// <summary>Как показывать: числом, графиком за год или кольцом доли.</summary>
    public string[] ВидыПоказа { get; } = ["Число", "График за год", "Кольцо доли"];

    /// <summary>Отметки цвета по плитке, в том порядке, в каком лежат точки на нижней строке.</summary>
    public string[] Цвета { get; } =
        СвояПлитка.Отметки.Select(о => о.Имя).ToArray();

    /// <param name="существующий">Если задан — правим его, иначе новый.</param>
    public ВиджетМодель(КонтекстБазы база, ОписаниеВиджета? существующий = null)
    {
        _база = база;
        // The base unit is read without tracking. With no base unit, the preview uses 2 decimals
        // and no symbol. An empty symbol falls back to the unit code.
        var единица = база.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
        _знаков = единица?.ЗнаковПослеЗапятой ?? 2;
        _символ = единица?.Символ is { Length: > 0 } с ? с : единица?.Код ?? string.Empty;

        ЭтоПравка = существующий != null;
        // Editing keeps the existing Id. Only a new tile gets a fresh version-7 Guid.
        _ид = существующий?.Ид ?? Guid.CreateVersion7();

        if (существующий is not null)
        {
            _название = существующий.Название;
            _период = (int)существующий.Период;
            _показ = (int)существующий.Показ;
            // Kind index 1 is income and anything else is expense, the same mapping as
            // ВидПоИндексу and the order of Виды.
            _видА = существующий.А.Вид == ТипСтатьи.Доход ? 1 : 0;
            _видБ = существующий.Б.Вид == ТипСтатьи.Доход ? 1 : 0;
            _доля = существующий.Доля.ToString();
            _сравнение = существующий.Сравнение;
            _искра = существующий.Искра;
            // A colour that matches no mark makes FindIndex return -1, which is clamped to 0, the
            // default mark.
            _цвет = Math.Max(0, Array.FindIndex(
                СвояПлитка.Отметки, о => о.Имя == (существующий.Цвет ?? string.Empty)));
            _вид = (int)существующий.Вид;
        }

        // The pickers are built after the kinds are read, because each lists items of its own
        // kind. Пересчитать comes last because it reads every field, the pickers included.
        _статьяА = Выбор(ВидПоИндексу(_видА), существующий?.А.СтатьяИд);
        _статьяБ = Выбор(ВидПоИндексу(_видБ), существующий?.Б.СтатьяИд);
        Пересчитать();
    }

    public bool ЭтоПравка { get; }

    public string Название
    {
        get => _название;
        set { if (SetProperty(ref _название, value)) Пересчитать(); }
    }

    /// <summary>Выбор окна индексом — индексы заведены под возможности расчёта, имена только под экран.</summary>
    public int Период
    {
        get => _период;
        set { if (SetProperty(ref _период, value)) Пересчитать(); }
    }

    public int Показ
    {
        get => _показ;
        set
        {
            if (!SetProperty(ref _показ, value)) return;
            // ЕстьВторое, ЕстьДоля and КольцоНеПоДелу are derived from _показ, so bound controls need
            // their own notifications.
            OnPropertyChanged(nameof(ЕстьВторое));
            OnPropertyChanged(nameof(ЕстьДоля));
            OnPropertyChanged(nameof(КольцоНеПоДелу));
            Пересчитать();
        }
    }

    public bool ЕстьВторое => _показ != (int)ПоказВиджета.Сама;
    public bool ЕстьДоля => _показ == (int)ПоказВиджета.ДоДоли;

    public int ВидА
    {
        get => _видА;
        set
        {
            if (SetProperty(ref _видА, value))
            {
                // A changed kind gets a fresh picker with nothing selected, and the item picked
                // under the old kind is not carried over.
                СтатьяА = Выбор(ВидПоИндексу(value));
                Пересчитать();
            }
        }
    }

    public int ВидБ
    {
        get => _видБ;
        set
        {
            if (SetProperty(ref _видБ, value))
            {
                СтатьяБ = Выбор(ВидПоИндексу(value));
                Пересчитать();
            }
        }
    }

    public ВыборСтатьи СтатьяА
    {
        get => _статьяА;
        private set => SetProperty(ref _статьяА, value);
    }

    public ВыборСтатьи СтатьяБ
    {
        get => _статьяБ;
        private set => SetProperty(ref _статьяБ, value);
    }

    /// <summary>Число процентов строкой, как набрано: пустое или не число сохранить не даст,
    /// а предпросмотр просто ждёт, пока наберут.</summary>
    public string Доля
    {
        get => _доля;
        set { if (SetProperty(ref _доля, value)) Пересчитать(); }
    }

    public bool Сравнение
    {
        get => _сравнение;
        // There is no recount here because the preview draft always fixes Сравнение, Искра and
        // Цвет, so they cannot change the preview.
        set => SetProperty(ref _сравнение, value);
    }

    public bool Искра
    {
        get => _искра;
        set => SetProperty(ref _искра, value);
    }

    public int Вид
    {
        get => _вид;
        set
        {
            if (SetProperty(ref _вид, value))
            {
                OnPropertyChanged(nameof(КольцоНеПоДелу));
                Пересчитать();
            }
        }
    }

    /// <summary>Кольцо доли строится на второй строке — без неё оно пусто, о чём должно быть сказано.</summary>
    public bool КольцоНеПоДелу => Вид == (int)ВидПлитки.Кольцо && Показ == (int)ПоказВиджета.Сама;

    /// <summary>Индекс отметки цвета — 0 это «по умолчанию», дальше точками на нижней строке.</summary>
    public int Цвет
    {
        get => _цвет;
        set => SetProperty(ref _цвет, value);
    }

    /// <summary>Что получится на плитке — пересчитывается по мере набора.</summary>
    public string Предпросмотр
    {
        get => _предпросмотр;
        private set => SetProperty(ref _предпросмотр, value);
    }

    /// <summary>
    /// Беда, найденная при сборке; null — всё в порядке.
    /// </summary>
    public string? Беда
    {
        get => _беда;
        private set
        {
            SetProperty(ref _беда, value);
            // ЕстьБеда is derived from _беда and is raised on every set.
            OnPropertyChanged(nameof(ЕстьБеда));
        }
    }

    public bool ЕстьБеда => _беда is not null;

    private static ТипСтатьи ВидПоИндексу(int индекс) =>
        индекс == 1 ? ТипСтатьи.Доход : ТипСтатьи.Расход;

    private ВыборСтатьи Выбор(ТипСтатьи тип, Guid? статьяИд = null)
    {
        var выбор = new ВыборСтатьи(_база, тип);
        // A known item id puts the picker on that item. Otherwise the picker starts with nothing
        // selected.
        if (статьяИд is { } ид)
        {
            выбор.ВстатьНа(ид);
        }
        else
        {
            выбор.ОчиститьМолча();
        }

        // Every picker built here recounts the preview when its selection changes.
        выбор.PropertyChanged += СтатьяСменилась;
        return выбор;
    }

    // Сменилась выбранная статья в списке — предпросмотр считается заново уже с ней.
    private void СтатьяСменилась(object? отправитель, System.ComponentModel.PropertyChangedEventArgs аргументы)
    {
        // Only the selected item matters, and other picker notifications are ignored.
        if (аргументы.PropertyName == nameof(ВыборСтатьи.Выбранная))
        {
            Пересчитать();
        }
    }

    /// <summary>Собрать описание из набранного; при ошибке — null и текст в <see cref="Беда"/>.</summary>
    public ОписаниеВиджета? Собрать()
    {
        // This is cleared first so that a successful build leaves no stale message.
        Беда = null;

        var название = Название.Trim();
        if (название.Length == 0)
        {
            Беда = "Дайте плитке имя — оно станет её заголовком.";
            return null;
        }

        // Without a share display, the share is 100 and goes unchecked. With one, it must parse to
        // 1–1000, so "10" passes while "0", "1001" and "10,5" are refused.
        int доля = 100;
        if (ЕстьДоля)
        {
            if (!int.TryParse(Доля.Trim(), out доля) || доля <= 0 || доля > 1000)
            {
                Беда = "Доля — целое число процентов, например 10.";
                return null;
            }
        }

        return new ОписаниеВиджета(
            Ид: _ид,
            Название: название,
            Период: (ПериодВиджета)Период,
            Показ: (ПоказВиджета)Показ,
            А: new ОписаниеЧисла(ВидПоИндексу(ВидА), (СтатьяА.Выбранная as ПунктСтатьи)?.Ид),
            Б: new ОписаниеЧисла(ВидПоИндексу(ВидБ), (СтатьяБ.Выбранная as ПунктСтатьи)?.Ид),
            Доля: доля,
            Сравнение: Сравнение,
            Искра: Искра,
            Цвет: Цвет > 0 ? СвояПлитка.Отметки[Цвет].Имя : null,
            Вид: (ВидПлитки)Вид);
    }

    private void Пересчитать()
    {
        var черновик = СобратьМолча();
        if (черновик is null)
        {
            Предпросмотр = "Заполните поля — здесь появится, что получится.";
            return;
        }

        // The value is counted against today's date, with the base unit's decimals and symbol.
        var итог = СвоиВиджеты.Посчитать(_база, черновик, DateOnly.FromDateTime(DateTime.Today), _знаков, _символ);
        Предпросмотр = $"Сейчас на плитке будет:  {итог.Значение}   ·   {итог.Подпись}";
    }

    /// <summary>
    /// Собрать без записи в Беда — для предпросмотра: недонабранная доля дожидается
    /// сообщения только кнопкой «Сохранить».
    /// </summary>
    private ОписаниеВиджета? СобратьМолча()
    {
        int доля = 100;
        // An unparsable share yields no draft, so the placeholder shows. The range is not checked
        // here, so 0 or 5000 still previews.
        if (ЕстьДоля && !int.TryParse(Доля.Trim(), out доля))
        {
            return null;
        }

        return new ОписаниеВиджета(
            Ид: _ид,
            Название: Название.Trim(),
            Период: (ПериодВиджета)Период,
            Показ: (ПоказВиджета)Показ,
            А: new ОписаниеЧисла(ВидПоИндексу(ВидА), (СтатьяА.Выбранная as ПунктСтатьи)?.Ид),
            Б: new ОписаниеЧисла(ВидПоИндексу(ВидБ), (СтатьяБ.Выбранная as ПунктСтатьи)?.Ид),
            Доля: доля,
            Сравнение: false,
            Искра: false,
            Цвет: null,
            Вид: ВидПлитки.Число);
    }
}
