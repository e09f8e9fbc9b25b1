using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CybeRio.App.ViewModels;

///<summary>Наполнение демонстрационной копии: план бюджета на месяц, цель накоплений и свой виджет — чтобы копия открывалась не пустой.</summary>
public static class ДемоДоска
{
    public static void Засеять(СессияБазы сессия, bool длинная = false)
    {
        using var b = сессия.СоздатьКонтекст();
        // With no operations there is no past spending to plan from, so nothing at all is seeded.
        if (!b.Операции.AsNoTracking().Any()) return;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var с = new DateOnly(сегодня.Year, сегодня.Month, 1);
        // Last day of the current month is the first day plus one month minus one day.
        var по = с.AddMonths(1).AddDays(-1);

        var бюджет = new СлужбаБюджета(b);
        // An existing plan for the month is left untouched, so seeding twice adds nothing.
        if (!бюджет.ЕстьПланНа(с, по))
        {
            // The six whole months before this one, newest first, as (first day, last day) pairs.
            var за = Enumerable.Range(1, 6).Select(и =>
            {
                var н = с.AddMonths(-и);
                return (н, н.AddMonths(1).AddDays(-1));
            }).ToList();
            foreach (var п in бюджет.Показать(с, по, за, сегодня).Строки
                .Where(х => х.Обычно > 0))
            {
                // Доход — как обычно; расход — на тридцать процентов больше обычного,
                // а «Жильё» в короткой копии — обычное с большой прибавкой.
                var сумма = п.Доход ? п.Обычно
                    : п.Название == "Жильё" && !длинная ? п.Обычно + 700_0000
                    : п.Обычно * 13 / 10;
                // Integer maths truncates before rounding up, so 123_457 × 13 / 10 = 160_494,
                // which is stored as 200_000.
                бюджет.Поставить(с, по, п.Вид, п.Ид, ДоКруглого(сумма));
            }
        }

        // Цель накоплений на счёт «Накопления»; накоплено — сумма подтверждённых движений по нему.
        var копилка = b.Счета.AsNoTracking().FirstOrDefault(х =>
            !х.ЭтоГруппа && !х.Архивный && х.Название == "Накопления");
        // Seeds only when the account exists and no goal has been saved yet.
        if (копилка is not null && ЦелиНакоплений.Прочитать(b).Count == 0)
        {
            // Only confirmed operations count toward what has been saved.
            long накоплено = b.Движения.AsNoTracking()
                .Join(b.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
                .Where(х => х.д.СчётИд == копилка.Ид && х.о.Подтверждена)
                .Sum(х => х.д.Сумма);
            // The long variant aims at three times the savings, cut down to a multiple of
            // 1_000_0000 and never below 6_000_0000, so 123_456_789 gives 370_000_000.
            var цель = длинная
                ? new ОписаниеЦели(Guid.CreateVersion7(), "На учёбу ребёнку",
                    Math.Max(6_000_0000, ДоКруглого(накоплено * 3 / 1_000_0000 * 1_000_0000)),
                    копилка.Ид, new DateOnly(сегодня.Year + 8, 9, 1))
                : new ОписаниеЦели(Guid.CreateVersion7(), "На нашу мечту", 6_000_0000, копилка.Ид, null);
            // The goal is saved first because the picture is attached to it by its Ид.
            ЦелиНакоплений.Записать(b, [цель]);

            // Картинка цели — из ресурса приложения, а не с диска.
            if (!длинная && КартинкаМечты() is { } картинка)
                ЦелиНакоплений.ЗаписатьКартинку(b, цель.Ид, картинка);
        }

        // Свой виджет: какая доля дохода ушла на расходы в этом месяце.
        if (СвоиВиджеты.Прочитать(b).Count == 0)
            СвоиВиджеты.Записать(b,
            [
                new ОписаниеВиджета(Guid.CreateVersion7(), "Ушло от дохода",
                    ПериодВиджета.ЭтотМесяц, ПоказВиджета.ПроцентОтВторого,
                    new ОписаниеЧисла(ТипСтатьи.Расход, null), new ОписаниеЧисла(ТипСтатьи.Доход, null), 100),
            ]);
    }

    // Вверх до кратного пятидесяти тысячам.
    private static long ДоКруглого(long сумма) => ((сумма + 50_000 - 1) / 50_000) * 50_000;

    // Картинка-мечта — ресурс сборки; она записывается в файл базы вместе с целью.
    private static byte[]? КартинкаМечты()
    {
        // Any failure to load the asset yields null, and the goal stays without a picture.
        try
        {
            using var f = Avalonia.Platform.AssetLoader.Open(
                new Uri("avares://CybeRio.App/Assets/demo-dream.png"));
            using var ms = new System.IO.MemoryStream();
            f.CopyTo(ms);
            return ms.ToArray();
        }
        catch { return null; }
    }
}
