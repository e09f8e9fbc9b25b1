using Avalonia.Controls;

namespace CybeRio.App.Views;

/// <summary>Группа переключателей отчёта: RadioButton в ряд или столбиком, как у StackPanel.</summary>
public class ГруппаВыбора : StackPanel
{
}
