namespace CybeRio.Data.ИмпортВыписок;
public sealed record СловоPdf(string Текст, double Лево, double Право);
public sealed record СтрокаPdf(double Y, IReadOnlyList<СловоPdf> Слова)
{
    /// <summary>
    /// Joins with single spaces; the Лево/Право gaps between words are dropped.
    /// </summary>
    public string Текст =>
        string.Join(" ", Слова.Select(с => с.Текст));
}
