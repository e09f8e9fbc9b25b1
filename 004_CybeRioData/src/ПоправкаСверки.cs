namespace CybeRio.Data;

/// <summary>
/// <para type="summary">Запись-поправка, которая относится к сверке.</para>
/// </summary>
/// <param name="ОперацияИд">
/// <para type="element">Операция записи-поправки.</para>
/// </param>
/// <param name="Сумма">
/// <para type="element">Сумма поправки в копейках валюты счёта.</para>
/// </param>
public sealed record ПоправкаСверки(Guid ОперацияИд, long Сумма);
