/*
 * Turns one incoming messenger message into a reply, and usually into a record waiting in the
 * program's inbox. Обработать routes each message: senders without a binding can only bind,
 * attached files go to the satellite queue, and button payloads go to Кнопка or, with the "мини:"
 * prefix, to the mini-window handlers. Anything else is a command or free text parsed into a
 * draft. Drafts are stored through _черновики, which is built on the same queue as the files.
 * Later buttons find a draft by id and may change or cancel it only while its fate is still
 * ВоВходящих. Currency digits and symbol are read from the database again on every call through
 * Валюта.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using CybeRio.Data.Спутник;

namespace CybeRio.Data.Мессенджер;

/// <summary>
/// Разговор бота: что прислали, какой счёт знает отправителя, что в ответ.
/// Записи уходят в очередь спутника и ждут во «Входящих» программы, как чек и показания счётчиков.
/// </summary>
public sealed class ОбработчикБота {
    /// <summary>
    /// Messenger tag used to look up bindings and stamped into every draft. It is also the account
    /// name when no account resolves, and part of the names of queued readings files.
    /// </summary>
    private readonly string _мессенджер;
    private readonly ОчередьСпутника _очередь;
    /// <summary>
    /// Draft store built over the same queue, so drafts typed by hand and files sent as attachments
    /// end up in one inbox.
    /// </summary>
    private readonly ЧерновикиБота _черновики;

    public ОбработчикБота(string мессенджер, ОчередьСпутника очередь) {
        _мессенджер = мессенджер;
        _очередь = очередь;
        _черновики = new ЧерновикиБота(_очередь);
    }

    /// <summary>Сколько статей показывать на кнопках выбора статьи.</summary>
    private const int НаСтранице = 6;

    /// <summary>Откроется ли у бота окно записи: знает ли продукт адрес этой формы для мессенджера.</summary>
    public bool ЕстьМини { get; init; }

    /// <summary>Ответ на одно сообщение: привязка, файлы, кнопка, данные окна или запись.</summary>
    public ОтветБота Обработать(КонтекстБазы база, СообщениеБоту с, DateTime сейчасUtc) {
        // The order of checks matters. Only a bound sender gets past the first test. Files are
        // handled before actions and text, so a caption sent with a file is never parsed as a
        // record.
        ПривязкаТелефона? кто = ПривязкиБота.Найти(база, _мессенджер, с.ОтКого);
        if (кто is null) return Привязать(база, с, сейчасUtc);
        if (с.Файлы.Count > 0) return Файлы(с, ПривязкиБота.Участник(база, кто));

        if (с.Действие is { Length: > 0 } действие) {
            // The rest after "мини:" is the JSON sent by the mini window. All other payloads are
            // "verb:draftId[:arg]" strings for Кнопка.
            if (действие.StartsWith("мини:", StringComparison.Ordinal)) return Мини(база, кто, с, действие["мини:".Length..], сейчасUtc);
            return Кнопка(база, кто, с, действие, сейчасUtc);
        }
        // Normalises the text before matching, e.g. "/Меню!" becomes "меню". Mixed-case input and
        // trailing dots or exclamation marks still match.
        string команда = с.Текст.Trim().TrimStart('/').TrimEnd('.', '!').ToLowerInvariant();
        // With a mini window, "форма" returns a button carrying the form snapshot. Without one,
        // "форма" falls through to the general help reply below.
        if (команда is "форма" or "открыть форму" && ЕстьМини) {
            return new ОтветБота(с.ОтКого,
                "📱 Кнопка ниже открывает окно программы прямо здесь: запись со статьёй, счётом и питомцем, " +
                "вес, показания. Или пишите как есть: «кофе 250».",
                [[new КнопкаБота("📱 Открыть форму", "форма") { ХэшМини = СнимокДляМини.ДляФормы(база, ПривязкиБота.СуммыВключены(база), кто.СчётИд) }]]);
        }
        // When ЕстьМини is true, "форма" is caught above, so here it only matches when no mini
        // window exists. The form snapshot is attached only when the window exists.
        if (команда is "форма" or "меню" or "помощь" or "начать" or "start") return new ОтветБота(с.ОтКого,
            ЕстьМини
                ? "📱 «Форма» внизу открывает окно программы прямо здесь: запись со статьёй, счётом и питомцем, " +
                  "вес, показания. Или пишите как есть: «кофе 250»."
                : "Пишите как есть: «кофе 250», «вчера такси 430», «+85000 зарплата», «перевод 5000 карта наличные».", null, true) {
                ХэшФормы = ЕстьМини ? СнимокДляМини.ДляФормы(база, ПривязкиБота.СуммыВключены(база), кто.СчётИд) : null,
            };
        // «проба формы 42»: ссылка мини-приложения с данными из базы, чтобы измерить, сколько за ней умещается.
        Match проба = Regex.Match(с.Текст.Trim(), @"^проба\s+формы[.!]?\s*(\d+)?[.!]?$", RegexOptions.IgnoreCase);
        // The pattern accepts "проба формы", "Проба формы 42", "проба формы. 42!" and so on,
        // ignoring case. The number is optional.
        if (проба.Success) {
            if (!ЕстьМини) return new ОтветБота(с.ОтКого,
                "Мини-приложение для этого мессенджера пока не подключено — пишите сообщением: «кофе 250».");
            // A missing number, or one too long for int, gives 0. Larger values are capped: "проба
            // формы 250000" asks for 100 000.
            int держать = проба.Groups[1].Success && int.TryParse(проба.Groups[1].Value, out int n) ? Math.Min(n, 100_000) : 0;
            string хэш = СнимокДляМини.Хэш(база, держать);
            return new ОтветБота(с.ОтКого, $"Проба мини-приложения: данные в ссылке — {хэш.Length} знаков. Нажмите кнопку.",
                [[new КнопкаБота("📱 Открыть пробу", "мини-проба") { ХэшМини = хэш }]]);
        }
        // Text that is neither a command nor a probe is treated as a record such as «кофе 250».
        return Записать(база, кто, с, сейчасUtc);
    }

    /// <summary>Имя того, чья запись: владелец счёта, иначе участник привязки, иначе имя из привязки.</summary>
    private static string ИмяКто(КонтекстБазы база, ПривязкаТелефона привязка, Guid? счётИд) {
        // The owner of the given account wins. The binding's participant is used only when there
        // is no account id or the account has no owner.
        Guid? участник = (счётИд is { } сид ? ЧейСчёт.Чей(база, сид) : null) ?? ПривязкиБота.Участник(база, привязка);
        // If no participant id resolves, or the id is not in the table, the name stored in the
        // binding is used.
        if (участник is { } у && база.Участники.AsNoTracking().FirstOrDefault(х => х.Ид == у) is { } найден)
            return найден.Название;
        return привязка.Имя;
    }

    /// <summary>Данные окна мини-приложения, пришедшие с телефона: запись, вес или показание.</summary>
    private ОтветБота Мини(КонтекстБазы база, ПривязкаТелефона кто, СообщениеБоту с, string данные, DateTime сейчасUtc) {
        System.Text.Json.Nodes.JsonNode? тело = null;
        // Malformed JSON is swallowed and тело stays null. Every field then reads as empty, and
        // the switch falls to the default echo reply.
        try { тело = System.Text.Json.Nodes.JsonNode.Parse(данные); } catch (System.Text.Json.JsonException) { }
        // Only string JSON values are read, trimmed. Numbers, objects or missing keys give an
        // empty string, so callers treat them like blank form fields.
        string Поле(string ключ) => тело?[ключ] is System.Text.Json.Nodes.JsonValue v && v.TryGetValue(out string? t) ? t.Trim() : string.Empty;
        // Field "т" selects the handler. An unknown or empty type echoes the raw data back as a
        // probe reply.
        return Поле("т") switch {
            "з" => ЗаписьИзФормы(база, кто, с, Поле, сейчасUtc),
            "вес" => ВесИзФормы(база, с, Поле),
            "пок" => ПоказаниеИзФормы(база, кто, с, Поле),
            _ => new ОтветБота(с.ОтКого, "📱 Проба мини-приложения дошла до программы: " + данные),
        };
    }

    /// <summary>Запись со статьёй, счётом и субсчётом из окна — то же, что прислать её сообщением, с заранее выбранной статьёй.</summary>
    private ОтветБота ЗаписьИзФормы(КонтекстБазы база, ПривязкаТелефона кто, СообщениеБоту с,
        Func<string, string> поле, DateTime сейчасUtc) {
        (int знаков, string символ) = Валюта(база);
        // Any value of "в" other than "д" or "п", including an empty one, makes an expense.
        ВидЗаписиБота вид = поле("в") switch { "д" => ВидЗаписиБота.Доход, "п" => ВидЗаписиБота.Перевод, _ => ВидЗаписиБота.Расход };
        // A dot is turned into a comma before parsing, so "1250.50" and "1250,50" read the same. A
        // zero or negative amount is rejected.
        if (!Деньги.Разобрать(поле("с").Replace('.', ','), знаков, out long сумма) || сумма <= 0)
            return new ОтветБота(с.ОтКого, $"Сумма не понята: «{поле("с")}». Впишите её в форме числом: «250» или «1250,50».");
        // The message's local time supplies the time of day for the draft and the fallback date.
        DateTime местный = с.КогдаUtc.ToLocalTime();
        // Only an exact yyyy-MM-dd date is taken from the form. Anything else uses the local date
        // of the message.
        DateOnly дата = DateOnly.TryParseExact(поле("д"), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out DateOnly д) ? д : DateOnly.FromDateTime(местный);
        string статья = поле("ст"), счётИмя = поле("сч");
        // The default account is the bound one if it exists and is not archived. Otherwise it is
        // the first of ХодовыеСчета. It may be null when neither resolves.
        СчётДляБота? счёт = кто.СчётИд is { } с0 && база.Счета.AsNoTracking().FirstOrDefault(х => х.Ид == с0 && !х.Архивный) is Счёт бо
            ? new СчётДляБота(бо.Ид, бо.Название) : ПодборДляБота.ХодовыеСчета(база, 1).FirstOrDefault();
        // An account named in the form overrides the default account.
        СчётДляБота? счётУчёта = ПодборДляБота.СчётПоСлову(база, счётИмя) ?? счёт;
        string? кудаИмя = null;
        if (вид == ВидЗаписиБота.Перевод) {
            string куда = поле("ск");
            СчётДляБота? кудаСч = ПодборДляБота.СчётПоСлову(база, куда);
            // A transfer needs both accounts resolved and different. A transfer from an account to
            // itself is refused.
            if (счётУчёта is null || кудаСч is null || счётУчёта.Ид == кудаСч.Ид)
                return new ОтветБота(с.ОтКого, "Для перевода выберите в форме два разных счёта — откуда и куда.");
            кудаИмя = кудаСч.Название;
        }
        // статья: выбранная в окне по точному имени, иначе угаданная так же, как при записи сообщением
        string статьяИмя = string.Empty, угадано = string.Empty;
        // Income matches income categories. Expense matches expense categories; for transfers the
        // type is unused because they skip categories.
        ТипСтатьи тип = вид == ВидЗаписиБота.Доход ? ТипСтатьи.Доход : ТипСтатьи.Расход;
        if (вид != ВидЗаписиБота.Перевод) {
            // Exact name match ignoring case, done in memory after AsEnumerable. Only non-archived
            // categories of this type or of type Обе count.
            if (статья.Length > 0 && база.Статьи.AsNoTracking().Where(х => !х.Архивная && (х.Тип == тип || х.Тип == ТипСтатьи.Обе))
                .AsEnumerable().FirstOrDefault(х => string.Equals(х.Название, статья, StringComparison.OrdinalIgnoreCase)) is Статья точно) {
                статьяИмя = точно.Название;
            } else if (ПодборДляБота.Статья(база, статья.Length > 0 ? статья + " " + поле("п") : поле("п"),
                    вид, сумма, дата, счётУчёта?.Название ?? string.Empty) is СтатьяДляБота н) {
                статьяИмя = н.Название; угадано = н.Почему;
            }
        }
        // A name that matches a person or pet yields that subaccount's name. If that lookup gives
        // nothing, the raw text from the form is kept as the project.
        string? проект = поле("пр") is { Length: > 0 } пр ? ПроектДляКого(база, пр) ?? пр : null;
        // The draft text is the note, or the category field when the note is empty. Field "г" is
        // stored only when non-empty.
        ЧерновикБота черновик = _черновики.Положить(new ЧерновикБота(
            ЧерновикиБота.НовыйИд(), _мессенджер, с.ОтКого, ИмяКто(база, кто, счётУчёта?.Ид),
            вид, сумма, дата, местный.ToString("HH:mm"),
            поле("п").Length > 0 ? поле("п") : поле("ст"), статьяИмя, счётУчёта?.Название ?? _мессенджер, кудаИмя,
            string.Empty, сейчасUtc, проект, поле("г") is { Length: > 0 } дг ? дг : null), знаков);
        // Without a category the draft is already in the inbox. The reply offers the first page of
        // category buttons.
        if (вид != ВидЗаписиБота.Перевод && статьяИмя.Length == 0)
            return new ОтветБота(с.ОтКого, $"📱 {Строка(черновик, знаков, символ)} — статью не угадал, выберите. " +
                $"Запись уже во «Входящих».", КнопкиСтатей(база, черновик, 0));
        return new ОтветБота(с.ОтКого, $"📱 {Строка(черновик, знаков, символ)}" +
            (угадано.Length > 0 ? "\nСтатья — " + угадано + "." : string.Empty) + "\nВо «Входящих» программы.",
            КнопкиЗаписи(черновик));
    }

    /// <summary>Вес питомца из окна записывается сразу, без «Входящих».</summary>
    private static ОтветБота ВесИзФормы(КонтекстБазы база, СообщениеБоту с, Func<string, string> поле) {
        string кто = поле("кто");
        // Only pets whose Выбытие is Местное are searched, ordered by Роль. The first name match
        // ignoring case is taken.
        if (база.Питомцы.AsNoTracking().Where(п => п.Выбытие == ВыбытиеПитомца.Местное).OrderBy(п => п.Роль)
            .AsEnumerable().FirstOrDefault(п => string.Equals(п.Название, кто, StringComparison.OrdinalIgnoreCase)) is not { } питомец)
            return new ОтветБота(с.ОтКого, $"Питомца «{кто}» в программе нет — выберите его в форме из списка.");
        // Whether this pet's species is weighed in grams affects both parsing and display.
        bool вГраммах = ВидыПитомцев.Найти(питомец.Вид).ВГраммах;
        // The latest recorded weight in grams, or null if none, is passed to РазобратьВес together
        // with the typed value.
        long? вчера = база.ВесПитомцев.AsNoTracking().Where(в => в.ПитомецИд == питомец.Ид)
            .OrderByDescending(в => в.Дата).Select(в => (long?)в.Граммы).FirstOrDefault();
        if (!СлужбаПитомцев.РазобратьВес(поле("з"), вГраммах, вчера, out long граммы))
            return new ОтветБота(с.ОтКого, $"Вес не понят: «{поле("з")}». Впишите числом: «4,8» (кг) или «38 г».");
        DateOnly дата = DateOnly.FromDateTime(с.КогдаUtc.ToLocalTime());
        var служба = new СлужбаПитомцев(база);
        // Weight is written directly through СлужбаПитомцев with the source label, not through the
        // queue.
        ИтогЗаписи итог = служба.ЗаписатьВес(питомец.Ид, дата, граммы, "мини-приложение");
        if (!итог.Удалось)
            return new ОтветБота(с.ОтКого, "Вес не записался: " + string.Join(" ", итог.Возражения.Select(в => в.Текст)));
        return new ОтветБота(с.ОтКого,
            $"⚖️ {питомец.Название} — {(граммы >= 1000 && (!вГраммах || граммы >= 10_000) ? ((decimal)граммы / 1000).ToString("0.###").Replace('.', ',') + " кг" : граммы + " г")}, " +
            $"записано на {дата:dd.MM}.");
    }

    /// <summary>Показание счётчика или машины из окна: файл показаний кладётся во «Входящие», как от спутника.</summary>
    private ОтветБота ПоказаниеИзФормы(КонтекстБазы база, ПривязкаТелефона кто, СообщениеБоту с, Func<string, string> поле) {
        string имя = поле("что");
        // Meters are searched before cars, so a meter wins when both have the same name. Archived
        // ones are skipped, and names match ignoring case.
        Guid? id = база.Счётчики.AsNoTracking().Where(х => !х.Архивный)
            .AsEnumerable().FirstOrDefault(х => string.Equals(х.Название, имя, StringComparison.OrdinalIgnoreCase))?.Ид
            ?? база.Машины.AsNoTracking().Where(х => !х.Архивная)
            .AsEnumerable().FirstOrDefault(х => string.Equals(х.Название, имя, StringComparison.OrdinalIgnoreCase))?.Ид;
        if (id is null) return new ОтветБота(с.ОтКого, $"Счётчика или машины «{имя}» в программе нет — выберите в форме из списка.");
        // Spaces are stripped and a comma becomes a dot before an invariant parse. For example, "1
        // 234,5" gives 1234.5. Negative readings are rejected.
        if (!decimal.TryParse(поле("з").Replace(" ", string.Empty).Replace(',', '.'),
                System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal показание) || показание < 0)
            return new ОтветБота(с.ОтКого, $"Показание не понято: «{поле("з")}». Впишите числом, как на табло.");
        DateOnly дата = DateOnly.FromDateTime(с.КогдаUtc.ToLocalTime());
        // Builds a readings file in the satellite format with one reading. It is labelled with the
        // source and the binding's name.
        string файл = ФайлПоказанийСпутника.Собрать(
            [new ПоказаниеСпутника(Guid.NewGuid(), id.Value, дата, показание, false, $"мини-приложение · {кто.Имя}")]);
        // Six hex characters of a fresh Guid keep file names apart when several readings share the
        // same messenger, name and date.
        _очередь.Положить([($"Показания — {_мессенджер} {кто.Имя} {дата:yyyy-MM-dd} {Guid.NewGuid().ToString("N")[..6]}.txt",
            System.Text.Encoding.UTF8.GetBytes(файл))]);
        // Formatted with ru-RU, so the decimal separator in the reply is a comma.
        return new ОтветБота(с.ОтКого, $"📟 «{имя}» — {показание.ToString(System.Globalization.CultureInfo.GetCultureInfo("ru-RU"))}: во «Входящих» программы.");
    }

    /// <summary>Присланные файлы и снимки кладутся во «Входящие» спутника.</summary>
    private ОтветБота Файлы(СообщениеБоту с, Guid? прислал) {
        var ответы = new List<string>();
        foreach (ФайлБота ф in с.Файлы) {
            // A file without a body is reported with its Беда text and skipped. Other files in the
            // same message still go through.
            if (ф.Тело is null) { ответы.Add($"✕ «{ф.Имя}» не принят: {ф.Беда}."); continue; }
            // Each file is queued alone, and Single expects exactly one inbox entry back. The
            // entry's Вид chooses the reply line.
            ВходящийФайл положено = _очередь.Положить([(ф.Имя, ф.Тело)], прислал).Single();
            ответы.Add(положено.Вид switch {
                ВидВходящего.Чек => ф.Снимок
                    ? "🧾 Снимок чека — во «Входящих»: программа распознает его в мастере чеков. Длинный чек надёжнее присылать файлом — без сжатия."
                    : "🧾 Чек «" + ф.Имя + "» — во «Входящих».",
                ВидВходящего.Показания => "🔢 Показания «" + ф.Имя + "» — во «Входящих».",
                ВидВходящего.Пакет => "📦 Пакет обмена «" + ф.Имя + "» — во «Входящих».",
                ВидВходящего.Записи => "✍️ Записи «" + ф.Имя + "» — во «Входящих».",
                _ => "📄 «" + ф.Имя + "» — во «Входящих»: мастер выписки узнает банк по файлу."
            });
        }
        // The hint about the program banner is added only when at least one file was accepted.
        if (ответы.Any(л => !л.StartsWith('✕'))) ответы.Add("В программе — плашка «С телефона ждут разбора» → «Посмотреть».");
        return new ОтветБота(с.ОтКого, string.Join("\n", ответы));
    }

    /// <summary>Телефон ещё не привязан: если прислали свежий код, привязка состоится — иначе совет привязаться.</summary>
    private ОтветБота Привязать(КонтекстБазы база, СообщениеБоту с, DateTime сейчасUtc) {
        // Null when no binding code is active at this moment. In that case any text gets the
        // advice below.
        string? код = ПривязкиБота.ДействующийКод(база, сейчасUtc);
        // The trimmed message must equal the code exactly. Anything else, including the code
        // inside a longer text, is not accepted.
        if (код is not null && с.Текст.Trim() == код) {
            ПривязкаТелефона кто = ПривязкиБота.Привязать(база, _мессенджер, с.ОтКого, с.Имя, сейчасUtc);
            Guid? счётИд = кто.СчётИд;
            // Shows "—" when the new binding has no account or its account is not found.
            string счётИмя = счётИд is null
                ? "—"
                : база.Счета.AsNoTracking().Where(х => х.Ид == счётИд).Select(х => х.Название).FirstOrDefault() ?? "—";
            return new ОтветБота(с.ОтКого,
                $"Готово, {кто.Имя}: телефон привязан. Пишите траты как есть — «кофе 250», «вчера такси 430», «+85000 зарплата»" +
                (ЕстьМини ? ". Или напишите «форма» — бот пришлёт кнопку окна для записи: статьи, счета и питомцы кнопками, чек по QR-коду. "
                    : ". ") +
                $"Счёт из коробки — «{счётИмя}», его можно поменять в программе. Записи ждут во «Входящих» программы.", null, true) {
                ХэшФормы = ЕстьМини ? СнимокДляМини.ДляФормы(база, ПривязкиБота.СуммыВключены(база), кто.СчётИд) : null,
            };
        }
        // Unbound senders get only this advice. Nothing they send is queued.
        return new ОтветБота(с.ОтКого,
            "Этот бот записывает траты в программу «Домашние финансы» — только с привязанных телефонов. " +
            "Код привязки — в программе: «Настройки» → «Телефон через мессенджер». Отправьте его сюда одним сообщением.");
    }

    private ОтветБота Записать(КонтекстБазы база, ПривязкаТелефона кто, СообщениеБоту с, DateTime сейчасUtc) {
        (int знаков, string символ) = Валюта(база);
        DateTime местный = с.КогдаUtc.ToLocalTime();
        // Relative words are resolved against the message's local date. On failure, the parser's
        // reason becomes the reply text.
        ПонятоеСообщение? разбор = РазборСообщения.Разобрать(с.Текст, DateOnly.FromDateTime(местный), знаков, out string причина);
        if (разбор is null) return new ОтветБота(с.ОтКого, причина);

        // Same default-account rule as the window: bound and not archived, otherwise the first
        // ХодовыеСчета entry.
        СчётДляБота? привязанный = кто.СчётИд is { } сид && база.Счета.AsNoTracking().FirstOrDefault(х => х.Ид == сид && !х.Архивный) is { } с0
            ? new СчётДляБота(с0.Ид, с0.Название)
            : ПодборДляБота.ХодовыеСчета(база, 1).FirstOrDefault();
        СчётДляБота? счётУчёта = привязанный;
        string? кудаИмя = null;
        if (разбор.Вид == ВидЗаписиБота.Перевод) {
            // The source account falls back to the bound one, but the target must be named in the
            // text.
            СчётДляБота? откуда = ПодборДляБота.СчётПоСлову(база, разбор.Откуда) ?? привязанный;
            СчётДляБота? куда = ПодборДляБота.СчётПоСлову(база, разбор.Куда);
            // On failure the reply lists up to eight accounts as examples.
            if (откуда is null || куда is null || откуда.Ид == куда.Ид)
                return new ОтветБота(с.ОтКого, $"Не понял, с какого счёта на какой. Напишите так: «перевод 5000 карта наличные». " +
                    $"Счета: {string.Join(", ", ПодборДляБота.ХодовыеСчета(база, 8).Select(х => $"«{х.Название}»"))}.");
            счётУчёта = откуда;
            кудаИмя = куда.Название;
        }
        // The guess uses the source account's name, so the same text may get a different category
        // on a different account.
        СтатьяДляБота? статья = ПодборДляБота.Статья(база, разбор.Текст, разбор.Вид, разбор.Сумма, разбор.Дата, счётУчёта?.Название ?? string.Empty);
        // Transfers never get a project. Other records take one from a single-word name of a
        // person or pet found in the raw text.
        string? проект = разбор.Вид == ВидЗаписиБота.Перевод ? null : ПроектПоСлову(база, с.Текст);
        ЧерновикБота черновик = _черновики.Положить(new ЧерновикБота(
            ЧерновикиБота.НовыйИд(), _мессенджер, с.ОтКого, ИмяКто(база, кто, счётУчёта?.Ид),
            разбор.Вид, разбор.Сумма, разбор.Дата, местный.ToString("HH:mm"),
            разбор.Текст, статья?.Название ?? string.Empty, счётУчёта?.Название ?? _мессенджер, кудаИмя, string.Empty,
            сейчасUtc, проект, null), знаков);
        // A missing category does not stop the record. It is queued and the user is offered
        // category buttons.
        if (разбор.Вид != ВидЗаписиБота.Перевод && статья is null)
            return new ОтветБота(с.ОтКого, $"{Строка(черновик, знаков, символ)} — статью не угадал, выберите. " +
                $"Запись уже во «Входящих»; не выберете — спросит программа.", КнопкиСтатей(база, черновик, 0));
        return new ОтветБота(с.ОтКого,
            Строка(черновик, знаков, символ) + (статья?.Почему is { Length: > 0 } почему ? "\nСтатья — " + почему + "." : string.Empty) +
            "\nВо «Входящих» программы.", КнопкиЗаписи(черновик));
    }

    /// <summary>Люди семьи и питомцы, у которых есть свой субсчёт: имя и субсчёт.</summary>
    private static List<(string Строка, Guid Ид)> ДляКого(КонтекстБазы база) => [
        .. база.ЛюдиСемьи.AsNoTracking().Where(ч => !ч.Архивный && ч.ПроектИд != null).OrderBy(ч => ч.Роль).ThenBy(ч => ч.Порядок)
        .Select(ч => new ValueTuple<string, Guid>(ч.Название, ч.ПроектИд!.Value)),
        .. база.Питомцы.AsNoTracking().Where(п => п.Выбытие == ВыбытиеПитомца.Местное && п.ПроектИд != null && (п.Роль == РольПитомца.Домашний || п.Роль == РольПитомца.Подросший))
        .OrderBy(п => п.Роль).Select(п => new ValueTuple<string, Guid>(п.Название, п.ПроектИд!.Value)),
    ];

    /// <summary>Субсчёт по точному имени человека или питомца — для записи из окна.</summary>
    private static string? ПроектДляКого(КонтекстБазы база, string имя) {
        // Stops at the first name match ignoring case. It returns null if that subaccount is
        // closed, without trying later matches.
        foreach ((string назв, Guid проект) in ДляКого(база))
            if (string.Equals(назв, имя.Trim(), StringComparison.OrdinalIgnoreCase))
                return база.Проекты.AsNoTracking().Where(х => х.Ид == проект && х.Открыт).Select(х => х.Название).FirstOrDefault();
        return null;
    }

    /// <summary>Субсчёт того из людей семьи или питомцев, чьё имя (одним словом) названо в тексте.</summary>
    private static string? ПроектПоСлову(КонтекстБазы база, string текст) {
        // Lowercase word set of the text, split on spaces and punctuation including guillemets.
        var слова = текст.Split([' ', ',', '.', '!', '?', ':', ';', '«', '»', '"', '(', ')'], StringSplitOptions.RemoveEmptyEntries)
            .Select(с => с.ToLowerInvariant()).ToHashSet();
        foreach ((string имя, _) in ДляКого(база))
            if (!имя.Contains(' ') && слова.Contains(имя.ToLowerInvariant())) return ПроектДляКого(база, имя);
        return null;
    }

    /// <summary>«кофе 250»: первая запись сразу уходит во «Входящие», статью и счёт можно поменять кнопками с того же сообщения.</summary>
    private ОтветБота Кнопка(КонтекстБазы база, ПривязкаТелефона кто, СообщениеБоту с, string действие, DateTime сейчасUtc) {
        (int знаков, string символ) = Валюта(база);

        // Hint buttons only return sample phrases. The transfer hint lists up to eight accounts.
        if (действие is "подсказка:расход" or "подсказка:доход" or "подсказка:перевод")
            return new ОтветБота(с.ОтКого, действие == "подсказка:перевод"
                ? "Напишите: «перевод 5000 карта наличные» — с какого счёта на какой. " +
                    $"Счета: {string.Join(", ", ПодборДляБота.ХодовыеСчета(база, 8).Select(х => $"«{х.Название}»"))}."
                : действие == "подсказка:доход"
                ? "Напишите доход с плюсом: «+85000 зарплата», «+1200 кешбэк»."
                : "Напишите трату одним сообщением: «кофе 250», «продукты 1 250,50», «вчера такси 430».");
        if (действие == "последние") return Последние(с, знаков, символ);
        if (действие == "можно") return Можно(база, с, знаков, символ, сейчасUtc);

        // Payloads are "verb:draftId[:arg]". A missing draft, or one owned by another sender, is
        // treated as a stale button.
        string[] части = действие.Split(':');
        if (части.Length < 2 || _черновики.Найти(части[1]) is not { } черновик || черновик.ОтКого != с.ОтКого)
            return new ОтветБота(с.ОтКого,
                "Эта кнопка уже не действует. Напишите, например: «кофе 250», «+85000 зарплата», " +
                "«вчера такси 430» или «перевод 5000 карта наличные».");
        // Changes require the draft still to be in the inbox; the "when здесь" guards enforce
        // this. Cancel is not guarded because Отменить itself reports failure.
        bool здесь = _черновики.Судьба(черновик) == СудьбаЧерновика.ВоВходящих;

        switch (части[0]) {
            case "отмена":
                return _черновики.Отменить(черновик)
                    ? new ОтветБота(с.ОтКого, $"Отменено: {Строка(черновик, знаков, символ)}.")
                    : new ОтветБота(с.ОтКого, "Эта запись уже разобрана в программе — поправьте её там.");

            case "статьи" when здесь: {
                // The third part is the page offset. It defaults to 0 when missing or not a
                // number.
                int со = части.Length > 2 && int.TryParse(части[2], out int n) ? n : 0;
                return new ОтветБота(с.ОтКого, $"Статья для {Строка(черновик, знаков, символ)}:", КнопкиСтатей(база, черновик, со));
            }
            // The category id must parse and exist. Archived categories are not filtered out here.
            case "статья" when здесь && части.Length > 2 && Guid.TryParse(части[2], out Guid ид)
                && база.Статьи.AsNoTracking().FirstOrDefault(х => х.Ид == ид) is { } статья: {
                // Edits a copy made with "with". Изменить returns false once the program has
                // processed the record.
                ЧерновикБота новый = черновик with { Статья = статья.Название };
                return _черновики.Изменить(новый, знаков)
                    ? new ОтветБота(с.ОтКого, Строка(новый, знаков, символ) + "\nВо «Входящих» программы.", КнопкиЗаписи(новый))
                    : new ОтветБота(с.ОтКого, "Эта запись уже разобрана в программе — поправьте её там.");
            }
            // Up to six common accounts, two buttons per row, each carrying the draft id and
            // account id.
            case "счета" when здесь: {
                List<IReadOnlyList<КнопкаБота>> ряды = [];
                ряды.AddRange(ПодборДляБота.ХодовыеСчета(база, 6).Chunk(2)
                    .Select(ряд => (IReadOnlyList<КнопкаБота>)ряд.Select(х => new КнопкаБота(х.Название, $"счёт:{черновик.Ид}:{х.Ид}")).ToList()));
                return new ОтветБота(с.ОтКого, $"Счёт для {Строка(черновик, знаков, символ)}:", ряды);
            }
            case "счёт" when здесь && части.Length > 2 && Guid.TryParse(части[2], out Guid счётИд)
                && база.Счета.AsNoTracking().FirstOrDefault(х => х.Ид == счётИд) is { } счёт: {
                // Changing the account also recomputes Кто, since the owner name follows the
                // account.
                ЧерновикБота новый = черновик with { Счёт = счёт.Название, Кто = ИмяКто(база, кто, счёт.Ид) };
                return _черновики.Изменить(новый, знаков)
                    ? new ОтветБота(с.ОтКого, Строка(новый, знаков, символ) + "\nВо «Входящих» программы.", КнопкиЗаписи(новый))
                    : new ОтветБота(с.ОтКого, "Эта запись уже разобрана в программе — поправьте её там.");
            }
            // Reached by unknown verbs or failed guards. The text depends on whether the draft is
            // still in the inbox.
            default:
                return new ОтветБота(с.ОтКого, здесь
                    ? "Эта кнопка уже не действует. Напишите, например: «кофе 250», «+85000 зарплата», «вчера такси 430» или «перевод 5000 карта наличные»."
                    : "Эта запись уже разобрана в программе — поправьте её там.");
        }
    }

    private ОтветБота Последние(СообщениеБоту с, int знаков, string символ) {
        // Up to five latest drafts from this messenger and sender. Each line shows whether it is
        // still in the inbox.
        List<ЧерновикБота> записи = _черновики.Последние(_мессенджер, с.ОтКого, 5);
        return записи.Count == 0
            ? new ОтветБота(с.ОтКого, "Записей отсюда пока нет. Напишите, например: «кофе 250», «+85000 зарплата», «вчера такси 430» или «перевод 5000 карта наличные».")
            : новыйОтвет(записи, знаков, символ);

        ОтветБота новыйОтвет(List<ЧерновикБота> строки, int k, string сим) => new(с.ОтКого,
            "Последние записи отсюда:\n" + string.Join("\n", строки.Select(ч =>
                $"• {ч.Дата:dd.MM} {Строка(ч, k, сим)} — {(_черновики.Судьба(ч) == СудьбаЧерновика.ВоВходящих ? "во «Входящих»" : "разобрана в программе")}")));
    }

    private ОтветБота Можно(КонтекстБазы база, СообщениеБоту с, int знаков, string символ, DateTime сейчасUtc) {
        // A negative remainder is shown as "перерасход" plus its absolute value. For example,
        // −1500 shows "перерасход 1500" with the currency.
        string Сколько(long можно) => (можно < 0 ? "перерасход " : string.Empty) + Деньги.Показать(Math.Abs(можно), знаков) + символ;
        // Amounts from the database are sent only when the binding setting allows it.
        if (!ПривязкиБота.СуммыВключены(база))
            return new ОтветБота(с.ОтКого, "Отвечать суммами выключено — так из коробки: суммы из базы не уходят в мессенджер. " +
                "Включается в программе: «Настройки» → «Телефон через мессенджер».");
        // Limits are computed for today's local date. Without a plan for the month, there is
        // nothing to report.
        var лимиты = new СлужбаБюджета(база).МожноПотратить(DateOnly.FromDateTime(сейчасUtc.ToLocalTime()), null);
        if (!лимиты.ЕстьПлан)
            return new ОтветБота(с.ОтКого, "На этот месяц нет бюджета — «можно потратить» считается от плана в разделе «Бюджет».");
        return new ОтветБота(с.ОтКого,
            $"Можно потратить: сегодня — {Сколько(лимиты.МожноСегодня)}, до конца недели — {Сколько(лимиты.МожноНеделя)}, " +
            $"до конца месяца — {Сколько(лимиты.МожноМесяц)}.");
    }

    private static string Строка(ЧерновикБота ч, int знаков, string символ) {
        string сумма = Деньги.Показать(ч.Сумма, знаков) + символ;
        // Dates are compared with the local day the draft was made, not today. The same day adds
        // nothing, the previous day adds " · вчера", and any other day shows dd.MM.
        string дата = ч.Дата == DateOnly.FromDateTime(ч.КогдаUtc.ToLocalTime()) ? string.Empty
            : ч.Дата == DateOnly.FromDateTime(ч.КогдаUtc.ToLocalTime()).AddDays(-1) ? " · вчера" : $" · {ч.Дата:dd.MM}";
        // Transfers show source → target and never a project. Income and expense show the category
        // only when one is set.
        return ч.Вид switch {
            ВидЗаписиБота.Перевод => $"🔁 {сумма} · {ч.Счёт} → {ч.СчётКуда}{дата}",
            ВидЗаписиБота.Доход => $"➕ {(ч.Статья.Length > 0 ? ч.Статья + " · " : string.Empty)}{сумма} · {ч.Счёт}{дата}{Проект(ч)}",
            _ => $"➖ {(ч.Статья.Length > 0 ? ч.Статья + " · " : string.Empty)}{сумма} · {ч.Счёт}{дата}{Проект(ч)}"
        };
    }

    private static string Проект(ЧерновикБота ч) =>
        ч.Проект is { Length: > 0 } п ? " · " + п : string.Empty;

    /// <summary>
    /// Transfers only get a cancel button. The payload prefixes match the cases handled in Кнопка.
    /// </summary>
    private static IReadOnlyList<IReadOnlyList<КнопкаБота>> КнопкиЗаписи(ЧерновикБота ч) => ч.Вид == ВидЗаписиБота.Перевод
        ? [[new КнопкаБота("Отменить", $"отмена:{ч.Ид}")]]
        : [
            [new КнопкаБота("Другая статья", $"статьи:{ч.Ид}:0"), new КнопкаБота("Другой счёт", $"счета:{ч.Ид}")],
            [new КнопкаБота("Отменить", $"отмена:{ч.Ид}")],
        ];

    private static IReadOnlyList<IReadOnlyList<КнопкаБота>> КнопкиСтатей(КонтекстБазы база, ЧерновикБота ч, int с) {
        // Asks for seven when the page holds six. For example, at offset 0 with seven results, six
        // buttons fill three rows and "ещё…" points to offset 6.
        var i = ПодборДляБота.ХодовыеСтатьи(база, ч.Вид, с, НаСтранице + 1); // на одну больше: есть ли продолжение
        List<IReadOnlyList<КнопкаБота>> ряды = [.. i.Take(НаСтранице).Chunk(2)
            .Select(ряд => (IReadOnlyList<КнопкаБота>)ряд.Select(х => new КнопкаБота(х.Название, $"статья:{ч.Ид}:{х.Ид}")).ToList())];
        List<КнопкаБота> хвост = [];
        if (i.Count > НаСтранице) хвост.Add(new КнопкаБота("ещё…", $"статьи:{ч.Ид}:{с + НаСтранице}"));
        хвост.Add(new КнопкаБота("Отменить", $"отмена:{ч.Ид}"));
        ряды.Add(хвост);
        return ряды;
    }

    /// <summary>
    /// The base currency supplies decimal digits and symbol. Without one, it uses 2 digits and no
    /// symbol. The symbol gets a leading space so it can follow the amount directly.
    /// </summary>
    private static (int Знаков, string Символ) Валюта(КонтекстБазы база) {
        var единица = new СлужбаКурсов(база).Базовая;
        return (единица?.ЗнаковПослеЗапятой ?? 2, единица?.Символ is { Length: > 0 } с ? " " + с : string.Empty);
    }
}
