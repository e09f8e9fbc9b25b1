using CybeRio.Core;

namespace CybeRio.Data.Курсы;

/// <summary>
/// Ручная загрузка курсов на выбранный период: по виду единицы выбирает, у какого сервиса их брать.
/// </summary>
public static class ЗагрузкаКурсов
{
    /// <summary>Умеем ли мы вообще искать эту единицу.</summary>
    public static bool Можно(ВидЕдиницы вид, string код) =>
        вид switch
        {
            ВидЕдиницы.Валюта => true,
            ВидЕдиницы.Криптовалюта => ЗагрузчикКурсовКрипто.Знает(код),
            ВидЕдиницы.Металл => ЗагрузчикКурсовЦБ.ЗнаетМеталл(код),
            _ => false,
        };

    /// <summary>К какому сервису мы пойдём — говорим об этом вслух до запроса.</summary>
    public static string Куда(ВидЕдиницы вид) =>
        вид == ВидЕдиницы.Криптовалюта ? "сервису курсов coingecko.com" : "сайту cbr.ru";

    /// <summary>
    /// Crypto prices are marked as coming from the internet service; every other kind, including
    /// units that cannot be loaded, is marked as central bank, matching the branch in the load
    /// method.
    /// </summary>
    public static ИсточникЦены Источник(ВидЕдиницы вид) =>
        вид == ВидЕдиницы.Криптовалюта ? ИсточникЦены.СервисКурсов : ИсточникЦены.ЦентральныйБанк;

    /// <summary>Криптовалюту берём у сервиса цен, всё остальное — у Банка России.</summary>
    public static Task<ИтогЗагрузкиКурсов> Загрузить(ВидЕдиницы вид, string код, string базоваяISO,
        DateOnly с, DateOnly по, CancellationToken отмена = default, ЗагрузчикКурсовКрипто? крипто = null) =>
        вид == ВидЕдиницы.Криптовалюта
            ? (крипто ?? new ЗагрузчикКурсовКрипто()).Загрузить(код, базоваяISO, с, по, отмена)
            : new ЗагрузчикКурсовЦБ().Загрузить(код, базоваяISO, с, по, отмена);
}
