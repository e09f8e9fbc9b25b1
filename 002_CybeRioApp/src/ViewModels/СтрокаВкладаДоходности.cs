using System;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка отчёта «Доходность вкладов за базовый период» (раскрытие по вкладам).
///
/// Значения уже отформатированы и хранятся в иммутабельном record.
/// </summary>
public sealed record СтрокаВкладаДоходности(
    Guid Ид, string Название, string Подробно, string Остаток, string Проценты, string Доходность, string Ставка,
    bool ЕстьСтавки);
