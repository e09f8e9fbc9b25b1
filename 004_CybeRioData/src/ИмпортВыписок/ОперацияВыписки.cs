namespace CybeRio.Data.ИмпортВыписок
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using CybeRio.Core;

	/// <summary>
	/// Одна операция из разобранной выписки.
	/// </summary>
	public sealed record ОперацияВыписки(System.DateOnly Дата, string Время, long Сумма, string Описание, string СчётВыписки)
	{
		/// <summary>
		/// Категория операции по данным банка.
		/// </summary>
		public string КатегорияБанка { get; init; } = string.Empty;

		/// <summary>
		/// Код МСС из выписки.
		/// </summary>
		public string Мсс { get; init; } = string.Empty;

		/// <summary>
		/// Торговая точка.
		/// </summary>
		public string ТорговаяТочка { get; init; } = string.Empty;

		/// <summary>
		/// Участник перевода.
		/// </summary>
		public string Участник { get; init; } = string.Empty;

		/// <summary>
		/// Проект.
		/// </summary>
		public string Проект { get; init; } = string.Empty;

		/// <summary>
		/// Валюта операции.
		/// </summary>
		public string ВалютаОперации { get; init; } = string.Empty;

		/// <summary>
		/// Похоже на перевод.
		/// </summary>
		public bool ПохожеНаПеревод { get; init; }

		/// <summary>
		/// Отпечаток операции.
		/// </summary>
		public string Отпечаток { get; init; } = string.Empty;

		/// <summary>
		/// Прежние отпечатки той же операции.
		/// </summary>
		public IReadOnlyList<string> ПрежниеОтпечатки { get; init; } = Array.Empty<string>();

		/// <summary>
		/// Признак операции «со спутника».
		/// </summary>
		public bool СоСпутника { get; init; }

		/// <summary>
		/// Операция получена из чека.
		/// </summary>
		public bool ИзЧека { get; init; }

		/// <summary>
		/// Позиции чека.
		/// </summary>
		public IReadOnlyList<ПозицияВыписки> Позиции { get; init; } = Array.Empty<ПозицияВыписки>();
	}

	/// <summary>
	/// Позиция чека из выписки.
	/// </summary>
	public sealed record ПозицияВыписки(string Название, long Сумма, long? Количество);

	/// <summary>
	/// Разобранная выписка целиком.
	/// </summary>
	public sealed record РазобраннаяВыписка(
		string Банк,
		string Счёт,
		System.DateOnly? С,
		System.DateOnly? По,
		IReadOnlyList<ОперацияВыписки> Операции,
		IReadOnlyList<string> Сверки,
		IReadOnlyList<string> Замечания)
	{
		/// <summary>
		/// Остаток на начало периода.
		/// </summary>
		public long? ВходящийОстаток { get; init; }

		/// <summary>
		/// Остаток на конец периода.
		/// </summary>
		public long? ИсходящийОстаток { get; init; }

		/// <summary>
		/// Непустые счета, встречающиеся в операциях выписки, без повторов.
		/// </summary>
		public IReadOnlyList<string> СчетаВыписки => Операции
			.Select(о => о.СчётВыписки)
			.Where(с => с.Length > 0)
			.Distinct()
			.ToList();
	}
}
