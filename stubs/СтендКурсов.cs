// Стенд (stand-in) для тестов: сайт курсов Банка России (XML_daily, XML_dynamic, xml_metall) и сервис цен
// криптовалют (CoinGecko, /api/v3/coins/{id}/market_chart) на этой машине. Отвечает из курсов, что ему дали:
// рублей за единицу по датам (для металла — за грамм) и цены монет в валютах по датам.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;

namespace CybeRio.Стенды;

/// <summary>Курсы ЦБ и цены монет по датам, отдаваемые в форматах настоящих сервисов.</summary>
public sealed class СтендКурсов : СтендHttp
{
    private static readonly Dictionary<string, int> Металлы = new() { ["XAU"] = 1, ["XAG"] = 2, ["XPT"] = 3, ["XPD"] = 4 };

    /// <summary>Рублей за единицу (за номинал) по коду и дате.</summary>
    public Dictionary<string, SortedDictionary<DateOnly, decimal>> Курсы { get; } = new();

    /// <summary>Номинал валюты, если не 1 (например, 100 для иены).</summary>
    public Dictionary<string, int> Номиналы { get; } = new();

    /// <summary>Цены монеты (идентификатор CoinGecko) в валюте (код строчными) по дате.</summary>
    public Dictionary<(string Монета, string Валюта), SortedDictionary<DateOnly, decimal>> Цены { get; } = new();

    /// <summary>Сколько запросов пришло, по пути.</summary>
    public List<string> Запросы { get; } = new();

    static СтендКурсов() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    protected override Task<(int, byte[], string)> Ответить(HttpListenerRequest запрос, string тело)
    {
        lock (Запросы) Запросы.Add(запрос.Url!.PathAndQuery);
        var п = запрос.QueryString;
        DateOnly Дата(string? т) => DateOnly.ParseExact(т ?? "", "dd/MM/yyyy", CultureInfo.InvariantCulture);
        string Ч(decimal ч) => ч.ToString("0.0000", CultureInfo.InvariantCulture).Replace('.', ',');
        string путь = запрос.Url!.AbsolutePath;
        var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"windows-1251\"?>");
        if (путь.Equals("/scripts/XML_daily.asp", StringComparison.OrdinalIgnoreCase))
        {
            DateOnly д = Дата(п["date_req"]);
            xml.Append($"<ValCurs Date=\"{д:dd.MM.yyyy}\" name=\"Foreign Currency Market\">");
            int н = 0;
            foreach (var (код, ряд) in Курсы)
            {
                н++;
                if (Металлы.ContainsKey(код) || !ряд.Any(р => р.Key <= д)) continue;
                // Name holds the currency code, whereas the Bank of Russia gives the currency's
                // name there.
                xml.Append($"<Valute ID=\"R{н:00000}\"><CharCode>{код}</CharCode><Nominal>{Номиналы.GetValueOrDefault(код, 1)}</Nominal>"
                    + $"<Name>{код}</Name><Value>{Ч(ряд.Last(р => р.Key <= д).Value)}</Value></Valute>");
            }
            xml.Append("</ValCurs>");
        }
        else if (путь.Equals("/scripts/XML_dynamic.asp", StringComparison.OrdinalIgnoreCase))
        {
            DateOnly с = Дата(п["date_req1"]), по = Дата(п["date_req2"]);
            int номер = int.Parse(п["VAL_NM_RQ"]![1..], CultureInfo.InvariantCulture);
            var (код, ряд) = Курсы.ElementAt(номер - 1);
            xml.Append($"<ValCurs ID=\"{п["VAL_NM_RQ"]}\" name=\"Foreign Currency Market Dynamic\">");
            foreach (var (д, к) in ряд.Where(р => р.Key >= с && р.Key <= по))
                xml.Append($"<Record Date=\"{д:dd.MM.yyyy}\" Id=\"{п["VAL_NM_RQ"]}\"><Nominal>{Номиналы.GetValueOrDefault(код, 1)}</Nominal><Value>{Ч(к)}</Value></Record>");
            xml.Append("</ValCurs>");
        }
        else if (путь.Equals("/scripts/xml_metall.asp", StringComparison.OrdinalIgnoreCase))
        {
            DateOnly с = Дата(п["date_req1"]), по = Дата(п["date_req2"]);
            xml.Append("<Metall name=\"Precious metals quotations\">");
            foreach (var (д, код, к) in Курсы.Where(к => Металлы.ContainsKey(к.Key))
                .SelectMany(к => к.Value.Where(р => р.Key >= с && р.Key <= по).Select(р => (р.Key, Металлы[к.Key], р.Value))).OrderBy(р => р.Key))
                xml.Append($"<Record Date=\"{д:dd.MM.yyyy}\" Code=\"{код}\"><Buy>{Ч(к)}</Buy><Sell>{Ч(к)}</Sell></Record>");
            xml.Append("</Metall>");
        }
        else if (путь.StartsWith("/api/v3/coins/", StringComparison.Ordinal) && путь.EndsWith("/market_chart", StringComparison.Ordinal))
        {
            string монета = путь["/api/v3/coins/".Length..^"/market_chart".Length];
            if (!Цены.TryGetValue((монета, п["vs_currency"] ?? ""), out var ряд))
                return Task.FromResult((404, Encoding.UTF8.GetBytes("{\"error\":\"coin not found\"}"), "application/json"));
            DateOnly от = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-int.Parse(п["days"]!, CultureInfo.InvariantCulture));
            var точки = ряд.Where(р => р.Key >= от)
                .Select(р => new object[] { new DateTimeOffset(р.Key.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeMilliseconds(), р.Value });
            // Returns only the prices array, whereas CoinGecko's market_chart also returns
            // market_caps and total_volumes.
            return Task.FromResult((200, JsonSerializer.SerializeToUtf8Bytes(new { prices = точки }), "application/json"));
        }
        else
            return Task.FromResult((404, Encoding.UTF8.GetBytes("not found"), "text/plain"));
        return Task.FromResult((200, Encoding.GetEncoding(1251).GetBytes(xml.ToString()), "application/xml; charset=windows-1251"));
    }
}
