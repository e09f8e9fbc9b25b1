namespace CybeRio.App.ViewModels;

/// Операция и подпись к ней.
public sealed record ПоследняяЗапись(Guid ОперацияИд, string Что, string Подробно)
{
    /// <summary>
    /// Text for showing the operation as a single line.
    /// </summary>
    public string Подпись => Что + "  ·  " + Подробно;
}
