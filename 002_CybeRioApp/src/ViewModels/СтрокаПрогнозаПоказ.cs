/*
 * Carries one display row built by the caller: an optional Ид, preformatted strings for each
 * column, and the ОжидаетсяБольше and Жирная flags. All of them are set through the constructor
 * and read back by Deconstruct.
 */
using System;

namespace CybeRio.App.ViewModels;

public sealed record СтрокаПрогнозаПоказ
{
    /// <summary>
    /// Жирная defaults to false, so callers pass it only for rows that need it; all ten values are
    /// stored as given, with no checks.
    /// </summary>
    public СтрокаПрогнозаПоказ(Guid? Ид, string Название, string Обычно, string Разброс,
        string Уже, string Запланировано, string Ожидается, bool ОжидаетсяБольше,
        string Основание, bool Жирная = false)
    {
        this.Ид = Ид;
        this.Название = Название;
        this.Обычно = Обычно;
        this.Разброс = Разброс;
        this.Уже = Уже;
        this.Запланировано = Запланировано;
        this.Ожидается = Ожидается;
        this.ОжидаетсяБольше = ОжидаетсяБольше;
        this.Основание = Основание;
        this.Жирная = Жирная;
    }
    /// <summary>
    /// Nullable, so a row may carry no Ид at all.
    /// </summary>
    public Guid? Ид { get; init; }

    public string Название { get; init; }

    public string Обычно { get; init; }

    public string Разброс { get; init; }

    public string Уже { get; init; }

    public string Запланировано { get; init; }

    public string Ожидается { get; init; }

    /// <summary>
    /// Supplied by the caller rather than derived from the Ожидается string.
    /// </summary>
    public bool ОжидаетсяБольше { get; init; }

    public string Основание { get; init; }

    public bool Жирная { get; init; }

    /// <summary>
    /// Returns all ten values in constructor order, so positional patterns line up with the
    /// constructor signature.
    /// </summary>
    public void Deconstruct(out Guid? Ид, out string Название, out string Обычно, out string Разброс,
        out string Уже, out string Запланировано, out string Ожидается, out bool ОжидаетсяБольше,
        out string Основание, out bool Жирная)
    {
        Ид = this.Ид;
        Название = this.Название;
        Обычно = this.Обычно;
        Разброс = this.Разброс;
        Уже = this.Уже;
        Запланировано = this.Запланировано;
        Ожидается = this.Ожидается;
        ОжидаетсяБольше = this.ОжидаетсяБольше;
        Основание = this.Основание;
        Жирная = this.Жирная;
    }
}
