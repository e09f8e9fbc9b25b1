using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Редактирование одной цели накоплений: что копим, сколько, на каком счёте и к какому сроку.</summary>
public sealed class ЦельМодель : ObservableObject
{
    /// <summary>
    /// Limit is 2 * 1024 * 1024 = 2,097,152 bytes. It is checked before any decoding, so larger
    /// data is never opened.
    /// </summary>
    private const int МаксимумКартинкиБайт = 2 * 1024 * 1024;

    private readonly КонтекстБазы _база;
    private readonly Guid _ид;
    private readonly int _знаков;
    private readonly string _символ;
    private string _название = string.Empty, _сумма = string.Empty, _предпросмотр = string.Empty, _предложениеИмени = "Копилка";
    private bool _естьСрок;
    private DateTimeOffset _срок = DateTimeOffset.Now.AddYears(1);
    private string? _беда;
    private byte[]? _картинка;

    /// <summary>Меняется ли картинка по сравнению с базой — отдельный флаг: способов «не трогать»
    /// и «стереть» два, а байты картинки есть только у одного.</summary>
    public bool КартинкаМенялась { get; private set; }

    /// <summary>Байты картинки для записи в базу; <c>null</c> — картинки нет.</summary>
    public byte[]? БайтыКартинки => _картинка;

    /// <summary>Картинка для показа в форме. На случай битых байт в базе — отдаёт <c>null</c>:
    /// пустое место вместо падения всей формы из-за одной картинки.</summary>
    public Bitmap? Картинка
    {
        get
        {
            if (_картинка is null) return null;
            try
            {
                using var поток = new MemoryStream(_картинка);
                // Each read decodes the stored bytes again into a new bitmap 720 pixels wide;
                // nothing is cached between reads.
                return Bitmap.DecodeToWidth(поток, 720, BitmapInterpolationMode.HighQuality);
            }
            catch
            {
                return null;
            }
        }
    }

    public bool ЕстьКартинка => _картинка is not null;

    public ЦельМодель(КонтекстБазы база, ОписаниеЦели? существующая = null)
    {
        _база = база;
        var единица = база.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
        _знаков = единица?.ЗнаковПослеЗапятой ?? 2;
        // An empty or missing symbol falls back to the unit code, then to an empty string. With no
        // base unit at all, amounts use 2 decimal places.
        _символ = единица?.Символ is { Length: > 0 } с ? с : единица?.Код ?? string.Empty;
        ЭтоПравка = существующая is not null;
        // A new goal gets its id now, so the preview and Собрать use the same id before anything
        // is saved.
        _ид = существующая?.Ид ?? Guid.CreateVersion7();
        Счёт = new ВыборСчёта(база, false) { СвоёПриглашение = "Счёт-копилка" };
        if (существующая is not null)
        {
            _название = существующая.Название;
            _сумма = Деньги.ДляПравки(существующая.Сумма, _знаков);
            Счёт.ВстатьНа(существующая.СчётИд);
            if (существующая.Срок is { } срок)
            {
                _естьСрок = true;
                // The stored date becomes midnight at the local offset; Собрать turns it back into
                // a date through LocalDateTime.
                _срок = new DateTimeOffset(срок.ToDateTime(TimeOnly.MinValue));
            }
        }
        else
        {
            // A new goal starts with no savings account selected, so the preview asks for one.
            Счёт.Очистить();
        }
        if (ЭтоПравка)
        {
            // The picture is read only when editing. КартинкаМенялась stays false, so saving can
            // leave the stored picture as it is.
            _картинка = ЦелиНакоплений.Картинка(база, _ид);
        }
        // The handler is attached after the initial selection, so setup does not trigger
        // recalculation. The call below builds the preview once.
        Счёт.PropertyChanged += СчётСменился;
        Пересчитать();
    }

