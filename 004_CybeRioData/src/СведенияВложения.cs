using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Сведения о вложении без его содержимого — для списка: чтобы показать «чек.jpg,
/// 412 КБ», не вытаскивая сами байты. Байты читаются отдельно и по обращению.
/// </summary>
public sealed record СведенияВложения(Guid Ид, string ИмяФайла, long Размер, DateTime СозданоUtc);

/// <summary>
/// Служба вложений к операциям, проектам и счетам. Содержимое хранится внутри
/// базы, в отдельной таблице от сведений о файле.
/// </summary>
public sealed class СлужбаВложений
{
    private readonly КонтекстБазы база;

    /// <summary>
    /// Предел на один файл. 20 МБ — с запасом на сканы многостраничных документов.
    /// </summary>
    public const long НаибольшийРазмер = 20L * 1024 * 1024;

    public СлужбаВложений(КонтекстБазы база) => this.база = база;

    /// <summary>Перечень — без байтов.</summary>
    public IReadOnlyList<СведенияВложения> Список(КЧемуВложение кЧему, Guid владелец) =>
        Свои(кЧему, владелец)
            .OrderBy(в => в.СозданоUtc)
            .Select(в => new СведенияВложения(в.Ид, в.ИмяФайла, в.Размер, в.СозданоUtc))
            .ToList();

    /// <summary>
    /// У каких записей таблицы есть хоть одно вложение — одним запросом на всю
    /// таблицу, иначе журнал дёргал бы базу на каждую строчку ради скрепки.
    /// </summary>
    public HashSet<Guid> УКогоЕсть(КЧемуВложение кЧему) => кЧему switch
                                                       {
                                                           КЧемуВложение.Операция => база.Вложения.AsNoTracking().Where(в => в.УдаленоUtc == null && в.ОперацияИд != null).Select(в => в.ОперацияИд !.Value).Distinct().ToHashSet(),
                                                           КЧемуВложение.Проект => база.Вложения.AsNoTracking().Where(в => в.УдаленоUtc == null && в.ПроектИд != null).Select(в => в.ПроектИд !.Value).Distinct().ToHashSet(),
                                                           _ => база.Вложения.AsNoTracking().Where(в => в.УдаленоUtc == null && в.СчётИд != null).Select(в => в.СчётИд !.Value).Distinct().ToHashSet(),
                                                       };

    public ИтогЗаписи Приложить(КЧемуВложение кЧему, Guid владелец, string имяФайла,
                                byte[] данные)
    {
        var плохо = Проверить(имяФайла, данные);
        if (плохо is not null)
        {
            return ИтогЗаписи.Плохо(плохо);
        }

        // Имя берём чистое, без каталогов: «чек.jpg» вместо "C:\Users\x\Desktop\чек.jpg".
        var строка = new Вложение
                     {
                         ИмяФайла = Path.GetFileName(имяФайла), Размер = данные.LongLength, ТипСодержимого = null,
                         ОперацияИд = кЧему == КЧемуВложение.Операция ? владелец : null,
                         ПроектИд = кЧему == КЧемуВложение.Проект ? владелец : null,
                         СчётИд = кЧему == КЧемуВложение.Счёт ? владелец : null,
                     };
        база.Вложения.Add(строка);
        // The content row takes the details row's Ид. This is the only link <see
        // cref="Прочитать"/> uses to find the bytes.
        база.ДанныеВложений.Add(new ВложениеДанные { Ид = строка.Ид, Данные = данные });
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(строка.Ид);
    }

    /// <summary>
    /// Checks run in order and the first failure is returned. A nameless empty file reports only
    /// the missing name.
    /// </summary>
    private static Возражение? Проверить(string имяФайла, byte[] данные)
    {
        if (string.IsNullOrWhiteSpace(имяФайла))
        {
            return new Возражение("Файл", "Нет имени файла.");
        }

        if (данные.Length == 0)
        {
            return new Возражение("Файл", "Файл пустой — прикладывать нечего.");
        }

        // The limit is inclusive: exactly 20 971 520 bytes passes, one byte more is refused.
        if (данные.LongLength > НаибольшийРазмер)
        {
            return new Возражение("Файл",
                                  $"Файл {Размером(данные.LongLength)} — больше предела {Размером(НаибольшийРазмер)}. "
                                + "Такие лучше держать рядом с базой, а не внутри.");
        }

        return null;
    }

