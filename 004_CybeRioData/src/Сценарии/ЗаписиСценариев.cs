using CybeRio.Core;

namespace CybeRio.Data.Сценарии;

/// <summary>Запуск сценария в списке: когда, с какими ответами и сколько записей от него осталось.</summary>
public sealed record ЗапускП(Guid Ид, DateOnly Дата, string Ответы, int Записей, DateTime СозданоUtc);

/// <summary>Строка предпросмотра сценария: что запишется и почему не запишется.</summary>
public sealed record СтрокаПредпросмотра(
    ВидОперации Вид, string Счёт, string? Куда, string? Статья, string? Проект,
    long Сумма, int Знаков, string Единица, string? Примечание, string? Беда)
{
    /// <summary>Строка запишется: беды нет.</summary>
    public bool Ладно => Беда is null;
}

/// <summary>Итог проведения сценария: запуск, группа его записей и беды, из-за которых не записалось.</summary>
public sealed record ИтогПроведения(Guid? ЗапускИд, Guid? ГруппаИд, IReadOnlyList<Guid> Записи, IReadOnlyList<string> Беды)
{
    /// <summary>Записалось: бед нет.</summary>
    public bool Удалось => Беды.Count == 0;
}
