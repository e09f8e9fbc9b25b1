/*
 * Holds one display row of a примерка list: seven values from the constructor, plus an optional
 * Настоящее text set by an initializer. Flags, a hint string and an opacity are derived from them
 * for binding.
 */
using System;
using CybeRio.Core.Сущности;

namespace CybeRio.App.ViewModels;

public sealed record СтрокаПримерки
{
    public СтрокаПримерки(Guid Ид, ВидПримерки Вид, string Название, string Подпись,
        bool Включена, bool Тускло, string Замечание)
    {
        this.Ид = Ид;
        this.Вид = Вид;
        this.Название = Название;
        this.Подпись = Подпись;
        this.Включена = Включена;
        this.Тускло = Тускло;
        this.Замечание = Замечание;
    }
    public Guid Ид { get; init; }

    public ВидПримерки Вид { get; init; }

    public string Название { get; init; }

    public string Подпись { get; init; }

    public bool Включена { get; init; }

    public bool Тускло { get; init; }

    public string Замечание { get; init; }

    /// <summary>
    /// Not a constructor or Deconstruct parameter, so it is set only through an initializer or a
    /// with expression; leaving it null makes МожноСделатьНастоящим false.
    /// </summary>
    public string Настоящее { get; init; }

    public bool МожноСделатьНастоящим => Настоящее != null;

    public string ПодсказкаНастоящего =>
        "Завести по этой примерке настоящее: " + Настоящее +
        ". Откроется обычное окно с уже вписанным — останется выбрать счёт и статью." +
        " Записали — примерка уходит из списка, чтобы не посчитаться дважды.";

    public bool ЕстьЗамечание => !string.IsNullOrEmpty(Замечание);

    /// <summary>
    /// Rows with Тускло render at 0.55 opacity; all others are fully opaque at 1.0.
    /// </summary>
    public double Прозрачность => Тускло ? 0.55 : 1.0;

    /// <summary>
    /// Yields only the seven constructor values, so deconstructing a row and rebuilding it drops
    /// Настоящее.
    /// </summary>
    public void Deconstruct(out Guid Ид, out ВидПримерки Вид, out string Название, out string Подпись,
        out bool Включена, out bool Тускло, out string Замечание)
    {
        Ид = this.Ид;
        Вид = this.Вид;
        Название = this.Название;
        Подпись = this.Подпись;
        Включена = this.Включена;
        Тускло = this.Тускло;
        Замечание = this.Замечание;
    }
}
