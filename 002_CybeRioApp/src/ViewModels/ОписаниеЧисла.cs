/*
 * Immutable value pairing a ТипСтатьи with an optional Guid.
 */
using System;
using CybeRio.Core;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Record equality compares both values, and СтатьяИд may be null.
/// </summary>
public sealed record ОписаниеЧисла(ТипСтатьи Вид, Guid? СтатьяИд);
