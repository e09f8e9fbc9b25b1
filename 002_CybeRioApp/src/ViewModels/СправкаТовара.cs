using System.Collections.Generic;
using Avalonia.Media.Imaging;

namespace CybeRio.App.ViewModels;

/// <summary>Справка о товаре: что это за товар, что с ним было, как он лежал по местам.
/// Подписи уже готовы — окну остаётся только показать их.</summary>
public sealed class СправкаТовара
{
    /// <summary>Название товара.</summary>
    public required string Заголовок { get; init; }

    public required string Подзаголовок { get; init; }

    public required string Остаток { get; init; }

    /// <summary>
    /// Required, yet it may be empty, in which case ЕстьСтоило is false and the price is hidden.
    /// </summary>
    public required string Стоило { get; init; }

    /// <summary>Подпись поля «Стоило».</summary>
    public string ПодписьСтоило { get; init; } = "Стоило за штуку";

    public required string ВТоваре { get; init; }

    /// <summary>
    /// Optional fields default to empty, and an empty string hides the field through its matching
    /// Есть flag.
    /// </summary>
    public string ПоПрайсу { get; init; } = string.Empty;
    public bool ЕстьПоПрайсу => ПоПрайсу.Length > 0;
    public string ПодсказкаПоПрайсу { get; init; } = string.Empty;

    public required string ЗаОтрезок { get; init; }
    /// <summary>
    /// Text of the earnings; its sign travels separately in ЗаработаноМинус.
    /// </summary>
    public required string Заработано { get; init; }

    /// <summary>Заработано меньше нуля — красным.</summary>
    public required bool ЗаработаноМинус { get; init; }

    /// <summary>
    /// Маржа, Скорость and ЧужаяМера follow the same rule: empty means the field is not shown.
    /// </summary>
    public string Маржа { get; init; } = string.Empty;
    public bool ЕстьМаржа => Маржа.Length > 0;

    public string Скорость { get; init; } = string.Empty;
    public bool ЕстьСкорость => Скорость.Length > 0;

    public string ЧужаяМера { get; init; } = string.Empty;
    public bool ЕстьЧужаяМера => ЧужаяМера.Length > 0;

    /// <summary>Строки раскладки по местам: место, остаток, при необходимости значок места или картинка товара.</summary>
    public required IReadOnlyList<СтрокаМестаПоказ> ПоМестам { get; init; }

    /// <summary>Картинка товара.</summary>
    public Bitmap? Картинка { get; init; }
    /// <summary>
    /// Used only while Картинка is null, because a picture takes precedence over the icon.
    /// </summary>
    public Значок? Значок { get; init; }
    public bool ЕстьКартинка => Картинка is not null;

    /// <summary>Нет картинки, а значок есть.</summary>
    public bool ЕстьЗначок => Значок is not null && Картинка is null;
    public bool ЕстьМеста => ПоМестам.Count > 0;

    /// <summary>Подпись цены не пустая.</summary>
    public bool ЕстьСтоило => Стоило.Length > 0;

    /// <summary>Журнал движения пуст.</summary>
    public bool ПустоДвижение => Движение.Count == 0;

    /// <summary>Журнал движения — строки готовы для показа в таблице.</summary>
    public required IReadOnlyList<СтрокаДвиженияПоказ> Движение { get; init; }

    /// <summary>Справка о товаре, а не об отрезке.</summary>
    public bool ЭтоТовар { get; init; }
}
