using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>Раздел «Дело»: дерево товаров с остатками и заработком за отрезок (разметка РазделДела.axaml).</summary>
public partial class РазделДела : UserControl
{
    public РазделДела() => InitializeComponent();

    private ДелоМодель? Модель => DataContext as ДелоМодель;

    /// <summary>Раскрывает или сворачивает ветвь товаров.</summary>
    private void Переключить(object? о, RoutedEventArgs а)
    {
        if (о is Control { Tag: УзелТовара узел }) Модель?.Переключить(узел);
    }

    /// <summary>Щелчок по шапке столбца: сортировка по его ключу.</summary>
    private void Сортировать(object? о, RoutedEventArgs а)
    {
        if (о is Control { Tag: string ключ }) Модель?.Сортировать(ключ);
    }

    private void Архив(object? о, RoutedEventArgs а) => Показать(Модель?.Архивировать());

    private void Удалить(object? о, RoutedEventArgs а) => Показать(Модель?.Удалить());

    /// <summary>Возражение службы товаров выводится строкой в шапке.</summary>
    private void Показать(CybeRio.Data.ИтогЗаписи? итог) =>
        Ошибка.Text = итог is { Удалось: false } ? string.Join(" ", итог.Возражения.Select(в => в.Текст)) : "";

    private void НовыйТовар(object? о, RoutedEventArgs а) => _ = Товар(null);

    /// <summary>Двойной щелчок по товару открывает его карточку.</summary>
    private void ПравкаТовара(object? о, TappedEventArgs а)
    {
        if (Модель?.Выбранный is { } узел) _ = Товар(узел.Ид);
    }

    /// <summary>Карточка товара: новый (под выбранным) или правка.</summary>
    private async Task Товар(Guid? ид)
    {
        if (Модель is not { } модель) return;
        using var база = модель.СоздатьКонтекст();
        var карточка = ид is { } есть ? КарточкаТовара.Правка(база, есть) : КарточкаТовара.Новый(база, модель.Выбранный?.Ид);
        if (await Карточка(карточка.Заголовок, карточка, карточка.Сохранить,
                РазделСроков.ПодписанноеПоле("Название", РазделСроков.Поле("Название")),
                РазделСроков.ПодписанноеПоле("Где в списке", РазделСроков.Выбор("Родители", "Родитель")),
                РазделСроков.ПодписанноеПоле("Единица", РазделСроков.Выбор("Единицы", "Единица")),
                РазделСроков.ПодписанноеПоле(карточка.ПодписьЦены, РазделСроков.Поле("ЦенаПродажи")),
                РазделСроков.ПодписанноеПоле("Примечание", РазделСроков.Поле("Примечание"))))
            модель.Перечитать(карточка.Записан);
    }

    private async void НовоеМесто(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель) return;
        using var база = модель.СоздатьКонтекст();
        var карточка = КарточкаМеста.Новое(база);
        if (await Карточка(карточка.Заголовок, карточка, карточка.Сохранить,
                РазделСроков.ПодписанноеПоле("Название", РазделСроков.Поле("Название"))))
            модель.Перечитать();
    }

    /// <summary>Закупка или продажа — вид в Tag кнопки; одна строка товара.</summary>
    private async void Сделка(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || (о as Control)?.Tag is not ВидСделки вид) return;
        using var база = модель.СоздатьКонтекст();
        var карточка = КарточкаСделки.Новая(база, вид, модель.Выбранный?.Ид);
        Control Дерево(string путь) => new ПолеВыбора { [!DataContextProperty] = new Binding(путь) };
        if (await Карточка(карточка.Заголовок, карточка, карточка.Сохранить,
                РазделСроков.ПодписанноеПоле(карточка.ПодписьСчёта, Дерево("Счёт")),
                РазделСроков.ПодписанноеПоле(карточка.ПодписьСтатьи, Дерево("Статья")),
                РазделСроков.ПодписанноеПоле(карточка.ПодписьСтороны, РазделСроков.Поле("Сторона")),
                РазделСроков.ПодписанноеПоле(карточка.ПодписьМеста, РазделСроков.Выбор("Места", "Место")),
                РазделСроков.ПодписанноеПоле("Товар", Дерево("Строки[0].Товар")),
                РазделСроков.ПодписанноеПоле("Сколько", РазделСроков.Поле("Строки[0].Штуки")),
                РазделСроков.ПодписанноеПоле("Сумма", РазделСроков.Поле("Строки[0].Сумма")),
                new TextBlock { [!TextBlock.TextProperty] = new Binding("Итог") }))
            модель.Перечитать();
    }

    /// <summary>Диалог карточки: поля формы и Беда карточки; неудавшееся сохранение держит диалог открытым.</summary>
    private static async Task<bool> Карточка(string заголовок, object карточка, Func<bool> сохранить, params Control[] поля)
    {
        var форма = new StackPanel { Spacing = 6, MinWidth = 480, DataContext = карточка };
        форма.Children.AddRange(поля);
        форма.Children.Add(new TextBlock { Foreground = Brushes.IndianRed, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Беда") });
        var диалог = new FAContentDialog
        {
            Title = заголовок,
            Content = форма,
            PrimaryButtonText = "Сохранить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary
        };
        диалог.PrimaryButtonClick += (_, событие) => событие.Cancel = !сохранить();
        диалог.Closing += (_, _) => ВыборВДереве.ЗакрытьРаскрытый();
        return await диалог.ShowAsync() == FAContentDialogResult.Primary;
    }
}
