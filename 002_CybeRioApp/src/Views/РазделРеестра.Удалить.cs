/*
 * Edits and removes the selected register record, and also holds dialog and style helpers used
 * across the section's partial files. Before deleting, it checks whether a calendar rule created
 * the record and offers to skip that occurrence or stop the rule, since plain deletion would let
 * the rule create it again. Changes run inside ЖурналОтмены.Начать scopes with a fresh context,
 * then ПеречитатьИВыбрать rereads the list and Подвести runs. Opening a record and changing its
 * kind both look up the operation, then let Показать open the matching expense, income or transfer
 * card with its own context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using CybeRio.App;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    private void Удалить(object отправитель, RoutedEventArgs аргументы)
    {
        // Deletion takes the multi-record path only when group counting is on and the list's
        // selection holds at least one real record. The == true also covers a missing list or
        // selection. Otherwise only the current record goes through Убрать.
        if (DataContext is ГлавнаяМодель модель && модель.ГрупповойПодсчёт
                                                && this.FindControl<ListBox>("СписокРеестра")?.SelectedItems?.OfType<СтрокаРеестра>()
                                                                .Any(с => с.ЭтоЗапись) == true)
            УдалитьОтмеченные(отправитель, аргументы);
        else
            _ = Убрать();
    }

    private void Поднять(object отправитель, RoutedEventArgs аргументы) => Сдвинуть(1);

    private void Опустить(object отправитель, RoutedEventArgs аргументы) => Сдвинуть(-1);

    /// <summary>
    /// направление is +1 for Поднять and -1 for Опустить and is passed unchanged to
    /// СлужбаОпераций.Сдвинуть. The context opens and closes inside the journal scope.
    /// </summary>
    private void Сдвинуть(int направление)
    {
        if (DataContext is not ГлавнаяМодель модель || модель.Выбранная?.ОперацияИд is not { } ид)
            return;
        using (ЖурналОтмены.Начать("перемещение в дне"))
        {
            using (var база = модель.СоздатьКонтекст())
            {
                var итог = new СлужбаОпераций(база).Сдвинуть(ид, направление);
                if (итог.Удалось)
                {
                    // After a successful move the same id is reselected, so the selection follows
                    // the moved record.
                    модель.ПеречитатьИВыбрать(ид);
                    Подвести();
                }
                else
                    Пожаловаться(итог);
            }
        }
    }

    private void СделатьПереводом(object отправитель, RoutedEventArgs аргументы)
        => _ = СменитьВид(ВидОперации.Перевод);

    private void СделатьРасходом(object отправитель, RoutedEventArgs аргументы)
        => _ = СменитьВид(ВидОперации.Расход);

    private void СделатьДоходом(object отправитель, RoutedEventArgs аргументы)
        => _ = СменитьВид(ВидОперации.Доход);

    /// <summary>Возврат выбранной покупки: карточка дохода со счётом, статьёй и проектом покупки.</summary>
    private void ВозвратПокупки(object отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель { Выбранная.ОперацияИд: { } ид })
            _ = Показать(база => ВводДохода.ОткрытьВозврат(база, ид), ввод => new ДиалогДохода { DataContext = ввод });
    }

    private async Task СменитьВид(ВидОперации куда)
    {
        // The check runs before any card opens, in a context that is closed before Показать builds
        // its own. A transfer target uses ПочемуНельзяВПеревод, a current transfer uses
        // ПочемуНельзяИзПеревода, and an expense–income swap uses ПочемуНельзяСменитьЗнак.
        if (DataContext is not ГлавнаяМодель модель || модель.Выбранная?.ОперацияИд is not { } ид)
            return;
        using (var база = модель.СоздатьКонтекст())
        {
            var служба = new СлужбаОпераций(база);
            // Whether the record is currently a transfer is read from the selected row, not from
            // the database.
            var перевод = модель.Выбранная?.ВидЗаписи is ВидОперации.Перевод;
            var почему = куда == ВидОперации.Перевод ? служба.ПочемуНельзяВПеревод(ид)
                       : перевод ? служба.ПочемуНельзяИзПеревода(ид)
                                  : служба.ПочемуНельзяСменитьЗнак(ид);
            // A non-null reason is shown and stops the change; null means the switch may go ahead.
            if (почему != null)
            {
                await Сказать("", почему);
                return;
            }
        }
        switch (куда)
        {
            case ВидОперации.Расход:
                await Показать(база => ВводРасхода.Открыть(база, ид, true), ввод => new ДиалогРасхода { DataContext = ввод });
                break;
            case ВидОперации.Перевод:
                await Показать(база => ВводПеревода.Открыть(база, ид, true), ввод => new ДиалогПеревода { DataContext = ввод });
                break;
            // The default branch serves ВидОперации.Доход.
            default:
                await Показать(база => ВводДохода.Открыть(база, ид, true), ввод => new ДиалогДохода { DataContext = ввод });
                break;
        }
    }

    // Двойной щелчок по строке ленты открывает запись для правки.
    private void СтрокаДвойнойЩелчок(object? отправитель, TappedEventArgs аргументы) => _ = Открыть(true);

    private async Task Открыть(bool правка)
    {
        if (DataContext is not ГлавнаяМодель модель || модель.Выбранная?.ОперацияИд is not { } ид)
            return;

        ВидОперации? вид;
        using (var база = модель.СоздатьКонтекст())
        {
            // Почему returns a reason the record cannot be opened, or null. The reason is shown,
            // and no card opens.
            if (СнимокОперации.Почему(база, ид) is { } почему)
            {
                await Сказать("", почему);
                return;
            }
            вид = СнимокОперации.Прочитать(база, ид).Вид;
        }
        // The kind comes from the stored snapshot. A kind outside these three cases opens nothing,
        // and правка is passed on to decide whether the card edits.
        switch (вид)
        {
            case ВидОперации.Расход:
                await Показать(база => ВводРасхода.Открыть(база, ид, правка), ввод => new ДиалогРасхода { DataContext = ввод });
                break;
            case ВидОперации.Доход:
                await Показать(база => ВводДохода.Открыть(база, ид, правка), ввод => new ДиалогДохода { DataContext = ввод });
                break;
            case ВидОперации.Перевод:
                await Показать(база => ВводПеревода.Открыть(база, ид, правка), ввод => new ДиалогПеревода { DataContext = ввод });
                break;
        }
    }

    private async Task Убрать()
    {
        if (DataContext is not ГлавнаяМодель модель || модель.Выбранная is not { ОперацияИд: { } ид } строка)
            return;
        // The question names the record by its Статья, unless it is empty or the "—" placeholder.
        var что = строка.Статья.Length > 0 && строка.Статья != "—" ? $"«{строка.Статья}»" : "эту запись";
        // Only a planned row made by a rule tries the rule path. When УбратьЗаписьПравила returns
        // false because no rule owns the record, normal confirmation follows.
        if (строка.План && строка.ИзПравила && await УбратьЗаписьПравила(модель, ид))
            return;
        if (!await Спросить("Удалить запись", $"Удалить {что}? Остатки счетов пересчитаются сразу. Это насовсем."))
            return;

        УдалитьНасовсем(модель, ид);
    }

    /// <summary>
    /// Both scopes are declared with using var, so they close at method end, after the reread and
    /// Подвести.
    /// </summary>
    private void УдалитьНасовсем(ГлавнаяМодель модель, Guid ид)
    {
        using var отмена = ЖурналОтмены.Начать("удаление записи");
        using var база = модель.СоздатьКонтекст();
        var итог = new СлужбаОпераций(база).Удалить(ид);
        if (!итог.Удалось)
        {
            Пожаловаться(итог);
            return;
        }

        // The selection is cleared because the deleted record can no longer be selected.
        модель.ПеречитатьИВыбрать(null);
        Подвести();
    }

    private async Task УдалитьИзКарточки(ГлавнаяМодель модель, Guid ид)
    {
        var отПравила = false;
        using (var база = модель.СоздатьКонтекст())
        {
            // Here rule origin is guessed from the stored flag: an unconfirmed operation counts as
            // possibly rule-made. A missing id gives false from FirstOrDefault and goes straight
            // to deletion.
            отПравила = база.Операции.AsNoTracking()
                            .Where(о => о.Ид == ид)
                            .Select(о => !о.Подтверждена)
                            .FirstOrDefault();
        }
        if (отПравила && await УбратьЗаписьПравила(модель, ид))
            return;

        УдалитьНасовсем(модель, ид);
    }

    /// <summary>Запись завело правило: спрашивает, пропустить этот срок или остановить правило. <c>false</c> — запись не от правила.</summary>
    private async Task<bool> УбратьЗаписьПравила(ГлавнаяМодель модель, Guid ид)
    {
        using var база = модель.СоздатьКонтекст();
        var служба = new СлужбаПовторений(база);
        // ЧьяЗапись returns null when no rule owns the record, and false then lets callers carry
        // on with ordinary deletion. The fourth tuple member is ignored.
        if (служба.ЧьяЗапись(ид) is not { } чья)
            return false;
        var (проводка, срок, правило, _) = чья;

        var выбор = await new FAContentDialog
        {
            Title = "Запись заведена правилом",
            Content = new TextBlock
            {
                Text = $"Эту запись завело правило календаря «{правило}» на {срок:dd.MM.yyyy}. Если просто удалить, правило заведёт её снова."
                     + Environment.NewLine + Environment.NewLine
                     + "Пропустить этот раз — или остановить правило целиком?",
                TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440,
            },
            PrimaryButtonText = "Пропустить этот раз",
            SecondaryButtonText = "Остановить правило",
            CloseButtonText = "Отмена",
        }.ShowAsync();
        // None covers Отмена and a closed dialog. Returning true still stops the caller, so
        // nothing is deleted.
        if (выбор == FAContentDialogResult.None)
            return true;

        ИтогЗаписи итог;
        // The primary choice skips only this occurrence's date, and the secondary one stops the
        // rule from today. The journal scope is labelled by the choice and tied to the rule entry
        // through Предмет<Повторение>.
        using (ЖурналОтмены.Начать(выбор == FAContentDialogResult.Primary ? "пропуск срока" : "остановка правила")
                          .Предмет<Повторение>(проводка))
        {
            итог = выбор == FAContentDialogResult.Primary ? служба.Пропустить(проводка, срок) : служба.Остановить(проводка, DateOnly.FromDateTime(DateTime.Today));
        }
        // On failure the method still returns true, so the caller does not fall back to deleting
        // the record.
        if (!итог.Удалось)
        {
            Пожаловаться(итог);
            return true;
        }

        // Both the register and the calendar are reread, because skipping or stopping changes what
        // each of them shows.
        модель.ПеречитатьИВыбрать(null);
        модель.Календарь.Перечитать();
        Подвести();
        return true;
    }

    public static Control ЗаголовокКарточки(ВводОперации ввод)
    {
        // Each kind picks a background key (фон) and an accent key (вид). Income and transfer get
        // stroked paths, and any other kind, expense included, gets a flat rectangle.
        string фон, вид;
        Control метка;
        switch (ввод.ВидКарточки)
        {
            case ВидОперации.Доход: (фон, вид) = ("ФонДохода", "Приход");
                метка = new Avalonia.Controls.Shapes.Path { Width = 15, Height = 15, Stretch = Avalonia.Media.Stretch.Uniform, StrokeThickness = 2, StrokeLineCap = Avalonia.Media.PenLineCap.Round, Data = Avalonia.Media.Geometry.Parse("M8 3.6 L8 12.4 M3.6 8 L12.4 8") };
                break;
            case ВидОперации.Перевод:
                метка = new Avalonia.Controls.Shapes.Path { Width = 15, Height = 15, Stretch = Avalonia.Media.Stretch.Uniform, StrokeThickness = 1.8, StrokeLineCap = Avalonia.Media.PenLineCap.Round, StrokeJoin = Avalonia.Media.PenLineJoin.Round, Data = Avalonia.Media.Geometry.Parse("M2.6 5.4 L11.8 5.4 L9.6 3.2 M13.4 10.6 L4.2 10.6 L6.4 12.8") };
                (фон, вид) = ("ФонПеревода", "Акцент");
                break;
            default: (фон, вид) = ("ФонРасхода", "Минус");
                метка = new Avalonia.Controls.Shapes.Rectangle { Width = 14, Height = 2.2, RadiusX = 1, RadiusY = 1, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
                break;
        }
        // The rectangle is coloured through Fill and the paths through Stroke. Both bind with
        // DynamicResourceExtension, so the colour follows resource changes.
        if (метка is Avalonia.Controls.Shapes.Shape знак)
        {
            if (знак is Avalonia.Controls.Shapes.Rectangle)
                знак[!Avalonia.Controls.Shapes.Shape.FillProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(вид);
            else
                знак[!Avalonia.Controls.Shapes.Shape.StrokeProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(вид);
        }
        var заголовок = new TextBlock { Text = ввод.Заголовок, FontSize = 17, FontWeight = Avalonia.Media.FontWeight.SemiBold, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
        заголовок[!TextBlock.ForegroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(вид);
        var пояснение = new TextBlock
        {
            FontSize = 13.5, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            Opacity = 0.8, IsVisible = false,
        };
        пояснение[!TextBlock.ForegroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(вид);

        // Подсказка, when set, appears next to the title; when null, the hint is hidden.
        void обновить()
        {
            if (ввод.Подсказка is { } текст)
            {
                пояснение.Text = текст;
                пояснение.IsVisible = true;
            }
            else
                пояснение.IsVisible = false;
        }
        // Refresh runs on every property change of ввод, not only Подсказка. The handler keeps the
        // header's controls reachable for as long as ввод lives.
        ввод.PropertyChanged += (_, _) => обновить();
        обновить();

        var карта = new Border { CornerRadius = new Avalonia.CornerRadius(6), Padding = new Avalonia.Thickness(10, 3, 12, 4), HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left, Child = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 10, Children = { метка, заголовок, пояснение } } };
        карта[!Border.BackgroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(фон);
        // Only the tooltip is set here; dragging and recentering the card are handled elsewhere.
        ToolTip.SetTip(карта, "Карточку можно сдвинуть за заголовок — заглянуть в ленту под ней. Двойной щелчок — обратно в центр");
        return карта;
    }

    private async Task<bool> Спросить(string заголовок, string вопрос,
                                      string действие = "Удалить", string отказ = "Отмена")
    {
        // The refusal is the default button. Only the primary button gives true, and any other way
        // of closing the dialog counts as no.
        var ответ = await new FAContentDialog
        {
            Title = заголовок,
            Content = new TextBlock { Text = вопрос, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440 },
            PrimaryButtonText = действие,
            CloseButtonText = отказ,
            DefaultButton = FAContentDialogButton.Close,
        }.ShowAsync(TopLevel.GetTopLevel(this));
        return ответ == FAContentDialogResult.Primary;
    }

    private async Task Сказать(string заголовок, string текст)
    {
        // The dialog has only a close button. Callers pass an empty title for plain notices and
        // discard the task when they do not need to wait.
        await new FAContentDialog
        {
            Title = заголовок,
            Content = new TextBlock { Text = текст, TextWrapping = Avalonia.Media.TextWrapping.Wrap },
            CloseButtonText = "Понятно",
        }.ShowAsync();
    }

    private void Пожаловаться(ИтогЗаписи итог)
    {
        // With no objections the failure stays silent, because there is nothing to say.
        if (итог.Возражения.Count == 0)
            return;
        _ = Сказать("Не получилось", string.Join(" ", итог.Возражения.Select(в => в.Текст)));
    }

    /// <summary>
    /// The style targets the templated PrimaryButton of any FAContentDialog it is applied to and
    /// puts an icon before the button text. The text foreground binds to the nearest
    /// ContentPresenter's Foreground, and the icon brush binds to the text's Foreground, so both
    /// follow the button's states.
    /// </summary>
    public static Avalonia.Styling.Style ДискетаНаЗаписать()
        => new(x => x.OfType<FAContentDialog>().Template().OfType<Button>().Name("PrimaryButton"))
           {
               Setters =
               {
                   new Setter(ContentControl.ContentTemplateProperty, new FuncDataTemplate<object>((_, _) =>
                   {
                       var значок = new Значок
                       { Размер = 15, Что = CybeRio.App.ViewModels.Значки.Действия.Дискета, VerticalAlignment = VerticalAlignment.Center };
                       var текст = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                       текст[!Avalonia.Controls.TextBlock.TextProperty] = new Avalonia.Data.Binding(".");
                       текст[!Avalonia.Controls.TextBlock.ForegroundProperty] = new Avalonia.Data.Binding("Foreground")
                       { RelativeSource = new Avalonia.Data.RelativeSource(Avalonia.Data.RelativeSourceMode.FindAncestor) { AncestorType = typeof(Avalonia.Controls.Presenters.ContentPresenter) } };
                       значок[!Значок.КистьProperty] = new Avalonia.Data.Binding("Foreground") { Source = текст };
                       return new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 7, HorizontalAlignment = HorizontalAlignment.Center, Children = { значок, текст } };
                   }, true)),
               },
           };

    /// <summary>
    /// Same approach for SecondaryButton, but the icon and text both take the Минус resource, so
    /// they keep that colour instead of following the button's foreground.
    /// </summary>
    public static Avalonia.Styling.Style КорзинаНаУдалить()
        => new(x => x.OfType<FAContentDialog>().Template().OfType<Button>().Name("SecondaryButton"))
           {
               Setters =
               {
                   new Setter(ContentControl.ContentTemplateProperty, new FuncDataTemplate<object>((_, _) =>
                   {
                       var значок = new Значок
                       { Размер = 15, Что = CybeRio.App.ViewModels.Значки.Действия.Удаление, VerticalAlignment = VerticalAlignment.Center };
                       var текст = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                       текст[!Avalonia.Controls.TextBlock.TextProperty] = new Avalonia.Data.Binding(".");
                       var панель = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 7, HorizontalAlignment = HorizontalAlignment.Center, Children = { значок, текст } };
                       значок.Bind(Значок.КистьProperty, Avalonia.Controls.ResourceNodeExtensions.GetResourceObservable(панель, "Минус"));
                       текст.Bind(Avalonia.Controls.TextBlock.ForegroundProperty, Avalonia.Controls.ResourceNodeExtensions.GetResourceObservable(панель, "Минус"));
                       return панель;
                   }, true)),
               },
           };
}
