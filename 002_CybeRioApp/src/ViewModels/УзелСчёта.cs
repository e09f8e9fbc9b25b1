/*
 * Builds the rows of the accounts tree and works out what each row shows. `Собрать` takes flat
 * `Счёт` records with balances and units and filters out hidden archived accounts. It nests the
 * rest under their parents, then walks the tree bottom-up so groups can total their leaves and
 * rows can be converted by exchange rate. `Разложить` flattens the tree into the visible row
 * sequence, skipping children of collapsed nodes. Display properties such as `Рубли`, `Копейки`,
 * `Пояснение` and `ЗаливкаСтроки` are read from the fields filled in during that pass.
 */
using System.Collections.ObjectModel;

using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Счёт или группа одной строкой в дереве</summary>
public sealed class УзелСчёта : ObservableObject, IУзелДерева
{
    public required Guid Ид { get; init; }
    /// <summary>В каком ряду бросок, пока идёт. Иначе строка показана обычно</summary>
    private ЦельБроска _цель;
    /// <summary>
    /// The three `Бросок*` flags have no fields of their own, so the setter raises their change
    /// notifications, and only when `Цель` really changed.
    /// </summary>
    public ЦельБроска Цель
    {
        get => _цель;
        set
        {
            if (!SetProperty(ref _цель, value)) return;
            OnPropertyChanged(nameof(БросокПеред));
            OnPropertyChanged(nameof(БросокВнутрь));
            OnPropertyChanged(nameof(БросокПосле));
        }
    }
    public bool БросокПеред => Цель == ЦельБроска.Перед;
    public bool БросокВнутрь => Цель == ЦельБроска.Внутрь;
    public bool БросокПосле => Цель == ЦельБроска.После;
    public required Guid? РодительИд { get; init; }
    public required string Название { get; init; }
    public required bool Группа { get; init; }
    public bool Избранное { get; init; }
    /// <summary>Кредитная карта: в строке под остатком показывают, сколько можно потратить с учётом лимита</summary>
    public bool Кредитная { get; init; }
    /// <summary>На сколько можно уйти в минус. Без него кредитная карта не кредит</summary>
    public long? КредитныйЛимит { get; init; }
    /// <summary>
    /// Read together with `КредитныйЛимит`: only when both are set does the row show limit plus
    /// balance instead of the bare balance.
    /// </summary>
    public bool КакВБанке { get; init; }
    public bool Портфель { get; init; }
    /// <summary>
    /// Filled by `Собрать` with a reason text when the account's parent is missing or part of a
    /// loop; it is appended at the end of `Пояснение`.
    /// </summary>
    public string? ВнеДерева { get; init; }
    /// <summary>
    /// A row outside totals is dropped from its parent's leaves by `СвоиДети`, unless that parent
    /// is itself outside totals.
    /// </summary>
    public bool ВнеИтогов { get; private set; }
    public required bool Архивный { get; init; }
    public bool Развёрнут { get => _развёрнут; set => SetProperty(ref _развёрнут, value); }
    /// <summary>
    /// Rows start expanded; `Собрать` collapses those whose ids are in `свёрнутые`.
    /// </summary>
    private bool _развёрнут = true;

    public required ВидСчёта Вид { get; init; }
    public required Guid ЕдиницаИд { get; init; }
    public required string ЕдиницаКод { get; init; }
    public required string Цвет { get; init; }
    public required string КодЗначка { get; init; }

    /// <summary>
    /// Depth from the top of the tree, 0 for roots; `Отступ` turns it into 20 units of left margin
    /// per level after subtracting `Сдвиг`.
    /// </summary>
    public required int Уровень { get; init; }
    public ObservableCollection<УзелСчёта> Дети { get; } = [];

    public bool ЕстьДети => Дети.Count > 0;

    public bool ПринимаетВнутрь => Группа;

    // Отступ считается по тому же сдвигу, что видимость: иначе под чужим корнем строки стоят левее своего
    public Thickness Отступ => new(Math.Max(0, Уровень - _сдвиг) * 20, 0, 0, 0);

