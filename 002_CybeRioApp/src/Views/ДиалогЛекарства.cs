/*
 * Builds three dialogs for one family medicine record: its card for creating or editing, a
 * purchase entry, and a recount of the stock. Each dialog first opens a short-lived context, reads
 * what the form needs and disposes it before the form is shown. On submit, a fresh context is
 * opened and the parsed input goes to СлужбаСемьи. The submit callback returns null when
 * everything succeeded, or a message text from a failed parse or from the service's objections.
 */
using System.Globalization;
using Avalonia.Controls;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Мессенджер;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

/// <summary>Карточка лекарства семьи, купленное и пересчёт запаса.</summary>
internal static class ДиалогЛекарства
{
    /// <summary>
    /// A failed result becomes one string, with all objection texts joined by spaces. Success gives
    /// null, which the submit callbacks pass on to mean "no error".
    /// </summary>
    private static string? Беда(ИтогЗаписи итог) =>
        итог.Удалось ? null : string.Join(" ", итог.Возражения.Select(в => в.Текст));

    /// <summary>
    /// Accepts both "0.5" and "0,5": dots become commas before parsing with ru-RU rules, where the
    /// comma is the decimal separator. Null or blank text fails to parse.
    /// </summary>
    private static bool Число(string? текст, out decimal число) =>
        decimal.TryParse((текст ?? string.Empty).Trim().Replace('.', ','),
            NumberStyles.Number, CultureInfo.GetCultureInfo("ru-RU"), out число);

    /// <summary>
    /// Shows up to two decimals and drops trailing zeros, so 1.50 shows as "1,5" and 2 shows as
    /// "2".
    /// </summary>
    private static string Показать(decimal число) => число.ToString("0.##", CultureInfo.GetCultureInfo("ru-RU"));

    /// <summary>Карточка лекарства, новая или правка; пока форма открыта, база не держится.</summary>
    public static async Task<bool> Карточка(Func<КонтекстБазы> контекст, Guid человекИд, Guid? ид)
    {
        ЛекарствоСемьи? л = null;
        decimal? запас = null;
        List<(Guid Ид, string Название)> статьи = [];
        using (var база = контекст())
        {
            // If no record with this id exists, л stays null and the dialog behaves as if a new
            // medicine is being created.
            if (ид is { } и)
            {
                л = база.ЛекарстваСемьи.AsNoTracking().FirstOrDefault(x => x.Ид == и);
                // The stock is computed for today rather than read as stored, and it prefills the
                // "remaining now" field.
                if (л is not null) запас = СлужбаСемьи.Запас(л, DateOnly.FromDateTime(DateTime.Today)).Сейчас;
            }

            // Offered articles are the non-archived children of the parents branch, ordered by
            // Порядок and then by name. Without that branch the list is empty.
            if (СлужбаСемьи.ВеткаРодители(база) is { } ветка)
                статьи = база.Статьи.AsNoTracking().Where(с => с.РодительИд == ветка.Ид && !с.Архивная)
                    .OrderBy(с => с.Порядок).ThenBy(с => с.Название).Select(с => new { с.Ид, с.Название })
                    .AsEnumerable().Select(с => (с.Ид, с.Название)).ToList();
            else статьи = [];
            // If the medicine's own article is not in the list, it is appended by name so the
            // current choice can still be selected.
            if (л?.СтатьяИд is { } своя && статьи.All(с => с.Ид != своя) &&
                база.Статьи.AsNoTracking().Where(с => с.Ид == своя).Select(с => с.Название).FirstOrDefault()
                    is { } имяСтатьи) статьи.Add((своя, имяСтатьи));
        }

        var форма = new Форма();
        var название = форма.Текст("Что", л?.Название, "Лозап 50, тест-полоски");
        var вДень = форма.Число("По сколько в день", л is null ? "1" : Показать(л.ВДень), "1, 0,5, 2");
        var вУпаковке = форма.Число("Сколько в упаковке", л?.ВУпаковке.ToString(), "30");
        // запас is set whenever л is non-null, because both are assigned in the same branch.
        var осталось = форма.Число("Сколько осталось сейчас", л is null ? null : Показать(запас!.Value),
            "17");
        var заДней = форма.Число("Напомнить за, дней", л?.ЗаДней.ToString() ?? "4", "4");
        // Entry 0 is the fixed «Лекарства» item and stands for no article id; entry i maps to
        // статьи[i - 1]. An article that is not found gives FindIndex −1, plus 1 is 0, so the
        // default entry is selected.
        var статья = форма.Выбор("Статья покупок",
            ["«Лекарства»", .. статьи.Select(с => с.Название)],
            л?.СтатьяИд is { } си ? Math.Max(0, статьи.FindIndex(с => с.Ид == си) + 1) : 0);
        форма.Пояснение(
            "Запас убывает сам — по сколько в день; «Купил…» добавляет упаковки. Программа напомнит " +
            "заранее — в «Сроках» появится «Купить …» к дню, когда запас кончится.");
        return await форма.Показать(л?.Название ?? "Лекарство", "Записать", () =>
        {
            // Checks run in field order, and the first failure is the message returned. A database
            // context is opened only after all four fields parse.
            if (!Число(вДень.Text, out var д)) return "По сколько в день — числом: «1», «0,5», «2».";
            if (!int.TryParse(вУпаковке.Text?.Trim(), out var упк)) return "Сколько в упаковке — числом: «30».";
            if (!Число(осталось.Text, out var остаётся))
                return "Сколько осталось — числом: «17» (пересчитайте таблетки).";
            if (!int.TryParse(заДней.Text?.Trim(), out var за)) return "Напомнить за — числом дней: «4».";
            using var база = контекст();
            var данные = new ДанныеЛекарства(название.Text ?? string.Empty, д, упк, остаётся, за,
                статья.SelectedIndex <= 0 ? null : статьи[статья.SelectedIndex - 1].Ид, л?.Примечание);
            var сегодня = DateOnly.FromDateTime(DateTime.Today);
            var служба = new СлужбаСемьи(база);
            return Беда(л is null
                ? служба.СоздатьЛекарство(человекИд, данные, сегодня)
                : служба.ИзменитьЛекарство(л.Ид, данные, сегодня));
        });
    }

