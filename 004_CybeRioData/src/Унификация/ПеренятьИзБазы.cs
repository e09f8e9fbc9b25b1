/*
 * Compares two databases and copies into the first (своя) what the second (чужая) has and the
 * first lacks. Сверить only reads both sides and builds an ИтогСверки of missing records, styling
 * differences, unmatched own records and a count of differing settings. Применить runs Сверить
 * after its optional currency step and then works through the chosen parts. Accounts, articles and
 * projects are created parent-first, matched by the lowercased path keys from Дерево. After that
 * come reference records, view settings, properties of the new accounts and meanings, and every
 * refusal is collected as text in the report. Карта and the two Match helpers turn matching paths
 * or names into a map from foreign Ид to own Ид, which later steps use to translate foreign
 * references.
 */
namespace CybeRio.Data.Унификация;

using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

/// <summary>Перенос из чужой базы недостающих записей, оформления и настроек вида.</summary>
public static class ПеренятьИзБазы
{
    /// <summary>Что есть в чужой базе, а своей недостаёт, без изменения обеих.</summary>
    public static ИтогСверки Сверить(КонтекстБазы своя, КонтекстБазы чужая)
    {
        // Every query in Сверить uses AsNoTracking and nothing is saved, so calling it has no
        // effect on either context's change tracker.
        var итог = new ИтогСверки();

        // Own codes leave out archived currencies, so a foreign code held only by an archived own
        // currency is still reported as missing here.
        var своиКоды = своя.Единицы.AsNoTracking()
            .Where(е => !е.Архивная).Select(е => е.Код)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var чужиеВалюты = чужая.Единицы.AsNoTracking().ToList();
        var недостающиеВалюты = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Missing currencies are listed in code order and also kept in a set, so the account check
        // below can treat their codes as ones that will exist.
        foreach (var е in чужиеВалюты.Where(е => !е.Архивная && !своиКоды.Contains(е.Код))
                                     .OrderBy(е => е.Код))
        {
            итог.НедостающиеВалюты.Add($"{е.Код} — {е.Название}");
            недостающиеВалюты.Add(е.Код);
        }

        // Maps every foreign currency, archived ones included, from its Ид to its code, so each
        // foreign account's ЕдиницаИд can be turned into a code.
        var чужиеКоды = чужиеВалюты.ToDictionary(е => е.Ид, е => е.Код);

        // Both trees are keyed by the lowercased path from the root, so two accounts pair up only
        // when every name along their chain matches case-insensitively.
        var своиСчета = Дерево(своя.Счета.AsNoTracking().ToList(),
            с => с.Ид, с => с.РодительИд, с => с.Название);

        var чужиеСчета = Дерево(чужая.Счета.AsNoTracking().ToList(),
            с => с.Ид, с => с.РодительИд, с => с.Название);

        foreach (var пара in чужиеСчета)
        {
            var (путь, место) = пара;
            // Archived foreign accounts are neither reported missing nor used as a styling source.
            if (место.Узел.Архивный) continue;

            // A foreign account that has an own pair is only checked for styling to take and is
            // never listed as missing.
            if (своиСчета.TryGetValue(путь, out var своё))
            {
                if (ЕстьЧтоВзять(своё.Узел.Значок, своё.Узел.Цвет,
                        место.Узел.Значок, место.Узел.Цвет))
                {
                    итог.ОформлениеСчетов.Add(new Оформление(
                        своё.Узел.Ид, своё.Путь, место.Узел.Значок, место.Узел.Цвет));
                }

                continue;
            }

            // Счёт без своей и без переносимой валюты перенести нельзя
            var код = чужиеКоды.GetValueOrDefault(место.Узел.ЕдиницаИд) ?? string.Empty;

            // The account counts as transferable when its currency code is an active own one or
            // one that the currency step could add; otherwise the reason goes to НеПеренести.
            if (своиКоды.Contains(код) || недостающиеВалюты.Contains(код))
            {
                итог.НедостающиеСчета.Add(место.Путь);
            }
            else
            {
                итог.НеПеренести.Add($"счёт «{место.Путь}»: нет валюты {код}");
            }
        }

        // This reverse pass reports active own accounts whose key has no foreign counterpart,
        // labelled by their display path.
        foreach (var пара in своиСчета)
        {
            if (!пара.Value.Узел.Архивный && !чужиеСчета.ContainsKey(пара.Key))
            {
                итог.БезПары.Add($"счёт «{пара.Value.Путь}»");
            }
        }

        // Articles pass their Тип as the branch, so articles of different types with the same name
        // get different keys and never pair.
        var своиСтатьи = Дерево(своя.Статьи.AsNoTracking().ToList(),
            с => с.Ид, с => с.РодительИд, с => с.Название, с => с.Тип.ToString());

        var чужиеСтатьи = Дерево(чужая.Статьи.AsNoTracking().ToList(),
            с => с.Ид, с => с.РодительИд, с => с.Название, с => с.Тип.ToString());

        foreach (var пара in чужиеСтатьи)
        {
            var (путь, место) = пара;
            if (место.Узел.Архивная) continue;

            // Unlike accounts, a missing article needs no currency check and is listed straight
            // away.
            if (своиСтатьи.TryGetValue(путь, out var своя_))
            {
                if (ЕстьЧтоВзять(своя_.Узел.Значок, своя_.Узел.Цвет,
                        место.Узел.Значок, место.Узел.Цвет))
                {
                    итог.ОформлениеСтатей.Add(new Оформление(
                        своя_.Узел.Ид, своя_.Путь, место.Узел.Значок, место.Узел.Цвет));
                }
            }
            else
            {
                итог.НедостающиеСтатьи.Add(место.Путь);
            }
        }

        // Own articles are checked the same way as own accounts; projects and flat references get
        // no such reverse pass.
        foreach (var пара in своиСтатьи)
        {
            if (!пара.Value.Узел.Архивная && !чужиеСтатьи.ContainsKey(пара.Key))
            {
                итог.БезПары.Add($"статья «{пара.Value.Путь}»");
            }
        }

        var свои = своя.Проекты.AsNoTracking().ToList();

        var своиПроекты = Дерево(свои, п => п.Ид, п => п.РодительИд, п => п.Название);

        var чужиеПроекты = Дерево(чужая.Проекты.AsNoTracking().ToList(),
            п => п.Ид, п => п.РодительИд, п => п.Название);

        foreach (var пара in чужиеПроекты)
        {
            var (путь, место) = пара;
            // Only open foreign projects are compared; a closed one is neither missing nor a
            // styling source.
            if (!место.Узел.Открыт) continue;

            if (своиПроекты.TryGetValue(путь, out var своё))
            {
                if (ЕстьЧтоВзять(своё.Узел.Значок, своё.Узел.Цвет,
                        место.Узел.Значок, место.Узел.Цвет))
                {
                    итог.ЦветаПроектов.Add(new Оформление(
                        своё.Узел.Ид, своё.Путь, место.Узел.Значок, место.Узел.Цвет));
                }
            }
            else
            {
                итог.НедостающиеПроекты.Add(место.Путь);
            }
        }

        // Flat references have no hierarchy and are matched by trimmed name, case-insensitively,
        // through Плоско.
        Плоско(
            свои: своя.Участники.AsNoTracking().ToList(),
            чужие: чужая.Участники.AsNoTracking().ToList(),
            имя: у => у.Название, архив: у => у.Архивный,
            значок: у => у.Значок, цвет: у => у.Цвет, ид: у => у.Ид,
            итог.ОформлениеУчастников, итог.НедостающиеУчастники, "участник");

        // Shops and contacts pass a null colour on both sides, so only a differing foreign icon
        // can yield a styling record for them.
        Плоско(
            своя.Магазины.AsNoTracking().ToList(), чужая.Магазины.AsNoTracking().ToList(),
            м => м.Название, м => м.Архивный, м => м.Значок, _ => null, м => м.Ид,
            итог.ОформлениеМагазинов, итог.НедостающиеМагазины, "магазин");

        Плоско(
            своя.Контакты.AsNoTracking().ToList(), чужая.Контакты.AsNoTracking().ToList(),
            к => к.Название, к => к.Архивный, к => к.Значок, _ => null, к => к.Ид,
            итог.ОформлениеКонтактов, итог.НедостающиеКонтакты, "контакт");

        // Measures have neither icon nor colour, so ЕстьЧтоВзять is always false for them and the
        // empty list [] receives nothing; only missing names are collected.
        Плоско(
            своя.ЕдиницыИзмерения.AsNoTracking().ToList(), чужая.ЕдиницыИзмерения.AsNoTracking().ToList(),
            м => м.Название, м => м.Архивная, _ => null, _ => null, м => м.Ид,
            [], итог.НедостающиеМеры, "мера");

        // Own settings as key to value, with a null value read as an empty string.
        var свои_ = своя.Настройки.AsNoTracking().AsEnumerable()
            .ToDictionary(н => н.Ключ, н => н.Значение ?? string.Empty);

        // Counts foreign settings whose key ПереносНастроек.Переносится accepts and whose value
        // differs from the own one. A key the own side lacks compares as if its value were empty.
        итог.НастроекВида = чужая.Настройки.AsNoTracking().AsEnumerable()
            .Count(н => CybeRio.Data.Настройки.ПереносНастроек.Переносится(н.Ключ)
                    && свои_.GetValueOrDefault(н.Ключ, string.Empty) != (н.Значение ?? string.Empty));

        // Only these four lists are re-sorted by display text; currencies are already in code
        // order, and НеПеренести and the styling lists stay in traversal order.
        итог.НедостающиеСчета.Sort(StringComparer.CurrentCultureIgnoreCase);
        итог.НедостающиеСтатьи.Sort(StringComparer.CurrentCultureIgnoreCase);
        итог.НедостающиеПроекты.Sort(StringComparer.CurrentCultureIgnoreCase);
        итог.БезПары.Sort(StringComparer.CurrentCultureIgnoreCase);
        return итог;
    }

