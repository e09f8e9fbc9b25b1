namespace CybeRio.Data
{
	/// <summary>
	/// Пункт местоположения товара: склад, магазин, адрес продавца или динамическое «Пробив*» (Родственник / П.В.З).
	/// </summary>
	/// <param name="Ид">Идентификатор записи (<see langword="null"/> у динамических пунктов — только как значение для выбора).</param>
	/// <param name="Название">Название.</param>
	/// <param name="Значок">Имя файла картинки (<see langword="null"/> — картинки нет).</param>
	/// <param name="ЕстьКартинка">Есть ли у пункта картинка.</param>
	/// <param name="Архивное">В архиве.</param>
	public sealed record ПунктМеста(Guid? Ид, string Название, string? Значок = null, bool ЕстьКартинка = false, bool Архивное = false)
	{
		/// <summary>
		/// Returns only the name, so anything showing this item through ToString shows the name
		/// rather than the record's default listing of all members.
		/// </summary>
		public override string ToString() => Название;
	}
}
