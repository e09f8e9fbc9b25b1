using System;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Посчитанный месяц: итоги, можно ли листать назад и вперёд, число знаков после запятой
/// и символ валюты.
/// </summary>
public sealed record ПосчитанныйМесяц(DateOnly Месяц, ИтогиМесяца Итоги, bool МожноНазад, bool МожноВперёд, int Знаков, string Символ);

/// <summary>Строка состава — подпись, пояснение, сумма и отметки.</summary>
public sealed record СтрокаЛиста(string Подпись, string Пояснение, string Сумма,
                                    bool Итог = false, bool Минус = false, bool Плюс = false)
{
    /// <summary>Есть ли у строки пояснение.</summary>
    public bool ЕстьПояснение => Пояснение.Length > 0;
}