    /// <summary>Переносит выбранное из чужой базы в эту.</summary>
    public static ОтчётПереноса Применить(
        КонтекстБазы своя, КонтекстБазы чужая, ВыборПереноса выбор)
    {
        // Steps run in a fixed order: currencies, check, styling, accounts, articles, projects,
        // references, settings, account properties, meanings. созданы gathers the Ид of accounts
        // created in this call.
        var пропущено = new List<string>();
        int валют = 0, счетов = 0, статей = 0, проектов = 0, справочников = 0;
        int оформлено = 0, видов = 0;
        var созданы = new HashSet<Guid>();

        // валюта первой, на неё ссылаются счета
        if (выбор.Валюты)
        {
            // Here own codes include archived currencies, so a code held by an archived own
            // currency is not created again, even though Сверить lists it as missing.
            var своиКоды = своя.Единицы.AsNoTracking()
                .Select(е => е.Код)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var службаЕдиниц = new СлужбаЕдиниц(своя);

            foreach (var чужая_ in чужая.Единицы.AsNoTracking()
                         .Where(е => !е.Архивная).OrderBy(е => е.Код).ToList())
            {
                if (своиКоды.Contains(чужая_.Код)) continue;

                var итог = службаЕдиниц.Создать(
                    чужая_.Код, чужая_.Название, чужая_.Символ,
                    чужая_.ЗнаковПослеЗапятой, чужая_.Вид);

                // A refusal is recorded with the service's objection texts joined by "; ", and the
                // loop goes on with the next currency.
                if (итог.Удалось) валют++;
                else пропущено.Add(
                    $"валюта {чужая_.Код}: " + string.Join("; ", итог.Возражения.Select(в => в.Текст)));
            }
        }

        // Сверить runs after the currency step and supplies the lists that the styling, accounts
        // and references steps use; all of its НеПеренести entries end up in пропущено below.
        var свод = Сверить(своя, чужая);

        // недостающие счета без своей валюты переносить нельзя
        if (!выбор.Валюты)
        {
            var своиКоды = своя.Единицы.AsNoTracking()
                .Where(е => !е.Архивная).Select(е => е.Код)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var чужиеВалюты = чужая.Единицы.AsNoTracking()
                .ToDictionary(е => е.Ид, е => е.Код);

            // Display path of each foreign account to its currency code, looked up by the display
            // paths that НедостающиеСчета holds.
            var свода = Дерево(чужая.Счета.AsNoTracking().ToList(),
                    с => с.Ид, с => с.РодительИд, с => с.Название)
                .Values.ToDictionary(м => м.Путь, м => чужиеВалюты.GetValueOrDefault(м.Узел.ЕдиницаИд) ?? string.Empty);

            // Iterates over a copy because entries are removed from НедостающиеСчета inside the
            // loop.
            foreach (var путь in свод.НедостающиеСчета.ToList())
            {
                var код = свода.GetValueOrDefault(путь) ?? string.Empty;

                if (!своиКоды.Contains(код))
                {
                    свод.НедостающиеСчета.Remove(путь);
                    свод.НеПеренести.Add($"счёт «{путь}»: нет валюты {код}");
                }
            }
        }

        пропущено.AddRange(свод.НеПеренести);

        if (выбор.Оформление)
        {
            // Styling queries are tracked, so the assignments are written by the SaveChanges
            // below. Blank foreign fields leave the own value in place, and each record counts
            // once even if only one field changes.
            foreach (var о in свод.ОформлениеСчетов)
            {
                var свой = своя.Счета.First(с => с.Ид == о.СвойИд);
                if (!string.IsNullOrWhiteSpace(о.Значок)) свой.Значок = о.Значок;
                if (!string.IsNullOrWhiteSpace(о.Цвет)) свой.Цвет = о.Цвет;
                оформлено++;
            }

            foreach (var о in свод.ОформлениеСтатей)
            {
                var свой = своя.Статьи.First(с => с.Ид == о.СвойИд);
                if (!string.IsNullOrWhiteSpace(о.Значок)) свой.Значок = о.Значок;
                if (!string.IsNullOrWhiteSpace(о.Цвет)) свой.Цвет = о.Цвет;
                оформлено++;
            }

            foreach (var о in свод.ЦветаПроектов)
            {
                var свой = своя.Проекты.First(п => п.Ид == о.СвойИд);
                if (!string.IsNullOrWhiteSpace(о.Значок)) свой.Значок = о.Значок;
                if (!string.IsNullOrWhiteSpace(о.Цвет)) свой.Цвет = о.Цвет;
                оформлено++;
            }

            foreach (var о in свод.ОформлениеУчастников)
            {
                var свой = своя.Участники.First(х => х.Ид == о.СвойИд);
                if (!string.IsNullOrWhiteSpace(о.Значок)) свой.Значок = о.Значок;
                if (!string.IsNullOrWhiteSpace(о.Цвет)) свой.Цвет = о.Цвет;
                оформлено++;
            }

            foreach (var о in свод.ОформлениеМагазинов)
            {
                // A shop or contact styling record only exists when the foreign icon is non-blank,
                // since Плоско gave them no colour, so the icon is assigned without a check.
                своя.Магазины.First(х => х.Ид == о.СвойИд).Значок = о.Значок;
                оформлено++;
            }

            foreach (var о in свод.ОформлениеКонтактов)
            {
                своя.Контакты.First(х => х.Ид == о.СвойИд).Значок = о.Значок;
                оформлено++;
            }

            // A single SaveChanges covers every styling change; it is only reached when styling
            // was chosen.
            своя.SaveChanges();
        }

        if (выбор.Счета)
        {
            // Maps own account keys to own Ид. It also gains every account created below, so a
            // child created later finds a parent created earlier in this same loop.
            var по_чужому = Дерево(своя.Счета.AsNoTracking().ToList(),
                    с => с.Ид, с => с.РодительИд, с => с.Название)
                .ToDictionary(п => п.Key, п => п.Value.Узел.Ид);

            var чужойСчёт = Дерево(чужая.Счета.AsNoTracking().ToList(),
                    с => с.Ид, с => с.РодительИд, с => с.Название)
                .ToDictionary(п => п.Key, п => п.Value);

            var своиВалюты = своя.Единицы.AsNoTracking()
                .Where(е => !е.Архивная)
                .ToDictionary(е => е.Код, е => е.Ид, StringComparer.OrdinalIgnoreCase);

            var чужиеКоды = чужая.Единицы.AsNoTracking()
                .ToDictionary(е => е.Ид, е => е.Код);

            var есть = свод.НедостающиеСчета.ToHashSet();

            var службаСчетов = new СлужбаСчетов(своя);

            // Ordering by depth puts parents before their children, which the parent lookup below
            // depends on.
            foreach (var по in чужойСчёт.OrderBy(п => п.Value.Глубина))
            {
                var (путь, место) = по;
                // Only accounts that Сверить listed as missing are created, and any whose key is
                // already in по_чужому is skipped.
                if (!есть.Contains(место.Путь) || по_чужому.ContainsKey(путь))
                    continue;

                // A foreign account without an active own currency of the same code is skipped
                // quietly; no entry is added to пропущено here.
                if (!своиВалюты.TryGetValue(
                        чужиеКоды.GetValueOrDefault(место.Узел.ЕдиницаИд) ?? string.Empty,
                        out var своя_))
                {
                    continue;
                }

                Guid? родитель = null;
                // A nested account needs its parent's key in по_чужому. For example, for «Банк ·
                // Карта», if «Банк» was neither present nor created, «Карта» is reported and
                // skipped.
                if (место.КлючРодителя is not null)
                {
                    if (!по_чужому.TryGetValue(место.КлючРодителя, out var ид))
                    {
                        пропущено.Add($"счёт «{место.Путь}»: не перенесён его родитель");
                        continue;
                    }

                    родитель = ид;
                }

                var итог = службаСчетов.Создать(
                    место.Узел.Название, своя_, место.Узел.Вид, родитель,
                    цвет: место.Узел.Цвет, этоГруппа: место.Узел.ЭтоГруппа,
                    значок: место.Узел.Значок);

                // Success needs both Удалось and a returned Ид; the Ид is stored as a possible
                // parent and remembered in созданы for СвойстваНовыхСчетов.
                if (итог.Удалось && итог.Запись is { } новый)
                {
                    по_чужому[путь] = новый;
                    созданы.Add(новый);
                    счетов++;
                }
                else
                {
                    пропущено.Add($"счёт «{место.Путь}»: " +
                        string.Join("; ", итог.Возражения.Select(в => в.Текст)));
                }
            }
        }

        // Articles are not driven by Сверить's list: every non-archived foreign article whose key
        // the own tree lacks is a candidate, with the same parent-first ordering and lookup as
        // accounts.
        if (выбор.Статьи)
        {
            var сСтатьи = Дерево(своя.Статьи.AsNoTracking().ToList(),
                    с => с.Ид, с => с.РодительИд, с => с.Название, с => с.Тип.ToString())
                .ToDictionary(п => п.Key, п => п.Value.Узел.Ид);

            var чПутями = Дерево(чужая.Статьи.AsNoTracking().ToList(),
                    с => с.Ид, с => с.РодительИд, с => с.Название, с => с.Тип.ToString())
                .ToDictionary(п => п.Key, п => п.Value);

            var службаСтатей = new СлужбаСтатей(своя);

            foreach (var по in чПутями.OrderBy(п => п.Value.Глубина))
            {
                var (путь, место) = по;
                if (место.Узел.Архивная || сСтатьи.ContainsKey(путь)) continue;

                Guid? родитель = null;
                if (место.КлючРодителя is not null)
                {
                    if (!сСтатьи.TryGetValue(место.КлючРодителя, out var ид))
                    {
                        пропущено.Add($"статья «{место.Путь}»: не перенесён её родитель");
                        continue;
                    }

                    родитель = ид;
                }

                var итог = службаСтатей.Создать(
                    место.Узел.Название, место.Узел.Тип, родитель,
                    место.Узел.Цвет, место.Узел.Значок, место.Узел.СуммаПоУмолчанию);

                if (итог.Удалось && итог.Запись is { } новый)
                {
                    сСтатьи[путь] = новый;
                    статей++;
                }
                else
                {
                    пропущено.Add($"статья «{место.Путь}»: " +
                        string.Join("; ", итог.Возражения.Select(в => в.Текст)));
                }
            }
        }

        // Projects follow the article pattern, with closed foreign projects skipped in place of
        // archived ones.
        if (выбор.Проекты)
        {
            var свои = своя.Проекты.AsNoTracking().ToList();

            var сПроекты = Дерево(свои, п => п.Ид, п => п.РодительИд, п => п.Название)
                .ToDictionary(п => п.Key, п => п.Value.Узел.Ид);

            var чПутями = Дерево(чужая.Проекты.AsNoTracking().ToList(),
                    п => п.Ид, п => п.РодительИд, п => п.Название)
                .ToDictionary(п => п.Key, п => п.Value);

            var службаПроектов = new СлужбаПроектов(своя);

            foreach (var по in чПутями.OrderBy(п => п.Value.Глубина))
            {
                var (путь, место) = по;
                if (!место.Узел.Открыт || сПроекты.ContainsKey(путь)) continue;

                Guid? родитель = null;
                if (место.КлючРодителя is not null)
                {
                    if (!сПроекты.TryGetValue(место.КлючРодителя, out var ид))
                    {
                        пропущено.Add($"проект «{место.Путь}»: не перенесён его родитель");
                        continue;
                    }

                    родитель = ид;
                }

                var итог = службаПроектов.Создать(
                    место.Узел.Название, родитель, место.Узел.Цвет,
                    место.Узел.Примечание, место.Узел.Значок);

                if (итог.Удалось && итог.Запись is { } новый)
                {
                    сПроекты[путь] = новый;
                    проектов++;
                }
                else
                {
                    пропущено.Add($"проект «{место.Путь}»: " +
                        string.Join("; ", итог.Возражения.Select(в => в.Текст)));
                }
            }
        }

        // Counts a successful reference creation through ref, or records the kind, name and
        // objection texts in пропущено.
        static void Считать(
            ИтогЗаписи итог, string что, string имя, ref int счёт, List<string> пропущено)
        {
            if (итог.Удалось)
            {
                счёт++;
                return;
            }

            пропущено.Add($"{что} «{имя}»: " +
                string.Join("; ", итог.Возражения.Select(в => в.Текст)));
        }

        // меры, магазины, контакты, участники: переносятся недостающие
        if (выбор.Справочники)
        {
            var службаСправочников = new СлужбаСправочников(своя);
            // These sets hold the trimmed names from Плоско, so each foreign record is looked up
            // by its trimmed name, ignoring case.
            var НедостающиеМеры = свод.НедостающиеМеры.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var НедостающиеМагазины = свод.НедостающиеМагазины.ToHashSet(
                StringComparer.OrdinalIgnoreCase);
            var НедостающиеКонтакты = свод.НедостающиеКонтакты.ToHashSet(
                StringComparer.OrdinalIgnoreCase);
            var НедостающиеУчастники = свод.НедостающиеУчастники.ToHashSet(
                StringComparer.OrdinalIgnoreCase);

            // Measures and participants are created in their Порядок order, shops and contacts in
            // name order.
            foreach (var чужая_ in чужая.ЕдиницыИзмерения.AsNoTracking()
                         .Where(м => !м.Архивная).OrderBy(м => м.Порядок).ToList())
            {
                if (НедостающиеМеры.Contains(чужая_.Название.Trim()))
                    Считать(службаСправочников.СоздатьМеру(
                        чужая_.Обозначение, чужая_.Название, чужая_.ЗнаковПослеЗапятой),
                        "мера", чужая_.Название, ref справочников, пропущено);
            }

            foreach (var чужая_ in чужая.Магазины.AsNoTracking()
                         .Where(м => !м.Архивный).OrderBy(м => м.Название).ToList())
            {
                if (НедостающиеМагазины.Contains(чужая_.Название.Trim()))
                    Считать(службаСправочников.СоздатьМагазин(
                        чужая_.Название, чужая_.Примечание, чужая_.Значок),
                        "магазин", чужая_.Название, ref справочников, пропущено);
            }

            foreach (var чужая_ in чужая.Контакты.AsNoTracking()
                         .Where(к => !к.Архивный).OrderBy(к => к.Название).ToList())
            {
                if (НедостающиеКонтакты.Contains(чужая_.Название.Trim()))
                    Считать(службаСправочников.СоздатьКонтакт(
                        чужая_.Название, чужая_.Вид, чужая_.Примечание, чужая_.Значок),
                        "контакт", чужая_.Название, ref справочников, пропущено);
            }

            foreach (var чужая_ in чужая.Участники.AsNoTracking()
                         .Where(у => !у.Архивный).OrderBy(у => у.Порядок).ToList())
            {
                if (НедостающиеУчастники.Contains(чужая_.Название.Trim()))
                    Считать(службаСправочников.СоздатьУчастника(
                        чужая_.Название, чужая_.Цвет, чужая_.Значок),
                        "участник", чужая_.Название, ref справочников, пропущено);
            }
        }

        // The number of settings moved comes from ПереносНастроек.Перенести.
        if (выбор.НастройкиВида)
            видов = CybeRio.Data.Настройки.ПереносНастроек.Перенести(чужая, своя);

        // Account properties are only copied when accounts were chosen, and only to the Ид
        // gathered in созданы.
        int свойств = 0;
        if (выбор.Счета)
            свойств = СвойстваНовыхСчетов(своя, чужая, созданы, пропущено);

        // Meanings are only transferred together with the reference records.
        var (смыслов, назначено) = выбор.Справочники
            ? ПеренятьСмыслы(своя, чужая, пропущено) : (0, 0);

        return new ОтчётПереноса(оформлено, счетов, статей, проектов, справочников,
            валют, видов, пропущено) { СвойствСчетов = свойств,
            СмысловДобавлено = смыслов, СмысловНазначено = назначено };
    }

