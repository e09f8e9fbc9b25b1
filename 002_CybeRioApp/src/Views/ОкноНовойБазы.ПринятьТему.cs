namespace CybeRio.App.Views;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.App.Services;
using CybeRio.App.ViewModels;

public partial class ОкноНовойБазы : Window
{
    public ОкноНовойБазы()
    {
        InitializeComponent();
        ПринятьТему(ТемаЭкрана.Текущая);
        ТемаЭкрана.Изменилась += (темное, акцент) => Dispatcher.UIThread.Post(() => ПринятьТему(темное, акцент));
        #if DEBUG
        this.AttachDevTools();
        #endif
    }

    public void ПринятьТему(ТемаЭкрана тема)
    {
        ApplyPaletteOverrides(тема.Темная);
        var фонКарточкиРесурс = this.TryFindResource("ФонКарточки", out var р) && р is IBrush кисть ? кисть : Рамка.Фон;
        Background = фонКарточкиРесурс;
        var hwnd = GetHandle();
        if (hwnd != 0)
            НастройкиОкно.ТемнаяТитлБар(hwnd, тема.Темная ? 1 : 0);
    }

    protected override void OnOpened(EventArgs e)
    {
        var h = GetHandle();
        if (h != 0)
        {
            var темное = ТемаЭкрана.Текущая.Темная;
            var режим = темное ? 1 : 0;
            НастройкиОкно.ТемнаяТитлБар(h, режим);
        }
        base.OnOpened(e);
    }

    private Control ПлиткаГлавы()
    {
        var плитка = new CheckBox();
        плитка.Classes.Add("плитка");
        плитка.Bind(ToggleButton.IsCheckedProperty, new Binding("Выбрана") { Mode = BindingMode.TwoWay });

        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        плитка.Content = сетка;

        var значок = new Значок { Размер = 26 };
        значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        сетка.Children.Add(значок);

        var тексты = new StackPanel();
        Grid.SetColumn(тексты, 1);
        сетка.Children.Add(тексты);

        var имя = new TextBlock();
        имя.Classes.Add("имя");
        имя.Bind(TextBlock.TextProperty, new Binding("Название"));
        тексты.Children.Add(имя);

        var описание = new TextBlock();
        описание.Classes.Add("описание");
        описание.Bind(TextBlock.TextProperty, new Binding("Описание"));
        тексты.Children.Add(описание);

        return плитка;
    }

    private Control КороткийТекст()
    {
        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding("Название"));
        текст.TextTrimming = TextTrimming.CharacterEllipsis;
        return текст;
    }

    private Control СтрокаСводки()
    {
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("30,150,*,Auto"),
            Margin = new Thickness(0, 0, 0, 10)
        };

        var значок = new Значок { Размер = 20, VerticalAlignment = VerticalAlignment.Top };
        значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        сетка.Children.Add(значок);

        var подпись = new TextBlock { FontSize = 13 };
        Grid.SetColumn(подпись, 1);
        подпись.Bind(TextBlock.TextProperty, new Binding("Название"));
        подпись.Bind(TextBlock.ForegroundProperty, подпись.GetResourceObservable("ТекстТусклый"));
        сетка.Children.Add(подпись);

        var значение = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Grid.SetColumn(значение, 2);
        значение.Bind(TextBlock.TextProperty, new Binding("Значение"));
        сетка.Children.Add(значение);

        var кнопка = new Button { FontSize = 12.5, Margin = new Thickness(12, 0, 0, 0) };
        Grid.SetColumn(кнопка, 3);
        кнопка.Classes.Add("ссылка");
        кнопка.Bind(Control.TagProperty, new Binding("Глава"));
        кнопка.Click += Изменить;
        var надпись = new TextBlock { Text = "изменить" };
        надпись.Classes.Add("ссылка");
        кнопка.Content = надпись;
        сетка.Children.Add(кнопка);

        return сетка;
    }
}
