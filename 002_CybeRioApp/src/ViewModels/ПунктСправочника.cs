using Avalonia.Media.Imaging;
using CybeRio.Core;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Пункт справочника для выпадающих списков: иерархический. <c>Путь</c> — маршрут пункта для
/// автодополнения; <c>Уровень</c> и <c>Отступ</c> обслуживают показ дерева в списке справочника.
/// <c>Аватар</c> — картинка для значений, которым она полагается.
/// </summary>
public sealed record ПунктСправочника(
    Guid? Ид,
    string Название,
    Bitmap? Аватар = null,
    int Уровень = 0,
    string? Путь = null)
{
    /// <summary>Фильтр по маршруту пункта (или названию), без учёта регистра.</summary>
    public static readonly Avalonia.Controls.AutoCompleteFilterPredicate<object> Фильтр =
        (текст, пункт) =>
            пункт is ПунктСправочника п
            && (string.IsNullOrEmpty(текст)
                || (п.Путь ?? п.Название).Contains(текст, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// This is computed from Аватар on every read, so a copy made with a with-expression that sets
    /// a new picture reports it correctly. It is false for every entry built without the optional
    /// picture.
    /// </summary>
    public bool ЕстьАватар => Аватар is not null;

    /// <summary>Отступ по глубине вложенности — для единой колонки «Название».</summary>
    public Avalonia.Thickness Отступ => new(Уровень * 14, 0, 0, 0);
}

/// <summary>Пункт выбора вида счёта (enum-справочника) в диалоге.</summary>
public sealed record ПунктВида(ВидСчёта Значение, string Название);

/// <summary>Пункт выбора частоты периодического платежа.</summary>
public sealed record ПунктЧастоты(int Месяцев, string Название);

/// <summary>
/// Цвет метки по коду: палитра оттенков в диалоге метки и разбор произвольного
/// кода для уже существующих меток.
/// </summary>
public sealed record ЦветМетки(string Код)
{
    /// <summary>Кисть цвета метки.</summary>
    public Avalonia.Media.IBrush Кисть => Кисти.Разобрать(Код);

    /// <summary>Код из палитры (регистр не важен), иначе <c>false</c> — покажем «свой».</summary>
    public static bool ИзПалитры(string код) =>
        Палитра.Any(ц => string.Equals(ц.Код, код, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Every code here is an uppercase #RRGGBB string. ИзПалитры ignores case, so "#9e3b2a" still
    /// counts as a palette colour, but a code with spaces around it or a short form like "#FFF"
    /// does not. Record equality on ЦветМетки compares Код case-sensitively, so two instances can
    /// be unequal while both pass ИзПалитры.
    /// </summary>
    public static IReadOnlyList<ЦветМетки> Палитра { get; } =
    [
        new ЦветМетки("#9E3B2A"), new ЦветМетки("#B0612B"),
        new ЦветМетки("#8A6B3E"), new ЦветМетки("#4A6B2A"),
        new ЦветМетки("#2C5F4F"), new ЦветМетки("#2A5F6B"),
        new ЦветМетки("#3E6B8A"), new ЦветМетки("#3E4A8A"),
        new ЦветМетки("#5E3E8A"), new ЦветМетки("#7A3E6B"),
        new ЦветМетки("#A63D5A"), new ЦветМетки("#6B6B6B"),
        new ЦветМетки("#C8553D"), new ЦветМетки("#D98B3A"),
        new ЦветМетки("#B8963E"), new ЦветМетки("#6E9440"),
        new ЦветМетки("#3F8A5F"), new ЦветМетки("#2E8A8A"),
        new ЦветМетки("#4F86C6"), new ЦветМетки("#6670C2"),
        new ЦветМетки("#8A66C2"), new ЦветМетки("#B0507F"),
        new ЦветМетки("#D9738F"), new ЦветМетки("#9A9A9A"),
        new ЦветМетки("#E53935"), new ЦветМетки("#FB8C00"),
        new ЦветМетки("#FDD835"), new ЦветМетки("#7CB342"),
        new ЦветМетки("#43A047"), new ЦветМетки("#00ACC1"),
        new ЦветМетки("#1E88E5"), new ЦветМетки("#3949AB"),
        new ЦветМетки("#8E24AA"), new ЦветМетки("#D81B60"),
        new ЦветМетки("#F06292"), new ЦветМетки("#FFB300"),
    ];
}
