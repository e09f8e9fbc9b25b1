using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Быстрая работа: ввести операцию, не уходя с того места, где ты был. Карточка открывается диалогом поверх
/// окна, а когда она закрыта, работа продолжается с того же места.</summary>
public static class БыстраяЗапись
{
    /// <summary>Перевод по долгу: счёт ввода (или первый подходящий действующий счёт) и долг встают по сторонам
    /// перевода, а <paramref name="даём"/> решает, откуда уходят деньги. Если счёта нет, долг предлагается карточке
    /// как счёт.</summary>
    public static Task ДолгПереводом(Control откуда, Guid долгИд, bool даём)
    {
        Guid? деньги = null;
        if (TopLevel.GetTopLevel(откуда)?.DataContext is ГлавнаяМодель модель)
            using (var база = модель.СоздатьКонтекст())
            {
                var счётВвода = Настройки.СчётВвода.Прочитать(база);
                var денежные = база.Счета.Where(с => !с.ЭтоГруппа && !с.Архивный && с.Вид == default).OrderBy(с => с.Порядок).Select(с => с.Ид).ToList();
                // The input-account setting counts only while it names a non-group, non-archived
                // account of the default kind. Otherwise the first such account by Порядок is
                // taken.
                деньги = счётВвода is { } выбранный && денежные.Contains(выбранный) ? выбранный : денежные.FirstOrDefault();
                // An empty list makes FirstOrDefault return Guid.Empty. It becomes null so the
                // card offers only the debt, as its account.
                if (деньги == Guid.Empty) деньги = null;
            }
        return Открыть(откуда, ВидОперации.Перевод, настроить: ввод =>
        {
            if (ввод is not ВводПеревода перевод) return;
            if (деньги is { } счёт)
            {
                // When giving, the cash account goes first and the debt second; when receiving
                // they swap.
                перевод.ПредложитьСтороны(даём ? счёт : долгИд, даём ? долгИд : счёт);
                return;
            }
            перевод.ПредложитьСчёт(долгИд);
        });
    }

    /// <summary>Простить долг: долг встаёт в графу счёта, а в графу статьи — «Прощённый долг» (долг, который мы должны)
    /// или «Списание долга». Если такой статьи нет, она заводится.</summary>
    public static Task ПроститьДолг(Control откуда, Guid долгИд, bool должныМы)
    {
        var вид = должныМы ? ВидОперации.Доход : ВидОперации.Расход;
        var тип = должныМы ? ТипСтатьи.Доход : ТипСтатьи.Расход;
        var имя = должныМы ? "Прощённый долг" : "Списание долга";
        Guid? прощение = null;
        if (TopLevel.GetTopLevel(откуда)?.DataContext is ГлавнаяМодель модель)
            using (var база = модель.СоздатьКонтекст())
            {
                var классификатор = new СлужбаСтатей(база);
                // The lookup order is an active article with this exact name and type, then the
                // target of one merged under that name, then a new article.
                прощение = база.Статьи.Where(с => с.Тип == тип && !с.Архивная && с.Название == имя).Select(с => (Guid?)с.Ид).FirstOrDefault()
                           ?? классификатор.ЦельСлитойПоИмени(имя, тип, false)
                           ?? классификатор.Создать(имя, тип).Запись;
                if (прощение is not null) модель.Классификатор.Перечитать();
            }
        return Открыть(откуда, вид, долгИд, прощение);
    }

    /// <summary>Расход или доход по проекту, случился или лишь запланирован (<paramref name="вПлан"/>, тогда — на
    /// завтра): проект попадает прямиком в карточку. Функция возвращает <c>true</c>, только если запись и правда
    /// состоялась (<see cref="Открыть"/>).</summary>
    public static async Task<bool> ПоПроекту(Control откуда, ВидОперации вид, Guid проектИд, bool вПлан = false)
    {
        Guid? счётИд = null;
        if (TopLevel.GetTopLevel(откуда)?.DataContext is ГлавнаяМодель модель)
            using (var база = модель.СоздатьКонтекст())
                счётИд = (вид == ВидОперации.Расход ? Настройки.ОсновнойСчётРасхода.Прочитать(база) : null) ?? Настройки.СчётВвода.Прочитать(база);
        return await Открыть(откуда, вид, счётИд, настроить: ввод =>
        {
            ввод.ПредложитьПроект(проектИд);
            if (вПлан)
            {
                ввод.Запланировано = true;
                // A planned entry is dated tomorrow by the local clock.
                ввод.Когда = DateTime.Today.AddDays(1);
            }
        }) is not null;
    }

