using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// Одна строка таблицы вида «Погода счетов»: счёт, его окружение (знак, ожидание на пути) и всё,
/// что его погода говорит этому счёту прямо сейчас. `Выбрана` переключают разом обе таблицы:
/// фильтр по выбранным в одной видит и счёт другой. Живая (`INotify`), мигают тоже меняющиеся
/// данные, повторная сборка видов каждую неделю лишняя. З-269.
public sealed class СтрокаПогоды : ObservableObject
{
    /// <summary>
    /// Written only through SetProperty in Выбрана, so the change notice fires and every table
    /// bound to this same row sees the new state.
    /// </summary>
    private bool _выбрана;

    /// <summary>
    /// Set once at creation; only Выбрана can change afterwards.
    /// </summary>
    public required Guid Ид { get; init; }
    public required string Название { get; init; }

    /// Три слова на знаке: «ВЕЗЁМ», «ЧУТЬ», «НАДО»: с пометкой строки `Смысл` не верит (был
    /// △ ВЕЗЁМ). Полная расшифровка в подсказке, слово наглядное и без неё. З-306.
    public string Знак { get; init; } = string.Empty;
    public string Подпись { get; init; } = string.Empty;       // что человек впишет в сумму
    public string Факт { get; init; } = string.Empty;          // остаток и траты, словом
    /// <summary>
    /// Both sign brushes are required, so a row cannot be built without its sign colours.
    /// </summary>
    public required IBrush ЗнакФон { get; init; }
    public required IBrush ЗнакТекст { get; init; }

    /// То, что числится за счётом и ещё не дошло: для «Ждём N» и слова ожиданий. З-306.
    public long Ожидание { get; init; }

    // Резюме последних трат (последние слева, по одной записи на обрабатываемый день),
    // значок её выбора (затеи, только опция ходить по часам) и общий шкал этих значков.
    public IReadOnlyList<long> Последние { get; init; } = Array.Empty<long>();
    public Color ЦветИскры { get; init; }
    /// <summary>
    /// Defaults to 1.0, so a row that never sets it draws at full brightness.
    /// </summary>
    public double Яркость { get; init; } = 1.0;            // 0..1, шкала у всех искр одна

    // Прогноз по строкам, отсюда же и заметка об остатке (`ПрогнозДляВита`, одна на обе воронки).
    public required ПогодаСтатьи Погода { get; init; }

    /// Выбранность одного флажка видит и другая таблица: одна коллекция на обе. Разрыв этой
    /// общности ломал бы взаимную замену выбора, а с ним и «свести к одному случаю».
    public bool Выбрана { get => _выбрана; set => SetProperty(ref _выбрана, value); }
}
