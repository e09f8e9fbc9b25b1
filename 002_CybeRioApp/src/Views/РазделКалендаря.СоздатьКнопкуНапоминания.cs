/*
 * Builds one clickable reminder row for the calendar section, with an icon, a title and caption
 * column, and an optional amount, all bound to the row's data context. The bound reminder is kept
 * in the button's Tag, and clicks go to ОткрытьНапоминание.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CybeRio.App.ViewModels;
using CybeRio.Core;

namespace CybeRio.App.Views;

public partial class РазделКалендаря : UserControl
{
	private Button СоздатьКнопкуНапоминания()
	{
		Button кнопка = new Button
		{
			Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
			BorderThickness = new Thickness(0, 0, 0, 0),
			Padding = new Thickness(2, 4, 2, 4),
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Stretch
		};
		кнопка.Click += ОткрытьНапоминание;
		// The reminder travels in Tag, so it is on the sender that ОткрытьНапоминание receives.
		кнопка.Bind(Control.TagProperty, new Binding("Напоминание"));
		ToolTip.SetTip(кнопка, "Изменить или удалить напоминание");

		Grid сетка = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
			ColumnSpacing = 8
		};
		кнопка.Content = сетка;

		Значок значок = new Значок
		{
			Размер = 14,
			Что = Значки.Сроки.Платёж,
			VerticalAlignment = VerticalAlignment.Top,
			Margin = new Thickness(0, 2, 0, 0)
		};
		// Binding to the resource observable lets the icon brush follow later changes to the
		// ТекстТусклый resource.
		значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
		сетка.Children.Add(значок);

		StackPanel столбец = new StackPanel();
		Grid.SetColumn(столбец, 1);
		сетка.Children.Add(столбец);

		TextBlock заголовок = new TextBlock
		{
			FontWeight = FontWeight.SemiBold,
			TextTrimming = TextTrimming.CharacterEllipsis
		};
		заголовок.Bind(TextBlock.TextProperty, new Binding("Название"));
		столбец.Children.Add(заголовок);

		TextBlock подпись = new TextBlock
		{
			FontSize = 10.5,
			TextTrimming = TextTrimming.CharacterEllipsis
		};
		подпись.Bind(TextBlock.TextProperty, new Binding("Описание"));
		// The two opposite bindings give the caption exactly one of the two classes, chosen by
		// ЭтоРасход.
		StyledElementExtensions.BindClass(подпись, "тускло", new Binding("!ЭтоРасход"), null);
		StyledElementExtensions.BindClass(подпись, "минус", new Binding("ЭтоРасход"), null);
		столбец.Children.Add(подпись);

		TextBlock сумма = new TextBlock
		{
			FontSize = 12,
			VerticalAlignment = VerticalAlignment.Top
		};
		Grid.SetColumn(сумма, 2);
		сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
		// When ЕстьСумма is false, the amount is hidden.
		сумма.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСумма"));
		сетка.Children.Add(сумма);

		return кнопка;
	}
}
