/*
 * Groups lowercase Latin icon codes into four nested static classes: contacts, payment systems,
 * expense and income articles, and accounts. Each member is a compile-time string constant, and no
 * class holds state or logic. Within each nested class every code is distinct, but the same string
 * can appear in more than one group, so a bare code does not identify its group. Because these are
 * `const` fields, C# copies their values into any code that references them. Changing a value
 * therefore takes effect only in code that is rebuilt.
 */
namespace CybeRio.Core;

/// <summary>Коды значков для контактов, платёжных систем, статей и счетов.</summary>
public static class КодыЗначков
{
    /// <summary>Значки контактов.</summary>
    public static class Контакты
    {
        /// <summary>
        /// Contact codes; the general fallback here is "other", while articles use "dots" and
        /// accounts use "star".
        /// </summary>
        public const string Человек = "person";
        /// <summary>
        /// Same string as Статьи.Семья ("family").
        /// </summary>
        public const string Семья = "family";
        public const string Организация = "company";
        public const string Работа = "work";
        /// <summary>
        /// "bank" is also used by Статьи.Банк and Счета.Банк, so contact, article and account bank
        /// icons share one code.
        /// </summary>
        public const string Банк = "bank";
        /// <summary>
        /// Shares the string "shop" with Статьи.Покупки, so the shop contact and the purchases
        /// article have the same code.
        /// </summary>
        public const string Магазин = "shop";
        public const string Врач = "doctor";
        public const string Учитель = "teacher";
        public const string Мастер = "master";
        public const string Доставка = "delivery";
        public const string Партнёр = "partner";
        public const string Прочее = "other";
    }

    /// <summary>Значки платёжных систем.</summary>
    public static class Системы
    {
        /// <summary>
        /// Payment-system codes; none of them repeats a code from the other groups.
        /// </summary>
        public const string Мир = "mir";
        public const string Виза = "visa";
        public const string Мастеркард = "mastercard";
        public const string ДжейСиБи = "jcb";
        public const string Пэйпал = "paypal";
    }

