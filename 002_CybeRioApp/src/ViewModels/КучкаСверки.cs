/*
 * Groups reconciliation rows under a title and explanation, copying the rows into an observable
 * collection.
 */
using System.Collections.ObjectModel;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Группа строк сверки с заголовком и пояснением.
/// </summary>
public sealed class КучкаСверки
{
    public КучкаСверки(string заголовок, string пояснение, IEnumerable<СтрокаСверкиМодель> строки)
    {
        // The rows are copied once, so later changes to the passed sequence do not appear here.
        Строки = new ObservableCollection<СтрокаСверкиМодель>(строки);
        Заголовок = заголовок;
        Пояснение = пояснение;
    }

    public ObservableCollection<СтрокаСверкиМодель> Строки
    {
        get;
    }

    public string Заголовок
    {
        get;
    }

    public string Пояснение
    {
        get;
    }

    /// <summary>
    /// Computed on every read, for example a title with three rows yields "title — 3".
    /// </summary>
    public string ЗаголовокСЧислом =>
        $"{Заголовок} — {Строки.Count}";
}