    /// <summary>«Купил упаковку» (или сколько взял): запас, заметка о покупке, расход в ленту.</summary>
    public static async Task<bool> Купил(Func<КонтекстБазы> контекст, Guid ид)
    {
        ЛекарствоСемьи л;
        List<СчётДляБота> счета;
        int знаков;
        using (var база = контекст())
        {
            л = база.ЛекарстваСемьи.AsNoTracking().First(x => x.Ид == ид);
            // The accounts are read once. The submit callback indexes into this same list, so its
            // order must match the choice list.
            счета = ПодборДляБота.ХодовыеСчета(база, 30);
            // The base currency's decimal places, or 2 if there is none, set how the entered sum
            // is parsed.
            знаков = new СлужбаКурсов(база).Базовая?.ЗнаковПослеЗапятой ?? 2;
        }

        var форма = new Форма();
        var дата = форма.Дата("Когда", DateTime.Today);
        var упаковок = форма.Число("Упаковок", "1", "1");
        var сумма = форма.Число("Сколько заплатили", null, "пусто — только запас");
        var счёт = форма.Выбор("Со счёта", [.. счета.Select(с => с.Название)], 0);
        форма.Пояснение($"В упаковке — {л.ВУпаковке}: запас пополнится. С суммой — запишется расход " +
                        $"«{л.Название}» в ленту, с проектом человека; " +
                        "без суммы (купил брат, выдали в поликлинике) — только запас.");
        return await форма.Показать($"Купил — {л.Название}", "Записать", () =>
        {
            if (!int.TryParse(упаковок.Text?.Trim(), out var у)) return "Упаковок — числом: «2».";
            // The sum stays 0 when the field is empty, which means only the stock is updated.
            long с = 0;
            var текст = сумма.Text?.Trim() ?? string.Empty;
            // Text that is not a valid sum is rejected, and so is a negative amount.
            if (текст.Length > 0 && (!Деньги.Разобрать(текст, знаков, out с) || с < 0))
                return $"«{текст}» — не сумма: «1200» или «1 250,50».";
            // This check guarantees that the account lookup below only runs on a non-empty list.
            if (с > 0 && счета.Count == 0)
                return "Нет счёта, с которого платить, — заведите его в «Счетах» или оставьте сумму пустой.";
            using var база = контекст();
            // A zero sum passes no account. A SelectedIndex of −1 is clamped to the first account.
            return Беда(new СлужбаСемьи(база).Купил(
                ид, DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today), у,
                с <= 0 ? null : счета[Math.Max(0, счёт.SelectedIndex)].Ид, с));
        });
    }

    /// <summary>Пересчитали запас: сколько осталось сейчас, срок покупки сдвигается следом.</summary>
    public static async Task<bool> Осталось(Func<КонтекстБазы> контекст, Guid ид)
    {
        ЛекарствоСемьи л;
        using (var база = контекст())
            л = база.ЛекарстваСемьи.AsNoTracking().First(x => x.Ид == ид);

        var форма = new Форма();
        // Prefills the field with today's computed stock, so an unchanged submit keeps the same
        // amount.
        var сколько = форма.Число("Осталось сейчас",
            Показать(СлужбаСемьи.Запас(л, DateOnly.FromDateTime(DateTime.Today)).Сейчас), "17");
        форма.Пояснение("Пересчитали таблетки — впишите, сколько есть: срок «Купить …» сдвинется следом.");
        return await форма.Показать($"Осталось — {л.Название}", "Записать", () =>
        {
            if (!Число(сколько.Text, out var есть)) return "Сколько осталось — числом: «17».";
            using var база = контекст();
            return Беда(new СлужбаСемьи(база).Осталось(ид, есть, DateOnly.FromDateTime(DateTime.Today)));
        });
    }
}
