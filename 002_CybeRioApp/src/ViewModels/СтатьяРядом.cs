using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;

namespace CybeRio.App.ViewModels;

/// <summary>Статья которую можно отметить — всё сравнение «рядом» по ним</summary>
public sealed class СтатьяРядом : ObservableObject
{
    private readonly Action<СтатьяРядом, bool> _переключить;
    private bool _вкл;
    private IBrush _кисть;
    private bool _видна = true;
    private bool _можноОтметить = true;

    public СтатьяРядом(Guid ид, string название, string путь, int уровень, ТипСтатьи тип,
        bool папка, bool естьЗаписи, string свойЦвет, Action<СтатьяРядом, bool> переключить)
    {
        Ид = ид; Название = название; Путь = путь; Уровень = уровень; Тип = тип;
        Папка = папка; ЕстьЗаписи = естьЗаписи; СвойЦвет = свойЦвет; _переключить = переключить;
    }

    public Guid Ид { get; }
    public string Название { get; }
    public string Путь { get; }
    public int Уровень { get; }
    public ТипСтатьи Тип { get; }
    public bool Папка { get; }

    /// <summary>Цвет, приписанный статье</summary>
    public string СвойЦвет { get; }

    public bool ЕстьЗаписи { get; }
    /// <summary>
    /// Articles with no records for the chosen time are drawn at 0.55 opacity but can still be
    /// ticked.
    /// </summary>
    public double Прозрачность => ЕстьЗаписи ? 1.0 : 0.55;
    /// <summary>
    /// Each tree level indents by 16, e.g. level 2 gives a left margin of 32.
    /// </summary>
    public Avalonia.Thickness Отступ => new(Уровень * 16, 0, 0, 0);
    public FontWeight Жирность => Папка ? FontWeight.SemiBold : FontWeight.Normal;
    public string Подсказка => Путь + (Папка ? " — папка: вся ветвь вместе" : "")
        + (ЕстьЗаписи ? "" : "\nЗа выбранное время записей нет")
        + (МожноОтметить ? "" : "\nОтмечено уже восемь статей — больше цвета не различить. Снимите галку с другой");

    public bool Вкл
    {
        get => _вкл;
        set
        {
            if (_вкл == value) return;
            _вкл = value;
            OnPropertyChanged();
            // The owner's callback runs after the new value is stored and announced, so it sees
            // Вкл already changed; an unchanged value returns early and never calls it.
            _переключить(this, value);
        }
    }

    /// <summary>Поставить отметку без обратного вызова</summary>
    internal void Поставить(bool вкл) => SetProperty(ref _вкл, вкл, nameof(Вкл));

    /// <summary>Кисть цвета статьи</summary>
    public IBrush Кисть
    {
        get => _кисть;
        // ЕстьКисть is computed from _кисть, so it is raised by hand whenever the brush actually
        // changes.
        internal set { if (SetProperty(ref _кисть, value)) OnPropertyChanged(nameof(ЕстьКисть)); }
    }
    public bool ЕстьКисть => _кисть is not null;

    /// <summary>Видимость в списке — скрытие галку не снимает</summary>
    public bool Видна { get => _видна; internal set => SetProperty(ref _видна, value); }

    /// <summary>Восемь цветов и больше — статью отметить нельзя, цвета кончились</summary>
    public bool МожноОтметить
    {
        get => _можноОтметить;
        // Подсказка depends on МожноОтметить but has no backing field, so it is raised by hand.
        internal set { if (SetProperty(ref _можноОтметить, value)) OnPropertyChanged(nameof(Подсказка)); }
    }
}

/// <summary>Колонка таблицы — статья или ветка целиком + цвет её графика</summary>
public sealed record КолонкаРядом(Guid Ид, string Название, string Путь, IBrush Кисть);

/// <summary>Клетка таблицы — значение за период по строке и колонке</summary>
public sealed record КлеткаРядом(string Текст, bool Минус, Guid СтатьяИд, int Период, string Подсказка)
{
    /// <summary>Период задан — клетку можно нажать и перейти в операции</summary>
    public bool Переход => Период >= 0;
}

/// <summary>Строка таблицы — период и всё по колонкам за него</summary>
public sealed record СтрокаРядом(string Период, string Пометка, bool Идёт, IReadOnlyList<КлеткаРядом> Клетки)
{
    /// <summary>
    /// Пометка must not be null, since Length is read directly.
    /// </summary>
    public bool ЕстьПометка => Пометка.Length > 0;
}
