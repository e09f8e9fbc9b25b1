/*
 * Declares the styled properties of a user control with plain property wrappers, loads its XAML
 * layout when constructed, and turns a tap into a command call. Every wrapper reads and writes
 * through the Avalonia property system, so values from XAML, styles or bindings come back through
 * the same getters. The tap handler acts only when the data context is a ГруппаРадиоФильтраXaml.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.Application.Окна.AssetQuery;
using CybeRio.Data.Models;

namespace CybeRio.App.Views;

public partial class РазделГлубины : UserControl
{
	public static readonly StyledProperty<bool> ОтмеченаProperty =
		AvaloniaProperty.Register<РазделГлубины, bool>(nameof(Отмечена));
	/// <summary>
	/// Reads "Номер" until another header is set.
	/// </summary>
	public static readonly StyledProperty<string> ЗаголовокНомераProperty =
		AvaloniaProperty.Register<РазделГлубины, string>(nameof(ЗаголовокНомера), "Номер");
	/// <summary>
	/// Registered without a default, so the getter returns null until a value is set, which the
	/// nullable wrapper reflects.
	/// </summary>
	public static readonly StyledProperty<string> ТекстСуммыProperty =
		AvaloniaProperty.Register<РазделГлубины, string>(nameof(ТекстСуммы));
	public static readonly StyledProperty<string> ТекстСимволаProperty =
		AvaloniaProperty.Register<РазделГлубины, string>(nameof(ТекстСимвола), "Σ");
	/// <summary>
	/// This and КвадратныеУглы both default to true.
	/// </summary>
	public static readonly StyledProperty<bool> ЖирнаяТипизацияProperty =
		AvaloniaProperty.Register<РазделГлубины, bool>(nameof(ЖирнаяТипизация), true);
	public static readonly StyledProperty<bool> КвадратныеУглыProperty =
		AvaloniaProperty.Register<РазделГлубины, bool>(nameof(КвадратныеУглы), true);

	public bool Отмечена
	{
		get => (bool)GetValue(ОтмеченаProperty);
		set => SetValue(ОтмеченаProperty, value);
	}

	public string ЗаголовокНомера
	{
		get => (string)GetValue(ЗаголовокНомераProperty);
		set => SetValue(ЗаголовокНомераProperty, value);
	}

	public string? ТекстСуммы
	{
		get => (string?)GetValue(ТекстСуммыProperty);
		set => SetValue(ТекстСуммыProperty, value);
	}

	public string ТекстСимвола
	{
		get => (string)GetValue(ТекстСимволаProperty);
		set => SetValue(ТекстСимволаProperty, value);
	}

	public bool ЖирнаяТипизация
	{
		get => (bool)GetValue(ЖирнаяТипизацияProperty);
		set => SetValue(ЖирнаяТипизацияProperty, value);
	}

	public bool КвадратныеУглы
	{
		get => (bool)GetValue(КвадратныеУглыProperty);
		set => SetValue(КвадратныеУглыProperty, value);
	}

	public РазделГлубины()
	{
		InitializeComponent();
	}

	private void ПлашкаНажата(object? sender, TappedEventArgs e)
	{
		// Any other data context, null included, makes the tap a no-op and leaves the event
		// unhandled.
		if (DataContext is not ГруппаРадиоФильтраXaml группа)
			return;
		// The group is passed as the parameter of its own command.
		группа.ВыбратьКоманду.Execute(группа);
		// Stops the tap from bubbling to ancestor controls.
		e.Handled = true;
	}
}
