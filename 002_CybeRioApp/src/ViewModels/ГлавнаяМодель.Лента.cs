using System.Collections.ObjectModel;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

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

    /// <summary>Разделы, убранные видом программы.</summary>
    public IReadOnlySet<Раздел> УбраныВидом => _скрытыеРазделы;

    public bool ТолькоОсновныеОтчёты => _основныеОтчёты;

    /// <summary>Простой вид: убрано всё, кроме разделов <see cref="ВидПрограммы.Просто"/>, и отчёты — основные.</summary>
    public bool ВидПросто => _основныеОтчёты
        && _скрытыеРазделы.SetEquals(УбираютсяВидом.Where(р => !ВидПрограммы.Просто.Contains(р.ToString())));

    /// <summary>Полный вид: ни один раздел не убран и не только квартира.</summary>
    public bool ПолныйВид => _скрытыеРазделы.Count == 0 && !_толькоКвартира;

    /// <summary>Вид программы: какие разделы убраны и только ли основные отчёты.</summary>
    public void ПрименитьВид(IEnumerable<Раздел> убраны, bool основныеОтчёты)
    {
        _скрытыеРазделы.Clear();
        _скрытыеРазделы.UnionWith(убраны);
        _основныеОтчёты = основныеОтчёты;
        OnPropertyChanged(nameof(ВсеОтчёты));
        OnPropertyChanged(nameof(ПолныйВид));
        OnPropertyChanged(nameof(ВидПросто));
    }

    public bool ТолькоКвартира { get => _толькоКвартира; set => SetProperty(ref _толькоКвартира, value); }
    public bool СвоёДело { get => _своёДело; set => SetProperty(ref _своёДело, value); }
    public bool РежимКвартиры { get => _режимКвартиры; set => SetProperty(ref _режимКвартиры, value); }
    public bool РежимСроков { get => _режимСроков; set => SetProperty(ref _режимСроков, value); }
    public bool РежимГаража { get => _режимГаража; set => SetProperty(ref _режимГаража, value); }
    public bool РежимПитомцев { get => _режимПитомцев; set => SetProperty(ref _режимПитомцев, value); }
    public bool РежимСемьи { get => _режимСемьи; set => SetProperty(ref _режимСемьи, value); }
    public bool РежимГлубины { get => _режимГлубины; set => SetProperty(ref _режимГлубины, value); }

    /// <summary>
    /// Дерево проектов панели: у каждого — доходы минус расходы его ветви за отрезок ленты в базовой
    /// единице; записи в чужой единице по курсу дня, и итог такой ветви приблизительный.
    /// </summary>
    private List<СтрокаОтбораПроекта> ПостроитьПроекты(КонтекстБазы база, СлужбаКурсов курсы)
    {
        var граница = НижняяГраница;
        var верх = ГруппаВперёд ? DateOnly.FromDateTime(DateTime.Today) : (ОтборДат?.По ?? DateOnly.MaxValue);
        var проекты = база.Проекты.AsNoTracking().ToList();
        var цветаПанели = CybeRio.Data.Настройки.ПодкраскаСтрок.Включена(база) ? CybeRio.Data.Настройки.ПодкраскаСтрок.ЦветаПроектов(проекты) : null;
        var путьОтбора = ОтборПроекта is { Всё: false } отбор ? проекты.FirstOrDefault(п => п.Ид == отбор.Ид)?.Путь : null;
        var базовая = курсы.Базовая?.Ид;
        var записи = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид,
                (р, о) => new { ПроектИд = р.ПроектИд ?? о.ПроектИд, р.Сумма, о.Ид, о.Дата, о.Вид, о.Подтверждена })
            .Where(з => з.ПроектИд != null && з.Подтверждена && з.Дата >= граница && з.Дата <= верх
                        && (з.Вид == ВидОперации.Доход || з.Вид == ВидОперации.Расход))
            .ToList();
        var единицаЗаписи = базовая is null ? [] : база.Движения.AsNoTracking().Where(д => д.ЕдиницаИд != базовая)
            .Select(д => new { д.ОперацияИд, д.ЕдиницаИд }).ToList()
            .GroupBy(д => д.ОперацияИд).ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
        long вБазовой(Guid ид, long сумма, DateOnly дата) => !единицаЗаписи.TryGetValue(ид, out var единица) ? сумма
            : курсы.ВБазовой(сумма, единица, дата) is { } к ? (long)Math.Round(к, MidpointRounding.AwayFromZero) : 0;
        var своё = записи.GroupBy(з => з.ПроектИд!.Value).ToDictionary(г => г.Key,
            г => г.Sum(з => з.Вид == ВидОперации.Доход ? вБазовой(з.Ид, з.Сумма, з.Дата) : -вБазовой(з.Ид, з.Сумма, з.Дата)));
        var сЧужим = записи.Where(з => единицаЗаписи.ContainsKey(з.Ид)).Select(з => з.ПроектИд!.Value).ToHashSet();
        var дети = проекты.Where(п => п.Открыт || путьОтбора != null && Путь.ВходитВ(путьОтбора, п.Путь)).ToLookup(п => п.РодительИд);
        var знаков = курсы.Базовая?.ЗнаковПослеЗапятой ?? 2;
        var строки = new List<СтрокаОтбораПроекта>();
        Обойти(null);
        return строки;

        void Обойти(Guid? родитель)
        {
            foreach (var проект in дети[родитель].OrderBy(п => п.Порядок))
            {
                var ветвь = дети[проект.Ид].Any();
                var ветвьИды = проекты.Where(п => Путь.ВходитВ(п.Путь, проект.Путь)).Select(п => п.Ид).ToHashSet();
                var есть = ветвьИды.Any(своё.ContainsKey);
                var итог = ветвьИды.Sum(своё.GetValueOrDefault);
                var сумма = !есть ? string.Empty
                    : (итог != 0 && ветвьИды.Overlaps(сЧужим) ? "≈ " : string.Empty) + (итог > 0 ? "+" : string.Empty) + Деньги.Показать(итог, знаков, true);
                строки.Add(new СтрокаОтбораПроекта(проект.Ид, проект.Путь, проект.Название,
                    new Thickness((Путь.Уровень(проект.Путь) - 1) * 14, 0, 0, 0), ветвь, сумма, Кисть(проект.Цвет), false, !проект.Открыт)
                {
                    ЗаливкаСтроки = Подкраска.Кисть(цветаПанели?.GetValueOrDefault(проект.Ид), ветвь ? (byte)80 : (byte)52),
                });
                Обойти(проект.Ид);
            }
        }
    }

    /// <summary>Ключи тегов в тексте примечания.</summary>
    private static IEnumerable<string> ПрочитатьТеги(string текст) => Хештеги.Разобрать(текст).Select(Хештеги.Ключ);

    /// <summary>Кисть из картинки базы; без картинки — нет кисти.</summary>
    private static IBrush? КистьИзКартинки(byte[]? байты)
    {
        if (байты is not { Length: > 0 }) return null;
        using var поток = new MemoryStream(байты);
        return new ImageBrush(new Bitmap(поток)) { Stretch = Stretch.UniformToFill };
    }

    /// <summary>Настройки питомцев сменились: раздел перечитывается.</summary>
    public void ПитомцыИзменились() => Питомцы.Перечитать();

    /// <summary>Вкладки семьи сменились: раздел перечитывается.</summary>
    public void СемьяИзменилась() => Семья.Перечитать();
}
