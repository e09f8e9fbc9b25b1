using System.Globalization;

namespace CybeRio.Core;

/// <summary>
/// Деньги хранятся целым числом минорных единиц (копеек) в long; знаков — сколько цифр после
/// запятой у единицы (рубль — 2, иена — 0). Здесь — перевод, округление, показ и разбор сумм.
/// Округление всюду — половина от нуля.
/// </summary>
public static class Деньги
{
    /// <summary>Русская запись чисел: запятая, неразрывный пробел между разрядами, знак минуса −.</summary>
    private static readonly NumberFormatInfo Запись = new()
    {
        NumberDecimalSeparator = ",",
        NumberGroupSeparator = "\u00A0",
        NumberGroupSizes = [3],
        NegativeSign = "−",
    };

    /// <summary>Сколько минорных единиц в одной целой: 10 в степени знаков.</summary>
    public static long Множитель(int знаков)
    {
        long м = 1;
        for (var i = 0; i < знаков; i++) м *= 10;
        return м;
    }

    /// <summary>Сумма в минорных единицах, посчитанная дробно, — в целые минорные единицы.</summary>
    public static long ДоМинорной(decimal минорных) => (long)Math.Round(минорных, MidpointRounding.AwayFromZero);

    /// <summary>Сумма в целых единицах — в минорные единицы с округлением до знаков.</summary>
    public static long Округлить(decimal значение, int знаков) => ДоМинорной(значение * Множитель(знаков));

    /// <summary>Сумма текстом: «−1 234,50». Скрытые нули — «1 500» вместо «1 500,00»; со знаком — «+1 234,50».</summary>
    public static string Показать(long сумма, int знаков = 2, bool нулиСкрыты = false, bool знак = false)
        => (знак && сумма > 0 ? "+" : string.Empty) + ПоказатьЦелую(сумма, знаков)
           + (нулиСкрыты && сумма % Множитель(знаков) == 0 ? string.Empty : ПоказатьДробную(сумма, знаков));

    /// <summary>Целая часть суммы со знаком и разрядами: «−1 234».</summary>
    public static string ПоказатьЦелую(long сумма, int знаков)
        => (сумма < 0 ? "−" : string.Empty) + Math.Truncate(Math.Abs((decimal)сумма) / Множитель(знаков)).ToString("#,0", Запись);

    /// <summary>Дробная часть суммы с запятой: «,50»; у единицы без дробей — пусто.</summary>
    public static string ПоказатьДробную(long сумма, int знаков)
        => знаков > 0 ? "," + (Math.Abs((decimal)сумма) % Множитель(знаков)).ToString(new string('0', знаков), Запись) : string.Empty;

    /// <summary>Сумма для поля ввода: без разрядов, минус дефисом, все знаки дроби: «-1234,50».</summary>
    public static string ДляПравки(long сумма, int знаков)
        => (сумма < 0 ? "-" : string.Empty) + Math.Truncate(Math.Abs((decimal)сумма) / Множитель(знаков)).ToString("0", Запись)
           + ПоказатьДробную(сумма, знаков);

    /// <summary>
    /// Разбирает число: знак «+», «-» или «−», пробелы между разрядами, «,» или «.» перед дробью.
    /// Дробных цифр больше, чем знаков, — не разобрано.
    /// </summary>
    public static bool Разобрать(string? текст, int знаков, out long сумма)
    {
        сумма = 0;
        if (текст is null) return false;
        var т = new string(текст.Where(з => !char.IsWhiteSpace(з)).ToArray());
        var минус = т.Length > 0 && т[0] is '-' or '−';
        if (т.Length > 0 && т[0] is '-' or '−' or '+') т = т[1..];
        var запятая = т.IndexOfAny([',', '.']);
        var целая = запятая < 0 ? т : т[..запятая];
        var дробь = запятая < 0 ? string.Empty : т[(запятая + 1)..];
        if (целая.Length + дробь.Length == 0 || дробь.Length > знаков
            || !целая.All(char.IsAsciiDigit) || !дробь.All(char.IsAsciiDigit))
            return false;
        try
        {
            checked
            {
                var число = (целая.Length > 0 ? long.Parse(целая, CultureInfo.InvariantCulture) : 0) * Множитель(знаков)
                    + (дробь.Length > 0 ? long.Parse(дробь.PadRight(знаков, '0'), CultureInfo.InvariantCulture) : 0);
                сумма = минус ? -число : число;
            }
            return true;
        }
        catch (OverflowException)
        {
            return false;
        }
    }

    /// <summary>Сколько знаков после запятой можно ввести в цене: на два больше, чем у денег.</summary>
    public static int ЗнаковВводаЦены(int знаков) => знаков + 2;

    /// <summary>Сколько знаков показать у цены: не меньше, чем у денег, и сколько нужно, но не больше ввода.</summary>
    public static int ЗнаковДляЦены(decimal цена, int знаков)
    {
        var н = знаков;
        while (н < ЗнаковВводаЦены(знаков) && Math.Round(цена, н) != цена) н++;
        return н;
    }

    /// <summary>Разбирает цену за единицу (в целых единицах) с точностью ввода цены.</summary>
    public static bool РазобратьЦену(string? текст, int знаков, out decimal цена)
    {
        var точность = ЗнаковВводаЦены(знаков);
        var ок = Разобрать(текст, точность, out var число);
        цена = ок ? (decimal)число / Множитель(точность) : 0m;
        return ок;
    }

    /// <summary>Цена за единицу текстом: «1 234,50», лишние знаки — только если они есть.</summary>
    public static string ПоказатьЦену(decimal цена, int знаков)
        => цена.ToString("N" + ЗнаковДляЦены(цена, знаков).ToString(CultureInfo.InvariantCulture), Запись);

    /// <summary>Цена за единицу из суммы (минорные единицы) и количества.</summary>
    public static string ПоказатьПосчитаннуюЦену(long сумма, decimal количество, int знаков)
        => ПоказатьПосчитаннуюЦену(сумма, количество, знаков, out _);

    /// <summary>Цена за единицу из суммы и количества; ровно — цена делится без остатка в знаках ввода цены.</summary>
    public static string ПоказатьПосчитаннуюЦену(long сумма, decimal количество, int знаков, out bool ровно)
    {
        var цена = сумма / (decimal)Множитель(знаков) / количество;
        var кругло = Math.Round(цена, ЗнаковВводаЦены(знаков), MidpointRounding.AwayFromZero);
        ровно = кругло == цена;
        return ПоказатьЦену(кругло, знаков);
    }

    /// <summary>Цена за единицу до скидки: сумма после скидки делится на количество и на оставшуюся долю.</summary>
    public static string ПоказатьЦенуДоСкидки(long сумма, decimal количество, decimal доля, int знаков)
        => ПоказатьПосчитаннуюЦену(сумма, количество * доля, знаков, out _);
}
