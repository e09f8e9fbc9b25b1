namespace CybeRio.App.ViewModels;
/// <summary>
/// Пункт договора: подпись и значение; <c>Деньги</c> отмечает денежные суммы.
/// </summary>
public sealed record ПунктДоговора(string Подпись, string Значение, bool Деньги = false);
