using System;
using System.Linq;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Сортировка строк таблицы: по какому полю и в какую сторону.</summary>
public sealed record СортировкаТаблицы(ПолеСортировки Поле, bool Убывание);

/// <summary>
/// Табличный вид ленты: включён ли он, по какому полю упорядочены строки и выводятся ли
/// реквизиты в одну строку.
/// </summary>
public static class ВидТаблицы
{
    public const string КлючВключена = "интерфейс.лента.таблица";
    public const string КлючСортировка = "интерфейс.лента.сортировка";
    public const string КлючПереводОднойСтрокой = "интерфейс.лента.переводОднойСтрокой";

    /// <summary>Переносить ли реквизиты строки в одну строку с усечением, чтобы высота оставалась неизменной.</summary>
    public static bool ПереводОднойСтрокой(КонтекстБазы база) => Значение(база, КлючПереводОднойСтрокой) == "1";

    public static void ЗаписатьПереводОднойСтрокой(КонтекстБазы база, bool одной)
        => Записать(база, КлючПереводОднойСтрокой, одной ? "1" : null);

    /// <summary>Включён ли табличный вид ленты.</summary>
    public static bool Включена(КонтекстБазы база) => Значение(база, КлючВключена) == "1";

    /// <summary>
    /// Switching off stores a null value instead of deleting the row; a null value reads as off,
    /// the same as a missing row.
    /// </summary>
    public static void Включить(КонтекстБазы база, bool включена) => Записать(база, КлючВключена, включена ? "1" : null);

    /// <summary>Сортировка плоского списка.</summary>
    public static СортировкаТаблицы Сортировка(КонтекстБазы база) => Разобрать(Значение(база, КлючСортировка));

    /// <summary>
    /// Разбирает запись «поле:направление»; без направления дата идёт по убыванию,
    /// остальные поля по возрастанию, незнакомое поле считается датой.
    /// </summary>
    public static СортировкаТаблицы Разобрать(string? значение)
    {
        // Splitting into at most two pieces keeps any later colons inside the direction. Null or
        // empty input gives one empty piece, which falls through to Дата.
        var куски = (значение ?? string.Empty).Split(':', 2);
        // Only the field name is lower-cased.
        var поле = куски[0].ToLowerInvariant() switch
        {
            "статья" => ПолеСортировки.Статья,
            "проект" => ПолеСортировки.Проект,
            "где" => ПолеСортировки.Где,
            "счёт" or "счет" => ПолеСортировки.Счёт,
            "кто" => ПолеСортировки.Кто,
            "кому" => ПолеСортировки.Кому,
            "примечание" => ПолеСортировки.Примечание,
            "расход" => ПолеСортировки.Расход,
            "доход" => ПолеСортировки.Доход,
            _ => ПолеСортировки.Дата,
        };
        // Only the exact text "убыв" means descending, and any other direction text means
        // ascending. Without a direction, "дата" reads as date descending, "кто" as ascending, and
        // "дата:возр" as ascending.
        var убывание = куски.Length == 2 ? куски[1] == "убыв" : поле == ПолеСортировки.Дата;
        return new СортировкаТаблицы(поле, убывание);
    }

    /// <summary>
    /// The stored form always carries an explicit direction, such as "счёт:убыв", so reading it
    /// back never relies on the per-field default. "счет" is accepted on read, but "счёт" is
    /// written.
    /// </summary>
    public static void ЗаписатьСортировку(КонтекстБазы база, СортировкаТаблицы сортировка)
        => Записать(база, КлючСортировка, Ключом(сортировка.Поле) + (сортировка.Убывание ? ":убыв" : ":возр"));

    private static string Ключом(ПолеСортировки поле) => поле switch
    {
        ПолеСортировки.Статья => "статья",
        ПолеСортировки.Проект => "проект",
        ПолеСортировки.Где => "где",
        ПолеСортировки.Счёт => "счёт",
        ПолеСортировки.Кто => "кто",
        ПолеСортировки.Кому => "кому",
        ПолеСортировки.Примечание => "примечание",
        ПолеСортировки.Расход => "расход",
        ПолеСортировки.Доход => "доход",
        _ => "дата",
    };

    private static string? Значение(КонтекстБазы база, string ключ)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;

    /// <summary>
    /// The lookup is tracked, so assigning Значение on an existing row is picked up by SaveChanges.
    /// Each write saves at once, together with any other pending changes in the context.
    /// </summary>
    private static void Записать(КонтекстБазы база, string ключ, string? значение)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
