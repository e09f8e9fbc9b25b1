using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Кнопка «глаз»: прячет и показывает итоги. Спрятанные суммы размыты классом окна «итогиСкрыты».
/// </summary>
public sealed class КнопкаГлаза : Button
{
    public КнопкаГлаза()
    {
        Content = "👁";
        Padding = new Thickness(6, 2);
        this[!ToolTip.TipProperty] = new Binding(nameof(ГлавнаяМодель.ПодсказкаГлаза));
        Click += (_, _) =>
        {
            if (Модель() is { } модель)
            {
                модель.ИтогиСкрыты = !модель.ИтогиСкрыты;
                if (TopLevel.GetTopLevel(this) is { } верх) Подключить(верх, модель.ИтогиСкрыты);
            }
        };
    }

    protected override System.Type StyleKeyOverride => typeof(Button);

    private ГлавнаяМодель? Модель() =>
        DataContext as ГлавнаяМодель ?? TopLevel.GetTopLevel(this)?.DataContext as ГлавнаяМодель;

    /// <summary>Класс окна «итогиСкрыты» по флагу модели.</summary>
    public static void Подключить(TopLevel окно, bool скрыты) => окно.Classes.Set("итогиСкрыты", скрыты);

    /// <summary>Подсказки сумм не открываются, пока итоги спрятаны: иначе сумма видна в подсказке.</summary>
    public static void ПрятатьПодсказкиСумм() =>
        ToolTip.ToolTipOpeningEvent.AddClassHandler<Control>((где, событие) =>
        {
            if (где.Classes.Contains("сумма") && TopLevel.GetTopLevel(где)?.Classes.Contains("итогиСкрыты") == true)
                событие.Cancel = true;
        });
}
