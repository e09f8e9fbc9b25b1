using System.Text.Encodings.Web;
using System.Text.Json;
using CybeRio.Core.Сущности;
using CybeRio.Data.Кредиты;
using Microsoft.EntityFrameworkCore;

// Параметры кредитов хранятся в настройках под ключом «кредит.<guid счёта>», JSON-ом, а не колонками.
namespace CybeRio.Data.Настройки;

/// <summary>Сохранённые условия кредита — от них считаются остаток и «когда закрыть раньше».
/// Явный снимок, не сам <see cref="ПараметрыКредита"/>: тот — то, чем считают, он отсюда.</summary>
public sealed record СохранённыйКредит(
    string Название,
    long Сумма,
    decimal Ставка,
    DateOnly Выдан,
    DateOnly ПервыйПлатёж,
    int Платежей,
    ВидПлатежа Вид,
    Guid СчётЗачисления,
    Guid СчётОплаты,
    Guid? Статья,
    int? ДеньПлатежа = null,
    IReadOnlyList<СобытиеКредита>? События = null,
    bool РаньшеСрока = false)
{
    /// <summary>Условия этого кредита в виде параметров расчёта таблицы платежей.</summary>
    public ПараметрыКредита Параметры => new(
        Сумма, Ставка, Выдан, ПервыйПлатёж, Платежей, Вид, ДеньПлатежа);
}

/// <summary>Событие журнала кредита: дата, что произошло и, если менялась, ставка до и после.</summary>
public sealed record СобытиеКредита(DateOnly Дата, string Что, decimal? СтавкаБыла = null, decimal? СтавкаСтала = null);

/// <summary>Параметры кредитов — в настройках, ключ «кредит.» плюс id счёта.</summary>
public static class ПараметрыКредитов
{
    public const string Приставка = "кредит.";

    /// <summary>
    /// The "D" format gives the hyphenated 36-character guid, which keeps the key the same on every
    /// write and read.
    /// </summary>
    public static string Ключ(Guid счётИд) => Приставка + счётИд.ToString("D");

    private static readonly JsonSerializerOptions Вид = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>Сохранённый кредит счёта; <c>null</c> — кредита у счёта нет.</summary>
    public static СохранённыйКредит? Прочитать(КонтекстБазы база, Guid счётИд)
    {
        var ключ = Ключ(счётИд);
        // AsNoTracking because the result is only read; the context will not track the settings
        // row or save it later.
        var json = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;
        if (string.IsNullOrWhiteSpace(json)) return null;
        // Damaged or incompatible JSON is treated the same as a missing loan: null, not an
        // exception. Blank values take the same path one line above.
        try { return JsonSerializer.Deserialize<СохранённыйКредит>(json, Вид); }
        catch (JsonException) { return null; }
    }

    /// <summary>Записать параметры кредита счёта (заведение или правка).</summary>
    public static void Записать(КонтекстБазы база, Guid счётИд, СохранённыйКредит кредит)
    {
        var ключ = Ключ(счётИд);
        var json = JsonSerializer.Serialize(кредит, Вид);
        // The row is tracked here, so a changed Значение is written by SaveChanges without calling
        // Update.
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = json });
        else
            запись.Значение = json;
        база.SaveChanges();
    }
}