    /// <summary>
    /// Example: `Уровень` 3 with `Сдвиг` 2 gives a left margin of 20; a shift larger than the level
    /// is clamped to 0.
    /// </summary>
    private int _сдвиг;
    /// <summary>На сколько уровней сдвинуть строку: корни скрытых групп ложатся на первый ряд под своим отцом</summary>
    public int Сдвиг
    {
        get => _сдвиг;
        set { if (SetProperty(ref _сдвиг, value)) OnPropertyChanged(nameof(Отступ)); }
    }

    /// <summary>
    /// Raw balance in the account's own minor units, taken from `остатки`, or 0 when the account
    /// has no entry there.
    /// </summary>
    public long Остаток { get; private set; }
    /// <summary>Своя единица ветви — если все внутри одной. Под ней складывается и считается остаток группы</summary>
    public Guid? ЕдиницаВетви { get; private set; }

    /// <summary>
    /// `СложитьГруппу` sets this to false when a group's leaves use more than one unit; plain
    /// accounts keep true.
    /// </summary>
    public bool ОстатокСкладывается { get; private set; } = true;
    public int ЗнаковПослеЗапятой { get; private set; } = 2;
    public string ОбозначениеОстатка { get; private set; } = string.Empty;
    public string ПоКурсу { get; private set; } = string.Empty;
    private int _знаковБазовой = 2;
    /// <summary>
    /// Set only for mixed-unit groups: the leaves converted into the group's own unit, or null when
    /// some rate is missing.
    /// </summary>
    private long? _сложеноПоКурсу;

    /// <summary>Что в строке. Для кредитной, что считают как в банке, — деньги, которые можно потратить с учётом лимита</summary>
    public long ПоказанныйОстаток => !Группа
        ? КакВБанке && КредитныйЛимит is { } лимит ? лимит + Остаток : Остаток
        : _показанныйГруппы;
    /// <summary>
    /// `СложитьГруппу` sets this to the sum of the leaves' `ПоказанныйОстаток`, or to 0 when the
    /// units differ.
    /// </summary>
    private long _показанныйГруппы;

    /// <summary>
    /// Example: bank-style credit leaves at −3000 and +500 give 3000, because each negative balance
    /// counts and positive ones count as zero.
    /// </summary>
    public long ДолгБанку { get; private set; }
    public bool ЕстьКакВБанке { get; private set; }
    /// <summary>
    /// For a mixed-unit group, shows the converted total prefixed with "≈" or, without a rate, the
    /// text "разные единицы"; otherwise shows the integer part of the displayed balance.
    /// </summary>
    public string Рубли => !ОстатокСкладывается
        ? _сложеноПоКурсу is { } в ? "≈ " + Деньги.ПоказатьЦелую(в, ЗнаковПослеЗапятой) : "разные единицы"
        : Деньги.ПоказатьЦелую(ПоказанныйОстаток, ЗнаковПослеЗапятой);
    public string Копейки => ЧислоСтроки is { } число ? Деньги.ПоказатьДробную(число, ЗнаковПослеЗапятой) : string.Empty;
    public string Единица => ЧислоСтроки is not null ? ОбозначениеОстатка : string.Empty;
    /// <summary>
    /// When `ЧислоСтроки` is null the lifted comparison is false, so a group with no rate is never
    /// marked negative.
    /// </summary>
    public bool Отрицательный => ЧислоСтроки < 0;

    /// <summary>Цифра строки: своя, как та, что пишется на экран, либо складка по курсу</summary>
    private long? ЧислоСтроки => ОстатокСкладывается ? ПоказанныйОстаток : _сложеноПоКурсу;
    public bool ЕстьПоКурсу => ПоКурсу.Length > 0;
    /// <summary>Остаток, пересчитанный на сегодня в базовую единицу;
    /// у счёта в базовой единице — его же остаток, чтобы ключ считался у всех одинаково</summary>
    public long? ВБазовой { get; private set; }
    /// <summary>
    /// Sort key in whole units, e.g. 12345 with 2 decimals becomes 123.45. The base-unit value is
    /// preferred so rows in different units compare on one scale.
    /// </summary>
    public decimal КлючПоОстатку => ВБазовой is { } в ? (decimal)в / Степень(_знаковБазовой) : (decimal)ПоказанныйОстаток / Степень(ЗнаковПослеЗапятой);
    /// <summary>
    /// Returns 10 to the power `знаков`; 0 decimals gives 1.
    /// </summary>
    private static decimal Степень(int знаков) { decimal d = 1; for (int i = 0; i < знаков; i++) d *= 10; return d; }

