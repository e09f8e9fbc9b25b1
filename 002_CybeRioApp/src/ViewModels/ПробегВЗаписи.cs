using System.Globalization;
using System.Linq.Expressions;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Пробег машины в форме записи. Поле появляется, когда запись идёт по статьям
/// автомобиля или по проекту машины. Подсказка строится по соседним записанным шагам
/// пробега выбранной машины, а введённое показание пишется в гараж.
/// </summary>
public sealed partial class ПробегВЗаписи : ObservableObject
{
    private readonly КонтекстБазы _база;
    /// <summary>
    /// Each car keeps the ids of its project and every project whose path begins with that
    /// project's path, so a record's project can pick its car.
    /// </summary>
    private readonly List<(Guid Ид, string Название, HashSet<Guid> Статьи)> _машины = new();
    private readonly HashSet<Guid> _статьиАвто = new();
    private DateOnly _дата;
    private bool _поЗаписи;
    private bool _машинуВыбралиРукой;
    private List<(DateOnly Дата, long Пробег)> _пробег = new();
    private bool _запланировано;
    private (Guid МашинаИд, DateOnly Дата, long Пробег)? _подставлено;
    private ПунктСвязи? _машина;

    [ObservableProperty]
    private string _ввод = string.Empty;

    public ПробегВЗаписи(КонтекстБазы база, DateOnly дата)
    {
        _база = база;
        _дата = дата;
        if (!Настройки.Гараж.Включено(база))
            return; // гараж выключен — поля нет

        var проекты = база.Проекты.AsNoTracking()
            .Select(п => new { п.Ид, п.Путь }).ToList();
        foreach (var м in база.Машины.AsNoTracking()
            .Where(м => !м.Архивная).OrderBy(м => м.Порядок).ThenBy(м => м.Название).ToList())
        {
            var путь = проекты.FirstOrDefault(п => п.Ид == м.ПроектИд)?.Путь;
            var статьи = путь is null ? new HashSet<Guid>()
                : проекты.Where(п => п.Путь.StartsWith(путь)).Select(п => п.Ид).ToHashSet();
            _машины.Add((м.Ид, м.Название, статьи));
        }
        if (_машины.Count == 0)
            return; // нет машин — поля нет

        var автомобиль = РасчётСтоимостиМашины.ВеткаАвтомобиль(база);
        if (автомобиль is not null)
        {
            var статьи = база.Статьи.AsNoTracking()
                .Where(с => с.Путь.StartsWith(автомобиль.Путь))
                .Select(с => с.Ид).ToList();
            foreach (var статья in статьи)
                _статьиАвто.Add(статья);
        }

        Машины = _машины
            .Select(м => new ПунктСвязи(м.Ид, м.Название)).ToList();
        var свежая = база.ПробегМашин.AsNoTracking()
            .OrderByDescending(п => п.Дата).Select(п => п.МашинаИд).FirstOrDefault();
        // Starts on the car with the newest saved reading; if that car is archived or no readings
        // exist, the first car in order is used.
        _машина = Машины.FirstOrDefault(м => м.Ид == свежая) ?? Машины[0];
        Перечитать();
    }

    /// <summary>Машины гаража; выбор среди них нужен, только когда их больше одной.</summary>
    public IReadOnlyList<ПунктСвязи> Машины { get; } = Array.Empty<ПунктСвязи>();

    public bool ВыборМашины => Машины.Count > 1;

    /// <summary>Поле видно: машины есть, запись не план, и она идёт по машине
    /// либо в поле уже что-то введено.
    /// </summary>
    public bool Виден => Машины.Count > 0 && !_запланировано &&
        (_поЗаписи || Ввод.Trim().Length > 0);

    /// <summary>
    /// План вместо действия: поле не показывается, пробег не пишется.
    /// </summary>
    public bool Запланировано
    {
        get => _запланировано;
        set
        {
            if (SetProperty(ref _запланировано, value))
                OnPropertyChanged(nameof(Виден));
        }
    }

