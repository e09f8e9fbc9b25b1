/*
 * Builds one row of the «Сроки» section in code: a Border with the "строка" class holding a
 * five-column Grid. The columns hold an icon badge, two text lines, a silhouette, a progress strip
 * and a date capsule. Every value comes from a Binding path on the row's data context. Those paths
 * are strings resolved at runtime, so renaming a property there breaks the binding without a
 * compile error.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

// Строка раздела «Сроки» грида питомца/техники.
public partial class РазделСроков : UserControl
{
	private partial class XamlClosure_68
	{
		public static object Build_3(IServiceProvider serviceProvider)
		{
			var строка = new Border();
			строка.Classes.Add("строка");
			// The "архивная" class is present while Архивная is true and absent otherwise, so
			// styles can dim archived rows.
			строка.BindClass("архивная", new Binding("Архивная"), null);

			// Only column 1 is Star-sized, so the text column absorbs width changes. In a 500 px
			// row it gets 500 − 34 − 62 − 110 − 118 = 176 px.
			var сетка = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions
				{
					new ColumnDefinition(34.0, GridUnitType.Pixel),
					new ColumnDefinition(1.0, GridUnitType.Star),
					new ColumnDefinition(62.0, GridUnitType.Pixel),
					new ColumnDefinition(110.0, GridUnitType.Pixel),
					new ColumnDefinition(118.0, GridUnitType.Pixel)
				}
			};
			строка.Child = сетка;

			// A corner radius of 13, half of the 26 px side, makes the square badge a circle.
			var кружок = new Border
			{
				Width = 26.0,
				Height = 26.0,
				CornerRadius = new CornerRadius(13.0),
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Left
			};
			кружок.Bind(Border.BackgroundProperty, new Binding("ЦветДорожки"));
			var значок = new Значок
			{
				Размер = 15.0
			};
			значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
			// ЦветПолоски is also the brush for the strip and the date text, and ЦветДорожки is
			// the background here, the strip track and the capsule, so the row's colours stay
			// matched.
			значок.Bind(Значок.КистьProperty, new Binding("ЦветПолоски"));
			кружок.Child = значок;
			сетка.Children.Add(кружок);

			var подписи = new StackPanel
			{
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(подписи, 1);
			var имя = new TextBlock
			{
				FontSize = 13.5,
				TextTrimming = TextTrimming.CharacterEllipsis
			};
			имя.Bind(TextBlock.TextProperty, new Binding("ИмяПитомца"));
			подписи.Children.Add(имя);
			var подсказка = new TextBlock
			{
				FontSize = 11.5,
				TextTrimming = TextTrimming.CharacterEllipsis
			};
			подсказка.Classes.Add("тускло");
			подсказка.Bind(TextBlock.TextProperty, new Binding("Подсказка"));
			подписи.Children.Add(подсказка);
			сетка.Children.Add(подписи);

			// Both silhouettes sit in column 2 and overlap; only the ЭтоТехника and ЭтоПитомец
			// flags decide which is shown.
			var силуэтТехники = new СилуэтТехники
			{
				Width = 54.0,
				Height = 26.0
			};
			Grid.SetColumn(силуэтТехники, 2);
			силуэтТехники.Bind(СилуэтТехники.ВидProperty, new Binding("ВариантСилуэта"));
			силуэтТехники.Bind(СилуэтТехники.ЦветProperty, new Binding("ЦветСилуэта"));
			силуэтТехники.Bind(Visual.IsVisibleProperty, new Binding("ЭтоТехника"));
			сетка.Children.Add(силуэтТехники);

			var силуэтПитомца = new СилуэтПитомца
			{
				Width = 44.0,
				Height = 26.0
			};
			Grid.SetColumn(силуэтПитомца, 2);
			силуэтПитомца.Bind(СилуэтПитомца.ВидProperty, new Binding("Вид"));
			силуэтПитомца.Bind(СилуэтПитомца.ОкрасProperty, new Binding("Окрас"));
			силуэтПитомца.Bind(Visual.IsVisibleProperty, new Binding("ЭтоПитомец"));
			сетка.Children.Add(силуэтПитомца);

			var полоска = new ПолоскаСрока
			{
				Height = 5.0,
				Margin = new Thickness(8.0, 0.0, 8.0, 0.0),
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(полоска, 3);
			полоска.Bind(ПолоскаСрока.ДоляProperty, new Binding("Доля"));
			полоска.Bind(ПолоскаСрока.КистьProperty, new Binding("ЦветПолоски"));
			полоска.Bind(ПолоскаСрока.ДорожкаProperty, new Binding("ЦветДорожки"));
			полоска.Bind(Visual.IsVisibleProperty, new Binding("ЕстьДолгосрочная"));
			сетка.Children.Add(полоска);

			var капсула = new Border();
			Grid.SetColumn(капсула, 4);
			капсула.Classes.Add("капсула");
			капсула.Bind(Border.BackgroundProperty, new Binding("ЦветДорожки"));
			// When ЕстьСрок is false the capsule hides, but column 4 keeps its fixed 118 px, so
			// the other columns do not shift.
			капсула.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСрок"));
			var дата = new TextBlock
			{
				FontSize = 11.5
			};
			дата.Bind(TextBlock.TextProperty, new Binding("ДатаГода"));
			дата.Bind(TextBlock.ForegroundProperty, new Binding("ЦветПолоски"));
			капсула.Child = дата;
			сетка.Children.Add(капсула);

			return строка;
		}
	}
}
