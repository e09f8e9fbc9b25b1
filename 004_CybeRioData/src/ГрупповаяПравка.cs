/*
 * Applies one bulk order to a list of record ids. Each filled part of the order becomes one pass
 * over all ids, always in this order: tag removal, tag addition, article, account, project,
 * participant, contact, place. All passes share one BulkEditState, which holds the ids, the
 * progress callback, the pass counter, the report lines, the order and the operations service.
 * Small helper classes reach that state through their Targets or State links. Contact and place
 * names are resolved to ids before their pass, and the returned list has one report line per pass,
 * in pass order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Групповая правка: одно действие по всей выборке движений.</summary>
public sealed class ГрупповаяПравка
{
    /// <summary>
    /// A tag change is requested by a non-empty list, an article or account change by a non-null
    /// id, and the other changes by their Менять flag. With the flag set, a null id or blank name
    /// is passed on as a clearing change, and the name fields only label the report lines.
    /// </summary>
    public sealed record Заказ
    {
        public IReadOnlyCollection<string> СнятьТеги { get; init; } = Array.Empty<string>();
        public string ПодписьСнятых { get; init; } = string.Empty;

        public IReadOnlyList<string> ДобавитьТеги { get; init; } = Array.Empty<string>();

        public Guid? СтатьяИд { get; init; }
        public string? Статья { get; init; }

        public Guid? СчётИд { get; init; }
        public string? Счёт { get; init; }
        public Guid? СчётВместо { get; init; }

        public bool МенятьПроект { get; init; }
        public Guid? ПроектИд { get; init; }
        public string? Проект { get; init; }

        public bool МенятьУчастника { get; init; }
        public Guid? УчастникИд { get; init; }
        public string? Участник { get; init; }

        public bool МенятьКонтакта { get; init; }
        public string? ИмяКонтакта { get; init; }

        public bool МенятьМесто { get; init; }
        public string? ИмяМеста { get; init; }
    }

    private КонтекстБазы _база;

    public ГрупповаяПравка(КонтекстБазы база)
    {
        _база = база;
    }

    /// <summary>
    /// Применяет заказ ко всем записям выборки: по проходу на каждую заполненную правку. Итог — строки отчёта:
    /// сколько записей правка взяла и почему не взяла остальные.
    /// </summary>
    public IReadOnlyList<string> Применить(IReadOnlyList<Guid> иды, Заказ заказ, Action<string, double>? ход = null)
    {
        // The operations service works on the same context that RunEdits clears after every
        // record.
        var с = new BulkEditState { иды = иды, Editor = this, ход = ход, строкиОтчёта = [], заказ = заказ, служба = new СлужбаОпераций(_база) };
        // Guid.Empty is only a fallback, because ChangeArticle and ChangeAccount run only when
        // their ids are non-null.
        var цели = new EditTargets { State = с, кСтатье = заказ.СтатьяИд ?? Guid.Empty, кСчёту = заказ.СчётИд ?? Guid.Empty };
        var теги = new TagEdit { хештеги = new СлужбаХештегов(_база), Targets = цели };
        // The number of passes must match the conditions below, so that progress runs from 0 to 1
        // across all of them. For example, an order that adds tags and changes the project gives
        // шагов = 2.
        с.шагов = new[] { заказ.СнятьТеги.Count > 0, заказ.ДобавитьТеги.Count > 0, заказ.СтатьяИд != null, заказ.СчётИд != null,
            заказ.МенятьПроект, заказ.МенятьУчастника, заказ.МенятьКонтакта, заказ.МенятьМесто }.Count(д => д);
        if (заказ.СнятьТеги.Count > 0) с.RunAndReport($"Сняты теги {заказ.ПодписьСнятых}", теги.RemoveTags);
        if (заказ.ДобавитьТеги.Count > 0) с.RunAndReport($"Добавлены теги {string.Join(" ", заказ.ДобавитьТеги)}", теги.AddTags);
        if (заказ.СтатьяИд != null) с.RunWithReasons($"Статья «{заказ.Статья}»", цели.ChangeArticle);
        if (заказ.СчётИд != null) с.RunWithReasons($"Счёт «{заказ.Счёт}»", цели.ChangeAccount);
        if (заказ.МенятьПроект)
            с.RunWithReasons(заказ.ПроектИд == null ? "Проект снят" : $"Проект «{заказ.Проект}»", new ProjectEdit { кПроекту = заказ.ПроектИд, Targets = цели }.ChangeProject);
        if (заказ.МенятьУчастника) с.RunWithReasons(заказ.УчастникИд == null ? "Участник снят" : $"Участник «{заказ.Участник}»", с.ChangeParticipant);
        if (заказ.МенятьКонтакта)
        {
            (Guid Ид, string Имя)? к = string.IsNullOrWhiteSpace(заказ.ИмяКонтакта) ? null : НайтиИлиЗавестиКонтакт(заказ.ИмяКонтакта);
            с.RunWithReasons(к == null ? "Контакт стёрт" : $"Контакт «{к.Value.Имя}»", new ContactEdit { кКонтакту = к?.Ид, Targets = цели }.ChangeContact);
        }
        if (заказ.МенятьМесто)
        {
            (Guid Ид, string Имя)? м = string.IsNullOrWhiteSpace(заказ.ИмяМеста) ? null : НайтиИлиЗавестиМесто(заказ.ИмяМеста);
            с.RunWithReasons(м == null ? "Место стёрто" : $"Место «{м.Value.Имя}»", new PlaceEdit { кМесту = м?.Ид, Targets = цели }.ChangePlace);
        }
        return с.строкиОтчёта;
    }

    private (Guid Ид, string Имя) НайтиИлиЗавестиКонтакт(string имя)
    {
        // Only non-archived contacts are matched. An exact case-insensitive name wins first;
        // otherwise a similar name is used only when exactly one is similar. Two similar names, or
        // none, lead to creating a new contact.
        var все = _база.Контакты.Where(к => !к.Архивный).ToList();

        var контакт = все.FirstOrDefault(к => string.Equals(к.Название, имя, StringComparison.OrdinalIgnoreCase));

        if (контакт == null)
        {
            var похожие = все.Where(к => СходствоНазваний.Похожи(к.Название, имя)).ToList();

            контакт = похожие.Count == 1 ? похожие[0] : null;
        }

        if (контакт == null)
        {
            контакт = new Контакт
            {
                Название = имя,
                Вид = ВидКонтакта.Другое,
                Порядок = СлужбаСправочников.ПорядокНового(_база.Контакты.Select(к => к.Порядок))
            };

            _база.Контакты.Add(контакт);

            // The contact is saved at once, so it exists before any record refers to it.
            _база.SaveChanges();
        }

        var ид = (контакт.Ид, контакт.Название);

        // Clearing the tracker keeps the loaded contacts from staying tracked during the
        // per-record edits that follow.
        _база.ChangeTracker.Clear();

        return ид;
    }

    private (Guid Ид, string Имя) НайтиИлиЗавестиМесто(string имя)
    {
        // Follows the same matching and creation rules as contacts, but without setting a kind.
        var все = _база.Магазины.Where(м => !м.Архивный).ToList();

        var магазин = все.FirstOrDefault(м => string.Equals(м.Название, имя, StringComparison.OrdinalIgnoreCase));

        if (магазин == null)
        {
            var похожие = все.Where(м => СходствоНазваний.Похожи(м.Название, имя)).ToList();

            магазин = похожие.Count == 1 ? похожие[0] : null;
        }

        if (магазин == null)
        {
            магазин = new Магазин
            {
                Название = имя,
                Порядок = СлужбаСправочников.ПорядокНового(_база.Магазины.Select(м => м.Порядок))
            };

            _база.Магазины.Add(магазин);

            _база.SaveChanges();
        }

        var ид = (магазин.Ид, магазин.Название);

        _база.ChangeTracker.Clear();

        return ид;
    }

    private sealed class BulkEditState
    {
        public IReadOnlyList<Guid> иды = null!;
        public ГрупповаяПравка Editor = null!;
        public Action<string, double>? ход;
        public int шаг;
        public int шагов;
        public List<string> строкиОтчёта = null!;
        public Заказ заказ = null!;
        public СлужбаОпераций служба = null!;

        /// <param name="что">Подпись строки отчёта.</param>
        /// <param name="правка">Правит одну запись; true — если правка взялась.</param>
        /// <returns>Сколько записей правка взяла.</returns>
        internal int RunEdits(string что, Func<Guid, bool> правка)
        {
            var сработало = 0;

            for (var i = 0; i < иды.Count; i++)
            {
                if (правка(иды[i])) сработало++;

                Editor._база.ChangeTracker.Clear();

                if (ход != null && (i % 50 == 0 || i == иды.Count - 1))
                {
                    // Math.Max keeps the divisor at least 1 when шагов is zero.
                    ход($"{что}: {i + 1} из {иды.Count}", (шаг + (i + 1) / (double)иды.Count) / Math.Max(1, шагов));
                }
            }

            // The pass counter moves forward after the pass, so the next pass's progress starts
            // where this one ended.
            шаг++;

            return сработало;
        }

        /// <summary>Проход по выборке и строка отчёта о нём.</summary>
        internal void RunAndReport(string что, Func<Guid, bool> правка)
        {
            строкиОтчёта.Add($"{что}: {RunEdits(что, правка)} из {иды.Count}.");
        }

        /// <summary>Проход со службой: в строку отчёта идёт и то, сколько записей не взялись и почему.</summary>
        internal void RunWithReasons(string что, Func<Guid, ИтогЗаписи> правка)
        {
            // Failures are grouped by the text of their first objection. A failure with no
            // objections falls under "не вышло.".
            var причины = new Dictionary<string, int>();

            var з = RunEdits(что, ид =>
            {
                var и = правка(ид);

                if (и.Удалось) return true;

                var текст = и.Возражения.Count > 0 ? и.Возражения[0].Текст : "не вышло.";

                причины[текст] = причины.GetValueOrDefault(текст) + 1;

                return false;
            });

            var строка = $"{что}: {з} из {иды.Count}.";

            // Reasons are listed by count, highest first, for example "Счёт «X»: 7 из 10. 2 не
            // взялись — A 1 не взялись — B".
            foreach (var (причина, сколько) in причины.OrderByDescending(п => п.Value))
            {
                строка += $" {сколько} не взялись — {причина}";
            }

            строкиОтчёта.Add(строка);
        }

        internal ИтогЗаписи ChangeParticipant(Guid ид) => служба.СменитьУчастника(ид, заказ.УчастникИд);
    }

    /// <summary>
    /// Holds the target article and account together with the link to the shared state that the
    /// other helpers use.
    /// </summary>
    private sealed class EditTargets
    {
        public Guid кСтатье;
        public Guid кСчёту;
        public BulkEditState State = null!;

        internal ИтогЗаписи ChangeArticle(Guid ид) => State.служба.СменитьСтатью(ид, кСтатье);
        /// <summary>
        /// The account change also passes the order's СчётВместо to the service.
        /// </summary>
        internal ИтогЗаписи ChangeAccount(Guid ид) => State.служба.СменитьСчёт(ид, кСчёту, State.заказ.СчётВместо);
    }

    private sealed class TagEdit
    {
        public СлужбаХештегов хештеги = null!;
        public EditTargets Targets = null!;

        /// <summary>
        /// Tag edits return a plain bool, so they run through RunAndReport and their report lines
        /// give no reasons.
        /// </summary>
        internal bool RemoveTags(Guid ид) => хештеги.Снять(ид, Targets.State.заказ.СнятьТеги);
        internal bool AddTags(Guid ид) => хештеги.Добавить(ид, Targets.State.заказ.ДобавитьТеги);
    }

    private sealed class ProjectEdit
    {
        /// <summary>
        /// A null value is passed straight to the service, matching the "Проект снят" label.
        /// </summary>
        public Guid? кПроекту;
        public EditTargets Targets = null!;

        internal ИтогЗаписи ChangeProject(Guid ид) => Targets.State.служба.СменитьПроект(ид, кПроекту);
    }

    private sealed class ContactEdit
    {
        /// <summary>
        /// A null value comes from a blank contact name and goes to the service as is.
        /// </summary>
        public Guid? кКонтакту;
        public EditTargets Targets = null!;

        internal ИтогЗаписи ChangeContact(Guid ид) => Targets.State.служба.СменитьКонтакта(ид, кКонтакту);
    }

    private sealed class PlaceEdit
    {
        /// <summary>
        /// A null value comes from a blank place name and goes to the service as is.
        /// </summary>
        public Guid? кМесту;
        public EditTargets Targets = null!;

        internal ИтогЗаписи ChangePlace(Guid ид) => Targets.State.служба.СменитьМесто(ид, кМесту);
    }
}
