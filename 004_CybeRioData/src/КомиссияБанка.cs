/*
 * Builds a filter for operations that are ungrouped or whose group holds only bank-commission
 * entries besides themselves.
 */
using System.Linq.Expressions;
using CybeRio.Core.Сущности;
namespace CybeRio.Data;
public static class КомиссияБанка {
	public const string Примечание = "комиссия банка";
	/// <summary>
	/// &amp;&amp; binds before ||, so an operation alone in its group fails.
	/// </summary>
	public static Expression<Func<Операция, bool>> Простая(КонтекстБазы база) => о => о.ГруппаИд == default(Guid?)
		|| база.Операции.Any(д => д.ГруппаИд == о.ГруппаИд && д.Ид != о.Ид && д.Примечание == Примечание)
		&& !база.Операции.Any(д => д.ГруппаИд == о.ГруппаИд && д.Ид != о.Ид && д.Примечание != Примечание);
}