    private string? _гдеЛежит;
    /// <summary>
    /// When set, it is put in front of everything else in `Пояснение`.
    /// </summary>
    public string? ГдеЛежит
    {
        get => _гдеЛежит;
        set { if (SetProperty(ref _гдеЛежит, value)) OnPropertyChanged(nameof(Пояснение)); }
    }

    /// <summary>Сумма в строке написана цепочкой цифр ровно так же, как ищут в поле</summary>
    public bool СуммаСовпадает(string цифры)
        => Цифрами(ПоказанныйОстаток).Contains(цифры, StringComparison.Ordinal)
        // У кредитной на глаза в строке — что можно потратить, но находят и по самому остатку
        || (Остаток != ПоказанныйОстаток && Цифрами(Остаток).Contains(цифры, StringComparison.Ordinal));

    /// <summary>
    /// Formats with the sign, removes every whitespace character and turns the typographic minus
    /// into a hyphen, so a typed query can match digit-for-digit.
    /// </summary>
    private string Цифрами(long сумма) => new string([.. Деньги.Показать(сумма, ЗнаковПослеЗапятой, true).Where(з => !char.IsWhiteSpace(з))]).Replace('−', '-');

    /// <summary>
    /// Set by `ПосчитатьПоКурсу`; the later `??=` assignments keep a hint that was already written
    /// for a mixed-unit group.
    /// </summary>
    public string? ПодсказкаОстатка { get; private set; }

    private string? _вперёд;
    public string? Вперёд
    {
        get => _вперёд;
        set { if (SetProperty(ref _вперёд, value)) OnPropertyChanged(nameof(ЕстьВперёд)); }
    }
    public bool ЕстьВперёд => _вперёд is not null;

    public IBrush? Кисть => Кисти.Разобрать(Цвет);
    /// <summary>Приглушённый фон под значком</summary>
    public IBrush? ФонЗначка => Кисти.Приглушить(Цвет);

    /// <summary>Подкраска строки</summary>
    public string? ЦветПодкраски { get; set; }
    public bool ЕстьПодкраска => ЦветПодкраски is not null;

    /// <summary>Полоска строки под цветом её счёта — цвет свой, полупрозрачный, чтобы текст на нём держался</summary>
    public IBrush? ЗаливкаСтроки
    {
        get
        {
            // No highlight colour, or one `Color.Parse` rejects, gives no fill rather than an
            // error.
            if (ЦветПодкраски is not { } цвет) return null;
            try
            {
                var это = Color.Parse(цвет);
                // Keeps the colour's RGB but replaces its alpha: 96 for groups and 64 for
                // accounts, so group rows come out stronger.
                return new SolidColorBrush(Color.FromArgb(Группа ? (byte)096 : (byte)064, это.R, это.G, это.B));
            }
            catch { return null; }
        }
    }

    public Значок? Метка => Значки.Найти(Значки.ВсеДляСчёта, КодЗначка);
    public bool ЕстьЗначок => Метка is not null;
    /// <summary>
    /// Groups show the folder icon instead, so only plain accounts can be marked as lacking a
    /// badge.
    /// </summary>
    public bool БезЗначка => !ЕстьЗначок && !Группа;
    public Значок? Папка => Значки.Папка;

    public bool ЕстьВложения { get; set; }
    public ОбзорСверки? Сверка { get; set; }
    public string ПодписьСверки => Сверка?.Подпись is { Length: > 0 } с ? " · " + с : string.Empty;
    public bool ЕстьПодписьСверки => ПодписьСверки.Length > 0;
    /// <summary>
    /// Counts as reconciled only when a reconciliation date exists and nothing is waiting for a new
    /// check.
    /// </summary>
    public bool СверкаСошлась => Сверка is { Дата: not null } с && !с.ЖдётСверки;
    /// <summary>Нарушенная сверка — это сигнал, а не подпись</summary>
    public bool СверкаНарушена => Сверка is { Нарушена: true };

