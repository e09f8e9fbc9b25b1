using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media.Imaging;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Справка по машине — всё, что есть о ней по данным: неизменное, одометр со «сколько в день» и
/// сроки, со ссылкой к каждому. Мнений о том, что «пора менять», приложение здесь не задаёт:
/// показывается быль, решение остаётся за человеком. <paramref name="сегодня"/> передаётся
/// снаружи, чтобы сроки считались от того же дня, что и остальной экран.
/// </summary>
public sealed class СправкаМашины
{
    /// <summary>Включены ли картинки в разделах (настройка).</summary>
    public bool Картинки { get; init; }

    public string Кузов { get; init; } = string.Empty;

    public string Цвет { get; init; } = string.Empty;

    public required Guid Ид { get; init; }
    public required string Заголовок { get; init; }
    public required string Подзаголовок { get; init; }
    public required string Пробег { get; init; }
    public required string ДатаПробега { get; init; }
    public required string ВСреднем { get; init; }
    public required IReadOnlyList<СтрокаСрока> Сроки { get; init; }
    public required IReadOnlyList<СтрокаПробега> История { get; init; }
    /// <summary>Фото машины: черновой рисунок показывается, только если фото нет вовсе (ПоказатьФото — обратное условие).</summary>
    public Bitmap? Фото { get; init; }

    /// <summary>
    /// Exactly one of the drawing or the photo can show, and neither shows when pictures are off.
    /// </summary>
    public bool ПоказатьРисунок => Картинки && Фото == null;

    public bool ПоказатьФото => Картинки && Фото != null;

    /// <summary>Считано ли всё владение, без верхней границы.</summary>
    public bool ИтогВладения { get; init; }

    public string СтоимостьВсего { get; init; } = string.Empty;

    public string СтоимостьВМесяц { get; init; } = string.Empty;

    public string СтоимостьНаКм { get; init; } = string.Empty;
    public string Проехала { get; init; } = string.Empty;
    public IReadOnlyList<СтрокаТратМашины> Траты { get; init; } = [];

    public string Потеря { get; init; } = string.Empty;
    public string РасходТоплива { get; init; } = string.Empty;

    /// <summary>«За эти километры N без литров» — подсказка, что расход может быть занижен.</summary>
    public string ПодсказкаРасхода { get; init; } = string.Empty;

    public string ОткудаТраты { get; init; } = string.Empty;

    /// <summary>Из чего складывается итог: траты и потеря стоимости. Пустая строка без потери.</summary>
    public string СоставИтога { get; init; } = string.Empty;

    public bool ЕстьПодсказкаРасхода => ПодсказкаРасхода.Length > 0;

    /// <summary>Итог текстом: за всё время, в месяц и на километр, расход топлива и подсказка к нему.</summary>
    public string ТекстИтога()
    {
        // The first line is always there, and the lines after it are added only when they have
        // content.
        List<string> строки =
        [
            $"За всё время ({Проехала}) — {СтоимостьВсего}"
                + (СоставИтога.Length > 0 ? $": {СоставИтога}." : ".")
        ];

        // The per-km value joins the text only when it is a computed estimate starting with "≈".
        // The explanation of why there is none is left out.
        string месяц = string.Join(" · ", new[] { СтоимостьВМесяц, СтоимостьНаКм.StartsWith('≈') ? СтоимостьНаКм : string.Empty }
            .Where(х => х.Length > 0));
        if (месяц.Length > 0)
            строки.Add(месяц);

        // This field holds either the computed consumption or the reason it is missing. Only the
        // computed line carries this prefix.
        if (РасходТоплива.StartsWith("Расход топлива:"))
        {
            строки.Add(РасходТоплива);
        }

        if (ЕстьПодсказкаРасхода)
        {
            строки.Add(ПодсказкаРасхода);
        }

        return string.Join("\n", строки);
    }

    /// <summary>Заголовок блока по тратам — по смыслу чисел: «итог владения» — это всё владение, иначе — отрезок.</summary>
    public string ЗаголовокСтоимости => ИтогВладения ? "ИТОГ ВЛАДЕНИЯ" : "ВО ЧТО ОБХОДИТСЯ";

    public bool ЕстьТраты => Траты.Count > 0;

    /// <summary>Считать нечего ни за какой отрезок: у трат нет источника, у машины нет счёта для её стоимости.</summary>
    public bool ТратНет { get; init; }

    public bool ЕстьПотеря => Потеря.Length > 0;

    public bool ЕстьВСреднем => ВСреднем.Length > 0;

    public bool ЕстьСроки => Сроки.Count > 0;

    public bool ЕстьИстория => История.Count > 0;

