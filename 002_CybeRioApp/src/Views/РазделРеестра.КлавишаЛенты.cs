using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using CybeRio.App.ViewModels;
using CybeRio.Core;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    /// <summary>Ctrl+D на ленте: новая запись по образцу выбранной — того же вида и с её статьёй.</summary>
    private void КлавишаЛенты(object? отправитель, KeyEventArgs аргументы)
    {
        if (аргументы.Key != Key.D || !КлавишаКоманды.Ровно(аргументы.KeyModifiers)
            || DataContext is not ГлавнаяМодель модель || модель.Выбранная?.ОперацияИд is not { } ид) return;
        using var база = модель.СоздатьКонтекст();
        if (СнимокОперации.Прочитать(база, ид) is not { СтатьяИд: { } статья } снимок) return;
        аргументы.Handled = true;
        _ = ОткрытьБыструюЗапись(снимок.Вид, статья, модель);
    }

    /// <summary>
    /// Открывает быструю запись операции указанного вида с предвыбранной статьёй;
    /// после закрытия перечитывает реестр и выделяет записанную операцию.
    /// </summary>
    private async Task ОткрытьБыструюЗапись(ВидОперации вид, Guid статьяИд, ГлавнаяМодель модель)
    {
        // The form is awaited, so the register is reloaded only after it closes; a null result
        // means no entry, same as unsaved.
        ВводОперации? ввод = await БыстраяЗапись.Открыть(this, вид, null, статьяИд, null);
        // Reload always happens; a saved entry is also selected, otherwise the list refreshes only
        // when visible.
        if (ввод?.Записана is Guid записана) модель.ПеречитатьИВыбрать(записана);
        else модель.ПеречитатьЕслиВидна();
    }
}
