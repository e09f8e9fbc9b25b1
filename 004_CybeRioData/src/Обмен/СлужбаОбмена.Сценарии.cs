using System;
using System.Collections.Generic;

#pragma warning disable IL2026, IL3050

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    /// <summary>Снимок базы целиком, один-в-один мгновенному состоянию.</summary>
    public sealed record Пакет(int Версия, string ИмяБазы, string ИдентификаторБазы, string Устройство,
        DateTime Собран, List<ЕдиницаП> Единицы, List<СчётП> Счета, List<СтатьяП> Статьи, List<ПроектП> Проекты,
        List<ИмяП> Магазины, List<ИмяП> Контакты, List<ИмяП> Участники, List<ОперацияП> Операции,
        List<ВложениеП> Вложения, List<УдалениеП> Удаления, List<ЦенаП> Цены)
    {
        /// <summary>
        /// None of these init-only members has an initializer, so any member left out of the object
        /// initializer stays null. Code that reads them must treat null apart from an empty list.
        /// </summary>
        public List<СценарийП> Сценарии { get; init; }
        public List<ПравилоП> Правила { get; init; }
        /// <summary>
        /// Deletions for each section travel in their own УдалениеП list, separate from that
        /// section's items, so one record type serves every section.
        /// </summary>
        public List<УдалениеП> УдаленияСценариев { get; init; }
        public List<УдалениеП> УдаленияПравил { get; init; }
        public List<СчётчикП> Счётчики { get; init; }
        public List<ПоказаниеП> Показания { get; init; }
        public List<УдалениеП> УдаленияСчётчиков { get; init; }
        public List<УдалениеП> УдаленияПоказаний { get; init; }
        public List<МашинаП> Машины { get; init; }
        public List<ПробегП> Пробеги { get; init; }
        public List<СрокП> Сроки { get; init; }
        public List<ОтметкаП> Отметки { get; init; }
        public List<УдалениеП> УдаленияМашин { get; init; }
        public List<УдалениеП> УдаленияПробегов { get; init; }
        public List<УдалениеП> УдаленияСроков { get; init; }
        public List<УдалениеП> УдаленияОтметок { get; init; }
        public List<ПитомецП> Питомцы { get; init; }
        public List<ВесП> Веса { get; init; }
        public List<УдалениеП> УдаленияПитомцев { get; init; }
        public List<УдалениеП> УдаленияВесов { get; init; }
        public List<ЗанятиеП> Занятия { get; init; }
        public List<ПродукцияП> Продукции { get; init; }
        public List<ПоголовьеП> Поголовья { get; init; }
        public List<УдалениеП> УдаленияЗанятий { get; init; }
        public List<УдалениеП> УдаленияПродукций { get; init; }
        public List<УдалениеП> УдаленияПоголовий { get; init; }
        public List<ЧеловекП> Люди { get; init; }
        public List<ЗанятиеСемьиП> ЗанятияСемьи { get; init; }
        public List<ПосещениеП> Посещения { get; init; }
        public List<УдалениеП> УдаленияЛюдей { get; init; }
        public List<УдалениеП> УдаленияЗанятийСемьи { get; init; }
        public List<УдалениеП> УдаленияПосещений { get; init; }
        public List<ЛекарствоП> Лекарства { get; init; }
        public List<УдалениеП> УдаленияЛекарств { get; init; }
        public List<КассаП> Кассы { get; init; }
        public List<СемьяКлассаП> СемьиКлассовИгроков { get; init; }
        public List<СборКассыП> СборыКассы { get; init; }
        public List<ВзносКассыП> ВзносыКассы { get; init; }
        public List<УдалениеП> УдаленияКасс { get; init; }
        public List<УдалениеП> УдаленияСемейКлассов { get; init; }
        public List<УдалениеП> УдаленияСборовКассы { get; init; }
        public List<УдалениеП> УдаленияВзносовКассы { get; init; }
        public List<СверкаП> Сверки { get; init; }
        /// <summary>
        /// This is a plain string list, unlike the typed record lists around it.
        /// </summary>
        public List<string> СекретыПутей { get; init; }
        /// <summary>
        /// Being nullable, each bool? setting has three states, so a package can leave the setting
        /// unspecified rather than forcing false.
        /// </summary>
        public bool? НуженИнтернетПриПлатежах { get; init; }
        public List<УдалениеП> УдаленияСтатей { get; init; }
        public List<УдалениеП> УдаленияСчетов { get; init; }
        public List<УдалениеП> УдаленияСверок { get; init; }
        public List<УдалениеП> УдаленияСверокИмён { get; init; }
        public List<УдалениеП> УдаленияКонтактов { get; init; }
        public List<УдалениеП> УдаленияНаборов { get; init; }
        public List<СмыслП> Смыслы { get; init; }
        public List<УдалениеП> УдаленияСмыслов { get; init; }
        public bool? ИмяБазыЗаблокирован { get; init; }
        public bool? ИдентификаторыШифровокЗаблокированы { get; init; }
        public bool? ЁКлючКИМетке { get; init; }
        public List<ЭпохаП> Эпохи { get; init; }
        public List<УдалениеП> УдаленияЭпох { get; init; }
        public bool? ХранитьРасшифровки { get; init; }
        public bool? КормитьСобойВладеющего { get; init; }
        /// <summary>
        /// This is the only member marked nullable with ?, although the unmarked lists can be null
        /// too when they are not set.
        /// </summary>
        public string? Заметки { get; init; }
        /// <summary>
        /// These last three sections carry only Guid identifiers, not full records.
        /// </summary>
        public List<Guid> ШаблоныСправки { get; init; }
        public List<Guid> НастройкиТерминала { get; init; }
        public List<Guid> ИзвестныеЕдиницы { get; init; }
    }

    /// <summary>
    /// Record equality compares List members by reference, so two scenarios with equal but
    /// separately built Вопросы or Строки lists are not equal. Порядок and ПорядокИзбранного are
    /// independent order values, one for the general list and one for favourites.
    /// </summary>
    public sealed record СценарийП(Guid Ид, string Название, string Примечание, int Порядок, bool Архивный,
        bool Избранное, int ПорядокИзбранного, DateTime Ревизия, List<ВопросП> Вопросы, List<СтрокаСценарияП> Строки);
}
