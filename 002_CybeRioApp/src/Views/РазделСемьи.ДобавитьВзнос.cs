/*
 * Dialog handlers for the family section. They record a contribution to the family pot for the
 * selected person, issue pocket money, record an expense from a class fund with receipt files, and
 * let the user pick those receipt files. Each async handler reads its data through one context and
 * builds a Форма. The form's callback checks the input and then writes through a service on a
 * second, fresh context. When Показать returns true, ПослеЗаписи(ч.Ид) runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CybeRio.App.Views;

public partial class РазделСемьи : UserControl
{
    async void ДобавитьВзнос()
    {
        // With no model or no selected row, the handler returns before any context is opened.
        if (Модель?.Выбранная is not { } строка)
            return;
        using var контекст = Модель.СоздатьКонтекст();
        var ч = контекст.ЛюдиСемьи.AsNoTracking().First(x => x.Ид == строка.Ид);
        // The choice list at 34 is built from this same list in the same order, so
        // счета[откуда.SelectedIndex] at 48 is the account the user saw.
        var счета = CybeRio.Data.Мессенджер.ПодборДляБота.ХодовыеСчета(контекст, 30)
            .Where(с => с.ЧерезЦентрализованного).ToList();
        var контакты = контекст.Контакты.AsNoTracking().Where(к => к.Вид == ВидКонтакта.Человек).OrderBy(к => к.Название).Select(к => к.Название)
            .ToList();
        int знаков = Знаков(контекст);
        var форма = new Форма();
        var дата = форма.Дата("Когда", DateTime.Today);
        var сколько = форма.Число("Сколько", null, "10000");
        var кто = форма.Подсказки("Кто внёс", контакты, null, "брат, сестра — пусто, если вы");
        var откуда = форма.Выбор("Со своего счёта", [.. счета.Select(с => с.Название)], 0);
        форма.Пояснение("Внёс родственник — запишется доходом котла с его именем. Вносите вы — оставьте «Кто» пустым: перевод со своего счёта.");
        // The checks run in order: parse the amount, require it above zero, require a chosen
        // account. Only after all three pass is a second context opened for the write.
        if (await форма.Показать($"Взнос — {ч.Название}", "Записать", () =>
        {
            if (Сумма(сколько, знаков, out long копейки) is { } беда)
                return беда;
            if (копейки <= 0)
                return ЧекСколькоМеньше;
            if (откуда.SelectedIndex < 0)
                return ЧекСчётНеВыбран;
            // The trimmed name sets the income label: "брат" gives "взнос в котёл: брат", while an
            // empty or all-space entry falls back to the person's own name.
            string? имя = кто.Текст?.Trim();
            using var контекст2 = Модель.СоздатьКонтекст();
            var результат = new СлужбаКассы(контекст2).Внести(
                DateOnly.FromDateTime(дата.SelectedDate is { } d ? d.Date : DateTime.Today),
                копейки, счета[откуда.SelectedIndex].Ид, src: 1,
                приход: имя is { Length: > 0 } ? $"взнос в котёл: {имя}" : $"взнос в котёл: {ч.Название}");
            return Беда(результат);
        }))
            ПослеЗаписи(ч.Ид);
    }

    async void ДобавитьКарманные()
    {
        if (Модель?.Выбранная is not { } строка)
            return;
        using var контекст = Модель.СоздатьКонтекст();
        var ч = контекст.ЛюдиСемьи.AsNoTracking().First(x => x.Ид == строка.Ид);
        // An id that points to a missing account is cleared only on this untracked copy. Nothing
        // is saved, but it sends the flow into the create-account branch.
        if (ч.СчётИд is { } карман && !контекст.Счета.AsNoTracking().Any(с => с.Ид == карман))
            ч.СчётИд = null; // нет счёта — карманные выдавать некуда
        var счета = CybeRio.Data.Мессенджер.ПодборДляБота.ХодовыеСчета(контекст, 30)
            .Where(с => с.Ид != ч.СчётИд).ToList(); // и не свой — карманные выдают с общего
        int знаков = Знаков(контекст);
        // When the person has no account, this branch only creates a НаличныеАвто account tied to
        // the person (Завести = ч.Ид) and returns. Pocket money is issued on a later run of the
        // handler.
        if (ч.СчётИд is null)
        {
            var name = new Форма();
            var имя = name.Текст("Название счёта", $"Карман {СлужбаСемьи.ВРодительном(ч.Название)}", null);
            name.Пояснение("Свой счёт ребёнка рядом с «Наличными»: выдача — переводом, траты ребёнок может писать сам — боту в мессенджере со своим счётом.");
            if (await name.Показать($"Карманные — {ч.Название}", "Завести", () =>
            {
                using var контекстСчёта = Модель.СоздатьКонтекст();
                var r = new СлужбаСчетов(контекстСчёта).Создать(new КарточкаСчёта
                {
                    Название = имя.Text?.Trim() ?? "", Вид = ВидСчёта.НаличныеАвто,
                    Завести = ч.Ид, Ведёт = КтоНеЯ.Ведёт,
                });
                return Беда(r);
            }))
                ПослеЗаписи(ч.Ид);
            return;
        }
        // With no source accounts, the handler stops here instead of showing an empty choice list.
        if (счета.Count == 0)
        {
            await РазделСроков.Сказать("Нет счетов", "Заведите счёт, с которого выдаёте, — в «Счетах».");
            return;
        }
        var форма = new Форма();
        var дата = форма.Дата("Когда", DateTime.Today);
        var сколько = форма.Число("Сколько", null, "1000");
        var откуда = форма.Выбор("Со счёта", [.. счета.Select(с => с.Название)], 0);
        if (await форма.Показать($"Выдать карманные — {ч.Название}", "Выдать", () =>
        {
            if (Сумма(сколько, знаков, out long копейки) is { } беда)
                return беда;
            if (копейки <= 0)
                return ЧекСколькоМеньше;
            if (откуда.SelectedIndex < 0)
                return ЧекСчётНеВыбран;
            using var контекст2 = Модель.СоздатьКонтекст();
            var результат = new СлужбаСчетов(контекст2).ВыдатьКарманные(
                DateOnly.FromDateTime(дата.SelectedDate is { } d ? d.Date : DateTime.Today),
                checked((int)копейки), ч.Ид, КарманныеЧерез.Счёт, счета[откуда.SelectedIndex].Ид);
            return Беда(результат);
        }))
            ПослеЗаписи(ч.Ид);
    }

    static string? ЗаписатьТратуИзКассы(КассаМодель касса, КассаКласса своя, TextBox сумма, int знаков,
        ComboBox сбор, List<СборКассы> сборы, CalendarDatePicker когда, List<Статья> статьи, ComboBox статья,
        TextBox что, List<(string, byte[])> чеки, ref string? чекНеПриложен)
    {
        if (Сумма(сумма, знаков, out long копейки) is { } беда)
            return беда;
        if (копейки <= 0)
            return "Сколько потратили — больше нуля.";
        // Item 0 of the fund list stands for no fund, so the indexes shift by one: SelectedIndex 2
        // maps to сборы[1], and 0 or -1 maps to null.
        Guid? сборИд = сбор.SelectedIndex <= 0 ? null : сборы[сбор.SelectedIndex - 1].Ид;
        var день = DateOnly.FromDateTime(когда.SelectedDate is { } d ? d : DateTime.Today);
        // The undo-journal scope opens before the context and is disposed after it. It encloses
        // both the expense and its attachments.
        using (ЖурналОтмены.Начать("трата из кассы"))
        using (var контекст = касса.СоздатьКонтекст())
        {
            var итог = new СлужбаКассы(контекст).Трата(своя.Ид, сборИд, день, копейки,
                статьи[Math.Max(0, статья.SelectedIndex)].Ид, что.Text);
            // Receipts are attached only to a successfully written record. Their failures go to
            // чекНеПриложен and do not change the returned expense result.
            if (итог.Удалось && итог.Запись is { } запись)
            {
                try
                {
                    var вложения = new СлужбаВложений(контекст);
                    foreach (var (имяФайла, байты) in чеки)
                    {
                        var приложен = вложения.Приложить(КЧемуВложение.Операция, запись, имяФайла, байты);
                        // A null result is passed over. The first failed attachment is reported
                        // and the remaining files are skipped.
                        if (приложен is not null && !приложен.Удалось)
                        {
                            чекНеПриложен = Беда(приложен);
                            break;
                        }
                    }
                }
                catch (Exception ex) when (ex is InvalidOperationException or DbUpdateException or SqliteException)
                {
                    чекНеПриложен = ex.Message;
                }
            }
            return Беда(итог);
        }
    }

    async void ВыбратьЧекиВ(List<(string, byte[])> чеки, TextBlock какойЧек)
    {
        var (выбраны, нелегли) = await ВыбратьЧеки();
        // If the picker yields nothing chosen and nothing rejected, the current receipt list and
        // label stay as they were.
        if (выбраны.Count == 0 && нелегли.Count == 0)
            return;
        чеки.Clear();
        чеки.AddRange(выбраны);
        // The label is "чек не приложен" for zero files, the file name for one file, and a count
        // via Файлов for several.
        string надпись = чеки.Count == 0 ? "чек не приложен" : чеки.Count == 1 ? чеки[0].Item1 : Файлов(чеки.Count);
        какойЧек.Text = нелегли.Count == 0 ? надпись : $"{надпись}; не легло: {Файлов(нелегли.Count)}";
        // The tooltip lists rejected entries one per line and is removed when every file was
        // accepted.
        ToolTip.SetTip(какойЧек, нелегли.Count == 0 ? null : string.Join("\n", нелегли));
        какойЧек.Opacity = 1;
    }
}
