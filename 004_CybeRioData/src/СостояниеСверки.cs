namespace CybeRio.Data;

/// <summary>
/// <para type="summary">Остаток по счёту против расчётного остатка на дату.</para>
/// </summary>
/// <param name="Дата">
/// <para type="element">Дата, на которую сравниваются остатки.</para>
/// </param>
/// <param name="Остаток">
/// <para type="element">Остаток по счёту.</para>
/// </param>
/// <param name="РасчётныйНаДату">
/// <para type="element">Расчётный остаток на дату.</para>
/// </param>
public sealed record СостояниеСверки(DateOnly Дата, long Остаток, long РасчётныйНаДату)
{
    /// <summary>
    /// <para type="summary">Не совпадает ли остаток по счёту с расчётным.</para>
    /// </summary>
    public bool Нарушена => Остаток != РасчётныйНаДату;
}
