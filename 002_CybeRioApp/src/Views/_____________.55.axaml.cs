using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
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
