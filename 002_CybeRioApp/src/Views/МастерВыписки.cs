/*
 * Builds three item templates in code as static fields: a reconciliation line with a tick icon, a
 * plain remark line, and a row for one account found in a file. Each factory ignores its arguments
 * and builds fresh controls, whose bindings read the current DataContext item's properties by
 * name. In the account row, the item's НеГрузить flag drives the other controls: the checkbox
 * writes it, the new-name hint hides and the account picker is disabled while it is true.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class МастерВыписки : UserControl
{
    /// <summary>Строка сверки: галочка и текст.</summary>
    private static readonly FuncDataTemplate<object> ШаблонСверки = new((_, _) =>
    {
        var значок = new Значок
        {
            Размер = 12,
            Что = Значки.Галочка,
        };
        // The brush comes from the "Приход" resource as an observable, so the icon re-colours if
        // that resource changes after the template is built.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("Приход"));
        значок.VerticalAlignment = VerticalAlignment.Center;

        var текст = new TextBlock();
        // A path-less binding shows the whole item as text, so the items here are expected to be
        // strings or to render sensibly through their string form.
        текст.Bind(TextBlock.TextProperty, new Binding());
        текст.Classes.Add("сверка");
        текст.VerticalAlignment = VerticalAlignment.Center;

        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { значок, текст },
        };
    });

    /// <summary>Строка замечания.</summary>
    private static readonly FuncDataTemplate<object> ШаблонЗамечания = new((_, _) =>
    {
        var текст = new TextBlock();
        // Same whole-item binding as the reconciliation line, without the icon.
        текст.Bind(TextBlock.TextProperty, new Binding());
        текст.Classes.Add("замечание");
        return текст;
    });

    /// <summary>Строка счёта из файла: куда грузить и не пропустить ли.</summary>
    private static readonly FuncDataTemplate<object> ШаблонСчёта = new((_, _) =>
    {
        var название = new TextBlock();
        название.Bind(TextBlock.TextProperty, new Binding("Метка"));
        название.FontWeight = FontWeight.SemiBold;
        название.TextTrimming = TextTrimming.CharacterEllipsis;

        var подробности = new TextBlock();
        подробности.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        подробности.FontSize = 10.5;
        подробности.Classes.Add("тускло");

        var описание = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children = { название, подробности },
        };
        // Children are placed only in even columns; the odd columns of the grid below are 10-pixel
        // gaps.
        Grid.SetColumn(описание, 0);

        var имяНового = new TextBlock();
        Grid.SetColumn(имяНового, 2);
        // StringFormat wraps the value, e.g. Предложение "Касса" displays as новый счёт получит
        // имя «Касса».
        имяНового.Bind(TextBlock.TextProperty, new Binding("Предложение")
        {
            StringFormat = "новый счёт получит имя «{0}»",
        });
        имяНового.FontSize = 10.5;
        имяНового.Classes.Add("тускло");
        имяНового.VerticalAlignment = VerticalAlignment.Center;
        имяНового.TextWrapping = TextWrapping.Wrap;
        // The "!" prefix negates the bound value, so the hint shows only while the account is
        // still to be loaded.
        имяНового.Bind(Visual.IsVisibleProperty, new Binding("!НеГрузить"));

        var подпись = new TextBlock
        {
            Text = "на какой счёт программы",
            FontSize = 10.5,
            Margin = new Thickness(0, 0, 0, 2),
        };
        подпись.Classes.Add("тускло");

        var поле = new ПолеВыбора();
        // The picker gets the item's Счёт object as its own DataContext, so it binds against that
        // object rather than the row item.
        поле.Bind(StyledElement.DataContextProperty, new Binding("Счёт"));

        var выбор = new StackPanel
        {
            Children = { подпись, поле },
        };
        Grid.SetColumn(выбор, 4);
        выбор.Bind(InputElement.IsEnabledProperty, new Binding("!НеГрузить"));

        var пропуск = new CheckBox
        {
            Content = "не грузить",
        };
        Grid.SetColumn(пропуск, 6);
        // TwoWay writes the tick back to the item's НеГрузить, and the name line and picker both
        // follow that value.
        пропуск.Bind(CheckBox.IsCheckedProperty, new Binding("НеГрузить")
        {
            Mode = BindingMode.TwoWay,
        });
        пропуск.VerticalAlignment = VerticalAlignment.Center;
        пропуск.FontSize = 12;
        ToolTip.SetTip(пропуск, "Пропустить весь этот счёт файла");

        // The fixed 220 and 260 widths keep description and picker columns aligned across rows;
        // the star column absorbs leftover width for the wrapping hint.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("220,10,*,10,260,10,Auto"),
            VerticalAlignment = VerticalAlignment.Center,
            Children = { описание, имяНового, выбор, пропуск },
        };

        var рамка = new Border();
        // Only the bottom edge is drawn, giving a 1-pixel separator between stacked rows in the
        // "Черта" resource brush.
        рамка.Bind(Border.BorderBrushProperty, рамка.GetResourceObservable("Черта"));
        рамка.BorderThickness = new Thickness(0, 0, 0, 1);
        рамка.Padding = new Thickness(2, 7, 2, 7);
        рамка.Child = сетка;
        return рамка;
    });
}
