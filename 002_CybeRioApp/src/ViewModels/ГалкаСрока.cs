using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Галка шаблона срока: подпись из названия и повтора шаблона и отметка выбора.
/// </summary>
public sealed partial class ГалкаСрока(ШаблонСрока шаблон) : ObservableObject
{
    public ШаблонСрока Шаблон { get; } = шаблон;
    /// <summary>
    /// Example: a template named "Страховка" with a Повтор of "ежегодно" is shown as "Страховка —
    /// ежегодно".
    /// </summary>
    public string Подпись => $"{Шаблон.Название} — {Шаблон.Повтор}";
    /// <summary>
    /// The mark starts from the template's own flag; later ticks change only this object, not
    /// Шаблон.Отмечен.
    /// </summary>
    [ObservableProperty] private bool _отмечен = шаблон.Отмечен;
}
