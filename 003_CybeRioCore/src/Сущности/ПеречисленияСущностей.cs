using System.Text.Json.Serialization;

namespace CybeRio.Core.Сущности;

/// <summary>Вид срока: что напоминает дата.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидСрока
{
    /// <summary>Документ или услуга с окончанием срока.</summary>
    ДокументИлиУслуга = 0,
    /// <summary>Страховка.</summary>
    Страховка = 1,
    /// <summary>Техосмотр.</summary>
    Техосмотр = 2,
    /// <summary>Техобслуживание.</summary>
    Техобслуживание = 3,
    /// <summary>Смена шин.</summary>
    Шины = 4,
    /// <summary>Срок хранения товара.</summary>
    ХранениеТовара = 5,
    /// <summary>Налог.</summary>
    Налог = 6,
    /// <summary>Прививка питомца.</summary>
    Прививка = 7,
    /// <summary>Обработка от паразитов.</summary>
    ОбработкаОтПаразитов = 8,
    /// <summary>Особый уход.</summary>
    УходОсобый = 9,
    /// <summary>Осмотр у ветеринара.</summary>
    ОсмотрУВетеринара = 10,
    /// <summary>Купить лекарство.</summary>
    КупитьЛекарство = 11,
    /// <summary>Платёж, напоминание о платеже.</summary>
    Платёж = 12,
    /// <summary>Проверка здоровья: медосмотр, анализы.</summary>
    ПроверкаЗдоровья = 13,
    /// <summary>Повторяемая справка или рецепт.</summary>
    СерийныйПлатёж = 14,
    /// <summary>Продление: полис, договор.</summary>
    Продление = 15,
    /// <summary>Свой срок, следующий ставится вручную.</summary>
    Описанный = 16,
    /// <summary>Доверенность.</summary>
    Доверенность = 17,
    /// <summary>Абонемент.</summary>
    Абонемент = 18,
    /// <summary>План.</summary>
    План = 19,
    /// <summary>Цель.</summary>
    Цель = 20,
    /// <summary>Отпуск.</summary>
    Отпуск = 21,
    /// <summary>Гостехосмотр.</summary>
    Гососмотр = 22,
    /// <summary>ТО по пробегу.</summary>
    КпэмоТО = 23,
    /// <summary>Замена масла.</summary>
    ЗаменаМасла = 24,
    /// <summary>Сезонная резина.</summary>
    СезоннаяРезина = 25,
    /// <summary>Малый сервис.</summary>
    МалыйСервис = 26,
    /// <summary>Патент.</summary>
    Патент = 27,
    /// <summary>Единый налог.</summary>
    ЕдиныйНалог = 28,
    /// <summary>Прочее.</summary>
    Прочее = 29,
    /// <summary>Вид сверх знакомых старым версиям.</summary>
    Больше = 30,
    /// <summary>Другое имя <see cref="УходОсобый"/>.</summary>
    Уход = УходОсобый,
    /// <summary>Другое имя <see cref="ОсмотрУВетеринара"/>.</summary>
    ВетВизит = ОсмотрУВетеринара,
    /// <summary>Другое имя <see cref="ОсмотрУВетеринара"/>.</summary>
    Осмотр = ОсмотрУВетеринара,
    /// <summary>Другое имя <see cref="ОбработкаОтПаразитов"/>.</summary>
    Обработка = ОбработкаОтПаразитов,
    /// <summary>Другое имя <see cref="КупитьЛекарство"/>.</summary>
    Лекарство = КупитьЛекарство,
    /// <summary>Другое имя <see cref="Техобслуживание"/>.</summary>
    ТехОбслуживание = Техобслуживание,
    /// <summary>Другое имя <see cref="Платёж"/>.</summary>
    Напоминание = Платёж,
    /// <summary>Другое имя <see cref="Платёж"/>.</summary>
    ОплатаНапоминания = Платёж,
    /// <summary>Другое имя <see cref="Платёж"/>.</summary>
    Платежи = Платёж,
    /// <summary>Другое имя <see cref="Платёж"/>.</summary>
    ПлатёжнаяДата = Платёж
}

/// <summary>Вид счётчика.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидСчётчика
{
    /// <summary>Холодная вода.</summary>
    ХолоднаяВода = 0,
    /// <summary>Горячая вода.</summary>
    ГорячаяВода = 1,
    /// <summary>Электричество.</summary>
    Электричество = 2,
    /// <summary>Газ.</summary>
    Газ = 3,
    /// <summary>Тепло.</summary>
    Тепло = 4,
    /// <summary>Другой счётчик.</summary>
    Другое = 5,
    /// <summary>Абонемент.</summary>
    Абонемент = 6,
    /// <summary>Другое имя <see cref="ХолоднаяВода"/>.</summary>
    ВодаХолодная = ХолоднаяВода,
    /// <summary>Другое имя <see cref="ХолоднаяВода"/>.</summary>
    ХВС = ХолоднаяВода,
    /// <summary>Другое имя <see cref="ГорячаяВода"/>.</summary>
    ВодаГорячая = ГорячаяВода,
    /// <summary>Другое имя <see cref="ГорячаяВода"/>.</summary>
    ГВС = ГорячаяВода,
    /// <summary>Другое имя <see cref="Электричество"/>.</summary>
    Электроэнергия = Электричество,
    /// <summary>Другое имя <see cref="Электричество"/>.</summary>
    ЭЭ = Электричество,
    /// <summary>Другое имя <see cref="Тепло"/>.</summary>
    Отопление = Тепло,
    /// <summary>Другое имя <see cref="Тепло"/>.</summary>
    Теплоэнергия = Тепло,
    /// <summary>Другое имя <see cref="Другое"/>.</summary>
    Произвольный = Другое
}

