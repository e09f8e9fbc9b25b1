using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Пункт «+ Новая единица измерения…» в списке мер, пункт «без меры» и заведение новой меры.</summary>
public static class НоваяМера
{
    /// <summary>
    /// Guid.Empty marks this invitation item; ЭтоПриглашение checks exactly that.
    /// </summary>
    public static ПунктМеры Пункт { get; } = new(Guid.Empty, "+ Новая единица измерения…", string.Empty, 0);

    /// <summary>
    /// AllBitsSet keeps the "без меры" id distinct from the invitation's Guid.Empty.
    /// </summary>
    public static readonly Guid ИдБезМеры = Guid.AllBitsSet;

    public static ПунктМеры БезМеры { get; } = new(ИдБезМеры, "без меры", string.Empty, 3);

    public static bool ЭтоПриглашение(ПунктМеры? пункт) => пункт is { Ид: Guid ид } && ид == Guid.Empty;

    /// <summary>В запись то, что есть и не приглашение и не пустое.</summary>
    public static Guid? ВБазу(ПунктМеры? пункт) => пункт is not null && !пункт.Пустая && !ЭтоПриглашение(пункт) ? пункт.Ид : null;

    /// <summary>Имя меры для фразы: обозначение, у пустой — «единицу», без пункта — «штуку».</summary>
    public static string ЗаЧто(ПунктМеры? пункт) => пункт?.Пустая == false ? пункт.Обозначение : пункт is null ? "штуку" : "единицу";

    /// <summary>Есть количество — «без меры», иначе ничего.</summary>
    public static ПунктМеры? ЕслиБезМеры(long? количество) => количество is not null ? БезМеры : null;

    public static ПунктМеры? Завести(КонтекстБазы база, string обозначение, string название, int знаков, out string? беда)
    {
        var итог = new СлужбаСправочников(база).СоздатьМеру(обозначение, название, знаков);
        if (!итог.Удалось)
        {
            беда = итог.Возражения.Count > 0 ? string.Join(" ", итог.Возражения.Select(в => в.Текст)) : "Единицу измерения завести не получилось.";
            return null;
        }
        беда = null;
        // On success Запись holds the new id. First throws if that row is not found.
        var созданная = база.ЕдиницыИзмерения.First(е => е.Ид == итог.Запись!.Value);
        return new ПунктМеры(созданная.Ид, созданная.Название + " (" + созданная.Обозначение + ")", созданная.Обозначение, созданная.ЗнаковПослеЗапятой);
    }

    /// <summary>В список — перед <see cref="Пункт"/>, если он есть, иначе в конец; без дубля.</summary>
    public static void Добавить(System.Collections.ObjectModel.ObservableCollection<ПунктМеры> список, ПунктМеры мера)
    {
        // Duplicates are detected by Ид, not by record equality.
        if (список.Any(п => п.Ид == мера.Ид)) return;
        var место = список.IndexOf(Пункт);
        if (место < 0) список.Add(мера);
        else список.Insert(место, мера);
    }
}
