/*
 * Keeps drafts of entries sent through a messenger. Положить turns a draft into a CSV file with
 * Тело, hands it to the queue and puts the record at the front of a JSON list kept in the queue
 * folder under «бот». Найти, Судьба and Последние only read that list or ask the queue about the
 * file. Изменить and Отменить change the queue file first and touch the list only if the queue
 * accepts the change.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using CybeRio.Core;
using CybeRio.Data.Спутник;

namespace CybeRio.Data.Мессенджер;

/// <summary>
/// Черновики записей, присланные через мессенджер: каждый кладётся во входящие файлом CSV,
/// а список последних хранится рядом, чтобы черновик можно было найти, поправить или отменить.
/// </summary>
public sealed class ЧерновикиБота
{
    /// <summary>
    /// The list is capped at this many entries; new drafts go to the front, so the oldest ones are
    /// dropped.
    /// </summary>
    private const int Помнить = 200;

    private static readonly JsonSerializerOptions Вид = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true,
    };

    private readonly ОчередьСпутника _очередь;

    public ЧерновикиБота(ОчередьСпутника очередь)
    {
        _очередь = очередь;
    }

    private string ФайлСписка => Path.Combine(_очередь.Папка, "бот", "черновики.json");

    /// <summary>
    /// The first eight hex characters of a new GUID.
    /// </summary>
    public static string НовыйИд() => Guid.NewGuid().ToString("N")[..8];

    public ЧерновикБота Положить(ЧерновикБота черновик, int знаков)
    {
        // The Ид part keeps two drafts from the same person on the same day from getting the same
        // file name.
        string имя = $"{черновик.Мессенджер} — {черновик.Кто} {черновик.Дата:yyyy-MM-dd} {черновик.Ид}.csv";
        // Single throws unless the queue returns exactly one file for the one name given.
        ВходящийФайл файл = _очередь.Положить([(имя, Тело(черновик, знаков))], null).Single();
        ЧерновикБота положенный = черновик with { Файл = файл.Путь };
        var список = Прочитать();
        список.Insert(0, положенный);
        Записать(список.Take(Помнить));
        return положенный;
    }

    public ЧерновикБота? Найти(string ид) => Прочитать().FirstOrDefault(ч => ч.Ид == ид);

    public СудьбаЧерновика Судьба(ЧерновикБота черновик) =>
        _очередь.Ждёт(черновик.Файл) ? СудьбаЧерновика.ВоВходящих : СудьбаЧерновика.Разобрана;

    /// <summary>
    /// If the queue will not rewrite the file, the list is left as it was. If the id is not in the
    /// list, the file is still rewritten and the list is saved unchanged.
    /// </summary>
    public bool Изменить(ЧерновикБота новый, int знаков)
    {
        if (!_очередь.Переписать(новый.Файл, Тело(новый, знаков)))
        {
            return false;
        }

        var список = Прочитать();
        int где = список.FindIndex(ч => ч.Ид == новый.Ид);
        if (где >= 0)
        {
            список[где] = новый;
        }

        Записать(список);
        return true;
    }

    /// <summary>
    /// A draft can be cancelled only while its file is still waiting in the queue. Once it has been
    /// processed, nothing changes.
    /// </summary>
    public bool Отменить(ЧерновикБота черновик)
    {
        if (!_очередь.Ждёт(черновик.Файл))
        {
            return false;
        }

        _очередь.Убрать(черновик.Файл);
        Записать(Прочитать().Where(ч => ч.Ид != черновик.Ид));
        return true;
    }

    /// <summary>
    /// The list is stored newest first, so Take returns the most recent drafts for this sender.
    /// </summary>
    public List<ЧерновикБота> Последние(string мессенджер, string отКого, int сколько) =>
        Прочитать()
            .Where(ч => ч.Мессенджер == мессенджер && ч.ОтКого == отКого)
            .Take(сколько)
            .ToList();

    /// <summary>
    /// Writes a header and then rows: one positive row for income, one negative row for an expense,
    /// and two rows for a transfer.
    /// </summary>
    public static byte[] Тело(ЧерновикБота ч, int знаков)
    {
        var с = new StringBuilder();
        с.AppendLine("Дата;Сумма;Статья;Описание;Время;Счёт;Перевод;Где;Участник;Проект");
        string описание = ч.Текст.Length > 0
            ? ч.Текст
            : ч.Вид switch
            {
                ВидЗаписиБота.Доход => "доход",
                ВидЗаписиБота.Перевод => "перевод",
                _ => "расход",
            };

        void Строка(long сумма, string статья, string счёт, bool перевод) =>
            с.Append(ч.Дата.ToString("dd.MM.yyyy")).Append(';')
                .Append(Число(сумма, знаков)).Append(';')
                .Append(Поле(статья)).Append(';')
                .Append(Поле(описание)).Append(';')
                .Append(ч.Время).Append(';')
                .Append(Поле(счёт)).Append(';')
                .Append(перевод ? "да" : string.Empty).Append(';')
                .Append(Поле(перевод ? string.Empty : ч.Где ?? string.Empty)).Append(';')
                .Append(Поле(ч.Кто)).Append(';')
                .Append(Поле(перевод ? string.Empty : ч.Проект ?? string.Empty))
                .AppendLine();

        switch (ч.Вид)
        {
            case ВидЗаписиБота.Доход:
                Строка(ч.Сумма, ч.Статья, ч.Счёт, false);
                break;
            case ВидЗаписиБота.Перевод:
                // Перевод — две строки: списание с одного счёта и зачисление на другой.
                Строка(-ч.Сумма, string.Empty, ч.Счёт, true);
                Строка(ч.Сумма, string.Empty, ч.СчётКуда ?? string.Empty, true);
                break;
            default:
                Строка(-ч.Сумма, ч.Статья, ч.Счёт, false);
                break;
        }

        // Файл начинается с метки UTF-8.
        return [.. Encoding.UTF8.GetPreamble(), .. Encoding.UTF8.GetBytes(с.ToString())];
    }

    /// <summary>
    /// The sign is written apart from the absolute value, so small negative amounts keep their
    /// minus. With a multiplier of 100 and two digits, -5 gives "-0,05" and 12345 gives "123,45".
    /// </summary>
    private static string Число(long сумма, int знаков)
    {
        long множитель = Деньги.Множитель(знаков);
        long модуль = Math.Abs(сумма);
        string целые = (сумма < 0 ? "-" : string.Empty) + (модуль / множитель);
        return знаков == 0
            ? целые
            : целые + "," + (модуль % множитель).ToString().PadLeft(знаков, '0');
    }

    /// <summary>
    /// Semicolons, quotes and line breaks are replaced so a value stays inside one CSV cell.
    /// </summary>
    private static string Поле(string текст) =>
        текст.Replace(';', ',').Replace('"', '″').Replace('\n', ' ').Replace('\r', ' ').Trim();

    /// <summary>
    /// A missing file, broken JSON or a read error all give an empty list, so the next Записать
    /// replaces the stored list.
    /// </summary>
    private List<ЧерновикБота> Прочитать()
    {
        try
        {
            byte[]? байты = _очередь.ПрочитатьСвоё(ФайлСписка);
            return байты is null
                ? new List<ЧерновикБота>()
                : JsonSerializer.Deserialize<List<ЧерновикБота>>(Encoding.UTF8.GetString(байты), Вид)
                  ?? new List<ЧерновикБота>();
        }
        catch (Exception ошибка) when (ошибка is JsonException or IOException)
        {
            return new List<ЧерновикБота>();
        }
    }

    private void Записать(IEnumerable<ЧерновикБота> список) =>
        _очередь.ЗаписатьСвоё(ФайлСписка,
            Encoding.UTF8.GetBytes(JsonSerializer.Serialize(список.ToList(), Вид)));
}
