using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Карточка расхода (<see cref="ВводРасхода"/>): кнопки карточки — команды её модели.</summary>
public partial class ДиалогРасхода : UserControl
{
    public ДиалогРасхода() => AvaloniaXamlLoader.Load(this);

    /// <summary>Плотность строк, ширина карточки и плашка беды следуют за моделью (<see cref="ВводИзменился"/>).</summary>
    protected override void OnDataContextChanged(System.EventArgs аргументы)
    {
        base.OnDataContextChanged(аргументы);
        if (DataContext is not ВводОперации ввод) return;
        Resources["ВысотаСтрокиЧасти"] = ввод.Плотно ? 31d : 35d;
        ввод.PropertyChanged += (_, с) => ВводИзменился(ввод, с);
    }

    /// <summary>«Чек…»: чек ФНС в карточку (<see cref="ЧекВКарточку"/>), подсказка о нём — <see cref="ВводОперации.ПодсказкаЧека"/>.</summary>
    private async void ОткрытьЧек(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ВводОперации ввод) await ЧекВКарточку.Выбрать(this, ввод);
    }

    /// <summary>«питомцу…»: части, которые узнаёт <see cref="ВводРасхода.КудаПитомцу"/>, — галками (узнанные по слову отмечены),
    /// кому из <see cref="ВводРасхода.Питомцы"/>, «запомнить» и «отнести» (<see cref="ОтнестиСтрокиПитомцу"/>).</summary>
    private void ОткрытьПитомцу(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ВводРасхода расход || отправитель is not Control кнопка) return;
        var строки = new List<(ЧастьЧека, CheckBox, string, Guid?)>();
        var столбец = new StackPanel { Spacing = 6, MinWidth = 260 };
        foreach (var часть in расход.Части)
        {
            if (расход.КудаПитомцу(часть) is not { } куда) continue;
            var галка = new CheckBox { Content = часть.Примечание.Length > 0 ? часть.Примечание : часть.ПодписьСтатьи, IsChecked = куда.Название != null };
            строки.Add((часть, галка, куда.Название ?? string.Empty, куда.СтатьяИд));
            столбец.Children.Add(галка);
        }
        var кому = new ComboBox { ItemsSource = расход.Питомцы.Select(ИмяПитомца).ToList(), PlaceholderText = "кому", HorizontalAlignment = HorizontalAlignment.Stretch };
        var запомнить = new CheckBox { Content = "запомнить" };
        var отнести = new Button { Content = "отнести" };
        var панель = new Flyout { Content = столбец };
        отнести.Click += (_, _) => ОтнестиСтрокиПитомцу(строки, кому, запомнить, расход, панель);
        столбец.Children.AddRange([кому, запомнить, отнести]);
        панель.ShowAt(кнопка);
    }

    /// <summary>Слово части запоминается для питомца, только если оно есть и питомец выбран.</summary>
    private static bool МожноЗапомнить((ЧастьЧека, CheckBox, string, Guid?) строка) =>
        строка.Item3.Trim().Length > 0 && строка.Item4 is not null;
}
