using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CybeRio.App.ViewModels;

/// <summary>Пункт дерева в подборе (статья, счёт, проект, товар): имя, путь предков через « · », уровень.</summary>
public interface IПунктДерева
{
    Guid Ид { get; }
    string Название { get; }
    /// <summary>Предки через « · »; у корня пусто.</summary>
    string Путь { get; }
    Значок? Значок { get; }
    int Уровень { get; }
    /// <summary>Есть ли у пункта вложенные.</summary>
    bool Ветка => false;
    /// <summary>Имя с путём: «Еда · Молочное · Сыр».</summary>
    string Полное => Путь.Length == 0 ? Название : Путь + " · " + Название;
    /// <summary>Ветка свёрнута в подборе; помнится за самим пунктом, без оповещения.</summary>
    bool Свёрнута
    {
        get => _свёрнутые.TryGetValue(this, out _);
        set { if (value) _свёрнутые.AddOrUpdate(this, this); else _свёрнутые.Remove(this); }
    }
    private static readonly ConditionalWeakTable<IПунктДерева, object> _свёрнутые = new();
}

/// <summary>Куда ляжет перетаскиваемый узел относительно того, над которым он висит.</summary>
public enum ЦельБроска
{
    Нет,
    Перед,
    Внутрь,
    После,
    /// <summary>То же, что «Нет»: бросить некуда.</summary>
    Нигде = Нет,
}

/// <summary>Узел дерева, который можно перетаскивать: подсвечивает, куда ляжет брошенный.</summary>
public interface IУзелДерева
{
    Guid Ид { get; }
    ЦельБроска Цель { get; set; }
    /// <summary>Можно ли положить узел внутрь этого.</summary>
    bool ПринимаетВнутрь { get; }
}

/// <summary>Карточка с полем суммы, где можно набрать выражение (340+128*2) и посчитать его.</summary>
public interface IПолеСуммы
{
    bool ЕстьЧтоСчитать { get; }
    int Знаков { get; }
    bool ФокусСюда { get; }
    bool ВыделитьСумму => false;
    bool ПосчитатьВПоле();
}

/// <summary>Списки раздела «Справочники».</summary>
public enum ВидСправочника
{
    Единицы,
    Меры,
    Магазины,
    Контакты,
    Участники,
}

/// <summary>Список, который заменяют целиком одним оповещением (а не по строке), чтобы длинный список не мигал.</summary>
public sealed class ЗаменяемаяКоллекция<T> : ObservableCollection<T>
{
    public void Заменить(IEnumerable<T> новые)
    {
        Items.Clear();
        foreach (var строка in новые) Items.Add(строка);
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
