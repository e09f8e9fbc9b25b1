/*
 * Declares immutable positional records nested in СлужбаОбмена: СценарийП carries its ВопросП and
 * СтрокаСценарияП lists inline, while ПравилоП refers to a СценарийП only through the optional
 * СценарийИд Guid.
 */
namespace CybeRio.Data.Обмен;

using System.IO.Compression;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;

public static partial class СлужбаОбмена
{
    #region Записи

    /// <summary>
    /// Record equality compares the Вопросы and Строки lists by reference, so two copies with
    /// identical contents still differ.
    /// </summary>
    public sealed record СценарийП(
        Guid Ид, string Название, string? Примечание, int Порядок,
        bool Архивный, bool Избранное, int ПорядокИзбранного,
        DateTime Ревизия,
        List<ВопросП> Вопросы, List<СтрокаСценарияП> Строки);
    /// <summary>
    /// Has no Guid, so it is identified only inside its parent's Вопросы list.
    /// </summary>
    public sealed record ВопросП(int Порядок, string Ключ, string Подпись, string? Умолчание);
    /// <summary>
    /// СчётИд is the only required link, and the amount is kept as text in СуммаФормула, not as a
    /// number.
    /// </summary>
    public sealed record СтрокаСценарияП(
        int Порядок, ВидОперации Вид, Guid СчётИд, Guid? СчётКудаИд,
        Guid? СтатьяИд, Guid? ПроектИд, Guid? МагазинИд,
        Guid? КонтактИд, Guid? УчастникИд, string? СуммаФормула, string? Примечание);
    public sealed partial record ПравилоП(
        Guid Ид, string Название, bool Активно, DateOnly? ПаузаДо,
        ВидРасписания Расписание, int Каждые, int ДниНедели, int ДеньМесяца, int Месяц,
        ПереносСВыходного Перенос,
        DateOnly ДатаНачала, DateOnly? ДатаОкончания, int? СколькоРаз,
        Guid? СценарийИд, string? ОтветыСценария,
        ВидОперации Вид, Guid? СчётИд, Guid? СчётКудаИд, Guid? СтатьяИд,
        Guid? ОбщаяСтатьяИд, Guid? ПроектИд, Guid? МагазинИд,
        Guid? КонтактИд, Guid? УчастникИд, long Сумма, bool СуммаУточняется,
        long НеДеньгами,
        string? Примечание, string? Состав, DateOnly? ЗаведеноПо, int? ГоризонтСвой,
        string? ПропущенныеДаты, DateTime Ревизия);

    #endregion
}
