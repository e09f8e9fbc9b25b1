namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка отчёта «Доходность вкладов за базовый период» (раскрытие по месяцам).
///
/// Это DTO таблицы: значения уже отформатированы для вывода и хранятся в
/// иммутабельном record.
/// </summary>
public sealed record СтрокаМесяцаДоходности(
    string Месяц, string Остаток, string Проценты, string Доходность, string Ставка, string Ключевая,
    bool Неполный, bool НетПроцентов, bool ЕстьСтавки);
