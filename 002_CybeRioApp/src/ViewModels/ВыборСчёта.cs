using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Выбор в дереве счетов. <see cref="ПунктСчёта"/> — чёткое имя, которое и пишется в
/// приходе/расходе/переводе; а веточка — путь: <c>Деньги · Кошельки</c>, мелко, под ним.
/// Архивные в список не берём — просмотр архива живёт в окне счетов.</summary>
public sealed class ВыборСчёта : ВыборВДереве
{
    private readonly bool _толькоДеньги, _сДолгами;
    private readonly КонтекстБазы _база;
    protected override string КлючСвёртки => "счета";

    public ВыборСчёта(КонтекстБазы база, bool толькоДеньги = false, bool сДолгами = false,
        System.Collections.Generic.IReadOnlyDictionary<Guid, long>? остатки = null)
    {
        _толькоДеньги = толькоДеньги;
        _сДолгами = сДолгами;
        _база = база;
        // Items are filled before the collapsed state is seeded and restored, so that restoring
        // has branches to apply it to.
        Наполнить(Собрать(база, толькоДеньги, сДолгами, остатки));
        // Свёрнутые ветки — из настроек: и панели, и раздела (ключи у них свои).
        ЗасеятьСвёртку(СвёрнутыеВетки.ПрочитатьОбе(база,
            "интерфейс.панель.свёрнутые.счета", "интерфейс.раздел.свёрнутые.счета"));
        ВосстановитьСвёртку();
        // С первого выбираемого — не с ветки. Пустота — когда счетов нет вовсе.
        ВстатьНа(Всё.FirstOrDefault(п => !п.Ветка));
        // Счёт — производное от выбранного: извещаем и о нём.
        PropertyChanged += (_, е) =>
        {
            // Счёт is computed from Выбранная, so anything bound to Счёт is refreshed only through
            // this relay.
            if (е.PropertyName == nameof(Выбранная)) OnPropertyChanged(nameof(Счёт));
        };
    }

    /// <summary>Завести счёт прямо из пикера: в основной валюте, под корнем <c>Деньги</c>
    /// (если такой есть).</summary>
    public static ПунктСчёта? Завести(КонтекстБазы база, string название, out string? беда)
    {
        беда = null;
        // The name is trimmed once, so the same trimmed text is both saved and shown in the
        // returned item.
        название = название.Trim();
        var осн = база.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
        if (осн is null) { беда = "В базе нет основной валюты — заведите счёт в разделе «Счета»."; return null; }
        // Only a non-archived top-level group named exactly «Деньги» counts as the root. Without
        // one, the account is created at the top: level 0 with an empty path.
        var корень = база.Счета.AsNoTracking().FirstOrDefault(с =>
            с.ЭтоГруппа && !с.Архивный && с.РодительИд == null && с.Название == "Деньги");
        var итог = new СлужбаСчетов(база).Создать(название, осн.Ид,
            ВидСчёта.Деньги, корень?.Ид, 0, null, null, false, null);
        if (!итог.Удалось) { беда = string.Join(" ", итог.Возражения.Select(в => в.Текст)); return null; }
        // A unit with an empty symbol shows its code instead.
        var знак = осн.Символ.Length > 0 ? осн.Символ : осн.Код;
        // A new account has a zero balance, so that zero is shown in the unit's decimals followed
        // by the sign.
        return new ПунктСчёта(итог.Запись!.Value, название, корень?.Название ?? string.Empty, null,
            корень is null ? 0 : 1, false, осн.Ид, знак, осн.ЗнаковПослеЗапятой,
            Деньги.Показать(0, осн.ЗнаковПослеЗапятой) + (знак.Length > 0 ? " " + знак : ""), 0);
    }

    /// <summary>Поставить выбор на только что записанный счёт — после создания в окне счетов
    /// (пикер набран именем до окна и не помнит нового счёта сам).</summary>
    public void ВстатьНаЗаписанный(Guid ид) => ВстатьНаЗаписанное(ид, Дочитать);

