/*
 * Tests the revaluation of property. One test opens ДиалогПереоценки over a new property account
 * and types first an unreadable value, then a number. It checks the refusal message, the
 * difference text and the stored balance. The other test asks whether an account panel offers
 * revaluation for the seeded "Накопления" account with the portfolio flag off and on. Both use the
 * session and the day supplied by БазаСНабором.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Разделы;

/// <summary>Окна Avalonia — по одному сеансу за раз.</summary>
[Collection("Окна")]
public sealed class ПереоценкаТесты : БазаСНабором
{
    /// <summary>Переоценка через карточку: набранная стоимость даёт разницу и пишется; непонятная — отказ.</summary>
    [Fact]
    public async Task Переоценка_через_карточку_пишет_новую_стоимость()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            using var база = _сессия.СоздатьКонтекст();
            // A new property account in the base unit starts with no balance.
            var дача = new Счёт { Название = "Дача", Вид = ВидСчёта.Имущество, ЕдиницаИд = база.Единицы.Single(е => е.Базовая).Ид };
            база.Add(дача);
            база.SaveChanges();
            var счёт = дача.Ид;
            var ввод = new ВводПереоценки(база, счёт);
            var окно = new Window { Content = new ДиалогПереоценки { DataContext = ввод } };
            окно.Show();
            var поле = окно.GetLogicalDescendants().OfType<TextBox>().Single(т => т.Name == "Сумма");

            // The text is set directly on the field, and the binding passes it to ВводПереоценки.
            поле.Text = "много";
            Assert.False(ввод.Сохранить());
            Assert.StartsWith("Стоимость непонятна", ввод.Беда);
            поле.Text = "1500";
            // 1500 typed over a zero balance must read as an increase.
            Assert.StartsWith("Дороже на", ввод.Разница);
            Assert.True(ввод.Сохранить(), ввод.Беда);
            // The typed 1500 is stored as 150000, the amount in hundredths.
            Assert.Equal(150000L, new СлужбаОпераций(база).Остаток(счёт));
        }, CancellationToken.None);
    }

    /// <summary>«Переоценить…» в панели счёта — там, где переоценку берёт служба: не у простого вложения «Накопления».</summary>
    [Fact]
    public void Простое_вложение_не_предлагает_переоценку()
    {
        using var база = _сессия.СоздатьКонтекст();
        // Builds the account tree with balances on День and flattens it, to find the node for
        // "Накопления".
        var узлы = УзелСчёта.Разложить(УзелСчёта.Собрать(база.Счета.ToList(), new СлужбаОстатков(база).ВсеНаДату(День),
            база.Единицы.ToDictionary(е => е.Ид), false));
        // Sets the flag, saves it, then asks a new СправкаСчёта; the nodes were built once, before
        // either call.
        bool Можно(bool портфель)
        {
            var накопления = база.Счета.Single(с => с.Название == "Накопления");
            накопления.Портфель = портфель;
            база.SaveChanges();
            return new СправкаСчёта(_сессия, узлы.Single(у => у.Ид == накопления.Ид), null).МожноПереоценить;
        }
        // The tuple is evaluated left to right: no revaluation without the portfolio flag,
        // revaluation with it.
        Assert.Equal((false, true), (Можно(false), Можно(true)));
    }
}
