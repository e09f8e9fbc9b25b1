using System.Globalization;
using System.Net.Http;
using System.Xml.Linq;

namespace CybeRio.Data.Курсы;

/// <summary>
/// Курсы валют и учётные цены металлов Банка России за период — XML сайта cbr.ru: ежедневный
/// (XML_daily: коды и номиналы валют), динамика валюты (XML_dynamic) и цены металлов (xml_metall).
/// Курс к базовой, не рублю, — кросс через рубль на ту же дату.
/// </summary>
public sealed class ЗагрузчикКурсовЦБ
{
    /// <summary>Адрес сайта; переменная среды CYBERIO_CBR_URL подставляет другой (например, стенд на этой машине).</summary>
    internal static string Сайт => Environment.GetEnvironmentVariable("CYBERIO_CBR_URL")?.TrimEnd('/') ?? "https://www.cbr.ru";

    private static readonly HttpClient Сеть = КорниСайтаЦБ.Сеть(TimeSpan.FromSeconds(30));

    // Сайт ЦБ отвечает в windows-1251: XDocument берёт кодировку из объявления XML.
    static ЗагрузчикКурсовЦБ() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

    /// <summary>Коды металлов на сайте ЦБ; цена — рублей за грамм.</summary>
    private static readonly Dictionary<string, int> Металлы = new(StringComparer.OrdinalIgnoreCase)
    {
        ["XAU"] = 1, ["XAG"] = 2, ["XPT"] = 3, ["XPD"] = 4,
    };

    /// <summary>Есть ли у ЦБ цена этого металла.</summary>
    public static bool ЗнаетМеталл(string код) => Металлы.ContainsKey(код.Trim());

    /// <summary>Курс единицы <paramref name="код"/> в <paramref name="базоваяISO"/> по датам с <paramref name="с"/> по <paramref name="по"/>.</summary>
    public async Task<ИтогЗагрузкиКурсов> Загрузить(string код, string базоваяISO, DateOnly с, DateOnly по,
        CancellationToken отмена = default)
    {
        код = код.Trim().ToUpperInvariant();
        базоваяISO = базоваяISO.Trim().ToUpperInvariant();
        if (с > по)
            return ИтогЗагрузкиКурсов.Беда($"За {с:dd.MM.yyyy}–{по:dd.MM.yyyy} загружать нечего.");
        try
        {
            SortedDictionary<DateOnly, decimal>? свой = await ВРублях(код, с, по, отмена);
            SortedDictionary<DateOnly, decimal>? базы = await ВРублях(базоваяISO, с.AddDays(-14), по, отмена);
            if (свой == null || базы == null)
                return ИтогЗагрузкиКурсов.Беда($"Банк России не даёт курс «{(свой == null ? код : базоваяISO)}».");
            var курсы = new List<(DateOnly, decimal)>();
            foreach ((DateOnly дата, decimal рублей) in свой)
            {
                // Курс базовой — на ту же дату или последний до неё: ЦБ не ставит курс на выходные.
                decimal? база = базы.LastOrDefault(б => б.Key <= дата) is { Value: > 0 } б ? б.Value : null;
                if (база is decimal в)
                    курсы.Add((дата, Math.Round(рублей / в, 8)));
            }
            return курсы.Count == 0
                ? ИтогЗагрузкиКурсов.Беда($"Новых курсов «{код}» нет.")
                : new ИтогЗагрузкиКурсов(true, курсы, $"Загружено курсов «{код}»: {курсы.Count}.");
        }
        catch (HttpRequestException беда)
        {
            return ИтогЗагрузкиКурсов.Беда("Сайт cbr.ru: " + КорниСайтаЦБ.Причина(беда));
        }
        catch (Exception беда) when (беда is System.Xml.XmlException or FormatException
            || беда is TaskCanceledException && !отмена.IsCancellationRequested)
        {
            return ИтогЗагрузкиКурсов.Беда("Сайт cbr.ru ответил непонятно: " + беда.Message);
        }
    }

    /// <summary>Рублей за одну единицу по датам; null — ЦБ такой единицы не знает.</summary>
    private static async Task<SortedDictionary<DateOnly, decimal>?> ВРублях(string код, DateOnly с, DateOnly по,
        CancellationToken отмена)
    {
        string отрезок = $"date_req1={с:dd/MM/yyyy}&date_req2={по:dd/MM/yyyy}";
        var итог = new SortedDictionary<DateOnly, decimal>();
        if (код == "RUB")
        {
            for (DateOnly д = с; д <= по; д = д.AddDays(1)) итог[д] = 1m;
            return итог;
        }
        if (Металлы.TryGetValue(код, out int металл))
        {
            foreach (XElement запись in (await Запросить($"/scripts/xml_metall.asp?{отрезок}", отмена)).Descendants("Record"))
                if ((string?)запись.Attribute("Code") == металл.ToString(CultureInfo.InvariantCulture))
                    итог[Дата(запись)] = Число((string?)запись.Element("Buy"));
            return итог;
        }
        XElement? валюта = (await Запросить($"/scripts/XML_daily.asp?date_req={по:dd/MM/yyyy}", отмена))
            .Descendants("Valute").FirstOrDefault(в => string.Equals((string?)в.Element("CharCode"), код, StringComparison.OrdinalIgnoreCase));
        if (валюта == null)
            return null;
        XDocument динамика = await Запросить($"/scripts/XML_dynamic.asp?{отрезок}&VAL_NM_RQ={(string?)валюта.Attribute("ID")}", отмена);
        foreach (XElement запись in динамика.Descendants("Record"))
            итог[Дата(запись)] = Число((string?)запись.Element("Value")) / Число((string?)запись.Element("Nominal"));
        return итог;
    }

    private static async Task<XDocument> Запросить(string путь, CancellationToken отмена)
    {
        using HttpResponseMessage ответ = await Сеть.GetAsync(Сайт + путь, отмена);
        ответ.EnsureSuccessStatusCode();
        await using Stream поток = await ответ.Content.ReadAsStreamAsync(отмена);
        return XDocument.Load(поток);
    }

    private static DateOnly Дата(XElement запись) =>
        DateOnly.ParseExact((string?)запись.Attribute("Date") ?? "", "dd.MM.yyyy", CultureInfo.InvariantCulture);

    /// <summary>Число ЦБ: запятая — десятичный разделитель.</summary>
    private static decimal Число(string? текст) =>
        decimal.Parse((текст ?? "").Replace(',', '.').Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture);
}
