/*
 * Builds the level row: a horizontal stack template with 2-pixel spacing, and a data template that
 * makes one button per bound item, styling, labelling and tagging it from that item's Текущий,
 * Номер and Подсказка and wiring every button to the same КУровню click handler.
 */
using CybeRio.App.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

namespace CybeRio.App.Views;

public partial class РазделСтатей : UserControl
{
	/// <summary>Панель строки уровней: кнопки в ряд с небольшим зазором.</summary>
	private static ITemplate<Panel?> ПанельУровней() =>
		new FuncTemplate<Panel?>(() => new StackPanel
		{
			Orientation = Orientation.Horizontal,
			Spacing = 2,
		});

	/// <summary>Кнопка уровня: имя, подсказка, отметка текущего; щелчок — переход к уровню.</summary>
	private FuncDataTemplate<object> ШаблонУровня() =>
		new FuncDataTemplate<object>((_, _) =>
		{
			// A fresh button is made each time the template builds an item.
			var кнопка = new Button();
			кнопка.Classes.Add("уровень");
			// Toggles the "текущий" style class from the item's Текущий value, so the current
			// level's look follows the data.
			кнопка.BindClass("текущий", new Binding("Текущий"), null!);
			кнопка.Bind(ContentControl.ContentProperty, new Binding("Номер"));
			// Tag gets the same Номер as the content, so each button carries its own item's number
			// while sharing one handler.
			кнопка.Bind(Control.TagProperty, new Binding("Номер"));
			кнопка.Click += КУровню;
			кнопка.Bind(ToolTip.TipProperty, new Binding("Подсказка"));
			return кнопка;
		});
}
