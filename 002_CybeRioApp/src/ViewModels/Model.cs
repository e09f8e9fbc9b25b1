using System;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка графика кредита: № : дата : платёж : проценты : тело : остаток,
/// состояние платежа и связанная операция.
/// </summary>
public sealed class СтрокаГрафикаКредита
{
    /// <summary>Номер строки.</summary>
    public required string Номер { get; init; }

    /// <summary>День платежа.</summary>
    public required string Дата { get; init; }

    /// <summary>Сумма платежа.</summary>
    public required string Платёж { get; init; }

    /// <summary>Проценты.</summary>
    public required string Проценты { get; init; }

    /// <summary>Тело долга.</summary>
    public required string Тело { get; init; }

    /// <summary>Остаток кредита.</summary>
    public required string Остаток { get; init; }

    /// <summary>Состояние платежа.</summary>
    public required СостояниеПлатежа Состояние { get; init; }

    /// <summary>Подпись состояния.</summary>
    public required string ПодписьСостояния { get; init; }

    /// <summary>Что платили.</summary>
    public string Что { get; init; } = string.Empty;

    /// <summary>Примечание платежа.</summary>
    public string? Примечание { get; init; }

    /// <summary>Операция платежа.</summary>
    public Guid ОперацияИд { get; init; }

    /// <summary>День платежа.</summary>
    public DateOnly День { get; init; }

    /// <summary>Сумма платежа.</summary>
    public long СуммаПлатежа { get; init; }

    /// <summary>Служебный день: состояние <see cref="СостояниеПлатежа.Служебная"/>.</summary>
    public bool Служебная => Состояние == СостояниеПлатежа.Служебная;

    /// <summary>Всё, кроме служебного дня.</summary>
    public bool ЭтоПлатёж => !Служебная;

    /// <summary>День оплачен: состояние <see cref="СостояниеПлатежа.Оплачен"/>.</summary>
    public bool Оплачен => Состояние == СостояниеПлатежа.Оплачен;

    /// <summary>Состояние <see cref="СостояниеПлатежа.План"/>.</summary>
    public bool План => Состояние == СостояниеПлатежа.План;

    /// <summary>День просрочен: состояние <see cref="СостояниеПлатежа.Просрочен"/>.</summary>
    public bool Просрочен => Состояние == СостояниеПлатежа.Просрочен;

    /// <summary>Состояние <see cref="СостояниеПлатежа.Следующий"/>.</summary>
    public bool Следующий => Состояние == СостояниеПлатежа.Следующий;

    /// <summary>Есть операция для открытия.</summary>
    public bool МожноОткрыть => ОперацияИд != Guid.Empty;
}