    /// <summary>Смыслы из чужой базы: новые дописываются, а своим статьям и счетам
    /// без смысла он подставляется от совпавших чужих.</summary>
    private static (int Смыслов, int Назначено) ПеренятьСмыслы(
        КонтекстБазы своя, КонтекстБазы чужая, List<string> пропущено)
    {
        // With no foreign meanings nothing is read from the own side and nothing is saved.
        var чужие = чужая.Смыслы.AsNoTracking().OrderBy(с => с.Порядок).ToList();
        if (чужие.Count == 0) return (0, 0);

        var службаСмыслов = new СлужбаСмыслов(своя);
        var свои = службаСмыслов.Список();
        var по_чужому = new Dictionary<Guid, Guid>();
        int добавлен = 0;

        foreach (var чужой in чужие)
        {
            // A foreign meaning pairs with the first own meaning of the same name under
            // current-culture, case-insensitive comparison.
            var свой = свои.FirstOrDefault(с =>
                string.Equals(с.Название, чужой.Название, StringComparison.CurrentCultureIgnoreCase));

            if (свой is not null)
                по_чужому[чужой.Ид] = свой.Ид;
            else
            {
                // A new meaning is mapped and counted whenever the service returns a record. It is
                // not added to свои, so a later foreign meaning of the same name will not match
                // it.
                var итог = службаСмыслов.Создать(чужой.Название, чужой.Цвет, чужой.Значок);
                if (итог.Запись is { } новый)
                {
                    по_чужому[чужой.Ид] = новый;
                    добавлен++;
                }
                else
                    пропущено.Add($"смысл «{чужой.Название}»: " +
                        string.Join("; ", итог.Возражения.Select(в => в.Текст)));
            }
        }

        // Карта reads both databases at this point, so it reflects whatever the earlier steps have
        // already stored.
        var чужойКарта = Карта(своя, чужая);
        int назначено = 0;

        // статьям, совпавшим с чужими по пути
        foreach (var статья in чужая.Статьи.AsNoTracking().Where(с => с.СмыслИд != null).ToList())
        {
            // The foreign article's meaning is carried over only when the article pairs by path
            // with an own one and its meaning was mapped above.
            if (!чужойКарта.Статьи.TryGetValue(статья.Ид, out var своя_)) continue;
            if (!по_чужому.TryGetValue(статья.СмыслИд!.Value, out var свой)) continue;

            // This query is tracked so the assignment is written by the SaveChanges below; an own
            // article that already has a meaning keeps it.
            var место = своя.Статьи.FirstOrDefault(с => с.Ид == своя_);
            if (место is not null && место.СмыслИд is null)
            {
                место.СмыслИд = свой;
                назначено++;
            }
        }

        // счетам, которым смысла не назначено, возьмём его у совпавшего чужого счёта
        foreach (var счет in чужая.Счета.AsNoTracking().Where(с => с.СмыслИд != null).ToList())
        {
            // Accounts use the same rule: pair by path, map the meaning, and fill only an empty
            // own СмыслИд.
            if (!чужойКарта.Счета.TryGetValue(счет.Ид, out var свой)) continue;
            if (!по_чужому.TryGetValue(счет.СмыслИд!.Value, out var смысл)) continue;

            var место = своя.Счета.FirstOrDefault(с => с.Ид == свой);
            if (место is not null && место.СмыслИд is null)
            {
                место.СмыслИд = смысл;
                назначено++;
            }
        }

        // One save covers every meaning assignment from both loops.
        своя.SaveChanges();

        return (добавлен, назначено);
    }

