using System;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Файл базы был на месте, но открыть его не вышло. Исключение несёт и причину, и то,
/// что сказать человеку (совет).
/// </summary>
public sealed class БазаНеОткрылась: Exception
{
    /// <summary>
    /// The message becomes the exception text, while the advice shown to the person comes only from
    /// исход.
    /// </summary>
    public БазаНеОткрылась(string путь, ИсходОткрытия исход, string сообщение) : base(сообщение)
    {
        Путь = путь;
        Исход = исход;
    }

    /// <summary>
    /// The file that was present but failed to open.
    /// </summary>
    public string Путь { get; }

    /// <summary>
    /// Совет is chosen from this value, not from the message text; any outcome without its own case
    /// gets the generic advice to move the file aside.
    /// </summary>
    public ИсходОткрытия Исход { get; }

    /// <summary>Что сказать человеку — по причине, не по тексту.</summary>
    public string Совет => Исход switch
    {
        ИсходОткрытия.БазаЗанята => "База уже открыта на другом устройстве. Закройте программу там — или откройте эту базу для чтения.",
        ИсходОткрытия.ЧужойФайл  => "Похоже, это файл другой программы. Проверьте, тот ли файл выбран.",
        ИсходОткрытия.Устарела   => "Базу создала более новая версия программы. Обновите программу — старая не поймёт новые данные и может их испортить.",
        ИсходОткрытия.Соседствует => "Рядом с базой лежат резервные копии — восстановление начинается с них.",
        _ => "Файл на месте, но открыть его не получилось. Если база от другой версии программы, перенесите файл в сторону — "
           + "тогда программа заведёт новый, а старый останется цел.",
    };
}
