/*
 * Two handlers of a family-and-cash view. ЗавестиКотёл reads the selected person and the other
 * members' care accounts, then either hands over to Взнос or shows a setup form. Расход loads the
 * cash box's categories and collections and shows an expense form with an optional receipt picker.
 * Each handler reads in one short-lived context that is disposed before the dialog opens. It
 * writes in a fresh context inside the form's save callback, then refreshes the view once the
 * dialog succeeds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;
using static CybeRio.App.ViewModels.ОдинБюджет;
namespace CybeRio.App.Views;
public partial class РазделСемьи : UserControl
    {
        async void ЗавестиКотёл(object? о, RoutedEventArgs а)
        {
            // Exits unless a model exists and a row is selected; the row supplies only the Ид used
            // to reload the person untracked.
            if (Модель is not { Выбранная: { } строка } модель) return;
            ЧеловекСемьи ч;
            System.Collections.Generic.List<(Guid Ид, string Имя)> котлы;
            using (var база = модель.СоздатьКонтекст())
            {
                ч = база.ЛюдиСемьи.AsNoTracking().First(x => x.Ид == строка.Ид);
                // Candidates are the distinct КотёлИд values of other members, each resolved to
                // its account name by a separate query; ids with no matching account are dropped,
                // so two members sharing one account yield one entry.
                котлы = база.ЛюдиСемьи.AsNoTracking().Where(x => x.Ид != ч.Ид && x.КотёлИд != null)
                    .Select(x => x.КотёлИд!.Value).Distinct().ToList()
                    .Select(к => (Ид: к, Имя: база.Счета.AsNoTracking().Where(с => с.Ид == к).Select(с => с.Название).FirstOrDefault()))
                    .Where(к => к.Имя != null).Select(к => (Ид: к.Ид, Имя: к.Имя!)).ToList();
                // A КотёлИд that points to a missing account is cleared on this detached copy, so
                // the person counts as having no account.
                if (ч.КотёлИд is { } котёл && !база.Счета.AsNoTracking().Any(с => с.Ид == котёл)) ч.КотёлИд = null;
            }
            // A person who already has an account goes straight to the contribution handler
            // instead of the setup form.
            if (ч.КотёлИд is not null) { Взнос(о, а); return; }
            var форма = new Форма();
            // The choice is offered only when other accounts exist; option 0 is "new account", so
            // option k refers to котлы[k-1].
            int? готовый = котлы.Count > 0
                ? форма.Выбор("Котёл", котлы.Select(к => "общий: " + к.Имя).Prepend("новый счёт").ToList()) : null;
            var имя = форма.Текст("Название счёта", "На уход — " + ч.Название);
            форма.Пояснение("Котёл — свой счёт, куда родные вносят на уход (доходом, с их именем), " +
                "а вы — переводом со своего счёта. Траты на уход — с этого счёта, с проектом родителя. " +
                "Программа покажет, кто сколько вложил за год, что ушло и сколько осталось.");
            if (!await форма.Показать("Скидываемся — " + ч.Название, "Завести", () =>
            {
                // The read context is already disposed, so the callback opens its own.
                using var база = модель.СоздатьКонтекст();
                var сч = new Счёт
                {
                    Название = string.IsNullOrWhiteSpace(имя) ? "На уход — " + ч.Название : имя!.Trim(),
                    НалоговыйВычет = false
                };
                база.Счета.Add(сч);
                база.ХронологияПравок.Add(Сущности.Правка.Из(сч));
                // Example: with two candidates and option 2 chosen, ид is котлы[1].Ид; option 0,
                // or no choice shown, gives null.
                var ид = готовый is > 0 ? котлы[готовый.Value - 1].Ид : (Guid?)null;
                СлужбаСемьи.ПослеЗаписи(база, ч, ид);
                база.ХронологияПравок.Add(Сущности.Правка.Из(ч));
                база.SaveChanges();
                return null;
            })) return;
            // Runs only after the dialog reports success.
            ПослеЗаписи(ч.Ид);
        }
        async void Расход()
        {
            // Exits unless a cash-box model with a current cash box is present.
            if (Касса is not { Касса: { } своя } касса) return;
            System.Collections.Generic.IReadOnlyList<Статья> статьи;
            System.Collections.Generic.List<СборКассы> сборы;
            int знаков;
            using (var база = касса.СоздатьКонтекст())
            {
                var служба = new СлужбаКассы(база);
                статьи = служба.СтатьиКассы();
                сборы = служба.Сборы(своя.Ид);
                знаков = Знаков(база);
            }
            // With no categories the category choice would be empty and статьи could not be
            // indexed, so the user is told and no form opens.
            if (статьи.Count == 0) { await РазделСроков.Сказать("Статей нет", "Статьи ветки «Общая касса» завести не вышло."); return; }
            var форма = new Форма();
            var сумма = форма.Число("Сколько", null, "3000");
            var статья = форма.Выбор("На что", статьи.Select(с => с.Название).ToList());
            var что = форма.Текст("Что именно", null, "Цветы и конфеты учителю");
            var когда = форма.Дата("Когда", DateTime.Today);
            var варианты = new System.Collections.Generic.List<string> { "без сбора — на кассу вообще" };
            варианты.AddRange(сборы.Select(с => с.Название + (с.Закрыт ? " (закрыт)" : "")));
            // Preselects the current collection. FindIndex plus one skips the "no collection"
            // entry, so a collection not in the list maps to 0.
            форма.Выбор("Из сбора", варианты, Math.Max(0, касса.Выбранный is null ? 0 : сборы.FindIndex(с => с.Ид == касса.Выбранный!.Ид) + 1));
            var чеки = new System.Collections.Generic.List<(string Имя, byte[] Данные)>();
            var своё = new Avalonia.Controls.Button { Content = "Фото или файл…", Padding = new Avalonia.Thickness(10, 3) };
            var какойЧек = new Avalonia.Controls.TextBlock { Text = "по желанию", Opacity = 0.7,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis, MaxWidth = 170 };
            // Each picker run appends to чеки rather than replacing it; a missing top level or a
            // cancelled picker yields an empty sequence and leaves the list as is.
            своё.Click += async (_, _) =>
            {
                var файл = (await (Avalonia.Controls.TopLevel.GetTopLevel(this)?.StorageProvider
                    .OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions { Title = "Чек", AllowMultiple = true }) ?? Task.FromResult<System.Collections.Generic.IReadOnlyList<Avalonia.Platform.Storage.IStorageFile>>(null!))) ?? System.Linq.Enumerable.Empty<Avalonia.Platform.Storage.IStorageFile>();
                foreach (var ф in файл)
                {
                    // Each file is copied whole into memory, so receipts are kept as byte arrays
                    // until the save callback runs.
                    await using var поток = await ф.OpenReadAsync();
                    using var память = new System.IO.MemoryStream();
                    await поток.CopyToAsync(память);
                    чеки.Add((ф.Name, память.ToArray()));
                }
                какойЧек.Text = чеки.Count > 0 ? string.Join(", ", чеки.Select(ч => ч.Имя)) : "по желанию";
            };
            форма.Своё("Чек", new Avalonia.Controls.StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 8, Children = { своё, какойЧек } });
            // Set inside the save callback and read after the dialog closes.
            string? чекНеПриложен = null;
            if (!await форма.Показать("Трата из кассы — " + своя.Название, "Записать", () =>
            {
                using var база = касса.СоздатьКонтекст();
                var служба = new СлужбаКассы(база);
                // The form values are indexed in the order the fields were added: 0 amount, 1
                // category, 2 text, 3 date, 4 collection. Collection index 0 means no collection,
                // so the rest map to сборы[i-1].
                var сбор = форма.Значения[4] >= 1 ? сборы[форма.Значения[4] - 1] : null;
                // Single requires the cash box's account to exist exactly once in the new context.
                var операция = служба.Оформить(база.Счета.Single(с => с.Ид == своя.Ид),
                    Сделка.Расход, статьи[форма.Значения[1]].Ид,
                    форма.Значения[0]!.Value, форма.Даты[3]!.Value, форма.Тексты[2], сбор?.Ид);
                // Only the first file is attached; any others are only counted in the message. On
                // success no message is set.
                if (чеки.Count > 0) чекНеПриложен = служба.Чек(операция!, чеки[0]).Ok ? null : "не вышло: " + чеки[0].Имя
                    + (чеки.Count > 1 ? " и ещё " + (чеки.Count - 1).ToString() : "");
                база.SaveChanges();
                return null;
            })) return;
            // Null when no files were picked or the receipt was attached.
            if (чекНеПриложен is not null)
                await РазделСроков.Сказать("Трата записана, а чек — нет",
                    чекНеПриложен + "\n\nПриложите его скрепкой у траты в списке сбора.");
            // Refreshes with the collection that was selected before the dialog, not the one
            // chosen in the form.
            ПослеКассы(касса.Выбранный?.Ид);
        }
    }