/// <summary>Пол питомца; номер пункта в списке выбора.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ПолПитомца
{
    /// <summary>Не указан.</summary>
    НеУказан = 0,
    /// <summary>Мальчик.</summary>
    Мальчик = 1,
    /// <summary>Девочка.</summary>
    Девочка = 2,
    /// <summary>Другое имя <see cref="НеУказан"/>.</summary>
    Не_указан = НеУказан,
    /// <summary>Другое имя <see cref="НеУказан"/>.</summary>
    Неизвестен = НеУказан,
    /// <summary>Другое имя <see cref="Мальчик"/>.</summary>
    Самец = Мальчик,
    /// <summary>Другое имя <see cref="Мальчик"/>.</summary>
    Мужской = Мальчик,
    /// <summary>Другое имя <see cref="Мальчик"/>.</summary>
    Кобель = Мальчик,
    /// <summary>Другое имя <see cref="Девочка"/>.</summary>
    Сука = Девочка
}

/// <summary>Роль карточки питомца.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum РольПитомца
{
    /// <summary>Своё животное.</summary>
    Животное = 0,
    /// <summary>Помёт.</summary>
    Помёт = 1,
    /// <summary>Детёныш из помёта.</summary>
    Детёныш = 2,
    /// <summary>Ученик дрессуры.</summary>
    Ученик = 3,
    /// <summary>Подопечный на передержке.</summary>
    Подопечный = 4,
    /// <summary>Группа подворья.</summary>
    Подворье = 5,
    /// <summary>Другое имя <see cref="Подопечный"/>: занятие «приют», его вкладка — подопечные.</summary>
    Приют = Подопечный,
    /// <summary>Другое имя <see cref="Помёт"/>: занятие «питомник», его вкладка — помёты.</summary>
    Питомник = Помёт,
    /// <summary>Другое имя <see cref="Ученик"/>: занятие «дрессура», его вкладка — ученики.</summary>
    Дрессура = Ученик,
    /// <summary>Гнездо.</summary>
    Гнездо = 9,
    /// <summary>Другое имя <see cref="Помёт"/>: вкладка помётов.</summary>
    Посев = Помёт,
    /// <summary>Другое имя <see cref="Детёныш"/>: запись, что ведётся в помёте (хранит ПомётИд).</summary>
    ПомётРодитель = Детёныш,
    /// <summary>Другое имя <see cref="Животное"/>.</summary>
    Наш = Животное,
    /// <summary>Другое имя <see cref="Животное"/>.</summary>
    Питомец = Животное,
    /// <summary>Другое имя <see cref="Животное"/>.</summary>
    Свой = Животное,
    /// <summary>Другое имя <see cref="Животное"/>.</summary>
    Домашний = Животное,
    /// <summary>Другое имя <see cref="Животное"/>.</summary>
    Спутник = Животное,
    /// <summary>Другое имя <see cref="Животное"/>.</summary>
    ЖивётСоМнойДома = Животное,
    /// <summary>Другое имя <see cref="Животное"/>.</summary>
    Взрослый = Животное,
    /// <summary>Другое имя <see cref="Помёт"/>.</summary>
    Помет = Помёт,
    /// <summary>Другое имя <see cref="Детёныш"/>.</summary>
    ПомётРебёнок = Детёныш,
    /// <summary>Другое имя <see cref="Детёныш"/>.</summary>
    МалышПомёта = Детёныш,
    /// <summary>Другое имя <see cref="Детёныш"/>.</summary>
    Ребёнок = Детёныш,
    /// <summary>Другое имя <see cref="Детёныш"/>.</summary>
    Подросший = Детёныш,
    /// <summary>Другое имя <see cref="Подворье"/>.</summary>
    ГруппаПодворья = Подворье
}

