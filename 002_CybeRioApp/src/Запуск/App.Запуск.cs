using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Styling;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;

namespace CybeRio.App;

/// <summary>Запуск: база из командной строки, выбор базы, главное окно; оформление окон.</summary>
public partial class App
{
    private static Style? _текстОкон;

    /// <summary>Чёткое оформление: шрифт окон без «Variable».</summary>
    public static bool Чётко { get; private set; }

    /// <summary>Открыть базу без выбора: из командной строки или ту, что открывается при запуске.</summary>
    private static void ОткрытьСразу(IClassicDesktopStyleApplicationLifetime рабочийСтол, string путь, bool изКоманднойСтроки)
        => _ = ОткрытьИЛИЗапуститьВыбор(рабочийСтол, путь, изКоманднойСтроки);

    /// <summary>Окно выбора базы со списком недавних.</summary>
    public static ОкноВыбораБазы СоздатьОкноВыбора() => new(new МенеджерБаз());

    /// <summary>
    /// Главное окно над открытой базой; заставка закрывается, когда окно показано.
    /// Не собралось — база закрывается, показывается беда.
    /// </summary>
    private static void Открыть(IClassicDesktopStyleApplicationLifetime рабочийСтол, СессияБазы сессия, ОкноЗаставки заставка)
    {
        MainWindow окно;
        try
        {
            окно = new MainWindow { DataContext = new ГлавнаяМодель(сессия) };
        }
        catch (Exception беда)
        {
            Сбой.Записать(беда, "открытие главного окна");
            заставка.Закрыть();
            var путь = сессия.Путь;
            сессия.Dispose();
            ПоказатьБеду(рабочийСтол, путь, беда.Message, "Попробуйте открыть базу заново из списка баз.");
            return;
        }
        окно.Closed += (_, _) =>
        {
            // Смена базы закрывает окно сама и открывает выбор; иначе окно уносит программу.
            сессия.Dispose();
            if (рабочийСтол.MainWindow == окно && рабочийСтол.ShutdownMode == ShutdownMode.OnExplicitShutdown)
                ПоказатьВыбор(рабочийСтол);
        };
        рабочийСтол.MainWindow = окно;
        рабочийСтол.ShutdownMode = ShutdownMode.OnMainWindowClose;
        окно.Show();
        // Что включено, работает с открытия базы: приём со спутника (запомнен в базе) и боты мессенджеров этого компьютера.
        var модель = (ГлавнаяМодель)окно.DataContext!;
        using (var база = модель.СоздатьКонтекст())
            if (CybeRio.Data.Спутник.СлужбаСпутника.ПриёмВключён(база)) модель.ПриёмСпутникаВключён = true;
        модель.ЗапуститьБота();
        заставка.Закрыть();
        ПредложитьВозвратУнесённых(окно, сессия);
        ПредложитьВид(окно, сессия);
        СнятьКопиюПриОткрытии(окно, сессия);
        окно.ПроверитьОбновлениеПриЗапуске();
    }

    /// <summary>Закрыть базу главного окна и снова выбрать базу.</summary>
    public static void СменитьБазу()
    {
        if (Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime рабочийСтол
            || рабочийСтол.MainWindow is not MainWindow окно)
            return;
        рабочийСтол.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        окно.Close();
    }

    /// <summary>Копия базы при открытии — раз в день, под занятостью окна.</summary>
    public static void СнятьКопиюПриОткрытии(Control где, СессияБазы сессия)
    {
        if (сессия.ТолькоЧтение || сессия.Закрыта) return;
        _ = Занятость.ПокаИдёт(где, "Снимаю копию базы…", _ => сессия.СнятьКопиюРазВДень(), null, сессия, сказать: false);
    }

    /// <summary>Светлое, тёмное или как в системе.</summary>
    public static void ПрименитьОформление(ВидОформления вид)
    {
        if (Current is null) return;
        Current.RequestedThemeVariant = вид switch
        {
            ВидОформления.Светлое => ThemeVariant.Light,
            ВидОформления.Тёмное => ThemeVariant.Dark,
            _ => ThemeVariant.Default,
        };
    }

