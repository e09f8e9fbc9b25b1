using System;
using System.Collections.Generic;

namespace CybeRio.Data
{
    /// <summary>
    /// Одно наблюдение об изменении сбережений — факт, который UI подаёт
    /// сообщением за месяц.
    /// </summary>
    public sealed record Наблюдение(ВидНаблюдения Вид, string Текст, Guid? СтатьяИд, long Вес);

    /// <summary>
    /// Изменения сбережений за месяц по сравнению с предыдущим.
    /// </summary>
    public sealed record Изменения(DateOnly Месяц, int МесяцевОсновы, IReadOnlyList<Наблюдение> Наблюдения)
    {
        /// <summary>База есть: предыдущий месяц пройден.</summary>
        public bool ЕстьОснова => МесяцевОсновы >= 2;
    }
}
