/*
 * Pins down how Деньги turns integer amounts in minor units into text and back. Display uses
 * non-breaking-space digit groups, a U+2212 minus and comma decimals. Parsing accepts either sign,
 * grouping and a dot, and rounding goes half away from zero. Prices are decimals and may carry
 * more places than money. Every call passes two decimals, so amounts are hundredths, and the edit
 * form is checked to parse back to the same amount.
 */
using CybeRio.Core;
using Xunit;

namespace CybeRio.Tests.Core;

public class ДеньгиТесты
{
    /// <summary>
    /// -123456 at two decimals is 1234.56 with a typographic minus. With нулиСкрыты a zero fraction
    /// is dropped entirely. With zero decimals the whole amount is the integer part.
    /// </summary>
    [Theory]
    [InlineData(-123456, 2, false, "−1\u00A0234,56")]
    [InlineData(150000, 2, true, "1\u00A0500")]
    [InlineData(150000, 2, false, "1\u00A0500,00")]
    [InlineData(-5, 2, false, "−0,05")]
    [InlineData(1234567, 0, false, "1\u00A0234\u00A0567")]
    public void Показать_разряды_минус_и_копейки(long сумма, int знаков, bool нулиСкрыты, string ожидание)
        => Assert.Equal(ожидание, Деньги.Показать(сумма, знаков, нулиСкрыты));

    /// <summary>
    /// Splitting loses nothing: for a negative amount, the whole-part text and the fraction text
    /// concatenate to exactly the full display, sign included.
    /// </summary>
    [Fact]
    public void Целая_и_дробная_части_складываются_в_сумму()
        => Assert.Equal(Деньги.Показать(-123456, 2), Деньги.ПоказатьЦелую(-123456, 2) + Деньги.ПоказатьДробную(-123456, 2));

    [Theory]
    [InlineData("−1 234,5", -123450)]
    [InlineData("+1\u00A0500", 150000)]
    [InlineData("12.3", 1230)]
    public void Разобрать_понимает_знак_разряды_и_точку(string текст, long ожидание)
    {
        Assert.True(Деньги.Разобрать(текст, 2, out var сумма));
        Assert.Equal(ожидание, сумма);
    }

    /// <summary>
    /// Rejected inputs are a third decimal where two are allowed, trailing letters, empty text, and
    /// a number too large for long minor units.
    /// </summary>
    [Theory]
    [InlineData("12,345")]
    [InlineData("12а")]
    [InlineData("")]
    [InlineData("99999999999999999999")]
    public void Разобрать_отказывает_лишним_знакам_и_мусору(string текст)
        => Assert.False(Деньги.Разобрать(текст, 2, out _));

    /// <summary>
    /// ДляПравки writes an ASCII hyphen and no grouping, unlike Показать, and Разобрать reads that
    /// text back to the same amount.
    /// </summary>
    [Fact]
    public void Сумма_для_правки_разбирается_обратно()
    {
        Assert.Equal("-1234,50", Деньги.ДляПравки(-123450, 2));
        Assert.True(Деньги.Разобрать(Деньги.ДляПравки(-123450, 2), 2, out var сумма));
        Assert.Equal(-123450, сумма);
    }

    /// <summary>
    /// 0.125 at two decimals becomes 13 minor units, and -2.5 becomes -3: both round away from
    /// zero, not to even.
    /// </summary>
    [Fact]
    public void Округление_половины_от_нуля()
    {
        Assert.Equal(13, Деньги.Округлить(0.125m, 2));
        Assert.Equal(-3, Деньги.ДоМинорной(-2.5m));
    }

    /// <summary>
    /// 30000 over 1.5 pieces is exactly 200.00. 10000 over 3 is 33.333…, so ровно is false and the
    /// price shows four decimals.
    /// </summary>
    [Fact]
    public void Цена_из_суммы_и_количества_ровно_и_примерно()
    {
        Assert.Equal("200,00", Деньги.ПоказатьПосчитаннуюЦену(30000, 1.5m, 2, out var ровно));
        Assert.True(ровно);
        Assert.Equal("33,3333", Деньги.ПоказатьПосчитаннуюЦену(10000, 3m, 2, out ровно));
        Assert.False(ровно);
    }

    /// <summary>
    /// 28500 is 285.00. Divided by 1.5 pieces it gives 190.00, and divided by the remaining share
    /// 0.95 it gives 200.00.
    /// </summary>
    [Fact]
    public void Цена_до_скидки_делится_на_оставшуюся_долю()
        => Assert.Equal("200,00", Деньги.ПоказатьЦенуДоСкидки(28500, 1.5m, 0.95m, 2));

    /// <summary>
    /// A price parses to a decimal rather than to minor units, so all four places survive both
    /// parsing and display.
    /// </summary>
    [Fact]
    public void Цена_вводится_точнее_денег()
    {
        Assert.True(Деньги.РазобратьЦену("92,4567", 2, out var цена));
        Assert.Equal(92.4567m, цена);
        Assert.Equal("92,4567", Деньги.ПоказатьЦену(цена, 2));
    }
}
