using System.Net.Http;
using System.Text.Json;

namespace CybeRio.Data.Курсы;

public sealed partial class ЗагрузчикКурсовКрипто
{
    /// <summary>Адрес сервиса цен; переменная среды CYBERIO_COINGECKO_URL подставляет другой (например, стенд на этой машине).</summary>
    internal static string Сайт => Environment.GetEnvironmentVariable("CYBERIO_COINGECKO_URL")?.TrimEnd('/') ?? "https://api.coingecko.com";

    /// <summary>
    /// Цены монеты в валюте расчёта с <paramref name="с"/> по <paramref name="по"/>: прямо, если сервис знает валюту,
    /// иначе в долларах и через курс доллара ЦБ на ту же дату. Раньше года назад сервис не даёт.
    /// </summary>
    public async Task<ИтогЗагрузкиКурсов> Загрузить(string код, string базоваяISO, DateOnly с, DateOnly по,
        CancellationToken отмена = default)
    {
        if (!Монеты.TryGetValue(код.Trim(), out string? монета))
            return ИтогЗагрузкиКурсов.Беда($"Цены «{код}» сервис не знает — её можно вписать в карточке.");
        DateOnly сегодня = DateOnly.FromDateTime(DateTime.UtcNow);
        DateOnly? урезаноДо = null;
        if (с < сегодня.AddDays(-(ДнейИстории - 1)))
            с = (урезаноДо = сегодня.AddDays(-(ДнейИстории - 1))).Value;
        if (с > по)
            return ИтогЗагрузкиКурсов.Беда($"За {с:dd.MM.yyyy}–{по:dd.MM.yyyy} загружать нечего.");
        bool прямо = СвоиВалюты.Contains(базоваяISO);
        try
        {
            var цены = (await _скачать(монета, прямо ? базоваяISO : "USD", сегодня.DayNumber - с.DayNumber + 1, отмена))
                .Where(ц => ц.Дата >= с && ц.Дата <= по).ToList();
            if (!прямо)
            {
                ИтогЗагрузкиКурсов доллар = await Доллар(базоваяISO, с, по, отмена);
                if (!доллар.Удалось)
                    return доллар;
                цены = цены.Select(ц => (ц.Дата, Курс: доллар.Курсы.LastOrDefault(к => к.Дата <= ц.Дата).Курс * ц.Цена))
                    .Where(ц => ц.Курс > 0).ToList();
            }
            string сообщение = Итог(цены.Count, код, прямо ? null : базоваяISO, урезаноДо);
            return цены.Count == 0 ? ИтогЗагрузкиКурсов.Беда(сообщение) : new ИтогЗагрузкиКурсов(true, цены, сообщение);
        }
        catch (HttpRequestException беда)
        {
            return ИтогЗагрузкиКурсов.Беда("Сервис цен: " + КорниСайтаЦБ.Причина(беда));
        }
        catch (Exception беда) when (беда is JsonException || беда is TaskCanceledException && !отмена.IsCancellationRequested)
        {
            return ИтогЗагрузкиКурсов.Беда("Сервис цен ответил непонятно: " + беда.Message);
        }
    }
}