    /// <summary>Карточка ввода — общий путь кнопок у счёта, статьи, долга и проекта. Вызывающий код только задаёт, с чего
    /// начать ввод (<paramref name="настроить"/>). Возвращает ввод, если запись состоялась, иначе <c>null</c>.</summary>
    public static async Task<ВводОперации?> Открыть(Control откуда, ВидОперации вид, Guid? счётИд = null, Guid? статьяИд = null, Action<ВводОперации>? настроить = null)
    {
        if (TopLevel.GetTopLevel(откуда)?.DataContext is not ГлавнаяМодель модель) return null;

        // Один контекст на всё время, пока карточка открыта.
        var база = модель.СоздатьКонтекст();
        // The context is disposed even on cancel or error, so it is already disposed by the time
        // the caller gets the returned input.
        try
        {
            // Any kind other than income or transfer, Обмен included, opens as an expense.
            var ввод = вид switch
            {
                ВидОперации.Доход => (ВводОперации)new ВводДохода(база),
                ВидОперации.Перевод => new ВводПеревода(база),
                _ => new ВводРасхода(база),
            };
            if (счётИд is { } счётИ) ввод.ПредложитьСчёт(счётИ);
            if (статьяИд is { } статьяИ) ввод.ПредложитьСтатью(статьяИ);
            // настроить runs last, so it can override the account and article suggested above.
            настроить?.Invoke(ввод);
            return await ПоказатьКарточку(откуда, модель, ввод) ? ввод : null;
        }
        finally { база?.Dispose(); }
    }

    /// <summary>Правка записанной операции в той же карточке. Если править её нельзя, объясняем почему
    /// (<see cref="СнимокОперации.Почему"/>).</summary>
    public static async Task Править(Control откуда, Guid операцияИд)
    {
        if (TopLevel.GetTopLevel(откуда)?.DataContext is not ГлавнаяМодель модель) return;
        using var база = модель.СоздатьКонтекст();
        // The refusal reason is checked first, so an operation that can't be edited is never
        // loaded into a card.
        if (СнимокОперации.Почему(база, операцияИд) is { } запрет)
        {
            var диалог = new FAContentDialog { Title = "Так не получится", Content = new TextBlock { Text = запрет, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 }, CloseButtonText = "Понятно" };
            await диалог.ShowAsync();
            return;
        }
        if (СнимокОперации.Прочитать(база, операцияИд) is not { } снимок) return;
        var ввод = снимок.Вид switch
        {
            ВидОперации.Доход => (ВводОперации)ВводДохода.Открыть(база, операцияИд, true),
            ВидОперации.Перевод or ВидОперации.Обмен => ВводПеревода.Открыть(база, операцияИд, true),
            _ => ВводРасхода.Открыть(база, операцияИд, true),
        };
        await ПоказатьКарточку(откуда, модель, ввод);
    }

