using Avalonia.Data.Converters;
using CybeRio.Core;

namespace CybeRio.App.Views;

public partial class РазделОтчёта
{
    /// <summary>Сумма статьи потока (в копейках) — текстом, как везде в отчётах.</summary>
    public static IValueConverter Сумма { get; } = new FuncValueConverter<long, string>(с => Деньги.Показать(с));
}
