using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;
using CybeRio.Data.Открытие;

namespace CybeRio.App.Views;

/// <summary>
/// Занятость окна: один вопрос, который задают разным способом, а не много копий, которые могут разойтись.
/// </summary>
/// <remarks>
/// Долгая работа идёт в фоне, а окно показывает плашку и закрывает ввод. Пока работа идёт, другая не начинается:
/// ей отказывают словами. Нажатая клавиша не вводится, а напоминает, какая работа идёт.
/// </remarks>
public static class Занятость
{
    /// <summary>
    /// Сколько ждать, прежде чем показать плашку: короткая работа заканчивается раньше, и плашка не появляется.
    /// </summary>
    public static TimeSpan ЗадержкаПоказа { get; set; } = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// Не короче этого: показанная плашка не моргает, когда работа закончилась сразу после показа.
    /// </summary>
    public static TimeSpan НеМеньше { get; set; } = TimeSpan.FromMilliseconds(400);

    private sealed record Задание<T>(Visual? Откуда, string Что)
    {
        public Func<ХодРаботы, T>? Фон { get; init; }
        public СессияБазы? База { get; init; }
        public Func<ХодРаботы, Task<T>>? Асинхронно { get; init; }
        public Action<T>? Потом { get; init; }
        public bool МожноОтменить { get; init; }
        public bool Сказать { get; init; } = true;
        public Func<T, string?>? ПотомТекст { get; init; }
        public Func<T, (string Заголовок, string Слова)?>? СловаПосле { get; init; }
    }

    /// <summary>Без плашек и ожиданий: фоновая работа идёт сразу, а слова только запоминаются.</summary>
    public static bool Немедленно { get; set; }

    private sealed class Работа(string что)
    {
        public string Что { get; } = что;
        public IПоказЗанятости? Показ { get; set; }
        public Action? ОткрытьВвод { get; set; }
    }

    private static Работа? _идёт;
    private static int _слов;

    /// <summary>Стоит ли занятость, без оговорок про ход работы.</summary>
    public static bool Идёт => _идёт != null;

    /// <summary>Чья работа стоит: для окон, которые могут открыться поверх.</summary>
    public static string? ЧтоИдёт => _идёт?.Что;

    /// <summary>Плашка идущей работы — только её, а не плашка слов.</summary>
    public static ПлашкаЗанятости? Плашка => _идёт?.Показ as ПлашкаЗанятости;

    /// <summary>
    /// Стоит ли занятость для ввода: идёт работа или стоят слова.
    /// Один и тот же вопрос для окна и для очередей, иначе их ответы разойдутся.
    /// </summary>
    public static bool ЗанятоОкно => _идёт != null || _слов > 0;

    /// <summary>
    /// Ждёт ли окно от человека ответа, который он ещё не дал: стоят слова или плашка работы ждёт нажатия.
    /// </summary>
    public static bool ЖдётПонятно => _слов > 0 || Плашка?.ЖдётПонятно == true;

    /// <summary>
    /// Последние сказанные слова: они запоминаются и тогда, когда окна нет.
    /// </summary>
    public static string? ПоследниеСлова { get; internal set; }
    public static string? ПоследнийХод { get; internal set; }

    /// <summary>
    /// Долгая работа: показывается, ждёт собственную работу и лишь потом пишет слова. На время — сзади, ввод закрывается верхом окна.
    /// </summary>
    public static Task<ИтогРаботы<T>> ПокаИдёт<T>(Visual? откуда, string что, Func<ХодРаботы, T> фон,
        Action<T>? потом = null, СессияБазы? сессия = null, bool можноОтменить = false, bool сказать = true, string? потомТекст = null)
        => Выполнить(new Задание<T>(откуда, что) { Фон = фон, База = сессия, Потом = потом, МожноОтменить = можноОтменить, Сказать = сказать, ПотомТекст = потомТекст is null ? null : _ => потомТекст });

