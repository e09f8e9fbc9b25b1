/*
 * A checkable row in an account-selection panel, indented by level. Changing Вкл through its
 * setter tells the owning ОстаткиМодель via ВыборИзменился, while Тихо updates the state without
 * telling it.
 */
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;

namespace CybeRio.App.ViewModels;

/// <summary>Строка панели выбора счёта — галка, имя, отступ по уровню и вид счёта.</summary>
public sealed class СтрокаВыбораСчёта : ObservableObject
{
    private ОстаткиМодель хозяин;
    private bool _вкл;

    public СтрокаВыбораСчёта(ОстаткиМодель хозяин, Guid ид, string название, int уровень, ВидСчёта вид)
    {
        this.хозяин = хозяин;
        Ид = ид;
        Название = название;
        // Indent is 14 per level, so level 2 gives a left margin of 28.
        Отступ = new Thickness(уровень * 14, 0, 0, 0);
        Вид = вид;
    }

    public Guid Ид { get; }
    public string Название { get; }
    public Thickness Отступ { get; }
    public ВидСчёта Вид { get; }

    /// <summary>Кисть фона строки.</summary>
    public required IBrush ЗаливкаСтроки { get; init; }

    public bool Вкл
    {
        get => _вкл;
        set
        {
            // The owner is notified only when the value actually changes.
            if (SetProperty(ref _вкл, value)) хозяин.ВыборИзменился();
        }
    }

    /// <summary>
    /// Raises the change event for bindings even if the value is unchanged, but never calls
    /// ВыборИзменился.
    /// </summary>
    public void Тихо(bool вкл)
    {
        _вкл = вкл;
        OnPropertyChanged(nameof(Вкл));
    }
}
