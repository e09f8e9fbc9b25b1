using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Обмен;

/// <summary>Чтение пакета .дфп и приём его записей в базу; помощники выгрузки.</summary>
public static partial class СлужбаОбмена
{
    /// <summary>Как пакет пишется в JSON и читается из него: кириллица как есть, перечисления числами.</summary>
    private static readonly JsonSerializerOptions Настройки = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>Единица счёта едет под своим идентификатором.</summary>
    private static Guid KeepId(Guid ид) => ид;

    /// <summary>Выбранные записи вместе со всеми их предками — чтобы дерево на той стороне собралось.</summary>
    private static List<T> СПредками<T>(IEnumerable<Guid> иды, Dictionary<Guid, T> все, Func<T, Guid?> родитель)
    {
        var взяты = new HashSet<Guid>();
        foreach (Guid ид in иды)
            for (Guid? к = ид; к is { } т && все.ContainsKey(т) && взяты.Add(т); к = родитель(все[т])) { }
        // Предки раньше потомков: так их можно завести по порядку.
        int Глубина(Guid ид) { int г = 0; for (Guid? к = родитель(все[ид]); к is { } т && все.ContainsKey(т) && г < все.Count; к = родитель(все[т])) г++; return г; }
        return взяты.OrderBy(Глубина).Select(ид => все[ид]).ToList();
    }

    /// <summary>Удалённые (мягко) записи набора — надгробия, чтобы удаление повторилось на той стороне.</summary>
    private static List<УдалениеП> Надгробия<T>(DbSet<T> набор, Func<T, УдалениеП>? описать = null) where T : Запись =>
        набор.IgnoreQueryFilters().AsNoTracking().Where(x => x.УдаленоUtc != null).AsEnumerable()
            .Select(x => (описать?.Invoke(x) ?? new УдалениеП(x.Ид, default)) with { Когда = x.УдаленоUtc!.Value }).ToList();

    /// <summary>Пустой список не едет: null говорит «нечего», а не «не знаю».</summary>
    private static List<T>? НеПусто<T>(List<T> список) => список.Count > 0 ? список : null;

    /// <summary>Идентификаторы записей набора: что уже известно этой базе.</summary>
    private static List<Guid> Иды<T>(DbSet<T> набор) where T : Запись => набор.AsNoTracking().Select(x => x.Ид).ToList();

    /// <summary>Включённые разделы базы: настройки «база.…» со значением «1».</summary>
    private static List<string> Разделы(КонтекстБазы база) =>
        база.Настройки.AsNoTracking().Where(н => н.Ключ.StartsWith("база.") && н.Значение == "1" && н.Ключ != CybeRio.Data.Настройки.ТолькоКвартира.Ключ)
            .Select(н => н.Ключ).OrderBy(к => к).ToList();

    /// <summary>Слитые записи: надгробие уходившей с указанием, куда она слита.</summary>
    private static List<УдалениеП> Слияния<T>(КонтекстБазы база, DbSet<T> набор, string префикс, Func<Guid, Guid?> куда,
        Func<T, УдалениеП> описать) where T : Запись
    {
        var итог = new List<УдалениеП>();
        foreach (Guid из in ПамятьСлияний.Все(база, префикс).Keys)
            if (куда(из) is { } во && набор.IgnoreQueryFilters().AsNoTracking().FirstOrDefault(x => x.Ид == из) is { } ушла)
                итог.Add(описать(ушла) with { Когда = ушла.УдаленоUtc ?? ушла.РевизияUtc, ОбъединеноВ = во });
        return итог;
    }

    /// <summary>Читает пакет из потока .дфп (ZIP с «пакет.json»).</summary>
    private static Пакет Прочитать(Stream поток)
    {
        ZipArchive архив;
        try { архив = new ZipArchive(поток, ZipArchiveMode.Read, leaveOpen: true); }
        catch (InvalidDataException) { throw new InvalidDataException("Это не пакет обмена: файл не читается как архив .дфп."); }
        using (архив)
        {
            using Stream json = (архив.GetEntry("пакет.json") ?? throw new InvalidDataException("Это не пакет обмена: в нём нет «пакет.json».")).Open();
            return JsonSerializer.Deserialize<Пакет>(json, Настройки) ?? throw new InvalidDataException("Пакет пуст.");
        }
    }

    /// <summary>Короткое описание пакета для вопроса «принять?».</summary>
    public static string Описать(Stream поток) => ОписатьПодробно(поток).Описание;

    /// <summary>Описание пакета, версия его формата и устройство, где он собран.</summary>
    public static (string Описание, int Версия, string Устройство) ОписатьПодробно(Stream поток)
    {
        Пакет п = Прочитать(поток);
        return ($"Пакет базы «{п.ИмяБазы}» с устройства {п.Устройство}, собран {п.Собран.ToLocalTime():dd.MM.yyyy HH:mm}: "
            + $"записей {п.Операции.Count}, вложений {п.Вложения.Count}, удалений {п.Удаления?.Count ?? 0}.", п.Версия, п.Устройство);
    }

    /// <summary>
    /// Принимает пакет: справочники сводятся со здешними по имени (и родителю, виду); которых здесь нет —
    /// заводятся под теми же идентификаторами; записи добавляются, а известные обновляются, только если в
    /// пакете они свежее; удалённые там удаляются и здесь, если их после того не правили. Повторный приём
    /// того же пакета ничего не меняет. Шаги — у <see cref="ExchangeContext"/>.
    /// </summary>
    public static ОтчётОбмена Принять(КонтекстБазы база, Stream поток) => new ExchangeContext(база, Прочитать(поток)).Принять();
}
