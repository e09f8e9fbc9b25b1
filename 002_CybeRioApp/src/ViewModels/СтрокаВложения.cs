/*
 * Keeps the attached files of one owner as rows that are either already saved (they have an Ид) or
 * pending (their bytes are held in Ожидает). СписокВложений loads saved rows in Привязать, adds
 * pending rows in Приложить, and queues removals of saved rows in Убрать. The database changes
 * only in Записать, which first deletes the queued rows and then attaches the pending files,
 * swapping each of them for a saved row. Opening a file and saving it to a stream both take the
 * bytes from the pending row or from the database.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Одна строка файла в карточке — и уже сохранёнными байтами, и только выбранным.
/// </summary>
public sealed class СтрокаВложения
{
    /// <summary>
    /// A null Ид marks a row that is not yet in the database; ЕщёНеСохранено and the Подсказка text
    /// depend on it.
    /// </summary>
    public Guid? Ид { get; init; }
    public required string ИмяФайла { get; init; }
    public required long Размер { get; init; }

    /// <summary>
    /// Выбран, но ещё не записан: байты у окна, в базу ложатся с карточкой.
    /// </summary>
    public byte[]? Ожидает { get; init; }

    public string РазмерТекст => СлужбаВложений.Размером(Размер);

    public bool ЕщёНеСохранено => Ид is null;
    public string Подсказка => ЕщёНеСохранено ? "Будет приложен, когда карточка сохранится" : "В базе";
}

/// <summary>
/// Список приложенных файлов у лица, счёта или валюты. Убранные и новые
/// файлы доходят до базы вместе с карточкой.
/// </summary>
public sealed class СписокВложений : ObservableObject
{
    private readonly КонтекстБазы _база;
    private readonly КЧемуВложение _кЧему;
    private Guid? _владелец;

    /// <summary>
    /// Есть and Подпись do not follow the collection by themselves, so every change here goes
    /// through Оповестить.
    /// </summary>
    public ObservableCollection<СтрокаВложения> Строки { get; } = [];

    public СписокВложений(КонтекстБазы база, КЧемуВложение кЧему, Guid? владелец = null)
    {
        _база = база;
        _кЧему = кЧему;
        Привязать(владелец);
    }

    private string? _беда;
    public string? Беда
    {
        get => _беда;
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }

    public bool ЕстьБеда => _беда is not null;

    /// <summary>
    /// Holds the ids of saved rows that were removed in the window; they are deleted only in
    /// Записать.
    /// </summary>
    private readonly List<Guid> _убрать = [];

    public bool Есть => Строки.Count > 0;
    public string Подпись => Строки.Count == 0
        ? "Файлов нет"
        : $"{Строки.Count} {Штук(Строки.Count)} · {СлужбаВложений.Размером(Строки.Sum(с => с.Размер))}";

    /// <summary>
    /// Drops unsaved rows and queued removals. A null owner leaves the list empty.
    /// </summary>
    public void Привязать(Guid? владелец)
    {
        _владелец = владелец;
        Строки.Clear();
        _убрать.Clear();
        if (владелец is { } ид)
        {
            СлужбаВложений служба = new(_база);
            foreach (var с in служба.Список(_кЧему, ид))
                Строки.Add(new СтрокаВложения { Ид = с.Ид, ИмяФайла = с.ИмяФайла, Размер = с.Размер });
        }
        Оповестить();
    }

    /// <summary>Берёт файл с диска; дойдёт до базы с карточкой.</summary>
    public bool Приложить(string путь)
    {
        Беда = null;
        try
        {
            FileInfo fi = new(путь);
            if (!fi.Exists) { Беда = "Файл не найден: " + путь; return false; }
            // The size is checked before any reading, so a file over the limit is never loaded
            // into memory.
            if (fi.Length > СлужбаВложений.НаибольшийРазмер)
            {
                Беда = $"«{fi.Name}» — {СлужбаВложений.Размером(fi.Length)}, предел {СлужбаВложений.Размером(СлужбаВложений.НаибольшийРазмер)}. Такие лучше держать рядом с базой, а не внутри.";
                return false;
            }
            if (fi.Length == 0)
            {
                Беда = "«" + fi.Name + "» пустой — прикладывать нечего.";
                return false;
            }

            // The whole file is read now; later changes to the file on disk do not reach the saved
            // copy.
            Строки.Add(new СтрокаВложения { ИмяФайла = fi.Name, Размер = fi.Length, Ожидает = File.ReadAllBytes(путь) });
            Оповестить();
            return true;
        }
        catch (Exception ex) { Беда = "Не удалось прочитать файл: " + ex.Message; return false; }
    }

    public void Убрать(СтрокаВложения строка)
    {
        // An unsaved row is simply dropped, while a saved row is also queued for deletion.
        if (строка.Ид is { } ид) _убрать.Add(ид);
        Строки.Remove(строка);
        Оповестить();
    }

    /// <summary>
    /// Pending bytes come first. Otherwise the bytes are read from the database by Ид, and null is
    /// returned when the row has neither.
    /// </summary>
    public byte[]? Байты(СтрокаВложения строка)
        => строка.Ожидает ?? (строка.Ид is { } ид ? new СлужбаВложений(_база).Прочитать(ид) : null);

    public void Открыть(СтрокаВложения строка)
    {
        Беда = null;
        byte[]? байты = Байты(строка);
        if (байты is null) { Беда = "Файла в базе нет."; return; }

        // Во временную папку со своим именем — как пользователь его получит.
        Беда = ОткрытьФайл(строка.ИмяФайла, байты);
    }

    /// <summary>
    /// Returns null on success or an error text, which Открыть stores in Беда. A random
    /// eight-character subfolder keeps files with the same name apart.
    /// </summary>
    public static string? ОткрытьФайл(string имяФайла, byte[] байты)
    {
        try
        {
            string папка = Path.Combine(Path.GetTempPath(), "Домашние финансы", "вложения",
                Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(папка);
            string путь = Path.Combine(папка, имяФайла);
            File.WriteAllBytes(путь, байты);
            // UseShellExecute lets the system open the file with the program associated with it.
            Process.Start(new ProcessStartInfo(путь) { UseShellExecute = true });
            return null;
        }
        catch (Exception ex) { return "Не удалось открыть: " + ex.Message; }
    }

    /// <summary>Пишет файл в поток, который открывает вызывающий — окно диалогом.</summary>
    public async Task СохранитьВ(СтрокаВложения строка, Func<Task<Stream?>> открыть)
    {
        Беда = null;
        byte[]? байты = Байты(строка);
        if (байты is null) { Беда = "Файла в базе нет."; return; }

        try
        {
            // The caller supplies the stream, for example through a save dialog; await using
            // disposes of it after writing.
            Stream? поток = await открыть();
            await using (поток)
                await поток!.WriteAsync(байты);
        }
        catch (Exception ex) { Беда = "Не удалось сохранить: " + ex.Message; }
    }

    public bool ЕстьИзменения
        => _убрать.Count > 0 || Строки.Any(с => с.Ожидает is not null);

    /// <summary>
    /// Deletions run before attachments. A failed attachment keeps its row pending and sets Беда,
    /// so a later Записать tries that row again.
    /// </summary>
    public void Записать(Guid владелец)
    {
        СлужбаВложений служба = new(_база);
        foreach (Guid ид in _убрать) служба.Убрать(ид);
        _убрать.Clear();

        // Iterates over a copy, because rows are replaced inside the loop. Replacing by index
        // keeps each row in its place.
        foreach (СтрокаВложения с in Строки.ToList())
        {
            if (с.Ожидает is null) continue;
            var итог = служба.Приложить(_кЧему, владелец, с.ИмяФайла, с.Ожидает);
            if (итог.Удалось)
            {
                var новая = Строки.IndexOf(с);
                // The new row has no Ожидает, so it no longer counts toward ЕстьИзменения.
                Строки[новая] = new СтрокаВложения { Ид = итог.Запись, ИмяФайла = с.ИмяФайла, Размер = с.Размер };
            }
            else
                Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
        }

        _владелец = владелец;
        Оповестить();
    }

    private void Оповестить()
    {
        OnPropertyChanged(nameof(Есть));
        OnPropertyChanged(nameof(Подпись));
    }

    /// <summary>
    /// Uses the same plural rule as elsewhere: 1 файл, 3 файла, 11 файлов, 25 файлов.
    /// </summary>
    private static string Штук(int n)
        => n % 100 is >= 11 and <= 14 ? "файлов" :
           n % 10 == 1 ? "файл" :
           n % 10 is >= 2 and <= 4 ? "файла" : "файлов";
}