    /// <summary>Машина поля. Выбор вручную закрепляет её и перечитывает её пробег.
    /// </summary>
    public ПунктСвязи? Машина
    {
        get => _машина;
        set
        {
            if (value is null || !SetProperty(ref _машина, value)) return;
            _машинуВыбралиРукой = true;
            Перечитать();
        }
    }

    /// <summary>Последний пробег машины до даты записи — для подсказки рядом с полем.</summary>
    public string Прошлое { get; private set; } = string.Empty;
    public string Подсказка => Итог()?.Текст ?? string.Empty;
    public bool ПодсказкаБеда => Итог()?.Беда == true;

    /// <summary>
    /// Подставить в поле пробег, уже записанный у выбранной машины на дату записи.
    /// </summary>
    public void ПодставитьЗаписанный()
    {
        if (!_поЗаписи || _машина?.Ид is not { } машина)
            return;
        // The series holds at most what the database holds per date; a default tuple (date =
        // default) means no reading on the record's date, so nothing is filled in.
        var (шагДаты, шаг) = _пробег.FirstOrDefault(п => п.Дата == _дата);
        if (шагДаты == default)
            return;
        Ввод = шаг.ToString(CultureInfo.InvariantCulture);
        // Remembers what was filled in, so Записать can drop that saved reading if the record
        // later moves to another date or car, or the field is cleared.
        _подставлено = (машина, _дата, шаг);
    }

    /// <summary>Учесть статьи и проект записи: машина проекта выбирается сама,
    /// если машину не выбрали вручную.
    /// </summary>
    public void ПоЗаписи(IEnumerable<Guid> статьи, Guid? проект)
    {
        if (Машины.Count == 0)
            return; // нет машин — поле не появится, пересчёт ни к чему

        var поПроекту = проект is { } п
            ? _машины.FirstOrDefault(м => м.Статьи.Contains(п))
            : default;
        var было = _поЗаписи;
        // The field belongs to the record when its project falls under a car's project or any of
        // its items lies under the car branch.
        _поЗаписи = поПроекту.Ид != Guid.Empty || статьи.Any(_статьиАвто.Contains);
        // A car chosen by hand is never overridden by the project; otherwise the project's car
        // replaces the current one and its series is reread.
        if (поПроекту.Ид != Guid.Empty && !_машинуВыбралиРукой &&
            _машина?.Ид != поПроекту.Ид)
        {
            _машина = Машины.First(м => м.Ид == поПроекту.Ид);
            OnPropertyChanged(nameof(Машина));
            Перечитать();
        }
        if (было != _поЗаписи)
            OnPropertyChanged(nameof(Виден));
    }

    /// <summary>Дата записи сменилась — подсказка перечитывается к новой дате.
    /// </summary>
    public void НаДату(DateOnly дата)
    {
        if (дата == _дата)
            return;
        _дата = дата;
        Перечитать();
    }

    /// <summary>
    /// Возражение к введённому пробегу для шапки формы; <c>null</c> — возражений нет.
    /// </summary>
    public string? Возражение()
    {
        if (!Виден || Ввод.Trim().Length == 0)
            return null;
        // Only whole, non-negative kilometres pass; for example 12345.5 or -1 is rejected before
        // the neighbour check.
        if (!ПодсказкаПоказания.Разобрать(Ввод, out var число) || число < 0 || число != Math.Floor(число))
            return "Пробег — целое число километров с одометра.";
        if (число > 10_000_000m)
            return "Пробег — не больше 10 000 000 км: проверьте число с одометра.";
        // A warning from the neighbour hint, such as a reading out of line with the readings
        // before and after, also becomes an objection.
        return Итог() is { Беда: true } итог ? $"Пробег: {итог.Текст}." : null;
    }

