/*
 * Holds the state of the meter-reading entry dialog and saves the readings when the user confirms
 * it. The date picker, one text field per meter zone, the "new" check boxes and a message block
 * are kept together here. Записать parses every filled meter and may stop once to warn about zero
 * usage or a counter that looks to have rolled over. It writes all readings in one transaction and
 * commits only when no meter reports an error. The two confirmation fields persist between clicks,
 * so pressing the button again with the same input passes that warning.
 */
using Avalonia.Controls;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CybeRio.App.Views;

public partial class РазделКвартиры : UserControl
{
    /// <summary>
    /// Состояние диалога ввода показаний: поля по зонам, дата снятия и уже подтверждённые предупреждения.
    /// </summary>
    private sealed class ВводПоказаний
    {
        public Guid? одного;
        public CalendarDatePicker дата;
        /// <summary>
        /// Callbacks run whenever the reading date changes.
        /// </summary>
        public List<Action> пересчёты;
        public КвартираМодель модель;
        public List<(Guid ид, string подпись, int, string, int, List<(DateOnly, decimal[], bool)>, int? разрядность)> счётчики;
        /// <summary>
        /// One entry per zone field, so a meter with several zones has several entries with the
        /// same ид; зона counts from 0 and зон is the meter's zone total.
        /// </summary>
        public List<(Guid ид, string подпись, int зона, int зон, TextBox поле, CheckBox новый, List<(DateOnly, decimal, bool)> история)> поля;
        /// <summary>
        /// Key of the zero-usage warning last shown; it makes a repeated click with identical input
        /// go through.
        /// </summary>
        public string подтверждёнНоль;
        /// <summary>
        /// Shows both amber warnings and red errors under the fields.
        /// </summary>
        public TextBlock беда;
        public string подтверждёнПереход;

        public void ДатаИзменилась(object отправитель, SelectionChangedEventArgs аргументы)
        {
            // Each callback runs in list order, and a callback that throws stops the rest.
            пересчёты.ForEach(п => п());
        }

        public void ПриОткрытии(FAContentDialog диалог, EventArgs аргументы)
        {
            // Requires at least one field; with an empty list, indexing throws.
            поля[0].поле.Focus();
            поля[0].поле.SelectAll();
        }

        public void Записать(FAContentDialog диалог, FAContentDialogButtonClickEventArgs событие)
        {
            // The dialog waits until the deferral completes, so every exit path below calls
            // Complete.
            var отсрочка = событие.GetDeferral();
            var ошибки = new List<string>();
            // With no date picked, today is used.
            var день = DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today);

