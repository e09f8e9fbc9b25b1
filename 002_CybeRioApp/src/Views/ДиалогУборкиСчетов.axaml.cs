/*
 * Dialog code-behind whose two click handlers pass true or false to ОтметитьВсе on the
 * DataContext's УборкаСчетовМодель.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Убор счетов без записей.</summary>
public partial class ДиалогУборкиСчетов : UserControl
{
	public ДиалогУборкиСчетов() => InitializeComponent();

	/// <summary>
	/// The as-cast and ?. make this a no-op when DataContext is null or another type.
	/// </summary>
	private void ОтметитьВсе(object о, RoutedEventArgs а)
	    => (DataContext as УборкаСчетовМодель)?.ОтметитьВсе(true);

	private void СнятьВсе(object о, RoutedEventArgs а)
	    => (DataContext as УборкаСчетовМодель)?.ОтметитьВсе(false);

}
