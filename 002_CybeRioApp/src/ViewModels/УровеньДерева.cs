namespace CybeRio.App.ViewModels;

/// <summary>
/// Пункт меню «Уровни» — до какого уровня вложенности раскрыть дерево.
/// </summary>
public sealed record УровеньДерева(int Номер, bool Текущий)
{
    public string Подсказка => Номер == 1
        ? "Только верхние ветви — всё свёрнуто"
        : $"Раскрыть до {Номер}-го уровня";

    public static IReadOnlyList<УровеньДерева> Для(int глубина, int текущий)
        => глубина < 2 ? [] : [.. Enumerable.Range(1, глубина).Select(н => new УровеньДерева(н, н == текущий))];

    /// <summary>
    /// Уровень, до которого раскрыт каталог целиком: все ветви раскрыты до <paramref name="н"/>
    /// и ни одна — дальше (так задаётся меню). 0 — не похоже ни на один.
    /// </summary>
    public static int ТекущийУровень(IReadOnlyCollection<(int Уровень, bool Развёрнут)> ветви, int глубинаДерева)
    {
        // Level n means branches above level n are expanded and those at level n or deeper are
        // collapsed. For example, n=1 collapses everything. If nothing matches, the result is 0.
        for (int н = 1; н <= глубинаДерева; н++)
            if (ветви.All(в => в.Развёрнут == (в.Уровень < н)))
                return н;
        return 0;
    }
}
