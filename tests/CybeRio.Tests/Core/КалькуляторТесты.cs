/*
 * Checks Калькулятор. It evaluates arithmetic text into minor units with precedence, parentheses,
 * unary minus and comma decimals, and it tells an expression from a plain amount, which is left to
 * money parsing.
 */
using CybeRio.Core;
using Xunit;

namespace CybeRio.Tests.Core;

public class КалькуляторТесты
{
    /// <summary>
    /// 340+128*2 is 596, i.e. 59600 at two decimals. 10-(-0,5) is 10.50. 1/3 lands on 33
    /// hundredths.
    /// </summary>
    [Theory]
    [InlineData("340+128*2", 59600)]
    [InlineData("(1 + 2) * 3", 900)]
    [InlineData("10-(-0,5)", 1050)]
    [InlineData("1/3", 33)]
    public void Считает_с_порядком_действий_и_скобками(string выражение, long ожидание)
    {
        Assert.True(Калькулятор.Вычислить(выражение, 2, out var сумма));
        Assert.Equal(ожидание, сумма);
    }

    [Theory]
    [InlineData("1/0")]
    [InlineData("(1+2")]
    [InlineData("2+")]
    public void Не_считает_ошибочное(string выражение) => Assert.False(Калькулятор.Вычислить(выражение, 2, out _));

    /// <summary>
    /// A leading minus or a grouped number is still a plain amount. An operator between operands,
    /// or parentheses, makes it an expression.
    /// </summary>
    [Theory]
    [InlineData("-500", false)]
    [InlineData("1 234,56", false)]
    [InlineData("100-50", true)]
    [InlineData("(5)", true)]
    public void Узнаёт_выражение(string текст, bool выражение) => Assert.Equal(выражение, Калькулятор.ЭтоВыражение(текст));

    /// <summary>
    /// 1,234 is a plain number, so money parsing rejects its third decimal. 1,2+1 is an expression
    /// and gives 2.20.
    /// </summary>
    [Fact]
    public void Простое_число_разбирается_как_деньги()
    {
        Assert.False(Калькулятор.РазобратьИлиПосчитать("1,234", 2, out _));
        Assert.True(Калькулятор.РазобратьИлиПосчитать("1,2+1", 2, out var сумма));
        Assert.Equal(220, сумма);
    }
}