    /// <inheritdoc cref="ПокаИдёт{T}"/>
    public static Task<ИтогРаботы<T>> ПокаЖдём<T>(Visual? откуда, string что, Func<ХодРаботы, Task<T>> работа,
        Action<T>? потом = null, bool можноОтменить = false, bool сказать = true, string? потомТекст = null)
        => Выполнить(new Задание<T>(откуда, что) { Асинхронно = работа, Потом = потом, МожноОтменить = можноОтменить, Сказать = сказать, ПотомТекст = потомТекст is null ? null : _ => потомТекст });

    /// <summary>
    /// Работа, которая идёт на потоке окна, пока стоит плашка; слова те же, что всегда.
    /// </summary>
    public static Task<ИтогРаботы<T>> ВОкне<T>(Visual? откуда, string что, Func<T> работа, bool сказать = true)
        => Выполнить(new Задание<T>(откуда, что)
        {
            Асинхронно = async ход =>
            {
                if (ход.Статично(null)) await Кадр();
                return работа();
            },
            Сказать = сказать,
        });

    /// <summary>
    /// Снимает копию базы перед действием, которое её правит. <c>потом</c> идёт только при удавшейся копии, тем же
    /// окошком. Если за окном идёт другая работа — копии отказывают, как и всякой работе с этим окном.
    /// </summary>
    /// <param name="передЧем">действие, перед которым снимается копия; идёт в слова после «Перед».</param>
    /// <param name="потом">то, что должно случиться после удавшейся копии.</param>
    public static async Task<bool> КопияПеред(Visual? откуда, string передЧем, Action? потом = null, string? потомТекст = null, СессияБазы? база = null)
    {
        база ??= СессияОкна(откуда);
        if (база is null)
        {
            await Сказать(откуда, "Копия не снялась", "Перед " + передЧем + " не удалось снять копию базы: открытая база не нашлась. Ничего не изменилось.");
            return false;
        }
        System.Exception? бедаОперации = null;
        var итог = await Выполнить(new Задание<System.Exception?>(откуда, "Снимаю копию базы…")
        {
            Фон = _ =>
            {
                try
                {
                    база.СнятьКопию(true);
                    return null;
                }
                catch (Exception ошибка) when (ошибка is not OutOfMemoryException)
                {
                    Сбой.Записать(ошибка, "копия базы перед " + передЧем);
                    return ошибка;
                }
            },
            База = база,
            Потом = бедаКопии =>
            {
                if (бедаКопии != null || потом == null) return;
                try { потом(); }
                catch (Exception ошибка) when (ошибка is not OutOfMemoryException)
                {
                    Сбой.Записать(ошибка, "долгая работа: " + (потомТекст ?? передЧем));
                    бедаОперации = ошибка;
                }
            },
            ПотомТекст = бедаКопии => бедаКопии is null ? потомТекст : null,
            СловаПосле = бедаКопии => бедаКопии is not null
                ? ("Копия не снялась", $"Перед {передЧем} не удалось снять копию базы: {бедаКопии.Message} Ничего не изменилось.")
                : бедаОперации is not null ? ("Не получилось", Слова(потомТекст ?? "Действие", бедаОперации)) : null,
        });
        return итог.Удалось && итог.Значение is null && бедаОперации is null;
    }

    /// <summary>
    /// Открытая база окна, из которого пошло действие: своего окна, а если его нет — главного.
    /// </summary>
    public static СессияБазы? СессияОкна(Visual? откуда)
    {
        // Своё окно раньше главного: окно файла — другая база, и её правка не должна идти в главное окно.
        var свои = откуда?.GetSelfAndVisualAncestors().OfType<StyledElement>();
        if (свои != null)
            foreach (var в in свои)
                if (в.DataContext is ГлавнаяМодель свой_журнал)
                    return свой_журнал.Сессия;
        // Что откуда не пришло — из главного окна; за верхом окна — в дерево под ним.
        var верх = (откуда != null ? TopLevel.GetTopLevel(откуда) : null) ?? ГлавныйВерх();
        if (верх?.DataContext is ГлавнаяМодель журнал)
            return журнал.Сессия;
        return верх?.GetVisualDescendants().OfType<StyledElement>()
            .Select(в => в.DataContext)
            .OfType<ГлавнаяМодель>()
            .FirstOrDefault()?.Сессия;
    }