            using (var контекст = модель.СоздатьКонтекст())
            using (var транзакция = контекст.Database.BeginTransaction())
            {
                var служба = new СлужбаСчётчиков(контекст);
                var записано = 0;
                var нулевые = new List<string>();
                var переходы = new List<(Guid ид, int разрядов, string описание)>();
                var группы = поля.GroupBy(п => п.ид).ToList();
                var введено = new Dictionary<Guid, decimal[]>();

                foreach (var счётчик in группы)
                {
                    var зоны = счётчик.OrderBy(п => п.зона).ToList();
                    var тексты = зоны.Select(п => (п.поле.Text ?? string.Empty).Trim()).ToList();
                    // A meter whose fields are all blank is skipped, so only the meters the user
                    // typed are saved.
                    if (тексты.All(т => т.Length == 0))
                    {
                        continue;
                    }

                    // A multi-zone meter must have every zone filled. If only T1 of two zones is
                    // filled, an error is added and the meter is skipped.
                    if (тексты.Any(т => т.Length == 0))
                    {
                        ошибки.Add($"{БезЗоны(зоны[0].подпись)}: нужны все зоны — {string.Join(", ", ЗоныСчётчика.Названия(зоны[0].зон))}.");
                        continue;
                    }

                    var значения = new decimal[зоны.Count];
                    var разобраны = true;
                    for (var номер = 0; номер < зоны.Count; номер++)
                    {
                        if (!ПодсказкаПоказания.Разобрать(тексты[номер], out значения[номер]))
                        {
                            ошибки.Add($"{зоны[номер].подпись}: «{тексты[номер]}» — не число.");
                            разобраны = false;
                        }
                    }

                    if (!разобраны)
                    {
                        continue;
                    }

                    // Only fully parsed meters reach here; the second pass writes exactly these
                    // values.
                    введено[счётчик.Key] = значения;
                    if (зоны.All(п => БезИзменений(п, день, значения)))
                    {
                        нулевые.Add(зоны.Count > 1 ? БезЗоны(зоны[0].подпись) : зоны[0].подпись);
                    }

                    var свой = счётчики.First(с => СвояСтрока(с, счётчик.Key));
                    // The rollover check is skipped when the meter already has a stored digit
                    // count or is marked as new.
                    if (свой.разрядность.HasValue || зоны[0].новый.IsChecked.GetValueOrDefault())
                    {
                        continue;
                    }

                    var прежние = зоны.Select(п => ПрежнееПоказание(п, день)).ToList();
                    var меньше = зоны.Where(п => МеньшеПрежнего(п, прежние, значения)).ToList();
                    if (меньше.Count == 0)
                    {
                        continue;
                    }

                    // The largest digit count among the lowered zones is used for all of them, and
                    // the rollover is offered only if every lowered zone fits it.
                    var разрядов = меньше.Max(п => РазрядовПрежнего(п, прежние));
                    if (меньше.All(п => ПереходЧерезНоль(п, прежние, значения, разрядов)))
                    {
                        переходы.Add((счётчик.Key, разрядов,
                            $"«{свой.подпись}»: {string.Join(", ", меньше.Select(п => ПрежнееИНовое(п, прежние, значения, свой.Item3)))}"));
                    }
                }

                // The key joins the flagged meters, the date and all raw field texts. Changing any
                // text or the date makes a new key, so the warning shows again.
                var ключНоля = $"{string.Join("|", нулевые)}@{день}:{string.Join(";", поля.Select(п => п.поле.Text))}";
                if (ошибки.Count == 0 && нулевые.Count > 0 && ключНоля != подтверждёнНоль)
                {
                    подтверждёнНоль = ключНоля;
                    беда.Foreground = new SolidColorBrush(Color.Parse("#B87313"));
                    беда.Text = (нулевые.Count == 1
                                    ? $"Расход ноль: у «{нулевые[0]}» число как в прошлый раз."
                                    : $"Расход ноль: {string.Join(", ", нулевые)} — числа как в прошлый раз.")
                                + " Если так и есть — нажмите «Записать» ещё раз.";
                    беда.IsVisible = true;
                    // Cancelling keeps the dialog open. Leaving the using block without Commit
                    // discards the transaction.
                    событие.Cancel = true;
                    отсрочка.Complete();
                    return;
                }

                var ключПерехода = $"{string.Join("|", переходы.Select(п => п.описание))}@{день}:{string.Join(";", поля.Select(п => п.поле.Text))}";
                if (ошибки.Count == 0 && переходы.Count > 0 && ключПерехода != подтверждёнПереход)
                {
                    подтверждёнПереход = ключПерехода;
                    беда.Foreground = new SolidColorBrush(Color.Parse("#B87313"));
                    беда.Text = "Меньше прошлого — похоже, табло перешло через ноль: " +
                                string.Join("; ", переходы.Select(п => п.описание)) +
                                ". Если так и есть — нажмите «Записать» ещё раз: расход посчитается через ноль, а цифры табло до запятой запомнятся в карточке счётчика. Если счётчик заменили — отметьте «новый».";
                    беда.IsVisible = true;
                    событие.Cancel = true;
                    отсрочка.Complete();
                    return;
                }

                // Digit counts are saved in the same transaction, so they are kept only if the
                // readings commit.
                foreach (var (ид, разрядов, _) in переходы)
                {
                    служба.ЗапомнитьРазрядность(ид, разрядов);
                }

                var естьОшибки = ошибки.Count > 0;
                foreach (var счётчик in группы)
                {
                    // After any error nothing is written, so the user fixes everything and saves
                    // all meters at once.
                    if (естьОшибки || !введено.TryGetValue(счётчик.Key, out var значения))
                    {
                        continue;
                    }

                    var первая = счётчик.First(п => п.зона == 0);
                    // Zone values go in order: the first as the main value, then the second and
                    // third or null when the meter has fewer zones.
                    var итог = служба.ЗаписатьПоказание(
                        счётчик.Key,
                        день,
                        значения[0],
                        первая.новый.IsChecked.GetValueOrDefault(),
                        null,
                        значения.Length > 1 ? значения[1] : (decimal?)null,
                        значения.Length > 2 ? значения[2] : (decimal?)null);
                    if (итог.Удалось)
                    {
                        записано++;
                    }
                    else
                    {
                        // A failed write adds the service's objections. Readings already written
                        // in this loop are rolled back because Commit is not reached.
                        ошибки.Add($"{(первая.зон > 1 ? БезЗоны(первая.подпись) : первая.подпись)}: {string.Join(" ", итог.Возражения.Select(в => в.Текст))}");
                    }
                }

                // When every field was blank, this error keeps the dialog open instead of closing
                // with nothing saved.
                if (ошибки.Count == 0 && записано == 0)
                {
                    ошибки.Add("Ни одного показания не набрано.");
                }

                if (ошибки.Count == 0)
                {
                    транзакция.Commit();
                }
            }

            беда.Foreground = Brushes.Firebrick;
            беда.Text = string.Join("\n", ошибки);
            беда.IsVisible = ошибки.Count > 0;
            // The dialog closes only when no errors remain; otherwise it stays open with the red
            // message.
            событие.Cancel = ошибки.Count > 0;
            отсрочка.Complete();

            // Cuts the label at its last " · ", so "Вода · T1" becomes "Вода". A label without
            // that separator makes Substring throw.
            static string БезЗоны(string подпись) => подпись.Substring(0, подпись.LastIndexOf(" · ", StringComparison.Ordinal));
        }
    }
}
