using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

/// <summary>
/// Заставка: три стартовые дороги и суть приложения — одна строка. Под ними — сетка плиток-модулей:
/// что показывать, в каком порядке и какой ширины, плюс быстрые внесения. Сама сетка написана в xaml
/// (она сложная); здесь — только отдача клика по плитке в Оболочку, которая знает разделы.
/// </summary>
public partial class РазделГлавной : UserControl
{
    /// <summary>Клик по плитке: панель умеет только «внести одну запись», поэтому из раздела несём по цепочке.</summary>
    private void ПриНажатии(object? источник, RoutedEventArgs е)
    {
        // Only buttons carrying a string tag name a tile. Any other sender is ignored.
        if (источник is not Button { Tag: string что } кнопка) return;

        // «Вопрос»: окошко-подсказка над плиткой — что это и чего ждёт от тебя. Повторный клик — закрыть.
        if (string.Equals(что, НастройкиПлиток.ИмяВопроса, StringComparison.Ordinal))
        {
            var окно = new ПодсказкаЯсно
            {
                Подсказка = НастройкиПлиток.ПодсказкаКПлитке(УкоротитьИмя(ViewModel.Плитка.Имя)),
            };
            // The popup is anchored to the pressed button, offset 10 right and 8 down.
            окно.PlacementTarget = кнопка; окно.HorizontalOffset = 10; окно.VerticalOffset = 8;
            окно.Открыть();
            return;
        }

        if (ДатьСтроку(что) is { } строка) new СводкаПлитки(строка, что);
    }

    /// <summary>Имя плитки — для подсказки; длинное имя в одну строку ужимаем многоточием.</summary>
    private static string УкоротитьИмя(string имя)
        => имя.Length <= 44 ? имя : string.Concat(имя.AsSpan(0, 42), "…");

    /// <summary>Сводка развёрнута: тронули что-то в ней (добавили/сняли/скрыли/плитку) — перерисовать и её.</summary>
    private void РеагироватьНаИзменениеПлитки(object? и, НастройкиПлиток.Изменение с)
    {
        // The summary is rebuilt only while it is the screen on show. Otherwise nothing happens
        // here.
        if (_оболочка?.Содержимое is ЭкранСводкиПлитки)
        {
            // A fresh screen is built from the current tile details, and navigation replaces the
            // stale one.
            _оболочка.ПерейтиНа(new ЭкранСводкиПлитки(НастройкиПлиток.Подробности(с.ИмяПлитки), _оболочка));
        }
    }

    /// <summary>Шестерёнка на плитке: во всю ширину ⇄ обычная — новое место и самой плитке, и её сводке — и сразу перерисовка.</summary>
    private void ПереключитьШирину(object? источник, RoutedEventArgs е)
    {
        if (источник is Button { Tag: string что }) НастройкиПлиток.ПереключитьШирину(что);
    }

    /// <summary>Шестерёнка → «Скрыть с доски»: плитка уходит с доски, вернуть — в «Что показывать, в каком порядке и какой ширины».</summary>
    private void СкрытьПлитку(object? источник, RoutedEventArgs е)
    {
        if (источник is Button { Tag: string что }) НастройкиПлиток.СкрытьПлитку(что);
    }

    /// <summary>Плитка «Бюджет месяца»: заголовок с шестерёнкой, полоска израсходованной доли и строка итога.</summary>
    private Button СоздатьПлиткуБюджета()
    {
        var плитка = new Button();
        плитка.Classes.Add("плитка");
        // Tile classes follow the bound data, so width and goal styling change without rebuilding
        // the tile.
        плитка.BindClass("цель", new Binding("Цель"), null);
        плитка.BindClass("широкая", new Binding("Широкая"), null);
        ToolTip.SetTip(плитка, "Открыть «Бюджет»");

        var столбец = new StackPanel { Spacing = 10 };
        плитка.Content = столбец;

        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        столбец.Children.Add(шапка);

        var заголовок = new TextBlock { Text = "БЮДЖЕТ МЕСЯЦА", VerticalAlignment = VerticalAlignment.Center };
        заголовок.Classes.Add("заголовокПлитки");
        шапка.Children.Add(заголовок);

        var шестерёнка = new Button();
        шапка.Children.Add(шестерёнка);
        // The Auto column holds the gear at the right edge while the title takes the remaining
        // width.
        Grid.SetColumn(шестерёнка, 1);
        шестерёнка.Classes.Add("шестерёнка");
        ToolTip.SetTip(шестерёнка, "Настройка плитки");

        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        var вШирину = new MenuItem { Header = "Во всю ширину" };
        вШирину.Click += ПереключитьШирину;
        ToolTip.SetTip(вШирину, "Плитка займёт два места в ряду — графику будет просторнее");
        меню.Items.Add(вШирину);
        var скрыть = new MenuItem { Header = "Скрыть с доски", Tag = "бюджет" };
        скрыть.Click += СкрытьПлитку;
        ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");
        меню.Items.Add(скрыть);
        шестерёнка.Flyout = меню;

        var значок = new Значок { Размер = 13, Что = Действия.Шестерёнка };
        // Colours come from resource observables, so a theme switch repaints the icon and the bar.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        шестерёнка.Content = значок;

        // A radius of half the height, 5 of 10, gives rounded ends.
        var полоса = new Border { Height = 10, CornerRadius = new CornerRadius(5) };
        полоса.Bind(Border.BackgroundProperty, полоса.GetResourceObservable("ФонГруппы"));
        // With no limit set there is no share to show, so the whole bar is hidden and only the
        // summary line remains.
        полоса.Bind(Visual.IsVisibleProperty, new Binding("Бюджет.ЕстьЛимит"));
        столбец.Children.Add(полоса);

        // Scaling is anchored at the left edge, vertically centred, so a share scaled below full
        // grows from the left rather than shrinking toward the middle.
        var заполнение = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            CornerRadius = new CornerRadius(5),
            RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative),
        };
        заполнение.Bind(Border.BackgroundProperty, заполнение.GetResourceObservable("Акцент"));
        // The fill always stretches to the full bar and is scaled horizontally by the spent share,
        // so the bar's layout never changes as the share moves.
        заполнение.Bind(Visual.RenderTransformProperty, new Binding("Бюджет.Доля") { Converter = Доли.Масштаб });
        полоса.Child = заполнение;

        var итог = new TextBlock { FontSize = 12.5, TextWrapping = TextWrapping.Wrap };
        итог.Bind(TextBlock.TextProperty, new Binding("Бюджет.Итог"));
        // The two classes bind to opposite values of the same flag, so exactly one of them is
        // always applied.
        итог.BindClass("тускло", new Binding("!Бюджет.Перерасход"), null);
        итог.BindClass("минус", new Binding("Бюджет.Перерасход"), null);
        столбец.Children.Add(итог);

        return плитка;
    }
}