    /// <summary>
    /// Говорит слова плашкой поверх окна и ждёт, пока их прочтут; пока они стоят, ввод забран.
    /// </summary>
    public static async Task Сказать(Visual? откуда, string заголовок, string текст)
    {
        ПоследниеСлова = текст;
        if (Немедленно) return;
        var верх = (откуда != null ? TopLevel.GetTopLevel(откуда) : null) ?? ГлавныйВерх();
        if (верх is null) return;
        var плашка = ПлашкаЗанятости.Поставить(верх, заголовок, null);
        if (плашка is null) return;
        _слов++;
        Action? открыть = null;
        try
        {
            открыть = ЗакрытьВвод(верх, плашка);
            await плашка.Сказать(заголовок, текст);
        }
        finally
        {
            try { плашка.Снять(); } catch (Exception ошибка) { Сбой.Записать(ошибка, ""); }
            try { открыть?.Invoke(); } catch (Exception ошибка) { Сбой.Записать(ошибка, ""); }
            _слов--;
        }
    }

    /// <summary>
    /// Отказ для встречного ввода: <c>true</c> — идёт работа, и плашка, если она есть, напоминает о ней.
    /// Нет работы — ничего не говорится.
    /// </summary>
    public static bool Отказать()
    {
        var работа = _идёт;
        if (работа == null) return false;
        работа.Показ?.Напомнить("Дождитесь: идёт «" + Действие(работа.Что) + "».");
        return true;
    }

    private static Task<ИтогРаботы<T>> Выполнить<T>(Задание<T> задание)
    {
        // Без показа фоновая работа идёт сразу, на этом же потоке.
        if (Немедленно && задание.Фон is not null)
            return Task.FromResult(Сразу(задание));
        return ВЖизни(задание);
    }

    /// <summary>
    /// То же, что долгая работа, но сразу, на этом потоке и без плашки. Слова после работы только запоминаются.
    /// </summary>
    private static ИтогРаботы<T> Сразу<T>(Задание<T> задание)
    {
        var что_идёт = _идёт;
        if (что_идёт != null)
            return Отказ<T>(что_идёт, задание.Что);

        _идёт = new Работа(задание.Что);
        try
        {
            T значение;
            var занятость_базы = задание.База?.Занять(true);
            try
            {
                using (занятость_базы?.Войти())
                    значение = задание.Фон!(new ХодРаботы(null, CancellationToken.None));
            }
            finally
            {
                занятость_базы?.Dispose();
            }
            задание.Потом?.Invoke(значение);
            if (задание.СловаПосле?.Invoke(значение) is (_, var слова))
                ПоследниеСлова = слова;
            return new ИтогРаботы<T> { Значение = значение };
        }
        catch (Exception ошибка)
        {
            Сбой.Записать(ошибка, "долгая работа: " + задание.Что);
            var итог = new ИтогРаботы<T> { Беда = ошибка, Слова = Слова(задание.Что, ошибка) };
            if (задание.Сказать)
                ПоследниеСлова = итог.Слова;
            return итог;
        }
        finally
        {
            _идёт = null;
        }
    }

