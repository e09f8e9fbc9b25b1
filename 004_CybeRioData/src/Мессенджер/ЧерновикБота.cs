namespace CybeRio.Data.Мессенджер;

/// Черновик записи из мессенджера, ждущий подтверждения.
public sealed record ЧерновикБота(
    string Ид,
    string Мессенджер,
    string ОтКого,
    string Кто,
    ВидЗаписиБота Вид,
    long Сумма,
    DateOnly Дата,
    string? Время,
    string Текст,
    string? Статья,
    string? Счёт,
    string? СчётКуда,
    string Файл,
    DateTime КогдаUtc,
    string? Проект = null,
    string? Где = null);
