/*
 * Checks that КредитМодель refuses to create a loan with a zero amount and that ДиалогКредита
 * shows the reason as visible text. After the amount is corrected, the same model creates the loan
 * and its account. Creation and display share one database context and run on the UI thread of a
 * headless session.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Отчёты;

/// <summary>Новый кредит (работа 28): нулевая сумма не заводится, окно говорит почему.</summary>
[Collection("Окна")]
public sealed class КредитТесты : БазаСНабором
{
    [Fact]
    public async Task Нулевая_сумма_не_заводит_кредит_а_верная_заводит()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            using var база = _сессия.СоздатьКонтекст();
            // The form fields are strings, as typed into the dialog; "0" must be rejected.
            var кредит = new КредитМодель(база, День) { Название = "Кредит Сбер", Сумма = "0", Ставка = "12", Месяцев = "12" };
            var карта = база.Счета.Single(с => с.Название == "Карта").Ид;
            // Both the payout and the payment account point at Карта, so only the amount can block
            // creation.
            кредит.Зачисление.ВстатьНаЗаписанный(карта);
            кредит.Оплата.ВстатьНаЗаписанный(карта);
            // Завести returns null when it refuses and fills Беда with the reason.
            Assert.Null(кредит.Завести());
            var диалог = new ДиалогКредита { DataContext = кредит };
            new Window { Content = диалог }.Show();
            // The reason has to be a visible TextBlock in the shown dialog, not only a model
            // property.
            Assert.Contains(диалог.GetLogicalDescendants().OfType<TextBlock>(), т => т.Text == кредит.Беда && т.IsVisible);
            кредит.Сумма = "500000";
            Assert.NotNull(кредит.Завести());
            // After the valid attempt, exactly one account bears the loan's name.
            Assert.Single(база.Счета, с => с.Название == "Кредит Сбер");
        }, CancellationToken.None);
    }
}
