namespace CybeRio.App.Views;

/// <summary>Выполнение обновления: программа закрывается, чтобы встала новая версия.</summary>
public static class ОбновлениеВыполнение
{
    /// <summary>Программа уходит на обновление — закрытие выбора базы её не завершает.</summary>
    public static bool УходимНаОбновление { get; set; }
}
