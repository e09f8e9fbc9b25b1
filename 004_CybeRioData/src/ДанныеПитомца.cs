/*
 * Immutable record of one pet's details: only the name is required, the count defaults to one and
 * every other field to null, false or its default value.
 */
using ПолЖивотного = CybeRio.Core.Сущности.ПолПитомца;

namespace CybeRio.Data;

public sealed record ДанныеПитомца(
    string Название,
    string? Вид = null, string? Порода = null,
    ПолЖивотного Пол = default, DateOnly? ДатаРождения = null, bool РождениеПримерно = false,
    string? Окрас = null, string? Чип = null, Guid? КлиникаИд = null,
    int Количество = 1, Guid? ПроектИд = null, string? Примечание = null);
