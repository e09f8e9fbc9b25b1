/*
 * Opens a dialog for recording an account revaluation on a fresh data context from the main model,
 * and rereads the display only when the entry was saved.
 */
using Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>
/// Открытие диалога записи переоценки счёта.
/// </summary>
public static class Переоценка
{
	/// <summary>Открыть диалог переоценки счёта; перечитать показ после.</summary>
	public static async Task<bool> Открыть(Control откуда, Guid счётИд, bool брокер)
	{
		var c = TopLevel.GetTopLevel(откуда)?.DataContext;
		// Without a ГлавнаяМодель on the top level, nothing opens and false is returned.
		if (c is not ГлавнаяМодель модель) return false;
		// The finally block disposes this context on every exit.
		var база = модель.СоздатьКонтекст();
		try
		{
			var ввод = new ВводПереоценки(база, счётИд, брокер);
			var диалог = new FAContentDialog { Title = ввод.Заголовок,
				Content = new ДиалогПереоценки { DataContext = ввод },
				PrimaryButtonText = "Записать", CloseButtonText = "Отмена",
				DefaultButton = FAContentDialogButton.Primary };
			диалог.PrimaryButtonClick += (_, событие) => // не закрывать, если запись не удалась
			{
				var отложение = событие.GetDeferral();
				// A failed save cancels the click, keeping the dialog open for correction.
				событие.Cancel = !ввод.Сохранить();
				отложение.Complete();
			};
			var ответ = await диалог.ShowAsync();
			// Cancel or any other close skips rereading.
			if (ответ != FAContentDialogResult.Primary) return false;
			модель.Справочник.Перечитать(встатьНа: счётИд);
			модель.ПеречитатьЕслиВидна();
			return true;
		}
		finally { база?.Dispose(); }
	}
}