    public bool ПоставитьКартинку(byte[] байты)
    {
        Беда = null;
        if (байты.Length > МаксимумКартинкиБайт)
        {
            Беда = "Картинка больше двух мегабайт — уменьшите её.";
            return false;
        }
        // Граница распознавания: байты в базу пойдут как есть, и если Avalonia их потом не
        // откроет, картинка просто не покажется. Поэтому пробуем открыть сразу, а потом выкидываем
        // результат: нужны только байты.
        try
        {
            using var поток = new MemoryStream(байты);
            using var _ = new Bitmap(поток);
        }
        catch
        {
            Беда = "Файл не открылся как картинка. Подойдут PNG, JPEG, BMP, GIF, WebP.";
            return false;
        }
        // The caller's array is kept as passed and later returned by БайтыКартинки.
        _картинка = байты;
        КартинкаМенялась = true;
        OnPropertyChanged(nameof(Картинка));
        OnPropertyChanged(nameof(ЕстьКартинка));
        return true;
    }

    public void УбратьКартинку()
    {
        _картинка = null;
        КартинкаМенялась = true;
        OnPropertyChanged(nameof(Картинка));
        OnPropertyChanged(nameof(ЕстьКартинка));
    }

    private void СчётСменился(object? отправитель, System.ComponentModel.PropertyChangedEventArgs е)
    {
        if (е.PropertyName == nameof(ВыборСчёта.Выбранная))
        {
            Пересчитать();
        }
    }

    /// <summary>Правится существующая цель — имя и кнопка зовутся по-другому.</summary>
    public bool ЭтоПравка { get; }

    /// <summary>Знак валюты из базовой единицы — показать рядом с полём суммы.</summary>
    public string Символ => _символ;

    /// <summary>Имя цели; из него же подсказывается имя счёта-копилки.</summary>
    public string Название
    {
        get => _название;
        set
        {
            if (SetProperty(ref _название, value))
            {
                // A name of "  Машина " suggests "Копилка «Машина»"; a blank name suggests
                // "Копилка". The preview is rebuilt because its description carries the name.
                ПредложениеИмениСчёта = value.Trim().Length > 0 ? $"Копилка «{value.Trim()}»" : "Копилка";
                Пересчитать();
            }
        }
    }

    /// <summary>Сумма текстом: число «900000» или выражение «900000 + 150000».</summary>
    public string Сумма
    {
        get => _сумма;
        set
        {
            if (SetProperty(ref _сумма, value))
            {
                Пересчитать();
            }
        }
    }

    /// <summary>Счёт-копилка: его остаток и есть прогресс цели.</summary>
    public ВыборСчёта Счёт { get; private set; }

    /// <summary>Подсказка имени нового счёта.</summary>
    public string ПредложениеИмениСчёта
    {
        get => _предложениеИмени;
        set => SetProperty(ref _предложениеИмени, value);
    }

    /// <summary>Заводит счёт-копилку прямо из формы — пользователь не уходит в «Счета». Новый
    /// счёт сразу встаёт в выбор. Возвращает пустую строку или причину отказа.</summary>
    public string ЗавестиСчёт(string название)
    {
        Беда = null;
        var базовая = _база.Единицы.FirstOrDefault(е => е.Базовая);
        if (базовая is null)
        {
            return "В базе нет основной единицы учёта — заведите счёт в разделе «Счета».";
        }
        // The new account goes under the top-level group "Накопления", else under "Деньги", else
        // at the root.
        var родительКопилок = _база.Счета.FirstOrDefault(с => с.ЭтоГруппа && с.РодительИд == null
            && с.Название == "Накопления")
            ?? _база.Счета.FirstOrDefault(с => с.ЭтоГруппа && с.РодительИд == null
                && с.Название == "Деньги");
        var заведён = new СлужбаСчетов(_база).Создать(название, базовая.Ид, ВидСчёта.Деньги,
            родительКопилок?.Ид);
        if (!заведён.Удалось)
        {
            // Возражение службы уже по-русски и называет причину — в форму уходит как есть.
            return string.Join(" ", заведён.Возражения.Select(в => в.Текст));
        }
        // A fresh selector is built so its list includes the new account. The old one is unhooked
        // first so it no longer triggers recalculation.
        Счёт.PropertyChanged -= СчётСменился;
        Счёт = new ВыборСчёта(_база, false) { СвоёПриглашение = "Счёт-копилка" };
        Счёт.PropertyChanged += СчётСменился;
        OnPropertyChanged(nameof(Счёт));
        Счёт.ВстатьНа(заведён.Запись!.Value);
        return string.Empty;
    }

