/*
 * Wraps one Наблюдение for display, passing its text and article id through and turning its kind
 * into flags and a symbol.
 */
namespace CybeRio.App.ViewModels;

using System;
using CybeRio.Data;

/// <summary>
/// Наружный вид одного наблюдения (см. <see cref="Наблюдение"/>).
/// </summary>
public sealed record НаблюдениеПоказ(Наблюдение Суть)
{
    public string          Текст    => Суть.Текст;
    public Guid?           СтатьяИд => Суть.СтатьяИд;
    /// <summary>
    /// Each flag compares the same Вид value, so at most one of these six is true for a given
    /// observation.
    /// </summary>
    public bool            Рост     => Суть.Вид == ВидНаблюдения.Рост;
    public bool            Падение  => Суть.Вид == ВидНаблюдения.Падение;
    public bool            Пропало  => Суть.Вид == ВидНаблюдения.Пропало;
    public bool            НовоеМесто => Суть.Вид == ВидНаблюдения.НовоеМесто;
    public bool            Крупная  => Суть.Вид == ВидНаблюдения.Крупная;
    public bool            БезПравила => Суть.Вид == ВидНаблюдения.БезПравила;

    /// <summary>
    /// Крупная has no arm here, so it and any other unlisted kind fall through to "!".
    /// </summary>
    public string Метка => Суть.Вид switch
    {
        ВидНаблюдения.Рост         => "▲",
        ВидНаблюдения.Падение       => "▼",
        ВидНаблюдения.Пропало       => "○",
        ВидНаблюдения.НовоеМесто    => "✦",
        ВидНаблюдения.БезПравила    => "↻",
        _                           => "!",
    };
}
