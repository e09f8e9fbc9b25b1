using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;

namespace CybeRio.App.Views;

/// <summary>
/// Предложение вернуть записи, которые версии до 2.1.27 при правке унесли на чужой счёт.
/// API возврата — <see cref="УнесённыеПравкой"/>; найти такие записи снова можно через меню базы → «Проверить базу…».
/// </summary>
public static class ВозвратУнесённых
{
    /// <summary>Почему записи оказались на другом счёте.</summary>
    public const string Пояснение = "При правке записи со счёта в архиве программа ставила вместо него первый счёт списка, и после «Записать» запись переезжала на этот счёт задним числом — его остаток менялся за все годы назад. С версии 2.1.27 правка оставляет запись на её счёте. Записи ниже переехали так; их можно вернуть на прежние счета — суммы и всё остальное в записях не меняются.";

    /// <summary>По строке на счёт: сколько записей с него вернётся и насколько изменится его остаток.</summary>
    public static string Итоги(IReadOnlyCollection<УнесённаяЗапись> записи) => string.Join(
        Environment.NewLine,
        записи.GroupBy(з => (З: з.СталСчёт, Знаков: з.Знаков, Символ: з.Символ))
              .Select(г =>
              {
                  // Returning takes the entries off their current account, so its balance changes
                  // by minus their sum. For example, entries of +500 and −200 sum to 300, so the
                  // balance becomes 300 smaller.
                  long меняет = -г.Sum(з => з.Сумма); // как изменится остаток счёта после возврата
                  string деньги = Деньги.Показать(Math.Abs(меняет), г.Key.Знаков, true) + (г.Key.Символ.Length > 0 ? " " + г.Key.Символ : string.Empty);
                  return $"«{г.Key.З}»: {Записей(г.Count())} — после возврата остаток станет {(меняет >= 0 ? "больше" : "меньше")} на {деньги}";
              }));

    /// <summary>По строке на запись, не больше 200, и сколько записей не показано.</summary>
    public static string Список(IReadOnlyList<УнесённаяЗапись> записи) => string.Join(Environment.NewLine,
        записи.Take(200).Select(з => з.Строкой))
        + (записи.Count > 200 ? Environment.NewLine + $"… и ещё {Записей(записи.Count - 200)}" : string.Empty);

    /// <summary>«n запись / записи / записей» по правилам русского счёта.</summary>
    public static string Записей(int n) => $"{n} {(n % 100 is >= 11 and <= 14 ? "записей"
        : n % 10 == 1 ? "запись"
        : n % 10 is >= 2 and <= 4 ? "записи"
        : "записей")}";

    /// <summary>
    /// Возвращает <b>что</b> на прежние счета отдельной работой со своим контекстом базы.
    /// Сам возврат делает <see cref="УнесённыеПравкой.Вернуть"/>.
    /// </summary>
    public static Task<ИтогРаботы<int>> Вернуть(Visual откуда, СессияБазы сессия, IReadOnlyCollection<УнесённаяЗапись> что) =>
        Занятость.ПокаИдёт(откуда, "Возвращаю записи на их счета…", _ =>
        {
            // The context is created inside the background work and disposed when it ends, so the
            // return never shares the window's context.
            using var контекст = сессия.СоздатьКонтекст();
            return УнесённыеПравкой.Вернуть(контекст, что);
        }, null, сессия);


    /// <summary>
    /// Дожидается, пока окно закончит долгую работу (не дольше двух минут), и, если в базе есть унесённые записи,
    /// предлагает вернуть их, оставить как есть или решить позже.
    /// </summary>
    public static async Task ПредложитьПриОткрытии(Window окно)
    {
        // 600 checks 200 ms apart give the two-minute limit. After that the method goes on even if
        // the work is still running.
        for (int т = 0; т < 600 && Занятость.Идёт; т++)
            await Task.Delay(200);
        // Занятость.Идёт is checked again here because the loop can end on the time limit while
        // work is still running. Read-only and closed sessions are never offered a return.
        if (окно.DataContext is not ГлавнаяМодель модель || модель.Сессия.ТолькоЧтение || модель.Сессия.Закрыта || Занятость.Идёт)
            return;

        List<УнесённаяЗапись> найдено;
        // This context is disposed before the dialog opens, so none stays held while the user
        // decides.
        using (var контекст = модель.Сессия.СоздатьКонтекст())
            найдено = УнесённыеПравкой.КПредложению(контекст);
        if (найдено.Count == 0)
            return;

        var диалог = new FAContentDialog
        {
            Title = "Записи переехали на другой счёт",
            Content = Содержимое(найдено),
            PrimaryButtonText = "Вернуть на прежние счета",
            SecondaryButtonText = "Оставить как есть",
            CloseButtonText = "Не сейчас",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // This resource raises the dialog's width limit so the 620-wide content panel is not
        // squeezed.
        диалог.Resources["ContentDialogMaxWidth"] = 760.0;
        var решение = await диалог.ShowAsync(окно);

        if (решение == FAContentDialogResult.Secondary)
        {
            using var контекст = модель.Сессия.СоздатьКонтекст();
            // Only "Leave as is" writes the user's choice for the found entries. "Not now" and
            // closing the dialog change nothing in the base.
            УнесённыеПравкой.Оставить(контекст, найдено);
            return;
        }
        if (решение != FAContentDialogResult.Primary)
            return;

        var итог = await Вернуть(окно, модель.Сессия, найдено);
        int вернулось = итог.Значение;
        // Shown data is refreshed only on success. On failure the verdict falls back from the
        // exception message to the text, then to a fixed phrase.
        if (итог.Удалось)
            модель.ОбновитьВсё(); // Записи уже в базе — обновить показанное

        var вердикт = new FAContentDialog
        {
            Title = итог.Удалось ? "Записи на своих счетах" : "Записи не вернулись",
            Content = new TextBlock
            {
                Text = итог.Удалось
                    ? "Возвращено: " + Записей(вернулось) + ". Остатки счетов пересчитаны."
                      + (вернулось < найдено.Count ? " Не тронуто: " + Записей(найдено.Count - вернулось) + " — их с тех пор переносили ещё раз." : string.Empty)
                      + " Найти такие записи снова можно в меню базы: «Проверить базу…»."
                    : (итог.Беда?.Message ?? итог.Слова ?? "Причина неизвестна.") + " Вернуть можно позже: меню базы → «Проверить базу…».",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 460,
            },
            CloseButtonText = "Понятно",
        };
        await вердикт.ShowAsync(окно);
    }

    /// <summary>Пояснение, итоги по счетам и список самих записей.</summary>
    static Control Содержимое(IReadOnlyList<УнесённаяЗапись> найдено) => new StackPanel
    {
        Spacing = 10,
        MaxWidth = 620,
        Children =
        {
            new TextBlock { Text = Пояснение, TextWrapping = TextWrapping.Wrap },
            new SelectableTextBlock { Text = Итоги(найдено), TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold },
            new ScrollViewer { MaxHeight = 260, Content = new SelectableTextBlock { Text = Список(найдено), TextWrapping = TextWrapping.Wrap, FontSize = 12.5 } },
        },
    };
}
