/*
 * Two display records pairing a title with a month or day count.
 */
namespace CybeRio.App.ViewModels;

public record ПунктПовтораПлатежа(int? Месяцев, string Название, int? Дней = null);
public record ПунктЗаранееПлатежа(int Дней, string Название);
