using System.Data;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Data.Засев.Глубина;
using CybeRio.Data.Спутник;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace CybeRio.Data.Засев;

/// <summary>
/// Первоначальное заполнение новой базы. Идёт только туда, где статей ещё нет:
/// засеивать поверх прожитой базы значило бы задвоить данные.
/// </summary>
public sealed class Засеиватель(TimeProvider? время = null)
{
    private readonly TimeProvider _время = время ?? TimeProvider.System;

    /// <summary>
    /// Засев по ответам мастера первого запуска: базовый набор (или только
    /// квартира) — плюс блоки на «да». Разделы выбранных блоков включаются
    /// настройками. Возвращает число сохранённых записей.
    /// </summary>
    /// <param name="ход">
    /// Ход засева — мягкий: текст для заставки мастера.
    /// </param>
    public int ЗасеятьНовуюБазу(
        СессияБазы сессия, ОтветыМастера ответы,
        Action<string>? журнал = null, IProgress<ХодЭтапа>? ход = null)
    {
        List<IВкладчикЗасева> вкладчики = [];
        // Flat-only drops the base set and every block even if their answers are true. That is why
        // ВключитьРазделы guards the car, pets and children sections with !ТолькоКвартира.
        if (ответы.ТолькоКвартира)
        {
            вкладчики.Add(new НаборКвартиры(ответы.БазоваяВалюта));
        }
        else
        {
            вкладчики.Add(new БазовыйНабор(ответы.БазоваяВалюта));
            вкладчики.AddRange(ответы.Блоки());
        }

        // Returns 0 when the base already has articles, yet the settings below are still written.
        int сохранено = Прогнать(сессия, вкладчики, журнал, ход);

        using КонтекстБазы база = сессия.СоздатьКонтекст();
        СлужбаСпутника.ВключитьПриём(база, true); // Спутник включён «по умолчанию»
        ЗначкиВЛенте.Записать(база, true); // default on
        ВидПрограммы.Спросить(база, true); // вид программы предлагается при первом входе (App.ПредложитьВид)
        ВключитьРазделы(база, ответы);
        return сохранено;
    }

    /// <summary>Засев ответов мастера: включить разделы выбранных блоков.</summary>
    private static void ВключитьРазделы(КонтекстБазы база, ОтветыМастера ответы)
    {
        if (ответы.СвоёДело)
        {
            Настройки.СвоёДело.Записать(база, true);
        }

        if (ответы.Квартира || ответы.ТолькоКвартира)
        {
            Настройки.Квартира.Записать(база, true);
        }

        if (ответы.Автомобиль && !ответы.ТолькоКвартира)
        {
            Гараж.Записать(база, true);
            Сроки.Записать(база, true);
        }

        if (ответы.Животные && !ответы.ТолькоКвартира)
        {
            new СлужбаПитомцев(база).Включить();
        }

        if (ответы.Дети && !ответы.ТолькоКвартира)
        {
            new СлужбаСемьи(база).Включить();
        }

        if (ответы.ТолькоКвартира)
        {
            // Частичная база: в ленте только «Сумма»
            Настройки.ТолькоКвартира.Записать(база, true);
            СтолбцыЛенты.Записать(база,
                new ВидимостьСтолбцов(false, false, true, false, false, false, false));
        }

        if (ответы.Глубина)
        {
            Настройки.Глубина.Записать(база, true);
        }
    }

    /// <summary>Демо-данные (<c>--seed-demo</c>) — для проверки
    /// отчётного ядра вручную.</summary>
    /// <param name="ответы">
    /// Ответы мастера; из них берутся валюта, глубина и «только квартира».
    /// Блоки демо засеиваются все.
    /// </param>
    public int ЗасеятьДемо(СессияБазы сессия, ОтветыМастера? ответы = null,
        Action<string>? журнал = null, IProgress<ХодЭтапа>? ход = null)
    {
        // Null means every block plus the flat. ТолькоКвартира is false, so the cash desk is
        // seeded.
        ответы ??= ОтветыМастера.Всё;
        List<IВкладчикЗасева> вкладчики =
        [
            new БазовыйНабор(ответы.БазоваяВалюта),
        ];
        // Blocks come from Всё, not from ответы, so even a flat-only demo seeds the base set and
        // all blocks. Flat-only only changes settings.
        вкладчики.AddRange(ОтветыМастера.Всё.Блоки()); // полный демо-набор

        // Added last, so it runs after the base set and blocks within the same transaction.
        вкладчики.Add(new ДемоОперации());

        int сохранено = Прогнать(сессия, вкладчики, журнал, ход);

        using КонтекстБазы база = сессия.СоздатьКонтекст();
        // демо должно демонстрировать: значки-теги в открытой ленте + все разделы:
        ЗначкиВЛенте.Записать(база, true);
        Настройки.СвоёДело.Записать(база, true);
        Настройки.Квартира.Записать(база, true);
        Гараж.Записать(база, true);
        Сроки.Записать(база, true);
        Питомцы.Записать(база, true);
        ЗанятияПитомцев.Записать(база, ЗанятияПитомцев.Возможные);
        Семья.Записать(база, true);
        ЗаботаСемьи.Записать(база, ЗаботаСемьи.Возможные);
        if (ответы.Глубина)
        {
            Настройки.Глубина.Записать(база, true);
        }

        // Вклады оформляются на демо-счета
        СлужбаСчетов счета = new(база);
        (string Имя, string Банк)[] вклады =
        [
            ("Карта", "Сбербанк"), ("Накопления", "Сбербанк"),
            ("Кредитка", "Т-Банк"), ("Брокерский счёт", "Т-Банк"),
            ("Автокредит", "ВТБ"),
        ];
        foreach ((string имя, string банк) in вклады)
        {
            // Only non-group accounts whose name matches exactly. A name that is not found is
            // skipped, and duplicates use the first match.
            if (база.Счета.AsNoTracking().FirstOrDefault(с => !с.ЭтоГруппа && с.Название == имя)
                    is { } счёт)
            {
                счета.ОформитьВклад(счёт.Ид, банк, null);
            }
        }

        // Касса — по истории операций. Под «только квартира» не засевается.
        if (!ответы.ТолькоКвартира)
        {
            // Takes today's date from DateTime.Today, not from the injected TimeProvider.
            ДемоКассы.Засеять(база, DateOnly.FromDateTime(DateTime.Today));
        }

        // частичная база: только квартира, без шума
        if (ответы.ТолькоКвартира)
        {
            Настройки.ТолькоКвартира.Записать(база, true);
            СтолбцыЛенты.Записать(база,
                new ВидимостьСтолбцов(false, false, true, false, false, false, false));
        }

        return сохранено;
    }

