using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>
/// Подсказка уже занесённых тегов при наборе; выбранный тег подставляется на место набираемого (<seealso cref="Хештеги" />).
/// </summary>
public static class ПодсказкаТегов
{
    public static readonly AttachedProperty<bool> ВключенаProperty = AvaloniaProperty.RegisterAttached<AutoCompleteBox, bool>(
        "Включена", typeof(ПодсказкаТегов), false, inherits: false, BindingMode.OneWay);

    public static bool GetВключена(AutoCompleteBox поле) => поле.GetValue(ВключенаProperty);

    public static void SetВключена(AutoCompleteBox поле, bool значение) => поле.SetValue(ВключенаProperty, значение);

    static ПодсказкаТегов()
        => ВключенаProperty.Changed.AddClassHandler<AutoCompleteBox>((поле, аргументы) =>
        {
            // Only switching on matters; switching off leaves the custom filter in place.
            if (аргументы.NewValue is not true)
            {
                return;
            }

            // Своё сравнение: подходит ли пункт к набираемому тегу и как его подставить.
            поле.FilterMode = AutoCompleteFilterMode.Custom;
            // Custom mode uses ItemFilter; TextFilter is cleared so that only the tag matcher
            // decides.
            поле.TextFilter = null;
            поле.ItemFilter = (набрано, пункт) => Хештеги.Подходит(набрано, пункт as string);
            // Replaces just the tag being typed, not the whole field text.
            поле.TextSelector = (набрано, пункт) => Хештеги.Подставить(набрано, пункт);
        });
}
