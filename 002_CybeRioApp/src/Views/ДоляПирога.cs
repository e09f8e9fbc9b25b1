/*
 * Immutable record holding one pie slice's name, share, brush and display strings.
 */
namespace CybeRio.App.Views;

using Avalonia.Media;

public sealed record ДоляПирога(string Название, double Доля, IBrush Кисть, string Процент, string Сумма);