    /// <summary>Созданным счетам переносятся свойства их чужой пары:
    /// лимит, банк, примечание, проект, избранное и ставка.</summary>
    private static int СвойстваНовыхСчетов(
        КонтекстБазы своя, КонтекстБазы чужая,
        HashSet<Guid> созданные, List<string> пропущено)
    {
        // Without accounts created in this call there is nothing to change and no query is made.
        if (созданные.Count == 0) return 0;

        var чужойКарта = Карта(своя, чужая);

        var чужиеСчета = чужая.Счета.AsNoTracking().ToList();

        var ставки = new List<(Guid Свой, CybeRio.Core.Сущности.Счёт Чужой)>();
        int окончательно = 0;

        // Group accounts are skipped, and a foreign account only counts if its own pair was
        // created in this call.
        foreach (var чужой in чужиеСчета.Where(ч => !ч.ЭтоГруппа))
        {
            if (!чужойКарта.Счета.TryGetValue(чужой.Ид, out var свойИд)) continue;
            if (!созданные.Contains(свойИд)) continue;

            // First on the tracked set, so the changes are saved below; it throws if no own
            // account has that Ид.
            var свой = своя.Счета.First(х => х.Ид == свойИд);
            bool изменён = false;

            // A credit limit brings the payment day and the bank-balance flag with it, even when
            // those are unset on the foreign side.
            if (чужой.КредитныйЛимит is { } лимит)
            {
                свой.КредитныйЛимит = лимит;
                свой.ДеньПлатежа = чужой.ДеньПлатежа;
                свой.ОстатокКакВБанке = чужой.ОстатокКакВБанке;
                изменён = true;
            }

            if (чужой.Портфель)
            {
                свой.Портфель = true;
                изменён = true;
            }

            // Bank and end date are copied as a pair when either is set, so one of them may end up
            // null on the own account.
            if (чужой.Банк is not null || чужой.ДатаОкончания is not null)
            {
                свой.Банк = чужой.Банк;
                свой.ДатаОкончания = чужой.ДатаОкончания;
                изменён = true;
            }

            if (!string.IsNullOrWhiteSpace(чужой.Примечание))
            {
                свой.Примечание = чужой.Примечание;
                изменён = true;
            }

            // The project is copied only when the foreign project pairs by path with an own one in
            // Карта.
            if (чужой.ПроектИд is { } чужойПроект
                && чужойКарта.Проекты.TryGetValue(чужойПроект, out var свойПроект))
            {
                свой.ПроектИд = свойПроект;
                изменён = true;
            }

            // Favourite status is copied but does not set изменён, so an account changed only by
            // it is not counted.
            if (чужой.Избранное)
            {
                свой.Избранное = true;
                свой.ПорядокИзбранного = чужой.ПорядокИзбранного;
            }

            // Rates are collected and applied after the save, through СлужбаСчетов.ОформитьСтавку,
            // not by direct assignment.
            if (чужой.СтавкаСотых is not null)
            {
                ставки.Add((свойИд, чужой));
                изменён = true;
            }

            if (изменён) окончательно++;
        }

        // Saves the direct property changes before the rate loop calls the service.
        своя.SaveChanges();

        var службаСчетов = new СлужбаСчетов(своя);

        foreach (var (свой, чужой) in ставки)
        {
            // The accrual account and article are translated through Карта; one with no own pair
            // is passed as null.
            var счётНачисления = чужой.СчётНачисленияИд is { } ч
                && чужойКарта.Счета.TryGetValue(ч, out var с) ? с : (Guid?)null;

            var статьяНачисления = чужой.СтатьяНачисленияИд is { } са
                && чужойКарта.Статьи.TryGetValue(са, out var ста) ? ста : (Guid?)null;

            var итог = службаСчетов.ОформитьСтавку(
                свой, чужой.СтавкаСотых, чужой.НачислятьРазВМесяцев, чужой.ДеньНачисления,
                счётНачисления, статьяНачисления);

            // A refused rate is reported under the foreign account's name, but the account still
            // counts in окончательно if it was changed.
            if (!итог.Удалось)
                пропущено.Add($"ставка счёта «{чужой.Название}»: " +
                    string.Join("; ", итог.Возражения.Select(в => в.Текст)));
        }

        // Returns how many new accounts got at least one property from their foreign pair, not
        // counting favourites alone.
        return окончательно;
    }

