/*
 * Opens the database at путь: shows a splash window, asks for the password through
 * ОкноПароля.ОткрытьСквозьШифр and, on success, passes the session to ПоказатьСПаролем. On failure
 * it closes the splash and shows either the error window or the selection window. Any exception is
 * logged, the splash and any unopened session are cleaned up, and a fallback window is shown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace CybeRio.App;

public partial class App : Application
{
    private static async Task ОткрытьИЛИЗапуститьВыбор(IClassicDesktopStyleApplicationLifetime рабочийСтол,
        string путь, bool изКоманднойСтроки)
    {
        // With explicit shutdown, closing the splash does not end the app before the next window
        // appears.
        рабочийСтол.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        var менеджер = new ViewModels.МенеджерБаз();

        Views.ОкноЗаставки? своя = null;
        bool базаОткрыта = false;
        try
        {
            своя = Views.ОкноЗаставки.Создать(Path.GetFileNameWithoutExtension(путь));
            bool готово = await Views.ОкноПароля.ОткрытьСквозьШифр(менеджер, путь, null, своя);
            var сессия = менеджер.Открыта;
            if (готово && сессия is not null)
            {
                // This is set before handing the session over, so a later exception does not
                // dispose a session that ПоказатьСПаролем now owns.
                базаОткрыта = true;
                await ПоказатьСПаролем(рабочийСтол, сессия, своя);
            }
            else
            {
                своя.Закрыть();
                // при этих двух исходах окно беды не показывается, сразу открывается выбор
                bool безВыбора = менеджер.ИсходБеды is
                    CybeRio.Data.Открытие.ИсходОткрытия.НетПароля or CybeRio.Data.Открытие.ИсходОткрытия.РанняяПомехаВзломана;
                // The error window appears only for command-line launches; otherwise the user goes
                // straight back to selection.
                if (изКоманднойСтроки && !безВыбора)
                    ПоказатьБеду(рабочийСтол, путь, менеджер.Беда ?? "Причина неизвестна.",
                        менеджер.Совет ?? string.Empty);
                else
                    ПоказатьВыбор(рабочийСтол);
            }
        }
        catch (Exception e)
        {
            Сбой.Записать(e);
            try { своя?.Закрыть(); } catch { }
            if (!базаОткрыта) { try { менеджер.Открыта?.Dispose(); } catch { } }
            try
            {
                if (изКоманднойСтроки) ПоказатьБеду(рабочийСтол, путь, e.Message, "Попробуйте открыть базу заново из списка баз.");
                else ПоказатьВыбор(рабочийСтол);
            }
            catch (Exception вложенный)
            {
                Сбой.Записать(вложенный);
                // Because shutdown is explicit, this call is the only way out if no fallback
                // window could be shown.
                рабочийСтол.Shutdown();
            }
        }
    }
}
