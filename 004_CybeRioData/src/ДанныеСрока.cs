using CybeRio.Core.Сущности;
namespace CybeRio.Data;
/// <summary>Данные для записи срока.</summary>
/// <param name="Название">Название срока.</param>
/// <param name="Вид">Какой это срок.</param>
/// <param name="ДействуетДо">Срок документа / диагностики.</param>
/// <param name="КаждыеМесяцев">Через сколько месяцев повторяется по сроку.</param>
/// <param name="МашинаИд">Машина (для «машина → ТО»).</param>
/// <param name="КаждыеКм">ТО через сколько км.</param>
/// <param name="СледующийКм">На каком показании счётчика следующее ТО.</param>
/// <param name="ЗаДней">За сколько дней напомнить.</param>
/// <param name="СтатьяИд">Статья расходов.</param>
/// <param name="Примечание">Примечание к сроку.</param>
/// <param name="ПитомецИд">Питомец, к которому привязан срок.</param>
/// <param name="КаждыеДней">Через сколько дней напомнить.</param>
/// <param name="ЧеловекИд">Человек, к которому привязан срок.</param>
/// <param name="Сумма">Сумма в копейках.</param>
/// <param name="СчётИд">С какого счёта платить.</param>
public sealed record ДанныеСрока(
    string Название, ВидСрока Вид,
    DateOnly? ДействуетДо = null, int? КаждыеМесяцев = null,
    Guid? МашинаИд = null, int? КаждыеКм = null, long? СледующийКм = null,
    int ЗаДней = 14, Guid? СтатьяИд = null, string? Примечание = null,
    Guid? ПитомецИд = null, int? КаждыеДней = null, Guid? ЧеловекИд = null,
    long? Сумма = null, Guid? СчётИд = null);