    /// <summary>Соответствие записей по сведениям своей и чужой базы.</summary>
    public static КартаБаз Карта(КонтекстБазы своя, КонтекстБазы чужая) =>
        new(
            MatchIdsByPath(Дерево(своя.Счета.AsNoTracking().ToList(), с => с.Ид, с => с.РодительИд, с => с.Название),
                Дерево(чужая.Счета.AsNoTracking().ToList(), с => с.Ид, с => с.РодительИд, с => с.Название),
                с => с.Ид),
            MatchIdsByPath(Дерево(своя.Статьи.AsNoTracking().ToList(), с => с.Ид, с => с.РодительИд,
                    с => с.Название, с => с.Тип.ToString()),
                Дерево(чужая.Статьи.AsNoTracking().ToList(), с => с.Ид, с => с.РодительИд,
                    с => с.Название, с => с.Тип.ToString()),
                с => с.Ид),
            MatchIdsByPath(Дерево(своя.Проекты.AsNoTracking().ToList(), п => п.Ид, п => п.РодительИд, п => п.Название),
                Дерево(чужая.Проекты.AsNoTracking().ToList(), п => п.Ид, п => п.РодительИд, п => п.Название),
                п => п.Ид),
            MatchIdsByName(своя.Магазины.AsNoTracking().ToList(),
                чужая.Магазины.AsNoTracking().ToList(),
                м => м.Название, м => м.Ид),
            MatchIdsByName(своя.Контакты.AsNoTracking().ToList(),
                чужая.Контакты.AsNoTracking().ToList(),
                к => к.Название, к => к.Ид),
            MatchIdsByName(своя.Участники.AsNoTracking().ToList(),
                чужая.Участники.AsNoTracking().ToList(),
                у => у.Название, у => у.Ид),
            MatchIdsByName(своя.ЕдиницыИзмерения.AsNoTracking().ToList(),
                чужая.ЕдиницыИзмерения.AsNoTracking().ToList(),
                м => м.Название, м => м.Ид),
            MatchIdsByName(своя.Единицы.AsNoTracking().ToList(),
                чужая.Единицы.AsNoTracking().ToList(),
                е => е.Код, е => е.Ид));

