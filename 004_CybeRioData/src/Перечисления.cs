using System.Text.Json.Serialization;

namespace CybeRio.Data.Настройки
{
    /// <summary>Колонка ленты операций.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum КолонкаЛенты
    {
        Счёт,
        Статья,
        Проект,
        Кто,
        Кому,
        Где,
        Расход,
        Доход,
        Приход,
        Остаток,
        Примечание,
        Описание,
        Объяснения,
        УчётнаяЗапись
    }

    /// <summary>Плотность строк на экране.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum Плотность
    {
        Мельче,
        Обычная,
        Крупнее
    }

    /// <summary>Как показывать состав: сам выбрать, столбиком или панелью.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum РежимСостава
    {
        Авто,
        Столбик,
        Панель
    }

    /// <summary>Поле, по которому сортируется лента.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ПолеСортировки
    {
        Дата,
        Счёт,
        Статья,
        Проект,
        Кто,
        Кому,
        Где,
        Место,
        Расход,
        Доход,
        Примечание
    }

    /// <summary>Откуда берётся комиссия перевода.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ОткудаКомиссия
    {
        СоСвоегоСчёта,
        СоСчётаСписания,
        СоСчётаЗачисления,
        Откуда,
        Куда,
        Другой
    }
}

namespace CybeRio.Data
{
    /// <summary>Стартовый набор смыслов: четыре основных или по ступеням.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum НаборСмыслов
    {
        Четыре,
        ПоСтупеням,
        Ступени
    }

    /// <summary>Как далеко вперёд смотреть.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum Горизонт
    {
        Неделя,
        Месяц,
        СледующийМесяц,
        Квартал,
        Полгода,
        Год,
        ВесьСрок
    }

    /// <summary>Что считает ритм: записи, расход или доход.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ЧтоВРитме
    {
        Записи,
        Расход,
        Доход
    }

    /// <summary>К чему приложено вложение (файл).</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum КЧемуВложение
    {
        Операция,
        Счёт,
        Проект,
        Трата,
        СообщениеБазы
    }

    /// <summary>Строка бюджета по статье или по проекту.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ВидСтрокиБюджета
    {
        Статья,
        Проект
    }

    /// <summary>Справочник, у которого человек сам задаёт порядок.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum СправочникСПорядком
    {
        Участники,
        Контакты,
        Магазины,
        Меры
    }

    /// <summary>Вид платежей по кредиту.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ВидПлатежа
    {
        Аннуитетный,
        Дифференцированный
    }

    /// <summary>Что рассматривается под лупой.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ЧтоПодЛупой
    {
        Статья,
        Участник,
        Место
    }

    /// <summary>Что показывает режим.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ЧтоВРежиме
    {
        Месяц,
        Год,
        Эпоха,
        ВсеСчета,
        Счёт,
        Счет,
        Статья,
        Смысл
    }

    /// <summary>Разрез, по которому делятся расходы.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum РазрезРасходов
    {
        Где,
        Кому,
        Места,
        Контакты
    }

    /// <summary>Что было в день занятия.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ДеньЗанятия
    {
        Впереди,
        ПоРасписанию,
        Был,
        Бывал = Был,
        Пришёл = Был,
        Сам = ПоРасписанию,
        Отмечено = Был,
        Состоялось = ПоРасписанию,
        Пропуск = Был + 1,
        Пропустил = Пропуск,
        Чрезвычайное = ПоРасписанию,
        Доход = Был,
        Не = Пропуск
    }

    /// <summary>Тон, которым показан срок.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ТонСрока
    {
        Нет,
        НетСроков,
        Спокойно,
        Обычный,
        Нейтральный,
        Ровно,
        Скоро,
        СкороНадо,
        БлизкоНадо,
        ВажныйСкоро,
        Пора,
        Горит,
        Прошло,
        Просрочен,
        Просрочено
    }

    /// <summary>Месяц года: прошедший, текущий или будущий.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ВидМесяцаГода
    {
        Прошлый,
        Прошло,
        Текущий,
        Будущий,
        Прогноз
    }

    /// <summary>Насколько уверенна подсказка.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ВидПодсказки
    {
        Нет,
        Уверенно,
        Спорно,
        Спорная,
        Куча,
        ВеткаКучи,
        Пояснение,
        Предложение
    }

