/*
 * Records that carry operations between databases, where every reference is a Guid code rather
 * than a local key. An operation record holds its movements and parts as nested lists, while an
 * attachment points back to its operation through ОперацияИд.
 */
using System;
using System.Collections.Generic;
using CybeRio.Core;

namespace CybeRio.Data.Обмен;

/// <summary>
/// Сервис переноса операций между базами с учётом кодов объектов. Передаваемые значения — коды (Ид), а не локальные ключи.
/// </summary>
public static partial class СлужбаОбмена
{
    #region Передаваемые записи

    public sealed partial record ОперацияП(
        Guid Ид,
        DateOnly Дата,
        ВидОперации Вид,
        int Порядок,
        bool Подтверждена,
        Guid? МагазинИд,
        Guid? КонтактИд,
        Guid? УчастникИд,
        Guid? ПроектИд,
        string? Примечание,
        DateTime Ревизия,
        List<ДвижениеП> Движения,
        List<ЧастьП> Части,
        TimeOnly? Время = null,
        Guid? ОбщаяСтатьяИд = null,
        Guid? ПовторениеИд = null,
        DateOnly? ДатаПовторения = null,
        long? СтоимостьПосле = null);

    /// <summary>
    /// A movement has no operation code of its own. It belongs to an operation only by sitting in
    /// that operation's Движения list.
    /// </summary>
    public sealed record ДвижениеП(
        Guid Ид,
        Guid СчётИд,
        Guid ЕдиницаИд,
        long Сумма);

    /// <summary>
    /// The parameters after Примечание default to null, so calls that pass only the first six
    /// arguments still compile.
    /// </summary>
    public sealed record ЧастьП(
        Guid Ид,
        Guid СтатьяИд,
        long Сумма,
        Guid? ПроектИд,
        long? Количество,
        string? Примечание,
        Guid? ТоварИд = null,
        Guid? МестоИд = null,
        Guid? ЕдиницаИзмеренияИд = null,
        Guid? СмыслИд = null);

    public sealed partial record ВложениеП(
        Guid Ид,
        Guid ОперацияИд,
        string ИмяФайла,
        string Данные);

    #endregion
}
