using System.Collections.Generic;
using System.Linq;

namespace CybeRio.App.ViewModels;

/// <summary>Карта раздела: эталонная форма для будущих страниц.</summary>
/// <remarks>
/// Раздел объявляется этой картой: название, зачем он нужен, краткое
/// пояснение, что делать, с чего начать, ключевые слова и вопросы для
/// исследования, а также то, чего в разделе нет.
/// </remarks>
public sealed record КартаРаздела(
    string Название,
    string Зачем,
    string Просто,
    string[] ЧтоДелать,
    string СЧегоНачать,
    (string Слово, string Значение)[] Слова,
    (string Вопрос, string Ответ, ТемаВопроса Тема, string Якорь)[] Вопросы,
    string НеЗдесь)
{
    /// <summary>
    /// Computed on every read, so each access builds a new list; a null Слова throws from Select.
    /// </summary>
    public IReadOnlyList<ПараСлов> СловаСписок =>
        Слова.Select(с => new ПараСлов(с.Слово, с.Значение)).ToList();

    /// <summary>
    /// Only the question and its answer go into the pair; Тема and Якорь are left out.
    /// </summary>
    public IReadOnlyList<ПараСлов> ВопросыСписок =>
        Вопросы.Select(в => new ПараСлов(в.Вопрос, в.Ответ)).ToList();
}

/// <summary>Пара «что встречается в карте + подпись».</summary>
public sealed record ПараСлов(string Первое, string Второе);
