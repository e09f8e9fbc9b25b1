using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.App.Обновления;
using CybeRio.Data.Открытие;

namespace CybeRio.App.Views;

public partial class MainWindow : Window
{
    #region Работа с файлом базы и служебные окна

    private string? _пояснениеКода;
    private Window? _окноКода;

    // Показывает пояснение от спутника, если его ещё не сменило более новое;
    // при открытом окне кода пояснение ждёт, пока то закроется
    private void Сообщить(string текст)
    {
        // A newer notice replaces this one in the field, so a stale one is dropped. Clearing the
        // field means each notice is shown once.
        if (_пояснениеКода != текст)
            return;
        _пояснениеКода = null;
        if (_окноКода is { } окно)
        {
            // With the code window open, the dialog waits until it closes. It is posted back to
            // the UI thread rather than shown inside the Closed handler.
            окно.Closed += (_, _) => Dispatcher.UIThread.Post(Показать);
            return;
        }
        Показать();

        void Показать()
        {
            _ = new FAContentDialog
            {
                Title = "Связь со спутником",
                Content = new TextBlock { Text = текст, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 },
                CloseButtonText = "Понятно",
            }.ShowAsync(this);
        }
    }

    // Снимает копию, останавливает работу с базой, меняет её шифрование и открывает заново.
    // Первое в ответе — сбой при снятии копии, второе — отказ при смене шифра, третье — итог открытия
    private async Task<(string? ошибка, string отказ, РезультатОткрытия? итог)> Открытие(ХодРаботы ход, ГлавнаяМодель модель, СессияБазы сессия, ЗаданиеШифра задание, string путь, string? парольКОткрытию, string? прежнийПароль)
    {
        ход.Сказать("Снимаю копию базы — без неё пути назад не будет…");
        // The copy is taken while the session is still open. If it fails, the method returns
        // before anything is stopped, and the caller still holds a live session.
        if (await Занятость.Фоном(сессия, () => ШифрБазы.СнятьКопиюПеред(сессия, out var сбой) ? null : сбой) is { } ошибка)
            return (ошибка, string.Empty, null);
        await модель.Спутник.Выключить();
        await модель.ОстановитьБота();
        // The companion, bot and bindings are released before the session is disposed, so nothing
        // reaches it afterwards.
        DataContext = null;
        сессия.Dispose();
        ход.Сказать("Преобразую файл базы…");
        // The session is already disposed here, so none is passed to the background run.
        return await Занятость.Фоном<(string?, string, РезультатОткрытия?)>(null, () =>
        {
            var отказ = string.Empty;
            try
            {
                if (задание.Зашифровать is { } пароль)
                    ШифрБазы.Зашифровать(путь, пароль);
                else if (задание.Расшифровать is { } прежний)
                    ШифрБазы.Расшифровать(путь, прежний);
                else if (задание.СменитьПароль is (var старый, var новый))
                    ШифрБазы.СменитьПароль(путь, старый, новый);
            }
            catch (Exception е)
            {
                // A failed cipher change is not thrown. The base is still reopened, and the
                // message travels in the second item.
                отказ = е.Message;
            }
            ход.Сказать("Открываю базу заново…");
            var итог = new ОткрывательБазы().Открыть(путь, new ПараметрыОткрытия
            {
                //   Если шифр сменить не удалось, база открывается прежним паролем
                Пароль = отказ.Length == 0 ? парольКОткрытию : прежнийПароль,
                Журнал = ход.Сказать,
            });
            // The first item is null because the copy succeeded.
            return (null, отказ, итог);
        });
    }

    // Кладёт копию на место базы и, если пароль известен, открывает её снова; возвращает текст сбоя или пустую строку
    private async Task<string> Откат(ХодРаботы ход, ГлавнаяМодель модель, СессияБазы сессия, string копия, string путь, string? пароль, МенеджерБаз менеджер)
    {
        await модель.Спутник.Выключить();
        await модель.ОстановитьБота();
        DataContext = null;
        сессия.Dispose();
        ход.Сказать("Проверяю копию и кладу её на место базы…");
        // The session is disposed by now, so none is passed.
        var сбой = await Занятость.Фоном(null, () =>
        {
            try
            {
                ВрачБазы.ВосстановитьИзФайла(копия, путь, "до-отката", true, пароль);
                return string.Empty;
            }
            catch (Exception е)
            {
                return е.Message;
            }
        });
        // Without a password, or after a failed restore, the base stays closed and the caller must
        // handle it.
        if (сбой.Length == 0 && пароль != null)
        {
            ход.Сказать("Открываю базу…");
            var итог = await Занятость.Фоном(null, () => МенеджерБаз.ОткрытьВФоне(путь, пароль, ход.Сказать));
            менеджер.РазложитьИтог(путь, итог);
        }
        return сбой;
    }

    // Открывает главное окно с выбранной базой, а без выбора завершает программу
    private static void ПослеВыбораБазы(IClassicDesktopStyleApplicationLifetime рабочийСтол, ОкноВыбораБазы выбор)
    {
        if (выбор.Выбранная is { } сессия)
        {
            App.ПоказатьГлавное(рабочийСтол, сессия);
            return;
        }
        // With nothing chosen, the program exits with code 0.
        рабочийСтол.Shutdown(0);
    }

    // Видимая кнопка раздела, помеченная как выбранная
    private static bool ВыбранаИВидна(Button к) => к.IsVisible && к.Classes.Contains("выбран");

    // Строка стека, что относится к программе или к среде
    private static bool СвояСтрокаСтека(string с) => с.Contains("CybeRio") || с.Contains("System.");

    // Согласие в окне обновления открывает страницу загрузки
    private static void ОткрытьСтраницуПоОтвету(Task<FAContentDialogResult> т)
    {
        // Expects a finished task. Reading Result earlier would block the thread.
        if (т.Result == FAContentDialogResult.Primary)
            ПроверкаОбновлений.ОткрытьСтраницу(null);
    }

    private static Task<ОписаниеВерсии> ПрочитатьВерсию(ХодРаботы ход) => ПроверкаОбновлений.Прочитать(ход.Отмена);

    private static bool УстановитьОбновление(string файл) => ПроверкаОбновлений.Установить(файл);

    // Как только известна доля загрузки, полоса перестаёт крутиться и показывает её
    private static void ПоказатьДолю(ProgressBar ход, double д)
    {
        ход.IsIndeterminate = false;
        ход.Value = д;
    }

    #endregion
}
