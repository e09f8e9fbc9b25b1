/*
 * Event handlers for the register section that act on the selected record or on the records
 * currently listed. They turn a record into a calendar rule or a scenario, export the shown
 * records as an exchange package or an xlsx workbook, pick date periods and filters, sort, and fit
 * column widths. Nearly every handler first takes ГлавнаяМодель from DataContext and silently does
 * nothing without it. Each action opens its own short-lived context through модель.СоздатьКонтекст
 * and, after a successful change, rereads the affected model and switches section. The column
 * methods rely on header cells sitting in grid column 1 + their index in РаскладкаКолонок, with
 * grid column 0 kept for the date.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Выгрузка;
using CybeRio.Data.Настройки;
using CybeRio.Data.Обмен;
using CybeRio.Data.Повторения;
using CybeRio.Data.Сценарии;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    /// <summary>
    /// The handler is async void because it is a routed-event handler, and it awaits only the
    /// confirmation dialog.
    /// </summary>
    private async void ПовторятьЗапись(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        // Rows without an ОперацияИд, or no selection at all, make the handler return silently.
        if (модель.Выбранная?.ОперацияИд is not { } ид) return;

        // The context stays open for the whole handler, including while the dialog is on screen.
        // It is disposed on every return path.
        using var база = модель.СоздатьКонтекст();
        var служба = new СлужбаПовторений(база);

        // ДваСчёта is non-null only for a record that touches two accounts. The user is then told
        // that the rule will keep only ВозьмётПравило, with the full sum, and drop НеПопадёт, and
        // must confirm before anything is created.
        var два = служба.ДваСчёта(ид);
        if (два is not null)
        {
            var диалог = new FAContentDialog { Title = "У записи два счёта" };
            диалог.Content = new TextBlock
            {
                Text = $"Правило календаря ведёт один счёт. Оно возьмёт «{два.ВозьмётПравило}» — и всю сумму записи поставит на него; "
                       + $"«{два.НеПопадёт}» в повтор не попадёт.\n\n"
                       + "Чтобы повторялись оба счёта, есть путь проще: правой кнопкой по записи — «Сценарий из этой записи». Сценарий получит две строки, по одной на счёт, а в разделе «Сценарии» у него есть кнопка «Повторять…»: она заводит правило календаря, которое проводит сценарий по расписанию. В срок появятся две плановые записи — каждая на своём счёте.\n\nЛибо заведите два правила — по одному на счёт (и со своим числом, если деньги приходят в разные дни); в этом правиле тогда оставьте только долю первого счёта.",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth     = 460,
            };
            диалог.PrimaryButtonText = "Завести правило";
            диалог.CloseButtonText   = "Отмена";
            диалог.DefaultButton     = FAContentDialogButton.Primary;

            // Any result other than the primary button, including simply closing the dialog,
            // cancels without creating a rule.
            if (await диалог.ShowAsync() != FAContentDialogResult.Primary) return;
        }

        // The rule is created from the record starting at today's local date. On failure, all
        // objection texts are joined with single spaces into one message.
        var итог = служба.ИзЗаписи(ид, DateOnly.FromDateTime(DateTime.Today));
        if (!итог.Удалось)
        {
            // The message task is not awaited, so the handler returns while the dialog is still
            // showing.
            _ = Сказать("Не получилось", string.Join(" ", итог.Возражения.Select(в => в.Текст)));
            return;
        }

        // The calendar is reread with the new entry before switching to it, so the opened section
        // already contains the rule.
        модель.Календарь.Перечитать(итог.Запись);
        модель.Открыть(Раздел.Календарь);
    }

    private void СценарийИзЗаписи(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        if (модель.Выбранная?.ОперацияИд is not { } ид) return;

        using var база = модель.СоздатьКонтекст();
        // Same flow as ПовторятьЗапись, but with no confirmation step: the scenario is built at
        // once and the Сценарии section opens on success.
        var итог = new СлужбаСценариев(база).ИзЗаписи(ид);
        if (!итог.Удалось)
        {
            _ = Сказать("Не получилось", string.Join(" ", итог.Возражения.Select(в => в.Текст)));
            return;
        }

        модель.Сценарии.Перечитать(итог.Запись);
        модель.Открыть(Раздел.Сценарии);
    }

    /// <summary>
    /// Выгрузить пакет обмена: записи, показанные сейчас в ленте. В другую базу
    /// его принимают «☰ Меню» → База → «Принять пакет…».
    /// </summary>
    private async Task ВыгрузитьПакетОбмена()
    {
        // A TopLevel is required because the save picker comes from its StorageProvider. Without
        // one, or without the model, nothing happens.
        if (DataContext is not ГлавнаяМодель модель) return;
        if (TopLevel.GetTopLevel(this) is not { } верх) return;

        var иды = модель.ПоказанныеИды;
        // An empty list stops here with a message, before any file picker is shown.
        if (иды.Count == 0)
        {
            await Сказать("Нечего выгружать",
                          "В ленте сейчас нет записей — снимите отбор или выберите другой период.");
            return;
        }

        // The suggested name is the database name plus " — пакет ", today's date as yyyy-MM-dd and
        // ".дфп". DefaultExtension gets the same extension with its leading dot removed.
        var файл = await верх.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title               = "Сохранить пакет обмена",
            SuggestedFileName   = модель.ИмяБазы + " — пакет "
                                  + DateTime.Today.ToString("yyyy-MM-dd") + ".дфп",
            DefaultExtension    = ".дфп".TrimStart('.'),
            ShowOverwritePrompt = true,
            FileTypeChoices =
            [
                new FilePickerFileType("Пакет обмена «Домашних финансов»")
                {
                    Patterns = ["*.дфп"],
                },
            ],
        });
        // A null file means the user cancelled the picker.
        if (файл is null) return;

        int сколько;
        // Opening the stream and building the package share one try block. A failure in either
        // ends in a message rather than escaping the handler, and the context and stream are
        // disposed before that message or the success message appears.
        try
        {
            using var база = модель.СоздатьКонтекст();
            await using var поток = await файл.OpenWriteAsync();
            // Выгрузить returns the number of records written, and that count appears in the final
            // message.
            сколько = СлужбаОбмена.Выгрузить(база, иды, поток, модель.ИмяБазы, модель.Сессия.ИдентификаторБазы, true);
        }
        catch (Exception беда)
        {
            await Сказать("Не получилось", "Пакет не собрался: " + беда.Message);
            return;
        }

        await Сказать("Готово",
                      $"В пакет ушло записей: {сколько}, со справочниками и вложениями. "
                      + $"Файл: {файл.Name}. В другой базе его принимают «☰ Меню» → База → «Принять пакет…».");
    }

    private void Выгрузить(object? отправитель, RoutedEventArgs аргументы)
    {
        // Menu items carry the export kind as a string Tag, and items without one are ignored. The
        // task is discarded, so ВыгрузитьВExcel reports its own errors.
        if (отправитель is MenuItem { Tag: string что }) _ = ВыгрузитьВExcel(что);
    }

    private async Task ВыгрузитьВExcel(string что)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        if (TopLevel.GetTopLevel(this) is not { } верх) return;

        var книга = new КнигаXlsx();
        // Tags have the form "kind" or "kind:qualifier". Only a ":прошлый" suffix selects
        // ПрошлыйГод, and the kind is the text before the first colon. For example,
        // "итоги:прошлый" gives вид "итоги" for the previous year, and "сводный:отрезок" gives вид
        // "сводный" for the current year.
        int год = что.EndsWith(":прошлый") ? модель.ПрошлыйГод : модель.ЭтотГод;
        string вид = что.Split(':')[0];

        // рабочее becomes the suggested file name: either "Лента" with today's date, or the value
        // returned by the summary build.
        string рабочее;
        if (вид == "лента")
        {
            // The feed export runs directly on the calling thread with no busy overlay. Its
            // exceptions are caught here and shown as a message.
            try
            {
                модель.ВыгрузитьЛенту(книга);
                рабочее = "Лента " + DateTime.Today.ToString("yyyy-MM-dd");
            }
            catch (Exception беда)
            {
                await Сказать("Не получилось", "Книга не собралась: " + беда.Message);
                return;
            }
        }
        else
        {
            // Only the exact tag "сводный:отрезок" limits the report to the current date filter;
            // every other kind gets null for the period. The model values are copied into locals
            // that the work lambda closes over.
            var отрезок = что == "сводный:отрезок" ? модель.ОтборДат : null;
            var имяБазы = модель.ИмяБазы;
            var сессия  = модель.Сессия;

            // Inside, "итоги" maps to ВидСводного.Итоги and every other kind falls to
            // ВидСводного.Таблица. The хоть argument supplied by Занятость.ПокаИдёт is passed
            // straight through to ВвестиВКнигу.
            var итог = await Занятость.ПокаИдёт(this, "Собираю книгу Excel…", хоть =>
                СводныйОтчёт.ВвестиВКнигу(
                    сессия, имяБазы, год,
                    вид switch
                    {
                        "итоги"    => ВидСводного.Итоги,
                        _          => ВидСводного.Таблица,
                    },
                    книга, отрезок, хоть),
                null, сессия, false, false, null);

            // A failed or empty result is reported in one of two ways: the exception message if
            // Беда is set, otherwise Слова in a dialog with an empty title. If neither is set, the
            // method returns without a message.
            if (!итог.Удалось || итог.Значение is null)
            {
                if (итог.Беда is not null)
                    await Сказать("Не получилось", "Книга не собралась: " + итог.Беда.Message);
                else if (итог.Слова is { } слово)
                    await Сказать("", слово);
                return;
            }
            рабочее = итог.Значение;
        }

        // The workbook is filled before the path is asked for. Cancelling the picker discards the
        // finished book, and nothing is written.
        var файл = await верх.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title               = "Сохранить книгу Excel",
            SuggestedFileName   = рабочее,
            DefaultExtension    = "xlsx",
            ShowOverwritePrompt = true,
            FileTypeChoices =
            [
                new FilePickerFileType("Книга Excel")
                {
                    Patterns = ["*.xlsx"],
                },
            ],
        });
        // Выбор пути закончен.
        if (файл is null) return;

        // Writing runs under its own busy message. The lambda returns true only to give the call a
        // value, and any failure comes back through Беда or Слова.
        var запись = await Занятость.ПокаЖдём(this, "Записываю книгу Excel…", async хоть =>
        {
            await using var поток = await файл.OpenWriteAsync();
            книга.Сохранить(поток);
            return true;
        }, null, false, false, null);
        if (!запись.Удалось)
        {
            // The message comes from the exception text if there is one, then from Слова, then
            // from a fixed fallback.
            await Сказать("Не получилось", запись.Беда is not null
                ? "Файл не записался: " + запись.Беда.Message
                : запись.Слова ?? "Файл не записался.");
            return;
        }
        // Only after a successful write does the user get the offer to open the file.
        await ГотоваяКнига.ПредложитьОткрыть(файл);
    }

    private void Период(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is not MenuItem { Tag: string какой }) return;
        if (DataContext is not ГлавнаяМодель модель) return;
        // Only the "всё" tag goes through the possibly slow all-time wrapper; every other tag is
        // passed straight to ОтобратьОтрезок.
        if (какой == "всё") ВсёВремяПодПлашкой(модель, () => модель.ОтобратьОтрезок(какой));
        else                 модель.ОтобратьОтрезок(какой);
    }

    /// <summary>
    /// When модель.ДолгоВсёВремя is true, the action runs inside Занятость.ВОкне with a busy
    /// message; otherwise it runs directly. ПоказатьВсёВремя shares this wrapper.
    /// </summary>
    private void ВсёВремяПодПлашкой(ГлавнаяМодель модель, Action дело)
    {
        if (модель.ДолгоВсёВремя)
            Занятость.ВОкне(this, "Читаю ленту за всё время…", () =>
            {
                дело();
                return true;
            }, true);
        else
            дело();
    }

    private void ЗадатьГоризонт(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is not MenuItem { Tag: string какой }) return;
        if (DataContext is ГлавнаяМодель модель) модель.ЗадатьГоризонт(какой);
    }

    private void ЗадатьПоказПланов(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is not MenuItem { Tag: string какой }) return;
        if (DataContext is ГлавнаяМодель модель) модель.ЗадатьПоказПланов(какой);
    }

    private async void СвойПериод(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;

        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // The dialog starts from the current date filter, or, when none is set, from the month
        // containing today.
        var текущий = модель.ОтборДат ?? Отрезок.Месяц(сегодня);
        var с = new CalendarDatePicker { SelectedDate = текущий.С.ToDateTime(TimeOnly.MinValue), Width = 150 };
        var по = new CalendarDatePicker { SelectedDate = текущий.По.ToDateTime(TimeOnly.MinValue), Width = 150 };
        // The two pickers are linked by СвязкаДат.Связать before display, so any rule it applies
        // between them is active while the user edits.
        СвязкаДат.Связать(с, по);

        var диалог = new FAContentDialog { Title = "Свой период ленты" };
        диалог.Content = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                new TextBlock { Text = "Показывать записи с какой даты по какую:", FontSize = 12.5 },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing     = 8,
                    Children    =
                    {
                        с,
                        new TextBlock { Text = "—", VerticalAlignment = VerticalAlignment.Center },
                        по,
                    },
                },
            },
        };
        диалог.PrimaryButtonText = "Показать";
        диалог.CloseButtonText   = "Отмена";
        диалог.DefaultButton     = FAContentDialogButton.Primary;

        if (await диалог.ShowAsync() != FAContentDialogResult.Primary) return;
        // If either picker has been cleared, nothing is applied even after pressing Показать.
        // Otherwise both dates go to ОтобратьСвой as chosen.
        if (с.SelectedDate is not { } нач || по.SelectedDate is not { } кон) return;

        модель.ОтобратьСвой(DateOnly.FromDateTime(нач), DateOnly.FromDateTime(кон));
    }

    private void СнятьОтборДат(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.СнятьОтборДат();
    }

    private void СнятьОтборПроекта(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.СнятьОтборПроекта();
    }
    private void СнятьОтборВида(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.СнятьОтборВида();
    }
    private void ПоказатьВсеСчета(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.ПоказатьВсеСчетаПанели();
    }
    private void ПоискСчетовНажат(object? отправитель, RoutedEventArgs аргументы)
    {
        // The handler reacts only when the toggle becomes checked. Focus is posted at Background
        // priority, so it runs after the current input is processed and after work queued at
        // higher priority.
        if (отправитель is not ToggleButton { IsChecked: true }) return;

        if (this.FindControl<TextBox>("ПолеПоискаСчетов") is { } поле)
            Dispatcher.UIThread.Post(() =>
                поле.Focus(NavigationMethod.Unspecified), DispatcherPriority.Background);
    }

    private void СнятьВоронкуРасхода(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.ВоронкаРасхода.Снять();
    }
    private void СнятьВоронкуДохода(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.ВоронкаДохода.Снять();
    }
    private void СнятьВоронкуПримечания(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.УсловиеПримечания.Снять();
    }

    private void ОтобратьПоПлашке(object? отправитель, RoutedEventArgs аргументы)
    {
        // The clicked badge carries its СтрокаРеестра in Tag, and that row defines the filter.
        if (отправитель is Button { Tag: СтрокаРеестра цифра } && DataContext is ГлавнаяМодель модель)
            модель.ОтобратьПоПлашке(цифра);
    }

    private void ПереключитьПанель(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.ПереключитьПанель();
    }

    private void ПоказатьВсёВремя(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        ВсёВремяПодПлашкой(модель, модель.ПоказатьВсёВремя);
    }

    private void СортироватьПоСтолбцу(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        if (отправитель is not Button { Tag: string имя }) return;

        // Header buttons carry the column name in Tag. Any unknown name, including a date column's
        // name, falls back to ПолеСортировки.Дата.
        ПолеСортировки поле = имя switch
        {
            "Статья"    => ПолеСортировки.Статья,
            "Проект"    => ПолеСортировки.Проект,
            "Где"       => ПолеСортировки.Где,
            "Счёт"      => ПолеСортировки.Счёт,
            "Кто"       => ПолеСортировки.Кто,
            "Кому"      => ПолеСортировки.Кому,
            "Примечание" => ПолеСортировки.Примечание,
            "Расход"    => ПолеСортировки.Расход,
            "Доход"     => ПолеСортировки.Доход,
            _           => ПолеСортировки.Дата,
        };
        модель.СортироватьПо(поле);
    }

    private void НастроитьКолонки(object? отправитель, RoutedEventArgs аргументы)
    {
        // The column dialog receives УжатьКolonkiДоЗаголовков as its callback.
        if (DataContext is ГлавнаяМодель модель) ПорядокКолонок.Показать(this, модель, УжатьКолонкиДоЗаголовков);
    }

    /// <summary>
    /// For each visible text column, the width becomes the widest visible header cell in grid
    /// column 1 + its layout index, rounded up, plus 6, with a floor of 60. For example, 87.3 gives
    /// 88 + 6 = 94, while 40 gives 46 and is raised to 60.
    /// </summary>
    public void УжатьКолонкиДоЗаголовков()
    {
        if (DataContext is not ГлавнаяМодель модель || this.FindControl<Grid>("СеткаШапки") is not { } сетка)
            return;

        var раскладка = модель.РаскладкаКолонок;
        for (int и = 0; и < раскладка.Count; и++)
        {
            var колонка = раскладка[и].Колонка;
            if (!ТекстоваяКолонка(колонка) || !Видно(модель, колонка)) continue;

            double ширина = 0;
            foreach (var в in сетка.Children)
            {
                // DesiredSize comes from the last measure pass. Hidden cells are skipped, and a
                // column whose cells all measure 0 keeps its width.
                if (Grid.GetColumn(в) != 1 + и || !в.IsVisible) continue;
                ширина = Math.Max(ширина, в.DesiredSize.Width);
            }
            if (ширина <= 0) continue;

            модель.ЗадатьШиринуКолонки(колонка, Math.Max(60, Math.Ceiling(ширина) + 6), true);
        }
    }

    /// <summary>
    /// Only these five kinds count as text columns and are shrunk; all others keep their widths.
    /// </summary>
    private static bool ТекстоваяКолонка(КолонкаЛенты колонка) =>
        колонка is КолонкаЛенты.Статья or КолонкаЛенты.Проект or КолонкаЛенты.Примечание
            or КолонкаЛенты.Объяснения or КолонкаЛенты.УчётнаяЗапись;

    private void ПрименитьСтолбцы(Grid сетка)
    {
        // A grid with fewer than 7 column definitions is left untouched.
        if (DataContext is not ГлавнаяМодель модель || сетка.ColumnDefinitions.Count < 7) return;

        сетка.ColumnDefinitions[0].Width = new GridLength(ШиринаКолонкиДаты(модель));

        var раскладка = модель.РаскладкаКолонок;
        // Entry i of the layout owns grid column 1 + i. Every child whose logical column matches
        // is moved there. A hidden column gets width 0, so it collapses while its cells stay in
        // the tree.
        for (int и = 0; и < раскладка.Count; и++)
        {
            var колонка = раскладка[и].Колонка;
            int ячейка  = 1 + и;

            foreach (var в in сетка.Children)
            {
                if (ЛогическаяКолонка(в) == колонка) Grid.SetColumn(в, ячейка);
            }

            сетка.ColumnDefinitions[ячейка].Width
                = Видно(модель, колонка) ? Ширина(раскладка[и], колонка) : new GridLength(0);
        }

        // The header span is recomputed last, after every column's visibility and width is
        // settled.
        ПоставитьПролётШапки(сетка, модель);
    }

    private void ПоставитьПролётШапки(Grid сетка, ГлавнаяМодель модель)
    {
        var раскладка  = модель.РаскладкаКолонок;
        // A plans header row (ШапкаПланов) spans 1 + every layout column, hidden ones included, is
        // left-aligned and has its width capped from the view width. Other group headers span what
        // ПролётШапки counts from the visible columns and stretch.
        var группаПовтора = сетка.DataContext is СтрокаРеестра строка && строка.ШапкаПланов;
        int пролёт = группаПовтора
            ? 1 + раскладка.Count
            : ПролётШапки(раскладка, к => Видно(модель, к));

        foreach (var в in сетка.Children)
        {
            if (!в.Classes.Contains("шапкаГруппы")) continue;
            Grid.SetColumnSpan(в, пролёт);
            в.MaxWidth            = группаПовтора ? ШиринаШапкиПланов(_ширинаВида) : double.PositiveInfinity;
            в.HorizontalAlignment = группаПовтора ? HorizontalAlignment.Left : HorizontalAlignment.Stretch;
        }
    }

    /// <summary>
    /// The result is the view width minus 50, never below 300; a non-finite or non-positive width
    /// means no cap. For example, 800 gives 750 and 320 gives 300.
    /// </summary>
    public static double ШиринаШапкиПланов(double ширинаВида) =>
        double.IsFinite(ширинаВида) && ширинаВида > 0
            ? Math.Max(300, ширинаВида - 50)
            : double.PositiveInfinity;
}