    /// <summary>Пункт по ид из базы — с теми же чертами, что при сборке; архивный помечается
    /// «в архиве».</summary>
    private ПунктСчёта? Дочитать(Guid ид)
    {
        var с = _база.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == ид);
        if (с is null) return null;
        var ед = _база.Единицы.AsNoTracking().FirstOrDefault(е => е.Ид == с.ЕдиницаИд);
        var знак = ед?.Символ is { Length: > 0 } з ? з : ед?.Код ?? string.Empty;
        // A missing unit gives an empty sign and two decimals here instead of failing.
        var знаков = ед?.ЗнаковПослеЗапятой ?? 2;
        // Остаток — одним счётом, с тем же СкрытиеИтогов, что и сборка дерева: по счёту
        // всё дерево не пересобираешь.
        var остаток = new СлужбаОстатков(_база).НаДату(ид, DateOnly.FromDateTime(DateTime.Today));
        var остаточно = СкрытиеИтогов.Включено(_база)
            ? string.Empty
            : Деньги.Показать(остаток, знаков) + (знак.Length > 0 ? " " + знак : "");
        // When totals are hidden, the archive mark stands alone rather than prefixing an empty
        // balance.
        if (с.Архивный) остаточно = остаточно.Length > 0 ? "в архиве · " + остаточно : "в архиве";
        var путь = new System.Collections.Generic.List<string>();
        Guid? р = с.РодительИд;
        // This walks up one parent per query until a parent is missing. Inserting at the front
        // keeps the root first, e.g. «Деньги · Кошельки».
        while (р is Guid родитель
            && _база.Счета.AsNoTracking().Where(г => г.Ид == родитель)
                .Select(г => new { г.Название, г.РодительИд }).FirstOrDefault() is { } узел)
        {
            путь.Insert(0, узел.Название);
            р = узел.РодительИд;
        }
        // The item always gets level 0: it is not placed in the tree and shows its path as text.
        return new ПунктСчёта(с.Ид, с.Название, string.Join(" · ", путь),
            Значки.Найти(Значки.ВсеДляСчёта, с.Значок), 0, с.ЭтоГруппа, с.ЕдиницаИд, знак, знаков,
            остаточно, остаток);
    }

    /// <summary>Перечитать из базы (после завода счёта в окне) и снова показать выбранное.</summary>
    public void Перечитать(КонтекстБазы база)
    {
        // The id is taken before refilling, because Наполнить replaces the items and the selection
        // with them.
        var ид = Счёт?.Ид;
        // No ready balances are passed here, so balances are recomputed for today.
        Наполнить(Собрать(база, _толькоДеньги, _сДолгами));
        ВосстановитьСвёртку();
        if (ид is Guid к) ВстатьНа(к, false);
    }

    /// <summary>Сколько настоящих счетов (не веток) в списке.</summary>
    public int СчетовДляВыбора => Всё.Count(п => !п.Ветка);
    /// <summary>Своя надпись в пустом поле — когда окну нужна иная, чем по умолчанию.</summary>
    public string? СвоёПриглашение { get; init; }

    /// <inheritdoc cref="СвоёПриглашение"/>
    public override string Приглашение => СвоёПриглашение
        ?? "Начните вводить или выберите счёт";
    public ПунктСчёта? Счёт => Выбранная as ПунктСчёта;

    /// <summary>Поставить пикер на <b>второй</b> выбираемый счёт; на <see langword="null"/>,
    /// когда второго нет.</summary>
    public void ВстатьНаВторой()
        => ВстатьНа(Всё.Where(п => !п.Ветка).Skip(1).FirstOrDefault());

    /// <summary>Встать на счёт, отличный от <paramref name="кромеИд"/>, — первый такой в списке,
    /// когда выбран как раз <paramref name="кромеИд"/>.</summary>
    public void ВстатьНаДругой(Guid кромеИд)
    {
        // The picker moves only when it currently stands on the excluded account.
        if (Счёт?.Ид != кромеИд) return; // уже на другом
        ВстатьНа(Всё.Where(п => !п.Ветка).FirstOrDefault(п => п.Ид != кромеИд));
    }

    private static List<IПунктДерева> Собрать(КонтекстБазы база, bool толькоДеньги, bool сДолгами,
        System.Collections.Generic.IReadOnlyDictionary<Guid, long>? готовыеОстатки = null)
    {
        var счета = база.Счета.AsNoTracking().Where(с => !с.Архивный).ToList();
        var список = new List<IПунктДерева>();
        var единицы = база.Единицы.AsNoTracking().ToDictionary(е => е.Ид);
        // Остатки — одним проходом на всё дерево, а не по счёту.
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var остатки = готовыеОстатки ?? база.Движения.AsNoTracking()
            .Where(д => д.Операция!.Подтверждена && д.Операция.Дата <= сегодня)
            .GroupBy(д => д.СчётИд).Select(г => new { г.Key, Сумма = г.Sum(д => д.Сумма) })
            .ToDictionary(г => г.Key, г => г.Сумма);
        var безОстатков = СкрытиеИтогов.Включено(база);
        // With толькоДеньги, only Деньги and Вложение (savings) pass, plus Долг when
        // сДолгами is set.
        bool годен(Счёт с) => !толькоДеньги
            || с.Вид is ВидСчёта.Деньги or ВидСчёта.Вложение
            || сДолгами && с.Вид == ВидСчёта.Долг;

        // Ветка полезна, только когда в ней хоть что-нибудь выбираемое — пустых папок нет.
        bool годнаВетка(Счёт узел) => счета.Any(с => с.РодительИд == узел.Ид
            && (!с.ЭтоГруппа ? годен(с) : годнаВетка(с)));

        void Обойти(Guid? родитель, int уровень, string путь)
        {
            // The walk is depth-first with siblings in Порядок order, so each branch comes
            // directly before its own children.
            foreach (var с in счета.Where(с => с.РодительИд == родитель).OrderBy(с => с.Порядок))
            {
                if (с.ЭтоГруппа)
                {
                    // A branch with nothing selectable anywhere below it is skipped together with
                    // its whole subtree.
                    if (!годнаВетка(с)) continue;
                    // Ветка — тоже пункт списка, с пометкой ветки.
                    список.Add(новый(с, путь, уровень, true));
                    Обойти(с.Ид, уровень + 1, путь.Length == 0 ? с.Название : путь + " · " + с.Название);
                    continue;
                }
                if (!годен(с)) continue;
                список.Add(новый(с, путь, уровень, false));
            }
        }

        ПунктСчёта новый(Счёт с, string путь, int уровень, bool ветка)
        {
            if (с.ЭтоГруппа)
                return new ПунктСчёта(с.Ид, с.Название, путь, Значки.Найти(Значки.Папки, с.Значок),
                    уровень, ветка, с.ЕдиницаИд, "", 0, "");
            // The indexer throws if the account's unit is not among the loaded units.
            var ед = единицы[с.ЕдиницаИд];
            var знак = ед.Символ.Length > 0 ? ед.Символ : ед.Код;
            var остаток = остатки.TryGetValue(с.Ид, out var о) ? о : 0;
            var остаточно = Деньги.Показать(остаток, ед.ЗнаковПослеЗапятой)
                + (знак.Length > 0 ? " " + знак : "");
            return new ПунктСчёта(с.Ид, с.Название, путь, Значки.Найти(Значки.ВсеДляСчёта, с.Значок),
                уровень, ветка, с.ЕдиницаИд, знак, ед.ЗнаковПослеЗапятой,
                безОстатков ? "" : остаточно, остаток);
        }

        // The walk starts at accounts with no parent, at level 0 with an empty path.
        Обойти(null, 0, string.Empty);
        return список;
    }
}
