using System.Collections.ObjectModel;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Приводит коллекцию к новому списку на месте, оставляя совпавшие записи,
/// а не пересоздаёт её — иначе перезагрузка сбрасывает прокрутку.
/// </summary>
public static class СписокНаМесте
{
    /// <summary>
    /// Walks the new order with a cursor: entries before the cursor already match. A match further
    /// down is reached by removing the entries in between; an item not found is inserted. Example:
    /// target A B C, new A C D → A kept, B removed, C kept, D inserted.
    /// </summary>
    public static void Привести<T>(ObservableCollection<T> цель, IEnumerable<T> новое, Func<T, T, bool> тотЖе)
    {
        IReadOnlyList<T> порядок = новое as IReadOnlyList<T> ?? новое.ToList();

        int с = 0;
        foreach (T запись in порядок)
        {
            int наш = -1;
            for (int п = с; п < цель.Count; п++)
                if (тотЖе(цель[п], запись)) { наш = п; break; }

            // Inserting at the cursor keeps the scan from reaching into items already placed.
            if (наш < 0) { цель.Insert(с, запись); с++; continue; }

            // Записи перед найденной убираем, пока она не встанет на место.
            while (наш > с) { цель.RemoveAt(с); наш--; }

            if (!ReferenceEquals(цель[с], запись) && !Equals(цель[с], запись))
                цель[с] = запись; // та же запись в новом снимке — заменить
            с++;
        }

        while (цель.Count > с) цель.RemoveAt(цель.Count - 1);
    }
}
