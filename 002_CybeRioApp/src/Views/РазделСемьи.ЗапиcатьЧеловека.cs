/*
 * Opens the card for adding or editing a family member. One context is used to read the person, a
 * default colour, the photo, the sorted shop and contact names and the project choices, and it is
 * closed before any form is shown. Parents and students are handed to their own cards. Every other
 * role gets a child form, whose confirm callback checks each field before it calls
 * ЗаписатьЧеловека and passes the result to ПослеЗаписи.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.Input;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;
namespace CybeRio.App.Views;

public partial class РазделСемьи
{
    /// <summary>Добавить или сменить человека: <paramref name="ид"/> — кого открыть, или null — для новой карточки.</summary>
    private async Task ЗапиcатьЧеловека(Guid? ид)
    {
        // With no model there is no context to read from, so nothing opens.
        if (Модель is not { } модель) return;
        List<string> места, люди;
        string? место = null, врач = null;
        string цвет;
        byte[]? фото;
        IReadOnlyList<ПроектНаВыбор> проекты;
        ЧеловекСемьи? ч;
        using (var ctx = модель.СоздатьКонтекст())
        {
            // A null ид gives no person, so the role, colour and project list come from the
            // model's current role.
            ч = ид is { } й ? ctx.ЛюдиСемьи.AsNoTracking().FirstOrDefault(x => x.Ид == й) : null;
            var роль = ч?.Роль ?? модель.Роль;
            // The default colour cycles through the palette by how many people already have this
            // role: with 2 such people and 6 colours, entry 2 is used.
            цвет = ч?.Цвет ?? СлужбаСемьи.Цвета[ctx.ЛюдиСемьи.Count(x => x.Роль == роль) % СлужбаСемьи.Цвета.Count];
            фото = ч is null ? null : new СлужбаСемьи(ctx).Фото(ч.Ид);
            места = ctx.Магазины.AsNoTracking().OrderBy(м => м.Название).Select(м => м.Название).ToList();
            люди = ctx.Контакты.AsNoTracking().OrderBy(к => к.Название).Select(к => к.Название).ToList();
            проекты = new СлужбаСемьи(ctx).ПроектыНаВыбор(ч?.Ид, ч?.Роль ?? модель.Роль);
            if (ч?.МестоИд is { } мид) место = ctx.Магазины.AsNoTracking().Where(x => x.Ид == мид).Select(x => x.Название).FirstOrDefault();
            if (ч?.ВрачИд is { } вид) врач = ctx.Контакты.AsNoTracking().Where(x => x.Ид == вид).Select(x => x.Название).FirstOrDefault();
            // For a student, the contact name from КонтактИд is put in the same врач slot and
            // replaces any doctor name.
            if (ч is { Роль: РольВСемье.Ученик } && ч.КонтактИд is { } пид)
                врач = ctx.Контакты.AsNoTracking().Where(x => x.Ид == пид).Select(x => x.Название).FirstOrDefault();
        }
        var рольЧеловека = ч?.Роль ?? модель.Роль;
        // Parents and students return after their own card. Any other role falls through to the
        // form below.
        switch (рольЧеловека)
        {
            case РольВСемье.Родитель: await КарточкаРодителя(модель, ч, места, люди, место, врач, цвет, фото, проекты); return;
            case РольВСемье.Ученик: await КарточкаУченика(модель, ч, места, люди, место, врач, цвет, фото, проекты); return;
        }
        var форма = new Форма { Над = TopLevel.GetTopLevel(this) };
        var имя = форма.Текст("Имя", ч?.Название, "Маша");
        var лицо = форма.Своё("Кружок", new РедакторЛица(имя, цвет, фото, () => TopLevel.GetTopLevel(this)));
        var рождение = форма.Дата("День рождения", ч?.ДатаРождения?.ToDateTime(TimeOnly.MinValue));
        var учёба = форма.Подсказки("Сад или школа", места, место, "Школа № 12 — по желанию");
        var класс = форма.Число("Класс", ч?.Класс?.ToString(), "посчитается сам");
        форма.Пояснение("Класс считается по дню рождения и растёт каждый сентябрь; впишите свой, если иначе.");
        var проект = ПолеПроекта(форма, имя, ч, проекты, СлужбаСемьи.Папка(рольЧеловека), "траты");
        // Кармана нет — флажок заведёт его сам (тратам положен СЧЁТ, чтобы их учесть).
        var карман = ч?.СчётИд is null ? форма.Галка("", false) : null;
        var сроки = new List<(ШаблонСрока шаблон, CheckBox галка)>();
        // Deadline ticks appear only on a new card. When editing, an empty list is sent.
        if (ч is null)
        {
            форма.Пояснение("Сроки — программа напомнит заранее (поправить можно потом):");
            foreach (var c in СлужбаСемьи.СрокиРебёнка)
                сроки.Add((c, форма.Галка($"{c.Название} — раз в {c.КаждыеМесяцев} мес.", c.Отмечен)));
        }
        Guid? записан = null;
        if (await форма.Показать(ч is null ? "Ребёнок" : ч.Название, "Записать", () =>
        {
            // The checks run in order, and the first one that fails returns its message, so
            // nothing is written until every field parses.
            if (!лицо.Готово(out var цветКружка, out var фотоКружка, out var текст2)) return текст2;
            if (!рождение.Дата(out var день, out var текст)) return текст;
            if (!учёба.Список(out var структура, out var учёбаТекст)) return учёбаТекст;
            if (!класс.Дробь(out var дробь, out var классТекст)) return классТекст;
            var (название, пнт) = проект.Выбранный();
            if (название is not null)
                if (пнт == формаПоНазванию) пнт = ПоискПроекта.Разобрать(название)?.Папка;   // новая — по её папке
                else название = null;   // в папке «Без дела» и так примут: ни файла, ни кавычек
            // A URL is read only when a project or folder is set. Otherwise https is null, and the
            // flag argument after it is false.
            var (https, proтекст) = пнт is not null || название is not null ? проект.Url("траты").HTTPS() : (null, null);
            // Only ticked deadlines are passed. The pocket flag is true only when the checkbox
            // exists and is checked.
            записан = модель.ЗаписатьЧеловека(ч, new ДанныеРебёнка(
                имя.Получить(), цветКружка, фотоКружка, день, null, RoleKind.Concern, структура, STATION.FITNESS, null, название, пнт,
                https, false, https is not null,
                сроки.Where(с => с.галка.IsChecked == true).Select(с => с.шаблон).ToList(),
                false, null, null, null, null, null, карман?.IsChecked == true, дробь));
            return null;
        })) ПослеЗаписи(записан);
    }
}
