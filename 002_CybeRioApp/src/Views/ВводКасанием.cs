using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace CybeRio.App.Views;

/// <summary>Палец: помнит, коснулись ли поля последний раз пальцем. Поле, которого коснулись пальцем, не выделяет
/// текст целиком.</summary>
public static class ВводКасанием
{
    /// <summary>
    /// A weak table lets fields be collected. Only the presence of a key matters; the value is
    /// never read.
    /// </summary>
    private static readonly ConditionalWeakTable<Control, object> Касались = new();

    /// <summary>Следит за нажатиями на поле на туннельном проходе <see cref="InputElement.PointerPressedEvent"/>, так
    /// что их видно, даже если событие уже обработано.</summary>
    public static void Следить(Control поле) => поле.AddHandler(InputElement.PointerPressedEvent, Запомнить, RoutingStrategies.Tunnel, true);

    public static void НеСледить(Control поле)
    {
        поле.RemoveHandler(InputElement.PointerPressedEvent, Запомнить);
    }

    private static void Запомнить(object? отправитель, PointerPressedEventArgs аргументы)
    {
        if (отправитель is not Control поле) return;
        // Remove first, because Add throws on an existing key, and a mouse or pen press must clear
        // an earlier touch.
        Касались.Remove(поле);
        if (аргументы.Pointer.Type == PointerType.Touch) Касались.Add(поле, true);
    }

    public static bool Пальцем(Control поле) => Касались.TryGetValue(поле, out _);

    /// <summary>Выделяет весь текст, если поля коснулись не пальцем.</summary>
    public static void ВыделитьЕслиНеПальцем(Control поле, TextBox текст)
    {
        if (!Пальцем(поле)) текст.SelectAll();
    }
}
