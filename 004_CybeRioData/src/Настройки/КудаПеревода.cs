using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Поле «Куда» новой карточки перевода: пустое или сразу на втором счёте.</summary>
public static class КудаПеревода
{
    public const string Ключ = "интерфейс.карточка.перевод.куда-пусто";

    /// <summary>«Куда» открывается пустым.</summary>
    public static bool Пусто(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "1";
}
