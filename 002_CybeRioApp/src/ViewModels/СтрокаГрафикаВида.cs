namespace CybeRio.App.ViewModels;

/// <summary>Строка графика платежей одного вида ипотеки.</summary>
public sealed record СтрокаГрафикаВида(string Номер, string Дата, string Платёж, string Проценты, string Тело, string Остаток, double Прозрачность);
