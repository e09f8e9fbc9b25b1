namespace CybeRio.Data.Импорт;

/// <summary>
/// Осмотр одной таблицы базы перед импортом: сколько записей насчитано в заголовке и
/// сколько реально найдено в блоках, состояние счётчика номеров и найденные обрывы.
/// </summary>
/// <param name="Имя">Имя таблицы без расширения — ключ показа.</param>
/// <param name="Путь">Полный путь, чтобы сказать, какой файл проблемный.</param>
/// <param name="ЗаписейВЗаголовке">Число записей, записанное в заголовке.</param>
/// <param name="ЗаписейВБлоках">Сколько записей реально найдено при чтении.</param>
/// <param name="Счётчик">Следующий свободный номер.</param>
/// <param name="НаибольшийНомер">Старший занятый номер.</param>
/// <param name="Драйвер">Сведения о драйвере таблицы.</param>
/// <param name="Зашифрована">Есть неоткрывшиеся записи.</param>
/// <param name="УчётБлоков">Замечание по учёту блоков; <c>null</c> — нет.</param>
/// <param name="Обрыв">Текст об обрыве чтения; <c>null</c> — нет.</param>
public sealed record ОсмотрТаблицы(
    string Имя,
    string Путь,
    int ЗаписейВЗаголовке,
    int ЗаписейВБлоках,
    long? Счётчик,
    long? НаибольшийНомер,
    string? Драйвер,
    bool Зашифрована,
    string? УчётБлоков,
    string? Обрыв)
{
    /// <summary>
    /// Число записей в заголовке расходится с числом записей, найденных в блоках.
    /// </summary>
    public bool РасходЗаписей =>
        ЗаписейВБлоках != ЗаписейВЗаголовке;

    /// <summary>
    /// Следующий свободный номер меньше старшего занятого: новая запись получит уже
    /// занятый номер.
    /// </summary>
    public bool СчётчикОтстал =>
        Счётчик is { } с
        && НаибольшийНомер is { } б
        && с < б;

    /// <summary>Пересобрать можно — и обрыва нет, и есть что сдвинуть.</summary>
    public bool МожноИсправить =>
        Обрыв is null && (РасходЗаписей || СчётчикОтстал);

    /// <summary>
    /// Таблица цела: нет обрыва, замечаний по блокам, расхождения записей и отставания
    /// счётчика.
    /// </summary>
    public bool Цела =>
        Обрыв is null
        && УчётБлоков is null
        && !РасходЗаписей
        && !СчётчикОтстал;

    /// <summary>Все замечания по таблице — чем она не цела.</summary>
    public IReadOnlyList<string> Замечания()
    {
        // Each check below mirrors one clause of Цела, so the list comes back empty exactly when
        // the table is whole.
        var результат = new List<string>();

        // The read break goes first because it also blocks МожноИсправить, so a table with a break
        // cannot be rebuilt whatever else is listed.
        if (Обрыв is not null)
        {
            результат.Add(Обрыв);
        }

        if (УчётБлоков is not null)
        {
            результат.Add(УчётБлоков);
        }

        if (РасходЗаписей)
        {
            // Example: a header of 120 with 118 records found in blocks gives "записей в заголовке
            // 120, в данных 118".
            результат.Add($"записей в заголовке {ЗаписейВЗаголовке}, в данных {ЗаписейВБлоках} — заголовок не обновился после записи");
        }

        if (СчётчикОтстал)
        {
            // Reached only when both numbers are known, so neither prints empty; for example a
            // counter of 40 with 57 taken is listed, while a missing counter is never listed.
            результат.Add($"счётчик номеров {Счётчик} меньше занятого номера {НаибольшийНомер} — новая запись даст «Key violation»");
        }

        return результат;
    }
}

/// <summary>
/// Осмотр папки базы.
/// </summary>
/// <param name="Папка">Полный путь папки базы.</param>
/// <param name="Таблицы">Осмотры таблиц.</param>
/// <param name="ФайлыБлокировки">Имена найденных файлов блокировки.</param>
/// <param name="Нечитаемые">Файлы, которые не открылись вовсе: путь и причина.</param>
public sealed record ОсмотрПапки(
    string Папка,
    IReadOnlyList<ОсмотрТаблицы> Таблицы,
    IReadOnlyList<string> ФайлыБлокировки,
    IReadOnlyList<(string Путь, string Причина)> Нечитаемые)
{
    /// <summary>Есть ли хоть одна таблица, которую можно пересобрать.</summary>
    public bool ЕстьЧтоИсправить =>
        Таблицы.Any(т => т.МожноИсправить);
}