    /// <summary>Кисти App.axaml, какими они были до первой своей гаммы.</summary>
    private static readonly System.Collections.Generic.Dictionary<(ThemeVariant, object), object?> _фирменные = [];
    private static Color? _фирменныйАкцент;

    /// <summary>
    /// Гамма программы. Своя и Яркая выводятся из семян (<see cref="ВыводГаммы"/>) в светлую и тёмную
    /// половины кистей; остальные — кисти App.axaml.
    /// </summary>
    public static void ПрименитьСхему(ЦветоваяСхема схема)
    {
        if (Current is null) return;
        var палитра = схема switch
        {
            ЦветоваяСхема.Своя => ВыводГаммы.ИзСемян(Оформление.ПрочитатьСемена(null)),
            ЦветоваяСхема.Яркая => ВыводГаммы.ИзСемян(СеменаГаммы.Яркие),
            _ => null,
        };
        foreach (var (вариант, половина) in new[] { (ThemeVariant.Light, палитра?.Светлая), (ThemeVariant.Dark, палитра?.Тёмная) })
        {
            if (!Current.Resources.ThemeDictionaries.TryGetValue(вариант, out var тема) || тема is not IResourceDictionary кисти) continue;
            foreach (var ключ in кисти.Keys.ToList())
            {
                if (!_фирменные.ContainsKey((вариант, ключ))) _фирменные[(вариант, ключ)] = кисти[ключ];
                кисти[ключ] = половина is not null && ключ is string имя && половина.TryGetValue(имя, out var цвет)
                    ? new SolidColorBrush(цвет) : _фирменные[(вариант, ключ)];
            }
        }
        // Отметку выбранной строки списков рисует тема FluentAvalonia своим акцентом — он тоже из гаммы.
        if (Current.Styles.OfType<FluentAvalonia.Styling.FluentAvaloniaTheme>().FirstOrDefault() is { } оформление)
        {
            _фирменныйАкцент ??= оформление.CustomAccentColor;
            оформление.CustomAccentColor = палитра?.Акцент ?? _фирменныйАкцент;
        }
    }

    /// <summary>Чёткость без записи в настройки: шрифт окон и гамма заново.</summary>
    public static void ПрименитьЧёткостьБезЗаписи(bool чётко, ЦветоваяСхема схема)
    {
        Чётко = чётко;
        if (_текстОкон is { } стиль)
            стиль.Setters[0] = new Setter(TemplatedControl.FontFamilyProperty, new FontFamily(чётко ? ШрифтЧёткий : ШрифтОкон));
        ПрименитьСхему(схема);
    }

    /// <summary>Полосы прокрутки видны всегда или прячутся, пока указатель не рядом.</summary>
    public static void ПрименитьПолосыПрокрутки(bool всегда)
    {
        if (Current is null) return;
        if (всегда && _полосыВсегда is null)
        {
            _полосыВсегда = new Styles
            {
                new Style(x => x.OfType<ScrollViewer>())
                {
                    Setters = { new Setter(ScrollViewer.AllowAutoHideProperty, false) },
                },
            };
            Current.Styles.Add(_полосыВсегда);
        }
        else if (!всегда && _полосыВсегда is not null)
        {
            Current.Styles.Remove(_полосыВсегда);
            _полосыВсегда = null;
        }
    }

    /// <summary>Шрифт всех окон — один раз за запуск; чёткость меняет его потом.</summary>
    private static void ПодключитьТекстОкон()
    {
        if (_текстОконПодключён || Current is null) return;
        _текстОкон = new Style(x => x.OfType<Window>())
        {
            Setters = { new Setter(TemplatedControl.FontFamilyProperty, new FontFamily(Чётко ? ШрифтЧёткий : ШрифтОкон)) },
        };
        Current.Styles.Add(_текстОкон);
        _текстОконПодключён = true;
    }
}