    /// <summary>
    /// Собирает справку; null — машины с таким идом нет.
    /// <paramref name="отрезок"/>: 0 — последние три месяца, 2 — с начала владения, иначе — последние двенадцать месяцев.
    /// <paramref name="итог"/> — считать всё владение без верхней границы, как и для архивной машины.
    /// </summary>
    public static СправкаМашины? Собрать(CybeRio.Data.КонтекстБазы база, Guid ид, DateOnly сегодня, int отрезок = 1,
        bool итог = false)
    {
        Машина? машина = база.Машины.AsNoTracking().Include(м => м.Счёт).Include(м => м.Проект)
            .FirstOrDefault(м => м.Ид == ид);
        // The rest of the view is never built for an unknown id.
        if (машина == null) return null;
        СлужбаГаража чтение = new(база);
        IReadOnlyList<ПробегМашины> пробег = чтение.Пробег(ид);
        ПробегМашины? последний = пробег.FirstOrDefault();

        List<СтрокаСрока> сроки = new СлужбаСроков(база).Список(сегодня, false)
            .Where(с => с.Срок.МашинаИд == ид)
            .Select(с => new СтрокаСрока(с.Срок.Ид, с.Срок.Название, СправкаСрока.Значок(с.Срок.Вид), string.Empty,
                с.Когда, с.Тон, с.Срок.Архивный)).ToList();

        List<СтрокаПробега> строки = пробег.Select((п, i) =>
        {
            // The history is read newest first, so each reading is compared with the one after it,
            // which is older. For example, 52 300 km after 51 800 km gives "+500" with the older
            // reading's date. The oldest reading gets no difference.
            string разница = i + 1 < пробег.Count
                ? $"+{СлужбаСроков.Км(п.Км - пробег[i + 1].Км)} с {пробег[i + 1].Дата:dd.MM}" : string.Empty;
            return new СтрокаПробега(п.Ид, п.Дата.ToString("dd.MM.yyyy"), СлужбаСроков.Км(п.Км), разница);
        }).ToList();

        string скорость;
        СкоростьПробега? темп = чтение.Скорость(ид, сегодня);
        // Km per day times 30.4, about the average number of days in a month, gives a monthly
        // figure. For example, 40 km a day shows as 1 216 km a month. The line stays empty when no
        // rate can be worked out, and that hides the block.
        скорость = темп is not null
            ? $"в среднем {СлужбаСроков.Км((long)Math.Round(темп.КмВДень * 30.4))} в месяц" : string.Empty;

        // подзаголовок: госномер, вещь, проект трат, архив
        List<string> подпись = [];
        if (машина.Госномер is { } номер) подпись.Add(номер);
        if (машина.Счёт is { } вещь) подпись.Add($"вещь — «{вещь.Название}»");
        if (машина.Проект is { } проект) подпись.Add($"траты — проект «{проект.Название}»");
        if (машина.Архивная) подпись.Add("в архиве");

        // Сводка (итог) и архивная машина — по всему владению без верхней границы; иначе
        // срез — последние двенадцать месяцев / три месяца / с начала владения
        bool всё = итог || машина.Архивная;
        // Subtracting the months and then adding one day makes the window end on and include
        // today, so it spans exactly three or twelve months. The period is ignored when the whole
        // ownership is counted.
        DateOnly с = отрезок switch
        {
            0 => сегодня.AddMonths(-3).AddDays(1),
            2 => РасчётСтоимостиМашины.Начало(база, ид, сегодня),
            _ => сегодня.AddMonths(-12).AddDays(1),
        };
        // An archived car is always costed over its whole ownership, whatever period was asked
        // for.
        СтоимостьМашины стоимость = всё
            ? РасчётСтоимостиМашины.ИтогВладения(база, ид, сегодня) : РасчётСтоимостиМашины.Посчитать(база, ид, с, сегодня);

        ЕдиницаУчёта? валюта = new СлужбаКурсов(база).Базовая;
        // Without a base currency, two decimals are used and no symbol is shown. A currency with
        // an empty symbol shows its code instead.
        int знаков = валюта?.ЗнаковПослеЗапятой ?? 2;
        string символ = валюта is { } базовая
            ? базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код
            : string.Empty;
        string Сумма(long сумма) => Деньги.Показать(сумма, знаков) + " " + символ;
        // When the total is zero or negative the share is empty, which avoids dividing by zero.
        string Доля(long сумма, long всего) =>
            всего <= 0 ? string.Empty : $"{(double)сумма / всего:P0}".Replace(" %", "%");

        // по статьям: первые пять как есть, остальное одной строкой «прочее»
        List<СтрокаТратМашины> статьи = [.. стоимость.ПоСтатьям.Take(5).Select(х => new СтрокаТратМашины(х.Название, Сумма(х.Сумма), Доля(х.Сумма, стоимость.Траты)))];
        long остальное = стоимость.ПоСтатьям.Skip(5).Sum(х => х.Сумма);
        if (остальное > 0) статьи.Add(new("прочее", Сумма(остальное), Доля(остальное, стоимость.Траты)));

        string наКилометр = стоимость.НаКм is { } наКм
            ? $"≈ {Деньги.Показать(наКм, знаков)} {символ} на километр"
              + (стоимость.ПримечаниеКм is { } примечание ? $" ({примечание})" : string.Empty)
            : стоимость.ПочемуНетКм ?? string.Empty;

        // потеря стоимости из переоценок добавляется (+) или вычитается (−); без неё — пустая строка
        string? потеря = стоимость.ПотеряСтоимости != 0
            ? стоимость.ПотеряСтоимости > 0
                ? $"Подешевела на {Сумма(стоимость.ПотеряСтоимости)} — по переоценкам вещи; это тоже стоимость владения"
                : $"Подорожала на {Сумма(-стоимость.ПотеряСтоимости)} — по переоценкам вещи; вычтено из итога"
            : string.Empty;
        // расход топлива — по литрам этой машины; иначе — почему его нет
        string? расходТоплива = стоимость.НаСтоКм is { } наСто
            ? $"Расход топлива: {наСто:0.0} л на 100 км — {стоимость.Литров:0.#} л"
              + (стоимость.ЛитровВозвратов > 0 ? $" (за вычетом возвратов {стоимость.ЛитровВозвратов:0.##} л)" : string.Empty)
              + $" на {СлужбаСроков.Км(стоимость.КмТоплива!.Value)}"
            : стоимость.ПочемуНетРасхода;
        // The hint appears only when consumption was computed and some records for those
        // kilometres have no litres. A single record gets its own singular wording.
        string? подсказкаРасхода = стоимость.НаСтоКм is not null && стоимость.БезЛитров > 0
            ? стоимость.БезЛитров == 1
                ? $"За эти километры ещё 1 запись {стоимость.СтатьиБезЛитров} без литров: если это заправка, расход занижен — укажите в ней литры (количество, мера «л»)."
                : $"За эти километры ещё {стоимость.БезЛитров} {Расписание.Склонить(стоимость.БезЛитров, "запись", "записи", "записей")} {стоимость.СтатьиБезЛитров} без литров: если это заправки, расход занижен — укажите в них литры (количество, мера «л»)."
            : string.Empty;
        // When there is a reason for having no spending, it replaces the whole explanation of what
        // counts as spending.
        string откуда = стоимость.ПочемуНетТрат ?? "Траты — " + стоимость.Откуда + ": топливо, страховки, ТО, налоги, штрафы. Покупка и продажа машины, тело кредита — не траты.";

        // This is true when the mileage was measured over other dates than the cost period, and
        // then both ranges are printed.
        bool другиеДаты = стоимость.КмС is { } кмС && стоимость.КмПо is { } кмПо
            && (кмС != стоимость.С || кмПо != стоимость.По);

        bool картинки = Настройки.КартинкиВРазделах.Включены(база);
        // The total shows "—" only when there is no spending and no change in value. The monthly
        // line is empty when the total is zero. The photo is opened only when pictures are
        // enabled.
        return new СправкаМашины
        {
            Ид = ид,
            Картинки = картинки,
            Кузов = машина.Кузов,
            Цвет = машина.Цвет,
            Фото = картинки ? ФотоМашины.Открыть(ид, чтение.Фото(ид), 800) : null,
            ИтогВладения = всё,
            СоставИтога = стоимость.ПотеряСтоимости != 0 && стоимость.ПочемуНетТрат == null
                ? $"траты {Сумма(стоимость.Траты)} " + (стоимость.ПотеряСтоимости > 0
                    ? $"+ потеря стоимости {Сумма(стоимость.ПотеряСтоимости)}"
                    : $"− подорожала на {Сумма(-стоимость.ПотеряСтоимости)}")
                : string.Empty,
            СтоимостьВсего = стоимость.ПочемуНетТрат != null && стоимость.ПотеряСтоимости == 0 ? "—" : Сумма(стоимость.Всего),
            ТратНет = стоимость.ПочемуНетТрат != null && машина.СчётИд == null,
            СтоимостьВМесяц = стоимость.Всего == 0 ? string.Empty : $"≈ {Сумма(стоимость.ВМесяц)} в месяц",
            // Стоимость километра — ориентировочная («≈»); без трат при известном пробеге не показывается.
            СтоимостьНаКм = стоимость.Всего == 0 && стоимость.Км is not null
                ? string.Empty
                : наКилометр,
            Проехала = стоимость.Км is { } км
                ? (другиеДаты
                    ? $"{стоимость.С:dd.MM.yyyy} — {стоимость.По:dd.MM.yyyy} · проехала {СлужбаСроков.Км(км)} с {стоимость.КмС:dd.MM.yyyy} по {стоимость.КмПо:dd.MM.yyyy}"
                    : $"проехала {СлужбаСроков.Км(км)} · {стоимость.С:dd.MM.yyyy} — {стоимость.По:dd.MM.yyyy}")
                : $"{стоимость.С:dd.MM.yyyy} — {стоимость.По:dd.MM.yyyy}",
            Траты = статьи,
            Потеря = потеря!,
            РасходТоплива = расходТоплива ?? string.Empty,
            ПодсказкаРасхода = подсказкаРасхода ?? string.Empty,
            ОткудаТраты = откуда,
            Заголовок = машина.Название,
            Подзаголовок = string.Join(" · ", подпись),
            Пробег = последний is null ? "пробег не внесён" : СлужбаСроков.Км(последний.Км),
            ДатаПробега = последний is not null ? $"на {последний.Дата:dd.MM.yyyy}" : "внесите число с одометра кнопкой «Пробег…»",
            ВСреднем = скорость,
            Сроки = сроки,
            История = строки,
        };
    }
}
