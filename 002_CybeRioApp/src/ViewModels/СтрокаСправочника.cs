using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace CybeRio.App.ViewModels;

/// <summary>Строка списка справочника. Равенство — ссылочное: копия через <c>with</c>
/// не равна исходной строке.</summary>
// positional record: деконструкция (Ид, Название, ...)
public sealed record СтрокаСправочника(Guid Ид, string Название, string Пояснение,
    string Справа = "", bool Архивная = false, bool Особая = false, IBrush? Метка = null,
    Значок? ЗначокСтроки = null, bool ЕстьАватар = false, int Уровень = 0) : IУзелДерева, INotifyPropertyChanged
{
    /// <summary>Отступ по уровню вложенности: 22 единицы на уровень.</summary>
    public Thickness Отступ => new(Уровень * 22, 0, 0, 0);

    // дерево: родитель null у верхнего корня и у строки в режиме списка
    public Guid? РодительИд { get; init; }

    public bool ПринимаетВнутрь { get; init; }

    public bool ЕстьВложенные { get; init; }

    // режим дерева: по умолчанию узел развёрнут
    public bool Развёрнута { get; init; } = true;

    public bool ВДереве { get; init; }

    // намерение броска перетаскиванием: подсвечивает целевую строку;
    // в GetHashCode не входит
    private ЦельБроска _цель;
    public ЦельБроска Цель
    {
        get => _цель;
        set
        {
            if (_цель == value)
                return;
            _цель = value;
            // The three Бросок flags derive from _цель, so each gets its own notice, or their
            // bindings would stay stale.
            foreach (var поле in new[] { nameof(Цель), nameof(БросокПеред), nameof(БросокВнутрь), nameof(БросокПосле) })
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(поле));
        }
    }

    public bool БросокПеред => _цель == ЦельБроска.Перед;
    public bool БросокВнутрь => _цель == ЦельБроска.Внутрь;
    public bool БросокПосле => _цель == ЦельБроска.После;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Record equality would compare every field; comparing references instead keeps selection on
    /// this exact row. The hash uses only Ид, which equal rows always share.
    /// </summary>
    public bool Equals(СтрокаСправочника? другая) => ReferenceEquals(this, другая);
    public override int GetHashCode() => Ид.GetHashCode();

    /// <summary>
    /// Avatar outranks icon and icon outranks colour tag, so at most one of these two flags is
    /// true.
    /// </summary>
    public bool ЕстьМетка => Метка is not null && ЗначокСтроки is null && !ЕстьАватар;
    public bool ЕстьЗначок => ЗначокСтроки is not null && !ЕстьАватар;

    // категория без цвета — кисть по умолчанию, а не пустой чип
    public IBrush КистьЗначка => Метка ?? Кисти.Разобрать(null);
    /// <summary>
    /// Only a solid brush yields a colour; a null or non-solid Метка passes null.
    /// </summary>
    public IBrush ФонЗначка => Кисти.Приглушить((Метка as SolidColorBrush)?.Color.ToString());

    // фотография персоны
    public Bitmap? Аватар { get; init; }
}