    /// <summary>Куда бросается перетаскиваемое.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum МестоБроска
    {
        Перед,
        После,
        Внутрь,
        /// <summary>То же, что «Перед»: служба справочников зовёт его так.</summary>
        Раньше = Перед
    }

    /// <summary>Погода статьи: как она ведёт себя против обычного.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ВидПогоды
    {
        Нет,
        НеПроверен,
        Пропало = НеПроверен,	// одно состояние: данные пишут «НеПроверен» (обычного платежа нет после его дня + 3), списки погоды — «Пропало» (в «Забыли»),
        Пропадает = НеПроверен,	// строка погоды — «Пропадает» («забыли?»)
        МалоИстории,
        Нечем = МалоИстории,	// одно состояние: данные пишут «МалоИстории» (до месяца меньше года записей), итог и строка погоды читают «Нечем»
        Рано,
        ЕщёРано = Рано,	// одно состояние: данные пишут «Рано» и «НетРасчёта» (месяц идёт), строка погоды читает «ЕщёРано»,
        НетРасчёта = Рано,	// списки погоды — «Рано» (в «Рано судить»)
        Обычно,
        Обычная,
        Текущая,
        Мелочь,
        Больше,
        Меньше,
        Новое,
        НовоеПочтиНет = Новое,	// одно состояние: данные пишут «Новое», строка погоды читает «НовоеПочтиНет»,
        Выскочило = Новое,	// списки погоды — «Выскочило» (в «Удивления»)
        Пропуск,
        Затишье,
        Дно,
        Нагон,
        Немая,
        Гроза,
        Идёт
    }

    /// <summary>Состояние серии повторений.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum СостояниеСерии
    {
        Идёт,
        Задержана,
        Пропущена
    }

    /// <summary>Состояние передачи дежурства.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum СостояниеПередачи
    {
        Нет,
        Скоро,
        Впереди = Скоро,	// одно состояние: данные пишут «Скоро», справка счётчика читает «Впереди»,
        СейчасМожно,
        ПораПередать = СейчасМожно,	// строка квартиры — «ПораПередать», справка — «Открыта»,
        Открыта = СейчасМожно,
        Пропущено,
        ПросроченоНачало = Пропущено	// строка квартиры — «ПросроченоНачало»
    }

    /// <summary>Что произошло с товаром.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ЧтоСТоваром
    {
        Закупка,
        Продажа,
        Списание,
        Затраты,
        Перемещение,
        Удержание,
        ПришлоБезДенег
    }

    /// <summary>Состояние срока повторения.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum СостояниеСрока
    {
        Ожидается,
        Ждёт,
        НеЗаведено,
        Проведено,
        Пропущено
    }

    /// <summary>Режим денег: сосуд, фонтан или камнепад.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum Режим
    {
        Сосуд,
        Фонтан,
        Камнепад
    }

    /// <summary>Откуда взято намерение.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ОткудаНамерение
    {
        Нет,
        Никак,
        Рукой,
        Бюджет,
        ТратыИЦели,
        ИзЦелей
    }

    /// <summary>Вид наблюдения о тратах.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ВидНаблюдения
    {
        Рост,
        Падение,
        Больше,
        Меньше,
        Крупная,
        НеобычноКрупная,
        Повторяется,
        Пропало,
        НовоеМесто,
        НовыйМагазин,
        БезПравила,
        СтатьяВыросла,
        СтатьяУпалаНиже
    }

    /// <summary>Дело, которое итоги месяца предлагают сделать.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ВидДелаИтогов
    {
        Сверка,
        СверкаСБанком,
        ПроведениеЗапланированного,
        ПриСледующем,
        СтраховкаНеПуска
    }

    /// <summary>Исход проверки суммы.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ИсходПроверки
    {
        Сошлось,
        Округление,
        НеМоглоСойтись,
        ОшибкаПрограммы
    }
}

namespace CybeRio.Data.Засев.Глубина
{
    /// <summary>Смысл, задуманный для статьи при засеве.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ЗадуманныйСмысл
    {
        Быт,
        Радость,
        РостИЗапас,
        ДругиеЛюди,
        Спорная,
        Куча
    }
}

