/*
 * Shows a bulk-edit dialog for the rows returned by Отмеченные, then turns the user's choices into
 * a ГрупповаяПравка.Заказ and runs ПрименитьПравку through Занятость.ПокаИдёт. Three short-lived
 * contexts from модель.СоздатьКонтекст load, in turn, the pickers and the shop and contact names,
 * the participants, and hashtag data. The dialog is then assembled from those sources. Tag chips
 * share one set, снятьТеги, with their click handlers, and that set is read only after the dialog
 * closes. When the dialog is confirmed, each field becomes a change flag; if every flag is false,
 * nothing is sent to the database.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    /// <summary>
    /// Групповая правка отмеченных записей: заполненные поля применяются ко всем отмеченным,
    /// пустые ничего не меняют; теги можно и добавить, и снять.
    /// </summary>
	private async Task РазнестиТегиПоОтмеченному_Click()
	{
		// Without a ГлавнаяМодель as DataContext the handler returns without doing anything.
		ГлавнаяМодель модель = this.DataContext as ГлавнаяМодель;
		if (модель != null)
		{
			TopLevel topLevel = TopLevel.GetTopLevel(this);
			// The TopLevel is needed later as the host for ShowAsync.
			if (topLevel != null)
			{
                List<СтрокаРеестра> строки = await this.Отмеченные();
                // An empty selection ends here, which also guarantees that строки[0] exists below.
                if (строки.Count != 0)
                {
					// Only the first marked row decides income or expense. If its ДоходСумма is,
					// say, 500, the article picker offers income articles for the whole selection,
					// even if it is mixed.
					bool доходы = строки[0].ДоходСумма > 0L;
					ВыборСтатьи статья;
					ВыборСчёта счётВыбор;
					ВыборПроекта проект;
					List<string> магазины;
					List<string> контакты;
					using (КонтекстБазы dc = модель.СоздатьКонтекст())
					{
                        статья = new ВыборСтатьи(dc, доходы ? ТипСтатьи.Доход : ТипСтатьи.Расход);
						счётВыбор = new ВыборСчёта(dc, false, false, null);
						// Cleared before the dialog opens; after it closes, a null Выбранная means
						// the account is left unchanged.
						счётВыбор.Очистить();
						проект = new ВыборПроекта(dc);
						// Shops and contacts are limited to non-archived entries, ordered by
						// Упорядочить and reduced to plain names. These are only suggestions:
						// whatever text is typed is sent as ИмяМеста or ИмяКонтакта.
						магазины = СлужбаСправочников.Упорядочить((from м in dc.Магазины
                                                                  where !м.Архивный
                                                                  select м).ToList<Магазин>()).Select((Магазин м) => м.Название).ToList<string>();
						контакты = СлужбаСправочников.Упорядочить((from к in dc.Контакты
                                                                  where !к.Архивный
                                                                  select к).ToList<Контакт>()).Select((Контакт к) => к.Название).ToList<string>();
                    }
					статья.ПодписьЗаведения = "Завести статью";
					// Lets the picker create a missing article by name through ЗавестиСтатью,
					// using the same income or expense type.
					статья.ЗавестиНовую = new Func<string, IПунктДерева>(имя => this.ЗавестиСтатью(модель, доходы, имя));
					AutoCompleteBox разнести = new AutoCompleteBox
					{
						ItemsSource = магазины,
						FilterMode = AutoCompleteFilterMode.Contains,
						MinimumPrefixLength = 0,
						PlaceholderText = "магазин или место — как называете"
					};
					List<ПунктСправочника> цели;
					using (КонтекстБазы dc = модель.СоздатьКонтекст())
					{
						// Participants keep their Ид because the chosen one is sent to the order
						// by Ид rather than by name.
						цели = СлужбаСправочников.Упорядочить((from у in dc.Участники
                                                              where !у.Архивный
                                                              select у).ToList<Участник>()).Select((Участник у) => new ПунктСправочника(у.Ид, у.Название, null, 0, null)).ToList<ПунктСправочника>();
					}
					AutoCompleteBox вжурнал = new AutoCompleteBox
					{
						ItemsSource = цели,
						HorizontalAlignment = HorizontalAlignment.Stretch,
						PlaceholderText = "участник — кто",
						FilterMode = AutoCompleteFilterMode.ContainsOrdinal,
						ValueMemberBinding = new Binding("Название")
					};
					СписокПоФокусу.SetВключён(вжурнал, true);
					ВыборИзСписка.SetВключён(вжурнал, true);
					CheckBox снятьУчастника = new CheckBox
					{
						Content = "Снять участника со всех отмеченных",
						FontSize = 12.0
					};
					AutoCompleteBox разнестиК = new AutoCompleteBox
					{
						ItemsSource = контакты,
						FilterMode = AutoCompleteFilterMode.Contains,
						MinimumPrefixLength = 0,
						PlaceholderText = "человек или организация — кому/от кого"
					};
					CheckBox снятьКонтакта = new CheckBox
					{
						Content = "Стереть контакта у всех отмеченных",
						FontSize = 12.0
					};
					CheckBox снятьПроект = new CheckBox
					{
						Content = "Снять проект со всех отмеченных",
						FontSize = 12.0
					};
					CheckBox снятьМесто = new CheckBox
					{
						Content = "Стереть место у всех отмеченных",
						FontSize = 12.0
					};
					// Keyed by Хештеги.Ключ; the value holds the first spelling seen and the
					// number of times the tag occurs in notes belonging to the marked operations.
					Dictionary<string, (string, int)> тегиОтмеченных = new Dictionary<string, (string, int)>(StringComparer.Ordinal);
					List<string> список = new List<string>();
					using (КонтекстБазы dc = модель.СоздатьКонтекст())
					{
                        HashSet<Guid> набор = строки.Select((СтрокаРеестра с) => с.ОперацияИд.Value).ToHashSet<Guid>();
						HashSet<string> множество = new HashSet<string>(StringComparer.Ordinal);
						// Every operation and split whose note contains '#' is read, not just the
						// marked ones, because список feeds suggestions from the whole database.
						// Splits are mapped to their ОперацияИд, so a tag in a split counts toward
						// its operation.
						var срезОпераций = (from о in dc.Операции.AsNoTracking<Операция>()
                                            where о.Примечание != null && о.Примечание.Contains("#")
                                            select new { о.Ид, о.Примечание }).ToList();
						foreach (var запись in срезОпераций.Concat((from р in dc.Разбиения.AsNoTracking<СтрокаРазбиения>()
                                                                   where р.Примечание != null && р.Примечание.Contains("#")
                                                                   select new { Ид = р.ОперацияИд, р.Примечание }).ToList()))
						{
							foreach (string тег in Хештеги.Разобрать(запись.Примечание))
							{
								string ключТега = Хештеги.Ключ(тег);
								// список keeps only the first spelling for each key, so different
								// spellings of one tag are not suggested twice.
								if (множество.Add(ключТега))
								{
									список.Add(тег);
								}
								if (набор.Contains(запись.Ид))
								{
									(string, int) было;
									// Counts occurrences, not operations: a tag found in the notes
									// of two marked operations and in one of their splits gets a
									// count of 3.
									тегиОтмеченных[ключТега] = (тегиОтмеченных.TryGetValue(ключТега, out было) ? new ValueTuple<string, int>(было.Item1, было.Item2 + 1) : new ValueTuple<string, int>(тег, 1));
								}
							}
						}
                    }
					HashSet<string> снятьТеги = new HashSet<string>(StringComparer.Ordinal);
					WrapPanel чипы = new WrapPanel
					{
						Orientation = Orientation.Horizontal
					};
					// Chips are ordered by count descending, and ties are broken by label.
					foreach ((string ключ, (string метка, int число)) in from п in тегиОтмеченных
                                                                     orderby п.Value.Item2 descending, п.Value.Item1
                                                                     select п)
					{
						TextBlock надпись = new TextBlock
						{
							Text = метка + " · " + число.ToString(),
							FontSize = 12.0
						};
						Button чип = new Button
						{
							Content = надпись,
							Padding = new Thickness(9.0, 2.0),
							Margin = new Thickness(0.0, 0.0, 6.0, 6.0),
							MinHeight = 0.0,
							CornerRadius = new CornerRadius(11.0)
						};
						ToolTip.SetTip(чип, "Щёлкните — тег будет снят со всех отмеченных; ещё раз — оставить");
						string ключЧипа = ключ;
						// The first click adds the key to снятьТеги, strikes the label through and
						// dims the chip to 0.5; a second click removes the key and restores the
						// chip.
						чип.Click += delegate(object? _, RoutedEventArgs _)
						{
							bool былСнят = снятьТеги.Contains(ключЧипа);
							if (былСнят)
							{
								снятьТеги.Remove(ключЧипа);
							}
							else
							{
								снятьТеги.Add(ключЧипа);
							}
							надпись.TextDecorations = (былСнят ? null : TextDecorations.Strikethrough);
							чип.Opacity = (былСнят ? 1.0 : 0.5);
						};
						чипы.Children.Add(чип);
					}
					// Free-text box for new tags, with suggestions drawn from every tag found in
					// the database.
					AutoCompleteBox теги = new AutoCompleteBox
					{
						ItemsSource = список,
						MinimumPrefixLength = 0,
						PlaceholderText = "добавить теги — #отпуск #Сочи"
					};
					ПодсказкаТегов.SetВключена(теги, true);
					FAContentDialog диалог = new FAContentDialog
					{
						Title = string.Format("Изменить отмеченные записи ({0})", строки.Count),
						Content = new StackPanel
						{
							Width = 440.0,
							Spacing = 6.0,
							Children = 
							{
								new TextBlock
								{
									Text = "Заполненные поля применятся ко всем отмеченным; пустые ничего не изменят.",
									FontSize = 12.5,
									TextWrapping = TextWrapping.Wrap
								},
								РазделРеестра.Подпись(доходы ? "Статья дохода (по первой отмеченной)" : "Статья расхода (по первой отмеченной)"),
								new ПолеВыбора
								{
									DataContext = статья
								},
								РазделРеестра.Подпись("Счёт — только в той же единице учёта"),
								new ПолеВыбора
								{
									DataContext = счётВыбор
								},
								РазделРеестра.Подпись("Проект"),
								new ПолеВыбора
								{
									DataContext = проект
								},
								снятьПроект,
								РазделРеестра.Подпись("Где"),
								разнести,
								снятьМесто,
								РазделРеестра.Подпись("Кому / от кого — контакт"),
								разнестиК,
								снятьКонтакта
							}
						},
						PrimaryButtonText = "Применить",
						CloseButtonText = "Отмена",
						DefaultButton = FAContentDialogButton.Primary
					};
					// The participant section is added only when at least one non-archived
					// participant exists.
					if (цели.Count > 0)
					{
						if (диалог.Content is StackPanel панель)
						{
							панель.Children.Add(РазделРеестра.Подпись("Кто — участник"));
							панель.Children.Add(вжурнал);
							панель.Children.Add(снятьУчастника);
						}
					}
					// Tags come last. The header mentions click-to-remove only when there are
					// chips to click.
					if (диалог.Content is StackPanel панельТегов)
					{
						панельТегов.Children.Add(РазделРеестра.Подпись((чипы.Children.Count > 0) ? "Теги — щелчок по тегу снимает его со всех отмеченных" : "Теги"));
						if (чипы.Children.Count > 0)
						{
							панельТегов.Children.Add(чипы);
						}
						панельТегов.Children.Add(теги);
					}
					диалог.Opened += (д, _) => this.ПриОткрытииПравки(д);
					// Any result other than Primary abandons the edit and changes nothing.
					if ((await диалог.ShowAsync(topLevel)) != FAContentDialogResult.Primary)
					{
						return;
					}
					string куда = (разнести.Text ?? string.Empty).Trim();
					bool естьСтатья = !(статья.Выбранная == null);
					bool естьСчёт = !(счётВыбор.Выбранная == null);
					// Each field is changed when a value is given or its clear box is ticked. If a
					// project is picked and the box is also ticked, ПроектИд below becomes null,
					// so clearing wins.
					bool менятьПроект = !(проект.Проект == null) || снятьПроект.IsChecked.GetValueOrDefault();
					bool менятьМесто = куда.Length > 0 || снятьМесто.IsChecked.GetValueOrDefault();
					// Only a selected ПунктСправочника counts; text typed into the box that
					// matches no item does not.
					bool менятьУчастника = вжурнал.SelectedItem is ПунктСправочника || снятьУчастника.IsChecked.GetValueOrDefault();
					string имяКонтакта = (разнестиК.Text ?? string.Empty).Trim();
					bool менятьКонтакта = имяКонтакта.Length > 0 || снятьКонтакта.IsChecked.GetValueOrDefault();
					// Splits on space, comma and semicolon, adds '#' where it is missing, keeps
					// what Хештеги.ЭтоТег accepts, and drops case-insensitive duplicates, keeping
					// the first. For "отпуск, #Сочи #сочи" the candidates are "#отпуск" and
					// "#Сочи".
					List<string> отметки = (from т in (теги.Text ?? string.Empty).Split(new char[]
					{
						' ',
						',',
						';'
					}, StringSplitOptions.RemoveEmptyEntries)
										  select т.StartsWith('#') ? т : ("#" + т)).Where(Хештеги.ЭтоТег).Distinct(StringComparer.OrdinalIgnoreCase).ToList<string>();
					bool менятьТеги = отметки.Count > 0 || снятьТеги.Count > 0;
					// With nothing to change, the user is told so and the database is not opened.
					if (!естьСтатья && !естьСчёт && !менятьПроект && !менятьМесто && !менятьУчастника && !менятьКонтакта && !менятьТеги)
					{
						await this.Сказать("Ничего не заполнено", "Все поля пусты — записи не тронуты.");
						return;
					}
					List<Guid> иды = строки.Select((СтрокаРеестра с) => с.ОперацияИд.Value).ToList<Guid>();
					ГрупповаяПравка.Заказ заказ = new ГрупповаяПравка.Заказ
					{
						СнятьТеги = снятьТеги.ToList<string>(),
						ПодписьСнятых = string.Join(" ", снятьТеги.Select(delegate(string ключ)
						{
                            (string метка, int число) найдено;
							return тегиОтмеченных.TryGetValue(ключ, out найдено) ? найдено.Item1 : ключ;
						})),
						ДобавитьТеги = отметки,
						СтатьяИд = (естьСтатья ? статья.Выбранная?.Ид : null),
						Статья = статья.Выбранная?.Название,
						СчётИд = (естьСчёт ? счётВыбор.Выбранная?.Ид : null),
						Счёт = счётВыбор.Выбранная?.Название,
						СчётВместо = (модель.ОтборСчёта is { Всё: false, Группа: false, Ветвь: false, Ид: Guid отборИд } ? отборИд : null),
						МенятьПроект = менятьПроект,
						ПроектИд = (снятьПроект.IsChecked.GetValueOrDefault() ? null : проект.Проект?.Ид),
						Проект = проект.Проект?.Название,
						МенятьУчастника = менятьУчастника,
						УчастникИд = (снятьУчастника.IsChecked.GetValueOrDefault() ? null : (вжурнал.SelectedItem as ПунктСправочника)?.Ид),
						Участник = (вжурнал.SelectedItem as ПунктСправочника)?.Название,
						МенятьКонтакта = менятьКонтакта,
						ИмяКонтакта = (снятьКонтакта.IsChecked.GetValueOrDefault() ? null : имяКонтакта),
						МенятьМесто = менятьМесто,
						ИмяМеста = (снятьМесто.IsChecked.GetValueOrDefault() ? null : куда)
					};
					// Runs ПрименитьПравку with the status text shown, then passes the returned
					// notes to ПослеПравки.
					ИтогРаботы<IReadOnlyList<string>> результат = await Занятость.ПокаИдёт<IReadOnlyList<string>>(this, "Меняю отмеченные записи…", х => this.ПрименитьПравку(х, модель, иды, заказ), заметки => this.ПослеПравки(модель, заметки), модель.Сессия, false, false, "Записи изменены — перечитываю ленту…");
					// A refused run shows nothing. An error shows its message, and success joins
					// the returned notes into one line.
					if (!результат.Отказано)
					{
						if (результат.Беда != null)
						{
							await this.Сказать("Не получилось", "Записи не изменены — в базе всё как было: " + результат.Беда.Message);
						}
						else
						{
							await this.Сказать("Готово", string.Join(" ", результат.Значение ?? Array.Empty<string>()));
						}
					}
				}
			}
		}
	}
}
