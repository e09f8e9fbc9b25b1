namespace CybeRio.Data.Импорт;

/// <summary>
/// Импорт операций из старой базы.
/// </summary>
public static partial class ИмпортСтаройБазы
{
    /// <summary>
    /// Prefix marking records imported from the old database; ends with a colon.
    /// </summary>
    public const string ОткудаHom = "hom:";
}
