namespace CybeRio.Data.Открытие;

/// <summary>Как открывать базу (<see cref="ОткрывательБазы.Открыть"/>).</summary>
public sealed class ПараметрыОткрытия
{
    /// <summary>Нет файла — завести новую базу.</summary>
    public bool СоздатьЕслиНет { get; init; }
    /// <summary>Только читать: без замка, миграций и отметок в файле.</summary>
    public bool ТолькоЧтение { get; init; }
    /// <summary>Пароль зашифрованной базы.</summary>
    public string? Пароль { get; init; }
    public TimeProvider Время { get; init; } = TimeProvider.System;
    /// <summary>Куда рассказывать о ходе открытия.</summary>
    public Action<string>? Журнал { get; init; }
    /// <summary>Имя базы для меты и паспорта копии.</summary>
    public string? ИмяБазы { get; init; }
    /// <summary>База заводится как демонстрационная.</summary>
    public bool ЭтоДемо { get; init; }
}

/// <summary>Итог открытия: сессия либо причина отказа.</summary>
/// <param name="Держатель">Кто держит базу, если она занята.</param>
/// <param name="Повреждения">Замечания проверки целостности.</param>
public sealed record РезультатОткрытия(ИсходОткрытия Исход, СессияБазы? Сессия, СведенияОЗамке? Держатель,
    string? Сообщение, IReadOnlyList<string>? Повреждения = null);

/// <summary>Чем кончилось открытие базы.</summary>
public enum ИсходОткрытия
{
    Открыта,
    Ошибка,
    ЗанятаДругимУстройством,
    Зашифрована,
    НеверныйПароль,
    ЧужойФайл,
    БазаНовееПрограммы,
    Повреждена,
    Соседствует,
    /// <summary>То же, что <see cref="ЗанятаДругимУстройством"/>.</summary>
    Занята = ЗанятаДругимУстройством,
    /// <summary>То же, что <see cref="ЗанятаДругимУстройством"/>.</summary>
    БазаЗанята = ЗанятаДругимУстройством,
    /// <summary>То же, что <see cref="Зашифрована"/>: пароль не дан.</summary>
    НуженПароль = Зашифрована,
    /// <summary>То же, что <see cref="БазаНовееПрограммы"/>.</summary>
    Устарела = БазаНовееПрограммы,
}

/// <summary>Где лежит файл базы.</summary>
public enum ТипРазмещения { Локальный, Съёмный, Сетевой, Облачный }
