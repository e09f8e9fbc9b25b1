/*
 * Builds the Avalonia controls used as item templates in this calendar section: an editable row
 * for the entry being created, and text blocks showing an item's Название, one of them also
 * indented by its Отступ. Every control in a row binds to that row's own data context, except the
 * measure list, which comes from the enclosing UserControl's DataContext. The remove button's
 * click is routed to УбратьСтроку.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКалендаря : UserControl
{
	/// <summary>
	/// Comma-separated font fallback chain; the amount and quantity fields use it so their digits
	/// have equal width.
	/// </summary>
	private const string МоноШрифт = "Cascadia Mono, Consolas, monospace";

	public РазделКалендаря()
	{
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		AvaloniaXamlLoader.Load(this);
	}

	private static Control СоздатьНадпись()
	{
		var надпись = new TextBlock();
		надпись.Bind(TextBlock.TextProperty, new Binding("Название"));
		return надпись;
	}

	/// <summary>
	/// Строка заводимой записи: справочник, сумма, количество с мерой, подпись и кнопка удаления.
	/// </summary>
	private Control СоздатьСтрокуОперации()
	{
		// Star columns let the picker and the caption split the leftover width equally. The fixed
		// widths 100, 64 and 78 hold amount, quantity and measure, and 22 matches the remove
		// button's size.
		var строка = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions("*,100,64,78,*,22"),
			ColumnSpacing = 6,
			Margin = new Thickness(0, 2, 0, 2),
		};

		var справочник = new ПолеВыбора { ВысотаПоля = 28 };
		Grid.SetColumn(справочник, 0);
		// The picker's DataContext becomes the row's Справочник object, so the picker's own
		// bindings resolve against it rather than against the row.
		справочник.Bind(DataContextProperty, new Binding("Справочник"));
		строка.Children.Add(справочник);

		var сумма = new TextBox
		{
			PlaceholderText = "сумма",
			FontFamily = new FontFamily(МоноШрифт),
		};
		сумма.Classes.Add("поле");
		Grid.SetColumn(сумма, 1);
		// TwoWay makes typed text flow back into the row's Сумма.
		сумма.Bind(TextBox.TextProperty, new Binding("Сумма") { Mode = BindingMode.TwoWay });
		строка.Children.Add(сумма);

		var количество = new TextBox
		{
			PlaceholderText = "кол-во",
			FontFamily = new FontFamily(МоноШрифт),
		};
		количество.Classes.Add("поле");
		Grid.SetColumn(количество, 2);
		количество.Bind(TextBox.TextProperty, new Binding("Количество") { Mode = BindingMode.TwoWay });
		ToolTip.SetTip(количество, "Количество в строке заводимой записи; пусто — без количества");
		строка.Children.Add(количество);

		var мера = new ComboBox
		{
			HorizontalAlignment = HorizontalAlignment.Stretch,
			MinWidth = 0,
		};
		мера.Classes.Add("поле");
		Grid.SetColumn(мера, 3);
		// Меры is read from the nearest ancestor UserControl's DataContext, so every row shows the
		// same list, while the selected item still binds to the row's Мера.
		мера.Bind(ItemsControl.ItemsSourceProperty, new Binding("DataContext.Меры")
		{
			RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
		});
		мера.Bind(ComboBox.SelectedItemProperty, new Binding("Мера") { Mode = BindingMode.TwoWay });
		ToolTip.SetTip(мера, "Мера количества: шт, кг, л, упак");
		мера.ItemTemplate = new FuncDataTemplate<ПунктСправочника>((_, _) => СоздатьНазваниеПункта());
		строка.Children.Add(мера);

		var подпись = new TextBox
		{
			PlaceholderText = "подпись строки — необязательно",
			FontSize = 12,
		};
		подпись.Classes.Add("поле");
		Grid.SetColumn(подпись, 4);
		подпись.Bind(TextBox.TextProperty, new Binding("Подпись") { Mode = BindingMode.TwoWay });
		строка.Children.Add(подпись);

		var убрать = new Button
		{
			Width = 22,
			Height = 22,
			Padding = new Thickness(0),
			Background = Brushes.Transparent,
			BorderThickness = new Thickness(0),
			HorizontalContentAlignment = HorizontalAlignment.Center,
			VerticalContentAlignment = VerticalAlignment.Center,
		};
		Grid.SetColumn(убрать, 5);
		убрать.Click += УбратьСтроку;
		// An empty-path binding puts the row's whole data context into Tag, where the click
		// handler can find which row was clicked.
		убрать.Bind(Control.TagProperty, new Binding());
		ToolTip.SetTip(убрать, "Убрать строку");
		var крестик = new Значок
		{
			Размер = 10,
			Что = Значки.Крестик,
		};
		// A dynamic resource lets the cross's brush follow runtime resource changes.
		крестик.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));
		убрать.Content = крестик;
		строка.Children.Add(убрать);

		return строка;
	}

	private static Control СоздатьНазваниеПункта()
	{
		var название = new TextBlock();
		название.Bind(TextBlock.TextProperty, new Binding("Название"));
		return название;
	}

	private static Control СоздатьНазваниеПунктаСОтступом()
	{
		var название = new TextBlock();
		название.Bind(TextBlock.TextProperty, new Binding("Название"));
		// Margin comes from each item's Отступ, so items are indented by their own value.
		название.Bind(MarginProperty, new Binding("Отступ"));
		return название;
	}
}
