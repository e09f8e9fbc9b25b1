using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>Палитры без вида: светлая палитра встроенной темы — до первой смены палитры.</summary>
public static class Палитры
{
    private static Палитра? _обычная;

    public static Палитра Обычная => _обычная ??= Палитра.Для(Тема.Встроенная(), ночь: false);
}
