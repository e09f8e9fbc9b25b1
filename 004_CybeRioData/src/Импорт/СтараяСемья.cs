namespace CybeRio.Data.Импорт;

/// <summary>
/// Запись таблицы Family старой базы: имя семьи, след пароля, счёт и клиент по умолчанию, подпись валюты.
/// </summary>
public sealed record СтараяСемья(
    string Название,
    string Пароль,
    long? СчётИд,
    long? КлиентИд,
    string ПодписьВалюты);
