/*
 * Holds part of the main-section view: a tile template built in code, plus three click handlers
 * that act on reminder entries. Each handler takes the reminder record from the sender's Tag and
 * the view model from Модель, asks the user for input through a dialog, and passes the model
 * call's result to Сообщить. Payment reminders and planned operations go to different model
 * methods.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    /// <summary>
    /// Builds a ContentControl's visual tree as a Border around a ContentPresenter. Background,
    /// border, corner radius and padding are bound from the templated control, so a tile's look is
    /// set on the ContentControl itself.
    /// </summary>
    private static readonly FuncControlTemplate<ContentControl> ШаблонПлитки = new((_, имена) =>
    {
        Border фон = new() { Name = "ФонПлитки" };
        // The border is registered in the template name scope under ФонПлитки, so it can be found
        // by that name.
        имена.Register("ФонПлитки", фон);
        фон.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        фон.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        фон.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        фон.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
        фон.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        // The shadow is set at Template priority, so a style or a local value on the border takes
        // precedence over it.
        фон.SetValue(Border.BoxShadowProperty, BoxShadows.Parse("0 3 10 0 #26000000"), BindingPriority.Template);
        ContentPresenter содержимое = new();
        фон.Child = содержимое;
        содержимое.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        содержимое.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        содержимое.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
        содержимое.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
        return фон;
    });

    /// <summary>
    /// Reschedules a reminder. The date picker starts at the reminder's current date at midnight.
    /// </summary>
    private async void ПеренестиНапоминание(object? отправитель, RoutedEventArgs события)
    {
        if (!(отправитель is Control f && f.Tag is ЗаписьНапоминания з && Модель is { } м))
            return;
        CalendarDatePicker выбор = new()
        {
            SelectedDate = з.Дата.ToDateTime(TimeOnly.MinValue), Width = 200,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        FluentAvalonia.UI.Controls.FAContentDialog i = new()
        {
            Title = "Перенести на…", Content = new StackPanel
            {
                Spacing = 10, Children =
                {
                    new TextBlock
                    {
                        // The prompt text differs for payments and for planned operations.
                        Text = з.ЭтоПлатёж
                            ? $"Напоминание «{з.Что}» сработает в новый день."
                            : $"«{з.Что}» останется запланированной — уже на новый день.",
                        TextWrapping = TextWrapping.Wrap, MaxWidth = 380
                    },
                    выбор
                }
            },
            PrimaryButtonText = "Перенести", CloseButtonText = "Отмена",
            DefaultButton = FluentAvalonia.UI.Controls.FAContentDialogButton.Primary
        };
        // Nothing changes if the dialog is closed without the primary button or if the date was
        // cleared.
        if (await i.ShowAsync() != FluentAvalonia.UI.Controls.FAContentDialogResult.Primary || выбор.SelectedDate is not { } дата)
            return;
        // Only the date part of the picked value reaches the model.
        Сообщить(з.ЭтоПлатёж ? м.ПеренестиПлатёж(з.Ид, DateOnly.FromDateTime(дата)) : м.Перенести(з.Ид, DateOnly.FromDateTime(дата)));
    }

    private async void ВнестиПлатёж(object? отправитель, RoutedEventArgs события)
    {
        // The handler stops if ТолькоЧтоБыло returns true or if the model returns no payment data
        // for the reminder.
        if (отправитель is Button f && f.Tag is ЗаписьНапоминания з && Модель is { } м && !ТолькоЧтоБыло()
            && м.ДанныеПлатежа(з.Ид) is { } п
            && await БыстраяЗапись.Открыть(this, ВидОперации.Расход, п.Категория, п.Счёт, ввод =>
                {
                    // The note is always copied, but the amount is filled in only when the payment
                    // has one.
                    ввод.Примечание = п.Примечание;
                    if (п.Сумма is { } с)
                        ввод.Сколько = Деньги.ДляПравки(с, ввод.Знаков);
                }) is { } введено && !введено.Запланировано)
            Сообщить(м.ОтметитьПлатёж(з.Ид, DateOnly.FromDateTime(введено.Когда.Date)));
    }

    /// <summary>
    /// Carries out a planned reminder after confirmation.
    /// </summary>
    private async void ВнестиНапоминание(object? отправитель, RoutedEventArgs события)
    {
        if (!(отправитель is Button f && f.Tag is ЗаписьНапоминания з && Модель is { } м) || ТолькоЧтоБыло())
            return;
        // A null answer cancels. A true answer posts with today's date, and false passes null
        // instead.
        if (await ПроведениеБудущей.Спросить(this, з.Дата, з.Что) is not { } проведено)
            return;
        IReadOnlyList<long>? суммы = null;
        if (з.Уточняется)
        {
            // The database context lives only while the amount dialog is open. A null list of
            // amounts cancels the whole action.
            using (КонтекстБазы контекст = м.СоздатьКонтекст())
                суммы = await УточнениеСуммы.Спросить(контекст, з.Ид, з.Что);
            if (суммы == null) return;
        }
        Сообщить(м.Провести(з.Ид, проведено ? DateOnly.FromDateTime(DateTime.Today) : null, суммы));
    }
}
