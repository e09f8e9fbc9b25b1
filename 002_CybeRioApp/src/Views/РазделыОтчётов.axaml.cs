using Avalonia.Controls;
using Avalonia.Input;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Вкладка «Вещи и вложения» раздела отчётов.</summary>
public partial class РазделВещей : UserControl
{
    public РазделВещей() => InitializeComponent();
}

/// <summary>Вкладка «Сколько есть» раздела отчётов.</summary>
public partial class РазделОстатков : UserControl
{
    public РазделОстатков() => InitializeComponent();
}

/// <summary>Вкладка «Личная инфляция» раздела отчётов.</summary>
public partial class РазделИнфляции : UserControl
{
    public РазделИнфляции() => InitializeComponent();
}

/// <summary>Вкладка «Запас прочности» раздела отчётов.</summary>
public partial class РазделПрочности : UserControl
{
    public РазделПрочности() => InitializeComponent();
}

/// <summary>Вкладка «Подписки» раздела отчётов: двойной щелчок по строке открывает её правило.</summary>
public partial class РазделПодписок : UserControl
{
    public РазделПодписок() => InitializeComponent();

    private void ОткрытьПравило(object? отправитель, TappedEventArgs аргументы)
    {
        if (DataContext is ПодпискиМодель модель && модель.Выбранная is { } строка) модель.Открыть(строка);
    }
}