    private static async Task<ИтогРаботы<T>> ВЖизни<T>(Задание<T> задание)
    {
        // Без показа к работе ходят и не с потока интерфейса.
        if (!Немедленно)
            Avalonia.Threading.Dispatcher.UIThread.VerifyAccess();
        var что_идёт = _идёт;
        if (что_идёт != null)
            return Отказ<T>(что_идёт, задание.Что);

        var дело = new Работа(задание.Что);
        _идёт = дело;
        IПоказЗанятости? показ = null;
        using var отмена = new CancellationTokenSource();
        using var таймер = new CancellationTokenSource();
        var былаВидна = false;
        ИтогРаботы<T> итог;
        try
        {
            try
            {
                показ = Немедленно ? null : Поставить(задание.Откуда, задание.Что, задание.МожноОтменить ? отмена.Cancel : null, дело);
                var ход = new ХодРаботы(показ, отмена.Token);
                if (показ != null)
                    _ = ПоказатьПозже(показ, таймер.Token);
                T значение;
                if (задание.Фон is { } фон)
                    значение = await ВФоне(() => фон(ход), задание.База);
                else
                    значение = await задание.Асинхронно!(ход);
                // Итог показывается, если плашка успела появиться или для него есть слова.
                if (показ != null && задание.Потом != null && (показ.Виден || задание.ПотомТекст?.Invoke(значение) != null))
                {
                    таймер.Cancel();
                    показ.Итог(задание.ПотомТекст?.Invoke(значение));
                    await Кадр();
                }
                задание.Потом?.Invoke(значение);
                итог = new ИтогРаботы<T> { Значение = значение };
            }
            catch (OperationCanceledException) when (отмена.IsCancellationRequested)
            {
                итог = new ИтогРаботы<T> { Отменено = true };
            }
            catch (Exception ошибка)
            {
                Сбой.Записать(ошибка, "долгая работа: " + задание.Что);
                итог = new ИтогРаботы<T> { Беда = ошибка, Слова = Слова(задание.Что, ошибка) };
            }
            таймер.Cancel();
            былаВидна = показ?.Виден ?? false;
            try
            {
                if (итог.Беда != null && задание.Сказать)
                {
                    ПоследниеСлова = итог.Слова;
                    if (показ != null)
                        await показ.Сказать("Не получилось", итог.Слова);
                }
                else if (итог.Удалось && задание.СловаПосле?.Invoke(итог.Значение) is (var заголовок, var текст))
                {
                    ПоследниеСлова = текст;
                    if (показ != null)
                        await показ.Сказать(заголовок, текст);
                }
                else if (показ?.Виден == true && показ.ПоказанВ is { } показан)
                {
                    // Минимум — от того момента, как плашку увидели.
                    var осталось = НеМеньше - (DateTime.UtcNow - показан);
                    if (осталось > TimeSpan.Zero) await Task.Delay(осталось);
                }
            }
            catch (Exception ошибка) { Сбой.Записать(ошибка, "плашка долгой работы: " + задание.Что); }
        }
        finally
        {
            try { таймер.Cancel(); } catch (ObjectDisposedException) { }
            try { (показ ?? дело.Показ)?.Снять(); } catch (Exception ошибка) { Сбой.Записать(ошибка, "снятие плашки: " + задание.Что); }
            try { дело.ОткрытьВвод?.Invoke(); } catch (Exception ошибка) { Сбой.Записать(ошибка, "ввод после работы: " + задание.Что); }
            _идёт = null;
        }
        return итог with { БылаВидна = былаВидна };
    }

    /// <summary>
    /// Работа в пуле без плашки, с занятием базы; при <see cref="Немедленно"/> — сразу, на этом потоке.
    /// </summary>
    public static Task<T> Фоном<T>(СессияБазы база, Func<T> дело)
    {
        if (!Немедленно)
            return ВФоне(дело, база);
        var занятие = база?.Занять(true);
        try
        {
            using var вошли = занятие?.Войти();
            return Task.FromResult(дело());
        }
        finally
        {
            занятие?.Dispose();
        }
    }

    private static async Task<T> ВФоне<T>(Func<T> дело, СессияБазы? база)
    {
        var занятие = база?.Занять(false);
        try
        {
            return await Task.Run(() =>
            {
                try
                {
                    using var вошли = занятие?.Войти();
                    return дело();
                }
                finally
                {
                    занятие?.Dispose();
                }
            });
        }
        finally
        {
            // Снимает занятие и тогда, когда работа в пуле так и не началась.
            занятие?.Dispose();
        }
    }

    private static Task Кадр() => Task.Delay(50);

