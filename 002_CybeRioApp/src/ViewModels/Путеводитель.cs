using System.Collections.Generic;
using System.Linq;

namespace CybeRio.App.ViewModels;

/// Путеводитель: разовые толковые ответы на вопросы «а как сделать…?».
public static partial class Путеводитель
{
    /// <summary>
    /// One card per section; a section missing here makes Для return null. ВсеВопросы reads cards
    /// in this dictionary's enumeration order, which Dictionary does not guarantee. readonly fixes
    /// only the reference, not the entries.
    /// </summary>
    private static readonly Dictionary<Раздел, КартаРаздела> Карты;

    /// Карта раздела, либо <c>null</c>.
    public static КартаРаздела? Для(Раздел раздел) => Карты.TryGetValue(раздел, out var к) ? к : null;

    /// Подпись темы для фильтра вопросов.
    public static string Название(ТемаВопроса тема) => тема switch
    {
        ТемаВопроса.Записи => "Записи: ввод и правка",
        ТемаВопроса.Загрузка => "Выписки и чеки",
        ТемаВопроса.Счета => "Счета и остатки",
        ТемаВопроса.Справочники => "Статьи, проекты, справочники",
        ТемаВопроса.Планы => "Бюджет, планы, календарь",
        ТемаВопроса.Отчёты => "Отчёты и цифры",
        ТемаВопроса.Дело => "Своё дело",
        ТемаВопроса.База => "База, копии, телефон",
        _ => тема.ToString(),
    };

    /// <summary>Все вопросы путеводителя (раздел, вопрос, ответ, тема, процедура) — для поиска.</summary>
    public static IEnumerable<(Раздел Раздел, string Вопрос, string Ответ, ТемаВопроса Тема, string Процедура)> ВсеВопросы()
        => Карты.SelectMany(к => к.Value.Вопросы.Select(в => (к.Key, в.Вопрос, в.Ответ, в.Тема, в.Якорь)));
}
