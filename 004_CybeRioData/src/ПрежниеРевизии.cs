using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Моменты ревизии живых записей по всем таблицам, как они стоят сейчас.
/// <see cref="Вернуть"/> проставляет прежний момент тем строчкам, у которых он с тех пор сменился.
/// </summary>
internal sealed class ПрежниеРевизии
{
    /// <summary>
    /// Each entry keeps the reader alongside its snapshot, so Вернуть can re-read the same table
    /// later and compare row by row.
    /// </summary>
    private readonly List<(Func<КонтекстБазы,
        (string Таблица, Dictionary<Guid, DateTime> Моменты)> Снять,
        string Таблица,
        Dictionary<Guid, DateTime> Моменты)> _таблицы = [];

    /// <summary>
    /// Каждая таблица, моменты которой снимаются. У всех одна форма —
    /// <see cref="Снять{T}"/> читает её по модели EF; завести таблицу, не добавив сюда,
    /// значит, что её строчки не вернутся к прежнему моменту.
    /// </summary>
    private static readonly Func<КонтекстБазы,
        (string Таблица, Dictionary<Guid, DateTime> Моменты)>[] Таблицы =
        [
            б => Снять(б, б.Операции),
            б => Снять(б, б.Повторения),
            б => Снять(б, б.Сценарии),
            б => Снять(б, б.СтрокиСценариев),
            б => Снять(б, б.СтрокиБюджета),
            б => Снять(б, б.Счета),
            б => Снять(б, б.Статьи),
            б => Снять(б, б.Машины),
            б => Снять(б, б.Питомцы),
            б => Снять(б, б.ЛюдиСемьи),
            б => Снять(б, б.ЗанятияСемьи),
            б => Снять(б, б.ЛекарстваСемьи),
            б => Снять(б, б.КассыКлассов),
            б => Снять(б, б.СемьиКлассов),
            б => Снять(б, б.СборыКассы),
            б => Снять(б, б.Сроки),
            б => Снять(б, б.Счётчики),
            б => Снять(б, б.Вложения),
            б => Снять(б, б.ПамятьИмпорта)
        ];

    private static (string Таблица, Dictionary<Guid, DateTime> Моменты)
        Снять<T>(КонтекстБазы база, DbSet<T> набор) where T : Core.Сущности.Запись =>
        (
            база.Model.FindEntityType(typeof(T))!.GetTableName()!,
            набор.AsNoTracking().Where(x => x.УдаленоUtc == null).Select(x =>
                new { x.Ид, x.РевизияUtc }
            ).ToDictionary(x => x.Ид, x => x.РевизияUtc));

    public static ПрежниеРевизии Снять(КонтекстБазы база)
    {
        var прежнее = new ПрежниеРевизии();
        // Tables are read one after another in array order, each with a separate query; a table
        // missing from the array is never snapshotted.
        foreach (var таблица in Таблицы)
        {
            var (имя, моменты) = таблица(база);
            прежнее._таблицы.Add((таблица, имя, моменты));
        }

        return прежнее;
    }

    /// <returns>Сколько строчек вернулось к прежнему моменту</returns>
    public int Вернуть(КонтекстБазы база)
    {
        var вернулось = 0;
        foreach (var (снять, таблица, прежние) in _таблицы)
        {
            foreach (var (ид, момент) in снять(база).Моменты)
            {
                // Only rows alive in both the snapshot and now are touched; rows created or
                // deleted since are left as they are.
                if (прежние.TryGetValue(ид, out var было) && было != момент)
                {
                    // The table name comes from the EF model and is concatenated into the SQL,
                    // while the time and Ид go through parameters {0} and {1}.
                    база.Database.ExecuteSqlRaw(
                        "UPDATE \"" + таблица + "\" SET РевизияUtc = {0} WHERE Ид = {1} AND УдаленоUtc IS NULL",
                        было,
                        ид);
                    вернулось++;
                }
            }
        }

        // строчки кэшированы, пока их переделывал SQL мимо контекста: без этого сохранение
        // записало бы момент старый, перекрыв то, что только что вернули
        база.ChangeTracker.Clear();
        return вернулось;
    }
}
