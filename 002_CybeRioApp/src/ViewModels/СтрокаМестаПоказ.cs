using Avalonia.Media.Imaging;

namespace CybeRio.App.ViewModels;

/// <summary>Строка раскладки по местам: место, остаток, значок места или картинка товара.</summary>
public sealed record СтрокаМестаПоказ(string Место, string Остаток, Значок? Значок = null, Bitmap? Картинка = null)
{
    /// <summary>Картинка есть.</summary>
    public bool ЕстьКартинка => Картинка is not null;

    /// <summary>Нет картинки, а значок есть.</summary>
    public bool ЕстьЗначок => Значок is not null && Картинка is null;
}