    /// <summary>Соответствие чужих записей своим по одинаковому пути.</summary>
    internal static Dictionary<Guid, Guid> MatchIdsByPath<T>(
        Dictionary<string, Место<T>> свои, Dictionary<string, Место<T>> чужие,
        Func<T, Guid> ид) =>
        чужие.Where(п => свои.ContainsKey(п.Key))
            .ToDictionary(п => ид(п.Value.Узел), п => ид(свои[п.Key].Узел));

    /// <summary>Соответствие по имени без вложенности.</summary>
    internal static Dictionary<Guid, Guid> MatchIdsByName<T>(
        List<T> свои, List<T> чужие, Func<T, string> имя, Func<T, Guid> ид)
    {
        // The first own record with a given trimmed name wins; later own records with the same
        // name are not matched.
        var поИмени = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        foreach (var с in свои) поИмени.TryAdd(имя(с).Trim(), ид(с));
        // Several foreign records with one name all map to that same own Ид.
        return чужие.Where(ч => поИмени.ContainsKey(имя(ч).Trim()))
            .ToDictionary(ид, ч => поИмени[имя(ч).Trim()]);
    }

    /// <summary>Соответствие идентификаторов чужой базы своим, по видам записей.</summary>
    public sealed record КартаБаз(
        Dictionary<Guid, Guid> Счета, Dictionary<Guid, Guid> Статьи,
        Dictionary<Guid, Guid> Проекты, Dictionary<Guid, Guid> Магазины,
        Dictionary<Guid, Guid> Контакты, Dictionary<Guid, Guid> Участники,
        Dictionary<Guid, Guid> Меры, Dictionary<Guid, Guid> Единицы);