    /// <summary>Показать над кнопками формы причину отказа.</summary>
    public void СказатьБеду(string беда) => Беда = беда;

    /// <summary>Поставить ли срок — отдельным переключателем: цель без срока — обычное дело.</summary>
    public bool ЕстьСрок
    {
        get => _естьСрок;
        set
        {
            if (SetProperty(ref _естьСрок, value))
            {
                Пересчитать();
            }
        }
    }

    /// <summary>К какой дате накопить — по ней строится прогноз.</summary>
    public DateTimeOffset Срок
    {
        get => _срок;
        set
        {
            if (SetProperty(ref _срок, value))
            {
                Пересчитать();
            }
        }
    }

    /// <summary>Что выйдет: уже отложено и когда цель набирается при нынешнем темпе — живой
    /// прогноз.</summary>
    public string Предпросмотр
    {
        get => _предпросмотр;
        private set => SetProperty(ref _предпросмотр, value);
    }

    /// <summary>Причина отказа сохранить — показывается над кнопками формы.</summary>
    public string? Беда
    {
        get => _беда;
        private set
        {
            // ЕстьБеда is raised on every set, even when the text is unchanged.
            SetProperty(ref _беда, value);
            OnPropertyChanged(nameof(ЕстьБеда));
        }
    }

    public bool ЕстьБеда => _беда is not null;

    /// <summary>
    /// Returns false for blank text, text that does not parse, or a result of zero or less; for
    /// example, "900000 + 150000" goes through Калькулятор.
    /// </summary>
    private bool ПонятьСумму(out long сумма)
    {
        var текст = Сумма.Trim();
        сумма = 0;
        return текст.Length > 0
            && (Калькулятор.ЭтоВыражение(текст)
                ? Калькулятор.Вычислить(текст, _знаков, out сумма)
                : Деньги.Разобрать(текст, _знаков, out сумма))
            && сумма > 0;
    }

    /// <summary>Описание из формы или <c>null</c> с причиной в <see cref="Беда"/>.</summary>
    public ОписаниеЦели? Собрать()
    {
        Беда = null;
        if (Название.Trim().Length == 0)
        {
            Беда = "Назовите цель — «На машину», «Подушка на полгода».";
            return null;
        }
        if (!ПонятьСумму(out var сумма))
        {
            Беда = "Сколько нужно накопить — число больше нуля, например 900000.";
            return null;
        }
        if (Счёт.Счёт is not { } счёт)
        {
            // Счёт обязателен: без него копилка вечно пуста.
            Беда = "Выберите счёт-копилку: его остаток и есть прогресс цели.";
            return null;
        }
        return new ОписаниеЦели(_ид, Название.Trim(), сумма, счёт.Ид,
            ЕстьСрок ? DateOnly.FromDateTime(Срок.LocalDateTime) : null);
    }

    private void Пересчитать()
    {
        // If the amount fails, the account is not checked; either gap shows the same hint.
        if (!ПонятьСумму(out var сумма) || Счёт.Счёт is not { } счёт)
        {
            // Без суммы и счёта прогноз не посчитать.
            Предпросмотр = "Заполните сумму и счёт — здесь появится прогресс и прогноз.";
            return;
        }
        var описание = new ОписаниеЦели(_ид, Название.Trim(), сумма, счёт.Ид,
            ЕстьСрок ? DateOnly.FromDateTime(Срок.LocalDateTime) : null);
        // The forecast is measured from today's local date.
        var итог = ЦелиНакоплений.Посчитать(_база, описание, DateOnly.FromDateTime(DateTime.Today), _знаков);
        Предпросмотр = $"Отложено {итог.Прогресс}.  {итог.Прогноз}";
    }
}
