using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System;
using System.Linq;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
	/// <summary>
	/// Defaults to -1, meaning the control is tied to no column.
	/// </summary>
	private static readonly AttachedProperty<int> ИсходнаяКолонкаProperty =
		AvaloniaProperty.RegisterAttached<РазделРеестра, Control, int>("ИсходнаяКолонка", -1, false, BindingMode.OneWay);

	/// <summary>
	/// Touch pointers need a wider grab area on header borders than a mouse does.
	/// </summary>
	private static readonly double ШиринаРучки = OperatingSystem.IsAndroid() ? 24 : 14;

	// Подвести к выбранной записи: лента прокручивается к ней, и фокус встаёт на её строку (ФокусНаВыбранное).
	private void Подвести() => ФокусНаВыбранное();

	private void ПриПодгонкеПоиска(object? a, EventArgs b) => ПодогнатьПоиск();

#if ПОВТОР // повтор: ручку тянет РучкуТянут (РазделРеестра.cs), её вешает на каждую ручку РазложитьРучки
	/// <summary>Тянется граница шапки: ширина колонки следует за указателем.</summary>
	private void ПриДвиженииУказателя(object? a, PointerEventArgs е)
	{
		if (_тянем is not null && this.FindControl<Grid>("СеткаШапки") is { } шапка)
			ТянутьДо(е.GetPosition(шапка).X);
	}
#endif

#if ПОВТОР // повтор: ручку отпускает РучкуОтпустили (РазделРеестра.cs)
	private void ПриОтпусканииУказателя(object? a, PointerReleasedEventArgs _2)
	{
		if (_тянем is null) return;
		ОтпуститьГраницу();
	}
#endif

	private void ПриЗагрузке(object? a, RoutedEventArgs b)
	{
		ПрименитьСтолбцыВезде();
		if (this.FindControl<Grid>("СеткаШапки") is { } шапка)
			шапка.LayoutUpdated += (_, _) => РазложитьРучкиЕслиГраницыСдвинулись(шапка);
	}

#if ПОВТОР // повтор: потерю захвата ручки берёт PointerCaptureLost в РазложитьРучки (РазделРеестра.cs)
	/// <summary>Захват указателя потерян: перетаскивание границы завершается.</summary>
	private void ПриПотереЗахвата(object? a, PointerCaptureLostEventArgs b)
	{
		if (_тянем is null) return;
		ОтпуститьГраницу();
	}
#endif

	internal static void ПоказатьПослеСменыКонтекста(object? о, EventArgs a)
	{
		if (о is not ListBoxItem item) return;
		// Unsubscribing first makes this a one-shot handler: the item is shown again only on its
		// first data context change after being hidden.
		item.DataContextChanged -= ПоказатьПослеСменыКонтекста;
		item.IsVisible = true;
	}

	/// <summary>
	/// Runs a layout pass that was requested earlier; clearing the flag first lets a new request
	/// during this pass schedule another one.
	/// </summary>
	private void РазложитьСписки()
	{
		_раскладкаЗаказана = false;

		var фокус = (TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() as Visual);
		foreach (var name in new[] { "СписокРеестра", "ЗакреплённыеПланы" })
		{
			var list = this.FindControl<ListBox>(name);
			if (list is null) continue;
			// If focus sits inside a row about to be re-measured, it is pulled up to the list
			// itself so it is not left on a row that gets hidden.
			if (фокус is not null && фокус != list && list.IsVisualAncestorOf(фокус)) list.Focus();
			foreach (var item in list.GetVisualDescendants().OfType<ListBoxItem>()) item.InvalidateMeasure();
			СпрятатьЧужие(list.ItemsPanelRoot, list.Items.Cast<object?>());
			list.ItemsPanelRoot?.InvalidateMeasure();
			list.InvalidateMeasure();
		}
	}

	private void ПриВыравниванииШапки(object? a, EventArgs b) => ВыровнятьШапкуПоСписку();

	private void ФокусНаВыбранное()
	{
		var list = this.FindControl<ListBox>("СписокРеестра");
		if (list is null) return;
		var выбр = list.SelectedItem;
		if (выбр is not null)
		{
			list.ScrollIntoView(выбр);
			// Falls through to focusing the list when the selected row has no realized container
			// or refuses focus.
			if (list.ContainerFromItem(выбр) is { } item && item.Focus()) return;
		}
		list.Focus();
	}

	internal static TextBlock ПодписьЛенты(string текст)
	{
		var подпись = new TextBlock { Text = текст, FontSize = 12 };
		подпись.Classes.Add("тускло");
		подпись.Margin = new Thickness(0, 4, 0, 0);
		return подпись;
	}

}