    /// <summary>Тяжёлый засев глубины (<c>--seed-depth</c>): базовый
    /// набор + автомобиль, дети и выбранные блоки + годы повседневных операций.</summary>
    /// <param name="журнал">Построчно — только фоном: в заставку мастера идёт
    /// мягкий <paramref name="ход"/>.</param>
    public int ЗасеятьГлубину(
        СессияБазы сессия, string? кодВалюты = null,
        Action<string>? журнал = null, IProgress<ХодЭтапа>? ход = null,
        CancellationToken отмена = default, ОтветыМастера? ответы = null)
    {
        // Kept in a variable so Летопись and Сохранено can be read after the run.
        ДемоГлубина глубина = new(ход, отмена, ответы);
        List<IВкладчикЗасева> вкладчики =
        [
            new БазовыйНабор(кодВалюты ?? "RUB"),
            Блок.Автомобиль,
            Блок.Дети,
            глубина,
        ];
        if (ответы is not null)
        {
            // Index 3 puts the chosen blocks after car and children but before depth, so depth
            // always seeds last. Car and children are filtered out to avoid seeding them twice.
            // Example: pets and dacha give base, car, children, pets, dacha, depth.
            вкладчики.InsertRange(3, ответы.Блоки().Where(
                б => б != Блок.Автомобиль && б != Блок.Дети));
        }

        // The saved count is discarded. The method returns the number of operations instead.
        Прогнать(сессия, вкладчики, журнал, ход);
        if (глубина.Летопись is null)
        {
            // Глубина не засеяна — ответ CLI «уже есть данные» (0)
            return 0;
        }

        // Runs after Прогнать's transaction has committed.
        глубина.Дозасеять(сессия, журнал);

        using КонтекстБазы база = сессия.СоздатьКонтекст();
        ЗначкиВЛенте.Записать(база, true);
        Настройки.Глубина.Записать(база, true);
        Гараж.Записать(база, true);
        Сроки.Записать(база, true);
        Настройки.Квартира.Записать(база, true);
        // дети засеиваются всегда — включаем и раздел:
        new СлужбаСемьи(база).Включить();
        if (ответы is not null)
        {
            ВключитьРазделы(база, ответы);
        }

        // Counts every operation in the base, not only the records this call saved.
        return база.Операции.Count();
    }

    /// <summary>
    /// Прогоняет вкладчиков одной транзакцией в одном контексте; уже засеянную
    /// базу пропускает. Возвращает число сохранённых записей.
    /// </summary>
    private int Прогнать(СессияБазы сессия, IReadOnlyList<IВкладчикЗасева> вкладчики,
        Action<string>? журнал, IProgress<ХодЭтапа>? ход = null)
    {
        // No-op default, so callers may pass a null log.
        Action<string> о = журнал ?? (_ => { });
        using КонтекстБазы база = сессия.СоздатьКонтекст();
        // Any article counts as seeded. This is the only guard against seeding twice, and a
        // skipped run reports nothing to ход.
        if (база.Статьи.Any())
        {
            о("База уже засеяна — пропускаю");
            return 0;
        }

        DateOnly сегодня = DateOnly.FromDateTime(_время.GetLocalNow().DateTime);
        КонтекстЗасева засеятель = new(база, сегодня, о, 20260817);

        // If a contributor throws, Commit is never reached and disposing the transaction rolls
        // back the whole seed.
        using (IDbContextTransaction транзакция = база.Database.BeginTransaction())
        {
            foreach (IВкладчикЗасева вкладчик in вкладчики)
            {
                о($"Засев: {вкладчик.Имя}");
                // Depth gets ход in its constructor and reports its own stages. Every other
                // contributor re-reports the same stage at 0.0.
                if (вкладчик is ДемоОперации && ход is not null)
                {
                    ход.Report(new ХодЭтапа("Три месяца примеров", 0.0));
                }
                else if (вкладчик is not ДемоГлубина && ход is not null)
                {
                    ход.Report(new ХодЭтапа("Базовый набор и разделы", 0.0));
                }

                вкладчик.Засеять(засеятель);
            }

            // Depth's own Сохранено is added to the final SaveChanges count.
            int записей = база.SaveChanges()
                          + вкладчики.OfType<ДемоГлубина>().Sum(г => г.Сохранено);
            транзакция.Commit();
            о($"Засеяно записей: {записей}");
            return записей;
        }
    }
}
