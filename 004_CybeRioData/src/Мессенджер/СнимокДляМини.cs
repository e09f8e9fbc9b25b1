/*
 * Builds snapshots of reference lists for a mini app as JSON, written with relaxed escaping, then
 * packed with deflate and encoded as base64url. ДляФормы fills a short snapshot from several lists
 * in rounds and recompresses after each added name so it stays within Предел. Собрать returns a
 * larger uncompressed JSON, and Хэш compresses that and pads it to a requested length. Сжать and
 * Распаковать reverse each other.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Мессенджер;

/// Снимок справочников для мини-приложения: статьи, счета, участники и питомцы, проекты, машины,
/// счётчики и магазины. JSON сжимается deflate и кодируется в base64url.
public static class СнимокДляМини
{
    public const int Версия = 2;
    /// <summary>
    /// Measured against the compressed base64url text alone, so the returned "s=…" string can be up
    /// to two characters longer.
    /// </summary>
    public const int Предел = 470;

    /// Короткий снимок для ссылки `s=…`: названия добавляются по одному из каждой части за круг,
    /// пока сжатый снимок укладывается в Предел. Переданный счёт ставится первым.
    /// При суммах в снимок попадает, сколько можно потратить сегодня и за месяц.
    public static string ДляФормы(КонтекстБазы база, bool суммы, Guid? счётПервым = null)
    {
        Dictionary<string, object?> снимок = new() { ["в"] = Версия };
        Dictionary<string, List<string>> взято = [];
        List<string> счета = ПодборДляБота.ХодовыеСчета(база, 6).Select(счёт => счёт.Название).ToList();
        if (счётПервым is { } свой)
        {
            string? имя = база.Счета.AsNoTracking().Where(счёт => счёт.Ид == свой && !счёт.Архивный).Select(счёт => счёт.Название).FirstOrDefault();
            if (имя is not null)
            {
                // Only a non-archived account is moved to the front. Any copy of it in the
                // frequent list is dropped and the list stays at six names.
                счета = [имя, .. счета.Where(с => с != имя).Take(5)];
            }
        }
        List<(string Ключ, List<string> Кочки)> части = [
            ("сч", счета),
            ("пт", [.. база.ЛюдиСемьи.AsNoTracking().Where(ч => !ч.Архивный && ч.Роль != РольВСемье.Ребёнок).OrderBy(ч => ч.Роль).ThenBy(ч => ч.Порядок).Select(ч => ч.Название).Take(6),
                    .. база.Питомцы.AsNoTracking().Where(п => п.Выбытие == ВыбытиеПитомца.Нет && (п.Роль == РольПитомца.Спутник || п.Роль == РольПитомца.ЖивётСоМнойДома)).OrderBy(п => п.Роль).ThenBy(п => п.Порядок).Select(п => п.Название).Take(6)]),
            ("ст", [.. ПодборДляБота.ХодовыеСтатьи(база, ВидЗаписиБота.Расход, 0, 30).Select(с => с.Название)]),
            ("дх", [.. ПодборДляБота.ХодовыеСтатьи(база, ВидЗаписиБота.Доход, 0, 6).Select(с => с.Название)]),
            ("пр", [.. база.Проекты.AsNoTracking().Where(п => п.Открыт).OrderBy(п => п.Порядок).Select(п => п.Название).Take(10)]),
            ("мш", [.. база.Машины.AsNoTracking().Where(м => !м.Архивная).OrderBy(м => м.Порядок).Select(м => м.Название).Take(3)]),
            ("пк", [.. база.Счётчики.AsNoTracking().Where(с => !с.Архивный && с.Зон <= 1).OrderBy(с => с.Порядок).Select(с => с.Название).Take(6)]),
        ];
        // Relies on the tuple order above, where index 1 is "пт" and index 4 is "пр". Reordering
        // the list would filter the wrong parts.
        HashSet<string> питомцы = части[1].Кочки.ToHashSet(); // имена из «пт» и проект «Питомцы» в «пр» не повторяются
        части[4] = ("пр", [.. части[4].Кочки.Where(п => !питомцы.Contains(п) && п != "Питомцы").Distinct()]);
        if (суммы)
        {
            СлужбаБюджета.ЛимитыМожно? можно = new СлужбаБюджета(база).МожноПотратить(DateOnly.FromDateTime(DateTime.Today));
            if (можно is not null && можно.ЕстьПлан)
            {
                // Integer division truncates the amounts. For example, 12345 becomes 123.
                снимок["м"] = new long[] { можно.МожноСегодня / 100, можно.МожноМесяц / 100 }; // в рублях
            }
        }
        bool остались = true;
        // In round n, each part offers its n-th name. A name that does not fit is skipped, but the
        // same part can still add a shorter name in a later round. The loop stops after a round in
        // which nothing was added.
        for (int часть = 0; остались; часть++)
        {
            остались = false; // за круг — по одному названию из каждой части
            foreach ((string ключ, List<string> кочки) in части)
            {
                if (часть >= кочки.Count)
                {
                    continue;
                }
                // The same list instance is stored in the snapshot, so adding and removing items
                // shows up in the JSON that is measured next.
                List<string> в = взято.TryGetValue(ключ, out List<string>? v) ? v : взято[ключ] = [];
                в.Add(кочки[часть]);
                снимок[ключ] = в;
                // Each check serializes and compresses the whole dictionary as it stands at that
                // moment.
                if (Сжать(JsonSerializer.Serialize(снимок, Вид)).Length > Предел)
                {
                    в.RemoveAt(в.Count - 1);
                    if (в.Count == 0)
                    {
                        // Removing the key keeps an empty array out of the snapshot.
                        снимок.Remove(ключ);
                        взято.Remove(ключ);
                    }
                }
                else
                {
                    остались = true; // что-то ещё вошло — идём дальше
                }
            }
        }
        return "s=" + Сжать(JsonSerializer.Serialize(снимок, Вид));
    }

    /// Полный снимок справочников в JSON.
    public static string Собрать(КонтекстБазы база)
    {
        // Uses larger limits than the short form, adds shops sorted by name, and leaves out
        // people, pets, cars and counters.
        Dictionary<string, object?> снимок = new()
        {
            ["в"] = Версия,
            ["ст"] = ПодборДляБота.ХодовыеСтатьи(база, ВидЗаписиБота.Расход, 0, 200).Select(с => с.Название).ToList(),
            ["дх"] = ПодборДляБота.ХодовыеСтатьи(база, ВидЗаписиБота.Доход, 0, 50).Select(с => с.Название).ToList(),
            ["сч"] = ПодборДляБота.ХодовыеСчета(база, 30).Select(с => с.Название).ToList(),
            ["пр"] = база.Проекты.AsNoTracking().Where(п => п.Открыт).OrderBy(п => п.Порядок).Select(п => п.Название).Take(50).ToList(),
            ["мг"] = база.Магазины.AsNoTracking().OrderBy(м => м.Название).Select(м => м.Название).Take(80).ToList(),
        };
        return JsonSerializer.Serialize(снимок, Вид);
    }

    public static string Сжать(string json)
    {
        using MemoryStream поток = new();
        // Disposing the deflate stream writes its final block. leaveOpen keeps the memory stream
        // readable, so ToArray must run after this block ends.
        using (DeflateStream сжато = new(поток, CompressionLevel.SmallestSize, leaveOpen: true))
        {
            сжато.Write(Encoding.UTF8.GetBytes(json));
        }
        // Converts to base64url by removing '=' padding and swapping '+' and '/' for '-' and '_'.
        return Convert.ToBase64String(поток.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    public static string Распаковать(string base64url)
    {
        string base64 = base64url.Replace('-', '+').Replace('_', '/');
        // Puts back the padding that Сжать removed. A length of 10 gets two '=', and a length of 8
        // gets none.
        base64 += new string('=', (4 - base64.Length % 4) % 4);
        using MemoryStream поток = new(Convert.FromBase64String(base64));
        using DeflateStream сырые = new(поток, CompressionMode.Decompress);
        using StreamReader чтение = new(сырые, Encoding.UTF8);
        return чтение.ReadToEnd();
    }

    private static readonly JsonSerializerOptions Вид = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// Строка `s=…` с полным сжатым снимком. Если задана длина и снимок в неё укладывается,
    /// строка добивается хвостом `&x=…`; если нет — вместо снимка заглушка `p=…` той же длины.
    public static string Хэш(КонтекстБазы база, int добитьДо = 0)
    {
        string хэш = "s=" + Сжать(Собрать(база));
        // The 3 is the length of "&x=". For a 100-character hash with a target of 110, seven 'x'
        // are appended, giving 110. A target of exactly 103 falls through to the placeholder.
        if (добитьДо > хэш.Length + 3)
        {
            хэш = хэш + "&x=" + new string('x', добитьДо - хэш.Length - 3);
        }
        else if (добитьДо > 0)
        {
            // The placeholder has the target length, except for a target of 1, which still yields
            // "p=".
            хэш = "p=" + new string('x', Math.Max(0, добитьДо - 2));
        }
        return хэш;
    }
}
