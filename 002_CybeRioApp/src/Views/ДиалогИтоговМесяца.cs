using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using CybeRio.Data;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CybeRio.App.ViewModels;
using FluentAvalonia.UI.Controls;
using CybeRio.Core;
using CybeRio.App;

namespace CybeRio.App.Views;

/// <summary>Лист итогов месяца в два шага. «Обзор» — дела, которые делаются и без итогов, с кнопкой перехода
/// к каждому; «Итоги» — сам лист: пришло, ушло, итог, деньги на счетах, капитал, крупные траты, расходы и
/// запас прочности. Стрелки переключают месяц; «Печать или PDF…» собирает лист во временную страницу и
/// открывает её в браузере.</summary>
public partial class ДиалогИтоговМесяца : UserControl
{
    public ДиалогИтоговМесяца()
    {
        InitializeComponent();
    }

    /// <summary>null, пока лист не получил модель.</summary>
    private ИтогиМесяцаМодель? Модель => DataContext as ИтогиМесяцаМодель;

    /// <summary>Оболочка ставит сюда переход к делу, выбранному в листе.</summary>
    public Action<ДелоОкна>? Действие { get; set; }

    private void Назад(object? отправитель, RoutedEventArgs а)
    {
        if (Модель is { МожноНазад: true } итоги)
            _ = Посчитать(this, итоги, итоги.Месяц.AddMonths(-1));
    }

    private void Вперёд(object? отправитель, RoutedEventArgs а)
    {
        if (Модель is { МожноВперёд: true } итоги)
            _ = Посчитать(this, итоги, итоги.Месяц.AddMonths(1));
    }

    /// <summary>Пересборка за другой месяц — для стрелок: тот же ПокаИдёт, что при первой сборке.</summary>
    private static Task Посчитать(Visual откуда, ИтогиМесяцаМодель итоги, DateOnly месяц)
        => Занятость.ПокаИдёт(откуда, "Считаю итоги месяца…",
            _ => итоги.Посчитать(месяц), итоги.Показать, итоги.Сессия, false);

    /// <summary>«К итогам →»: переход на второй шаг без пересборки.</summary>
    private void КИтогам(object? отправитель, RoutedEventArgs _)
    {
        if (Модель is { } итоги) итоги.Шаг2 = true;
    }

    /// <summary>Дело из строки «Обзора» — отдать оболочке.</summary>
    private void Сделать(object? отправитель, RoutedEventArgs _)
    {
        if (отправитель is Button { Tag: ДелоОкна дело }) Действие?.Invoke(дело);
    }

    /// <summary>Печать: собрать страницу во временный файл и открыть её — из браузера печать на бумагу
    /// или «Сохранить как PDF». Временный файл не удаляется.</summary>
    private async void Печать(object? отправитель, RoutedEventArgs _)
    {
        if (Модель is not { } итоги) return;
        string? беда;
        try
        {
            string папка = Path.Combine(Path.GetTempPath(), "CybeRio");
            Directory.CreateDirectory(папка);
            string путь = Path.Combine(папка, "Итоги — " + итоги.Заголовок + ".html");
            await File.WriteAllTextAsync(путь, итоги.ЛистHtml(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
            // Открыть молча; при провале — записка с путём к файлу.
            беда = ГотоваяКнига.ОткрытьМолча(путь) is { } плохо
                ? "Лист сохранён, но не открылся: " + плохо + "\n\nФайл: " + путь
                : null;
        }
        catch (Exception плохо) when (плохо is IOException or UnauthorizedAccessException)
        {
            беда = "Лист не сохранился: " + плохо.Message;
        }
        if (беда is not null) await Занятость.Сказать(this, "", беда);
    }

    /// <summary>Собрать итоги месяца и показать лист. Дело, выбранное в листе, выполняется после закрытия
    /// диалога; если лист нужен снова, итоги собираются заново и лист открывается ещё раз.</summary>
    public static async Task Показать(Control? откуда, DateOnly месяц)
    {
        var верх = TopLevel.GetTopLevel(откуда);
        // Без главной модели окна листу не на чем считать.
        if (верх?.DataContext is not ГлавнаяМодель модель) return;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var итоги = new ИтогиМесяцаМодель(модель.Сессия, месяц, сегодня, модель.ИмяБазы,
            () =>
            {
                var жду = модель.Спутник.Очередь.Ждущие();
                return (жду.Count, ГлавнаяМодель.ПодписьВходящих(жду));
            }, false);
        if (!(await Занятость.ПокаИдёт(откуда, "Считаю итоги месяца…",
            _ => итоги.Посчитать(месяц), итоги.Показать, модель.Сессия)).Удалось) return;
        while (true)
        {
            var тело = new ДиалогИтоговМесяца
            {
                DataContext = итоги,
                // Размер — по окну, в пределах.
                Width = Math.Clamp(верх.Bounds.Width - 140, 560, 900),
                Height = Math.Clamp(верх.Bounds.Height - 230, 400, 720),
            };
            var диалог = new FAContentDialog
            {
                Title = "Итоги месяца", Content = тело, CloseButtonText = "Закрыть",
                DefaultButton = FAContentDialogButton.Close,
                Resources = { ["ContentDialogMaxWidth"] = 980d, ["ContentDialogMaxHeight"] = 900d },
            };
            // Выбранное дело выполняется после закрытия диалога.
            ДелоОкна? просят = null;
            тело.Действие = дело =>
            {
                просят = дело;
                диалог.Hide();
            };
            await диалог.ShowAsync(верх);
            if (просят is null) break;
            if (просят.Входящие)
            {
                if (верх as MainWindow is { } главная) await главная.ВходящиеСпутника();
            }
            // Сверка счёта: удалась — лист закрыт, иначе итоги собираются заново.
            else if (просят.Вид == ВидДелаИтогов.СтраховкаНеПуска
                     && просят.СчётИд is { } страховкаСчётИд)
            {
                if ((await ОкноСверки.ОткрытьСИтогом(откуда, страховкаСчётИд)).Итог) break;
            }
            else if (просят.ЗаписьИд is { } записьИд)
            {
                модель.ПоказатьЗаписьВЛенте(записьИд);
                break;
            }
            // Собрать заново — по месяцу листа (его могли сменить стрелками) — и показать лист снова.
            await Занятость.ПокаИдёт(откуда, "Считаю итоги месяца…",
                _ => итоги.Посчитать(итоги.Месяц), итоги.Показать, модель.Сессия);
        }
        модель.Доска.Перечитать();
    }

    /// <summary>Итоговые строки листа — полужирным.</summary>
    public static readonly Avalonia.Data.Converters.FuncValueConverter<bool, FontWeight> Жирный =
        new(итог => итог ? FontWeight.SemiBold : FontWeight.Normal);
}
