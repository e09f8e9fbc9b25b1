namespace CybeRio.App.ViewModels;

/// <summary>Валюта для выбора: код ИСО, понятное название и символ. Чтобы выбирали не три буквы наугад.</summary>
public sealed record ПунктВалюты(string Код, string Название, string Символ)
{
	/// <summary>
	/// Example: "Euro · EUR".
	/// </summary>
	public string Подпись => $"{Название} · {Код}";
}
