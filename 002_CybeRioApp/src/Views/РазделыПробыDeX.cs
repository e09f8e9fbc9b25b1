/*
 * Main-screen control whose menu clicks go two ways. Exchange, file and restart items call
 * delegates that the host window assigns, passing this control as the argument. Section items ask
 * the view model found in DataContext to open a section. A click does nothing when its delegate or
 * the model is absent.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CybeRio.Core;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Главный экран: бургер-меню сверху, содержимое ниже.
/// Событий у экрана нет — команды приходят делегатами, что вносит окно.</summary>
public partial class РазделыПробыDeX : UserControl
{
    public РазделыПробыDeX()
    {
        // Runs first so the named controls from markup exist when FindControl looks them up below.
        InitializeComponent(true);
        // Подписью пункта о версии пишется номер программы (ОПрограмме.Номер).
        ДробнаяЧасть.Следить(this);
        // If no item named ПунктВерсии is found, its header stays as the markup set it.
        if (this.FindControl<MenuItem>("ПунктВерсии") is { } пункт)
            пункт.Header = "Домашние финансы " + ОПрограмме.Номер;
    }

    /// <summary>Действия, какими бургер делится с окном: обмен, файловые операции
    /// и запуск заново. Дело бургера — доставка команд.</summary>
    public Func<Control, Task>? Обмен { get; set; }
    /// <summary>
    /// Each stays null until the window assigns it, and until then the matching menu item does
    /// nothing.
    /// </summary>
    public Func<Control, Task>? БазаФайлом { get; set; }
    public Func<Control, Task>? ОтправитьПакетДело { get; set; }
    public Func<Control, Task>? ПринятьПакетДело { get; set; }
    public Func<Control, Task>? Заново { get; set; }

    /// <summary>
    /// This is null while DataContext is unset or holds another type, so section clicks are then
    /// ignored.
    /// </summary>
    ГлавнаяМодель? Модель => DataContext as ГлавнаяМодель;

    /// <summary>
    /// The returned task is not awaited, so the handler returns at once while the window's action
    /// continues.
    /// </summary>
    void Обменяться(object о, RoutedEventArgs а) => Обмен?.Invoke(this);
    void ОтправитьПакет(object о, RoutedEventArgs а) => ОтправитьПакетДело?.Invoke(this);
    void ПринятьПакет(object о, RoutedEventArgs а) => ПринятьПакетДело?.Invoke(this);
    void ВестиБазу(object о, RoutedEventArgs а) => БазаФайлом?.Invoke(this);
    void НачатьЗаново(object о, RoutedEventArgs а) => Заново?.Invoke(this);

    /// <summary>
    /// Each handler maps one menu item to one Раздел value. A new section needs a handler here and
    /// a menu item that refers to it by name.
    /// </summary>
    void ОткрытьГлавную(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Главная);
    void ОткрытьРеестр(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Реестр);
    void ОткрытьСчета(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Счета);
    void ОткрытьСтатьи(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Статьи);
    void ОткрытьПроекты(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Проекты);
    void ОткрытьДело(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Дело);
    void ОткрытьКвартиру(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Квартира);
    void ОткрытьСроки(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Сроки);
    void ОткрытьГараж(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Гараж);
    void ОткрытьПитомцев(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Питомцы);
    void ОткрытьСемью(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Семья);
    void ОткрытьСправочники(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Справочники);
    void ОткрытьОтчёты(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Отчёты);
    void ОткрытьБюджет(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Бюджет);
    void ОткрытьСценарии(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Сценарии);
    void ОткрытьКалендарь(object о, RoutedEventArgs а) => Модель?.Открыть(Раздел.Календарь);
}