    /// <summary>Узел дерева с путём от корня, ключом родителя и глубиной.</summary>
    public sealed record Место<T>(
        T Узел, string Путь, string? КлючРодителя, int Глубина);

    /// <summary>Дерево с путём от корня к каждому узлу, через « · ».</summary>
    private static Dictionary<string, Место<T>> Дерево<T>(
        List<T> узлы, Func<T, Guid> ид, Func<T, Guid?> родитель,
        Func<T, string> имя, Func<T, string>? ветвь = null)
    {
        // Only the first node for each Ид is kept for parent lookups.
        var поИд = узлы.GroupBy(ид).ToDictionary(г => г.Key, г => г.First());
        // пути caches each node's result so shared ancestors are resolved once. вПути holds the
        // chain currently being resolved.
        var пути = new Dictionary<Guid, (string Путь, string Ключ, int Глубина, string? Ветвь)>();
        var вПути = new HashSet<Guid>();

        (string Путь, string Ключ, int Глубина, string? Ветвь) ПутьУзла(T узел)
        {
            var идУзла = ид(узел);
            if (пути.TryGetValue(идУзла, out var готов)) return готов;

            // The node is marked as on the chain before its parent is resolved, so a loop of
            // parent links ends.
            вПути.Add(идУзла);
            var название = имя(узел).Trim();

            (string, string, int, string?) итог;
            // The parent is followed only if it exists and is not already on the chain. Otherwise
            // the node becomes a root, so in a loop A to B to A, resolving A first turns B into a
            // root.
            if (родитель(узел) is { } идРодителя && !вПути.Contains(идРодителя)
                && поИд.TryGetValue(идРодителя, out var пар))
            {
                var р = ПутьУзла(пар);
                // For example, for articles with branch "t", the root «Еда» has key "t: еда" and
                // the child «Кафе» gets display path "Еда · Кафе", key "t: еда · кафе", depth 1
                // and parent key "t: еда".
                итог = (р.Путь + " · " + название, р.Ключ + " · " + название.ToLowerInvariant(),
                    р.Глубина + 1, р.Ключ);
            }
            else
            {
                // A root gets depth 0, no parent key, and its branch value in lowercase with ": "
                // in front of its name; children inherit that prefix through the parent key.
                итог = (название, (ветвь is null ? string.Empty : ветвь(узел).ToLowerInvariant()
                    + ": ") + название.ToLowerInvariant(), 0, null);
            }

            // The node leaves the chain before its result is cached, so other branches can still
            // use it as a parent.
            вПути.Remove(идУзла);
            return пути[идУзла] = итог;
        }

        // узлы с одинаковым путём отпадают целиком, иначе итог зависел бы от порядка
        var итог_ = new Dictionary<string, Место<T>>();
        // Keys that occur twice are removed entirely, so a duplicated path matches nothing on
        // either side. Their children still keep paths built on that key.
        var двойники = new HashSet<string>();

        foreach (var узел in узлы)
        {
            var (путь, ключ, глубина, ключРодителя) = ПутьУзла(узел);
            if (!итог_.TryAdd(ключ, new Место<T>(узел, путь, ключРодителя, глубина)))
                двойники.Add(ключ);
        }

        foreach (var ключ in двойники)
            итог_.Remove(ключ);

        return итог_;
    }

