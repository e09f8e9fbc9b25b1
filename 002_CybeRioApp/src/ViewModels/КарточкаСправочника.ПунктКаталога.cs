using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CybeRio.Core;
using CybeRio.App.Views;

namespace CybeRio.App.ViewModels;

// Карточка справочника: поля записи, точность и цены, вид контакта, цвет, значок и аватар.
public partial class КарточкаСправочника : ObservableObject
{
}

// Пункт каталога: подпись и признак «уже заведена».
public class ПунктКаталога
{
	/// <summary>
	/// A null label becomes an empty string, so the catalog item template never binds to null.
	/// </summary>
	public ПунктКаталога(string подпись)
	{
		Подпись = подпись ?? "";
	}

	public string Подпись { get; }
	/// <summary>
	/// Settable so the flag can change after construction; the catalog list shows it as a read-only
	/// checkbox.
	/// </summary>
	public bool Заведена { get; set; }
}

// Пункт вида единицы для выбора в карточке.
public class ПунктВидаЕдиницы
{
	public string Название { get; set; } = "";
}

// Строка списка цен: дата, цена и откуда она взялась.
public class СтрокаЦены
{
	/// <summary>
	/// Null inputs become empty strings, so every column of the price row always shows text.
	/// </summary>
	public СтрокаЦены(string датаТекст, string ценаТекст, string откудаТекст)
	{
		ДатаТекст = датаТекст ?? "";
		ЦенаТекст = ценаТекст ?? "";
		ОткудаТекст = откудаТекст ?? "";
	}

	public string ДатаТекст { get; }
	public string ЦенаТекст { get; }
	public string ОткудаТекст { get; }
}
