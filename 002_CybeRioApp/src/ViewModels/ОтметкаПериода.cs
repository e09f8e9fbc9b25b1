/*
 * Converter for the period menu: an item counts as selected when it equals the selected value, and
 * the item "свой" also matches any "свой:…" value.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.ViewModels;

/// <summary>Отметка выбранного периода в меню «период».</summary>
public static class ОтметкаПериода
{
	public static IValueConverter Равно { get; } = new FuncValueConverter<string?, string, bool>(
		(выбран, пункт) => пункт != null && выбран != null &&
			(выбран == пункт || пункт == "свой" && выбран.StartsWith("свой:", StringComparison.Ordinal)));
}
