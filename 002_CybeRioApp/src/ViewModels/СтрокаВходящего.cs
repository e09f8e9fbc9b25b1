/*
 * Lists the files waiting in the ОчередьСпутника queue as rows labelled by kind. Перечитать
 * rebuilds the rows from Ждущие, selects the first row and sets the footer text; the constructor
 * calls it once. Check and record paths are taken from the current rows, so they reflect the last
 * reread.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data.Спутник;

namespace CybeRio.App.ViewModels;

/// <summary>Строка окна «Новое из спутника»: файл с меткой вида —
/// «выписка», «чек», «показания», «записи», «пакет».</summary>
public sealed record СтрокаВходящего(ВходящийФайл Файл)
{
    public string Имя => Файл.Имя;
    /// <summary>
    /// Shows day, month and time only, with no year.
    /// </summary>
    public string Когда => Файл.Когда.ToString("dd.MM HH:mm");
    /// <summary>
    /// Any kind not matched above falls back to ВЫПИСКА.
    /// </summary>
    public string ВидПодпись => Файл.Вид switch
    {
        ВидВходящего.Чек => "ЧЕК",
        ВидВходящего.Показания => "ПОКАЗАНИЯ",
        ВидВходящего.Запись => "ЗАПИСИ",
        ВидВходящего.Пакет => "ПАКЕТ",
        _ => "ВЫПИСКА",
    };
}

/// <summary>Файлы, ждущие программу: окно показывает их список с метками вида
/// и отдаёт пути чеков и записей разборщикам.</summary>
public sealed class МодельВходящих : ObservableObject
{
    private readonly ОчередьСпутника _очередь;

    public МодельВходящих(ОчередьСпутника очередь)
    {
        _очередь = очередь;
        Перечитать();
    }

    public ObservableCollection<СтрокаВходящего> Строки { get; } = [];

    private СтрокаВходящего? _выбранная;
    public СтрокаВходящего? Выбранная { get => _выбранная; set => SetProperty(ref _выбранная, value); }

    private string _подвал = string.Empty;
    public string Подвал { get => _подвал; private set => SetProperty(ref _подвал, value); }

    public bool Пусто => Строки.Count == 0;

    /// <summary>
    /// Keeps the queue's order; only records are sorted by time.
    /// </summary>
    public List<string> ПутиЧеков() =>
        Строки.Where(с => с.Файл.Вид == ВидВходящего.Чек).Select(с => с.Файл.Путь).ToList();

    /// <summary>В хронологическом порядке.</summary>
    public List<string> ПутиЗаписей() =>
        Строки.Where(с => с.Файл.Вид == ВидВходящего.Запись).OrderBy(с => с.Файл.Когда)
            .Select(с => с.Файл.Путь).ToList();

    public void Перечитать()
    {
        // Clearing first stops rows piling up across rereads. Selection then goes to the first
        // row, or to null when the queue is empty.
        Строки.Clear();
        foreach (var файл in _очередь.Ждущие())
            Строки.Add(new СтрокаВходящего(файл));
        Выбранная = Строки.FirstOrDefault();
        var чеков = Строки.Count(с => с.Файл.Вид == ВидВходящего.Чек);
        var записей = Строки.Count(с => с.Файл.Вид == ВидВходящего.Запись);
        // Checks win: with 3 checks and 2 records, the footer talks about checks. With at most one
        // of each, it shows the «Позже» hint.
        Подвал = чеков > 1
            ? $"Чеки ({чеков}) разбираются одной пачкой: «Разобрать» у любого чека возьмёт все."
            : записей > 1
                ? $"Записи ({записей}) разбираются одной пачкой: «Разобрать» у любой возьмёт все."
                : "«Позже» закрывает окно — файлы никуда не денутся и дождутся вас.";
        // Пусто is computed, so its change is raised by hand after the rows are rebuilt.
        OnPropertyChanged(nameof(Пусто));
    }
}
