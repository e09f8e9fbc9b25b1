/*
 * Builds the depth view's tiles, assigns meanings (смыслы) to branches, articles and accounts, and
 * holds the reserve-spiral state of the same view model. Сделать turns a tile's own or inherited
 * meaning, or else its hint, into brushes, a mark and a tooltip. Щёлкнуть and Снять go through
 * Назначить, which writes through СлужбаСмыслов inside an undo-journal action, then rereads and
 * reselects. Each database operation opens its own short-lived context from _сессия. Reserve data
 * loads lazily when the spiral switches to reserve mode. After that, change notifications keep the
 * month text and the summary in step with the fields they read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Collections;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлубинаМодель : ObservableObject
{
    /// <summary>
    /// Colour and wording come from a meaning found in _смыслы if there is one, otherwise from the
    /// hint. A meaning counts as the tile's own when свой has a value; otherwise it is inherited,
    /// and отКого names the branch it comes from.
    /// </summary>
    private ПлашкаГлубины Сделать(Guid ид, ВидПлашкиГлубины вид, string имя, string путь, long сумма,
        Guid? свой, Guid? смысл, string? отКого = null, ПодсказкаСмысла? подсказка = null, bool куча = false, long сПоправкой = 0)
    {
        IBrush? заливка = null;
        IBrush? обвод = null;
        IBrush? точка = null;
        IBrush? колечко = null;
        AvaloniaList<double>? пунктир = null;
        var метка = string.Empty;
        string пояснение;

        if (смысл is { } смыслИд && _смыслы.TryGetValue(смыслИд, out var видСмысла))
        {
            // Own meanings draw stronger than inherited ones: fill alpha 56 against 16, outline
            // 176 against 128, and a solid dot against a half-transparent one. Only inherited
            // meanings get the 3-on-2 dash pattern.
            var назначенСам = свой.HasValue;
            заливка = Слой(видСмысла.Цвет, назначенСам ? (byte)56 : (byte)16);
            обвод = Слой(видСмысла.Цвет, назначенСам ? (byte)176 : (byte)128);
            точка = назначенСам ? new ImmutableSolidColorBrush(видСмысла.Цвет) : Слой(видСмысла.Цвет, 128);
            if (!назначенСам) пунктир = new AvaloniaList<double> { 3, 2 };
            пояснение = назначенСам ? видСмысла.Имя : видСмысла.Имя + " — от ветки «" + отКого + "»";
        }
        else
        {
            // With no known meaning, the hint kind chooses the mark and the explanation.
            switch (подсказка.Вид)
            {
                case ВидПодсказки.Спорная:
                    метка = "?";
                    пояснение = "спорная: программа не уверена";
                    break;
                case ВидПодсказки.Куча:
                    // A pile article whose path СмыслЗаписям rejects gets no mark. Otherwise only
                    // articles get the ellipsis mark; branches and accounts keep an empty mark.
                    if (вид == ВидПлашкиГлубины.Статья && !ПодсказкиСмыслов.СмыслЗаписям(путь))
                    {
                        пояснение = "не разнесено: по названию товара смысл не угадать";
                    }
                    else
                    {
                        метка = вид == ВидПлашкиГлубины.Статья ? "…" : string.Empty;
                        пояснение = "куча: смысл живёт глубже";
                    }
                    break;
                default:
                {
                    // Any other hint may still name a proposed meaning. The last argument tells
                    // the service whether the tile is an account. A proposal shows only as a ring
                    // brush and nothing is assigned here. With no loaded _картина there is no
                    // proposal.
                    var предложен = _картина is null
                        ? null
                        : СлужбаСмыслов.СмыслПоПодсказке(подсказка, _картина.Смыслы, вид == ВидПлашкиГлубины.Счёт);
                    if (предложен is { } предложенИд && _смыслы.TryGetValue(предложенИд, out var видПредложенного))
                    {
                        колечко = new ImmutableSolidColorBrush(видПредложенного.Цвет);
                        пояснение = "не разнесено; программа предложит «" + видПредложенного.Имя + "»";
                        break;
                    }
                    пояснение = вид == ВидПлашкиГлубины.Ветка ? "у ветки своего смысла нет" : "не разнесено";
                    break;
                }
            }
        }

        return new ПлашкаГлубины
        {
            Ид = ид,
            Вид = вид,
            Название = имя,
            ПутьИмён = путь,
            Сумма = сумма,
            СуммаТекст = Кратко(сумма),
            Свой = свой,
            Смысл = смысл,
            ОтКого = отКого,
            Подсказка = подсказка,
            Куча = куча,
            СПоправкой = сПоправкой,
            Заливка = заливка,
            Обвод = обвод,
            Пунктир = пунктир,
            ТочкаКисть = точка,
            КолечкоКисть = колечко,
            Метка = метка,
            Пояснение = имя + " — " + пояснение
        };
    }

    /// <summary>
    /// Mixes the meaning colours, each weighted by its sum. Example: 300 of pure red (255,0,0) plus
    /// 100 of pure blue (0,0,255) gives R = 76500/400 = 191.25 and B = 25500/400 = 63.75. These
    /// truncate to (191,0,63).
    /// </summary>
    private Color Смесь(ДолиСмыслов доли)
    {
        double красный = 0, зелёный = 0, синий = 0, всего = 0;
        foreach (var доля in доли.Смыслы)
        {
            // Shares that are not positive, and ids missing from _смыслы, are skipped, so they
            // neither tint the colour nor add weight.
            if (доля.Сумма > 0 && _смыслы.TryGetValue(доля.Ид, out var видСмысла))
            {
                var цвет = видСмысла.Цвет;
                красный += доля.Сумма * цвет.R;
                зелёный += доля.Сумма * цвет.G;
                синий += доля.Сумма * цвет.B;
                всего += доля.Сумма;
            }
        }
        // The byte casts truncate each channel. When nothing was counted the result is gray, which
        // also avoids dividing by zero.
        return всего > 0
            ? Color.FromRgb((byte)(красный / всего), (byte)(зелёный / всего), (byte)(синий / всего))
            : Colors.Gray;
    }

    public void Щёлкнуть(ПлашкаГлубины плашка)
    {
        // Records-only tiles and pile branches are only selected; a click never assigns them a
        // meaning.
        if (плашка.ТолькоЗаписи || плашка.Куча && плашка.Вид == ВидПлашкиГлубины.Ветка)
        {
            Выбрано = плашка;
            return;
        }

        Guid? смысл;
        // With a brush chosen, a click toggles. A tile that already owns that meaning is cleared;
        // any other tile gets it.
        if (_кисть is { } кисть)
        {
            смысл = плашка.Свой == кисть ? null : (Guid?)кисть;
        }
        else
        {
            // Without a brush, a click cycles through the meanings and then "none". Example with
            // meanings A and B: the ring is [A, B, null], so null goes to A, A to B, and B to
            // null. An own meaning missing from the list gives IndexOf −1, which leads to the
            // first meaning.
            var круг = Смыслы.Select(с => (Guid?)с.Ид).Append(null).ToList();
            смысл = круг[(круг.IndexOf(плашка.Свой) + 1) % круг.Count];
        }
        Назначить(плашка, смысл);
    }

    public void Снять()
    {
        // Only a selected tile with an own meaning is cleared; inherited meanings cannot be
        // removed here.
        if (_выбрано is { Свой: not null } плашка) Назначить(плашка, null);
    }

    private void Назначить(ПлашкаГлубины плашка, Guid? смысл)
    {
        // Clears any earlier status message before the change.
        Весть = null;
        var что = плашка.Вид switch
        {
            ВидПлашкиГлубины.Ветка => "смысл ветки",
            ВидПлашкиГлубины.Счёт => "смысл счёта",
            _ => "смысл статьи"
        };
        // The subject is registered with the undo action before the service changes it. The
        // context and the action are both disposed before the view rereads.
        using (var контекст = _сессия.СоздатьКонтекст())
        using (var действие = ЖурналОтмены.Начать(что))
        {
            var служба = new СлужбаСмыслов(контекст);
            if (плашка.Вид == ВидПлашкиГлубины.Счёт)
            {
                действие.Предмет<Счёт>(плашка.Ид, плашка.Название, null);
                служба.НазначитьСчёту(плашка.Ид, смысл);
            }
            else
            {
                действие.Предмет<Статья>(плашка.Ид, плашка.Название, null);
                служба.НазначитьСтатье(плашка.Ид, смысл);
            }
        }
        // The field is cleared directly, without notification, before Перечитать rebuilds the
        // tiles. The tile with the same id is then selected again, or null if it is gone.
        _выбрано = null;
        Перечитать();
        Выбрано = Все().FirstOrDefault(п => п.Ид == плашка.Ид);
    }

    public void Предложить()
    {
        ИтогРазноски итог;
        using (var контекст = _сессия.СоздатьКонтекст())
        using (var действие = ЖурналОтмены.Начать("разноска по подсказкам"))
        {
            // Distribution and its undo record share one action, so the whole batch is undone as a
            // single step.
            итог = new СлужбаСмыслов(контекст).РазнестиПоПодсказкам();
            действие.Предмет<Смысл>(null, $"решений: {итог.Всего}", null);
        }

        // A zero total gets a separate message that still reports disputed items. Otherwise the
        // message lists only the categories with a non-zero count, joined by commas.
        if (итог.Всего == 0)
        {
            Весть = "Всё уверенное уже разнесено. "
                    + (итог.Спорных > 0 ? $"Спорные ({итог.Спорных}) отмечены «?» — их решаете вы; " : string.Empty)
                    + "кучи разносятся по товарам и записям.";
        }
        else
        {
            var части = new List<string>();
            if (итог.Веток > 0) части.Add($"веткам — {итог.Веток}");
            if (итог.Статей > 0) части.Add($"статьям — {итог.Статей}");
            if (итог.Товаров > 0) части.Add($"товарам из чеков — {итог.Товаров}");
            if (итог.Счетов > 0) части.Add($"счетам-сосудам — {итог.Счетов}");
            Весть = "Разнесено по подсказкам: " + string.Join(", ", части) + ". "
                    + (итог.Спорных > 0 ? $"Спорные ({итог.Спорных}) отмечены «?» — их решаете вы. " : string.Empty)
                    + "Не так — «Отменить» или Ctrl+Z.";
        }
        // Rereads in both cases so the tiles show the new assignments.
        Перечитать();
    }

    public void ЗавестиНабор(НаборСмыслов набор)
    {
        using (var контекст = _сессия.СоздатьКонтекст())
        using (var действие = ЖурналОтмены.Начать("набор смыслов"))
        {
            // The undo label depends on the set: ПоСтупеням gets its own label, and every other
            // value gets the "starter four" label.
            действие.Предмет<Смысл>(null, набор == НаборСмыслов.ПоСтупеням ? "по ступеням" : "стартовые четыре", null);
            new СлужбаСмыслов(контекст).ЗавестиНабор(набор);
        }
        Перечитать();
    }

    public void ОткрытьЗаписи()
    {
        // Opens the register only for a selected article while a year range is set; nothing
        // happens when ВРеестр has no handler.
        if (_выбрано is { Вид: ВидПлашкиГлубины.Статья } плашка && _год is { } год)
            ВРеестр?.Invoke(плашка.Ид, год.С, год.По);
    }

    public List<Смысл> СписокСмыслов()
    {
        using var контекст = _сессия.СоздатьКонтекст();
        return new СлужбаСмыслов(контекст).Список();
    }

    /// <summary>
    /// Counts the decisions that use a meaning, across articles, accounts and splits. It runs three
    /// separate count queries on one context.
    /// </summary>
    public int РешенийСо(Guid смысл)
    {
        using var контекст = _сессия.СоздатьКонтекст();
        return контекст.Статьи.Count(с => с.СмыслИд == смысл)
               + контекст.Счета.Count(с => с.СмыслИд == смысл)
               + контекст.Разбиения.Count(р => р.СмыслИд == смысл);
    }

    /// <summary>
    /// Runs any edit on a fresh service inside an undo action named by что. It rereads even when
    /// the edit fails. It returns null on success; otherwise it returns the objection texts joined
    /// by spaces.
    /// </summary>
    public string? ПравитьСмыслы(string что, Func<СлужбаСмыслов, ИтогЗаписи> правка, Guid? ид = null, string? имя = null)
    {
        ИтогЗаписи итог;
        using (var контекст = _сессия.СоздатьКонтекст())
        using (var действие = ЖурналОтмены.Начать(что))
        {
            действие.Предмет<Смысл>(ид, имя ?? string.Empty, null);
            итог = правка(new СлужбаСмыслов(контекст));
        }
        Перечитать();
        return итог.Удалось ? null : string.Join(" ", итог.Возражения.Select(в => в.Текст));
    }

    public string СвободныйЦвет()
    {
        using var контекст = _сессия.СоздатьКонтекст();
        return new СлужбаСмыслов(контекст).СвободныйЦвет();
    }

    /// <summary>
    /// Full amount as shown by Деньги with _знаков decimals, followed by the currency symbol when
    /// one is set.
    /// </summary>
    private string Полно(long сумма) => Деньги.Показать(сумма, _знаков) + (_символ.Length > 0 ? " " + _символ : string.Empty);

    /// <summary>
    /// Short amount for tiles. Zero shows as a dash. Thresholds use the absolute value, so negative
    /// amounts keep their sign. Output uses the ru-RU culture, which puts a comma before decimals.
    /// </summary>
    private string Кратко(long сумма)
    {
        if (сумма == 0) return "—";
        var число = (decimal)(сумма / Деньги.Множитель(_знаков));
        var ру = CultureInfo.GetCultureInfo("ru-RU");
        // Examples: 2 345 678 → "2,35 млн"; 12 600 → "13 тыс"; 1 540 → "1,5 тыс"; 950 → "950" plus
        // the symbol. Math.Round rounds half to even by default, so 12 500 gives "12 тыс".
        return Math.Abs(число) switch
        {
            >= 1_000_000m => (число / 1_000_000m).ToString("0.00", ру) + " млн",
            >= 10_000m => Math.Round(число / 1_000m).ToString("0", ру) + " тыс",
            >= 1_000m => (число / 1_000m).ToString("0.0", ру) + " тыс",
            _ => Math.Round(число).ToString("N0", ру) + (_символ.Length > 0 ? " " + _символ : string.Empty)
        };
    }

    /// <summary>
    /// Below ten percent, one decimal is kept: 34 of 1000 gives "3,4 %", while 456 of 1000 gives
    /// "46 %". A non-positive part or total gives "0 %".
    /// </summary>
    private static string Процент(long часть, long всего)
    {
        if (всего <= 0 || часть <= 0) return "0 %";
        var значение = (double)часть / всего;
        var ру = CultureInfo.GetCultureInfo("ru-RU");
        return значение < 0.1
            ? (значение * 100).ToString("0.0", ру) + " %"
            : Math.Round(значение * 100).ToString("0", ру) + " %";
    }

    public bool СпиральЗапас
    {
        get => _спиральЗапас;
        set
        {
            // An unchanged value does nothing. The reserve is read on the first switch to reserve
            // mode and kept after that. Every property that depends on the mode is then notified.
            if (!SetProperty(ref _спиральЗапас, value)) return;
            if (value && _запас is null) ПрочитатьЗапас();
            foreach (var имя in new[]
            {
                nameof(СпиральТраты), nameof(ЗапасЕсть), nameof(ЗапасНет),
                nameof(СпиральЛетВидна), nameof(ПодвалКлиматаВиден),
                nameof(ПоказатьНеделю), nameof(ПодсказкаНедели),
                nameof(ПоказатьМесяцЗапаса), nameof(ПодсказкаЗапаса)
            }) OnPropertyChanged(имя);
        }
    }

    /// <summary>
    /// Inverse view of СпиральЗапас; setting it flips the reserve mode.
    /// </summary>
    public bool СпиральТраты { get => !_спиральЗапас; set => СпиральЗапас = !value; }

    public bool СпиральЛетВидна => !_спиральЗапас;

    public bool ЗапасВЦенах
    {
        get => _запасВЦенах;
        set
        {
            if (!SetProperty(ref _запасВЦенах, value)) return;
            ОбновитьСловаЗапаса();
        }
    }

    /// <summary>
    /// Before the reserve is read, the label falls back to a fixed year.
    /// </summary>
    public string ЗапасВЦенахПодпись => $"в ценах {_запас?.ЦеныГода ?? 2025}";

    public IReadOnlyList<МесяцЗапаса> МесяцыЗапаса => _запас?.Месяцы ?? Array.Empty<МесяцЗапаса>();
    public IReadOnlyList<СпадЗапаса> СпадыЗапаса => _запас?.Спады ?? Array.Empty<СпадЗапаса>();
    public Color ЦветЗапаса
    {
        get => _цветЗапаса;
        private set => SetProperty(ref _цветЗапаса, value);
    }
    /// <summary>
    /// Both flags are false in spending mode. ЗапасНет is also true while the reserve is unread.
    /// </summary>
    public bool ЗапасЕсть => СпиральЗапас && _запас is { Есть: true };
    public bool ЗапасНет => СпиральЗапас && _запас?.Есть != true;

    /// <summary>
    /// The first text is used when vessels exist or the reserve is unread. The second is used only
    /// when the service reports no vessels.
    /// </summary>
    public string ЗапасНетТекст => _запас?.ЕстьСосуды != false
        ? "В сосудах пока нет записей: спираль появится с первым переводом на счёт со смыслом."
        : "Сосудов нет: ни у одного счёта нет смысла. Дайте смысл накоплениям, вкладам, ипотеке — в мастерской, «Счета-сосуды», — и здесь появится, как они наполнялись.";

    public string ЗапасИтог
    {
        get => _запасИтог;
        private set => SetProperty(ref _запасИтог, value);
    }

    public int ВыбранМесяцЗапаса
    {
        get => _месяцЗапаса;
        set
        {
            // The month text and its visibility depend on the key, so they are notified together.
            if (!SetProperty(ref _месяцЗапаса, value)) return;
            OnPropertyChanged(nameof(ЗапасМесяцТекст));
            OnPropertyChanged(nameof(ЕстьМесяцЗапаса));
            OnPropertyChanged(nameof(ПоказатьМесяцЗапаса));
            OnPropertyChanged(nameof(ПодсказкаЗапаса));
        }
    }

    public bool ЕстьМесяцЗапаса => МесяцЗапасаВыбранный is not null;

    /// <summary>
    /// Finds the month whose key equals the selected key, or null.
    /// </summary>
    private МесяцЗапаса? МесяцЗапасаВыбранный
        => _запас?.Месяцы.FirstOrDefault(м => м.Ключ == _месяцЗапаса);

    /// <summary>
    /// Capitalises the culture's month name and appends the year, e.g. month 3 in 2024 gives "Март
    /// 2024" under a Russian Ру. The month must be 1–12.
    /// </summary>
    private static string Месяц(int год, int месяц)
    {
        var имя = Ру.DateTimeFormat.MonthNames[месяц - 1];
        return char.ToUpper(имя[0], Ру) + имя[1..] + " " + год;
    }

    public string ЗапасМесяцТекст
    {
        get
        {
            // Empty until the reserve is read and a month matches the selected key.
            var м = МесяцЗапасаВыбранный;
            if (м is null || _запас is null) return string.Empty;
            var текст = Месяц(м.Год, м.Месяц) + ": в сосудах " + Кратко(м.Остаток);
            // The price-adjusted value is added only when it differs from the nominal balance.
            if (м.ВЦенах != м.Остаток)
                текст += ", в ценах " + _запас.ЦеныГода + " года — " + Кратко(м.ВЦенах);
            if (м.Остаток < 0) текст += " — долг со смыслом больше запаса";
            // A change shows with a sign: −4000 gives "; за месяц −" and then the short form of
            // 4000.
            текст += м.ЗаМесяц == 0
                ? "; за месяц без перемен."
                : "; за месяц " + (м.ЗаМесяц > 0 ? "+" : "−") + Кратко(Math.Abs(м.ЗаМесяц)) + ".";
            if (м.ОбычныхМесяцев is { } обычных)
                текст += " Это " + ОбычныхМесяцев(обычных) + " трат того времени.";
            else if (м.Остаток > 0) текст += " Обычного месяца тогда не посчитать — мало записей трат.";
            var спад = _запас.Спады.FirstOrDefault(с => с.ГодДна == м.Год && с.МесяцДна == м.Месяц);
            if (спад is not null)
                текст += $" Дно спада: от {спад.МесяцВершины:00}.{спад.ГодВершины} — −{Math.Round(спад.Доля * 100)} % в ценах"
                    + (спад.ДолгБольше ? ", на дне долг больше запаса." : ".");
            // An epoch counts if it has begun by the month's last day; the latest such wins.
            var конецМесяца = new DateOnly(м.Год, м.Месяц, 1).AddMonths(1).AddDays(-1);
            // _климат may be null, in which case no epoch is named.
            if (_климат?.Эпохи.LastOrDefault(
                    э => э.Начало <= конецМесяца) is { } эп)
                текст += " Эпоха «" + эп.Название + "».";
            if (_мир)
            {
                var мирМ = БольшойМир.Словами(БольшойМир.Месяц(м.Год, м.Месяц));
                if (!string.IsNullOrEmpty(мирМ)) текст += " Мир: " + мирМ + ".";
            }
            return текст;
        }
    }

    private void ПрочитатьЗапас()
    {
        using (var контекст = _сессия.СоздатьКонтекст())
        {
            _запас = new СлужбаЗапаса(контекст, Сегодня).Построить();
            // The spiral colour follows the meaning held by the most non-group accounts. Grouping
            // runs in memory after ToList, and a tie keeps the group met first. If no such account
            // exists, or its meaning is not in _смыслы, ЦветЗапаса keeps its old value.
            var первыйСосуд = контекст.Счета.AsNoTracking()
                .Where(с => !с.ЭтоГруппа && с.СмыслИд != null).ToList()
                .GroupBy(с => с.СмыслИд!.Value)
                .OrderByDescending(г => г.Count()).Select(г => (Guid?)г.Key).FirstOrDefault();
            if (первыйСосуд is { } смысл
                && _смыслы.TryGetValue(смысл, out var видСмысла))
                ЦветЗапаса = видСмысла.Цвет;
        }

        // When the selected key matches no month, the field is reset to −1 directly. The
        // notifications below announce the change.
        if (_запас.Месяцы.Count > 0 && МесяцЗапасаВыбранный is null) _месяцЗапаса = -1;
        ОбновитьСловаЗапаса();
        foreach (var имя in new[]
        {
            nameof(МесяцыЗапаса), nameof(СпадыЗапаса), nameof(ЗапасЕсть), nameof(ЗапасНет), nameof(ЗапасНетТекст),
            nameof(ЗапасВЦенахПодпись), nameof(ЗапасМесяцТекст), nameof(ЕстьМесяцЗапаса), nameof(ПоказатьМесяцЗапаса), nameof(ПодсказкаЗапаса)
        }) OnPropertyChanged(имя);
    }

    /// <summary>
    /// Rebuilds the reserve summary. Month text is notified first, because ЗапасВЦенах also changes
    /// which value it shows.
    /// </summary>
    private void ОбновитьСловаЗапаса()
    {
        // Picks the price-adjusted or the nominal balance to match the current toggle.
        long Знач(МесяцЗапаса м) => _запасВЦенах ? м.ВЦенах : м.Остаток;
        OnPropertyChanged(nameof(ЗапасМесяцТекст));

        var з = _запас;
        // With no data the summary is empty. The code below indexes the first and last month, so
        // it assumes Есть means Месяцы is not empty.
        if (з is not { Есть: true })
        {
            ЗапасИтог = string.Empty;
            return;
        }

        var первый = з.Месяцы[0];
        var последний = з.Месяцы[^1];
        // Up to four vessels are listed by name. With six vessels, the first four are listed,
        // followed by "и ещё 2".
        var список = з.Сосуды.Count <= 4
            ? string.Join(", ", з.Сосуды)
            : string.Join(", ", з.Сосуды.Take(4)) + $" и ещё {з.Сосуды.Count - 4}";
        var строки = new List<string>
        {
            $"Сосуды — счета со смыслом ({список}): {Кратко(Знач(первый))} в {первый.Месяц:00}.{первый.Год}, сейчас {Кратко(Знач(последний))}"
            + (_запасВЦенах ? $" — в ценах конца {з.ЦеныГода} года." : " — рублями того времени.")
        };
        {
            if (СловаОбычныхМесяцев(з) is { } слово) строки.Add(слово);
        }
        // The first entry of Спады is reported as the deepest, so the summary depends on how that
        // list is ordered.
        var самый = з.Спады.FirstOrDefault();
        if (самый is not null)
            строки.Add($"Самый глубокий спад — {самый.МесяцВершины:00}.{самый.ГодВершины}–{самый.МесяцДна:00}.{самый.ГодДна}: −{Math.Round(самый.Доля * 100)} % в ценах"
                       + (самый.ДолгБольше ? ", на дне долг больше запаса." : "."));
        if (з.МесяцевНижеНуля > 0)
            строки.Add($"Месяцев, где долг со смыслом больше запаса: {з.МесяцевНижеНуля} — наполненность ниже нуля, на спирали они у центра.");

        // The epoch sentence is added only when by-epoch mode is on and СловаЭпохЗапаса returns
        // text.
        if (_поЭпохам && СловаЭпохЗапаса(з, Знач) is { } словаНиже) строки.Add(словаНиже);
        // Price notes appear only in price-adjusted mode. Currency and date notes appear in either
        // mode.
        if (_запасВЦенах && з.МесяцевДоЦен > 0)
            строки.Add("Месяцы до 2000 года — по ценам начала 2000-го: таблица инфляции этого выпуска начинается с него.");
        if (_запасВЦенах && з.МесяцевБезЦен > 0)
            строки.Add($"Месяцы после {з.ЦеныГода} года — как есть: их цен в таблице этого выпуска ещё нет.");
        if (з.МесяцевБезКурса > 0)
            строки.Add($"Месяцев, где у части сосудов не было курса к основной валюте: {з.МесяцевБезКурса} — их остаток там не в счёте.");
        if (з.ВДругихВалютах > 0)
            строки.Add($"В валюте без курса — {з.ВДругихВалютах} {(з.ВДругихВалютах == 1 ? "остаток" : "остатка")}: не в счёт.");
        if (з.ЗаписейДо1900 > 0)
            строки.Add($"Записей с датой раньше 1900 года: {з.ЗаписейДо1900} — их суммы в первом месяце спирали.");

        ЗапасИтог = string.Join(" ", строки);
    }
}
