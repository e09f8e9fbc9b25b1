using Avalonia.Controls;
using Avalonia.Threading;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Карточка ввода в диалоге поверх окна: не шире и не выше окна, длинная — с прокруткой.</summary>
public static class СлойКарточки
{
    public static double ПределШирины(TopLevel? окно) => Math.Max(480d, (окно?.Bounds.Width ?? 1000d) - 80d);

    public static double ПределВысотыДиалога(TopLevel? окно) => Math.Max(400d, (окно?.Bounds.Height ?? 800d) - 60d);

    /// <summary>Карточка в прокрутке по высоте окна: длинный чек не уходит за край.</summary>
    public static Control ВМасштабе(Control карточка, TopLevel? окно) =>
        new ScrollViewer { Content = карточка, MaxHeight = ПределВысотыДиалога(окно) - 140d };

    /// <summary>Ширина карточки — своя (<see cref="ВводОперации.ШиринаКарточки"/>), но не больше окна.</summary>
    public static void ПодогнатьПодОкно(Control карточка, TopLevel? окно)
    {
        карточка.MaxWidth = ПределШирины(окно) - 48d;
        if (карточка.DataContext is ВводОперации ввод) карточка.Width = Math.Min(ввод.ШиринаКарточки, карточка.MaxWidth);
    }

    /// <summary>Ширина карточки сменилась (чек разбит или сведён) — подогнать заново.</summary>
    public static void ПересчитатьРазмеры(Control карточка) => ПодогнатьПодОкно(карточка, TopLevel.GetTopLevel(карточка));
}

/// <summary>Карточка сама становится плотнее, когда её содержимое не помещается в прокрутку.</summary>
public static class СамаПлотнее
{
    public static void Следить(Control карточка, ScrollViewer? прокрутка)
    {
        if (прокрутка is null) return;
        прокрутка.ScrollChanged += (_, _) => Dispatcher.UIThread.Post(() =>
            карточка.Classes.Set("плотно", прокрутка.Extent.Height > прокрутка.Viewport.Height + 1));
    }
}
