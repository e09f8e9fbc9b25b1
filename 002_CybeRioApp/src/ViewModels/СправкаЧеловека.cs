/*
 * Builds an immutable, display-ready card for one family member from the database, through the
 * static factory Собрать. Собрать loads the person and related records untracked and asks
 * СлужбаСемьи for costs, activities, school fees, medicines and the shared pool. It then formats
 * everything into strings and row lists whose content depends on the person's role. Most boolean
 * properties are derived from the role or from whether a string or list is empty, so the view can
 * hide blocks without extra logic. СтрокаЛекарства turns one medicine's stock into a dated, toned
 * row, and НачалоПроекта supplies a fallback start date for the "all time" period.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Справка о члене семьи. Всё считается через <see cref="СлужбаСемьи"/>.</summary>
public sealed record СправкаЧеловека
{
  /// <summary>Счёт на карманные — у всех, кроме родителя, если счёт задан.</summary>
  public bool ЕстьКарман { get; init; }

  /// <summary>Фото из базы для кружка шапки.</summary>
  public Bitmap? Фото { get; init; }
  /// <summary>Строка под именем: возраст, класс, кто платит, телефон и прочее через « · ».</summary>
  public required string Подзаголовок { get; init; }

  /// <summary>Кружок шапки: первая буква имени.</summary>
  public required string Буква { get; init; }

  /// <summary>Сборы в школу — только у ребёнка.</summary>
  public string Сборы { get; init; } = string.Empty;
  /// <summary>
  /// Empty for parents and students, and when neither the current nor the previous year has a
  /// positive sum, so the fees block then stays hidden.
  /// </summary>
  public bool ЕстьСборы => Сборы.Length > 0;
  /// <summary>Остаток на счёте и сколько выдано в этом месяце; не у родителя.</summary>
  public string Карман { get; init; } = string.Empty;

  /// <summary>Заголовок, кнопка и подсказка пустого блока занятий зависят от роли.</summary>
  public string ЗаголовокЗанятий => ЭтоРодитель ? "ПОМОЩЬ — СИДЕЛКА, ВРАЧ НА ДОМ" : "ЗАНЯТИЯ";

  /// <summary>
  /// A student sees received payments split by activity instead of spending by category, matching
  /// the replacement of the rows in Собрать's student branch.
  /// </summary>
  public string ЗаголовокТрат => ЭтоУченик ? "ПОЛУЧЕНО — ПО ЗАНЯТИЯМ" : "ВО ЧТО ОБХОДИТСЯ — ПО СТАТЬЯМ";
  public string КнопкаЗанятия => ЭтоРодитель ? "+ Помощь" : "+ Занятие";
  public string ПустоЗанятия => ЭтоРодитель
      ? "Сиделка, помощница, массаж, врач на дом — «+ Помощь»: за визит или помесячно. «Пришла» и «Оплата…» покажут, оплачено ли и есть ли долг."
      : ЭтоУченик
          ? "Английский, математика, плавание — «+ Занятие»: за урок, абонементом или помесячно. «Был», «Пропустил» и «Оплата…» покажут, кто заплатил вперёд, а кто должен."
          : "Бассейн, английский, рисование — «+ Занятие»: как платим, кто ведёт, где. Оплаты и отметки «был» покажут, оплачено ли вперёд и во сколько обходится занятие с пропусками.";

  /// <summary>Учёт лекарств: по строке на лекарство с остатком и сроками.
  /// Только у родителя — у других ролей строк нет, список пуст и блок не рисуется.</summary>
  public IReadOnlyList<СтрокаЛекарства> Лекарства { get; init; } = [];
  /// <summary>
  /// False for every role except parent, because Собрать builds medicine rows only for a parent.
  /// </summary>
  public bool ЕстьЛекарства => Лекарства.Count > 0;

  /// <summary>Котёл родителя: кто сколько вложил за год, сколько ушло и сколько в котле; только у родителя.
  /// Нет котла — приглашение завести.</summary>
  public string Котёл { get; init; } = string.Empty;
  public bool ЕстьКотёл { get; init; }
  /// <summary>
  /// Shows the "start a pool" invitation only to a parent; for other roles both this and ЕстьКотёл
  /// are false, so neither block appears.
  /// </summary>
  public bool НетКотла => ЭтоРодитель && !ЕстьКотёл;

  /// <summary>Свой счёт родителя: остаток и движение за месяц; нет счёта — приглашение завести.</summary>
  public string СвойСчёт { get; init; } = string.Empty;
  public bool ЕстьСвойСчёт { get; init; }
  /// <summary>
  /// The same rule as the pool: the invitation to open an own account appears only for a parent
  /// without one.
  /// </summary>
  public bool НетСвоегоСчёта => ЭтоРодитель && !ЕстьСвойСчёт;

  /// <summary>
  /// Every Это* flag and role-dependent text reads this value; being init-only, they cannot change
  /// once the record is built.
  /// </summary>
  public Core.Сущности.РольВСемье Роль { get; init; }
  public bool ЭтоРебёнок => Роль == Core.Сущности.РольВСемье.Ребёнок;
  public bool ЭтоРодитель => Роль == Core.Сущности.РольВСемье.Родитель;
  public bool ЭтоУченик => Роль == Core.Сущности.РольВСемье.Ученик;
  /// <summary>
  /// Only a child sees the pocket block, even though ЕстьКарман is also true for a student who has
  /// an account.
  /// </summary>
  public bool КарманВиден => ЭтоРебёнок;

  /// <summary>Подписи кнопок отрезков: у ребёнка — общие, у остальных — свои.</summary>
  public IReadOnlyList<string> Отрезки => ЭтоРебёнок
      ? СемьяМодель.Отрезки
      : ["за 3 месяца", "за 12 месяцев", "всё время"];

  public IBrush Кисть => СемьяМодель.Кисть(Цвет);

  /// <summary>
  /// Always true for a parent, because ЕстьКарман is set only for non-parents.
  /// </summary>
  public bool НетКармана => !ЕстьКарман;

  /// <summary>Сроки этого человека из общего списка сроков.</summary>
  public IReadOnlyList<СтрокаСрока> Сроки { get; init; } = [];
  public bool ЕстьСроки => Сроки.Count > 0;
  public string ПустоСроки => ЭтоУченик
      ? "Экзамен, олимпиада, конец абонемента — «+ Срок»: программа напомнит заранее; сроки видны и в «Сроках»."
      : ЭтоРодитель
          ? "Диспансеризация, анализы, рецепт — «+ Срок»: программа напомнит заранее; они видны и в «Сроках»."
          : "Медосмотр, стоматолог, справка в бассейн — «+ Срок»: программа напомнит заранее; они видны и в «Сроках».";

  public required string Заголовок { get; init; }
  public required string Цвет { get; init; }
  /// <summary>
  /// Identifier of the person this card describes; the list of deadlines is filtered by it.
  /// </summary>
  public required Guid Ид { get; init; }

  /// <summary>Стоимость в месяц за выбранный отрезок; у ученика — полученные оплаты.</summary>
  public string ВМесяц { get; init; } = string.Empty;
  public string ПодписьСтоимости { get; init; } = string.Empty;
  public IReadOnlyList<СтрокаТратМашины> Траты { get; init; } = [];
  public bool ЕстьТраты => Траты.Count > 0;

  /// <summary>Общее на всех за тот же отрезок — отдельной строкой; ученику не показывается.</summary>
  public string ОбщееНаВсех { get; init; } = string.Empty;
  public bool ЕстьОбщее => ОбщееНаВсех.Length > 0;

  public IReadOnlyList<СтрокаЗанятияСемьи> Занятия { get; init; } = [];
  public bool ЕстьЗанятия => Занятия.Count > 0;

  /// <summary>
  /// Returns null when no person has this id. The period index means 0 for three months, 1 for
  /// twelve months and 2 for all time; any other value is clamped into that range.
  /// </summary>
  public static СправкаЧеловека? Собрать(КонтекстБазы база, Guid ид, DateOnly сегодня, int отрезок = 1)
  {
    // Untracked read with the navigation properties included, so the subtitle and the account can
    // be read from this one query.
    var ч = база.ЛюдиСемьи.AsNoTracking()
        .Include(x => x.Проект).Include(x => x.Место).Include(x => x.Счёт).Include(x => x.Врач).Include(x => x.Контакт)
        .FirstOrDefault(x => x.Ид == ид);
    if (ч is null) return null;
    var служба = new СлужбаСемьи(база);
    var р = ПитомцыМодель.Рубли(база);
    bool родитель = ч.Роль == Core.Сущности.РольВСемье.Родитель, ученик = ч.Роль == Core.Сущности.РольВСемье.Ученик;

    // Подпись: возраст, класс (не у родителя), кто платит, телефон, жильё, место, врач, проект.
    var детали = new List<string>();
    // Age, followed by the birth date when it is known, for example age 12 with a known date gives
    // "12 (с 05.03.2013)"; an unknown birth date gives only "12".
    if (СлужбаСемьи.Возраст(ч, сегодня) is { } в)
      детали.Add($"{в}{(ч.ДатаРождения is null ? null : $" (с {ч.ДатаРождения.Value:dd.MM.yyyy})")}");
    // The school class is omitted for a parent.
    if (!родитель && СлужбаСемьи.КлассСейчас(ч, сегодня) is { } кл) детали.Add($"{кл} класс");
    if (ч.Контакт is { } плательщик) детали.Add($"платит: {плательщик.Название}");
    var телефон = ч.Телефон;
    if (!string.IsNullOrEmpty(телефон)) детали.Add(телефон);
    var жильё = СемьяМодель.ЖильёСловами(ч.Жильё);
    if (!string.IsNullOrEmpty(жильё)) детали.Add(жильё);
    if (ч.Место is { } место) детали.Add(место.Название);
    if (ч.Врач is { } врачПриём) детали.Add($"врач: {врачПриём.Название}");
    // The wording depends on role: a student's project holds payments received, while other roles'
    // projects hold spending.
    if (ч.Проект is { } проектЧеловека) детали.Add($"{(ученик ? "оплаты" : "траты")} — проект «{проектЧеловека.Название}»");
    if (ч.Архивный) детали.Add("в архиве");

    // For example, 5 becomes 2 and -1 becomes 0. For period 0 with today 15 May, the range is 16
    // Feb to 15 May inclusive. "All time" falls back from the birth date to the first project
    // entry, and then to the twelve-month start.
    отрезок = Math.Clamp(отрезок, 0, 2);
    // «Всё время» — от рождения, а если дата неизвестна — от первой операции по проектам человека.
    var от = отрезок == 0
        ? сегодня.AddMonths(-3).AddDays(1)
        : отрезок == 2
            ? ч.ДатаРождения ?? НачалоПроекта(база, служба.ВеткаЧеловека(ч.Ид)) ?? сегодня.AddMonths(-12).AddDays(1)
            : сегодня.AddMonths(-12).AddDays(1);
    var стоимость = служба.Стоимость(ид, от, сегодня);
    // Only the first six categories get their own row. Each share is a fraction of the total
    // formatted with P0 and with the space before the percent sign removed, so 3000 of 12000 gives
    // "25%". When the total is zero the share stays empty, which avoids a division by zero.
    var строки = стоимость.ПоСтатьям.Take(6).Select(х => new СтрокаТратМашины(
        х.Название, р(х.Сумма),
        стоимость.Траты > 0 ? $"{(double)х.Сумма / стоимость.Траты:P0}".Replace(" %", "%") : ""))
        .ToList();
    // All categories after the sixth are merged into one "прочее" row, added only when their sum
    // is positive.
    var прочее = стоимость.ПоСтатьям.Skip(6).Sum(х => х.Сумма);
    if (прочее > 0) строки.Add(new СтрокаТратМашины(
        "прочее", р(прочее),
        стоимость.Траты > 0 ? $"{(double)прочее / стоимость.Траты:P0}".Replace(" %", "%") : ""));

    // The caption starts with the period label and its total. "Since birth" is added only when the
    // period is not already all time and that sum is larger. The previous year's figure is added
    // only for the twelve-month period.
    var стоимостьПодпись = new List<string> { $"{СемьяМодель.Отрезки[Math.Clamp(отрезок, 0, 2)]} — {р(стоимость.Траты)}" };
    if (отрезок != 2 && стоимость.СРождения > стоимость.Траты) стоимостьПодпись.Add($"с рождения — {р(стоимость.СРождения)}");
    if (отрезок == 1 && стоимость.ГодНазад > 0) стоимостьПодпись.Add($"годом раньше — {р(стоимость.ГодНазад)}");

    // One row per activity. Contact and place names are fetched by separate queries for each
    // activity, and a missing record is simply left out.
    var занятия = служба.Занятия(ид).Select(з =>
    {
      var расчёт = служба.Расчёт(з.Ид, сегодня);
      var (итог, класс) = СемьяМодель.ИтогСловами(з, расчёт, р, сегодня, родитель, ученик);
      var подробности = new List<string>();
      if (з.КонтактИд is { } клиент && база.Контакты.AsNoTracking().Where(x => x.Ид == клиент).Select(x => x.Название).FirstOrDefault() is { } клиентИмя) подробности.Add(клиентИмя);
      if (з.МестоИд is { } местоЗанятия && база.Магазины.AsNoTracking().Where(x => x.Ид == местоЗанятия).Select(x => x.Название).FirstOrDefault() is { } местоИмя) подробности.Add(местоИмя);
      // The per-visit line appears only when a price per attendance is known and the activity is
      // open. Склонить picks the Russian plural form for the count of visits.
      var посещение = расчёт.ЦенаПосещения is { } цена && з.Закрыто is false
          ? (родитель
              ? $"за год {расчёт.Был12} {СемьяМодель.Склонить(расчёт.Был12, "визит", "визита", "визитов")} — по {р(цена)} за визит"
              : $"за год {расчёт.Был12} {СемьяМодель.Склонить(расчёт.Был12, "посещение", "посещения", "посещений")} — по {р(цена)} за посещение")
          : string.Empty;
      // The day strip covers 35 days back to 14 days ahead. Its labels are "came/didn't come" for
      // a parent's helper and "attended/missed" for the other roles.
      var дни = родитель
          ? СемьяМодель.ПолоскаДней(служба.Дни(з, сегодня.AddDays(-35), сегодня.AddDays(14), сегодня), сегодня, "пришла", "не пришла")
          : СемьяМодель.ПолоскаДней(служба.Дни(з, сегодня.AddDays(-35), сегодня.AddDays(14), сегодня), сегодня, "был", "пропустил");
      var расписание = з.Расписание is null ? string.Empty
          : з.Расписание + (служба.Следующее(з, сегодня) is { } урок
              ? " · следующее — " + СемьяМодель.КогдаДень(урок.Дата, урок.Время, сегодня)
              : string.Empty);
      var запись = родитель
          ? new СтрокаЗанятияСемьи(з.Ид, з.Название, string.Join(" · ", подробности), СемьяМодель.ОплатаСловами(з, р, "визит"),
              итог, класс, посещение, з.Закрыто, "Пришла", "Не пришла")
          : new СтрокаЗанятияСемьи(з.Ид, з.Название, string.Join(" · ", подробности), СемьяМодель.ОплатаСловами(з, р, "занятие"),
              итог, класс, посещение, з.Закрыто, "Был", "Пропустил");
      // Fields outside the constructor are added with a with-expression. A pause is offered only
      // for a scheduled, open activity of a person who is not archived.
      return запись with { Когда = расписание, ЕстьРасписание = з.Расписание is not null, Дни = дни,
        МожноПерерыв = з.Расписание is not null && !з.Закрыто && !ч.Архивный };
    }).ToList();

    // Сборы в школу: за текущий год и, если были, за прошлый.
    var сборы = служба.Сборы(ид, сегодня);
    // The current-year text appears even when only the previous year had fees, for example
    // "Июль–сентябрь" with a zero current sum followed by the previous year's amount.
    var сборыСтрока = сборы.Сумма > 0 || сборы.СуммаРаньше > 0
        ? $"Июль–сентябрь {сборы.Год} — {р(сборы.Сумма)}"
          + (сборы.СуммаРаньше > 0 ? $", {сборы.ГодРаньше} — {р(сборы.СуммаРаньше)}" : string.Empty)
        : string.Empty;

    string карман = string.Empty;
    // Pocket money applies to non-parents who have an account; a parent's account is handled below
    // as their own account.
    if (!родитель && ч.Счёт is { } счёт)
    {
      var остаток = new СлужбаОпераций(база).Остаток(счёт.Ид);
      var месяц = new DateOnly(сегодня.Year, сегодня.Month, 1);
      // Counts positive movements into the account from transfer operations dated from the 1st of
      // this month through today, without filtering on confirmation. The amounts are loaded with
      // ToList and summed in memory.
      var выдано = база.Движения.AsNoTracking()
          .Where(д => д.СчётИд == счёт.Ид && д.Сумма > 0)
          .Join(база.Операции.AsNoTracking().Where(о => о.Дата >= месяц && о.Дата <= сегодня && о.Вид == ВидОперации.Перевод),
              д => д.ОперацияИд, о => о.Ид, (д, _) => д.Сумма)
          .ToList().Sum();
      карман = $"«{счёт.Название}»: на счёте {р(остаток)}"
               + (выдано > 0 ? $" · выдано в этом месяце {р(выдано)}" : string.Empty);
    }

    // Medicine rows exist only for a parent, which keeps ЕстьЛекарства false for other roles.
    var лекарства = родитель
        ? служба.Лекарства(ид).Select(л => СтрокаЛекарства(л, сегодня)).ToList()
        : new List<СтрокаЛекарства>();

    string котёл = string.Empty;
    // The pool covers the calendar year from 1 January. When Котёл returns null the string stays
    // empty, so ЕстьКотёл is false and НетКотла shows the invitation.
    if (родитель && служба.Котёл(ид, new DateOnly(сегодня.Year, 1, 1), сегодня) is { } касса)
    {
      var вложили = касса.Вложили.Count == 0 ? "пока никто не вносил"
          : "вложили: " + string.Join(" · ", касса.Вложили.Select(x => $"{x.Кто} {р(x.Сумма)}"));
      котёл = $"«{касса.Котёл}» · за {сегодня.Year} год {вложили}; ушло {р(касса.Ушло)} · в котле {р(касса.ВКотле)}";
    }

    string собственный = string.Empty;
    // The parent's own account counts only confirmed operations in the current month.
    if (родитель && ч.Счёт is { } своя)
    {
      var остаток = new СлужбаОпераций(база).Остаток(своя.Ид);
      var месяц = new DateOnly(сегодня.Year, сегодня.Month, 1);
      var движения = база.Движения.AsNoTracking().Where(д => д.СчётИд == своя.Ид)
          .Join(база.Операции.AsNoTracking().Where(о => о.Подтверждена && о.Дата >= месяц && о.Дата <= сегодня),
              д => д.ОперацияИд, о => о.Ид, (д, _) => д.Сумма)
          .ToList();
      // Movements are split by sign, and the outgoing sum is negated to be positive: +5000, -1200
      // and -300 give пришло 5000 and ушло 1500. The monthly suffix is shown only when their total
      // is positive.
      var пришло = движения.Where(х => х > 0).Sum();
      var ушло = -движения.Where(х => х < 0).Sum();
      собственный = $"«{своя.Название}»: на счёте {р(остаток)}"
                    + (пришло + ушло > 0 ? $" · в этом месяце пришло {р(пришло)}, потрачено {р(ушло)}" : string.Empty);
    }

    var вМесяц = стоимость.Траты > 0
        ? $"{р(стоимость.ВМесяц)} в месяц"
        : "трат пока нет";
    // For a parent, "since birth" is relabelled "all time". With no spending, a role-specific hint
    // explains where entries come from.
    var подпись = стоимость.Траты > 0
        ? string.Join(" · ", стоимостьПодпись).Replace("с рождения —", родитель ? "всё время —" : "с рождения —")
        : (родитель
            ? "Траты на уход — в реестре с проектом родителя; лекарства — кнопкой «Купил…», сиделка — «Оплата…»."
            : "Траты на ребёнка — в реестре с его проектом; оплаты занятий — кнопкой «Оплата…» у занятия.");

    // Ученику вместо трат — полученные оплаты по занятиям за тот же отрезок.
    if (ученик)
    {
      // For a student, all time starts from DateOnly.MinValue rather than from the birth date.
      var начало = отрезок == 2 ? DateOnly.MinValue : от;
      var (получено, поЗанятиям) = служба.Получено(ид, начало, сегодня);
      // A second query limited to the current month; only its total is used.
      var вЭтомМесяце = служба.Получено(ид, new DateOnly(сегодня.Year, сегодня.Month, 1), сегодня).Item1;
      var перваяЗапись = ТратыПроектов.ПерваяЗапись(база, служба.ВеткаЧеловека(ид), начало, сегодня);
      // A cost object is built only to reuse its monthly average. It starts from the first entry
      // when one exists, otherwise from the period start, with no categories and zero for the
      // other figures.
      var заОтрезок = new СтоимостьЧеловека(перваяЗапись.GetValueOrDefault(от), сегодня, получено,
          Array.Empty<СтатьяТратМашины>(), 0, 0, 0, перваяЗапись);
      вМесяц = получено > 0 ? $"{р(заОтрезок.ВМесяц)} в месяц" : "оплат пока нет";
      подпись = получено <= 0
          ? "Оплаты — кнопкой «Оплата…» у занятия: доходом от того, кто платит, с проектом ученика."
          : $"{(отрезок == 2 ? "всё время" : СемьяМодель.Отрезки[отрезок])} получено — {р(получено)} · в этом месяце — {р(вЭтомМесяце)}";
      // The spending rows are replaced by one row per activity, with shares of the received total
      // and the same zero guard.
      строки = поЗанятиям.Select(х => new СтрокаТратМашины(
          х.Item1, р(х.Item2),
          получено > 0 ? $"{(double)х.Item2 / получено:P0}".Replace(" %", "%") : ""))
          .ToList();
    }

    // The colour falls back to the first palette colour, and the photo is opened at size 192. The
    // shared-cost line is hidden for students and for non-positive amounts. Fees are kept only for
    // roles other than parent and student.
    return new()
    {
      Ид = ид, Роль = ч.Роль, Заголовок = ч.Название, Подзаголовок = string.Join(" · ", детали),
      Буква = СемьяМодель.Буква(ч.Название),
      Цвет = ч.Цвет ?? СлужбаСемьи.Цвета[0],
      Фото = ФотоМашины.Открыть(ч.Ид, служба.Фото(ч.Ид), 192),
      ВМесяц = вМесяц,
      ПодписьСтоимости = подпись,
      Траты = строки,
      ОбщееНаВсех = ученик || стоимость.ОбщееНаВсех <= 0 ? string.Empty
          : $"Плюс общее на {(родитель ? "обоих родителей" : "всех детей")} за тот же отрезок — {р(стоимость.ОбщееНаВсех)} (отдельной строкой, поровну не делится).",
      Занятия = занятия,
      Сроки = new СлужбаСроков(база).Список(сегодня, ч.Архивный).Where(с => с.Срок.ЧеловекИд == ид).Select(с => new СтрокаСрока(
          с.Срок.Ид, с.Срок.Название, СправкаСрока.Значок(с.Срок.Вид), string.Empty,
          с.Когда, с.Тон, с.Срок.Архивный)).ToList(),
      Сборы = родитель || ученик ? string.Empty : сборыСтрока,
      Карман = карман,
      ЕстьКарман = !родитель && ч.Счёт is not null,
      Лекарства = лекарства,
      Котёл = котёл,
      ЕстьКотёл = котёл.Length > 0,
      СвойСчёт = собственный,
      ЕстьСвойСчёт = собственный.Length > 0,
    };
  }

  /// <summary>Строка лекарства: остаток на сегодня и до какого числа хватит.
  /// Когда подошла дата «купить» — строка помечается как важная.</summary>
  public static СтрокаЛекарства СтрокаЛекарства(Core.Сущности.ЛекарствоСемьи л, DateOnly сегодня)
  {
    // Up to two decimals in Russian culture, so 1.5 becomes "1,5" and 2 becomes "2".
    string ВДень(decimal д) => д.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));

    var запас = СлужбаСемьи.Запас(л, сегодня);
    // The remaining count is rounded down, so 7.8 units left shows as "7".
    var упаковка = $"{ВДень(л.ВДень)} в день · в упаковке {л.ВУпаковке} · осталось {ВДень(Math.Floor(запас.Сейчас))}";
    // A closed medicine returns first with a neutral tone and the closed flag set, before any
    // dates are checked.
    if (л.Закрыто)
      return new(л.Ид, л.Название, упаковка, "больше не принимает", ТонСрока.Нейтральный, true);
    // Without run-out and buy-by dates the stock cannot be projected, and the row explains that
    // the daily dose is not set.
    if (запас.ХватитДо is null || запас.КупитьДо is null)
      return new(л.Ид, л.Название, упаковка, "не убывает — «в день» не задано", ТонСрока.Нейтральный);
    var (хватит, купить) = (запас.ХватитДо.Value, запас.КупитьДо.Value);
    // Zero or fewer days left marks the row overdue. A null day count does not match this pattern.
    if (запас.Дней is <= 0)
      return new(л.Ид, л.Название, упаковка, $"кончилось {хватит:dd.MM} — купить", ТонСрока.Просрочен);
    // From the buy-by date onward, but before run-out, the row gets the "important soon" tone.
    // Earlier dates get the normal tone.
    if (сегодня >= купить)
      return new(л.Ид, л.Название, упаковка, $"хватит до {хватит:dd.MM} — пора купить", ТонСрока.ВажныйСкоро);
    return new(л.Ид, л.Название, упаковка, $"хватит до {хватит:dd.MM} · купить до {купить:dd.MM}", ТонСрока.Обычный);
  }

  /// <summary>Дата первой операции по проектам ветки человека.
  /// Нет ни одной записи в проекте — <c>null</c>.</summary>
  private static DateOnly? НачалоПроекта(КонтекстБазы база, List<Guid> ветка)
      => ТратыПроектов.ПерваяЗапись(база, ветка, DateOnly.MinValue, DateOnly.MaxValue);
}