    public string Пояснение
    {
        get
        {
            // A group counts only its direct children, subgroups included, not all accounts
            // beneath it.
            var вид = Группа ? Дети.Count switch
            {
                0 => "пустая группа",
                1 => "группа, 1 счёт",
                var ч => $"группа, счетов: {ч}",
            } : Вид switch
            {
                ВидСчёта.Деньги => "деньги",
                ВидСчёта.Вложение => "вложение",
                ВидСчёта.Имущество => "имущество",
                ВидСчёта.Долг => "долг",
                _ => string.Empty,
            };
            var да = вид;
            if (Кредитная)
            {
                да += " · кредитная";
                if (КредитныйЛимит is { } лимит && КакВБанке)
                {
                    // For bank-style credit rows the line already shows what is available, so only
                    // the real debt or the own money on top of it is spelled out.
                    да += " · как в банке: доступно";
                    if (Остаток < 0) да += " · долг " + Деньги.Показать(-Остаток, ЗнаковПослеЗапятой, false);
                    else if (Остаток > 0) да += " · своих " + Деньги.Показать(Остаток, ЗнаковПослеЗапятой, false);
                }
                else if (КредитныйЛимит is { } л)
                {
                    // Clamped at zero: limit 50000 with balance −60000 gives 0 rather than −10000.
                    var можно = Math.Max(0, л + Остаток);
                    да += " · можно потратить " + Деньги.Показать(можно, ЗнаковПослеЗапятой, true);
                }
            }
            // A group reports the bank-style note and total debt only when its sum is in one unit.
            if (Группа && ЕстьКакВБанке && ОстатокСкладывается)
            {
                да += " · как в банке: доступно";
                if (ДолгБанку > 0) да += " · долг банку " + Деньги.Показать(ДолгБанку, ЗнаковПослеЗапятой, false);
            }

            // An archived account that still holds money is flagged, because it stays visible in
            // the tree.
            var вАрхиве = Архивный
                ? Группа || Остаток == 0 ? да + " · в архиве" : да + " · в архиве, но остаток не ноль"
                : да;
            var строка = ВнеИтогов ? вАрхиве + " · вне итогов" : вАрхиве;
            var было = ВнеДерева; if (было is { Length: > 0 }) строка += " · " + было;
            var лежал = ГдеЛежит;
            // The final order is location, then kind and flags, then the out-of-tree reason.
            return лежал is not { Length: > 0 } ? строка : лежал + " · " + строка;
        }
    }

    /// <summary>
    /// Returns every archived non-group account whose balance is nonzero, plus each archived entry
    /// linked to it through `Путь.ВходитВ`, so those rows stay visible while archived ones are
    /// hidden. A missing balance counts as 0.
    /// </summary>
    public static HashSet<Guid> АрхивныеНаВиду(IReadOnlyList<Счёт> счета, IReadOnlyDictionary<Guid, long> остатки)
    {
        var множество = new HashSet<Guid>();
        foreach (var г in счета.Where(с => с.Архивный && !с.ЭтоГруппа && остатки.GetValueOrDefault(с.Ид) != 0).ToList())
            foreach (var к in счета.Where(с => с.Архивный && Путь.ВходитВ(г.Путь, с.Путь)).Select(с => с.Ид))
                множество.Add(к);
        return множество;
    }

