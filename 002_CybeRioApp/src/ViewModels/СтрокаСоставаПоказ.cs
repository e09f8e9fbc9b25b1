/*
 * Observable row of a category's composition that the UI binds to. Each setter raises a change
 * notification through SetProperty. Only Сумма also calls the callback given to the constructor,
 * so the owner can react when a row's amount changes. Исходная holds the rule the row came from.
 */
using CommunityToolkit.Mvvm.Input;
using CybeRio.Data;
using CybeRio.Data.Повторения;

namespace CybeRio.App.ViewModels;

/// <summary>Одна строка состава категории: статья, поле, подпись, сумма.</summary>
public sealed class СтрокаСоставаПоказ(Action изменилось)
	: CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
	private ПунктСправочника? _статья;
	private ВыборСтатьи? _поле;
	private string _сумма = string.Empty;
	private string _подпись = string.Empty;
	private string _количество = string.Empty;
	private ПунктСправочника? _мера;

	public ПунктСправочника? Статья
	{
		get => _статья;
		set => SetProperty(ref _статья, value);
	}

	public ВыборСтатьи? Поле
	{
		get => _поле;
		set => SetProperty(ref _поле, value);
	}

	/// <summary>Целевая сумма строки.</summary>
	public string Сумма
	{
		get => _сумма;
		set
		{
			// SetProperty returns true only when the value actually differs, so setting the same
			// amount again does not fire the callback.
			if (SetProperty(ref _сумма, value))
				изменилось();
		}
	}

	public string Подпись
	{
		get => _подпись;
		set => SetProperty(ref _подпись, value);
	}

	/// <summary>Ориентир по количеству.</summary>
	public string Количество
	{
		get => _количество;
		// A null value is stored as an empty string, so Количество never returns null.
		set => SetProperty(ref _количество, value ?? string.Empty);
	}

	/// <summary>Статья «мера количества» строки.</summary>
	public ПунктСправочника? Мера
	{
		get => _мера;
		set => SetProperty(ref _мера, value);
	}

	/// <summary>Исходное правило строки.</summary>
	public СтрокаСоставаПравила? Исходная { get; init; }
}
