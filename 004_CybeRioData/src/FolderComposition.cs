using System;
using System.Collections.Generic;

namespace CybeRio.Data;

/// <summary>
/// Состав папки.
/// </summary>
public sealed record СоставПапки(
    long Итог,
    bool РазныеЕдиницы,
    IReadOnlyList<ВалютаПапки> Валюты,
    IReadOnlyList<ЧастьПапки> Части,
    long НачальныйОстаток,
    long ПришлоИзвне,
    long УшлоНаружу,
    long Доходов,
    long Расходов,
    long Переоценок,
    long ВнутриПапки,
    int ПереводовВнутри,
    long КурсоваяРазница,
    int Записей,
    int Неподтверждённых,
    DateOnly? Первая,
    DateOnly? Последняя,
    long ДолжныВам,
    long ДолжныВы,
    IReadOnlyList<ТихийСчёт> Тихие,
    IReadOnlyList<string> БезЦены,
    int АрхивныхСкрыто,
    long ЛимитыКакВБанке = 0,
    long ДолгБанку = 0)
{
    /// <summary>
    /// Число частей папки.
    /// </summary>
    public int Счетов => Части.Count;

    /// <summary>
    /// Ряд остатков этого свода.
    /// </summary>
    public РядОстатков Линия { get; init; }
}