    /// <summary>Собирает показанные узлы в дерево по родителям</summary>
    public static List<УзелСчёта> Собрать(IReadOnlyList<Счёт> счета, IReadOnlyDictionary<Guid, long> остатки, IReadOnlyDictionary<Guid, ЕдиницаУчёта> единицы, bool показыватьАрхивные, IReadOnlySet<Guid>? свёрнутые = null, СлужбаКурсов? курсы = null, DateOnly? сегодня = null)
    {
        // `сегодня` lets a caller fix the rate date; otherwise the local current date is used.
        var день = сегодня ?? DateOnly.FromDateTime(DateTime.Today);
        // Duplicate ids keep the first record.
        var по = счета.GroupBy(с => с.Ид).ToDictionary(г => г.Key, г => г.First());
        var вне = new Dictionary<Guid, string>();
        foreach (var с in счета)
            if (с.РодительИд is { } был && !по.ContainsKey(был)) вне[с.Ид] = "группа, где он лежал, не найдена — показан наверху";
        // Петля по родителям скрыла бы часть счетов навсегда
        foreach (var с in счета)
        {
            // Walks up the parents from each account, stopping at a root, a missing parent or an
            // already lifted node. Example: A under B and B under A: starting at A, B is added,
            // B's parent A is already seen, so A is marked and the loop is broken there.
            var вид = new HashSet<Guid>();
            for (var тек = с; вид.Add(тек.Ид) && !вне.ContainsKey(тек.Ид); )
            {
                if (тек.РодительИд is not { } р || !по.TryGetValue(р, out var отец)) break;
                if (вид.Contains(отец.Ид)) { вне[отец.Ид] = "группы вложены по кругу — показан наверху"; break; }
                тек = отец;
            }
        }

        var собранные = new HashSet<Guid>();
        // With archived accounts shown there is nothing to rescue, so the set stays empty.
        var архивныеНаВиду = показыватьАрхивные ? [] : АрхивныеНаВиду(счета, остатки);
        var корни = Вложить(родитель: null, уровень: 0);
        foreach (var корень in корни) Подытожить(корень);
        return корни;

        // Снизу вверх: сперва дети, потом группа складывает своих и всё пересчитывается по курсу.
        void Подытожить(УзелСчёта узел)
        {
            foreach (var ребёнок in узел.Дети) Подытожить(ребёнок);
            // `СложитьГруппу` must run before the rate pass, which reads `ОстатокСкладывается` and
            // `ЕдиницаВетви`; without `курсы` no conversion happens at all.
            if (узел.Группа) узел.СложитьГруппу(единицы);
            if (курсы is not null) узел.ПосчитатьПоКурсу(курсы, день, единицы);
        }

        List<УзелСчёта> Вложить(Guid? родитель, int уровень)
        {
            var детиСтроки = счета
                .Where(с => с.РодительИд == родитель && !вне.ContainsKey(с.Ид))
                .Where(с => показыватьАрхивные || !с.Архивный || архивныеНаВиду.Contains(с.Ид))
                .OrderBy(с => с.Порядок).ThenByDescending(с => с.ЭтоГруппа).ThenBy(с => с.Название)
                .ToList();

            // A depth above 64, or more children than accounts exist, means the loop check missed
            // something; throwing stops endless recursion.
            if (уровень > 64 || детиСтроки.Count > счета.Count)
                throw new InvalidOperationException("в группах ветвится бесконечно — дерево, наверное, повреждено");

            var узлы = new List<УзелСчёта>();
            // Groups come first, each holding its own descendants in Дети, and then come the plain
            // accounts of this level; Уровень carries the depth.
            foreach (var с in детиСтроки.Where(с => с.ЭтоГруппа))
            {
                var группа = из(с, уровень);
                // Recursion gives each child level `уровень + 1`, which `Отступ` and the depth
                // guard rely on.
                foreach (var ребёнок in Вложить(с.Ид, уровень + 1)) группа.Дети.Add(ребёнок);
                узлы.Add(группа);
            }
            foreach (var с in детиСтроки.Where(с => !с.ЭтоГруппа))
                узлы.Add(из(с, уровень));
            return узлы;
        }

        УзелСчёта из(Счёт с, int уровень)
        {
            var остаток = остатки.GetValueOrDefault(с.Ид);
            // An unknown unit leaves the code empty, 2 decimals and an empty symbol.
            единицы.TryGetValue(с.ЕдиницаИд, out var единица);
            return new УзелСчёта
            {
                Ид = с.Ид,
                РодительИд = с.РодительИд,
                Название = с.Название,
                Группа = с.ЭтоГруппа,
                Избранное = с.Избранное,
                Кредитная = с.КредитныйЛимит is not null,
                КредитныйЛимит = с.КредитныйЛимит,
                КакВБанке = с.ОстатокКакВБанке,
                Портфель = с.Портфель,
                ВнеДерева = вне.GetValueOrDefault(с.Ид),
                ВнеИтогов = с.ВнеИтогов,
                Архивный = с.Архивный,
                Вид = с.Вид,
                ЕдиницаИд = с.ЕдиницаИд,
                ЕдиницаКод = единица?.Код ?? string.Empty,
                Цвет = с.Цвет ?? "#9CA3AF",
                КодЗначка = с.Значок,
                Уровень = уровень,
                Развёрнут = свёрнутые is null || !свёрнутые.Contains(с.Ид),
                Остаток = остаток,
                ЗнаковПослеЗапятой = единица?.ЗнаковПослеЗапятой ?? 2,
                ОбозначениеОстатка = Имя(единица),
            };
        }
    }