    /// <summary>
    /// Fills the styling and missing lists for one kind of flat reference by matching trimmed names
    /// against the own records.
    /// </summary>
    private static void Плоско<T>(
        List<T> свои,
        List<T> чужие, Func<T, string> имя, Func<T, bool> архив,
        Func<T, string?> значок, Func<T, string?> цвет, Func<T, Guid> ид,
        List<Оформление> оформление, List<string> недостающие, string что)
    {
        // Own records are indexed by trimmed name, archived ones included, so a foreign record
        // named like an archived own one is never reported missing.
        var поИмени = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        foreach (var с in свои) поИмени.TryAdd(имя(с).Trim(), с);

        foreach (var ч in чужие.Where(ч => !архив(ч)))
        {
            var название = имя(ч).Trim();
            // Foreign records with a blank name are ignored.
            if (название.Length == 0) continue;

            if (поИмени.TryGetValue(название, out var свой))
            {
                // ЕстьЧтоВзять is true when the foreign icon is non-blank and differs exactly, or
                // the foreign colour is non-blank and differs ignoring case. So a colour of "ab"
                // against "AB" alone gives nothing to take.
                if (ЕстьЧтоВзять(значок(свой), цвет(свой), значок(ч), цвет(ч)))
                {
                    оформление.Add(new Оформление(
                        ид(свой), что + " «" + название + "»", значок(ч), цвет(ч)));
                }
            }
            else if (!недостающие.Contains(название, StringComparer.OrdinalIgnoreCase))
            {
                // Each missing name is added once, compared case-insensitively.
                недостающие.Add(название);
            }
        }

        // The list is re-sorted after each call, with current-culture, case-insensitive ordering.
        недостающие.Sort(StringComparer.CurrentCultureIgnoreCase);
    }

    /// <summary>Есть ли у чужой записи оформление, которого нет у своей.</summary>
    private static bool ЕстьЧтоВзять(
        string? своиЗначок, string? своиЦвет, string? чужойЗначок, string? чужойЦвет) =>
        !string.IsNullOrWhiteSpace(чужойЗначок) && !string.Equals(своиЗначок, чужойЗначок, StringComparison.Ordinal)
        || !string.IsNullOrWhiteSpace(чужойЦвет) && !string.Equals(своиЦвет, чужойЦвет, StringComparison.OrdinalIgnoreCase);
}