    /// <summary>
    /// Ставит показ работы: на заставке — её саму, иначе плашку поверх окна с закрытым вводом.
    /// </summary>
    private static IПоказЗанятости? Поставить(Visual? откуда, string что, Action? отменить, Работа дело)
    {
        if (откуда is ОкноЗаставки плитка)
        {
            дело.Показ = плитка;
            плитка.НачатьЗанятость(что);
            return плитка;
        }
        var верх = (откуда != null ? TopLevel.GetTopLevel(откуда) : null) ?? ГлавныйВерх();
        if (верх is null)
            return null;
        var плашка = ПлашкаЗанятости.Поставить(верх, что, отменить);
        if (плашка is null)
            return null;
        дело.Показ = плашка;
        дело.ОткрытьВвод = ЗакрытьВвод(верх, плашка);
        return плашка;
    }


    private static Action ЗакрытьВвод(TopLevel верх, ПлашкаЗанятости плашка)
    {
        EventHandler<KeyEventArgs> клавиша = (_, е) =>
        {
            // Клавиши, которые плашка берёт сама, проходят; прочие гасятся, а нажатие не модификатора напоминает о работе.
            if (плашка.Клавиша(е)) return;
            е.Handled = true;
            if (Equals(е.RoutedEvent, InputElement.KeyDownEvent) && е.Key is not (Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt))
                Занятость.Отказать();
        };
        EventHandler<TextInputEventArgs> текст = (_, е) => е.Handled = true;
        EventHandler<WindowClosingEventArgs> закрытие = (_, е) =>
        {
            е.Cancel = true;
            Занятость.Отказать();
        };
        верх.AddHandler(InputElement.KeyDownEvent, клавиша, RoutingStrategies.Tunnel, handledEventsToo: true);
        верх.AddHandler(InputElement.KeyUpEvent, клавиша, RoutingStrategies.Tunnel, handledEventsToo: true);
        верх.AddHandler(InputElement.TextInputEvent, текст, RoutingStrategies.Tunnel, handledEventsToo: true);
        if (верх is Window окно)
            окно.Closing += закрытие;
        return () =>
        {
            верх.RemoveHandler(InputElement.KeyDownEvent, клавиша);
            верх.RemoveHandler(InputElement.KeyUpEvent, клавиша);
            верх.RemoveHandler(InputElement.TextInputEvent, текст);
            if (верх is Window окно)
                окно.Closing -= закрытие;
        };
    }

    private static async Task ПоказатьПозже(IПоказЗанятости показ, CancellationToken стоп)
    {
        try { await Task.Delay(ЗадержкаПоказа, стоп); }
        catch (OperationCanceledException) { return; }
        if (!стоп.IsCancellationRequested)
            показ.Показать();
    }

    private static ИтогРаботы<T> Отказ<T>(Работа занята, string что)
    {
        var слова = $"Дождитесь: идёт «{Действие(занята.Что)}». «{Действие(что)}» — после неё.";
        ПоследниеСлова = слова;
        занята.Показ?.Напомнить(слова);
        return new ИтогРаботы<T> { Отказано = true, Слова = слова };
    }

    private static string Слова(string что, Exception беда)
    {
        var первая = беда.Message.Trim();
        if (первая.Length > 0 && !первая.EndsWith('.'))
            первая += ".";
        return Действие(что) + " — не вышло: " + первая + " Подробности записаны в журнал сбоев — их можно отправить автору («Написать автору…»).";
    }

    /// <summary>Название действия без многоточия, точек и пробелов в конце.</summary>
    private static string Действие(string что) => что.TrimEnd('…', '.', ' ');

    /// <summary>Верх главного окна, если оно видно, иначе активного окна; <c>null</c>, когда окна нет.</summary>
    private static TopLevel? ГлавныйВерх()
    {
        switch (Application.Current?.ApplicationLifetime)
        {
            case IClassicDesktopStyleApplicationLifetime lifetime:
                var главное = lifetime.MainWindow;
                return главное is { IsVisible: true } ? главное : lifetime.Windows.FirstOrDefault(о => о.IsActive);

            case ISingleViewApplicationLifetime только:
                var вид = только.MainView;
                return вид is null ? null : TopLevel.GetTopLevel(вид);

            default:
                return null;
        }
    }
}
