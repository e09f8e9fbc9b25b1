/*
 * Builds, in code, the main-section tile listing recent records. СоздатьПлиткуЗаписей binds the
 * tile's classes, empty hint and list to the inherited DataContext, which must expose Цель,
 * Широкая and Записи. The header's gear button opens a menu wired to ПереключитьШирину and
 * СкрытьПлитку. Each item of Записи.Последние is drawn by a fresh row from СоздатьСтрокуЗаписи.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
	/// <summary>
	/// Плитка «ПОСЛЕДНИЕ ЗАПИСИ»: шапка с шестерёнкой настройки, подсказка для пустого списка
	/// и перечень последних записей.
	/// </summary>
	private Button СоздатьПлиткуЗаписей()
	{
		var плитка = new Button();
		плитка.Classes.Add("плитка");
		// The «цель» and «широкая» style classes switch on and off with the bound values, so
		// styling follows the view model without handlers.
		плитка.BindClass("цель", new Binding("Цель"), null);
		плитка.BindClass("широкая", new Binding("Широкая"), null);
		ToolTip.SetTip(плитка, "Открыть реестр");

		var содержимое = new StackPanel { Spacing = 6 };
		плитка.Content = содержимое;

		// The star column gives the title the spare width, and the Auto column keeps the gear at
		// its own size on the right.
		var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
		содержимое.Children.Add(шапка);

		var заголовок = new TextBlock { Text = "ПОСЛЕДНИЕ ЗАПИСИ" };
		заголовок.Classes.Add("заголовокПлитки");
		заголовок.VerticalAlignment = VerticalAlignment.Center;
		шапка.Children.Add(заголовок);

		var шестерёнка = new Button();
		шапка.Children.Add(шестерёнка);
		Grid.SetColumn(шестерёнка, 1);
		шестерёнка.Classes.Add("шестерёнка");
		ToolTip.SetTip(шестерёнка, "Настройка плитки");

		var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };

		var пунктШирины = new MenuItem { Header = "Во всю ширину" };
		меню.Items.Add(пунктШирины);
		пунктШирины.Click += ПереключитьШирину;
		ToolTip.SetTip(пунктШирины, "Плитка займёт два места в ряду — графику будет просторнее");

		var пунктСкрыть = new MenuItem { Header = "Скрыть с доски" };
		меню.Items.Add(пунктСкрыть);
		пунктСкрыть.Click += СкрытьПлитку;
		// The Tag carries the key «записи» along with the hide handler.
		пунктСкрыть.Tag = "записи";
		ToolTip.SetTip(пунктСкрыть, "Вернуть можно в «Что показывать…»");

		шестерёнка.Flyout = меню;

		var значок = new Значок { Размер = 13, Что = Действия.Шестерёнка };
		шестерёнка.Content = значок;
		// The brush follows the ТекстТусклый resource as an observable, so it updates when that
		// resource changes.
		значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));

		var пусто = new TextBlock
		{
			Text = "Записей ещё нет — начните с кнопки «Расход» в реестре.",
			FontSize = 12
		};
		содержимое.Children.Add(пусто);
		пусто.Classes.Add("тускло");
		пусто.TextWrapping = TextWrapping.Wrap;
		// Hint and list both stay in the panel; only the hint's visibility changes with
		// Записи.Пусто.
		пусто.Bind(Visual.IsVisibleProperty, new Binding("Записи.Пусто"));

		var список = new ItemsControl();
		содержимое.Children.Add(список);
		список.Bind(ItemsControl.ItemsSourceProperty, new Binding("Записи.Последние"));
		// The template ignores its arguments; each row's bindings resolve against its item as
		// DataContext.
		список.ItemTemplate = new FuncDataTemplate<СтрокаПлитки>((_, _) => СоздатьСтрокуЗаписи());

		return плитка;
	}

	/// <summary>Строка записи: дата, описание и сумма.</summary>
	private static Control СоздатьСтрокуЗаписи()
	{
		var строка = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions("52,*,Auto"),
			Margin = new Thickness(0, 2, 0, 2)
		};

		var дата = new TextBlock();
		строка.Children.Add(дата);
		Grid.SetColumn(дата, 0);
		дата.Bind(TextBlock.TextProperty, new Binding("Дата"));
		дата.FontSize = 12;
		дата.Classes.Add("тускло");

		var описание = new TextBlock();
		строка.Children.Add(описание);
		Grid.SetColumn(описание, 1);
		описание.Bind(TextBlock.TextProperty, new Binding("Описание"));
		описание.FontSize = 12.5;
		описание.TextTrimming = TextTrimming.CharacterEllipsis;
		описание.Margin = new Thickness(4, 0, 4, 0);

		var сумма = new TextBlock();
		строка.Children.Add(сумма);
		Grid.SetColumn(сумма, 2);
		сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
		сумма.FontSize = 12.5;
		сумма.BindClass("минус", new Binding("Минус"), null);
		сумма.BindClass("приход", new Binding("Приход"), null);

		return строка;
	}
}
