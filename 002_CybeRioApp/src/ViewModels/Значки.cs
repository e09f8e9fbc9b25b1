using System.Reflection;
using CybeRio.Core;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Значок: код, под которым он хранится в базе (у статьи, счёта, места), подпись и знак для показа.
/// Рисунков к значкам нет: у кого нет знака, тот показывается пустым местом того же размера.
/// </summary>
public sealed record Значок(string Код, string Название, string Знак = "")
{
    public override string ToString() => Название;

    private static readonly Avalonia.Media.StreamGeometry Пусто = new();

    /// <summary>Контур значка для рисования; рисунков нет — пустой контур.</summary>
    public Avalonia.Media.Geometry Рисунок => Пусто;

    /// <summary>Контур значка разметкой пути SVG на его холсте (для картинок базы); рисунков нет — пусто.</summary>
    public string Контур => string.Empty;

    /// <summary>Сторона холста значка и сдвиг контура на нём, единиц.</summary>
    public double Холст => 24;
    public double СдвигX => 0;
    public double СдвигY => 0;

    /// <summary>Контур заливается, а не обводится; толщина обводки — в единицах холста.</summary>
    public bool Заливка => false;
    public double Толщина => 2;
}

/// <summary>Все значки программы: наборы для выбора (по коду) и именованные значки разделов и действий.</summary>
public static class Значки
{
    private static Значок З(string имя, string знак = "") => new(имя, имя, знак);
    private static Значок К(string код, string название) => new(код, название);

    /// <summary>Набор значков из кодов КодыЗначков: код — значение постоянной, подпись — её имя.</summary>
    private static IReadOnlyList<Значок> ИзКодов(Type набор) =>
        [.. набор.GetFields(BindingFlags.Public | BindingFlags.Static).Where(п => п.IsLiteral).Select(п => К((string)п.GetRawConstantValue()!, п.Name))];

    public static Значок Пакет { get; } = З("Пакет");
    public static Значок Папка { get; } = З("Папка");
    public static Значок Галочка { get; } = З("Галочка", "✓");
    public static Значок Крестик { get; } = З("Крестик", "✕");
    public static Значок УголокВниз { get; } = З("УголокВниз", "▾");
    public static Значок УголокВправо { get; } = З("УголокВправо", "▸");
    public static Значок Замок { get; } = З("Замок");
    public static Значок Банк { get; } = З("Банк");
    public static Значок Спутник { get; } = З("Спутник");
    public static Значок Переход { get; } = З("Переход", "→");
    public static Значок Колокольчик { get; } = З("Колокольчик");
    public static Значок Звезда { get; } = З("Звезда", "★");
    public static Значок Скрепка { get; } = З("Скрепка");
    public static Значок Таблица { get; } = З("Таблица");
    public static Значок Волшебство { get; } = З("Волшебство", "✦");
    public static Значок Воронка { get; } = З("Воронка");
    public static Значок Состав { get; } = З("Состав");
    public static Значок Часы { get; } = З("Часы");

    /// <summary>Значки разделов на рельсе главного окна.</summary>
    public static class Рельса
    {
        public static Значок Главная { get; } = З("Главная");
        public static Значок Операции { get; } = З("Операции");
        public static Значок Счета { get; } = З("Счета");
        public static Значок Статьи { get; } = З("Статьи");
        public static Значок Проекты { get; } = З("Проекты");
        public static Значок Дело { get; } = З("Дело");
        public static Значок Квартира { get; } = З("Квартира");
        public static Значок Сроки { get; } = З("Сроки");
        public static Значок Гараж { get; } = З("Гараж");
        public static Значок Питомцы { get; } = З("Питомцы");
        public static Значок Семья { get; } = З("Семья");
        public static Значок Глубина { get; } = З("Глубина");
        public static Значок Справочники { get; } = З("Справочники");
        public static Значок Отчёты { get; } = З("Отчёты");
        public static Значок Бюджет { get; } = З("Бюджет");
        public static Значок Сценарии { get; } = З("Сценарии");
        public static Значок Календарь { get; } = З("Календарь");
        public static Значок База { get; } = З("База");
    }

