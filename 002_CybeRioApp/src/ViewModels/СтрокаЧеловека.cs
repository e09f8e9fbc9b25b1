using Avalonia.Media.Imaging;

namespace CybeRio.App.ViewModels;

/// <summary>Строка человека: то, что показывает список, — снимок на момент
/// показа.</summary>
public sealed record СтрокаЧеловека(
    Guid Ид,
    string Название,
    string Буква,
    string Цвет,
    string О,
    string Срок,
    Data.ТонСрока Тон,
    bool Архивный,
    Avalonia.Media.Imaging.Bitmap? Фото = null)
{
    /// <summary>Срок подошёл.</summary>
    public bool Пора => Тон == Data.ТонСрока.Пора;

    /// <summary>Срок скоро.</summary>
    public bool Скоро => Тон == Data.ТонСрока.Скоро;

    /// <summary>У человека есть срок.</summary>
    public bool ЕстьСрок => Срок.Length > 0;

    /// <summary>Кисть цвета для значка в списке.</summary>
    public Avalonia.Media.IBrush Кисть => СемьяМодель.Кисть(Цвет);
}
