namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка блока инфляции по номенклатуре. <see cref="Изменение"/> — готовая
/// для отображения строка. Полоса-индикатор — две ширины:
/// вправо (<see cref="ПолосаВправо"/>, подорожание) и влево
/// (<see cref="ПолосаВлево"/>, подешевение).
/// </summary>
public sealed record СтрокаИнфляции(
    string Товар,
    string Было,
    string Стало,
    string Изменение,
    string Потрачено,
    bool Подорожал,
    bool Подешевел,
    double ПолосаВправо,
    double ПолосаВлево,
    string Ключ);

/// <summary>
/// Строка цены по магазину: магазин, цена, сколько раз здесь покупали.
/// </summary>
public sealed record СтрокаМагазинаЦены(string Магазин, string Цена, string Покупок);
