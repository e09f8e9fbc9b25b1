/*
 * An observable view-model item for one depth tile that holds init-only data (id, kind, title,
 * sum, optional links, brushes, dash pattern) plus one mutable selection flag. The other flags are
 * computed from Вид, Свой, ПутьИмён and the brushes on every read.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

public sealed partial class ПлашкаГлубины : ObservableObject
{
    /// <summary>
    /// The toolkit generates a public Выбрана property that raises change notification; it is the
    /// only state that can change after creation.
    /// </summary>
    [ObservableProperty] private bool _выбрана;

    public required Guid Ид { get; init; }
    public required ВидПлашкиГлубины Вид { get; init; }
    public required string Название { get; init; }
    public long Сумма { get; init; }
    public Guid? Свой { get; init; }
    public Guid? Смысл { get; init; }
    public string? ОтКого { get; init; }
    public bool Куча { get; init; }
    public long СПоправкой { get; init; }

    /// <summary>
    /// Only a Ветка tile with no Свой is checked, by passing the path to
    /// ПодсказкиСмыслов.СмыслЗаписям.
    /// </summary>
    public bool ТолькоЗаписи => Вид == ВидПлашкиГлубины.Ветка && Свой == null
        ? ПодсказкиСмыслов.СмыслЗаписям(ПутьИмён)
        : false;

    /// <summary>
    /// Case-insensitive prefix match on the first ВеткиКуч entry plus "/", so a path equal to that
    /// name alone gives false.
    /// </summary>
    public bool Товар => Вид == ВидПлашкиГлубины.Ветка && ПутьИмён.StartsWith(
                             СлужбаСмыслов.ВеткиКуч[0] + "/", StringComparison.CurrentCultureIgnoreCase);

    public bool Жирно => Вид == ВидПлашкиГлубины.Ветка;

    /// <summary>
    /// null! gives no real default, so the creator must supply this brush.
    /// </summary>
    public Avalonia.Media.IBrush Заливка { get; init; } = null!;

    public Avalonia.Media.IBrush Обвод { get; init; } = null!;

    public Avalonia.Collections.AvaloniaList<double> Пунктир { get; init; } = null!;
    public Avalonia.Media.IBrush? ТочкаКисть { get; init; }
    public Avalonia.Media.IBrush? КолечкоКисть { get; init; }
    public bool ЕстьКолечко => КолечкоКисть is not null;
    /// <summary>Ни точки, ни колечка.</summary>
    public bool ПустаяТочка => ТочкаКисть is null && КолечкоКисть is null;

    public bool ЕстьМетка => Метка.Length > 0;

    /// <summary>Полнота оттенка: непустая плашка — как есть, пустая — бледнее.</summary>
    public double Прозрачность => Сумма == 0 ? 0.5 : 1;

    public string ПутьИмён { get; init; } = string.Empty;
    public string СуммаТекст { get; init; } = string.Empty;
    public ПодсказкаСмысла Подсказка { get; init; } = ПодсказкаСмысла.Нет;
    public string Метка { get; init; } = string.Empty;

    public string Пояснение { get; init; } = string.Empty;
}
