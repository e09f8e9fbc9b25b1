/*
 * Decides whether an account may be deleted and carries out the deletion. КтоДержит queries
 * Повторения, СтрокиСценариев joined with Сценарии, Машины and КассыКлассов for references to the
 * account, and turns them into a refusal text, or null when nothing refers to it. Предпросмотр
 * runs that check after the existence and group checks, then collects the account's own and linked
 * operations and the balance change each other account would see. УдалитьСЗаписями repeats the
 * preview, then deletes the operations, the credit-parameter settings and the account, inside a
 * transaction it opens only when none is already active.
 */
namespace CybeRio.Data;

using System;
using System.Collections.Generic;
using System.Linq;

using CybeRio.Core;
using CybeRio.Core.Сущности;

using Microsoft.EntityFrameworkCore;
using CybeRio.Data.Настройки;

public sealed partial class СлужбаСчетов
{
	/// <summary>Если счётом пользуются доменно, возвращает причину отказа.</summary>
	internal string КтоДержит(Guid ид)
	{
		// Rows whose СтавкаСчётаИд equals ид are left out, so they never block deletion.
		var повторения = dbContext.Повторения.AsNoTracking()
			.Where(п => п.СтавкаСчётаИд != ид && (п.СчётИд == ид || п.СчётКудаИд == ид))
			.Select(п => new { п.Название, п.СтавкаСчётаИд })
			.ToList();
		var вкладыПравил = повторения.Where(п => п.СтавкаСчётаИд.HasValue)
			.Select(п => п.СтавкаСчётаИд!.Value).ToList();
		// Only rate accounts that still exist in Счета count as deposits; a recurrence pointing to
		// a missing one falls into правила and is reported as an ordinary rule.
		var живыеВклады = dbContext.Счета.AsNoTracking().Where(с => вкладыПравил.Contains(с.Ид))
			.Select(с => new { с.Ид, с.Название }).ToList();
		// Distinct lists a name once even when several recurrences or accounts share it.
		var вклады = живыеВклады.Select(с => с.Название).Distinct().ToList();
		// Правила, чьи проценты идут с живого вклада, попадают в отдельное сообщение ниже.
		var правила = повторения
			.Where(п => !п.СтавкаСчётаИд.HasValue || живыеВклады.All(с => с.Ид != п.СтавкаСчётаИд.Value))
			.Select(п => п.Название).ToList();
		// Distinct is needed because one scenario can have several lines that refer to the
		// account.
		var сценары = dbContext.СтрокиСценариев.AsNoTracking()
			.Join(dbContext.Сценарии.AsNoTracking(), с =>
				с.СценарийИд, сц => сц.Ид, (с, сц) => new { с, сц })
			.Where(h => h.с.СчётИд == ид || h.с.СчётКудаИд == ид)
			.Select(h => h.сц.Название).Distinct().ToList();
		var машины = dbContext.Машины.AsNoTracking().Where(м => м.СчётИд == ид)
			.Select(м => м.Название).ToList();
		// Счёт общей кассы нельзя трогать отдельно.
		var касса = dbContext.КассыКлассов.AsNoTracking().Where(к => к.СчётИд == ид && !к.Архивная)
			.Select(к => к.Название).FirstOrDefault();
		// The cash message is returned on its own, ahead of every other reason, even when rules,
		// scenarios or machines also refer to the account.
		if (касса != null)
			return "Это счёт общей кассы «" + касса + "» («Семья» → «Касса»). " +
				"Кассу, которая больше не нужна, уберите в архив там: «Касса…» → «В архив».";
		var кем = new List<string>();
		if (правила.Count > 0)
			кем.Add("правила календаря " + string.Join(", ",
				правила.Select(н => "«" + н + "»")));
		if (сценары.Count > 0)
			кем.Add("сценарии " + string.Join(", ", сценары.Select(н => "«" + н + "»")));
		if (машины.Count > 0)
			кем.Add("машины " + string.Join(", ", машины.Select(н => "«" + н + "»")));

		var причины = new List<string>();
		if (кем.Count > 0)
			причины.Add("На счёт ссылаются " + string.Join("; ", кем) +
				". Поменяйте в них счёт или удалите их — потом удаляйте счёт.");
		// With exactly one deposit the wording is singular; with two or more it switches to the
		// plural forms.
		if (вклады.Count > 0)
			причины.Add("Сюда приходят проценты " +
				(вклады.Count == 1 ? "вклада" : "вкладов") + " " +
				string.Join(", ", вклады.Select(н => "«" + н + "»")) + ": " +
				"в карточке " + (вклады.Count == 1 ? "вклада" : "каждого") +
				" выберите другой счёт для процентов или снимите галку " +
				"«Проценты приходят на другой счёт» — потом удаляйте счёт.");
		// A null result means nothing holds the account, which Предпросмотр reads as permission to
		// go on.
		return причины.Count == 0 ? null : string.Join(" ", причины);
	}

	/// <summary>Что будет удалено вместе со счётом: свои и чужие записи, параметры кредита.</summary>
	public ЧтоУйдётСоСчётом ПредпросмотрУдаленияСЗаписями(Guid ид)
		=> Предпросмотр(ид, out _, out _);