/// <summary>Статус питомца.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum СтатусПитомца
{
    /// <summary>Принят.</summary>
    Принят = 3,
    /// <summary>Пристроен.</summary>
    Пристроен = 1,
    /// <summary>В помёте.</summary>
    Помёт = 2,
    /// <summary>Свободен (новый детёныш, к нему же возвращает «Освободить»): в помёте он в продаже.</summary>
    Оставлен = 0,
    /// <summary>Детёныш оставлен себе.</summary>
    ОставленВПомёте = 4,
    /// <summary>Забронирован.</summary>
    Забронирован = 5,
    /// <summary>Продан.</summary>
    Продан = 6,
    /// <summary>Ищет дом.</summary>
    ИщетДом = 7,
    /// <summary>На передержке.</summary>
    НаПередержке = 8,
    /// <summary>На лечении.</summary>
    НаЛечении = 9,
    /// <summary>Другое имя <see cref="Оставлен"/>.</summary>
    Свободен = Оставлен,
    /// <summary>Другое имя <see cref="НаЛечении"/>.</summary>
    ВЛечении = НаЛечении,
    /// <summary>Другое имя <see cref="НаПередержке"/>.</summary>
    Передержка = НаПередержке
}

/// <summary>Выбытие питомца.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВыбытиеПитомца
{
    /// <summary>Ещё здесь.</summary>
    Нет = 0,
    /// <summary>Пристроен, отдан в руки.</summary>
    Пристроен = 1,
    /// <summary>Умер, нет с нами.</summary>
    Умер = 2,
    /// <summary>Другое имя <see cref="Нет"/>: оставлен дома, не выбыл.</summary>
    Оставлен = Нет,
    /// <summary>Другое имя <see cref="Нет"/>.</summary>
    Дома = Нет,
    /// <summary>Другое имя <see cref="Нет"/>.</summary>
    Жив = Нет,
    /// <summary>Другое имя <see cref="Нет"/>.</summary>
    Местное = Нет,
    /// <summary>Другое имя <see cref="Пристроен"/>.</summary>
    Отдан = Пристроен,
    /// <summary>Другое имя <see cref="Пристроен"/>.</summary>
    ОтдалиВРуки = Пристроен,
    /// <summary>Другое имя <see cref="Умер"/>.</summary>
    НетСНами = Умер
}

/// <summary>Вид примерки плана.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидПримерки
{
    /// <summary>Кредит.</summary>
    Кредит = 0,
    /// <summary>Сдвиг трат.</summary>
    СдвигТрат = 1,
    /// <summary>Сдвиг доходов.</summary>
    СдвигДоходов = 2,
    /// <summary>Единичный расход.</summary>
    ЕдиничныйРасход = 3,
    /// <summary>Единичный доход.</summary>
    ЕдиничныйДоход = 4,
    /// <summary>Другое имя <see cref="ЕдиничныйРасход"/>.</summary>
    Трата = ЕдиничныйРасход,
    /// <summary>Другое имя <see cref="ЕдиничныйДоход"/>.</summary>
    Доход = ЕдиничныйДоход,
    /// <summary>Другое имя <see cref="СдвигДоходов"/>.</summary>
    Доходы = СдвигДоходов
}

/// <summary>Роль человека в семье: вкладка раздела «Семья».</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum РольВСемье
{
    /// <summary>Ребёнок.</summary>
    Ребёнок = 0,
    /// <summary>Родитель, пожилой.</summary>
    Родитель = 1,
    /// <summary>Ученик.</summary>
    Ученик = 2,
    /// <summary>Родня.</summary>
    Родня = 3,
    /// <summary>Взрослый.</summary>
    Взрослый = 4,
    /// <summary>Касса класса.</summary>
    Взнос = 5,
    /// <summary>Другое имя <see cref="Ребёнок"/>.</summary>
    Ребенок = Ребёнок,
    /// <summary>Другое имя <see cref="Родитель"/>.</summary>
    Пожилой = Родитель,
    /// <summary>Другое имя <see cref="Родня"/>.</summary>
    Родственник = Родня,
    /// <summary>Другое имя <see cref="Взнос"/>.</summary>
    Вложение = Взнос
}

/// <summary>Где живёт родитель.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ЖильёРодителя
{
    /// <summary>С нами.</summary>
    СНами = 0,
    /// <summary>Отдельно.</summary>
    Отдельно = 1,
    /// <summary>В пансионате.</summary>
    Пансионат = 2,
    /// <summary>Другое имя <see cref="СНами"/>.</summary>
    Выбрано = СНами
}

/// <summary>Как оплачивается занятие.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ОплатаЗанятия
{
    /// <summary>За каждое занятие.</summary>
    ЗаКаждое = 0,
    /// <summary>Абонемент.</summary>
    Абонемент = 1,
    /// <summary>По месяцам.</summary>
    ПоМесяцам = 2,
    /// <summary>Другое имя <see cref="ПоМесяцам"/>.</summary>
    ВМесяц = ПоМесяцам
}

/// <summary>Налоговый вычет за занятие.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВычетЗанятия
{
    /// <summary>Без вычета.</summary>
    Нет = 0,
    /// <summary>Другое имя <see cref="Нет"/>.</summary>
    Обычное = Нет,
    /// <summary>Обучение.</summary>
    Обучение = 1,
    /// <summary>Спорт.</summary>
    Спорт = 2
}