    /// <summary>Значки кнопок и пунктов меню.</summary>
    public static class Действия
    {
        public static Значок Добавить { get; } = З("Добавить", "+");
        public static Значок Правка { get; } = З("Правка", "✎");
        public static Значок Удаление { get; } = З("Удаление", "✕");
        public static Значок Архив { get; } = З("Архив");
        public static Значок Шестерёнка { get; } = З("Шестерёнка", "⚙");
        public static Значок Отменить { get; } = З("Отменить", "↶");
        public static Значок Повторить { get; } = З("Повторить", "↷");
        public static Значок Откат { get; } = З("Откат", "↺");
        public static Значок Копия { get; } = З("Копия");
        public static Значок Дискета { get; } = З("Дискета");
        public static Значок Глаз { get; } = З("Глаз");
        public static Значок ГлазЗакрыт { get; } = З("ГлазЗакрыт");
        public static Значок Весы { get; } = З("Весы");
        public static Значок Переоценка { get; } = З("Переоценка");
        public static Значок Свернуть { get; } = З("Свернуть", "▴");
        public static Значок Развернуть { get; } = З("Развернуть", "▾");
    }

    /// <summary>Значки видов сроков.</summary>
    public static class Сроки
    {
        public static Значок Платёж { get; } = З("Платёж");
        public static Значок Документ { get; } = З("Документ");
        public static Значок Лекарство { get; } = З("Лекарство");
        public static Значок Налог { get; } = З("Налог");
        public static Значок Обработка { get; } = З("Обработка");
        public static Значок Осмотр { get; } = З("Осмотр");
        public static Значок Прививка { get; } = З("Прививка");
        public static Значок Страховка { get; } = З("Страховка");
        public static Значок ТО { get; } = З("ТО");
        public static Значок Уход { get; } = З("Уход");
        public static Значок Шины { get; } = З("Шины");
    }

    public static class Капитал
    {
        public static Значок Деньги { get; } = З("Деньги");
        public static Значок Товар { get; } = З("Товар");
    }

    public static class КалендарьЗначки
    {
        public static Значок Даты { get; } = З("Даты");
        public static Значок Пауза { get; } = З("Пауза", "⏸");
        public static Значок Остановить { get; } = З("Остановить", "■");
        public static Значок Возобновить { get; } = З("Возобновить", "▶");
        public static Значок Повтор { get; } = З("Повтор", "↻");
    }

    public static class Дело
    {
        public static Значок Продажа { get; } = З("Продажа");
    }

    /// <summary>Значки статей (и всего, что выбирает значок из того же набора).</summary>
    public static IReadOnlyList<Значок> Статьи { get; } = ИзКодов(typeof(КодыЗначков.Статьи));

    /// <summary>Значки счетов.</summary>
    public static IReadOnlyList<Значок> Счета { get; } = ИзКодов(typeof(КодыЗначков.Счета));

    /// <summary>Значки папок счетов.</summary>
    public static IReadOnlyList<Значок> Папки { get; } = [Папка];

    /// <summary>Всё, что можно поставить счёту: значки счетов, затем статей.</summary>
    public static IReadOnlyList<Значок> ВсеДляСчёта { get; } = [.. Счета, .. Статьи];

    /// <summary>Значки мест и контактов.</summary>
    public static IReadOnlyList<Значок> Контакты { get; } = ИзКодов(typeof(КодыЗначков.Контакты));

    /// <summary>Значки смыслов.</summary>
    public static IReadOnlyList<Значок> ДляСмыслов { get; } = Статьи;

    /// <summary>Значки «Глубины».</summary>
    public static class ГлубинаЗначки
    {
        /// <summary>Значок смысла по коду; неизвестный код — пустой значок с этим кодом.</summary>
        public static Значок Смысла(string? код) => Значки.ДляСмыслов.Найти(код) ?? new Значок(код ?? string.Empty, код ?? string.Empty);

        public static Значок Сосуд { get; } = З("Сосуд");
        public static Значок Камнепад { get; } = З("Камнепад");
        public static Значок Фонтан { get; } = З("Фонтан");

        /// <summary>Коды значков смыслов — по кругу для нового смысла.</summary>
        public static IReadOnlyList<string> ДляСмыслов { get; } = [.. Значки.ДляСмыслов.Select(з => з.Код)];
    }

    /// <summary>Значок набора по коду; нет такого — null.</summary>
    public static Значок? Найти(this IReadOnlyList<Значок> набор, string? код) =>
        код is null ? null : набор.FirstOrDefault(з => з.Код == код);

    private static Dictionary<string, Значок>? _поИмени;

    /// <summary>Значок по имени (как его пишет разметка: «УголокВправо») или по коду; нет такого — null.</summary>
    public static Значок? ПоИмени(string имя)
    {
        _поИмени ??= typeof(Значки).GetNestedTypes().Append(typeof(Значки))
            .SelectMany(т => т.GetProperties(BindingFlags.Public | BindingFlags.Static))
            .Select(с => с.GetValue(null)).OfType<Значок>()
            .Concat(ВсеДляСчёта).Concat(Контакты)
            .DistinctBy(з => з.Код).ToDictionary(з => з.Код);
        return _поИмени.GetValueOrDefault(имя);
    }
}