    /// <summary>Записать введённый пробег. Подставленный ранее шаг снимается, если дата
    /// или машина сменились либо в поле нет годного числа.
    /// </summary>
    public void Записать()
    {
        if (_запланировано)
            return; // план пробег не пишет
        var служба = new СлужбаГаража(_база);
        // A write happens only when the field is visible, non-empty, a car is chosen and the text
        // parses; a planned record returns earlier.
        var работа = Виден && Ввод.Trim().Length > 0 && _машина?.Ид is Guid &&
            ПодсказкаПоказания.Разобрать(Ввод, out _);
        // The old reading is removed only when it still matches car, date and km exactly, so a
        // reading changed elsewhere is left alone.
        if (_подставлено is (var прежняяМашина, var прежняяДата, var прежниеКм) &&
            (прежняяДата != _дата || !работа || прежняяМашина != _машина?.Ид) &&
            _база.ПробегМашин.AsNoTracking().FirstOrDefault(п => п.МашинаИд == прежняяМашина &&
                п.Дата == прежняяДата && п.Км == прежниеКм) is { } старый)
            служба.УдалитьПробег(старый.Ид);
        _подставлено = null;
        if (работа && ПодсказкаПоказания.Разобрать(Ввод, out var km))
            служба.ЗаписатьПробег(_машина!.Ид!.Value, _дата, (long)km);
        // The field is emptied and the series reread, so the hints reflect the reading just saved.
        Ввод = string.Empty;
        Перечитать();
    }

    /// <summary>Перечитать ряд пробега выбранной машины и обновить подсказки.
    /// </summary>
    private void Перечитать()
    {
        if (_машина?.Ид is not { } машина)
        { _пробег = new(); }
        else
        {
            var ряд = _база.ПробегМашин.AsNoTracking()
                .Where(п => п.МашинаИд == машина).OrderBy(п => п.Дата)
                .Select(п => new { п.Дата, п.Км })
                .AsEnumerable().Select(п => (п.Дата, п.Км)).ToList();
            _пробег = ряд;
        }
        // Only readings strictly before the record's date count as the past one; a reading on the
        // same date is neither past nor next.
        var (датаПрошлого, пробегПрошлого) = _пробег.LastOrDefault(п => п.Дата < _дата);
        Прошлое = ПодсказкаПоказания.Прошлое(
            датаПрошлого == default ? null : new ПодсказкаПоказания.Отсчёт(пробегПрошлого, датаПрошлого),
            0, "км", true, true);
        OnPropertyChanged(nameof(Прошлое));
        Оповестить();
    }

    /// <summary>Подсказка к введённому показанию по соседним шагам пробега:
    /// последнему до даты записи и первому после неё.
    /// </summary>
    private ПодсказкаПоказания.Итог? Итог()
    {
        // Neighbours are the last reading before the date and the first after it; a missing side
        // passes null to the hint.
        var под = _пробег.LastOrDefault(п => п.Дата < _дата);
        var над = _пробег.FirstOrDefault(п => п.Дата > _дата);
        return ПодсказкаПоказания.Расход(Ввод,
            под.Дата == default ? null : new ПодсказкаПоказания.Отсчёт(под.Пробег, под.Дата),
            над.Дата == default ? null : new ПодсказкаПоказания.Отсчёт(над.Пробег, над.Дата),
            false, 0, "км", true);
    }

    /// <summary>Оповестить о смене подсказки и её признака.
    /// </summary>
    private void Оповестить()
    {
        OnPropertyChanged(nameof(Подсказка));
        // Raised by name, so bindings to this name are refreshed with the hint.
        OnPropertyChanged("ЕстьПодсказка");
        OnPropertyChanged(nameof(ПодсказкаБеда));
    }

    partial void OnВводChanged(string value)
    {
        Оповестить();
        // Typing can make the field visible even when the record does not concern a car, so
        // visibility is re-announced on each change.
        OnPropertyChanged(nameof(Виден));
    }
}
