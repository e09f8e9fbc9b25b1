using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace CybeRio.App.Views;

public partial class РазделСемьи : UserControl
{
	/// <summary>
	/// Плашка кассы: щелчок — эта касса, двойной щелчок или «Изменить…» в меню — правка, «В архив» — архив.
	/// </summary>
	private IDataTemplate ШаблонКассы() => new FuncDataTemplate<object>((_, _) =>
	{
		// Both menu items and the pill carry the cash box's id in Tag through the same binding, so
		// the click handlers can tell which cash box was meant without reaching for the data
		// context.
		var изменить = new MenuItem
		{
			Header = "Изменить…",
			[!Control.TagProperty] = new Binding("Касса.Ид"),
			Icon = new Значок
			{
				Размер = 14,
				Что = ViewModels.Значки.Действия.Правка,
				[!Значок.КистьProperty] = new DynamicResourceExtension("Текст"),
			},
		};
		изменить.Click += ИзменитьКассуМеню;

		var вАрхив = new MenuItem
		{
			Header = "В архив",
			[!Control.TagProperty] = new Binding("Касса.Ид"),
			Icon = new Значок
			{
				Размер = 14,
				Что = ViewModels.Значки.Действия.Архив,
				[!Значок.КистьProperty] = new DynamicResourceExtension("Текст"),
			},
		};
		вАрхив.Click += КассуВАрхивМеню;

		// The factory runs once per item and hands back a fresh button each time, so handlers
		// subscribed here belong to that one pill and leave with it.
		var кнопка = new Button
		{
			Classes = { "пилюля" },
			Margin = new Thickness(0, 0, 6, 0),
			[!Control.TagProperty] = new Binding("Касса.Ид"),
			ContextFlyout = new MenuFlyout { Items = { изменить, вАрхив } },
			Content = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				Spacing = 8,
				Children =
				{
					new ЛицоЧеловека
					{
						// The face shares the name binding with the text label, so the avatar and
						// the caption always show the same title.
						Размер = 30,
						[!ЛицоЧеловека.ИмяProperty] = new Binding("Название"),
						[!ЛицоЧеловека.ЦветProperty] = new Binding("Цвет"),
						[!ЛицоЧеловека.ЗначокProperty] = new Binding("Значок"),
						[!ЛицоЧеловека.ФотоProperty] = new Binding("Фото"),
						VerticalAlignment = VerticalAlignment.Center,
					},
					new TextBlock
					{
						Classes = { "имяКассы" },
						[!TextBlock.TextProperty] = new Binding("Название"),
						FontSize = 14,
						VerticalAlignment = VerticalAlignment.Center,
					},
				},
			},
		};
		// The "выбрана" class follows the item's flag through a binding, so the highlight updates
		// without the template being rebuilt.
		кнопка.BindClass("выбрана", new Binding("Выбрана"), null);
		кнопка.Click += ВыбратьКассу;
		кнопка.DoubleTapped += КассаДвойнойЩелчок;
		ToolTip.SetTip(кнопка, "Щелчок — эта касса; дважды или правой кнопкой — изменить");
		return кнопка;
	});

	/// <summary>
	/// Плашки касс идут в строку с переносом.
	/// </summary>
	private static ITemplate<Panel?> ПанельКасс() => new FuncTemplate<Panel?>(() => new WrapPanel
	{
		Orientation = Orientation.Horizontal,
	});
}
