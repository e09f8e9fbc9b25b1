/*
 * View-model types for choosing and editing scenarios. Plain records carry list items, row-kind
 * choices and preview lines. Observable classes hold the editable questions and distribution rows,
 * and raise change notifications for the computed properties that depend on their fields. A row's
 * fill brush comes from a delegate supplied when the row is created, and the row re-reads it
 * whenever that notification is raised.
 */
namespace CybeRio.App.ViewModels;

using System;

using Avalonia.Media;
using Avalonia.Threading;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using CybeRio.Core;
using CybeRio.Data;

using Microsoft.EntityFrameworkCore;


/// <summary>Сценарий в списке выбора: название, пояснение, признак избранного и заливка строки.</summary>
public sealed record СценарийПоказ(Guid Ид, string Название, string Пояснение, bool Избранное = false, IBrush? ЗаливкаСтроки = null);

/// <summary>Пункт выбора вида строки распределения: настоящий вид либо перевод.</summary>
public sealed record ПунктВидаСтроки(ВидОперации Вид, string Название);

/// <summary>Редактируемый вопрос пользовательского сценария.</summary>
public sealed class ВопросРед : ObservableObject
{
    private string _ключ;
    private string _подпись;
    private string _умолчание;

    public ВопросРед(string ключ, string подпись, string умолчание)
    {
        _ключ = ключ;
        _подпись = подпись;
        // A null default is stored as an empty string, so bindings never read null here, while the
        // key and label are kept as given.
        _умолчание = умолчание ?? string.Empty;
    }

    public string Ключ
    {
        get => _ключ;
        set => SetProperty(ref _ключ, value);
    }

    public string Подпись
    {
        get => _подпись;
        set => SetProperty(ref _подпись, value);
    }

    public string Умолчание
    {
        get => _умолчание;
        set => SetProperty(ref _умолчание, value);
    }
}

/// <summary>Редактируемая строка распределения: один расход/доход/перевод отчёта.</summary>
public sealed class СтрокаРед : ObservableObject
{
    private ПунктВидаСтроки _вид;
    private ПунктСправочника? _счёт;
    private ПунктСправочника? _куда;
    private ПунктСправочника? _статья;
    private ПунктСправочника? _проект;
    private string _формула = string.Empty;
    private string _примечание = string.Empty;

    public СтрокаРед(ПунктВидаСтроки вид)
    {
        _вид = вид;
    }

    /// <summary>
    /// Init-only, so the colouring rule is fixed when the row is created. When it is absent,
    /// ЗаливкаСтроки is null.
    /// </summary>
    public Func<СтрокаРед, IBrush?>? Раскраска { get; init; }

    /// <summary>
    /// Computed on every read, so the brush reflects the row's current state at the moment the view
    /// asks.
    /// </summary>
    public IBrush? ЗаливкаСтроки => Раскраска?.Invoke(this);

    /// <summary>
    /// Raises the change notification without touching any field. Use it when the colouring depends
    /// on something outside the row that has changed.
    /// </summary>
    public void ОбновитьЗаливку() => OnPropertyChanged(nameof(ЗаливкаСтроки));

    public ПунктВидаСтроки Вид
    {
        get => _вид;
        set
        {
            // SetProperty returns true only for a different value, so ЭтоПеревод and НеПеревод are
            // re-announced only on a real change of kind.
            if (SetProperty(ref _вид, value))
            {
                OnPropertyChanged(nameof(ЭтоПеревод));
                OnPropertyChanged(nameof(НеПеревод));
            }
        }
    }

    public bool ЭтоПеревод => _вид.Вид == ВидОперации.Перевод;

    public bool НеПеревод => !ЭтоПеревод;

    /// <summary>Счёт — поле «По»: расход списывает с него, доход поступает на него.</summary>
    public ПунктСправочника? Счёт
    {
        get => _счёт;
        // Счёт and Статья feed the colouring, so changing them re-announces ЗаливкаСтроки. Changes
        // to Куда, Проект, Формула and Примечание do not.
        set { if (SetProperty(ref _счёт, value)) OnPropertyChanged(nameof(ЗаливкаСтроки)); }
    }

    public ПунктСправочника? Куда
    {
        get => _куда;
        set => SetProperty(ref _куда, value);
    }

    /// <summary>Статья — поле «Что».</summary>
    public ПунктСправочника? Статья
    {
        get => _статья;
        set { if (SetProperty(ref _статья, value)) OnPropertyChanged(nameof(ЗаливкаСтроки)); }
    }

    public ПунктСправочника? Проект
    {
        get => _проект;
        set => SetProperty(ref _проект, value);
    }

    public string Формула
    {
        get => _формула;
        set => SetProperty(ref _формула, value);
    }

    public string Примечание
    {
        get => _примечание;
        set => SetProperty(ref _примечание, value);
    }
}

/// <summary>Одна строка отчёта-предпросмотра. Беда сообщает, почему правило не разложилось.</summary>
public sealed record ПредпросмотрПоказ(string Вид, string Что, string Сумма, string Примечание, string? Беда)
{
    /// <summary>
    /// Only a null Беда counts as success. An empty string still makes Ладно false.
    /// </summary>
    public bool Ладно => Беда == null;
}
