using System.Collections.Generic;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Одна строка панели вложений операции: имя, размер, ничего лишнего. Байты из
/// базы достаются только при открытии, поэтому панель остаётся лёгкой даже на
/// операции с фотографией в десять мегабайт.
/// </summary>
/// <param name="Ид">Идентификатор вложения в базе — по нему и открывают.</param>
/// <param name="ИмяФайла">Имя с расширением — по расширению выбирается программа для открытия.</param>
/// <param name="Размер">Уже человекочитаемый, <see cref="СлужбаВложений.Размером"/>.</param>
public sealed record ВложениеВПанели(Guid Ид, string ИмяФайла, string Размер);

/// <summary>
/// Список вложений одной операции или перевода: показывается в панели, открывается
/// выбранное. Снимок хранится как <see cref="IReadOnlyList{T}"/>, а не как
/// наблюдаемая коллекция.
/// </summary>
public sealed class ВложенияВПанели : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    private readonly СессияБазы _сессия;
    private string? _беда;

    /// <param name="сессия">Та же сессия открытой базы, что у приложения в целом.</param>
    /// <param name="кЧему">К чему относится список — операции или её переводу.</param>
    /// <param name="владелец">Чей список — Ид операции или перевода.</param>
    public ВложенияВПанели(СессияБазы сессия, КЧемуВложение кЧему, Guid владелец)
    {
        _сессия = сессия;
        // The query is materialized with ToList before the context is disposed at the end of the
        // constructor, so Строки holds only plain rows and no live query.
        using var контекст = сессия.СоздатьКонтекст();
        Строки = new СлужбаВложений(контекст).Список(кЧему, владелец)
            .Select(в => new ВложениеВПанели(в.Ид, в.ИмяФайла, СлужбаВложений.Размером(в.Размер)))
            .ToList();
    }

    /// <summary>Без вложений строк нет.</summary>
    public IReadOnlyList<ВложениеВПанели> Строки { get; }

    /// <summary>Есть ли хоть одно вложение.</summary>
    public bool Есть => Строки.Count > 0;

    /// <summary>
    /// Беда с последним нажатием «Открыть» — файла в базе нет или его не удалось
    /// открыть. <c>null</c> — всё хорошо. Показывается в панели вместе со строкой.
    /// </summary>
    public string? Беда
    {
        get => _беда;
        private set
        {
            SetProperty(ref _беда, value);
            // ЕстьБеда is computed from _беда, so its change must be raised by hand here, even
            // when the value did not change.
            OnPropertyChanged(nameof(ЕстьБеда));
        }
    }

    /// <summary>Для <see cref="Беда"/> в разметке.</summary>
    public bool ЕстьБеда => _беда is not null;

    /// <summary>
    /// Достаёт байты вложения из базы и отдаёт системе.
    /// </summary>
    public void Открыть(ВложениеВПанели строка)
    {
        // Each click uses its own short-lived context, so the panel keeps no context open between
        // clicks.
        using var контекст = _сессия.СоздатьКонтекст();
        var данные = new СлужбаВложений(контекст).Прочитать(строка.Ид);
        // Every click replaces the previous message, so an old failure disappears once a later
        // open succeeds.
        Беда = данные is null ? "Файла в базе нет." : СписокВложений.ОткрытьФайл(строка.ИмяФайла, данные);
    }
}
