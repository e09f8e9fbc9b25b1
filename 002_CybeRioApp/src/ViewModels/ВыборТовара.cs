using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed class ВыборТовара : ВыборВДереве
{
    private readonly КонтекстБазы _база;
    public ВыборТовара(КонтекстБазы база) : this(база, null) { }

    internal ВыборТовара(КонтекстБазы база, List<ТоварДляВыбора>? готовое)
    {
        _база = база;
        Наполнить(Построить(готовое ?? Прочитать(база)));
        ПодписьЗаведения = "Завести товар";
        ЗавестиНовую = Завести;
        ЗаводитьПоEnter = true;
    }

    public override string Приглашение => "какой товар";

    public ПунктТовара? Товар => Выбранная as ПунктТовара;

    /// <summary>Подобрать только что заведённый товар.</summary>
    public void ВстатьНаЗаписанный(Guid ид) => ВстатьНаЗаписанное(ид, Дочитать);

    private ПунктТовара? Дочитать(Guid ид)
    {
        // This also reads archived items and marks them "в архиве".
        return _база.Товары.AsNoTracking().Where(т => т.Ид == ид)
            .Select(т => new { т.Ид, т.Название, т.Значок, т.Архивный })
            .AsEnumerable()
            .Select(т => new ПунктТовара(т.Ид, т.Название, string.Empty,
                Значки.Найти(Значки.Статьи, т.Значок) ?? Значки.Пакет, 0,
                т.Архивный ? "в архиве" : string.Empty))
            .FirstOrDefault();
    }

    /// <summary>Всё ли есть, чтобы начать вести ОПИСИ товаров.</summary>
    public bool ЕстьЧтоВыбирать => Всё.Count > 0;

    internal record ТоварДляВыбора(
        Guid Ид, string Название, Guid? РодительИд, int Порядок, string Значок);

    internal static List<ТоварДляВыбора> Прочитать(КонтекстБазы база)
    {
        return база.Товары.AsNoTracking()
            .Where(т => !т.Архивный)
            .Select(т => new ТоварДляВыбора(
                т.Ид,
                т.Название,
                т.РодительИд,
                т.Порядок,
                т.Значок))
            .ToList();
    }

    /// <summary>Готовое дерево из записей базы.</summary>
    private static List<IПунктДерева> Собрать(КонтекстБазы база)
    {
        return Построить(Прочитать(база));
    }

    /// <summary>Из уже прочитанного набора — так же собирается дерево из снимка,
    /// без открытия соединения с файлом.</summary>
    private static List<IПунктДерева> Построить(List<ТоварДляВыбора> товары)
    {
        var список = new List<IПунктДерева>();
        void добавить(Guid? родитель, int уровень, string путь)
        {
            // Siblings sort by Порядок, then by name. Parent links must not form a cycle, or this
            // recursion never ends.
            foreach (var т in товары.Where(х => х.РодительИд == родитель).OrderBy(х => х.Порядок)
                .ThenBy(х => х.Название))
            {
                // Родитель своим именем — иначе одинаковые названия разных ветвей
                // не различишь (четыре «Разное», и каждое видно лишь по цифре).
                список.Add(new ПунктТовара(т.Ид, т.Название, путь,
                    Значки.Найти(Значки.Статьи, т.Значок) ?? Значки.Пакет, уровень));
                // Children get the parent's path joined with " · ". Under root A, its child B
                // shows the path "A", and B's children show "A · B".
                добавить(т.Ид, уровень + 1, путь.Length == 0 ? т.Название : путь + " · " + т.Название);
            }
        }
        добавить(null, 0, string.Empty);

        // Осиротевшие (есть, а родителя в выборке нет) — поднимаются в корень вместе
        // со своей ветвью, иначе не показались бы вовсе.
        var есть = список.Select(п => п.Ид).ToHashSet();
        var всеИд = товары.Select(х => х.Ид).ToHashSet();
        // An item is an orphan when its parent is not among the read items, for example because
        // the parent is archived. Items already placed are skipped, so nothing is added twice.
        foreach (var ост in товары.Where(х => х.РодительИд is { } р && !всеИд.Contains(р) && !есть.Contains(х.Ид)))
        {
            список.Add(new ПунктТовара(ост.Ид, ост.Название, string.Empty,
                Значки.Найти(Значки.Статьи, ост.Значок) ?? Значки.Пакет, 0));
            // The orphan's own children start at level 1, with the orphan's name as their path.
            добавить(ост.Ид, 1, ост.Название);
        }

        return список;
    }

    private IПунктДерева? Завести(string имя)
    {
        имя = имя.Trim();
        // Blank input adds nothing.
        if (имя.Length == 0) return null;
        var службаТоваров = new СлужбаТоваров(_база);
        var итогЗаписи = службаТоваров.Создать(имя, null, null, null, null);
        // ИТОГ, не исключение: уже есть при том же родителе — прежняя запись.
        Guid? ид = итогЗаписи.Запись;
        if (!итогЗаписи.Удалось)
        {
            // Creation failed, so fall back to an archived top-level item with the same name,
            // ignoring case. The comparison runs in memory after AsEnumerable. Without such an
            // item, nothing is added.
            if (_база.Товары.AsNoTracking()
                    .Select(т => new { т.Ид, т.Название, т.Архивный, т.РодительИд })
                    .AsEnumerable()
                    .FirstOrDefault(т => т.Архивный && т.РодительИд == null
                        && string.Equals(т.Название, имя, StringComparison.OrdinalIgnoreCase)) is { } в)
            {
                службаТоваров.Архивировать(в.Ид, false);
                ид = в.Ид;
            }
            else return null;
        }

        // Перечитать ВСЁ (а не подставить одну запись): новый товар попадает
        // в порядок по алфавиту, а не в конец.
        Наполнить(Собрать(_база));
        // The item is looked up in the rebuilt list, so a restored item is found only once it is
        // no longer archived.
        return Всё.FirstOrDefault(п => п.Ид == ид);
    }
}
