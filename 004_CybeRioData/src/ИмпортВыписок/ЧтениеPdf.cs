using UglyToad.PdfPig;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>Строки страниц PDF через PdfPig: слова одной высоты — одна строка, сверху вниз, слева направо.</summary>
public static class ЧтениеPdf
{
    /// <summary>Насколько (в пунктах) могут расходиться базовые линии слов одной строки.</summary>
    private const double ДопускСтроки = 2.5;

    /// <summary>Строки страниц файла; <paramref name="страниц"/> — сколько первых страниц читать (null — все).</summary>
    public static List<List<СтрокаPdf>> Страницы(string путь, int? страниц = null)
    {
        using var документ = PdfDocument.Open(путь);
        var итог = new List<List<СтрокаPdf>>();
        int всего = Math.Min(документ.NumberOfPages, страниц ?? int.MaxValue);
        for (int номер = 1; номер <= всего; номер++)
        {
            var строки = new List<(double Y, List<СловоPdf> Слова)>();
            // Строка — по базовой линии: буквы с хвостом вниз («р», «у») не уводят слово в другую строку.
            foreach (var слово in документ.GetPage(номер).GetWords()
                         .OrderByDescending(с => с.Letters[0].StartBaseLine.Y).ThenBy(с => с.BoundingBox.Left))
            {
                double низ = слово.Letters[0].StartBaseLine.Y;
                if (строки.Count == 0 || строки[^1].Y - низ > ДопускСтроки) строки.Add((низ, []));
                строки[^1].Слова.Add(new СловоPdf(слово.Text, слово.BoundingBox.Left, слово.BoundingBox.Right));
            }
            итог.Add(строки.Select(с => new СтрокаPdf(с.Y, с.Слова.OrderBy(сл => сл.Лево).ToList())).ToList());
        }
        return итог;
    }

    /// <summary>Текст первых <paramref name="страниц"/> страниц — строка за строкой.</summary>
    public static string Начало(List<List<СтрокаPdf>> страницы, int страниц) =>
        string.Join("\n", страницы.Take(страниц).SelectMany(с => с).Select(с => с.Текст));
}
