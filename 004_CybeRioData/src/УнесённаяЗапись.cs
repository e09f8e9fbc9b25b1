using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>Запись, унесённая с одного счёта на другой: где она сейчас и куда вернётся</summary>
public sealed record УнесённаяЗапись(
    Guid ОперацияИд,
    Guid ДвижениеИд,
    DateOnly Дата,
    string Что,
    long Сумма,
    int Знаков,
    string Символ,
    Guid БылСчётИд,
    string БылСчёт,
    Guid БылаЕдиницаИд,
    Guid СталСчётИд,
    string СталСчёт,
    DateTime КогдаUtc)
{
    /// <summary>
    /// Amount is shown unsigned via Math.Abs, so direction is lost; the currency symbol is appended
    /// with a space only when non-empty.
    /// </summary>
    public string Строкой =>
        $"{Дата:dd.MM.yyyy} · {Что} · {Деньги.Показать(Math.Abs(Сумма), Знаков, true)}{(Символ.Length > 0 ? " " + Символ : string.Empty)} — сейчас на «{СталСчёт}», вернётся на «{БылСчёт}»";
}
