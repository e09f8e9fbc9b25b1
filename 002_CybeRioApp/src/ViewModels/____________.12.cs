using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Содержимое справки по выбранному сроку — собирается из файла: заголовок и подзаголовок,
/// когда, тон, повтор, платёж, заметка и история отметок.
/// </summary>
public sealed class СправкаСрока
{
    public required Guid Ид { get; init; }
    public required string Заголовок { get; init; }
    public required string Подзаголовок { get; init; }
    public required string Когда { get; init; }
    public required ТонСрока Тон { get; init; }
    public required string Повтор { get; init; }
    public required string Платёж { get; init; }
    public required string Заметка { get; init; }
    /// <summary>
    /// The mark history, which may be empty; ЕстьИстория tells whether to show it.
    /// </summary>
    public required IReadOnlyList<СтрокаОтметки> История { get; init; }
    /// <summary>
    /// Tells whether the deadline is tied to a car, so car-only details can be shown or hidden.
    /// </summary>
    public required bool ЕстьМашина { get; init; }

    public bool Пора => Тон == ТонСрока.Пора;
    public bool Скоро => Тон == ТонСрока.Скоро;
    public bool ЕстьПлатёж => Платёж.Length > 0;
    public bool ЕстьЗаметка => Заметка.Length > 0;
    public bool ЕстьИстория => История.Count > 0;

    /// <summary>
    /// Any kind not listed here falls back to "Другое".
    /// </summary>
    public static string Название(ВидСрока вид) => вид switch
    {
        ВидСрока.ДокументИлиУслуга => "Документ",
        ВидСрока.Страховка => "Страховка",
        ВидСрока.Техосмотр => "Техосмотр",
        ВидСрока.Техобслуживание => "Техобслуживание",
        ВидСрока.Шины => "Шины",
        ВидСрока.ХранениеТовара => "Хранение",
        ВидСрока.Налог => "Налог",
        ВидСрока.Прививка => "Прививка",
        ВидСрока.ОбработкаОтПаразитов => "Обработка",
        ВидСрока.УходОсобый => "Уход",
        ВидСрока.ОсмотрУВетеринара => "Осмотр у ветеринара",
        ВидСрока.КупитьЛекарство => "Купить лекарство",
        ВидСрока.Платёж => "Платёж",
        _ => "Другое",
    };

    /// <summary>
    /// Inspection and service share one icon; unlisted kinds get the section's rail icon.
    /// </summary>
    public static Значок Значок(ВидСрока вид) => вид switch
    {
        ВидСрока.ДокументИлиУслуга => Значки.Сроки.Документ,
        ВидСрока.Страховка => Значки.Сроки.Страховка,
        ВидСрока.Техосмотр or ВидСрока.Техобслуживание => Значки.Сроки.ТО,
        ВидСрока.Шины => Значки.Сроки.Шины,
        ВидСрока.ХранениеТовара => Значки.Капитал.Товар,
        ВидСрока.Налог => Значки.Сроки.Налог,
        ВидСрока.Прививка => Значки.Сроки.Прививка,
        ВидСрока.ОбработкаОтПаразитов => Значки.Сроки.Обработка,
        ВидСрока.УходОсобый => Значки.Сроки.Уход,
        ВидСрока.ОсмотрУВетеринара => Значки.Сроки.Осмотр,
        ВидСрока.КупитьЛекарство => Значки.Сроки.Лекарство,
        ВидСрока.Платёж => Значки.Сроки.Платёж,
        _ => Значки.Рельса.Сроки,
    };

    /// <summary>
    /// Справка по сроку на сегодня: положение (тон, когда) — по правилам службы сроков с последним
    /// пробегом машины; повтор словами, платёж суммой в валюте счёта (или основной), история отметок —
    /// от новых к старым. Срока нет — null.
    /// </summary>
    public static СправкаСрока? Собрать(КонтекстБазы база, Guid ид, DateOnly сегодня)
    {
        var срок = база.Сроки.AsNoTracking().Include(с => с.Машина).Include(с => с.Питомец)
            .Include(с => с.Человек).Include(с => с.Статья).Include(с => с.Счёт)
            .FirstOrDefault(с => с.Ид == ид);
        if (срок is null)
            return null;
        var гараж = new СлужбаГаража(база);
        var положение = СлужбаСроков.Состояние(срок, сегодня,
            срок.МашинаИд is { } машина ? гараж.ПоследнийПробег(машина, сегодня)?.Км : null,
            срок.МашинаИд is { } м ? гараж.Скорость(м, сегодня) : null);
        var повтор = new List<string>();
        if (срок.КаждыеДней is > 0) повтор.Add($"каждые {срок.КаждыеДней} дн.");
        else if (срок.КаждыеМесяцев is > 0) повтор.Add($"раз в {срок.КаждыеМесяцев} мес.");
        if (срок.КаждыеКм is > 0) повтор.Add("каждые " + СлужбаСроков.Км(срок.КаждыеКм.Value));
        var платёж = string.Empty;
        if (срок.Сумма is { } сумма)
        {
            var валюта = срок.Счёт?.ЕдиницаИд is { } единица
                ? база.Единицы.AsNoTracking().FirstOrDefault(е => е.Ид == единица)
                : new СлужбаКурсов(база).Базовая;
            платёж = Деньги.Показать(сумма, валюта?.ЗнаковПослеЗапятой ?? 2)
                + (валюта is null ? string.Empty : " " + (валюта.Символ.Length > 0 ? валюта.Символ : валюта.Код))
                + (срок.Статья is { } статья ? " · " + статья.Название : string.Empty)
                + (срок.Счёт is { } счёт ? " · со счёта " + счёт.Название : string.Empty);
        }
        var чей = срок.Машина?.Название ?? срок.Питомец?.Название ?? срок.Человек?.Название;
        return new СправкаСрока
        {
            Ид = срок.Ид,
            Заголовок = срок.Название,
            Подзаголовок = Название(срок.Вид) + (чей is null ? string.Empty : " · " + чей),
            Когда = положение.Когда,
            Тон = положение.Тон,
            Повтор = повтор.Count > 0 ? string.Join(" · ", повтор) : "разовый",
            Платёж = платёж,
            Заметка = срок.Примечание ?? string.Empty,
            История = new СлужбаСроков(база).История(срок.Ид).OrderByDescending(о => о.Дата)
                .Select(о => new СтрокаОтметки(о.Дата.ToString("dd.MM.yyyy"),
                    о.СталоДо is { } до ? "следующий до " + до.ToString("dd.MM.yyyy")
                        : о.Км is { } км ? "на " + СлужбаСроков.Км(км) : "сделано",
                    о.Примечание ?? string.Empty)).ToList(),
            ЕстьМашина = срок.МашинаИд is not null,
        };
    }

    /// <summary>
    /// Picks the noun form for a count: 1, 21 and 101 take the first form; 2–4 and 22–24 the
    /// second; 0, 5–20 and 11–14 in any hundred the third. Negative counts are treated by their
    /// absolute value.
    /// </summary>
    private static string Склонить(int число, string один, string два, string пять)
    {
        var к = Math.Abs(число) % 100;
        return к is >= 11 and <= 14
            ? пять
            : (к % 10) switch
            {
                1 => один,
                2 or 3 or 4 => два,
                _ => пять,
            };
    }
}