    /// <summary>Раскладка для показа: свёрнутые детей не выдаёт</summary>
    public static IEnumerable<УзелСчёта> Разложить(IEnumerable<УзелСчёта> узлы)
    {
        // Pre-order: a collapsed node is still yielded, only its descendants are skipped.
        foreach (var узел in узлы)
        {
            yield return узел;
            if (узел.Развёрнут)
                foreach (var ребёнок in Разложить(узел.Дети))
                    yield return ребёнок;
        }
    }

    private List<УзелСчёта> СвоиДети() => ВнеИтогов ? [.. Дети] : [.. Дети.Where(д => !д.ВнеИтогов)];

    /// <summary>Счета под строкой: сами, либо под своими группами</summary>
    private IEnumerable<УзелСчёта> Листья()
        => Группа ? СвоиДети().SelectMany(д => д.Листья()) : [this];

    /// <summary>Итог группы по её счетам: складывается, только если все они в одной единице.</summary>
    private void СложитьГруппу(IReadOnlyDictionary<Guid, ЕдиницаУчёта> единицы)
    {
        // Example: leaves at 1000 and 2000 in one unit give 3000 with that unit as `ЕдиницаВетви`.
        // Two units give no branch unit and 0. An empty group sums to 0 and still counts as
        // summable.
        var листья = Листья().ToList();
        var своих = листья.Select(л => л.ЕдиницаИд).Distinct().ToList();
        ЕдиницаВетви = своих.Count == 1 ? своих[0] : null;
        ОстатокСкладывается = своих.Count <= 1;
        _показанныйГруппы = ОстатокСкладывается ? листья.Sum(л => л.ПоказанныйОстаток) : 0;
        var вБанке = листья.Where(л => л.КакВБанке && л.КредитныйЛимит is not null).ToList();
        ЕстьКакВБанке = вБанке.Count > 0;
        ДолгБанку = вБанке.Sum(л => Math.Max(0, -л.Остаток));
        // Decimals and symbol switch to the branch unit only when that unit is found; otherwise
        // the group keeps its own.
        if (ЕдиницаВетви is { } ветви && единицы.GetValueOrDefault(ветви) is { } е)
        {
            ЗнаковПослеЗапятой = е.ЗнаковПослеЗапятой;
            ОбозначениеОстатка = Имя(е);
        }
    }

