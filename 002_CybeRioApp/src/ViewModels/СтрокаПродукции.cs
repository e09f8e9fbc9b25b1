/*
 * Two immutable records hold rows of preformatted text, and only СтрокаПродукции also carries a
 * Guid.
 */
using System;

namespace CybeRio.App.ViewModels;

public sealed record СтрокаПродукции(Guid Ид, string Дата, string Что, string Сколько, string Стоимость);
public sealed record СтрокаПоголовья(string Дата, string Изменение, string Причина);
