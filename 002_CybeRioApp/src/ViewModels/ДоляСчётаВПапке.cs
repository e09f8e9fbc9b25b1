using System;

namespace CybeRio.App.ViewModels
{
	/// <summary>Строка — доля счёта в пакете связанных счетов.</summary>
	/// <param name="Ид">Ид счёта.</param>
	/// <param name="Название">Название счёта.</param>
	/// <param name="Сумма">Сумма с единицей.</param>
	/// <param name="Единица">Единица измерения суммы этого счёта.</param>
	/// <param name="Минус">Сумма отрицательная.</param>
	/// <param name="Доля">Доля модуля этого счёта в общей сумме папки.</param>
	/// <param name="Группа">Счёт имеет подчинённые счета.</param>
	/// <param name="Своя">Собственная сумма счёта, когда она отличается от общей в папке, иначе пусто.</param>
	public sealed record ДоляСчётаВПапке(Guid Ид, string Название, string Сумма, string Единица, bool Минус, double Доля, bool Группа, string Своя)
	{
		/// <summary>Собственная сумма есть: она отличается от общей.</summary>
		public bool ЕстьСвоя
		{
			// Computed on each read rather than stored, so a copy made with a with-expression that
			// changes Своя reports the new state.
			get
			{
				// Своя must not be null, since reading Length on null throws. Pass an empty string
				// when there is no own amount; any non-empty text, even a space, counts as one.
				return Своя.Length > 0;
			}
		}
	}

	/// <summary>Строка — сумма связанных счетов в одной валюте.</summary>
	/// <param name="Код">Код валюты.</param>
	/// <param name="Сумма">Сумма в этой валюте.</param>
	/// <param name="ВПоказе">Запись суммы по тем же правилам, что в ячейке суммы списка.</param>
	/// <param name="Минус">Сумма отрицательная.</param>
	public sealed record ВалютаВПапке(string Код, string Сумма, string ВПоказе, bool Минус);

	/// <summary>Строка — тихий бюджет пакета связанных счетов.</summary>
	/// <param name="Ид">Ид бюджета.</param>
	/// <param name="Название">Название бюджета.</param>
	/// <param name="Когда">Дата.</param>
	public sealed record ТихийВПапке(Guid Ид, string Название, string Когда);
}
