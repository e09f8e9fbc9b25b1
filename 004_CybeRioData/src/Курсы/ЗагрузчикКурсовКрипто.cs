using System.Globalization;
using System.Net.Http;
using System.Text.Json;

namespace CybeRio.Data.Курсы;

/// <summary>
/// История цен криптовалют за последний год — у сервиса CoinGecko.
/// Бесплатный вариант отдаёт дневные цены только за 365 дней и не пускает дальше:
/// более раннюю цену пользователь вписывает сам в карточке.
/// </summary>
public sealed partial class ЗагрузчикКурсовКрипто
{
    private static string Адрес => Сайт
        + "/api/v3/coins/{0}/market_chart?vs_currency={1}&days={2}&interval=daily";

    /// <summary>Больше этого за один запрос сервис не отдаст без подписки.</summary>
    public const int ДнейИстории = 365;

    /// <summary>
    /// Наши коды монет — идентификаторы CoinGecko. Чужой код не угадываем: лучше пусть
    /// пользователь впишет цену сам, чем принести чужую.
    /// </summary>
    private static readonly Dictionary<string, string> Монеты = new(StringComparer.OrdinalIgnoreCase)
    {
        ["BTC"] = "bitcoin",
        ["ETH"] = "ethereum",
        ["USDT"] = "tether",
        ["USDC"] = "usd-coin",
        ["TON"] = "the-open-network",
        ["BNB"] = "binancecoin",
        ["SOL"] = "solana",
        ["XRP"] = "ripple",
        ["LTC"] = "litecoin",
        ["DOGE"] = "dogecoin",
        ["TRX"] = "tron",
        ["ADA"] = "cardano",
    };

    /// <summary>
    /// Валюты, в которых CoinGecko сам отдаёт цену: к ним идём прямо, без кросса через доллар.
    /// </summary>
    private static readonly HashSet<string> СвоиВалюты = new(StringComparer.OrdinalIgnoreCase)
    {
        "USD", "EUR", "RUB", "UAH", "GBP", "CHF", "CNY", "JPY", "TRY", "PLN", "CZK", "INR",
        "IDR", "VND", "AED", "GEL", "CAD", "AUD", "SEK", "NOK", "DKK", "HUF", "ILS", "KRW",
        "THB", "SGD", "HKD", "BRL", "MXN", "ZAR",
    };

    // Один клиент на всё приложение: сокет выделяется и запускается не бесплатно.
    private static readonly HttpClient Сеть = СоздатьКлиент();

    /// <summary>
    /// Swappable downloader: coin id, settlement currency and day count in, dated prices out; the
    /// public constructor wires the real HTTP call.
    /// </summary>
    private readonly Func<string, string, int, CancellationToken,
        Task<List<(DateOnly Дата, decimal Цена)>>> _скачать;
    /// <summary>
    /// Source of the dollar rate in the settlement currency, used for the cross through the dollar;
    /// by default the central bank loader asked for USD.
    /// </summary>
    private readonly Func<string, DateOnly, DateOnly, CancellationToken,
        Task<ИтогЗагрузкиКурсов>> _долларЦБ;
    // Доллар в валюте расчёта за окно тянем из ЦБ один раз на всю загрузку корзины — иначе каждая
    // монета дёргала бы Банк России заново. Ключ — валюта расчёта и окно.
    private (string База, DateOnly С, DateOnly По, ИтогЗагрузкиКурсов Итог)? _доллар;

    /// <summary>Сколько раз сюда заглядывали в ЦБ — наблюдаемый след кэширования.</summary>
    internal int ЗапросовДоллара { get; private set; }

    public ЗагрузчикКурсовКрипто()
        : this(null, null) { }

    internal ЗагрузчикКурсовКрипто(
        Func<string, string, int, CancellationToken,
            Task<List<(DateOnly, decimal)>>>? скачать,
        Func<string, DateOnly, DateOnly, CancellationToken,
            Task<ИтогЗагрузкиКурсов>>? долларЦБ)
    {
        _скачать = скачать ?? Скачать;
        _долларЦБ = долларЦБ ?? ((база, с, по, отмена) =>
            new ЗагрузчикКурсовЦБ().Загрузить("USD", база, с, по, отмена));
    }

    private static HttpClient СоздатьКлиент()
    {
        var клиент = СетьПрограммы.Клиент(TimeSpan.FromSeconds(30));
        клиент.DefaultRequestHeaders.UserAgent.ParseAdd("CybeRio/2.0");
        клиент.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        return клиент;
    }

