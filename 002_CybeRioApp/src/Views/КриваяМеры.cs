using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// График устойчивости «Меры»: по вертикали — месяцы жизни при заданном падении дохода, по горизонтали — само падение. Верхняя черта — два года: всё, что дальше, уходит за неё. Между соседними мерами с разными тратами — полупрозрачная складка.
///
/// Рисуется сам; кисти задаются снаружи, без них — серый и чёрный.
public sealed class КриваяМеры : Control
{
	public static readonly StyledProperty<КартинаМеры?> КартинаProperty =
		AvaloniaProperty.Register<КриваяМеры, КартинаМеры?>(nameof(Картина));

	/// На каком падении дохода наведён курсор, в процентах. −1 — курсор не над графиком.
	public static readonly StyledProperty<double> НаведеноProperty =
		AvaloniaProperty.Register<КриваяМеры, double>(nameof(Наведено),
			defaultValue: -1d, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

	public static readonly StyledProperty<IBrush?> КистьТекстаProperty =
		AvaloniaProperty.Register<КриваяМеры, IBrush?>(nameof(КистьТекста));

	public static readonly StyledProperty<IBrush?> КистьСлабаяProperty =
		AvaloniaProperty.Register<КриваяМеры, IBrush?>(nameof(КистьСлабая));

	public static readonly StyledProperty<IBrush?> КистьЧертыProperty =
		AvaloniaProperty.Register<КриваяМеры, IBrush?>(nameof(КистьЧерты));

	public static readonly StyledProperty<IBrush?> КистьПанелиProperty =
		AvaloniaProperty.Register<КриваяМеры, IBrush?>(nameof(КистьПанели));

	static КриваяМеры()
	{
		AffectsRender<КриваяМеры>(КартинаProperty, НаведеноProperty, КистьТекстаProperty, КистьСлабаяProperty, КистьЧертыProperty, КистьПанелиProperty);
	}

	const int Точек = 400;
	const double Справа = 96; // правая подпись с самой узкой мерой
	const double Сверху = 26; // верхняя подпись
	const double Снизу = 46;
	const double Слева = 40;

	static readonly Typeface Шрифт = new("Segoe UI Variable Text, Segoe UI, Inter");
	static readonly Typeface Жирный = new("Segoe UI Variable Text, Segoe UI, Inter", weight: Avalonia.Media.FontWeight.SemiBold);
	static readonly System.Globalization.CultureInfo Ру =
		System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

	public КартинаМеры? Картина { get => GetValue(КартинаProperty); set => SetValue(КартинаProperty, value); }
	public double Наведено { get => GetValue(НаведеноProperty); set => SetValue(НаведеноProperty, value); }
	public IBrush? КистьТекста { get => GetValue(КистьТекстаProperty); set => SetValue(КистьТекстаProperty, value); }
	public IBrush? КистьСлабая { get => GetValue(КистьСлабаяProperty); set => SetValue(КистьСлабаяProperty, value); }
	public IBrush? КистьЧерты { get => GetValue(КистьЧертыProperty); set => SetValue(КистьЧертыProperty, value); }
	public IBrush? КистьПанели { get => GetValue(КистьПанелиProperty); set => SetValue(КистьПанелиProperty, value); }

	protected override Size MeasureOverride(Size доступно)
	{
		// Без ограничений — 640×340; по высоте не ниже 240.
		double ш = double.IsInfinity(доступно.Width) ? 640 : доступно.Width;
		// A height below 240 would leave too little room between the top and bottom captions, so
		// it is raised to this minimum.
		double в = double.IsInfinity(доступно.Height) ? 340 : Math.Max(240, доступно.Height);
		return new Size(ш, в);
	}

	/// <summary>
	/// The field never falls below 60×60, so X and Y keep a positive scale even when the control is
	/// smaller than its margins.
	/// </summary>
	Rect Поле() => new(Слева, Сверху, Math.Max(60, Bounds.Width - Слева - Справа),
		Math.Max(60, Bounds.Height - Сверху - Снизу));

	static double X(Rect поле, double доля) => поле.Left + поле.Width * доля;

	/// Месяцы — линейно до двух лет на высоту поля; всё, что дальше, уходит за верхнюю черту.
	static double Y(Rect поле, decimal? месяцев)
	{
		// A null month count is drawn as 60, the same as anything past 60; at 24 months the point
		// sits exactly on the top line, and values above 24 land above the plot area, which the
		// clip in Render cuts off.
		double м = Math.Min((double)(месяцев ?? 60), 60);
		return поле.Bottom - поле.Height * м / 24;
	}

	protected override void OnPointerMoved(Avalonia.Input.PointerEventArgs событие)
	{
		base.OnPointerMoved(событие);
		var поле = Поле();
		var точка = событие.GetPosition(this);
		// Довольно близко к полю — с небольшим запасом по краям.
		if (Картина is null || точка.X < поле.Left - 6 || точка.X > поле.Right + 6 || точка.Y < поле.Top - 10 || точка.Y > поле.Bottom + 10)
			Наведено = -1;
		else
			Наведено = Math.Clamp(Math.Round((точка.X - поле.Left) / поле.Width * 100), 0, 100);
	}

	protected override void OnPointerExited(Avalonia.Input.PointerEventArgs событие)
	{
		base.OnPointerExited(событие);
		Наведено = -1;
	}

	public override void Render(DrawingContext холст)
	{
		var картина = Картина;
		// With no lines there is nothing to scale against, so the whole chart, grid included, is
		// skipped.
		if (картина is null || картина.Линии is null || картина.Линии.Count == 0) return;

		var поле = Поле();
		IBrush слабая = КистьСлабая ?? Brushes.Gray;
		IBrush текст = КистьТекста ?? Brushes.Black;
		// Сплошные цвета кистей — для полупрозрачных производных от них.
		Color слабаяЦвет = слабая is ISolidColorBrush сб ? сб.Color : Colors.Gray;
		Color текстЦвет = текст is ISolidColorBrush сб2 ? сб2.Color : Colors.Black;
		// By default the grid uses the weak colour at an alpha of 48 out of 255.
		var черта = КистьЧерты ?? new SolidColorBrush(Color.FromArgb(48, слабаяЦвет.R, слабаяЦвет.G, слабаяЦвет.B));
		var линияСетки = new Pen(черта);

		// Сетка: месяцы слева на каждые полгода.
		for (int м = 0; м <= 24; м += 6)
		{
			double y = Y(поле, м);
			холст.DrawLine(линияСетки, new Point(поле.Left, y), new Point(поле.Right, y));
			var метка = Текст(м.ToString(Ру), 10.5, слабая);
			холст.DrawText(метка, new Point(поле.Left - 8 - метка.Width, y - метка.Height / 2));
		}
		// Верхняя черта — и подпись, чтобы не угадывать.
		var много = Текст("мес.", 10.5, слабая);
		холст.DrawText(много, new Point(поле.Left - 8 - много.Width, поле.Top - много.Height - 6));
		var выше = Текст("выше — больше двух лет", 10.5, слабая);
		холст.DrawText(выше, new Point(поле.Right - выше.Width, поле.Top - выше.Height - 4));

		// Легенда — над полем, до верхней подписи. То, что не помещается, не рисуется:
		// обрезанная на полуслове подпись страшнее отсутствующей.
		Легенда(холст, картина, поле, доКуда: поле.Right - выше.Width - 16, текст, слабая);

		// Падение дохода внизу, по процентам и словами.
		for (int п = 0; п <= 100; п += 20)
		{
			var подпись = Текст(п == 0 ? "0" : "−" + п + "\u00A0%", 10.5, слабая);
			холст.DrawText(подпись, new Point(X(поле, п / 100.0) - подпись.Width / 2, поле.Bottom + 6));
		}
		var насколько = Текст("падение дохода", 10.5, слабая);
		холст.DrawText(насколько, new Point(поле.Left, поле.Bottom + 24));

		// Кривые.
		var точки = картина.Линии.Select(л => Enumerable.Range(0, Точек + 1)
			.Select(i => new Point(X(поле, i / (double)Точек), Y(поле, картина.Месяцев(л, (decimal)i / Точек)))).ToList()).ToList();
		// Складка — между соседними мерами с разными тратами, цветом верхней из двух.
		using (холст.PushClip(new Rect(поле.Left, поле.Top, поле.Width + 1, поле.Height + 1)))
		{
			for (int к = 1; к < картина.Линии.Count; к++)
			{
				// Neighbouring plans with equal spending get no fold, because the area between
				// their curves would carry no meaning.
				if (картина.Линии[к].Траты == картина.Линии[к - 1].Траты)
					continue;
				var цвет = картина.Линии[к].Цвет;
				var складка = new StreamGeometry();
				using (var гс = складка.Open())
				{
					гс.BeginFigure(точки[к][0], isFilled: true);
					foreach (var т in точки[к].Skip(1)) гс.LineTo(т);
					// The lower neighbour is walked backwards so that the outline closes into a
					// single band between the two curves instead of crossing itself.
					for (int i = точки[к - 1].Count - 1; i >= 0; i--) гс.LineTo(точки[к - 1][i]);
					гс.EndFigure(true);
				}
				холст.DrawGeometry(new SolidColorBrush(Color.FromArgb(60, цвет.R, цвет.G, цвет.B)), null, складка);
			}

			for (int к = 0; к < картина.Линии.Count; к++)
			{
				var линия = картина.Линии[к];
				var цвет = линия.Цвет;
				Pen перо;
				if (линия.КакЖили)
					перо = new Pen(текст, 2.2, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
				else if (линия.Первая)
					перо = new Pen(new SolidColorBrush(цвет), 2.2,
						new DashStyle([3, 2], 0), PenLineCap.Flat, PenLineJoin.Round);
				else
					перо = new Pen(new SolidColorBrush(Color.FromArgb(176, цвет.R, цвет.G, цвет.B)), 1.1, lineJoin: PenLineJoin.Round);
				var ломаная = new StreamGeometry();
				using (var гс = ломаная.Open())
				{
					гс.BeginFigure(точки[к][0], isFilled: false);
					foreach (var т in точки[к].Skip(1)) гс.LineTo(т);
					гс.EndFigure(false);
				}
				холст.DrawGeometry(null, перо, ломаная);
			}
		}

		// Границы мер — пунктирные вертикали, слева направо. Подпись у вертикали, стоящей ближе 64
		// к предыдущей подписанной, не рисуется, чтобы подписи не наезжали друг на друга.
		var метки = картина.Линии.Where(л => (л.КакЖили || л.Первая) && л.Граница is not null).ToList();
		double? прежняя = null;
		foreach (var метка in метки.OrderBy(л => л.Граница))
		{
			// Only lines that are the actual one or the first plan get a dashed boundary, and only
			// when there is income to fall: without it Граница is null and no boundary is drawn.
			double y = X(поле, (double)метка.Граница!);
			Color цветМетки = метка.КакЖили ? текстЦвет : метка.Цвет;
			// Тонкий донный — чтобы было видно, до какого падения смысл ещё сохраняется, а дальше жизнь
			// уже не должна разворачиваться по нему.
			холст.DrawLine(new Pen(new SolidColorBrush(Color.FromArgb(192, цветМетки.R, цветМетки.G, цветМетки.B)),
				1, dashStyle: new DashStyle([1.5, 3], 0)), new Point(y, поле.Top), new Point(y, поле.Bottom));
			// Every dashed boundary is still drawn; only its caption is skipped when it falls
			// within 64 pixels of the last caption that was actually drawn.
			if (прежняя is { } п && y - п < 64)
				continue;
			var подпись = Текст("граница", 10.5, слабая);
			// The caption is pulled left so it never runs past the right edge of the field.
			холст.DrawText(подпись, new Point(Math.Min(y + 4, поле.Right - подпись.Width), поле.Bottom - подпись.Height - 4));
			прежняя = y;
		}

		// Подписи справа — сколько месяцев при полной потере дохода. Идут снизу вверх, и каждая
		// поднимается над предыдущей, если иначе наложилась бы на неё.
		var прибывающие = картина.Линии.Where(л => л.КакЖили || л.Первая)
			.Select(л => (Линия: л, Конец: картина.Месяцев(л, 1m)))
			.OrderByDescending(п => Y(поле, п.Конец)).ToList();
		double раньше = double.MaxValue;
		foreach (var (линия, конец) in прибывающие)
		{
			string короткое = Коротко(конец);
			var подпись = Текст(короткое, 11.5, линия.КакЖили ? текст : new SolidColorBrush(линия.Цвет), жирно: true);
			// A null or over-24 end value is pinned to the top line so the label stays beside the
			// plot; Clamp keeps it inside the field's vertical range before centring on the text
			// height.
			double y = Math.Clamp(Y(поле, Math.Min(конец ?? 24, 24)), поле.Top, поле.Bottom) - подпись.Height / 2;
			// Labels are placed in order of falling Y, so each one must sit at least its own
			// height plus one pixel above the previous; otherwise two plans with close end values
			// would overprint.
			y = Math.Min(y, раньше - подпись.Height - 1);
			холст.DrawText(подпись, new Point(поле.Right + 8, y));
			раньше = y;
		}

		// Наведение рисуется последним, поверх всего.
		if (Наведено >= 0)
			Наведение(холст, поле, картина, Наведено / 100.0, текст, слабая);
	}

	/// Вертикаль на выбранном падении дохода, точки на кривых, пока те не ушли за два года, и ярлык: падение и по строке на каждую меру словами.
	/// Ярлык ставится справа от курсора, а если там не помещается — слева.
	void Наведение(DrawingContext холст, Rect поле, КартинаМеры картина, double доля, IBrush текст, IBrush слабая)
	{
		double x = X(поле, доля);
		холст.DrawLine(new Pen(слабая), new Point(x, поле.Top), new Point(x, поле.Bottom));

		IBrush фон = КистьПанели ?? Brushes.White;
		foreach (var линия in картина.Линии)
		{
			var точка = картина.Месяцев(линия, (decimal)доля);
			// Points are drawn only for curves still at or below two years. A curve with no value
			// at this drop gets no point.
			if (точка is not { } t || t > 24) continue;
			IBrush кисть = линия.КакЖили ? текст : new SolidColorBrush(линия.Цвет);
			холст.DrawEllipse(кисть, new Pen(фон, 2), new Point(x, Y(поле, t)), 4.5, 4.5);
		}

		int процент = (int)Math.Round(доля * 100);
		var строки = new List<(Color? Точка, FormattedText Текст)>
		{
			(null, Текст(процент == 0 ? "Доход как есть" : $"Доход −{процент}\u00A0%", 12, слабая)),
		};
		Color текстЦвет = текст is ISolidColorBrush тц ? тц.Color : Colors.Black;
		// Rows are listed in reverse order of the lines, so the last line in the picture comes
		// first in the tooltip.
		foreach (var линия in картина.Линии.Reverse())
			строки.Add((линия.КакЖили ? текстЦвет : линия.Цвет,
				Текст(линия.Имя + " — " + МераПрочности.Словами(картина.Месяцев(линия, (decimal)доля)), 12, текст)));

		double ширина = строки.Max(с => с.Текст.Width + (с.Точка is null ? 0 : 16)) + 20;
		double высота = строки.Sum(с => с.Текст.Height + 3) + 14;
		double dx = x + 14;
		// The tooltip is flipped to the left when it would reach within 2 pixels of the control's
		// right edge; Math.Max below then stops it from going past the left edge.
		if (dx + ширина > Bounds.Width - 2) dx = x - 14 - ширина;
		var ярлык = new Rect(Math.Max(2, dx), поле.Top + 6, ширина, высота);
		холст.DrawRectangle(фон, new Pen(КистьЧерты ?? слабая), ярлык, 6, 6);
		double ty = ярлык.Top + 8;
		foreach (var (точка, подпись) in строки)
		{
			double cx = ярлык.Left + 10;
			if (точка is { } цвет)
			{
				холст.DrawRectangle(new SolidColorBrush(цвет), null, new Rect(cx, ty + подпись.Height / 2 - 4, 8, 8), 2, 2);
				cx += 16;
			}
			холст.DrawText(подпись, new Point(cx, ty));
			ty += подпись.Height + 3;
		}
	}

	/// Легенда над полем, от левой оси; то, что не помещается до «доКуда», не рисуется.
	static void Легенда(DrawingContext холст, КартинаМеры картина, Rect поле, double доКуда, IBrush текст, IBrush слабая)
	{
		double y = поле.Top - 14;
		double ш = поле.Left + 2;
		var элементы = new List<(Action<double> Рисовать, double Ширина, string Подпись)>();

		var каждый = картина.Линии.FirstOrDefault(л => л.КакЖили);
		if (каждый is not null)
			элементы.Add(((double x0) => холст.DrawLine(new Pen(текст, 2.2), new Point(x0, y), new Point(x0 + 18, y)), 18, "как жили"));
		var первый = картина.Линии.FirstOrDefault(л => л.Первая);
		if (первый is not null)
			элементы.Add(((double x0) => холст.DrawLine(new Pen(new SolidColorBrush(первый.Цвет), 2.2,
				new DashStyle([3, 2], 0), PenLineCap.Flat), new Point(x0, y), new Point(x0 + 18, y)), 18, первый.Имя));

		// Skip(1) with the index i compares each line with the one before it, so this collects the
		// same colours, in the same order, as the folds drawn in Render.
		var полосы = картина.Линии.Skip(1).Where((л, i) => л.Траты != картина.Линии[i].Траты)
			.Select(л => л.Цвет).ToList();
		if (полосы.Count > 0)
			элементы.Add(((double x0) =>
			{
				for (int i = 0; i < полосы.Count; i++)
					холст.DrawRectangle(new SolidColorBrush(Color.FromArgb(112, полосы[i].R, полосы[i].G, полосы[i].B)),
						null, new Rect(x0 + i * 10, y - 4, 8, 8), 2, 2);
			}, полосы.Count * 10 - 2, "гибкость смыслов"));

		if (картина.Линии.Any(л => л.КакЖили))
			элементы.Add(((double x0) =>
			{
				var линия = new Pen(слабая) { DashStyle = new DashStyle([1.5, 3], 0) };
				холст.DrawLine(линия, new Point(x0 + 4, y - 6), new Point(x0 + 4, y + 6));
			}, 8, "граница меры"));

		foreach (var (рисовать, ширина, подпись) in элементы)
		{
			var текстТок = Текст(подпись, 11, слабая);
			// Drawing stops at the first item that does not fit, so the items after it are dropped
			// as well, even short ones that might have fitted.
			if (ш + ширина + 6 + текстТок.Width > доКуда) return;
			рисовать(ш);
			холст.DrawText(текстТок, new Point(ш + ширина + 6, y - текстТок.Height / 2));
			// Each item takes its mark width, plus 6 pixels of gap, plus the label width, plus 18
			// pixels of spacing before the next one.
			ш += ширина + 6 + текстТок.Width + 18;
		}
	}

	/// Коротко и по-русски: «12,5 мес.» и «> 2 лет», либо «не тратится».
	static string Коротко(decimal? месяцев)
	{
		if (месяцев is not { } м) return "не тратится";
		if (м > 24) return "> 2 лет";
		return м.ToString("0.0", Ру) + "\u00A0мес.";
	}

	static FormattedText Текст(string текст, double размер, IBrush? кисть, bool жирно = false) =>
		new(текст, Ру, FlowDirection.LeftToRight, жирно ? Жирный : Шрифт, размер, кисть ?? Brushes.Gray);
}
