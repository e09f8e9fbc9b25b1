using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>Ctrl+D в карточке записи: записать и оставить карточку для следующей похожей записи.</summary>
public static class ШтамповкаКарточки
{
    /// <summary>Ловит Ctrl+D в окне карточки раньше полей.</summary>
    public static void Подключить(FAContentDialog окно, ВводОперации ввод) =>
        окно.AddHandler(InputElement.KeyDownEvent, (_, е) =>
        {
            if (е.Key != Key.D || !е.KeyModifiers.HasFlag(KeyModifiers.Control)) return;
            е.Handled = true;
            ЗакрепитьНабранное(TopLevel.GetTopLevel(окно));
            if (!ввод.НадоПредупредить()) ввод.Сохранить();
        }, RoutingStrategies.Tunnel);

    /// <summary>Текст, ещё набираемый в поле с фокусом, уходит в модель.</summary>
    public static void ЗакрепитьНабранное(TopLevel? окно)
    {
        if (окно?.FocusManager?.GetFocusedElement() is TextBox поле)
            BindingOperations.GetBindingExpressionBase(поле, TextBox.TextProperty)?.UpdateSource();
    }
}