    /// <summary>
    /// Доллар в валюте расчёта за окно: внутри уже взятого окна отдаём запомненное, а окно шире
    /// объединяем с прежним и тянем заново.
    /// </summary>
    private async Task<ИтогЗагрузкиКурсов> Доллар(string база, DateOnly с, DateOnly по,
        CancellationToken отмена)
    {
        // The cache is reused only for the same settlement currency; a different one replaces it
        // on the next successful load.
        if (_доллар is { } прежний && прежний.База == база)
        {
            // The requested window lies wholly inside the remembered one, so no request is made
            // and the counter stays unchanged.
            if (прежний.С <= с && прежний.По >= по)
            {
                return прежний.Итог;
            }

            // Widen to the union of both windows so the new load still covers what was remembered:
            // cached 10–20 March plus asked 15–25 March loads 10–25 March.
            с = с < прежний.С ? с : прежний.С;
            по = по > прежний.По ? по : прежний.По;
        }

        ЗапросовДоллара++;
        var итог = await _долларЦБ(база, с, по, отмена);
        // A failed load is not remembered, so the next coin asks the central bank again, and the
        // earlier good result is kept.
        if (итог.Удалось)
        {
            _доллар = (база, с, по, итог);
        }

        return итог;
    }

    /// <summary>
    /// Lookup ignores case and surrounding spaces, so " btc" counts as known.
    /// </summary>
    public static bool Знает(string код) => Монеты.ContainsKey(код.Trim());

    internal static List<(DateOnly Дата, decimal Цена)> Разобрать(JsonDocument ответ)
    {
        if (!ответ.RootElement.TryGetProperty("prices", out var цены)
            || цены.ValueKind != JsonValueKind.Array)
        {
            throw new JsonException("нет prices");
        }

        // Точки раскладываем по календарному дню UTC; если на день пришло несколько, остаётся последняя.
        SortedDictionary<DateOnly, decimal> свод = new();
        foreach (var пара in цены.EnumerateArray())
        {
            // Malformed points are skipped rather than failing the whole answer; only a missing
            // prices array throws.
            if (пара.ValueKind != JsonValueKind.Array || пара.GetArrayLength() < 2
                || пара[0].ValueKind != JsonValueKind.Number || пара[1].ValueKind != JsonValueKind.Number)
            {
                continue;
            }

            // The timestamp is in milliseconds and may come as a fraction, so it is read as double
            // and truncated.
            DateTimeOffset момент = DateTimeOffset.FromUnixTimeMilliseconds((long)пара[0].GetDouble());
            DateOnly дата = DateOnly.FromDateTime(момент.UtcDateTime);
            // The exact decimal is tried first; the double fallback covers numbers that do not fit
            // a decimal exactly.
            decimal цена = пара[1].TryGetDecimal(out decimal точно)
                ? точно
                : (decimal)пара[1].GetDouble();
            // Zero and negative prices are dropped, so such a day simply has no price.
            if (цена > 0)
            {
                свод[дата] = цена;
            }
        }

        return свод.Select(п => (п.Key, п.Value)).ToList();
    }

    // Бесплатный сервис отвечает 429 на частые запросы: ждём и пробуем ещё один раз.
    private static async Task<HttpResponseMessage> ЗапроситьСПовтором(string адрес, CancellationToken отмена)
    {
        var ответ = await Сеть.GetAsync(адрес, отмена);
        if (ответ.StatusCode != System.Net.HttpStatusCode.TooManyRequests)
        {
            return ответ;
        }

        // The refused response is released before the wait; the second answer is returned whatever
        // its status, including another 429.
        ответ.Dispose();
        await Task.Delay(TimeSpan.FromSeconds(20), отмена);
        return await Сеть.GetAsync(адрес, отмена);
    }

    private static async Task<List<(DateOnly Дата, decimal Цена)>> Скачать(string монета, string валюта,
        int дней, CancellationToken отмена)
    {
        using var ответ = await ЗапроситьСПовтором(string.Format(CultureInfo.InvariantCulture,
            Адрес, монета, валюта.ToLowerInvariant(), дней), отмена);
        ответ.EnsureSuccessStatusCode();
        await using var поток = await ответ.Content.ReadAsStreamAsync(отмена);
        return Разобрать(await JsonDocument.ParseAsync(поток, cancellationToken: отмена));
    }

    private static string Итог(int цен, string код, string? черезДоллар,
        DateOnly? урезаноДо = null)
    {
        // With zero prices the dollar note is left out, while the note about the service cut-off
        // is still appended.
        string итог = цен == 0
            ? $"Новых цен «{код}» нет."
            : $"Загружено цен «{код}»: {цен}"
              + (черезДоллар is null ? "." : $" (через доллар по курсу ЦБ в {черезДоллар}).");
        return итог + (урезаноДо is { } до
            ? $" Раньше {до:dd.MM.yyyy} сервис цен не даёт — их можно вписать в карточке."
            : string.Empty);
    }
}
