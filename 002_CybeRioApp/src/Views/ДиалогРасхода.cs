/*
 * Assigns checked receipt rows to the pet picked in a combo box, optionally saving their words as
 * a rule for that pet, then closes the flyout. It also reacts to changes on the input model by
 * adjusting row height, card sizes and the error banner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class ДиалогРасхода : UserControl
{
	private static string ИмяПитомца((string, Guid?) питомец) => питомец.Item1;

	private void ОтнестиСтрокиПитомцу(List<(ЧастьЧека, CheckBox, string, Guid?)> строки, ComboBox кому, CheckBox запомнить,
		ВводРасхода расход, Flyout панель)
	{
		List<(ЧастьЧека, CheckBox, string, Guid?)> отмеченные = строки.Where(с => с.Item2.IsChecked == true).ToList();
		// With no rows checked or no pet selected, nothing is assigned and the flyout stays open.
		if (отмеченные.Count == 0 || кому.SelectedIndex < 0)
			return;
		// The combo index points into расход.Питомцы; the pet id may be null.
		Guid? питомец = расход.Питомцы[кому.SelectedIndex].Item2;
		расход.ОтнестиПитомцу(отмеченные.Select(с => с.Item1).ToList(), питомец);
		if (запомнить.IsChecked == true)
		{
			CybeRio.Data.Открытие.СессияБазы? сессия = Занятость.СессияОкна(this);
			if (сессия != null)
			{
				// Only rows that pass МожноЗапомнить are saved, as pairs of word and pet id.
				List<(string, Guid)> слова = отмеченные.Where(МожноЗапомнить).Select(с => (с.Item3, с.Item4.Value)).ToList();
				using (КонтекстБазы контекст = сессия.СоздатьКонтекст())
				using (CybeRio.Data.Отмена.ЖурналОтмены.Начать("правило по словам для питомца"))
				{
					ПокупкиПитомцам.ЗапомнитьСлова(контекст, слова, питомец);
				}
			}
		}
		панель.Hide();
	}

	private void ВводИзменился(ВводОперации ввод, PropertyChangedEventArgs с)
	{
		if (с.PropertyName == "Плотно")
			Resources["ВысотаСтрокиЧасти"] = ввод.Плотно ? 31d : 35d;
		if (с.PropertyName == "ШиринаКарточки")
			Dispatcher.UIThread.Post(() => СлойКарточки.ПересчитатьРазмеры(this), DispatcherPriority.Loaded);
		// The banner is scrolled into view only when the flag turns true, not when it clears.
		if (с.PropertyName == "ЕстьБеда" && ввод.ЕстьБеда)
			Dispatcher.UIThread.Post(() => this.FindControl<Border>("ПлашкаБеды")?.BringIntoView(), DispatcherPriority.Background);
	}
}