    /// <summary>Начальный остаток счёта: сколько было при начале учёта и на какой день. Заводит запись «начальный
    /// остаток» или поправляет её; отказ службы остаётся в окне.</summary>
    public static async Task НачальныйОстаток(Control откуда, Guid счётИд)
    {
        if (TopLevel.GetTopLevel(откуда)?.DataContext is not ГлавнаяМодель модель) return;
        using var база = модель.СоздатьКонтекст();
        var знаков = база.Счета.Where(с => с.Ид == счётИд).Select(с => с.Единица.ЗнаковПослеЗапятой).First();
        var (сумма, день) = new СлужбаСчетов(база).НачальныйОстаток(счётИд) ?? (0, DateOnly.FromDateTime(DateTime.Today));
        var поле = new TextBox { Text = Деньги.Показать(сумма, знаков), MinWidth = 200 };
        var дата = new CalendarDatePicker { SelectedDate = день.ToDateTime(TimeOnly.MinValue) };
        var беда = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.IndianRed };
        var диалог = new FAContentDialog
        {
            Title = "Начальный остаток",
            Content = new StackPanel { Spacing = 8, Children = { поле, дата, беда } },
            PrimaryButtonText = "Записать", CloseButtonText = "Отмена", DefaultButton = FAContentDialogButton.Primary,
        };
        диалог.PrimaryButtonClick += (_, событие) =>
        {
            var итог = !Калькулятор.РазобратьИлиПосчитать(поле.Text, знаков, out var новая) || дата.SelectedDate is not { } выбран
                ? ИтогЗаписи.Плохо(new Возражение(string.Empty, "Сумма или дата непонятны."))
                : new СлужбаСчетов(база).ПоставитьНачальныйОстаток(счётИд, новая, DateOnly.FromDateTime(выбран));
            беда.Text = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            событие.Cancel = !итог.Удалось;
        };
        if (await диалог.ShowAsync(TopLevel.GetTopLevel(откуда)) != FAContentDialogResult.Primary) return;
        модель.Перечитать();
        модель.Справочник.Перечитать(счётИд);
    }

    /// <summary>Начало обратного счёта: сумма и день начального остатка счёта (без него — ноль и день перед первой
    /// записью) и остаток счёта на сегодня за вычетом начального.</summary>
    public static (long суммаВалюты, DateOnly день, long остаток) НачалоОбратногоСчёта(КонтекстБазы б, Guid счётИд, DateOnly сегодня)
    {
        long первый = 0;
        var день = сегодня;
        var состав = new СлужбаОстатков(б).Состав(счётИд, сегодня);
        if (new СлужбаСчетов(б).НачальныйОстаток(счётИд) is { } начальный) (первый, день) = начальный;
        else if (состав.Первая is { } н) день = н.AddDays(-1);
        // An opening balance dated after today is not yet in today's balance, so nothing is
        // subtracted. Example: balance 1500 with an opening 500 on an earlier day gives 1000; with
        // the opening dated in the future it gives 1500.
        var безданный = день <= сегодня ? первый : 0;
        return (первый, день, состав.Остаток - безданный);
    }

    /// <summary>Карточка диалогом поверх окна: панель в масштабе окна, пределы диалога по размеру окна. «Записать»
    /// закрывает карточку, только если предупреждать не о чем и запись прошла.</summary>
    private static async Task<bool> ПоказатьКарточку(Control откуда, ГлавнаяМодель модель, ВводОперации ввод)
    {
        Control панель = ввод switch
        {
            ВводДохода д => new ДиалогДохода { DataContext = д },
            ВводПеревода п => new ДиалогПеревода { DataContext = п },
            _ => new ДиалогРасхода { DataContext = ввод },
        };
        var склад = СлойКарточки.ВМасштабе(панель, TopLevel.GetTopLevel(откуда));
        СлойКарточки.ПодогнатьПодОкно(панель, TopLevel.GetTopLevel(откуда));
        var диалог = new FAContentDialog
        {
            Title = РазделРеестра.ЗаголовокКарточки(ввод),
            Content = склад,
            PrimaryButtonText = "Записать",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        диалог.Resources["ContentDialogMaxWidth"] = СлойКарточки.ПределШирины(TopLevel.GetTopLevel(откуда));
        диалог.Resources["ContentDialogMaxHeight"] = СлойКарточки.ПределВысотыДиалога(TopLevel.GetTopLevel(откуда));
        диалог.PrimaryButtonClick += (_, событие) =>
        {
            var отсрочка = событие.GetDeferral();
            // Cancel keeps the card open. A pending warning short-circuits the check, so Сохранить
            // runs only when there is nothing to warn about.
            событие.Cancel = ввод.НадоПредупредить() || !ввод.Сохранить();
            отсрочка.Complete();
        };
        ШтамповкаКарточки.Подключить(диалог, ввод);
        НоваяСтрокаПоEnter.ПодключитьКарточку(диалог, ввод);
        ПеретаскиваниеКарточки.Подключить(диалог);
        диалог.Closing += (_, _) => ВыборВДереве.ЗакрытьРаскрытый();
        var итог = await диалог.ShowAsync();
        // The references are reread only after a successful save.
        if (итог != FAContentDialogResult.Primary) return false;
        модель.Справочник.Перечитать();
        модель.Классификатор.Перечитать();
        return true;
    }
}