    /// <summary>
    /// Приём вложения из пакета обмена: те же проверки, что и при обычном
    /// прикладывании, имя файла берётся без каталогов и обрезается до 260 символов.
    /// Идентификатор приходит тот же, что у источника — иначе две копии одного
    /// документа стали бы двумя. К чему относится — перепривязывает
    /// получатель: у него другой набор операций и проектов.
    /// </summary>
    internal ИтогЗаписи ПринятьИзОбмена(Guid ид, КЧемуВложение кЧему, Guid владелец, string имяФайла, byte[] данные)
    {
        // Checks run before anything is looked up or added. A rejected file leaves the database
        // untouched.
        var плохо = Проверить(имяФайла, данные);
        if (плохо is not null)
        {
            return ИтогЗаписи.Плохо(плохо);
        }

        var имя = ИмяИзПакета(имяФайла);
        // Ищем мимо глобального фильтра: удалённое вложение с тем же идентификатором
        // воскрешается, а не заводится второй раз.
        var строка = база.Вложения.IgnoreQueryFilters().FirstOrDefault(x => x.Ид == ид);
        if (строка is null)
        {
            строка = new Вложение { Ид = ид };
            база.Вложения.Add(строка);
        }
        else
        {
            // The row is found by the source's id even when it was deleted. Clearing the deletion
            // mark brings it back into lists and counts.
            строка.УдаленоUtc = null;
        }

        строка.ИмяФайла = имя;
        строка.Размер = данные.LongLength;
        строка.ТипСодержимого = null;
        // Exactly one owner column is set and the other two are cleared. Re-linking to a different
        // kind of owner drops the old link.
        строка.ОперацияИд = кЧему == КЧемуВложение.Операция ? владелец : null;
        строка.ПроектИд = кЧему == КЧемуВложение.Проект ? владелец : null;
        строка.СчётИд = кЧему == КЧемуВложение.Счёт ? владелец : null;

        // The content row shares its Ид with the details row. The bytes are replaced in place, so
        // a second import of the same id never leaves two content rows.
        var дан = база.ДанныеВложений.FirstOrDefault(д => д.Ид == ид);
        if (дан is null)
        {
            дан = new ВложениеДанные { Ид = ид, Данные = данные };
            база.ДанныеВложений.Add(дан);
        }
        else
        {
            дан.Данные = данные;
        }

        база.SaveChanges();

        // Байты могут весить всерьёз — отпускаем их из отслеживания.
        база.Entry(дан).State = EntityState.Detached;

        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Strips directories, then caps the name at 260 characters. A 300-character name ending ".pdf"
    /// keeps its first 256 characters plus ".pdf", which makes 260. If the extension is longer than
    /// 20 characters, the name is cut flat at 260 and the extension is lost. A name that is empty
    /// after stripping, such as "папка/", becomes "вложение".
    /// </summary>
    private static string ИмяИзПакета(string имя)
    {
        имя = Path.GetFileName(имя.Trim());
        if (имя.Length == 0)
        {
            return "вложение";
        }

        if (имя.Length <= 260)
        {
            return имя;
        }

        var расширение = Path.GetExtension(имя);
        return расширение.Length > 20
            ? имя[..260]
            : $"{Path.GetFileNameWithoutExtension(имя)[..(260 - расширение.Length)]}{расширение}";
    }

    /// <summary>Байты. Отдельной выборкой, без отслеживания.</summary>
    public byte[]? Прочитать(Guid вложениеИд) => база.ДанныеВложений.AsNoTracking()
                                                    .Where(д => д.Ид == вложениеИд)
                                                    .Select(д => д.Данные)
                                                    .FirstOrDefault();

    /// <summary>
    /// Сведения об одном вложении: то же, что запись в списке, — без байтов,
    /// содержимое отдельно читает <see cref="Прочитать"/>.
    /// </summary>
    public СведенияВложения? Сведения(Guid вложениеИд) =>
        база.Вложения.AsNoTracking()
           .Where(в => в.Ид == вложениеИд && в.УдаленоUtc == null)
           .Select(в => new СведенияВложения(в.Ид, в.ИмяФайла, в.Размер, в.СозданоUtc))
           .FirstOrDefault();

    public void Убрать(Guid вложениеИд)
    {
        var строка = база.Вложения.FirstOrDefault(x => x.Ид == вложениеИд);
        if (строка is null)
        {
            return;
        }

        // Content and details are removed together in one SaveChanges. An unknown id is a no-op.
        база.ДанныеВложений.RemoveRange(база.ДанныеВложений.Where(д => д.Ид == вложениеИд));
        база.Вложения.Remove(строка);
        база.SaveChanges();
    }

    /// <summary>Сколько вложений и сколько байтов весят внутри базы — для справки.</summary>
    public (int Число, long Байт) Сколько()
    {
        // Rows marked deleted are not counted.
        var выборка = база.Вложения.AsNoTracking().Where(в => в.УдаленоUtc == null);
        // Sum runs over a nullable value, so an empty set gives 0 instead of failing. The total
        // comes from the stored Размер, not from the stored bytes.
        return (выборка.Count(), выборка.Sum(в => (long?)в.Размер) ?? 0);
    }

    /// <summary>Размер справками: «412 Б», «1,5 МБ».</summary>
    public static string Размером(long байт) => байт switch
                                                {
                                                    < 1024 => $"{байт} Б",
                                                    < 1024 * 1024 => $"{байт / 1024.0:0.#} КБ",
                                                    _ => $"{байт / 1024.0 / 1024.0:0.#} МБ",
                                                };

    private IQueryable<Вложение> Свои(КЧемуВложение кЧему, Guid владелец)
    {
        var выборка = база.Вложения.AsNoTracking().Where(в => в.УдаленоUtc == null);
        // Any value other than Операция or Проект is treated as an account. УКогоЕсть follows the
        // same rule.
        return кЧему switch
               {
                   КЧемуВложение.Операция => выборка.Where(в => в.ОперацияИд == владелец),
                   КЧемуВложение.Проект => выборка.Where(в => в.ПроектИд == владелец),
                   _ => выборка.Where(в => в.СчётИд == владелец),
               };
    }
}
