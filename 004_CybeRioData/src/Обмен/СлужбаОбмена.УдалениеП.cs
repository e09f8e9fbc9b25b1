namespace CybeRio.Data.Обмен;

using CybeRio.Core.Сущности;


public static partial class СлужбаОбмена
{
	public sealed partial record УдалениеП;

	/// <summary>
	/// Счётчик для обмена
	/// </summary>
	public sealed record СчётчикП(
		Guid Ид,
		string Название,
		ВидСчётчика Вид,
		Guid? ЕдиницаИзмеренияИд,
		string? Мера,
		Guid? СтатьяИд,
		int Знаков,
		string? Номер,
		DateOnly? ДатаПоверки,
		int? ПередаватьС,
		int? ПередаватьПо,
		string? Примечание,
		bool Архивный,
		int Порядок,
		DateTime Ревизия)
	{
		/// <summary>
		/// Init-only and nullable, so a record built without it carries null rather than zero.
		/// </summary>
		public int? Зон { get; init; }
	}

	/// <summary>
	/// Показание счётчика для обмена
	/// </summary>
	public sealed record ПоказаниеП(
		Guid Ид,
		Guid СчётчикИд,
		DateOnly Дата,
		decimal Значение,
		bool Замена,
		string? Примечание,
		DateTime Ревизия)
	{
		/// <summary>
		/// Kept outside the positional parameters, so it stays null unless an initializer sets it,
		/// and it is not part of the constructor or Deconstruct.
		/// </summary>
		public decimal? Т2 { get; init; }

		/// <summary>
		/// Same as Т2: null whenever the sender does not set it.
		/// </summary>
		public decimal? Т3 { get; init; }
	}

#if ПОВТОР // устаревшая копия МашинаП; построена СлужбаОбмена.МашинаП.cs
	/// <summary>
	/// Машина для обмена
	/// </summary>
	public sealed partial record МашинаП(
		Guid Ид,
		string Название,
		string? Госномер,
		Guid? СчётИд,
		Guid? ПроектИд,
		string? Примечание,
		bool Архивная,
		int Порядок,
		DateTime Ревизия);
#endif
}
