/*
 * Finds expense lines for pets that were booked under other expense articles, and lets the caller
 * move them into the animals branch and learn the words that matched. `Найти` builds one `Подбор`
 * from the branch's category articles and hands its two matchers to `НайтиПо`. `НайтиПо` tries the
 * line's own text first and falls back to the shop name, and it converts amounts to the base
 * currency when it can. `Отнести` then sets the article and project on the chosen lines and
 * retrains the receipt matcher inside one transaction. `Запомнить` and `ЗапомнитьСлова` append the
 * matched words to the article rules.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.ИмпортЧеков;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace CybeRio.Data;

/// <summary>
/// Покупки для питомцев, записанные в другие статьи расхода. Находит их по словам в примечаниях и по
/// магазину, относит к дочерним статьям ветки «Животные» и запоминает сработавшие слова в правилах разбора.
/// </summary>
public static class ПокупкиПитомцам
{
    /// <summary>
    /// These four names are the keys for `Куда`, `Словарь` and `Подбор`. `Куда` looks up child
    /// articles by these exact strings, so renaming a child article breaks the mapping.
    /// </summary>
    public const string Корм = "Корм";
    public const string Ветеринар = "Ветеринар";
    public const string Уход = "Уход";
    public const string Снаряжение = "Снаряжение и игрушки";

    /// <summary>
    /// A hit on one of these phrases alone sends the line to `Снаряжение`. It goes to `Корм` or
    /// `Уход` only if `КормСлова` or `УходСлова` also match the same text.
    /// </summary>
    private const string ДляКого =
        "для кошек, для котов, для котят, для кошачьего, для собак, для щенков, для животных, для птиц, "
        + "для попугаев, для грызунов, для хомяков, для кроликов, для рыб, для черепах, д/кош, д/кот, д/соб, д/щен";

    /// <summary>
    /// These are consulted only after a `ДляКого` hit, never on their own.
    /// </summary>
    private const string КормСлова =
        "пауч, консерв, лакомств, паштет, желе, влажн, сух";

    private const string УходСлова =
        "шампун, пеленк, расческ, гигиен, салфетк, спрей";

    /// <summary>
    /// Matched only against the shop name, and a match maps to the `Корм` article.
    /// </summary>
    private const string Зоомагазины =
        "зоомагаз, зоотовар, зоомир, зоозавр, зоолэнд, четыре лапы, бетховен, petshop, pet shop, петшоп";

    /// <summary>
    /// Checked before `Зоомагазины` in `ПоМагазину`, so a shop name matching both lists goes to
    /// `Ветеринар`.
    /// </summary>
    private const string Ветклиники =
        "ветклиник, вет клиник, ветаптек, ветеринар, ветцентр, ветлечеб";

    /// <summary>Ищет покупки для питомцев за период; без ветки «Животные» список пуст.</summary>
    public static List<НайденнаяПокупка> Найти(КонтекстБазы база, DateOnly с, DateOnly по)
    {
        var ветка = СлужбаПитомцев.ВеткаЖивотные(база);
        if (ветка is null)
        {
            return [];
        }

        // The `Подбор` is built once per call, so child articles are read a single time for the
        // whole period.
        var подбор = new Подбор(Куда(база, ветка));
        return НайтиПо(база, с, по, ветка, подбор.ПоСловам, подбор.ПоМагазину);
    }

    /// <summary>
    /// Ищет строки расхода за период вне ветки «Животные», подбирая статью переданными функциями:
    /// сначала по тексту записи, затем по магазину.
    /// </summary>
    internal static List<НайденнаяПокупка> НайтиПо(
        КонтекстБазы база,
        DateOnly с,
        DateOnly по,
        Статья ветка,
        Func<string, (Guid Куда, string Слово)?> поСловам,
        Func<string, (Guid Куда, string Слово)?> поМагазину)
    {
        // `расходы` holds every article, not only expense ones, so the type check in the loop is
        // still needed. `имена` is selected by path prefix, so it includes the branch itself and
        // all its descendants.
        var расходы = база.Статьи.AsNoTracking().ToDictionary(х => х.Ид);
        var имена = расходы.Values.Where(х => х.Путь.StartsWith(ветка.Путь, StringComparison.Ordinal))
            .Select(х => х.Ид).ToHashSet();
        var магазины = база.Магазины.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название);

        //// Только подтверждённые обычные операции, ещё не отнесённые к проекту и без товара.
        var строки = база.Разбиения.AsNoTracking()
            .Join(
                база.Операции.AsNoTracking(),
                р => р.ОперацияИд,
                о => о.Ид,
                (р, о) => new { р, о })
            .Where(х => х.о.Подтверждена && х.о.Вид == ВидОперации.Расход && х.о.Дата >= с && х.о.Дата <= по
                && х.р.ПроектИд == null && х.о.ПроектИд == null && х.р.ТоварИд == null)
            .OrderByDescending(х => х.о.Дата)
            .ThenBy(х => х.о.ПорядокВДне)
            .ThenBy(х => х.р.Порядок)
            .Select(х => new
            {
                х.р.Ид,
                ОперацияИд = х.о.Ид,
                х.о.Дата,
                х.о.МагазинИд,
                ПримечаниеЗаписи = х.о.Примечание,
                х.р.Примечание,
                х.р.СтатьяИд,
                х.р.Сумма,
            })
            .ToList();

        //// Когда строка в операции одна, примечание самой операции тоже относится к ней.
        var строкПоОперации = строки.GroupBy(х => х.ОперацияИд).ToDictionary(г => г.Key, г => г.Count());
        // The per-operation count is computed over the filtered rows only, before any are skipped
        // below.
        var курсы = new СлужбаКурсов(база);
        var иды = строки.Select(х => х.ОперацияИд).Distinct().ToList();
        // Only the unit of the first movement fetched for each operation is kept, and that unit
        // decides the conversion below.
        var движения = база.Движения.AsNoTracking()
            .Where(д => иды.Contains(д.ОперацияИд))
            .Select(д => new { д.ОперацияИд, д.ЕдиницаИд })
            .ToList()
            .GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
        // When no base unit is defined, `базовая` is null and every amount stays as stored.
        var базовая = курсы.Базовая?.Ид;

        var итог = new List<НайденнаяПокупка>();
        foreach (var строка in строки)
        {
            // Skips lines already inside the animals branch, lines whose article is missing, and
            // lines whose article is not an expense.
            if (имена.Contains(строка.СтатьяИд) || !расходы.TryGetValue(строка.СтатьяИд, out var расходная) || расходная.Тип != ТипСтатьи.Расход)
            {
                continue;
            }

            var текст = строка.Примечание ?? string.Empty;
            // Example: an operation with a single line whose note is "пауч" and whose operation
            // note is "Пятёрочка" is matched against "пауч Пятёрочка". With two lines, each line
            // is matched by its own note only.
            var собрано = строкПоОперации[строка.ОперацияИд] != 1
                ? текст
                : string.Join(" ", текст, строка.ПримечаниеЗаписи);
            var магазин = строка.МагазинИд is { } магИд
                ? магазины.GetValueOrDefault(магИд, string.Empty)
                : string.Empty;
            //// Сначала подбираем по тексту записи; магазин — только когда ни одно слово не подошло.
            var подбор = поСловам(собрано);
            // Set only when the words found nothing and a shop name exists. If the shop also fails
            // to match, the line is skipped, so a kept result with this flag was always found by
            // shop.
            var поМагазинСлучилось = подбор is null && магазин.Length > 0;
            if (поМагазинСлучилось)
            {
                подбор = поМагазину(магазин);
            }

            if (подбор is not { } найдено)
            {
                continue;
            }

            var (куда, слово) = найдено;
            var сумма = строка.Сумма;
            // Converts only when the base unit is known, the operation has a movement, and its
            // unit differs from the base. If `ВБазовой` returns null, the original amount is kept.
            if (базовая is { } баз && движения.TryGetValue(строка.ОперацияИд, out var ед) && ед != баз)
            {
                var пересчитано = курсы.ВБазовой(строка.Сумма, ед, строка.Дата);
                if (пересчитано is { } значение)
                {
                    // Rounds half away from zero, so 12.5 becomes 13 and -12.5 becomes -13.
                    сумма = (long)Math.Round(значение, MidpointRounding.AwayFromZero);
                }
            }

            // The description uses the line note if it is non-empty, otherwise the operation note,
            // and otherwise the current article name.
            var описание = текст.Length > 0
                ? текст
                : строка.ПримечаниеЗаписи ?? расходная.Название;

            итог.Add(new НайденнаяПокупка(
                строка.Ид,
                строка.ОперацияИд,
                строка.Дата,
                магазин,
                описание,
                сумма,
                расходная.Название,
                куда,
                расходы[куда].Название,
                слово,
                поМагазинСлучилось));
        }

        return итог;
    }

    /// <summary>Угадывает статью по одному названию товара; если слово не подошло — «Корм».</summary>
    public static (Guid Куда, string? Слово)? Угадать(КонтекстБазы база, string товар)
    {
        var ветка = СлужбаПитомцев.ВеткаЖивотные(база);
        if (ветка is null)
        {
            // `default` of a nullable tuple is null, so no branch means no guess at all.
            return default;
        }

        var подбор = new Подбор(Куда(база, ветка));
        var угадано = подбор.ПоСловам(товар ?? string.Empty);
        // When no word matches, the result falls back to the `Корм` article with a null word, so
        // callers can tell a fallback from a real match.
        return угадано is { } найдено ? (найдено.Куда, найдено.Слово) : (подбор.Куда[Корм], null);
    }

    /// <summary>
    /// Относит отмеченные покупки к выбранному питомцу — записывает в строку статью и проект — и
    /// переучивает сопоставитель по примечаниям изменённых строк.
    ///
    /// Идёт блоками по 300 строк, сохраняя каждый блок; всё делается в одной транзакции, если внешней нет.
    /// </summary>
    public static int Отнести(
        КонтекстБазы база,
        IEnumerable<НайденнаяПокупка> покупки,
        Guid? проектИд)
    {
        var коллекция = покупки.ToList();
        if (коллекция.Count == 0)
        {
            return 0;
        }

        using IDbContextTransaction? транзакция = база.Database.CurrentTransaction is null ? база.Database.BeginTransaction() : null;
        var изменено = 0;
        var примечания = new List<(string Текст, Guid КудаСтатьяИд)>();
        // Blocks of 300 bound how many ids go into one query and how many entities are tracked at
        // once.
        foreach (var блок in коллекция.Chunk(300))
        {
            var иды = блок.Select(п => п.РазбиениеИд).ToList();
            var строки = база.Разбиения.Where(р => иды.Contains(р.Ид)).ToDictionary(р => р.Ид);
            foreach (var покупка in блок)
            {
                // Lines that are gone or already tied to a project are skipped, so a repeated call
                // does not move them again. A line set here with a null project remains eligible
                // later.
                if (!строки.TryGetValue(покупка.РазбиениеИд, out var строка) || строка.ПроектИд != null)
                {
                    continue;
                }

                строка.СтатьяИд = покупка.КудаСтатьяИд;
                строка.ПроектИд = проектИд;
                // Notes are collected across all blocks so retraining runs once, after every block
                // is saved.
                if (!string.IsNullOrWhiteSpace(строка.Примечание))
                {
                    примечания.Add((строка.Примечание, покупка.КудаСтатьяИд));
                }

                изменено++;
            }

            база.SaveChanges();
            // Clearing the tracker after each save keeps the next block from carrying the previous
            // block's entities.
            база.ChangeTracker.Clear();
        }

        // Retraining runs before the commit, so its changes join the same transaction.
        new СлужбаИмпортаЧеков(база).ПереучитьПоЗаписи(примечания);
        транзакция?.Commit();
        return изменено;
    }

    /// <summary>
    /// Запоминает в словаре разбора сработавшие слова выбранных покупок — каждое своей статье — для
    /// выбранного питомца (или в общих правилах, когда питомца нет). Покупки, найденные по магазину,
    /// пропускаются. Возвращает добавленные слова.
    /// </summary>
    public static List<string> Запомнить(
        КонтекстБазы база,
        IEnumerable<НайденнаяПокупка> покупки,
        Guid? проектИд)
    {
        // Lines found by shop are dropped because their word comes from the shop name, not from
        // the purchase text.
        var слова = покупки.Where(п => !п.ПоМагазину).Select(п => (п.Слово, п.КудаСтатьяИд));
        return ЗапомнитьСлова(база, слова, проектИд);
    }

    /// <summary>
    /// То же запоминание, что <see cref="Запомнить"/>, но по заранее собранным парам
    /// «слово — куда относить».
    /// </summary>
    /// <remarks>
    /// Когда живых питомцев больше одного, общие слова вида «корм» или «для кошек» в правила
    /// конкретного питомца не записываются: они подходят любому из них.
    /// </remarks>
    public static List<string> ЗапомнитьСлова(
        КонтекстБазы база,
        IEnumerable<(string Слово, Guid КудаСтатьяИд)> слова,
        Guid? проектИд)
    {
        // Counts living pets that have a project. Only more than one such pet switches on the
        // filter below.
        var многоПитомцев = база.Питомцы.AsNoTracking()
            .Count(п => п.Выбытие == ВыбытиеПитомца.Жив && п.ПроектИд != null) > 1;
        // This set is `ДляКого` plus "корм", compared case-insensitively.
        var общие = ПравилаСтатей.Слова(
            "корм, для кошек, для котов, для котят, для кошачьего, для собак, для щенков, для животных, для птиц, для попугаев, для грызунов, для хомяков, для кроликов, для рыб, для черепах, д/кош, д/кот, д/соб, д/щен")
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // General words are dropped only for a pet-specific save when several pets exist. The rest
        // are grouped by target article and deduplicated ignoring case.
        var пары = слова
            .Where(с => !(проектИд is not null && многоПитомцев && общие.Contains(с.Слово)))
            .GroupBy(с => с.КудаСтатьяИд)
            .Select(г => (КудаСтатьяИд: г.Key, Слова: г.Select(с => с.Слово).Distinct(StringComparer.OrdinalIgnoreCase).ToList()))
            .Where(г => г.Слова.Count > 0)
            .ToList();
        if (пары.Count == 0)
        {
            return [];
        }

        var правила = ПравилаСтатей.Прочитать(база);
        var добавленные = new List<string>();
        foreach (var (статьяИд, новые) in пары)
        {
            // Looks for the first non-shop rule with the same article and the same project. A null
            // `проектИд` matches only general rules.
            var место = правила.FindIndex(п => !п.ПоМагазину && п.СтатьяИд == статьяИд && п.ПроектИд == проектИд);
            var прежние = место >= 0
                ? ПравилаСтатей.Слова(правила[место].Слова).ToHashSet(StringComparer.OrdinalIgnoreCase)
                : [];
            // Example: with an existing rule "пауч, корм" and new words "Корм" and "мнямс", only
            // "мнямс" is added.
            var новыеВПлане = новые.Where(с => !прежние.Contains(с)).ToList();
            if (новыеВПлане.Count == 0)
            {
                continue;
            }

            добавленные.AddRange(новыеВПлане);
            if (место >= 0)
            {
                // Existing rules keep their place and get the new words appended after a comma.
                правила[место] = правила[место] with { Слова = правила[место].Слова + ", " + string.Join(", ", новыеВПлане) };
            }
            else if (проектИд is null)
            {
                // A new general rule is appended at the end of the list.
                правила.Add(new ПравилоСтатьи(string.Join(", ", новыеВПлане), статьяИд, false, false, null));
            }
            else
            {
                //// Правило питомца ставим первым, чтобы оно срабатывало раньше общих.
                правила.Insert(0, new ПравилоСтатьи(string.Join(", ", новыеВПлане), статьяИд, false, false, проектИд));
            }
        }

        if (добавленные.Count > 0)
        {
            // The rules are written only when at least one word was actually added.
            ПравилаСтатей.Записать(база, правила, true, true);
        }

        return добавленные;
    }

    /// <summary>
    /// Статьи для каждой категории: неархивные дети ветки с тем же названием, а без такой — сама ветка.
    /// </summary>
    private static Dictionary<string, Guid> Куда(КонтекстБазы база, Статья ветка)
    {
        // Only direct, non-archived children are considered, so grandchildren never receive a
        // category.
        var дети = база.Статьи.AsNoTracking()
            .Where(х => х.РодительИд == ветка.Ид && !х.Архивная)
            .Select(х => new { х.Ид, х.Название })
            .ToList();
        // Example: if the branch has a child "Корм" but none named "Уход", `Уход` maps to the
        // branch id. If two children share a name, the first one read wins.
        return new[] { Корм, Ветеринар, Уход, Снаряжение }.ToDictionary(
            имя => имя,
            имя => дети.FirstOrDefault(д => д.Название == имя)?.Ид ?? ветка.Ид);
    }

    /// <summary>Категории покупок питомца и слова, по которым их узнают.</summary>
    private static readonly (string Категория, string Слова)[] Словарь =
    [
        (Корм, "whiskas, вискас, felix, феликс, kitekat, китекат, friskies, фрискис, sheba, шеба, purina, "
            + "пурина, pro plan, проплан, royal canin, роял канин, pedigree, педигри, chappi, чаппи, cesar, "
            + "hill's, hills, хиллс, acana, акана, orijen, monge, гурмэ, perfect fit, перфект фит, darling, "
            + "дарлинг, мнямс, grandorf, грандорф, farmina, фармина, vitakraft, витакрафт, fiory, фиори, "
            + "padovan, tetramin, деревенские лакомства, корм"),
        (Ветеринар, "ветаптек, ветклиник, ветеринар, от блох, frontline, фронтлайн, bravecto, бравекто, "
            + "nexgard, нексгард, simparica, симпарика, advantix, адвантикс, stronghold, стронгхолд, drontal, "
            + "дронтал, milbemax, мильбемакс, празицид, гамавит, фоспренил, катозал"),
        (Уход, "наполнит, когтерез, furminator, фурминатор, пуходерк"),
        (Снаряжение, "когтеточк, лежанк, поводок, ошейник, шлейк, намордник, переноска для, "
            + "аквариум, террариум"),
    ];

    /// <summary>
    /// Правила подбора по словам и по магазину, собранные один раз для всей пачки из статей категорий.
    /// </summary>
    private sealed class Подбор
    {
        /// <summary>
        /// Each `Словарь` entry becomes its own rule, so each category can be tested separately and
        /// in order.
        /// </summary>
        private readonly List<ПравилоСтатьи> _словарь;
        private readonly ПравилоСтатьи _дляКого;
        private readonly ПравилоСтатьи _кормСлова;
        private readonly ПравилоСтатьи _уходСлова;
        private readonly ПравилоСтатьи _зоо;
        private readonly ПравилоСтатьи _вет;

        public Подбор(Dictionary<string, Guid> куда)
        {
            Куда = куда;
            _словарь = Словарь
                .Select(с => new ПравилоСтатьи(с.Слова, куда[с.Категория], false, false, null)).ToList();
            _дляКого = new ПравилоСтатьи(ДляКого, куда[Снаряжение], false, false, null);
            _кормСлова = new ПравилоСтатьи(КормСлова, куда[Корм], false, false, null);
            _уходСлова = new ПравилоСтатьи(УходСлова, куда[Уход], false, false, null);
            _зоо = new ПравилоСтатьи(Зоомагазины, куда[Корм], false, false, null);
            _вет = new ПравилоСтатьи(Ветклиники, куда[Ветеринар], false, false, null);
        }

        public Dictionary<string, Guid> Куда { get; }

        /// <summary>
        /// Returns null for blank text. Otherwise it tries each category rule in order and then the
        /// `ДляКого` fallback, returning the target article and the word that fired.
        /// </summary>
        public (Guid Куда, string Слово)? ПоСловам(string текст)
        {
            if (string.IsNullOrWhiteSpace(текст))
            {
                return null;
            }

            foreach (var словарь in _словарь)
            {
                // Each call passes a single rule and a single text, so the word returned belongs
                // to that one category.
                if (ПравилаСтатей.Подобрать([словарь], [текст]) is { } сработало)
                {
                    return (словарь.СтатьяИд, сработало.Слово);
                }
            }

            //// «Для кого» без марки: корм или уход — по товарным словам, иначе снаряжение.
            if (ПравилаСтатей.Подобрать([_дляКого], [текст]) is { } отклик)
            {
                // The returned word is the `ДляКого` phrase, not the product word. For a text that
                // matches "для кошек" and "пауч", the result is `Корм` with "для кошек".
                if (ПравилаСтатей.Подобрать([_кормСлова], [текст]) is not null)
                {
                    return (Куда[Корм], отклик.Слово);
                }

                return ПравилаСтатей.Подобрать([_уходСлова], [текст]) is not null
                    ? (Куда[Уход], отклик.Слово)
                    : (Куда[Снаряжение], отклик.Слово);
            }

            return null;
        }

        public (Guid Куда, string Слово)? ПоМагазину(string где)
        {
            // Vet names are tested first, so a shop matching both lists counts as `Ветеринар`, and
            // a zoo-shop match always lands on `Корм`.
            if (ПравилаСтатей.Подобрать([_вет], [где]) is { } вет)
            {
                return (Куда[Ветеринар], вет.Слово);
            }

            return ПравилаСтатей.Подобрать([_зоо], [где]) is { } зоо ? (Куда[Корм], зоо.Слово) : null;
        }
    }
}
