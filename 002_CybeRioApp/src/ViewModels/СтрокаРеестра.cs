namespace CybeRio.App.ViewModels;

using Avalonia.Media;
using Avalonia.Media.Imaging;

using CybeRio.Core;

/// <summary>Одна строка реестра записей: операция или заголовок дня.</summary>
public sealed partial record СтрокаРеестра(
    Guid? ОперацияИд,
    bool Заголовок,
    string Дата,
    DateOnly? День,
    bool Свёрнут,
    string ИтогДня,
    bool ИтогМинус,
    string Статья,
    string Где,
    string Счёт,
    string Проект,
    string РасходРубли,
    string РасходКопейки,
    string ДоходРубли,
    string ДоходКопейки,
    bool Выходной,
    string Метка,
    string Примечание,
    string Искомое,
    bool План = false,
    long РасходСумма = 0,
    long ДоходСумма = 0,
    long РасходПоказ = 0,
    long ДоходПоказ = 0,
    bool Вложения = false,
    string Сценарий = "",
    string Правило = "",
    bool СуммаУточняется = false,
    ВидОперации ВидЗаписи = ВидОперации.Расход,
    string ОстатокРубли = "",
    string ОстатокКопейки = "",
    bool ОстатокМинус = false,
    string? ЦветСтатьи = null,
    string Кто = "",
    string Кому = "",
    bool Составной = false,
    bool СоставРаскрыт = false,
    bool ЭтоЧасть = false,
    bool СуммаПоказом = false,
    long ПереводСумма = 0,
    bool ПораПровести = false,
    bool Завтра = false,
    string СчётОткуда = "",
    string СчётКуда = "",
    Bitmap? Аватар = null,
    bool ЕстьВремя = false,
    bool СоСпутника = false,
    string Единица = "",
    long РасходВБазовой = 0,
    long ДоходВБазовой = 0,
    long ПереводВБазовой = 0,
    string? СтатьяВыгрузки = null,
    string? ПроектВыгрузки = null,
    int Знаков = 2,
    string? ЦветСчёта = null,
    bool Подкраска = false,
    string? ЗначокСтатьи = null,
    bool МестоПодЗначок = false,
    int Направление = 0)
{
    /// <summary>Значок статьи; у заголовка значка нет.</summary>
    public Значок? Значок => Заголовок ? null : Значки.Найти(Значки.Статьи, ЗначокСтатьи);

    /// <summary>Значок рисуется цветом статьи.</summary>
    public bool ЗначокЦветом => Значок is not null && Цвет is not null;

    /// <summary>Значок стоит без цвета — рисуется глуше, чем его цветные собратья.</summary>
    public bool ЗначокТусклый => Значок is not null && Цвет is null;

    /// <summary>Полоска цвета статьи: значка нет и места под значок не отведено.</summary>
    public bool ПолоскаЦвета => Цвет is not null && Значок is null && !МестоПодЗначок;

    /// <summary>Точка цвета статьи на месте значка.</summary>
    public bool ТочкаЦвета => Цвет is not null && Значок is null && МестоПодЗначок;

    /// <summary>Под значок отводится место.</summary>
    public bool МестоЗначка => Значок is not null || ТочкаЦвета || (МестоПодЗначок && !Заголовок && string.IsNullOrEmpty(Метка));

    /// <summary>Знак суммы рисуется цветом.</summary>
    public bool ЗнакЦветом { get; set; } = true;

    /// <summary>Плюс рисуется цветом.</summary>
    public bool ЗнакПлюсЦветом => ЗнакПлюс && ЗнакЦветом;

    /// <summary>Знак рисуется тускло: у перевода или когда знак без цвета.</summary>
    public bool ЗнакТусклый => ЗнакПеревода || !ЗнакЦветом;

    /// <summary>Порядок строки в реестре.</summary>
    public int Порядок { get; init; }

    /// <summary>Прогноз остатка к итогу дня.</summary>
    public string ПрогнозИтога { get; init; } = string.Empty;

    /// <summary>Есть прогноз остатка.</summary>
    public bool ЕстьПрогноз => ПрогнозИтога.Length > 0;

    /// <summary>Прогноз остатка отрицательный.</summary>
    public bool ПрогнозМинус { get; init; }

    /// <summary>Подсказка к итогу дня.</summary>
    public string? ПодсказкаИтога { get; init; }

    /// <summary>Текст о записях вне отбора.</summary>
    public string ВнеОтбора { get; init; } = string.Empty;

    /// <summary>Есть записи вне отбора.</summary>
    public bool ЕстьВнеОтбора => ВнеОтбора.Length > 0;

    /// <summary>Подсказка к записям вне отбора.</summary>
    public string? ПодсказкаВнеОтбора { get; init; }

    /// <summary>Подсказка к сумме.</summary>
    public string? ПодсказкаСуммы { get; init; }

    /// <summary>Есть аватар.</summary>
    public bool ЕстьАватар => Аватар is not null;

    /// <summary>Указан счёт назначения перевода.</summary>
    public bool ЕстьПутьПеревода => СчётКуда.Length > 0;

    /// <summary>Стрелка направления для узкой колонки.</summary>
    public string СтрелкаУзко => Направление > 0 ? "←" : "→";

    /// <summary>Счёт другой стороны для узкой колонки: при направлении больше нуля — откуда, иначе — куда.</summary>
    public string СчётУзко => Направление > 0 ? СчётОткуда : СчётКуда;

    /// <summary>Сумма приглушена.</summary>
    public bool СуммаПриглушена => СуммаПоказом;

    // Settable after construction, unlike the positional values; being a plain auto-property, it
    // still takes part in record equality and is carried over by a with-copy.
    public bool ТёплыйРасход { get; set; }

    /// <summary>План, срок проведения которого ещё не наступил.</summary>
    public bool ПланВпереди => План && !ПораПровести;

    /// <summary>Уголок составной записи.</summary>
    public bool ЕстьУголокСостава => Составной && !Заголовок;

    /// <summary>Уголок свёртки: у заголовка дня и групп «Запланировано» и «Вперёд».</summary>
    public bool ЕстьУголок => Заголовок && День is not null;

    /// <summary>Запись из сценария.</summary>
    public bool ИзСценария => Сценарий.Length > 0;

    /// <summary>Подсказка о сценарии.</summary>
    public string ПодсказкаСценария => "Из сценария «" + Сценарий + "»";

    /// <summary>Запись по правилу календаря.</summary>
    public bool ИзПравила => Правило.Length > 0;

    /// <summary>Подсказка о правиле календаря.</summary>
    public string ПодсказкаПравила => "По правилу календаря «" + Правило + "»"
        + (СуммаУточняется && План ? " — сумма уточняется при подтверждении" : string.Empty);

    /// <summary>Сумма плана уточняется при подтверждении.</summary>
    public bool СуммаПодВопросом => СуммаУточняется && План;

    /// <summary>Запись по правилу календаря можно пропустить.</summary>
    public bool МожноПропустить => МожноПодтвердить && ИзПравила;

    /// <summary>Заголовок обычного дня.</summary>
    public bool ЗаголовокДня => Заголовок && День is not null && День != ГлавнаяМодель.ДеньПланов && День != ГлавнаяМодель.ДеньВперёд;

    /// <summary>Заголовок раздела планов.</summary>
    public bool ШапкаПланов => Заголовок && День == ГлавнаяМодель.ДеньПланов;

    /// <summary>Есть примечание.</summary>
    public bool ЕстьПримечание => Примечание.Length > 0;

    /// <summary>У статьи есть цвет.</summary>
    public bool ЕстьЦвет => ЦветСтатьи is not null;

    /// <summary>Заливка строки полупрозрачным цветом статьи или счёта.</summary>
    public IBrush? ЗаливкаСтроки

    {

        // Every read parses the string again and returns a new brush, so callers should not rely
        // on getting the same instance twice.
        get

        {

            // With Подкраска, the account colour stands in when the category has none; without it,
            // only the category colour can tint the row.
            var цвéт = Подкраска ? ЦветСтатьи ?? ЦветСчёта : ЦветСтатьи;

            // Day and plan headers are never filled, whatever colour is set.
            if (Заголовок || цвéт is null)

                return null;

            // A colour string that Color.Parse rejects throws; catching it here keeps a bad stored
            // colour from breaking the row's binding.
            try

            {

                var к = Color.Parse(цвéт);

                // Only the parsed RGB is kept; alpha is forced to 64 of 255 (about 25%) for a
                // tinted row and 38 (about 15%) otherwise. For example, "#FF8000" with Подкраска
                // gives ARGB 64, 255, 128, 0.
                return new SolidColorBrush(Color.FromArgb(Подкраска ? (byte)64 : (byte)38, к.R, к.G, к.B));

            }

            catch

            {

                // An unparsable colour leaves the row unfilled, the same as having no colour at
                // all.
                return null;

            }

        }

    }

    /// <summary>Строка подкрашена цветом статьи или счёта.</summary>
    public bool ЕстьПодкраска => Подкраска && !Заголовок && (ЦветСтатьи ?? ЦветСчёта) is not null;

    /// <summary>Кисть цвета статьи.</summary>
    public IBrush? Цвет

    {

        // Unlike ЗаливкаСтроки, this reads only the category colour, keeps the colour's own alpha
        // and does not check Заголовок. ЗначокЦветом, ЗначокТусклый, ПолоскаЦвета and ТочкаЦвета
        // all test this brush, so an unparsable colour counts as no colour there even though
        // ЕстьЦвет is still true.
        get

        {

            var текст = ЦветСтатьи;

            if (текст is null)

                return null;

            try

            {

                // No alpha is forced here, so a colour without an alpha part is drawn fully
                // opaque.
                return new SolidColorBrush(Color.Parse(текст));

            }

            catch

            {

                // A null result here makes the icon fall back to the dull style and hides both the
                // colour stripe and the dot.
                return null;

            }

        }

    }

    /// <summary>Знак вида записи: плюс, минус, стрелка перевода или пусто.</summary>
    public string ЗнакВида =>

        Заголовок ? string.Empty :

        ВидЗаписи switch
        {
            ВидОперации.Доход => "+",
            ВидОперации.Перевод or ВидОперации.Обмен => Направление switch

            {

                > 0 => "←",
                < 0 => "→",

                _ => "⇄",

            },

            ВидОперации.НачальныйОстаток or ВидОперации.Переоценка => string.Empty,

            _ => "−",
        };

    /// <summary>Знак — плюс.</summary>
    public bool ЗнакПлюс => ЗнакВида == "+";

    /// <summary>Вид записей по метке плашки.</summary>
    public ВидЗаписей? ВидПлашки => Метка switch
    {
        "ПЕРЕВОД" => ВидЗаписей.Переводы,
        "ОБМЕН" => ВидЗаписей.Обмены,
        "НАЧАЛО" => ВидЗаписей.НачальныеОстатки,
        "ПЕРЕОЦЕНКА" => ВидЗаписей.Переоценки,
        "СОСТАВНОЙ" => ВидЗаписей.Составные,
        _ when Метка.EndsWith("НЕ ДЕНЬГАМИ", StringComparison.Ordinal) => ВидЗаписей.НеДеньгами,
        _ => null,
    };

    /// <summary>Подсказка к плашке.</summary>
    public string? ПодсказкаПлашки => ВидПлашки switch

    {

        ВидЗаписей.Переводы => "Показать только переводы",

        ВидЗаписей.Обмены => "Показать только обмены валют",

        ВидЗаписей.НачальныеОстатки => "Показать только начальные остатки",

        ВидЗаписей.Переоценки => "Показать только переоценки",

        ВидЗаписей.Составные => "Показать только составные чеки",

        ВидЗаписей.НеДеньгами => "Показать только оплаченное не деньгами",

        _ when Метка == "ДВА СЧЁТА" => "Оплачено с двух счетов: часть суммы ушла с другого счёта",

        _ when Метка is not null

            && (Метка.EndsWith(" СЧЁТА", StringComparison.Ordinal)

                || Метка.EndsWith(" СЧЕТОВ", StringComparison.Ordinal)) =>

            "Оплачено с нескольких счетов: часть суммы ушла с других счетов",

        _ when Метка == "ВОЗВРАТ" => "Возврат покупки: деньги вернулись на счёт, расход по статье уменьшен; доходом не считается",

        _ => null,

    };

    /// <summary>Строка-предложение: ещё не записанная операция.</summary>
    public bool ЭтоПредложение { get; init; }

    /// <summary>Последняя строка табличного вида.</summary>
    public bool ЭтоКонецТаблицы { get; init; }

    /// <summary>Заголовок дня.</summary>
    public bool ЭтоДень => Заголовок;

    /// <summary>Строка записанной операции.</summary>
    public bool ЭтоЗапись => !Заголовок && ОперацияИд is not null && !ЭтоПредложение && !ЭтоКонецТаблицы;

    /// <summary>Запланированную запись можно провести.</summary>
    public bool МожноПодтвердить => ЭтоЗапись && План;

    /// <summary>Строка перевода или обмена.</summary>
    public bool ЗнакПеревода => !Заголовок && ВидЗаписи is ВидОперации.Перевод or ВидОперации.Обмен;
}
