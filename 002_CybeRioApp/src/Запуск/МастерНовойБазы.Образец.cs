/*
 * Seeds the new base's reference books from a sample base and posts progress and errors through
 * the UI dispatcher. If the sample cannot be opened, the base gets the default seeding with a
 * fresh ОтветыМастера instead. When the sample does open, its session is disposed after copying.
 */
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

public sealed partial class МастерНовойБазы
{
    /// <summary>Справочники новой базы — из образца.</summary>
    partial void Засеять(СессияБазы новая, string образец)
    {
        Avalonia.Threading.Dispatcher.UIThread.Post(() => Ход = "Переносятся справочники из образца…");
        var (сессияОбразца, ошибка) = CybeRio.Data.Унификация.БазаПоОбразцу.ОткрытьОбразец(образец);
        if (сессияОбразца is null)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() => Беда = "Образец не взят. " + ошибка + " Справочники — обычные, как в новой базе.");
            new CybeRio.Data.Засев.Засеиватель().ЗасеятьНовуюБазу(новая, new CybeRio.Data.Засев.ОтветыМастера());
            return;
        }
        using (сессияОбразца)
            CybeRio.Data.Унификация.БазаПоОбразцу.Засеять(новая, сессияОбразца);
    }
}
