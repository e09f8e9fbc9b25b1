using System.Collections.ObjectModel;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data.Настройки;

namespace CybeRio.App.ViewModels;

/// <summary>Главная модель: вид ленты, виды разделов и режимы программы.</summary>
public sealed partial class ГлавнаяМодель : ObservableObject
{
    private readonly HashSet<Раздел> _скрытыеРазделы = [];

    /// <summary>Строки над лентой, что не уезжают при прокрутке: шапка запланированного.</summary>
    public ObservableCollection<СтрокаРеестра> ЗакреплённаяШапка { get; } = [];

    public bool ЕстьЗакреплённаяШапка => ЗакреплённаяШапка.Count > 0;

    /// <summary>Выбрана строка записи.</summary>
    public bool ЕстьЗапись => Выбранная?.ЭтоЗапись == true;

    /// <summary>Сверить с банком можно один отобранный счёт.</summary>
    public bool МожноСверить => ОтборСчёта is { Всё: false, Группа: false };

    /// <summary>Высота строки ленты по плотности и компактности.</summary>
    public double ВысотаСтрокиЛенты => ПлотностьЗаписей.Высота(_плотность, _компактно);

    /// <summary>Лента таблицей со столбцами; при включении один раз встаёт в конец таблицы.</summary>
    public bool Таблицей
    {
        get => _таблицей;
        set
        {
            if (!SetProperty(ref _таблицей, value)) return;
            _кКонцуТаблицы = value;
            OnPropertyChanged(nameof(ПроектВторойСтрокой));
            Перечитать();
        }
    }

    public bool СтолбецПроект
    {
        get => _столбцы.Проект;
        set => СменитьСтолбцы(_столбцы with { Проект = value }, nameof(СтолбецПроект));
    }

    /// <summary>Проект без своего столбца пишется второй строкой записи.</summary>
    public bool ПроектВторойСтрокой => !_таблицей || !_столбцы.Проект;

    /// <summary>Все отчёты или только четыре основных.</summary>
    public bool ВсеОтчёты => !_основныеОтчёты;

    /// <summary>Раздел не убран видом программы.</summary>
    public bool РазделЕсть(Раздел раздел) => !_скрытыеРазделы.Contains(раздел);

    /// <summary>Вид программы: какие разделы убраны и только ли основные отчёты.</summary>
    public void ПрименитьВид(IEnumerable<Раздел> убраны, bool основныеОтчёты)
    {
        _скрытыеРазделы.Clear();
        _скрытыеРазделы.UnionWith(убраны);
        _основныеОтчёты = основныеОтчёты;
        OnPropertyChanged(nameof(ВсеОтчёты));
        OnPropertyChanged(nameof(РазделЕсть));
    }

    public bool ТолькоКвартира { get => _толькоКвартира; set => SetProperty(ref _толькоКвартира, value); }
    public bool СвоёДело { get => _своёДело; set => SetProperty(ref _своёДело, value); }
    public bool РежимКвартиры { get => _режимКвартиры; set => SetProperty(ref _режимКвартиры, value); }
    public bool РежимСроков { get => _режимСроков; set => SetProperty(ref _режимСроков, value); }
    public bool РежимГаража { get => _режимГаража; set => SetProperty(ref _режимГаража, value); }
    public bool РежимПитомцев { get => _режимПитомцев; set => SetProperty(ref _режимПитомцев, value); }
    public bool РежимСемьи { get => _режимСемьи; set => SetProperty(ref _режимСемьи, value); }
    public bool РежимГлубины { get => _режимГлубины; set => SetProperty(ref _режимГлубины, value); }

    /// <summary>Ключи тегов в тексте примечания.</summary>
    private static IEnumerable<string> ПрочитатьТеги(string текст) => Хештеги.Разобрать(текст).Select(Хештеги.Ключ);

    /// <summary>Кисть из картинки базы; без картинки — нет кисти.</summary>
    private static IBrush? КистьИзКартинки(byte[]? байты)
    {
        if (байты is not { Length: > 0 }) return null;
        using var поток = new MemoryStream(байты);
        return new ImageBrush(new Bitmap(поток)) { Stretch = Stretch.UniformToFill };
    }
}