    private void ПосчитатьПоКурсу(СлужбаКурсов курсы, DateOnly сегодня, IReadOnlyDictionary<Guid, ЕдиницаУчёта> единицы)
    {
        // An empty group has nothing to convert.
        if (Группа && Дети.Count == 0) return;

        // A leaf in the base unit keeps its displayed balance so `КлючПоОстатку` compares equally
        // across rows.
        if (!Группа && курсы.Базовая?.Ид is { } базовый)
        {
            ВБазовой = ЕдиницаИд == базовый ? ПоказанныйОстаток : Пересчитать(базовый);
            _знаковБазовой = единицы.GetValueOrDefault(базовый)?.ЗнаковПослеЗапятой ?? 2;
        }

        // The unit in which the row's number is currently expressed.
        var накоплено = ОстатокСкладывается ? ЕдиницаВетви ?? ЕдиницаИд : ЕдиницаИд;
        if (!ОстатокСкладывается)
        {
            var считалась = единицы.GetValueOrDefault(ЕдиницаИд);
            var группы = Листья().GroupBy(л => л.ЕдиницаИд)
                .Select(г => Деньги.Показать(г.Sum(л => л.ПоказанныйОстаток), г.First().ЗнаковПослеЗапятой, true) + " " + г.First().ЕдиницаКод)
                .ToList();
            // Mixed units are converted into the group's own unit; without a rate the hint lists
            // the per-unit sums and the method stops, showing no `ПоКурсу` line.
            _сложеноПоКурсу = считалась is null ? null : Пересчитать(ЕдиницаИд);
            if (_сложеноПоКурсу is null)
            {
                ПодсказкаОстатка = "Внутри разные единицы, а курса на сегодня для пересчёта нет: " + string.Join(" и ", группы);
                return;
            }
            ЗнаковПослеЗапятой = считалась!.ЗнаковПослеЗапятой;
            ОбозначениеОстатка = Имя(считалась);
            ПодсказкаОстатка = "Сложено по курсу на сегодня: " + string.Join(" и ", группы);
        }

        // Пересчёт в базовую единицу, а у группы, сложенной в чужой единице, — в её собственную
        Guid? куда = !Группа || !ОстатокСкладывается || ЕдиницаИд == накоплено
            ? курсы.Базовая?.Ид is { } б && б != накоплено ? б : default(Guid?)
            : ЕдиницаИд;
        // The target is the base unit unless the row is already in it; a group summed in a unit
        // other than its own is converted into its own unit instead. With no target, or an unknown
        // target unit, nothing is shown.
        if (куда is not { } канал || единицы.GetValueOrDefault(канал) is not { } единицаКанала) return;

        // `??=` keeps an earlier mixed-unit hint in place of the generic one.
        if (Пересчитать(канал) is { } по_курсу)
        {
            ПоКурсу = "≈ " + Деньги.Показать(по_курсу, единицаКанала.ЗнаковПослеЗапятой, true) + " " + Имя(единицаКанала);
            ПодсказкаОстатка ??= "По курсу на сегодня";
        }
        else if (ВХранилище(единицаКанала) && Листья().All(л => ВХранилище(единицы.GetValueOrDefault(л.ЕдиницаИд))))
        {
            // Only when the target and every leaf are metals or securities does the row list each
            // unit whose price is unknown today; if none are listed, the target's name is shown.
            var понадобились = Листья().Select(л => л.ЕдиницаИд).Append(канал).Distinct()
                .Where(и => !курсы.ЦенаИзвестна(и, сегодня)).Select(и => Имя(единицы.GetValueOrDefault(и)))
                .ToList();
            var нет = понадобились.Count > 0 ? string.Join(", ", понадобились) : Имя(единицаКанала);
            ПоКурсу = "нет курса " + нет;
            ПодсказкаОстатка ??= "Пересчитать нечем: курса " + нет + " на сегодня нет. «Справочники» → «Валюты» → «Обновить курсы».";
        }

        // Adds every leaf's balance converted into `цель`, plus the converted limit for bank-style
        // credit leaves, matching what `ПоказанныйОстаток` shows. A single failed conversion makes
        // the whole result null.
        long? Пересчитать(Guid цель)
        {
            long сумма = 0;
            foreach (var л in Листья())
            {
                if (курсы.Перевести(л.Остаток, л.ЕдиницаИд, цель, сегодня) is not { } я) return null;
                сумма += я;
                if (л.КакВБанке && л.КредитныйЛимит is { } лимит)
                {
                    if (курсы.Перевести(лимит, л.ЕдиницаИд, цель, сегодня) is not { } в_канале) return null;
                    сумма += в_канале;
                }
            }
            return сумма;
        }
    }

    public УзелСчёта() { }

    /// <summary>
    /// Prefers a non-empty symbol, then the code, then an empty string for a missing unit.
    /// </summary>
    internal static string Имя(ЕдиницаУчёта? е) => е?.Символ is { Length: > 0 } с ? с : е?.Код ?? string.Empty;
    /// <summary>
    /// True only for metal and security units; a missing unit gives false.
    /// </summary>
    internal static bool ВХранилище(ЕдиницаУчёта? е) => е?.Вид is ВидЕдиницы.Металл or ВидЕдиницы.ЦеннаяБумага;
}
