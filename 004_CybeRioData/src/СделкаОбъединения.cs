using Microsoft.EntityFrameworkCore.Storage;

namespace CybeRio.Data;

/// <summary>
/// Объединение выполняется целиком или никак: в своей транзакции, а под чужой — через
/// точку возврата, так что сбой не оставляет половину справочника здесь и половину там.
/// </summary>
internal static class СделкаОбъединения
{
    private const string Точка = "объединение_справочника";

    /// <param name="дело">
    /// Само объединение; возвращает, что не получилось, человеческими словами, или null, когда всё прошло
    /// </param>
    public static ИтогЗаписи Выполнить(КонтекстБазы база, Guid воЧто,
        Func<string?> дело)
    {
        // без своей транзакции SaveChanges после первого сбоя оставил бы уже выполненное
        var внешняя = база.Database.CurrentTransaction;
        // A transaction is opened only when none is running; under an outer transaction, `своя`
        // stays null and the savepoint is used instead.
        using var своя = внешняя is null ? база.Database.BeginTransaction() : null;
        // под внешней сделкой откатывается только своё — до точки возврата
        if (внешняя is not null)
        {
            внешняя.CreateSavepoint(Точка);
        }
        string? сбой;
        try
        {
            сбой = дело();
        }
        catch (Exception ошибка) when (ошибка is not OutOfMemoryException)
        {
            сбой = "Объединить не получилось, в базе ничего не изменилось: " + ошибка.Message;
        }

        if (сбой is not null)
        {
            if (своя is not null)
            {
                своя.Rollback();
            }
            else
            {
                внешняя!.RollbackToSavepoint(Точка);
            }

            // After a rollback the tracked entities no longer match the database, so they are
            // dropped, and a later SaveChanges cannot replay the undone merge.
            база.ChangeTracker.Clear();
            return ИтогЗаписи.Плохо(new[] { new Возражение("воЧто", сбой) });
        }

        if (своя is not null)
        {
            своя.Commit();
        }
        else
        {
            // On success under an outer transaction, only the savepoint is released, and the outer
            // caller still decides whether to commit.
            внешняя!.ReleaseSavepoint(Точка);
        }

        return ИтогЗаписи.Хорошо(воЧто);
    }

    /// <summary>
    /// Путь узла человеческими словами, от корня через « · »: иначе одинаковые имена в
    /// разных ветках не отличить. Зацикленность родителей срезается молча.
    /// </summary>
    public static string ПутьСловами<T>(T узел, IReadOnlyDictionary<Guid, T> все,
        Func<T, Guid?> родитель, Func<T, string> имя)
    {
        var слова = new List<string> { имя(узел) };
        var виденные = new HashSet<Guid>();
        Guid? ид = родитель(узел);
        // A parent Ид seen before, or one missing from the dictionary, ends the walk, so a cycle
        // or a dangling parent gives a partial path.
        while (ид is { } и && виденные.Add(и) && все.TryGetValue(и, out var предок))
        {
            слова.Insert(0, имя(предок));
            ид = родитель(предок);
        }

        return string.Join(" · ", слова);
    }
}
