using Avalonia.Controls;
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

    /// <summary>Слово части запоминается для питомца, только если оно есть и питомец выбран.</summary>
    private static bool МожноЗапомнить((ЧастьЧека, CheckBox, string, Guid?) строка) =>
        строка.Item3.Trim().Length > 0 && строка.Item4 is not null;
}
