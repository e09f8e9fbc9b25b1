using System;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace CybeRio.App.ViewModels;

/// <summary>Жирность шрифта как значение привязки: жирный или обычный.</summary>
public static class Жирность
{
    public static IValueConverter Шрифта { get; } =
        new FuncValueConverter<bool, FontWeight>(delegate(bool жирная)
    {
        return жирная ? FontWeight.SemiBold : FontWeight.Normal;
    });
}

/// <summary>Остаток под полем выбора счёта: «На счёте:  -52 350,00» в списке, пусто, если остатка нет.</summary>
public static class ОстатокПодПолем
{
    public static IValueConverter Подпись { get; } =
        new FuncValueConverter<object?, string>(delegate(object? п)
    {
        if (п is not ПунктСчёта пункт || пункт.Справа.Length <= 0) return string.Empty;
        return "На счёте:  " + пункт.Справа;
    });

    /// <summary>Есть ли остаток — чтобы в открытом списке подпись была в свой ряд, не сдавливая имя счёта.</summary>
    public static IValueConverter Есть { get; } =
        new FuncValueConverter<object?, bool>((object? п) => (п as ПунктСчёта)?.Справа?.Length > 0);
}

/// <summary>Верхний регистр текста как правило отображения.</summary>
public static class Верхний
{
    public static IValueConverter Регистр { get; } =
        new FuncValueConverter<string?, string>(static текст => (текст ?? string.Empty).ToUpperInvariant());
}

/// <summary>Сравнение ширины колонки с порогом — чтобы боковой ряд складывался, когда места мало.</summary>
public static class Ширина
{
    private static double Порог(object? параметр) =>
        параметр is string строка && double.TryParse(строка,
            System.Globalization.CultureInfo.InvariantCulture, out var число) ? число
        : параметр is double готово ? готово : 0;

    /// <summary>Ширина уже порога — ряд потянут вертикально, как на телефоне.</summary>
    public static IValueConverter Уже { get; } =
        new FuncValueConverter<double, object?, bool>((ширина, параметр) => ширина > 0 && ширина < Порог(параметр));

    /// <summary>Ширина не меньше порога — обратное к «уже».</summary>
    public static IValueConverter НеУже { get; } =
        new FuncValueConverter<double, object?, bool>((ширина, параметр) => ширина <= 0 || ширина >= Порог(параметр));
}

/// <summary>Затемнение и обводка текущего счёта — видно даже на слабом мониторе.</summary>
public static class Тусклость
{
    /// <summary>Прозрачность: приглушённое содержимое или полное.</summary>
    public static IValueConverter Если { get; } =
        new FuncValueConverter<bool, double>(static тускло => тускло ? 0.55 : 1.0);

    public static IValueConverter Рамка { get; } =
        new FuncValueConverter<bool, Thickness>(static нужна => new Thickness(нужна ? 1.5 : 0));
}

/// <summary>Доля из числа — ширина столбца графика по показателю, чтобы все помещались в ряд.</summary>
public static class Доли
{
    public static IValueConverter Ширина { get; } = new ПреобразовательШирины();
    /// <summary>Доля из числа — горизонтальный масштаб, от нуля до полного.</summary>
    public static IValueConverter Масштаб { get; } = new ПреобразовательМасштаба();

    private sealed class ПреобразовательМасштаба : IValueConverter
    {
        public object? Convert(object? значение, System.Type тип, object? параметр, CultureInfo культура) =>
            new ScaleTransform(Math.Max(0, Math.Min(1.0, значение is double д ? д : 0)), 1.0);

        public object? ConvertBack(object? значение, System.Type тип, object? параметр, CultureInfo культура) => BindingOperations.DoNothing;
    }

    private sealed class ПреобразовательШирины : IValueConverter
    {
        public object? Convert(object? значение, System.Type тип, object? параметр, CultureInfo культура) =>
            значение is double доля && double.TryParse(параметр?.ToString(), out var общая)
            ? Math.Max(0, Math.Min(1.0, доля)) * общая : 0;

        public object? ConvertBack(object? значение, System.Type тип, object? параметр, CultureInfo культура) => BindingOperations.DoNothing;
    }
}

/// <summary>Дата для поля выбора даты: момент в дату и обратно.</summary>
public static class Дата
{
    public static IValueConverter Пикер { get; } = new ПреобразовательДаты();

    private sealed class ПреобразовательДаты : IValueConverter
    {
        public object? Convert(object? значение, System.Type тип, object? параметр, CultureInfo культура) =>
            значение is System.DateTimeOffset момент ? момент.DateTime : (System.DateTime?)null;

        public object? ConvertBack(object? значение, System.Type тип, object? параметр, CultureInfo культура) =>
            значение is System.DateTime дата
                ? new System.DateTimeOffset(System.DateTime.SpecifyKind(дата, System.DateTimeKind.Unspecified))
                : BindingOperations.DoNothing;
    }
}

/// <summary>Сколько колонок занять: при видимом соседе — одну, иначе все.</summary>
public static class Колонки
{
    public static IValueConverter ВсеЕслиСоседСкрыт { get; } =
        new FuncValueConverter<bool, int>(static соседВиден => соседВиден ? 1 : 3);
    public static IValueConverter ВтораяЕслиСоседВиден { get; } =
        new FuncValueConverter<bool, int>(static соседВиден => соседВиден ? 2 : 0);
}
