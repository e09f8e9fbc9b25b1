/*
 * View models for running a scenario: each question becomes an editable answer row, and editing an
 * answer or changing the date triggers a recalculation. Recalculation evaluates the answers in
 * order through Формула.Посчитать, storing each result in a shared dictionary so a later formula
 * can use earlier keys. It then asks СлужбаСценариев for a preview to fill Предпросмотр. Провести
 * repeats the evaluation, posts through the service and keeps the result in Итог. Each service
 * call opens its own short-lived context from the session.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data.Открытие;
using CybeRio.Data.Сценарии;

namespace CybeRio.App.ViewModels;

/// <summary>Один вопрос сценария: подпись и ответ, который можно изменить.</summary>
public sealed class ОтветПоказ : ObservableObject
{
    private string _значение;
    private readonly Action? изменилось;

    public ОтветПоказ(string ключ, string подпись, string? значение, Action? изменилось)
    {
        this.изменилось = изменилось;
        // A null default becomes empty, so Значение is never null.
        _значение = значение ?? string.Empty;
        Ключ = ключ;
        Подпись = подпись;
    }

    public string Ключ { get; }
    public string Подпись { get; }

    public string Значение
    {
        get => _значение;
        set
        {
            if (SetProperty(ref _значение, value))
            {
                // SetProperty returns false for an equal value, so the owner's callback fires only
                // on a real change.
                изменилось?.Invoke();
            }
        }
    }
}

/// <summary>Провести сценарий: ответить на вопросы, посмотреть раскладку, провести.</summary>
public sealed class ПроведениеСценария : ObservableObject
{
    private readonly СессияБазы _сессия;
    private readonly CybeRio.Core.Сущности.Сценарий _сценарий;

    public ObservableCollection<ОтветПоказ> Ответы { get; } = new();

    public ПроведениеСценария(СессияБазы сессия, CybeRio.Core.Сущности.Сценарий сценарий)
    {
        _сессия = сессия;
        _сценарий = сценарий;

        using var контекст = сессия.СоздатьКонтекст();
        var умолчания = new СлужбаСценариев(контекст).Умолчания(сценарий);
        // The order by Порядок matters because Собрать evaluates answers in collection order.
        foreach (var вопрос in сценарий.Вопросы.OrderBy(x => x.Порядок))
        {
            Ответы.Add(new ОтветПоказ(вопрос.Ключ, вопрос.Подпись,
                умолчания.GetValueOrDefault(вопрос.Ключ).ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("ru-RU")),
                Пересчитать));
        }
        Пересчитать();
    }

    public string Название => _сценарий.Название;
    public bool ЕстьВопросы => Ответы.Count > 0;

    private DateTimeOffset _дата = DateTimeOffset.Now;
    public DateTimeOffset Дата
    {
        get => _дата;
        set
        {
            if (SetProperty(ref _дата, value))
            {
                // Only a date change recalculates; Запланировано does not.
                Пересчитать();
            }
        }
    }

    private bool _запланировано;
    public bool Запланировано
    {
        get => _запланировано;
        set => SetProperty(ref _запланировано, value);
    }

    private string _беда = string.Empty;
    public string Беда
    {
        get => _беда;
        // ЕстьБеда is computed from _беда, so its change is raised by hand.
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }
    public bool ЕстьБеда => _беда.Length > 0;

    private bool _ладно;
    public bool Ладно { get => _ладно; private set => SetProperty(ref _ладно, value); }

    /// <summary>Ответы, посчитанные по формулам в словарь «ключ → число»; null, если что-то не считается.</summary>
    private Dictionary<string, decimal>? Собрать(out string? беда)
    {
        беда = null;
        // Keys are compared case-insensitively.
        var словарь = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        string? ошибка;
        foreach (var ответ in Ответы)
        {
            var число = Формула.Посчитать(ответ.Значение, словарь, out ошибка);
            if (число is null)
            {
                // Evaluation stops at the first failing answer, with the error prefixed by that
                // question's caption.
                беда = $"«{ответ.Подпись}»: {ошибка}";
                return null;
            }
            // The indexer overwrites, so a repeated key keeps the later question's value.
            словарь[ответ.Ключ] = число.Value;
        }
        return словарь;
    }

    public ObservableCollection<ПредпросмотрПоказ> Предпросмотр { get; } = new();

    public void Пересчитать()
    {
        // Cleared first, so the preview stays empty when evaluation fails.
        Предпросмотр.Clear();
        var словарь = Собрать(out var беда);
        if (словарь is null) { Беда = беда!; Ладно = false; return; }

        using var контекст = _сессия.СоздатьКонтекст();
        var раскладка = new СлужбаСценариев(контекст).Предпросмотр(_сценарий, словарь);
        foreach (var строка in раскладка)
        {
            Предпросмотр.Add(СценарииМодель.Показ(строка));
        }
        // True only when rows exist and every row is valid.
        Ладно = раскладка.Count > 0 && раскладка.All(п => п.Ладно);
        Беда = раскладка.Count == 0 ? "В сценарии нет строк." : string.Empty;
    }

    public bool Провести()
    {
        var словарь = Собрать(out var беда);
        // Unlike Пересчитать, a failure here leaves Ладно unchanged.
        if (словарь is null) { Беда = беда!; return false; }

        using var контекст = _сессия.СоздатьКонтекст();
        var служба = new СлужбаСценариев(контекст);
        // DateTimeOffset.DateTime ignores the offset, so the date is the one on the stored clock.
        Итог = служба.Провести(_сценарий.Ид, словарь, DateOnly.FromDateTime(_дата.DateTime), Запланировано);
        if (!Итог.Удалось)
        {
            Беда = string.Join(" ", Итог.Беды);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stays null until Провести reaches the service call.
    /// </summary>
    public ИтогПроведения Итог { get; private set; } = null!;
}
