using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.Data.Обмен;

/// <summary>Выгрузка и применение файла синхронизации баз данных.</summary>
public static partial class СлужбаОбмена
{
	/// <summary>Снимок проекта для служебного файла обмена.</summary>
	public sealed record ПроектП(
		Guid Ид,
		Guid? РодительИд,
		string Название,
		string Цвет,
		string Примечание,
		bool Открыт,
		DateTime Ревизия,
		DateOnly? ДатаНачала = null,
		DateOnly? ДатаОкончания = null,
		long? Смета = null,
		string ВалютаСметы = null,
		string Значок = null);

	/// <summary>Снимок имени для служебного файла обмена.</summary>
	public sealed record ИмяП(
		Guid Ид,
		string Название,
		string Примечание,
		int? Число,
		DateTime Ревизия,
		Guid? РодительИд = null,
		DateTime? ГруппаРевизия = null);

	/// <summary>Снимок сверки: фиксированный остаток счёта на дату.</summary>
	public sealed record СверкаП(
		Guid Ид,
		Guid СчётИд,
		DateOnly Дата,
		long Остаток,
		DateTime Ревизия);

	/// <summary>Снимок эпохи: дата начала и название.</summary>
	public sealed record ЭпохаП(
		Guid Ид,
		DateOnly Начало,
		string Название,
		DateTime Ревизия);

#if ПОВТОР // устаревшая копия ОперацияП; построена СлужбаОбмена.ОперацияП.cs
	/// <summary>Снимок операции для служебного файла обмена.</summary>
	public sealed partial record ОперацияП(
		Guid Ид,
		DateOnly Дата,
		ВидОперации Вид,
		int Номер,
		bool Сверена,
		Guid? СчётИд,
		Guid? СтатьяИд,
		Guid? УчастникИд,
		Guid? КонтрагентИд,
		string Примечание,
		DateTime Ревизия,
		List<ДвижениеП> Движения,
		List<ЧастьП> Части,
		TimeOnly? Время = null,
		Guid? ОбщаяСтатьяИд = null,
		Guid? ПовторИд = null,
		DateOnly? ДатаОкончания = null,
		long? Сумма = null);
#endif
}