    /// <summary>Значки статей.</summary>
    public static class Статьи
    {
        /// <summary>
        /// Member names and codes often differ in meaning: Продукты maps to "cart", not to a word
        /// for food. Anything matching codes must use the string, not the member name.
        /// </summary>
        public const string Продукты = "cart";
        public const string Кафе = "cafe";
        public const string Покупки = "shop";
        public const string Дом = "home";
        public const string Аренда = "rent";
        public const string Счета = "bill";
        /// <summary>
        /// The same member name Транспорт carries a different code in Счета ("car") than here
        /// ("bus").
        /// </summary>
        public const string Транспорт = "bus";
        public const string Топливо = "fuel";
        public const string Здоровье = "health";
        public const string Аптека = "pill";
        public const string Одежда = "clothes";
        public const string Красота = "beauty";
        /// <summary>
        /// Связь and Телефон are separate articles: Связь uses "phone" and Телефон uses "landline".
        /// Swapping them would change which articles show which icon.
        /// </summary>
        public const string Связь = "phone";
        public const string Развлечения = "fun";
        public const string Спорт = "sport";
        public const string Учёба = "study";
        public const string Книги = "book";
        public const string Дети = "kids";
        public const string Животные = "pet";
        public const string Ремонт = "tools";
        public const string Подарки = "gift";
        public const string Помощь = "charity";
        public const string Путешествия = "travel";
        public const string Налоги = "tax";
        public const string Зарплата = "salary";
        public const string Проценты = "percent";
        /// <summary>
        /// Автомобиль uses "auto", which is separate from Счета.Транспорт ("car").
        /// </summary>
        public const string Автомобиль = "auto";
        public const string Банк = "bank";
        public const string Такси = "taxi";
        public const string Парковка = "parking";
        public const string Страховка = "insurance";
        public const string Кредит = "loan";
        public const string Техника = "appliance";
        public const string Электроника = "gadgets";
        public const string Мебель = "furniture";
        public const string Подписки = "subscription";
        public const string Интернет = "internet";
        public const string Кофе = "coffee";
        public const string Обувь = "shoes";
        public const string Цветы = "flowers";
        public const string Дача = "garden";
        public const string Штрафы = "fine";
        public const string Стирка = "laundry";
        public const string Игры = "games";
        public const string Хобби = "hobby";
        public const string Музыка = "music";
        public const string Телефон = "landline";
        public const string Электричество = "electricity";
        public const string Кран = "faucet";
        public const string Сантехника = "toilet";
        public const string Отопление = "flame";
        public const string Мусор = "trash";
        public const string Лифт = "lift";
        public const string Молоко = "milk";
        public const string Бутылка = "bottle";
        public const string Хлеб = "bread";
        public const string Фастфуд = "burger";
        public const string Пицца = "pizza";
        public const string Медицина = "medicine";
        public const string Колокольчик = "bell";
        public const string Семья = "family";
        public const string Ресторан = "restaurant";
        public const string Мясо = "meat";
        public const string Рыба = "fish";
        public const string Фрукты = "fruit";
        public const string Овощи = "vegetables";
        public const string Сладости = "sweets";
        public const string Торт = "cake";
        public const string Пиво = "beer";
        public const string Сигареты = "cigarettes";
        public const string БытоваяХимия = "household";
        public const string Посуда = "kitchen";
        public const string Уборка = "cleaning";
        public const string Квартплата = "utilities";
        public const string Стройка = "construction";
        public const string Школа = "school";
        public const string Канцелярия = "stationery";
        public const string Игрушки = "toys";
        public const string Кошка = "cat";
        /// <summary>
        /// Питомцы uses "paw", which is distinct from Животные ("pet") and КормЖивотным
        /// ("petfood"), so there are three pet-related article icons.
        /// </summary>
        public const string Питомцы = "paw";
        public const string Анализы = "lab";
        public const string Очки = "glasses";
        public const string Больница = "hospital";
        public const string Велосипед = "bike";
        public const string Поезд = "train";
        public const string Метро = "metro";
        public const string Гостиница = "hotel";
        public const string Отдых = "beach";
        public const string Походы = "camping";
        public const string Билеты = "tickets";
        public const string Театр = "theatre";
        public const string Фото = "photo";
        public const string Компьютер = "computer";
        public const string Документы = "documents";
        public const string Юрист = "lawyer";
        public const string Посылки = "parcels";
        public const string Церковь = "church";
        public const string Лото = "lottery";
        public const string Сбережения = "savings";
        /// <summary>
        /// "invest" and the next code, "crypto", are repeated in Счета as Вложение and
        /// Криптовалюта.
        /// </summary>
        public const string Инвестиции = "invest";
        public const string Криптовалюта = "crypto";
        public const string Кешбэк = "cashback";
        public const string Премия = "bonus";
        public const string Подработка = "sidejob";
        public const string Стоматолог = "dentist";
        public const string Массаж = "spa";
        public const string Парфюмерия = "perfume";
        public const string Украшения = "jewelry";
        public const string Ателье = "sewing";
        public const string Коляска = "stroller";
        public const string ДетскоеПитание = "babyfood";
        /// <summary>
        /// Секции maps to "football", a concrete sport, rather than to a generic word for clubs.
        /// </summary>
        public const string Секции = "football";
        public const string Йога = "yoga";
        public const string Бассейн = "pool";
        public const string Рыбалка = "fishing";
        public const string Аттракционы = "carousel";
        public const string НовыйГод = "newyear";
        public const string ПодарочнаяКарта = "giftcard";
        public const string Яйца = "eggs";
        public const string КормЖивотным = "petfood";
        public const string Мотоцикл = "moto";
        public const string Паром = "ferry";
        public const string Родители = "elderly";
        public const string Ритуальные = "funeral";
        /// <summary>
        /// This is the fallback article code; it is distinct from the contact fallback "other" and
        /// the account fallback "star".
        /// </summary>
        public const string Прочее = "dots";
    }

    /// <summary>Значки счетов.</summary>
    public static class Счета
    {
        /// <summary>
        /// Account icon codes; every string in this class is unique.
        /// </summary>
        public const string Кошелёк = "wallet";
        public const string Карта = "card";
        public const string Наличные = "cash";
        public const string Банк = "bank";
        public const string Копилка = "piggy";
        public const string Сейф = "safe";
        public const string Вклад = "deposit";
        public const string Монеты = "coins";
        /// <summary>
        /// This is the same code as Статьи.Инвестиции ("invest").
        /// </summary>
        public const string Вложение = "invest";
        public const string Криптовалюта = "crypto";
        public const string Металл = "gold";
        /// <summary>
        /// Недвижимость shares "home" with Статьи.Дом, so a property account and the household
        /// article use the same code.
        /// </summary>
        public const string Недвижимость = "home";
        public const string Транспорт = "car";
        /// <summary>
        /// Shares "phone" with Статьи.Связь rather than with Статьи.Телефон ("landline").
        /// </summary>
        public const string Телефон = "phone";
        public const string Долг = "debt";
        public const string Дело = "business";
        /// <summary>
        /// Кредитка ("creditcard") is a separate code from Карта ("card") and from Долг ("debt").
        /// </summary>
        public const string Кредитка = "creditcard";
        public const string Электронный = "ewallet";
        public const string Баллы = "points";
        public const string Брокер = "broker";
        public const string Пенсия = "pension";
        public const string Конверт = "envelope";
        /// <summary>
        /// Закрытый is a plain code like the rest. Nothing in this class connects it to the
        /// Архивный flag on Счёт.
        /// </summary>
        public const string Закрытый = "closed";
        /// <summary>
        /// This is the fallback account code, and it is one of three different fallback strings
        /// across the groups.
        /// </summary>
        public const string Прочее = "star";
    }
}
