/*
 * Shows a modal dialog about offline help videos, which reports how many are already on disk and
 * offers to download, resume, recheck or delete them. After a deletion the dialog loops back to
 * itself, so its counts are rebuilt. A download runs in a second dialog: the work runs on a
 * thread-pool task and reports through a Progress callback that updates a bar and a text line.
 * Closing that dialog before the work ends cancels it through a shared token. The result or error
 * is then reported by Сказать, and a cancellation shows nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>
/// Скачивание ПОЛНОГО набора роликов без интернета. В поставке — только ролики «Первых шагов»;
/// этим окном пользователь подтягивает остальные — по своей воле и только по явному согласию, что Закон 3.
/// Реализация скачивания — Обновления.РоликиБезИнтернета, один источник на обе точки входа.
/// </summary>
public static class ДиалогРоликов
{
    /// <summary>
    /// Each pass of the loop recomputes the counts and the text from disk. The loop ends only after
    /// the primary button, once the download flow has finished, or when the dialog is closed any
    /// other way.
    /// </summary>
    public static async Task Показать(Window? владелец = null)
    {
        while (true)
        {
            var всего = Обновления.РоликиБезИнтернета.НаСайте.Count;
            var скачано = Обновления.РоликиБезИнтернета.Скачано();
            // The shipped count is derived rather than stored: a catalog of 50 with 44 listed on
            // the site gives 6 shipped videos.
            var поставка = ViewModels.КаталогРоликов.Все.Count - всего;

            // Сколько на диске — всегда честно: «скачано 5 из 44 (412 МБ)» не обещает «всё
            // готово», а «все скачаны» — только когда это правда.
            var статус = скачано == 0
                ? string.Empty
                : скачано < всего
                    ? $"\n\nСкачано {скачано} из {всего} ({МБ(Обновления.РоликиБезИнтернета.ЗанятоБайт())}) — «Докачать» скачает недостающие."
                    : $"\n\nСкачаны все {всего} ({МБ(Обновления.РоликиБезИнтернета.ЗанятоБайт())}): «Справка целиком» показывает их без интернета. "
                      + "«Проверить и обновить» сверит их с сайтом и скачает заново только переснятые.";
            var текст = new TextBlock
            {
                Text = $"Рядом с программой — {поставка} {Склонить(поставка, "ролик", "ролика", "роликов")} «Первых шагов». "
                     + $"Остальные {всего} в «Справке целиком» смотрятся с сайта — по обложке «Смотреть на сайте». "
                     + "Скачайте их, чтобы смотреть без интернета: около "
                     + $"{МБ(Обновления.РоликиБезИнтернета.ПримерноБайт)}." + статус + "\n\n"
                     + $"Куда: {Обновления.РоликиБезИнтернета.Папка}\n\n"
                     + "В интернет программа выходит только по этой кнопке; каждый ролик сверяется "
                     + "с подписанной контрольной суммой.",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth     = 480,
            };
            // When nothing is downloaded, the secondary text is empty, so deletion is offered only
            // when there is something to delete.
            var окно = new FAContentDialog
            {
                Title               = "Ролики без интернета",
                Content             = текст,
                // Все скачаны — кнопка честно «Проверить и обновить» (для переснятых):
                // «Скачать все» при нуле недостающих — молчаливый no-op. Неполный набор — «Докачать»;
                // пустой — «Скачать все».
                PrimaryButtonText   = скачано == 0 ? "Скачать все ролики"
                                    : скачано < всего ? "Докачать"
                                    : "Проверить и обновить",
                SecondaryButtonText = скачано > 0 ? "Удалить скачанные" : string.Empty,
                CloseButtonText     = "Закрыть",
                DefaultButton       = FAContentDialogButton.Primary,
            };
            // Either form of ShowAsync returns the button that closed the dialog; the owner form
            // shows the dialog over the given window.
            var ответ = владелец is null ? await окно.ShowAsync() : await окно.ShowAsync(владелец);
            if (ответ == FAContentDialogResult.Primary)
            {
                // The method returns instead of looping, so the download summary is the last
                // dialog the user sees.
                await Скачать(владелец);
                return;
            }
            // Close, or any dismissal other than the secondary button, ends the flow here.
            if (ответ != FAContentDialogResult.Secondary) return;

            // «Удалить скачанные» — чтобы можно было заново скачать все ролики.
            var подтверждение = new FAContentDialog
            {
                Title   = "Удалить скачанные ролики?",
                Content = new TextBlock
                {
                    Text = $"Скачанные ролики ({скачано}, {МБ(Обновления.РоликиБезИнтернета.ЗанятоБайт())}) удалятся из папки "
                         + $"«{Обновления.РоликиБезИнтернета.Папка}»; в «Справке целиком» они снова будут смотреться с сайта. "
                         + "Ролики «Первых шагов» рядом с программой останутся.",
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth     = 460,
                },
                PrimaryButtonText   = "Удалить",
                CloseButtonText     = "Отмена",
            };
            if (await (владелец is null ? подтверждение.ShowAsync() : подтверждение.ShowAsync(владелец))
                == FAContentDialogResult.Primary)
            {
                // Only IO and access errors are caught; any other exception propagates to the
                // caller. After the message, the loop shows the main dialog again with whatever
                // remains on disk.
                try { Обновления.РоликиБезИнтернета.Удалить(); }
                catch (Exception e) when (e is System.IO.IOException or UnauthorizedAccessException)
                {
                    await Сказать(владелец, "Удалить не получилось",
                        e.Message + "\n\nЗакройте браузер со «Справкой целиком» и повторите.");
                }
            }
        }
    }

    private static async Task Скачать(Window? владелец)
    {
        // The local helper keeps every dialog in this flow on the same owner as the caller's
        // dialog.
        Task<FAContentDialogResult> Показ(FAContentDialog д) =>
            владелец is null ? д.ShowAsync() : д.ShowAsync(владелец);

        // A range of 0 to 1 lets the progress callback assign a plain fraction.
        var полоса = new ProgressBar { Minimum = 0, Maximum = 1, MaxWidth = 380, HorizontalAlignment = HorizontalAlignment.Left };
        var строка = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        var содержимое = new StackPanel
        {
            Spacing  = 10,
            MaxWidth = 420,
            Children =
            {
                new TextBlock
                {
                    // Это НОВЫЙ проход: свежая сверка и докачка только недостающего, повтор можно прервать.
                    Text = "Сверяю ролики с сайтом. При обрыве интернета начните снова — скачанное не теряется.",
                    TextWrapping = TextWrapping.Wrap,
                },
                полоса,
                строка,
            },
        };
        var окно = new FAContentDialog
        {
            Title               = "Скачиваю ролики",
            Content             = содержимое,
            CloseButtonText     = "Прервать",
            DefaultButton       = FAContentDialogButton.Close,
        };
        // Shared with the Closed handler, this flag tells a user abort apart from the code's own
        // Hide after the work ends.
        var закончено = false;
        // «Прервать» во время скачивания = отмена; по завершении то же имя просто закрывает окно.
        var отмена = new System.Threading.CancellationTokenSource();
        // Closed fires both for "Прервать" and for Hide. Every finished path sets закончено before
        // Hide, so only an early close cancels the token.
        окно.Closed += (_, _) => { if (!закончено) отмена.Cancel(); };

        полоса.IsIndeterminate = true;
        // The Progress instance is created here on the UI thread, so its callback updates controls
        // safely even though the download runs inside Task.Run. The bar stays indeterminate until
        // the first report arrives.
        var ход = new Progress<Обновления.РоликиБезИнтернета.Ход>(х =>
        {
            // Worked example: 50 MB of 200 MB gives 0.25. Without a byte total, 11 of 44 videos
            // also gives 0.25.
            полоса.IsIndeterminate = false;
            // По БАЙТАМ, а не по числу роликов: по числу долго висело 100%.
            // Байтовая шкала — старые ролики (известный размер) считаются
            // сразу, переснятый тянется; если сайт не назвал размер — запасная шкала по числу.
            полоса.Value = х.ВсегоБайт > 0
                ? (double)х.Байт / х.ВсегоБайт
                : х.Всего > 0 ? (double)х.Готово / х.Всего : 0;
            // Готово + 1 numbers the video now in progress. Math.Min stops the counter at the
            // total, so a finished 44 of 44 does not read "45 из 44".
            строка.Text = $"«{х.Сейчас}» — {Math.Min(х.Готово + 1, х.Всего)} из {х.Всего} · {МБ(х.Байт)} из {МБ(х.ВсегоБайт)}";
        });

        // The dialog task is started but not awaited, so the download starts while the dialog is
        // open.
        var показ = Показ(окно);
        try
        {
            var итог = await Task.Run(() => Обновления.РоликиБезИнтернета.Скачать(ход, отмена.Token));
            закончено = true;
            окно.Hide();
            // Awaiting the show task after Hide lets this dialog finish closing before the summary
            // dialog opens.
            await показ;
            // Итог — сколько скачано вновь, сколько уже лежало и каких нет на сайте.
            var части = new List<string>();
            if (итог.Скачано > 0) части.Add($"скачано {итог.Скачано}");
            if (итог.УжеБыли > 0) части.Add($"уже были на диске {итог.УжеБыли}");
            if (итог.НетНаСайте.Count > 0) части.Add("на сайте пока нет: " + string.Join(", ", итог.НетНаСайте));
            // Worked example: Скачано 0, УжеБыли 44 and an empty НетНаСайте give the title "Всё
            // уже скачано" and the text "уже были на диске 44.". If all three are zero, the text
            // says the site has no videos yet.
            await Сказать(владелец, итог.Скачано == 0 && итог.НетНаСайте.Count == 0 ? "Всё уже скачано" : "Готово",
                части.Count > 0 ? string.Join("; ", части) + "." : "На сайте пока нет роликов — попробуйте позже.");
        }
        catch (OperationCanceledException)
        {
            // При отмене пользователем ничего не показываем — уже скачанное сохранено.
            окно.Hide();
        }
        catch (Exception e)
        {
            // The flag is set before Hide so that closing the dialog here is not treated as a
            // cancellation.
            закончено = true;
            окно.Hide();
            await показ;
            await Сказать(владелец, "Скачать не получилось", e.Message + "\n\nПроверьте интернет и повторите.");
        }
    }

    private static Task Сказать(Window? владелец, string заголовок, string текст)
    {
        var окно = new FAContentDialog
        {
            Title           = заголовок,
            Content         = new TextBlock { Text = текст, TextWrapping = TextWrapping.Wrap, MaxWidth = 460 },
            CloseButtonText = "Понятно",
        };
        // Callers await the returned task, so each message is closed before the flow continues.
        return владелец is null ? окно.ShowAsync() : окно.ShowAsync(владелец);
    }

    /// <summary>
    /// Uses 1048576 bytes per MB. Below 10 MB one decimal is shown, otherwise none. With ru-RU
    /// formatting, 5242880 gives "5,0 МБ" and 432013312 gives "412 МБ".
    /// </summary>
    private static string МБ(long байт) =>
        (байт / 1048576.0).ToString(байт < 10 * 1048576L ? "0.0" : "0",
            System.Globalization.CultureInfo.GetCultureInfo("ru-RU")) + " МБ";

    /// <summary>
    /// The three word forms are passed in the order один, два, пять to the shared helper, which
    /// picks one for n.
    /// </summary>
    private static string Склонить(int n, string один, string два, string пять)
        => Data.Повторения.Расписание.Склонить(n, один, два, пять);
}