	/// <summary>Проверки, состав записей и число связанных записей; вызывается до открытия транзакции.</summary>
	private ЧтоУйдётСоСчётом Предпросмотр(
		Guid ид, out List<Операция> свои, out List<Операция> связанные)
	{
		// The out lists are assigned first so every early return leaves them empty rather than
		// unassigned.
		свои = new();
		связанные = new();
		var счёт = dbContext.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == ид);
		if (счёт == null)
			return new ЧтоУйдётСоСчётом(string.Empty, 0, 0, 0, false,
				Array.Empty<string>(), "Счёт не найден.");
		// Группу или счёт, внутри которого есть другие счета, удалять нельзя.
		if (счёт.ЭтоГруппа || dbContext.Счета.Any(с => с.РодительИд == ид))
			return new ЧтоУйдётСоСчётом(счёт.Название, 0, 0, 0, false,
				Array.Empty<string>(), "Это группа: сначала удалите или перенесите счета внутри неё.");
		var прич = КтоДержит(ид);
		if (прич != null)
			return new ЧтоУйдётСоСчётом(счёт.Название, 0, 0, 0, false,
				Array.Empty<string>(), прич);
		(свои, связанные) = ЗаписиСоСчётом(ид);
		// All accounts are loaded once so the lines built next resolve names and decimals without
		// extra queries. Only confirmed operations count: each other account's movements are
		// summed and negated, because deleting the operations undoes them. Example: a confirmed
		// transfer giving account «Б» a movement of +500 yields a line for «Б» with −500. Accounts
		// missing from the dictionary or netting to zero are dropped, and decimals default to 2
		// when the unit is absent.
		var счета = dbContext.Счета.AsNoTracking().Include(с => с.Единица).ToDictionary(с => с.Ид);
		// Сторона удаляемого счёта не показывается: для других счетов — как изменится их остаток.
		var вторые = свои.Concat(связанные).Where(о => о.Подтверждена)
			.SelectMany(о => о.Движения).Where(д => д.СчётИд != ид)
			.GroupBy(д => д.СчётИд)
			.Select(г => (Счёт: счета.GetValueOrDefault(г.Key), Сумма: -г.Sum(д => д.Сумма)))
			.Where(х => х.Счёт != null && х.Сумма != 0)
			.OrderBy(х => х.Счёт!.Название, StringComparer.CurrentCultureIgnoreCase)
			.Select(х => "«" + х.Счёт!.Название + "»: " +
				Деньги.Показать(х.Сумма, х.Счёт!.Единица?.ЗнаковПослеЗапятой ?? 2, true))
			.ToList();
		// The credit flag is true when ПараметрыКредитов.Прочитать finds parameters for this
		// account; the null last argument marks the preview as allowing deletion.
		return new ЧтоУйдётСоСчётом(счёт.Название, свои.Count,
			свои.Count(о => !о.Подтверждена), связанные.Count,
			ПараметрыКредитов.Прочитать(dbContext, ид) != null, вторые, null);
	}

	/// <summary>Удаляет счёт вместе с его записями и параметрами кредита, возвращая возражение, если счётом пользуются.</summary>
	public ИтогЗаписи УдалитьСЗаписями(Guid ид)
	{
		// Проверки — до открытия транзакции: при отказе она не нужна.
		var отказ = Предпросмотр(ид, out var свои, out var связанные).Отказ;
		if (отказ != null)
			return ИтогЗаписи.Плохо(new Возражение("ид", отказ));

		// When a transaction is already active, транз is null and the ?. calls below neither roll
		// back nor commit.
		using var транз = dbContext.Database.CurrentTransaction == null
			? dbContext.Database.BeginTransaction() : null;
		var наборы = new СлужбаОпераций(dbContext).УдалитьПачкой(
			свои.Concat(связанные).Select(о => о.Ид), null);
		// Any refusal from the batch stops the deletion; clearing the tracker keeps entities
		// staged by the batch from being saved by a later SaveChanges on the same context.
		if (наборы.Отказы.Count > 0)
		{
			транз?.Rollback();
			dbContext.ChangeTracker.Clear();
			return ИтогЗаписи.Плохо(new Возражение("операцияИд", "Операция не найдена."));
		}
		// Credit parameters are stored in Настройки under the key from ПараметрыКредитов.Ключ;
		// every row with that key is removed and saved before Удалить runs.
		var ключ = ПараметрыКредитов.Ключ(ид);
		dbContext.Настройки.RemoveRange(dbContext.Настройки.Where(н => н.Ключ == ключ));
		dbContext.SaveChanges();
		var итог = Удалить(ид);
		// A failed Удалить rolls back the operation and setting deletions already saved, but only
		// when this method opened the transaction.
		if (!итог.Удалось)
		{
			транз?.Rollback();
			dbContext.ChangeTracker.Clear();
			return итог;
		}
		транз?.Commit();
		return итог;
	}

	private sealed record ДоговорСчёта(string Название);
}
