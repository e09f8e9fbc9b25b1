/*
 * Routes undo and redo requests from the window's context menu, Ctrl+Z/Ctrl+Y keys and the banner
 * to the session's undo stack, through a ГлавнаяМодель found in the visual tree. Each public entry
 * point wraps a worker, and any exception other than OutOfMemoryException is logged and shown as a
 * message. The worker checks its conditions in order: a model exists, no dialog is open, no other
 * work is running, and the target matches the banner. It may then ask for confirmation, release an
 * unsaved calendar rule card, and re-check that the target did not change during those awaits.
 * Large operations run through Занятость.ПокаИдёт against the database, small ones run directly,
 * and the returned ИтогОтмены decides which message follows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data.Отмена;

namespace CybeRio.App.Views;

/// <summary>
/// Отмена и повтор из окна: меню правой кнопки, Ctrl+Z/Ctrl+Y и плашка уходят к одной и той же
/// команде сессии. Нет модели — ничего не делается.
/// </summary>
public static class ОтменаВОкне
{
    /// <summary>Экранная модель из любого визуала: первый DataContext типа модели вверх по дереву,
    /// иначе — DataContext верхнего уровня.</summary>
    public static ГлавнаяМодель? Модель(Visual? откуда)
    {
        // A null visual has no tree or top level to search, so there is no model.
        if (откуда is null)
        {
            return null;
        }
        // The nearest ancestor wins, so a nested view with its own ГлавнаяМодель context takes
        // precedence over the window's.
        foreach (var элемент in откуда.GetSelfAndVisualAncestors().OfType<StyledElement>())
        {
            if (элемент.DataContext is ГлавнаяМодель модель)
            {
                return модель;
            }
        }
        // This is the fallback for visuals whose ancestors carry no model, for example content
        // hosted in a popup with its own root.
        var окно = TopLevel.GetTopLevel(откуда);
        return окно?.DataContext as ГлавнаяМодель;
    }

    /// <summary>
    /// Открыт ли диалог поверх окна: видимый FA-диалог в оверлее или, если <paramref name="поФокусу"/>,
    /// фокус во всплывающем окне вне меню.
    /// </summary>
    public static bool ОткрытДиалог(Visual? откуда, bool поФокусу = true)
    {
        // With no top level, neither the overlay nor the focus manager can be reached, so no
        // dialog is reported.
        var корень = откуда is null ? null : TopLevel.GetTopLevel(откуда);
        if (корень is null)
        {
            return false;
        }
        var оверлей = OverlayLayer.GetOverlayLayer(корень);
        // A dialog counts whether it sits in the overlay directly or wrapped in a ContentControl
        // host, and only while it is visible.
        if (оверлей is not null && оверлей.Children.Any(с => с.IsVisible
                && (с is FAContentDialog || (с is ContentControl c && c.Content is FAContentDialog))))
        {
            return true;
        }

        // Callers that are not keyboard-driven pass false, so focus in a popup does not block
        // them.
        if (!поФокусу)
        {
            return false;
        }

        // Focus inside a PopupRoot means some popup owns input. Menu popups are excluded because
        // the context menu itself is one of the callers.
        return корень.FocusManager?.GetFocusedElement() is Visual фокус
               && TopLevel.GetTopLevel(фокус) is PopupRoot
               && !ВМеню(фокус);
    }

    /// <summary>Фокус в меню: сам визуал или его предок — пункт меню или меню.</summary>
    public static bool ВМеню(Visual фокус)
    {
        // Both the MenuItem and the MenuBase check walk from the visual itself upward, so focus on
        // any nested element of a menu counts.
        return фокус.GetSelfAndVisualAncestors().Any(w => w is MenuItem or MenuBase);
    }

    /// <summary>Отменить последнее действие сессии. Сбой записывается в журнал и показывается сообщением.
    /// <paramref name="как"/> — откуда зовут.</summary>
    public static async Task Отменить(Visual? откуда, ОткудаОтмена как = ОткудаОтмена.Клавиша)
    {
        // Keeps exceptions from escaping the async UI handler. OutOfMemoryException is
        // deliberately left to propagate.
        try
        {
            await ОтменитьБезСбоев(откуда, как);
        }
        catch (Exception беда) when (беда is not OutOfMemoryException)
        {
            Сбой.Записать(беда);
            await Занятость.Сказать(откуда, "Отменить не получилось", СловаСбоя(беда));
        }
    }

    private static async Task ОтменитьБезСбоев(Visual? откуда, ОткудаОтмена как)
    {
        var модель = Модель(откуда);
        // A key press is ignored while a dialog is open or focus is in a non-menu popup. Menu and
        // banner calls only skip when a visible overlay dialog exists.
        if (модель is null || !модель.МожноОтменить || ОткрытДиалог(откуда, как == ОткудаОтмена.Клавиша))
        {
            return;
        }
        // Второй вызов поверх идущей работы — отказ.
        if (Занятость.Идёт)
        {
            // A second request arriving while earlier work is still running is refused instead of
            // being queued.
            Занятость.Отказать();
            return;
        }
        // The target is captured now so that, after the awaits below, the code can tell whether
        // the stack moved underneath it.
        var цель = модель.Сессия.Отмена.Последнее;
        // С плашки отменяется только то действие, что на ней показано.
        if (как == ОткудаОтмена.Плашка && модель.ДействиеПлашки != цель)
        {
            return;
        }
        // This check follows the banner check, so an empty stack with no banner action simply does
        // nothing silently.
        if (цель is null)
        {
            return;
        }
        // The model decides whether a question is needed for this source. Declining the dialog
        // ends the request with no change.
        if (модель.ВопросПередОтменой(как) is { } вопрос && !await Спросить(откуда, вопрос))
        {
            return;
        }
        // The rule card's unsaved edits would be lost when the calendar is reread. The "отмена"
        // argument selects the undo wording.
        if (модель.ЭтоКалендарь && модель.Календарь.ЕстьНесохранённое
            && !await ОтпуститьКарточкуПравила(откуда, "отмена"))
        {
            return;
        }
        // Пока шёл вопрос, последнее действие могло смениться.
        if (модель.Сессия.Отмена.Последнее != цель)
        {
            await Занятость.Сказать(откуда, "Отменить не получится",
                "Пока шёл вопрос, последнее действие сменилось — ничего не отменено. Что отменится теперь, сказано в первом пункте меню правой кнопкой.");
            return;
        }
        ИтогОтмены? итог;
        // For a large undo, the database step and the follow-up are passed as callbacks. The
        // follow-up builds the result from the database outcome and the name captured beforehand.
        if (модель.БольшаяОтмена)
        {
            var что = модель.НазватьПоследнее();
            итог = null;
            await Занятость.ПокаИдёт(откуда, "Отменяю: " + что + "…",
                у => модель.ОтменитьВБазе(цель),
                вБазе => { итог = модель.ПослеОтмены(вБазе, что); }, модель.Сессия, false, true, "Перечитываю разделы…");
            // If the follow-up callback never assigned a result, nothing is left to report, so the
            // method returns quietly.
            if (итог is null)
            {
                return;
            }
        }
        else
        {
            итог = модель.ОтменитьПоследнее(цель);
        }

        // A failure is only reported when it names an action. The shortcut string labels the log
        // entry written by СБедой.
        if (!итог.Удалось && итог.Действие is not null)
        {
            await Занятость.Сказать(откуда, "Отменить не получится", СБедой(итог, "Ctrl+Z"));
        }
        else if (итог.Удалось && итог.Сообщение.Length > 0)
        {
            await Занятость.Сказать(откуда, "Отменено, но есть замечание", итог.Сообщение);
        }
    }

    /// <summary>Повторить отменённое действие — Ctrl+Y или «Вернуть» в меню правой кнопки.
    /// Вызов и форма — как у <see cref="Отменить"/>.</summary>
    public static async Task Повторить(Visual? откуда, ОткудаОтмена как = ОткудаОтмена.Плашка)
    {
        try
        {
            await ПовторитьБезСбоев(откуда, как);
        }
        catch (Exception беда) when (беда is not OutOfMemoryException)
        {
            Сбой.Записать(беда);
            await Занятость.Сказать(откуда, "Повторить не получилось", СловаСбоя(беда));
        }
    }

    private static async Task ПовторитьБезСбоев(Visual? откуда, ОткудаОтмена как)
    {
        var модель = Модель(откуда);
        // Unlike undo, there is no availability flag here. An empty redo target is handled below
        // with source-specific behaviour.
        if (модель is null || ОткрытДиалог(откуда, как == ОткудаОтмена.Клавиша))
        {
            return;
        }
        if (Занятость.Идёт)
        {
            Занятость.Отказать();
            return;
        }
        var цель = модель.Сессия.Отмена.Повторимое;
        // With no redo target, a key press stays silent, but the menu and the banner explain why
        // nothing happened.
        if (цель is null && как == ОткудаОтмена.Клавиша)
        {
            return; // с клавиши при пустом повторе молчим
        }
        // The banner mismatch only applies when the banner actually shows an action. A banner with
        // no action passes this check.
        if (цель is null || (как == ОткудаОтмена.Плашка && модель.ДействиеПлашки is { } плашка && плашка != цель))
        {
            await Занятость.Сказать(откуда, "Повторить не получится",
                "Повторять уже нечего: после отмены было новое действие, обмен или восстановление из копии.");
            return;
        }
        if (модель.ВопросПередПовтором(как) is { } вопрос && !await Спросить(откуда, вопрос, повтор: true))
        {
            return;
        }
        if (модель.ЭтоКалендарь && модель.Календарь.ЕстьНесохранённое
            && !await ОтпуститьКарточкуПравила(откуда, ""))
        {
            return;
        }
        // Пока шёл вопрос, отменённое могло смениться.
        if (модель.Сессия.Отмена.Повторимое != цель)
        {
            await Занятость.Сказать(откуда, "Повторить не получится",
                "Пока шёл вопрос, отменённое сменилось — ничего не повторено.");
            return;
        }
        ИтогОтмены? итог;
        // This mirrors the large-undo path, using the redo callbacks and the "Снова делаю"
        // progress text.
        if (модель.БольшойПовтор)
        {
            var что = модель.НазватьПовторимое();
            итог = null;
            await Занятость.ПокаИдёт(откуда, "Снова делаю: " + что + "…",
                у => модель.ПовторитьВБазе(цель),
                вБазе => { итог = модель.ПослеПовтора(вБазе, что); }, модель.Сессия, false, true, "Перечитываю разделы…");
            if (итог is null)
            {
                return;
            }
        }
        else
        {
            итог = модель.ПовторитьОтменённое(цель);
        }

        if (!итог.Удалось && итог.Действие is not null)
        {
            await Занятость.Сказать(откуда, "Повторить не получится", СБедой(итог, "Ctrl+Y"));
        }
        else if (итог.Удалось && итог.Сообщение.Length > 0)
        {
            await Занятость.Сказать(откуда, "Снова сделано, но есть замечание", итог.Сообщение);
        }
    }

    /// <summary>Вопрос перед отменой или повтором: что, где и сколько.</summary>
    /// <param name="повтор">Свой заголовок и своя кнопка «Повторить».</param>
    private static async Task<bool> Спросить(Visual? откуда, ВопросОтмены вопрос, bool повтор = false)
    {
        // MaxWidth keeps long place or count lines wrapping inside the dialog instead of widening
        // it.
        var панель = new StackPanel { Spacing = 6, MaxWidth = 460 };
        панель.Children.Add(new TextBlock { Text = вопрос.Что, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold });
        foreach (var строка in new[] { вопрос.Где, вопрос.Сколько })
        {
            // Where and count lines are added only when non-null and at least one character long,
            // so an empty string adds no blank row.
            if (строка is not null and [_, ..])
            {
                панель.Children.Add(new TextBlock { Text = строка, TextWrapping = TextWrapping.Wrap });
            }
        }

        var окно = new FAContentDialog
        {
            Title = повтор ? "Повторить отменённое?" : "Отменить последнее действие?",
            Content = панель,
            PrimaryButtonText = повтор ? "Повторить" : "Отменить",
            CloseButtonText = "Не надо",
            DefaultButton = FAContentDialogButton.Primary,
        };

        // Only the primary button confirms. Closing the dialog in any other way counts as a
        // refusal.
        return await Показать(откуда, окно) == FAContentDialogResult.Primary;
    }

    /// <summary>Спросить о несохранённой карточке правила: true — не сохранять и продолжать.</summary>
    private static async Task<bool> ОтпуститьКарточкуПравила(Visual? откуда, string что)
    {
        // Close ("Остаться") is the default button, so pressing Enter keeps the edits and cancels
        // the undo or redo.
        var окно = new FAContentDialog
        {
            Title = "Правка правила не сохранена",
            Content = new TextBlock
            {
                Text = что == "отмена"
                    ? "В карточке правила есть несохранённые изменения. После отмены календарь перечитается, и они пропадут. "
                      + "Чтобы их сохранить, нажмите «Остаться» и «Сохранить» в карточке — но тогда отменять придётся уже после сохранения."
                    : "В карточке правила есть несохранённые изменения. После повтора календарь перечитается, и они пропадут. "
                      + "Если их сохранить («Остаться» и «Сохранить» в карточке), повторять будет уже нечего: сохранение — новое действие.",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 440
            },
            PrimaryButtonText = "Не сохранять",
            CloseButtonText = "Остаться",
            DefaultButton = FAContentDialogButton.Close
        };

        return await Показать(откуда, окно) == FAContentDialogResult.Primary;
    }

    private static Task<FAContentDialogResult> Показать(Visual? откуда, FAContentDialog окно)
    {
        // Диалог показывается на верхнем уровне визуала, если он есть.
        var верх = откуда is null ? null : TopLevel.GetTopLevel(откуда);
        // With a top level available, the dialog is shown on that window. Otherwise the call
        // without an argument is used.
        return верх is null ? окно.ShowAsync() : окно.ShowAsync(верх);
    }

    /// <summary>Сообщение итога; при беде она записывается в журнал сбоев, а к сообщению
    /// прибавляется подсказка о журнале.</summary>
    private static string СБедой(ИтогОтмены итог, string где)
    {
        // With no exception attached, the result message is returned unchanged and nothing is
        // logged.
        var беда = итог.Беда;
        if (беда is null)
        {
            return итог.Сообщение;
        }
        Сбой.Записать(беда, где);
        // Trailing spaces and dots are trimmed before one dot is added. For example, "Нет файла..
        // " becomes "Нет файла. Подробности…".
        return итог.Сообщение.TrimEnd().TrimEnd('.') + ". Подробности записаны в журнал сбоев — "
            + "их можно отправить автору («Написать автору…»).";
    }

    /// <summary>Текст исключения с точкой в конце и подсказкой о журнале сбоев.</summary>
    private static string СловаСбоя(Exception беда)
    {
        // A message such as "Disk full" gains a dot and becomes "Disk full. Подробности…". An
        // empty message leaves only the hint.
        var текст = беда.Message.Trim();
        if (текст.Length > 0 && !текст.EndsWith('.'))
        {
            текст += ".";
        }
        return текст + " Подробности записаны в журнал сбоев — их можно отправить автору («Написать автору…»).";
    }
}
