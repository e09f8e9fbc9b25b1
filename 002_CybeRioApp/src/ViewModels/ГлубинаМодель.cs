/*
 * Computes and lays out the "measure" tab, and compares the declared intention with the actual
 * shares of meanings. ПеречитатьМеру reads the base unit and the measure from the database and
 * resets the manual values. It then runs ПределыПолзунков and СобратьМеру, which rebuilds tiles,
 * ladder and picture and ends in Известить. The slider setters snap their input to a step, store
 * it and call СобратьМеру again. Notifications go through Тихо, which raises _мераТихо so that
 * slider writes echoed back during notification are ignored. СобратьНамерение fills the
 * discrepancy rows and a summary, and returns the point of the intended figure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Модель окна «Глубина»: мера прочности запаса и заявленное против того, что на деле, по смыслам.
/// </summary>
public sealed partial class ГлубинаМодель : ObservableObject
{
    // ═══ Мера прочности (вкладка «Мера») ═══

    private static string Длительность(int месяцев)
    {
        // Splits the count into whole years and leftover months, e.g. 27 gives 2 and 3.
        var лет = месяцев / 12;
        var месяц = месяцев % 12;
        // Russian plural choice: ending in 1 but not 11 takes the singular; ending in 2–4 outside
        // 12–14 takes the paucal; all else takes the genitive plural. So 22 gives "года" and 12
        // gives "лет".
        string Л(int n) => n % 10 == 1 && n % 100 != 11 ? "год"
            : n % 10 is >= 2 and <= 4 && n % 100 is < 10 or >= 20 ? "года" : "лет";
        string М(int n) => n % 10 == 1 && n % 100 != 11 ? "месяц"
            : n % 10 is >= 2 and <= 4 && n % 100 is < 10 or >= 20 ? "месяца" : "месяцев";
        // When both parts are zero the last arm runs, so 0 months gives "0 месяцев".
        return (лет, месяц) switch
        {
            (not 0, not 0) => $"{лет} {Л(лет)} {месяц} {М(месяц)}",
            (not 0, _) => $"{лет} {Л(лет)}",
            _ => $"{месяц} {М(месяц)}",
        };
    }

    /// <summary>
    /// Below one year this returns a fixed phrase; otherwise it returns the value with one decimal.
    /// </summary>
    private static string ЛетСловами(double лет)
    {
        // The ru-RU culture makes the decimal separator a comma.
        var ру = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
        return лет < 1 ? "Меньше года"
            : лет < 2 ? лет.ToString("0.0", ру) + " года"
            : лет.ToString("0.0", ру) + " года";
    }

    public bool ЭтоМера
    {
        // Tab index 4 is this tab; setting false does nothing, so leaving the tab happens by
        // selecting another one.
        get => _вкладка == 4;
        set { if (value) Вкладка = 4; }
    }

    /// <summary>Картина вкладки «Мера»: запас, платежи, доход и линии смыслов.</summary>
    public КартинаМеры? МераКартина { get => _мераКартина; private set => SetProperty(ref _мераКартина, value); }

    /// <summary>
    /// Setting this only raises a change; it does not rebuild the measure.
    /// </summary>
    public double МераНаведено { get => _мераНаведено; set => SetProperty(ref _мераНаведено, value); }

    public bool МераЕсть => _мера is { МалоДанных: false };

    /// <summary>Кривая есть, только когда данных хватает и в обычном месяце есть доход.
    /// Плитки остаются и без неё: на сколько хватит запаса на одних тратах.</summary>
    public bool МераКриваяЕсть => _мера is { МалоДанных: false, НетДохода: false };

    /// <summary>
    /// True only when a measure is loaded but has no curve, which sets this case apart from "not
    /// loaded yet".
    /// </summary>
    public bool МераКривойНет => _мера is not null && !МераКриваяЕсть;

    public string МераКривойНетТекст
    {
        get
        {
            // With no measure the text is empty, so nothing is shown.
            if (_мера is not { } м) return "";
            if (м.МалоДанных)
                return "Записей меньше чем за два полных месяца — мере не на чем стоять: обычный"
                     + " месяц — медиана последних полных месяцев, как в «Запасе прочности»."
                     + " Ведите учёт, мера появится сама.";
            if (м.НетДохода)
            {
                // The wording depends on whether income appeared in some months or in none of
                // them.
                var тогда = м.МесяцевСДоходом > 0
                    ? "В обычном месяце дохода нет: он был только в " + м.МесяцевСДоходом + " мес. из "
                      + м.Запас.Месяцы.Count + " — кривой не на чем стоять."
                    : "Дохода в записях за последние полгода нет — кривой не на чем стоять:"
                      + " падать нечему.";
                return тогда + " Плитки сверху говорят, на сколько хватит запаса на одних тратах.";
            }
            return "";
        }
    }

    /// <summary>Уходит больше, чем приходит: граница меры «как жили» — ноль, запас тратится
    /// и без падения дохода. Текст говорит почему, вместе с границей сжавшегося, когда она есть.</summary>
    public bool МераОсобо => МераКриваяЕсть && _мера!.ТратитсяБезПадения(_мераДобавка);

    public string МераОсобоТекст
    {
        get
        {
            if (!МераОсобо) return "";
            var текст = "Уходит больше, чем приходит: при прежней жизни запас тратится"
                      + " и без падения дохода — граница меры «как жили» ноль.";
            // The extra sentence appears only with more than one step and a first-step boundary
            // that is non-null and above zero.
            if (_мера!.Ступени.Count > 1
                && _мера.Граница(_мера.Первая, _мераДобавка) is { } дальше and > 0)
                текст += $" Сжавшись до «{_мера.Первая.Смысл!.Название}», запас не тратился бы"
                       + $" до падения дохода на {ПроцентМеры(дальше)}.";
            return текст;
        }
    }

    /// <summary>Смыслов нет — сжимать нечего.</summary>
    public bool МераБезСмыслов => МераЕсть && !_мера!.ЕстьСмыслы;

    public string МераНеразнесено { get => _мераНеразнесено; private set => SetProperty(ref _мераНеразнесено, value); }

    public double МераЗапасНаибольший => _мераЗапасНаибольший;
    public double МераЗапасШаг => _мераЗапасШаг;
    public double МераДобавкаНаибольший => _мераДобавкаНаибольший;
    public double МераДобавкаШаг => _мераДобавкаШаг;

    // Ручное значение меры полностью вытесняет запасы и вложения, пока оставлено:
    // «если бы у меня было столько» проверяется в плитках и на графике.
    private long ЗапасМеры => _мераЗапасСвой ?? (_мера?.ЗапасНа(_мераСВложениями) ?? 0);

    public double МераЗапасПолзунок
    {
        // Clamped at zero because the slider cannot go below it, though the reserve itself can be
        // negative.
        get => Math.Max(0, ЗапасМеры);
        set
        {
            // Ignored before a measure exists and while Тихо is notifying, so a slider echoing a
            // changed range does not create a manual value.
            if (_мера is null || _мераТихо) return;
            // Snaps to the step: with a step of 500, an input of 12 340 gives 24.68, rounded to
            // 25, which is 12 500.
            var шаг = (long)Math.Round(Math.Max(0, value) / _мераЗапасШаг) * _мераЗапасШаг;
            var просто = Math.Max(0, _мера.ЗапасНа(_мераСВложениями));
            // Within half a step of the real reserve the override is dropped. Example: real 12
            // 300, snapped 12 500, step 500: the gap 200 is under 250, so the value becomes null
            // and the slider returns to the recorded reserve.
            long? свой = Math.Abs(шаг - просто) < _мераЗапасШаг / 2.0 ? null : шаг;
            // An unchanged override skips the rebuild.
            if (свой == _мераЗапасСвой) return;
            _мераЗапасСвой = свой;
            СобратьМеру();
        }
    }

    public string МераЗапасТекст => Целыми(ЗапасМеры);

    /// <summary>Запас меры задан рукой, а не взят из записей.</summary>
    public bool МераЗапасИзменён => _мераЗапасСвой is not null;

    /// <summary>Добавка — «если бы ещё сверху» к ежемесячному платежу: не меньше нуля, с шагом ползунка.</summary>
    public double МераДобавкаПолзунок
    {
        get => _мераДобавка;
        set
        {
            if (_мера is null || _мераТихо) return;
            // Same snapping for the addition; negative input is clamped to zero first.
            var шаг = (long)Math.Round(Math.Max(0d, value) / _мераДобавкаШаг) * _мераДобавкаШаг;
            if (шаг == _мераДобавка) return;
            _мераДобавка = шаг;
            СобратьМеру();
        }
    }

    /// <summary>
    /// Zero or less shows "нет"; otherwise the amount gets a plus sign.
    /// </summary>
    public string МераДобавкаТекст => _мераДобавка <= 0 ? "нет" : "+ " + Целыми(_мераДобавка);
    public bool МераДобавкаЕсть => _мераДобавка > 0;

    /// <summary>Переключатель вложений нужен, только когда вложения есть.</summary>
    public bool МераЕстьВложения => _мера is { Вложения: > 0 };

    public bool МераСВложениями
    {
        get => _мераСВложениями;
        set
        {
            // A manual reserve refers to the old base, so it is cleared, and the limits are
            // recomputed because the reserve bound depends on the toggle.
            if (_мераСВложениями == value) return;
            _мераСВложениями = value;
            _мераЗапасСвой = null;
            ПределыПолзунков();
            СобратьМеру();
        }
    }

    /// <summary>Вернуть запас к обычному — чтобы заново «пощупать» ручное значение.</summary>
    public void МераЗапасКакЕсть() { _мераЗапасСвой = null; СобратьМеру(); }
    /// <summary>
    /// Resets the addition and rebuilds at once.
    /// </summary>
    public void МераБезДобавки() { _мераДобавка = 0; СобратьМеру(); }

    /// <summary>Перечитывает из базы базовую единицу учёта и меру прочности и сбрасывает ручные значения ползунков.</summary>
    private void ПеречитатьМеру()
    {
        // The key taken before reading is handed back to Посчитано after the rebuild.
        var ключ = _свежестьМеры.Начать();
        using (var контекст = _сессия.СоздатьКонтекст())
        {
            // With no base unit, amounts use 2 decimal places and an empty symbol.
            var базовая = контекст.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
            _знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
            // A non-empty Символ wins; otherwise Код is used, and failing that an empty string.
            _символ = базовая?.Символ is { Length: > 0 } с ? с : базовая?.Код ?? "";
            // The measure is computed while the context is open; the context is disposed right
            // after.
            _мера = new СлужбаМеры(контекст).Посчитать(Сегодня);
        }
        // Every reread drops both manual slider values.
        _мераЗапасСвой = null;
        _мераДобавка = 0;
        // Вложений больше нет — переключатель «с вложениями» снимается.
        if (_мера is { Вложения: <= 0 } && _мераСВложениями)
        {
            // The field is set directly with its own notification; the setter would also clear the
            // manual reserve and rebuild, and both happen just below anyway.
            _мераСВложениями = false;
            OnPropertyChanged(nameof(МераСВложениями));
        }
        ПределыПолзунков();
        СобратьМеру();
        _свежестьМеры.Посчитано(ключ, null);
    }

    /// <summary>
    /// Without a measure the limits keep their previous values.
    /// </summary>
    private void ПределыПолзунков()
    {
        if (_мера is not { } м) return;
        var множитель = Деньги.Множитель(_знаков);
        // Верх ползунка запаса — наибольшее из двойного запаса, года трат с платежами и порога.
        var запас = Красиво(Math.Max(Math.Max(2 * м.ЗапасНа(_мераСВложениями), 12 * (м.ОбычныеТраты + м.Платежи)), 100_000 * множитель));
        // The addition bound is the largest of half the income, half the normal spending and 10
        // 000 whole units, rounded by Красиво; its step is one hundredth of it.
        var добавка = Красиво(Math.Max(Math.Max(м.Доход / 2, м.ОбычныеТраты / 2), 10_000 * множитель));
        _мераЗапасНаибольший = запас;
        // One two-hundredth of the bound and never below 1: a bound of 500 000 gives a step of 2
        // 500.
        _мераЗапасШаг = Math.Max(1, запас / 200);
        _мераДобавкаНаибольший = добавка;
        _мераДобавкаШаг = Math.Max(1, добавка / 100);
        // A smaller new bound pulls the current addition down to it.
        _мераДобавка = Math.Min(_мераДобавка, добавка);
        // Тихо: пределы меняются при живом ползунке — ему двигать не велено.
        Тихо(nameof(МераЗапасНаибольший), nameof(МераЗапасШаг), nameof(МераДобавкаНаибольший), nameof(МераДобавкаШаг));
    }

    /// <summary>Извещает о свойствах так, что ползунки тем временем не пишут значения обратно.</summary>
    private void Тихо(params string[] имена)
    {
        var было = _мераТихо;
        _мераТихо = true;
        try { foreach (var имя in имена) OnPropertyChanged(имя); }
        finally { _мераТихо = было; }
    }

    /// <summary>
    /// Rounds up to 1, 2 or 5 times a power of ten, or the next power. For 3 400 the order becomes
    /// 1 000; 1 000 and 2 000 fall short, so 5 000 is returned.
    /// </summary>
    private static long Красиво(long число)
    {
        // Zero and negative inputs give 1, so steps derived from the result are never zero.
        if (число <= 1) return 1;
        long порядок = 1;
        while (порядок <= число / 10) порядок *= 10;
        // Округление вверх до 1, 2, 5 или 10 единиц старшего разряда.
        foreach (var к in new long[] { 1, 2, 5, 10 })
            if (к * порядок >= число) return к * порядок;
        return 10 * порядок;
    }

    /// <summary>Плитки, картина и лестница — все из одной <see cref="МераПрочности"/> и выбранных ползунков.</summary>
    private void СобратьМеру()
    {
        // The collections are always cleared first; with no data the picture is null and the text
        // empty, but notification still runs.
        МераПлитки.Clear();
        МераЛестница.Clear();
        if (_мера is not { } м || м.МалоДанных)
        {
            МераКартина = null;
            МераНеразнесено = "";
            Известить();
            return;
        }
        // A manual reserve, when set, replaces the computed one in every tile and line below.
        var запас = ЗапасМеры;
        var добавка = _мераДобавка;
        // The slider addition is counted together with the debt payments.
        var платежи = м.Платежи + добавка;
        var нижний = м.ЕстьСмыслы ? м.Первая.Смысл!.Название : null;
        // A ladder with a single step has nothing to shrink.
        var хватает = м.Ступени.Count > 1;
        var обычно = $"Обычный месяц — медиана трат за последние {м.Запас.Месяцы.Count} мес., как в «Запасе"
                   + " прочности»; возвраты вычтены, переводы в сосуды — не траты.";
        // The caption says whether the reserve came from records (with or without investments) or
        // from the slider.
        var подпись = _мераЗапасСвой is null
            ? (_мераСВложениями ? "быстрые деньги и вложения " : "быстрые деньги ") + Целыми(запас)
            : "если бы в запасе было " + Целыми(запас);
        if (м.ОбычныеТраты > 0)
        {
            // Reserve in normal months, e.g. 300 000 ÷ 60 000 = 5.0; above 24 months it is shown
            // in words.
            var прочность = (decimal)Math.Max(0, запас) / м.ОбычныеТраты;
            МераПлитки.Add(прочность <= 24
                ? new ПлиткаМеры("Запас", прочность.ToString("0.0", Ру), "обычного месяца",
                    подпись + " ÷ обычный месяц " + Целыми(м.ОбычныеТраты),
                    обычно + (_мераСВложениями || _мераЗапасСвой is not null ? "" : " Без вложений это та же подушка."))
                : new ПлиткаМеры("Запас", "больше двух лет", "обычных трат",
                    подпись + " ÷ обычный месяц " + Целыми(м.ОбычныеТраты), обычно));
        }
        else МераПлитки.Add(new ПлиткаМеры("Запас", "—", "", подпись
            + "; обычных трат пока не видно — делить не на что", обычно));
        // Months the reserve lasts with no income and unchanged spending; Месяцы turns null into
        // "не тратится" and more than 24 into words.
        var (без, безП) = Месяцы(м.Месяцев(м.КакЖили, 1, запас, добавка));
        МераПлитки.Add(new ПлиткаМеры("Без дохода, как жили", без, безП,
            платежи > 0 ? $"траты {Целыми(м.ОбычныеТраты)} и платежи {Целыми(платежи)} в месяц"
                        : "траты " + Целыми(м.ОбычныеТраты) + " в месяц",
            "Если дохода не станет совсем, а жизнь останется прежней: все траты обычного месяца"
            + " и платежи по долгам — из запаса."));
        if (!м.ЕстьСмыслы)
            МераПлитки.Add(new ПлиткаМеры("Сжаться не до чего", "—", "",
                "смыслов нет: мера не знает, что можно сжать",
                "Смыслы говорят, что можно сжать, а что нельзя. Разнесите траты в «Мастерской» — появится лестница."));
        else
        {
            // Same count, but spending only on the first meaning and on unallocated spending.
            var (s1, s1П) = Месяцы(м.Месяцев(м.Первая, 1, запас, добавка));
            МераПлитки.Add(new ПлиткаМеры("Сжавшись до «" + нижний + "»", s1, s1П,
                хватает ? $"«{нижний}» и не разнесённое — {Целыми(м.Первая.Траты)} в месяц"
                          + (платежи > 0 ? ", платежи — " + Целыми(платежи) : "")
                        : "смысл один — сжимать нечего",
                "Без дохода, оставив только «" + нижний + "» — первый смысл по порядку — и то, что не"
                + " разнесено. Порядок смыслов задаётся в «Смыслах…»."));
        }
        const string оГранице = "До какого падения дохода запас не тратится: до границы удар — погода,"
                           + " просто меньше копится; за ней запас пустеет. Как жили — это норма сбережений"
                           + " «Запаса прочности» за вычетом платежей по долгам, только по медианам месяцев";
        // The savings rate, when present, is appended as a rounded percent.
        var подробно = оГранице
                     + (м.Запас.НормаСбережений is { } н ? $", а норма там — по суммам полугодия"
                        + $" (сейчас {Math.Round(н * 100):0}\u00A0%)" : "")
                     + ": при неровных месяцах они расходятся на пару процентов.";
        if (м.НетДохода)
            МераПлитки.Add(new ПлиткаМеры("Граница меры", "—", "", "дохода в записях нет — падать нечему", подробно));
        else
        {
            // The boundary is taken as non-null here because НетДохода is false on this branch.
            var гр = м.Граница(м.КакЖили, добавка)!.Value;
            var текст = м.ТратитсяБезПадения(добавка) ? "как жили: запас тратится и без падения дохода" : "как жили";
            if (хватает) текст += "; сжавшись до «" + нижний + "» — " + ПроцентМеры(м.Граница(м.Первая, добавка)!.Value);
            МераПлитки.Add(new ПлиткаМеры("Граница меры", ПроцентМеры(гр), "", текст, подробно));
        }
        // Three texts: no meanings, some share unallocated (with the share of piles, if any), or
        // everything allocated.
        МераНеразнесено = !м.ЕстьСмыслы
            ? "Смыслов нет — мера считает нужными все траты: сжимать не до чего. Разнесите траты в"
              + " «Мастерской» — появится лестница."
            : м.ДоляНеразнесённого is { } нр && нр > 0
                ? ДоляСловами(нр) + " трат не разнесено по смыслам — мера считает их нужными: они не сжимаются."
                  + (м.ДоляКуч is { } кд && кд > 0 ? " Из них " + ДоляСловами(кд) + " — кучи из чеков и выписок." : "")
                : "Все траты полугодия разнесены по смыслам.";
        // Лестница сверху вниз: первым сжимается последний смысл; под смыслами — несжимаемое
        if (м.ЕстьСмыслы)
        {
            // Walks from the last step to the first, because the last meaning is shrunk first.
            for (var i = м.Ступени.Count - 1; i >= 0; i--)
            {
                var с = м.Ступени[i];
                var s = с.Смысл!;
                string плитка;
                // Step 0 is the floor and has no step below it to compare with.
                if (i == 0) плитка = хватает ? "основание: сжаться до него — нижняя линия" : "смысл один — сжимать нечего";
                else if (s.ВМесяц == 0) плитка = "за полгода трат нет";
                else
                {
                    // сколько месяцев без дохода добавляет сжатие этой ступени
                    var до = м.Месяцев(м.Ступени[i - 1], 1, запас, добавка);
                    // The months gained by shrinking this step, found by comparing with the step
                    // below: 6.0 against 4.5 gives "+1.5 мес."; a null on either side drops the
                    // figure.
                    var после = м.Месяцев(с, 1, запас, добавка);
                    плитка = (i == м.Ступени.Count - 1 ? "сжимается первым" : "сжимается следом")
                           + (до is null || после is null ? ""
                              : ": без дохода +" + (до.Value - после.Value).ToString("0.0", Ру) + " мес.");
                }
                МераЛестница.Add(new СтрокаЛестницы(s.Название, new ImmutableSolidColorBrush(Цвет(s.Цвет)), false,
                    Целыми(s.ВМесяц), плитка));
            }
            // The unallocated row follows the meanings and is marked as not shrinkable.
            МераЛестница.Add(new СтрокаЛестницы("Не разнесено", null, true, Целыми(м.Неразнесено),
                м.Кучи > 0 ? "несжимаемо, мера считает нужным; из него кучи — " + Целыми(м.Кучи)
                           : "несжимаемо, мера считает нужным"));
        }
        else
            МераЛестница.Add(new СтрокаЛестницы("Все траты", null, true, Целыми(м.ОбычныеТраты),
                "смыслов нет — несжимаемы"));
        // Payment and addition rows appear only when positive.
        if (м.Платежи > 0)
            МераЛестница.Add(new СтрокаЛестницы("Платежи по долгам", new ImmutableSolidColorBrush(ЦветБезСмысла), false,
                Целыми(м.Платежи), "несжимаемы: медиана переводов на счета долгов"));
        if (добавка > 0)
            МераЛестница.Add(new СтрокаЛестницы("Добавленный платёж", new ImmutableSolidColorBrush(ЦветБезСмысла), false,
                Целыми(добавка), "с ползунка «если бы»"));
        // Линии картины: первая ступень, «как жили» и каждая ступень, где траты меняются; цвета — как в лестнице.
        var линии = new List<ЛинияМеры>();
        // Picture lines: step 0, the "as lived" step, and each step whose spending differs from
        // the previous one, so steps with equal spending merge into one line.
        for (var i = 0; i < м.Ступени.Count; i++)
        {
            var с = м.Ступени[i];
            if (i == 0 || с.КакЖили || с.Траты != м.Ступени[i - 1].Траты)
                линии.Add(new ЛинияМеры(с.КакЖили ? "как жили" : "до «" + с.Смысл!.Название + "»", с.Траты,
                    с.Смысл is { } s ? Цвет(s.Цвет) : ЦветБезСмысла, с.КакЖили, i == 0 && !с.КакЖили,
                    м.Граница(с, добавка)));
        }
        // The picture gets payments including the addition, matching the tiles.
        МераКартина = new КартинаМеры(запас, платежи, м.Доход, линии);
        Известить();
    }

    /// <summary>
    /// Every derived property is announced inside Тихо, so slider setters receiving their own
    /// values back do nothing.
    /// </summary>
    private void Известить()
    {
        Тихо(nameof(МераЕсть), nameof(МераКриваяЕсть), nameof(МераКривойНет), nameof(МераКривойНетТекст),
             nameof(МераОсобо), nameof(МераОсобоТекст), nameof(МераБезСмыслов),
             nameof(МераЗапасПолзунок), nameof(МераЗапасТекст), nameof(МераЗапасИзменён),
             nameof(МераДобавкаПолзунок), nameof(МераДобавкаТекст), nameof(МераДобавкаЕсть),
             nameof(МераЕстьВложения), nameof(МераСВложениями));
    }

    /// <summary>
    /// Null means the reserve is not spent.
    /// </summary>
    private static (string число, string ед) Месяцы(decimal? месяцев) => месяцев switch
    {
        null => ("не тратится", ""),
        > 24 => ("больше двух лет", ""),
        var м => (м.Value.ToString("0.0", Ру), "мес."),
    };

    /// <summary>
    /// A fraction becomes a negative percent with a non-breaking space: 0.237 gives "−24 %", and
    /// zero is shown without a minus.
    /// </summary>
    private static string ПроцентМеры(decimal граница)
    {
        var число = Math.Round(граница * 100);
        return число == 0 ? "0\u00A0%" : "−" + число.ToString("0", Ру) + "\u00A0%";
    }

    /// <summary>
    /// Shares under 1 % are shown as a phrase rather than as 0.
    /// </summary>
    private static string ДоляСловами(decimal доля)
        => доля < 0.01m ? "меньше 1\u00A0%" : Math.Round(доля * 100).ToString("0", Ру) + "\u00A0%";

    private string Целыми(long сумма)
    {
        // Целыми единицами валюты: копейки только загромождали бы цифры.
        var множитель = Деньги.Множитель(_знаков);
        // Rounds to whole units away from zero and scales back. With a multiplier of 100, 123 456
        // becomes 1 234.56, then 1 235, then 123 500.
        var рубли = (long)Math.Round((decimal)сумма / множитель, MidpointRounding.AwayFromZero);
        return Деньги.ПоказатьЦелую(рубли * множитель, _знаков) + (_символ.Length > 0 ? "\u00A0" + _символ : "");
    }

    // ═══ Намерение ═══

    public bool ЕстьНамерение => _намерение.Есть;
    /// <summary>
    /// These flags read _намерение directly, so ОбновитьНамерение must raise them by hand.
    /// </summary>
    public bool НамерениеРукой => _намерение.Откуда == ОткудаНамерение.Рукой;
    public string НамерениеОткуда { get => _намерениеОткуда; private set => SetProperty(ref _намерениеОткуда, value); }
    public string НамерениеИтог { get => _намерениеИтог; private set => SetProperty(ref _намерениеИтог, value); }
    public bool ЕстьНамерениеИтог => НамерениеИтог.Length > 0;

    private void ПрочитатьНамерение(СлужбаСмыслов смыслы)
    {
        // Without a selected period the intention is Нет.
        _намерение = _год is null ? НамерениеСмыслов.Нет : смыслы.Намерение(_год.С, _год.По, Сегодня);
    }

    /// <summary>Сводит заявленное с тем, что на деле: строки расхождений, итог словами и точку фигуры.</summary>
    private ТочкаФигуры? СобратьНамерение(ДолиСмыслов наДеле)
    {
        // Rows and summary are reset before every rebuild.
        Расхождения.Clear();
        НамерениеИтог = "";
        var н = _намерение;
        if (!н.Есть)
        {
            // A goal deadline is suggested only when the period contains today and is not the
            // "all" period.
            var прошлой = _год is { } оп && оп.С <= Сегодня && оп.По >= Сегодня && !оп.Все;
            // При одном смысле задуманному не с чем разойтись.
            if (_картина is { Смыслы.Count: < 2 })
            {
                // With fewer than two meanings a share is always the whole, so there is only the
                // explanation and no figure point.
                НамерениеОткуда = "Для заявленного нужно хотя бы два смысла: у одного доля всегда вся"
                                + " — задуманному не с чем разойтись. Добавьте второй смысл, и"
                                + " программа сведёт заявленное с бюджетом.";
                ОбновитьНамерение();
                return null;
            }
            // Никак means neither a budget nor goals gave an intention; any other source here
            // means all shares are zero.
            НамерениеОткуда = н.Откуда == ОткудаНамерение.Никак
                ? "Заявленного " + ГодСловами + " нет: бюджета на этот отрезок нет. Задайте рукой,"
                  + " какие доли вы задумываете, — или поставьте бюджет" + (прошлой ? " либо срок цели накопления" : "")
                  + ", и программа сведёт заявленное со смыслами."
                  + (н.Цели.Count > 0 ? " " + СловаЦелей(н) : "")
                : "Заявленное есть, но все его доли — ноль.";
            ОбновитьНамерение();
            return null;
        }
        НамерениеОткуда = н.Откуда switch
        {
            ОткудаНамерение.Рукой => "Заявленное — как вы задали: "
                                   + string.Join(", ", н.Смыслы.Where(с => с.Сумма > 0)
                                       .Select(с => $"{с.Название} {с.Сумма / 100} %")) + ".",
            ОткудаНамерение.ИзЦелей => "Бюджета на этот отрезок нет, заявленное — из целей накоплений: траты —"
                                      + " как на деле (" + Кратко(н.ПланТрат) + "), отложить — как просят цели."
                                      + " Расхождение здесь — только в том, сколько откладывается. "
                                      + СловаЦелей(н),
            _ => СловаБюджета(н),
        };
        // Rows follow the order the meanings were declared in; an id missing from that list gets
        // index −1 and comes first.
        var расхождения = н.Расхождения(наДеле);
        var списком = н.Смыслы.ToList();
        foreach (var р in расхождения.OrderBy(р => списком.FindIndex(с => с.Ид == р.Ид)))
        {
            // A meaning absent from the colour map is drawn gray.
            var цвет = _смыслы.TryGetValue(р.Ид, out var см) ? см.Цвет : Colors.Gray;
            // A gap of three points or more counts as diverged: 0.25 declared against 0.29 actual
            // gives 0.04 and a signed figure.
            var разошёлся = Math.Abs(р.Разница) >= 0.03;
            var слово = !разошёлся ? "как задумано"
                : (р.Разница > 0 ? "+" : "−") + Пункты(Math.Abs(р.Разница));
            Расхождения.Add(new СтрокаРасхождения(р.Название,
                new ImmutableSolidColorBrush(цвет), Доля(р.Заявлено), Доля(р.НаДеле), слово, разошёлся));
        }
        // The summary uses the first element as Расхождения returns it, not the display order
        // above.
        var самый = расхождения.FirstOrDefault();
        if (самый is not null && Math.Abs(самый.Разница) >= 0.03)
            НамерениеИтог = $"Сильнее всего расходится «{самый.Название}»: задумано {Доля(самый.Заявлено)}, на деле {Доля(самый.НаДеле)}.";
        else if (расхождения.Count > 0)
            НамерениеИтог = "Поток течёт почти так, как задумано: ни один смысл не разошёлся больше чем на три пункта.";
        ОбновитьНамерение();
        // The point is built from the declared sums and the unallocated part.
        return ФигураСмыслов.Построить(н.Смыслы.Select(с => с.Сумма).ToList(), н.Неразнесено).Точка;
    }

    /// <summary>
    /// These properties are computed, not set through SetProperty, so they are raised explicitly
    /// after every change.
    /// </summary>
    private void ОбновитьНамерение()
    {
        OnPropertyChanged(nameof(ЕстьНамерение));
        OnPropertyChanged(nameof(НамерениеРукой));
        OnPropertyChanged(nameof(ЕстьНамерениеИтог));
    }

}
