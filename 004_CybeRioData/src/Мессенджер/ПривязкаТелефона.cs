using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Мессенджер;

/// Телефон, привязанный к боту: от кого пишут, как его зовут, какой счёт и участник подставляются в записи.
public sealed record ПривязкаТелефона(string Мессенджер, string ОтКого, string Имя, Guid? СчётИд,
  DateTime КогдаUtc, Guid? УчастникИд = null);

/// Хранение привязок бота, кода привязки и разрешения сумм в настройках базы.
public static class ПривязкиБота
{
  private static readonly JsonSerializerOptions Вид = new()
    { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

  /// Жизнь кода привязки
  public static readonly TimeSpan ЖизньКода = TimeSpan.FromHours(1);

  public const string Ключ = "бот.привязки";
  /// Действующий код привязки: «код|когда записан».
  public const string КлючКода = "бот.код";
  /// Разрешение отвечать на суммы.
  public const string КлючСумм = "бот.суммы";

  public static List<ПривязкаТелефона> Прочитать(КонтекстБазы база)
  {
    var json = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
    if (string.IsNullOrWhiteSpace(json)) return [];
    // Damaged JSON reads as no bindings, and the next Записать overwrites it.
    try { return JsonSerializer.Deserialize<List<ПривязкаТелефона>>(json, Вид) ?? []; }
    catch (JsonException) { return []; }
  }

  public static ПривязкаТелефона? Найти(КонтекстБазы база, string мессенджер, string отКого) =>
    Прочитать(база).FirstOrDefault(п => п.Мессенджер == мессенджер && п.ОтКого == отКого);

  public static void Записать(КонтекстБазы база, IEnumerable<ПривязкаТелефона> привязки)
  {
    Значение(база, Ключ, JsonSerializer.Serialize(привязки.ToList(), Вид));
  }

  /// Привязать телефон: новой привязке достаётся первый ходовой счёт, у прежней меняется только имя —
  /// счёт и участник остаются как были.
  public static ПривязкаТелефона Привязать(КонтекстБазы база, string мессенджер, string отКого,
    string имя, DateTime сейчасUtc)
  {
    var всё = Прочитать(база);
    var найдена = всё.FirstOrDefault(п => п.Мессенджер == мессенджер && п.ОтКого == отКого);
    var привязка = найдена is null
      ? new ПривязкаТелефона(мессенджер, отКого, имя,
          ПодборДляБота.ХодовыеСчета(база, 1).FirstOrDefault()?.Ид, сейчасUtc)
      : найдена with { Имя = имя };
    // Remove-then-add keeps one entry per messenger and sender and moves the updated binding to
    // the end of the list.
    всё.RemoveAll(п => п.Мессенджер == мессенджер && п.ОтКого == отКого);
    всё.Add(привязка);
    Записать(база, всё);
    return привязка;
  }

  public static void Отвязать(КонтекстБазы база, string мессенджер, string отКого)
  {
    var всё = Прочитать(база);
    // Nothing is saved when no binding matched.
    if (всё.RemoveAll(п => п.Мессенджер == мессенджер && п.ОтКого == отКого) > 0) Записать(база, всё);
  }

  /// Задать привязке участника — автора её сообщений; пустой — отвязать.
  public static void ЗадатьУчастника(КонтекстБазы база, string мессенджер, string отКого, Guid? участникИд)
  {
    var всё = Прочитать(база);
    var м = всё.FindIndex(п => п.Мессенджер == мессенджер && п.ОтКого == отКого);
    // An unknown sender is ignored without saving.
    if (м < 0) return;
    всё[м] = всё[м] with { УчастникИд = участникИд };
    Записать(база, всё);
  }

  /// Участник привязки: отмеченный, если он есть и не в архиве, иначе найденный по имени.
  /// Пустой Guid — участника нет.
  public static Guid? Участник(КонтекстБазы база, ПривязкаТелефона привязка)
  {
    if (привязка.УчастникИд == Guid.Empty) return null;
    // A null id, or a marked participant that is archived or missing, falls back to a match by
    // name.
    if (привязка.УчастникИд is { } отмеченный && база.Участники.AsNoTracking()
          .Any(х => х.Ид == отмеченный && !х.Архивный))
      return отмеченный;
    return КтоЗаписи.ПоИмени(база, привязка.Имя);
  }

  /// Задать привязке счёт записи.
  public static void ЗадатьСчёт(КонтекстБазы база, string мессенджер, string отКого, Guid? счётИд)
  {
    var всё = Прочитать(база);
    var м = всё.FindIndex(п => п.Мессенджер == мессенджер && п.ОтКого == отКого);
    if (м < 0) return;
    всё[м] = всё[м] with { СчётИд = счётИд };
    Записать(база, всё);
  }

  /// Подсказка, когда у мессенджера в базе есть привязки, а ключа бота на этом компьютере нет;
  /// нет привязок — пусто.
  public static string? ПодсказкаБезКлюча(IReadOnlyList<ПривязкаТелефона> привязки, string мессенджер)
  {
    var свои = привязки.Where(п => п.Мессенджер == мессенджер).ToList();
    if (свои.Count == 0) return null;
    var несколько = свои.Count;
    var имена = свои.Select(п => п.Имя).Where(и => !string.IsNullOrWhiteSpace(и)).ToList();
    // At most three names are shown, and blank names are skipped. For example, five bindings with
    // four named ones give "(A, B, C…)".
    var после = имена.Count == 0 ? "" : " (" + string.Join(", ", имена.Take(3))
      + (имена.Count > 3 ? "…" : "") + ")";
    return $"К боту этой базы {Расписание.Склонить(несколько, "привязан", "привязано", "привязано")} "
      + $"{несколько} {Расписание.Склонить(несколько, "телефон", "телефона", "телефонов")}{после}, а ключа на этом "
      + "компьютере нет: ключ хранится на компьютере, не в базе, и при переезде базы на другой компьютер "
      + "остаётся на прежнем. Вставьте ключ того же бота и нажмите «Проверить и включить» — привязки "
      + "сохранились, семье ничего делать не нужно.";
  }

  /// Новый код привязки из четырёх цифр; записывается вместе со временем выдачи.
  public static string НовыйКод(КонтекстБазы база, DateTime сейчасUtc)
  {
    // The upper bound is exclusive, so codes run from 1000 to 9999 and always have four digits.
    // Writing a new code replaces the previous one.
    var код = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
    Значение(база, КлючКода, код + "|" + сейчасUtc.ToString("O", CultureInfo.InvariantCulture));
    return код;
  }

  /// Код, действующий сейчас, или пусто, когда его нет или срок вышел.
  public static string? ДействующийКод(КонтекстБазы база, DateTime сейчасUtc)
  {
    // The stored value must split into exactly two parts with a parseable time. Otherwise there is
    // no code.
    var (код, когда) = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючКода)?.Значение?.Split('|')
      is [var к, var м] && DateTime.TryParse(м, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var дата)
      ? (к, (DateTime?)дата)
      : (null, null);
    // The round-trip format restores Kind as Utc, so both times are compared as UTC. A code
    // exactly one hour old is still valid.
    return когда is { } т && сейчасUtc - т <= ЖизньКода ? код : null;
  }

  /// Разрешены ли ответы по суммам. Нет записи — нет разрешения.
  public static bool СуммыВключены(КонтекстБазы база) =>
    база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючСумм)?.Значение == "да";

  /// Выдать или забрать разрешение ответам по суммам.
  public static void ВключитьСуммы(КонтекстБазы база, bool включить) =>
    Значение(база, КлючСумм, включить ? "да" : "нет");

  private static void Значение(КонтекстБазы база, string ключ, string значение)
  {
    var строка = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
    if (строка is null) база.Настройки.Add(new() { Ключ = ключ, Значение = значение });
    else строка.Значение = значение;
    // Every write saves at once, together with any other pending changes tracked by the same
    // context.
    база.SaveChanges();
  }
}
