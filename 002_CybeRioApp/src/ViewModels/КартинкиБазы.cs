/*
 * Keeps a fixed library of presets, each pairing a name, a background colour in hex and an icon
 * looked up in Значки when the class is first initialised. Нарисовать turns one preset into a
 * 256-pixel square PNG. It fills a transparent bitmap with a rounded tile in the preset colour,
 * then scales the icon's path into the central 60% of the tile and draws it in white. Any failure
 * along the way returns an empty byte array instead of throwing.
 */
using SkiaSharp;

namespace CybeRio.App.ViewModels;

/// <summary>Картинка базы — значок на цветной плашке. Рисуется штатными
/// фигурами из <see cref="Значки"/> средствами SkiaSharp.</summary>
public static class КартинкиБазы
{
	/// <summary>Сторона картинки, пикселей.</summary>
	public const int Сторона = 256;

	/// <summary>Готовый набор: название пресета, цвет плашки и штатный значок
	/// той же темы.</summary>
	public sealed record Пресет(string Название, string Фон, Значок Значок);

	/// <summary>
	/// Used inside the static initializer of Все, so a code missing from its set makes the first
	/// use of the class fail with a TypeInitializationException.
	/// </summary>
	private static Значок Из(IReadOnlyList<Значок> набор, string код) =>
		Значки.Найти(набор, код) ?? throw new InvalidOperationException($"Нет значка {код}");

	/// <summary>Библиотека пресетов — штатные значки статей и счетов.</summary>
	public static IReadOnlyList<Пресет> Все { get; } =
	[
		new Пресет("Дом", "#3F6B4A", Из(Значки.Статьи, "home")),
		new Пресет("Семья", "#8A5A3E", Из(Значки.Статьи, "family")),
		new Пресет("Копилка", "#B0883A", Из(Значки.Счета, "piggy")),
		new Пресет("Кошелёк", "#6B6B3E", Из(Значки.Счета, "wallet")),
		new Пресет("Машина", "#3E6B8A", Из(Значки.Счета, "car")),
		new Пресет("Путешествия", "#2F7F8A", Из(Значки.Статьи, "travel")),
		new Пресет("Дача", "#5E7F3A", Из(Значки.Статьи, "garden")),
		new Пресет("Своё дело", "#55516E", Из(Значки.Счета, "business")),
		new Пресет("Здоровье", "#A0453E", Из(Значки.Статьи, "health")),
		new Пресет("Учёба", "#4E5F8A", Из(Значки.Статьи, "study")),
		new Пресет("Банк", "#3E5F6B", Из(Значки.Счета, "bank")),
		new Пресет("Подарки", "#8A3E6B", Из(Значки.Статьи, "gift")),
		new Пресет("Животные", "#7A5C3A", Из(Значки.Статьи, "pet")),
		new Пресет("Детство", "#C46A5A", Из(Значки.Статьи, "kids")),
		new Пресет("Свадьба", "#B04A6E", Из(Значки.Статьи, "flowers")),
		new Пресет("Спорт", "#2F6F5F", Из(Значки.Статьи, "sport")),
		new Пресет("Ремонт", "#8A6A2A", Из(Значки.Статьи, "tools")),
		new Пресет("Хобби", "#6E4A8A", Из(Значки.Статьи, "hobby"))
	];

	/// <summary>Рисует значок пресета на плашке и возвращает PNG-байты.</summary>
	public static byte[] Нарисовать(Пресет пресет)
	{
		// Любая ошибка — рисование, разбор путей, кодирование — даёт пустой
		// результат.
		try
		{
			using var bitmap = new SKBitmap(Сторона, Сторона, SKColorType.Rgba8888, SKAlphaType.Premul);
			using var canvas = new SKCanvas(bitmap);
			canvas.Clear(SKColors.Transparent);
			using (var фон = new SKPaint
				{
					Color = SKColor.Parse(пресет.Фон),
					IsAntialias = true,
					Style = SKPaintStyle.Fill
				})
			{
				// The corner radius of 40.96 is 16% of the 256-pixel side.
				canvas.DrawRoundRect(new SKRect(0, 0, Сторона, Сторона), 40.96f, 40.96f, фон);
			}

			// Значок — белые фигуры поверх плашки.
			var значок = пресет.Значок;
			// If the path data cannot be parsed, an empty path draws nothing, but the tile is
			// still encoded and returned.
			using var путь = SKPath.ParseSvgPathData(значок.Контур) ?? new SKPath();
			// Worked example: размер is 153.6 and сдвиг is 51.2. With a Холст of 24, масштаб is
			// 6.4.
			const float размер = Сторона * 0.6f;
			var масштаб = (float)(размер / значок.Холст);
			var сдвиг = (Сторона - размер) / 2f;
			// Order matters: points are first shifted by the icon's own offset in icon units, then
			// scaled, then moved 51.2 pixels in on each axis so the icon sits centred.
			var матрица = SKMatrix.CreateTranslation((float)значок.СдвигX, (float)значок.СдвигY)
				.PostConcat(SKMatrix.CreateScale(масштаб, масштаб))
				.PostConcat(SKMatrix.CreateTranslation(сдвиг, сдвиг));
			путь.Transform(ref матрица);
			using (var краска = new SKPaint { Color = SKColors.White, IsAntialias = true })
			{
				краска.Style = значок.Заливка ? SKPaintStyle.Fill : SKPaintStyle.Stroke;
				// Thickness is in icon units and is scaled like the path, so a thickness of 2 on a
				// 24-unit canvas becomes 12.8 pixels.
				краска.StrokeWidth = (float)(значок.Толщина * масштаб);
				краска.StrokeCap = SKStrokeCap.Round;
				краска.StrokeJoin = SKStrokeJoin.Round;
				canvas.DrawPath(путь, краска);
			}

			using var image = SKImage.FromBitmap(bitmap);
			using var data = image.Encode(SKEncodedImageFormat.Png, 100);
			using var stream = new MemoryStream();
			data.SaveTo(stream);
			return stream.ToArray();
		}
		catch
		{
			// The failure result is an empty array, never null, so callers can check its length.
			return [];
		}
	}
}
