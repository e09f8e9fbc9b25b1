/*
 * Defines the exchange package as a nested record whose init-only properties each pass straight
 * through to a private field of their own. The properties hold lists of records for pets, family,
 * class cash boxes, reconciliations, meanings and epochs; lists of УдалениеП deletions; a few
 * nullable flags; a currency string; and lists of Guids. Values can be assigned only in an object
 * initializer or a with-expression, and no member here checks or transforms them. A
 * with-expression copies the fields one by one, so the copy shares the same List instances as its
 * source. Record equality compares those fields, so lists are compared by reference, not by
 * contents.
 */
using System.Text.Json;


namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    public sealed partial record Пакет
    {
        /// <summary>
        /// The getter returns the stored list itself, so callers can still add or remove items even
        /// though the property cannot be reassigned after creation.
        /// </summary>
        public List<ВесП> ВесПитомцев { get => petWeights; init => petWeights = value; }
        /// <summary>
        /// Every deletion list uses the same element type, УдалениеП, so which kind of entity an
        /// entry removes is carried only by the property that holds it.
        /// </summary>
        public List<УдалениеП> УдаленияПитомцев { get => extraDeletions1; init => extraDeletions1 = value; }
        public List<УдалениеП> УдаленияВеса { get => extraDeletions2; init => extraDeletions2 = value; }
        public List<ЗанятиеП> ЗанятияПитомцев { get => activities; init => activities = value; }
        public List<ПродукцияП> ПродукцияПитомцев { get => petProducts; init => petProducts = value; }
        public List<ПоголовьеП> ПоголовьеПитомцев { get => livestock; init => livestock = value; }
        public List<УдалениеП> УдаленияЗанятий { get => activityDeletions; init => activityDeletions = value; }
        public List<УдалениеП> УдаленияПродукции { get => extraDeletions4; init => extraDeletions4 = value; }
        public List<УдалениеП> УдаленияПоголовья { get => extraDeletions5; init => extraDeletions5 = value; }
        /// <summary>
        /// Family people, activities, visits and medicines each have their own deletion list,
        /// declared after them in the same way the pet lists are.
        /// </summary>
        public List<ЧеловекП> ЛюдиСемьи { get => familyPeople; init => familyPeople = value; }
        public List<ЗанятиеСемьиП> ЗанятияСемьи { get => familyActivities; init => familyActivities = value; }
        public List<ПосещениеП> ПосещенияСемьи { get => familyVisits; init => familyVisits = value; }
        public List<УдалениеП> УдаленияЛюдей { get => extraDeletions6; init => extraDeletions6 = value; }
        public List<УдалениеП> УдаленияЗанятийСемьи { get => extraDeletions7; init => extraDeletions7 = value; }
        public List<УдалениеП> УдаленияПосещений { get => extraDeletions8; init => extraDeletions8 = value; }
        public List<ЛекарствоП> ЛекарстваСемьи { get => familyMedicines; init => familyMedicines = value; }
        public List<УдалениеП> УдаленияЛекарств { get => extraDeletions9; init => extraDeletions9 = value; }
        /// <summary>
        /// The cash-box group follows the same pattern: four data lists, then four matching
        /// deletion lists.
        /// </summary>
        public List<КассаП> КассыКлассов { get => cashBoxes; init => cashBoxes = value; }
        public List<СемьяКлассаП> СемьиКлассов { get => classFamilies; init => classFamilies = value; }
        public List<СборКассыП> СборыКассы { get => cashCollections; init => cashCollections = value; }
        public List<ВзносКассыП> ВзносыКассы { get => cashContributions; init => cashContributions = value; }
        public List<УдалениеП> УдаленияКасс { get => cashDeletions; init => cashDeletions = value; }
        public List<УдалениеП> УдаленияСемейКласса { get => classFamilyDeletions; init => classFamilyDeletions = value; }
        public List<УдалениеП> УдаленияСборов { get => collectionDeletions; init => collectionDeletions = value; }
        public List<УдалениеП> УдаленияВзносов { get => contributionDeletions; init => contributionDeletions = value; }
        public List<СверкаП> Сверки { get => reconciliations; init => reconciliations = value; }
        public List<string> Разделы { get => labels; init => labels = value; }
        /// <summary>
        /// A nullable bool has three states, and null (never assigned) is distinct from false, so
        /// any reader has to decide what an absent value means.
        /// </summary>
        public bool? ТолькоКвартира { get => firstFlag; init => firstFlag = value; }
        public List<УдалениеП> УдаленияСтатей { get => articleDeletions; init => articleDeletions = value; }
        public List<УдалениеП> УдаленияСчетов { get => accountDeletions; init => accountDeletions = value; }
        public List<УдалениеП> УдаленияПроектов { get => extraDeletions16; init => extraDeletions16 = value; }
        public List<УдалениеП> УдаленияМагазинов { get => extraDeletions17; init => extraDeletions17 = value; }
        public List<УдалениеП> УдаленияКонтактов { get => contactDeletions; init => contactDeletions = value; }
        public List<УдалениеП> УдаленияУчастников { get => extraDeletions19; init => extraDeletions19 = value; }
        public List<СмыслП> Смыслы { get => meanings; init => meanings = value; }
        public List<УдалениеП> УдаленияСмыслов { get => extraDeletions20; init => extraDeletions20 = value; }
        /// <summary>
        /// These flags sit next to the data they refer to but are separate properties, so setting a
        /// flag neither fills nor clears the related list.
        /// </summary>
        public bool? СмыслыЕдут { get => meaningsInTransit; init => meaningsInTransit = value; }
        public bool? РевизииСмыслов { get => meaningRevisions; init => meaningRevisions = value; }
        public bool? ВкладыЕдут { get => depositsInTransit; init => depositsInTransit = value; }
        public List<ЭпохаП> Эпохи { get => epochs; init => epochs = value; }
        public List<УдалениеП> УдаленияЭпох { get => epochDeletions; init => epochDeletions = value; }
        public bool? ЭпохиЕдут { get => epochsInTransit; init => epochsInTransit = value; }
        public bool? РевизииГрупп { get => groupRevisions; init => groupRevisions = value; }
        /// <summary>
        /// Unlike the lists, this is declared nullable, so null is an expected value rather than a
        /// missing one.
        /// </summary>
        public string? ОсновнаяВалюта { get => baseCurrency; init => baseCurrency = value; }
        /// <summary>
        /// These Guid lists carry bare identifiers with no accompanying records, unlike the data
        /// lists above.
        /// </summary>
        public List<Guid> ИзвестныеТовары { get => firstIds; init => firstIds = value; }
        public List<Guid> ИзвестныеМеста { get => knownPlaces; init => knownPlaces = value; }
        public List<Guid> ИзвестныеМеры { get => knownMeasures; init => knownMeasures = value; }

        // Поля за свойствами выше: сериализатор видит только свойства.
        private List<ВесП> petWeights;
        /// <summary>
        /// Field names do not follow the property names (for example, УдаленияПитомцев is backed by
        /// extraDeletions1), so to change a pair, find the field through its accessors, not by its
        /// name.
        /// </summary>
        private List<УдалениеП> extraDeletions1;
        private List<УдалениеП> extraDeletions2;
        private List<ЗанятиеП> activities;
        private List<ПродукцияП> petProducts;
        private List<ПоголовьеП> livestock;
        private List<УдалениеП> activityDeletions;
        private List<УдалениеП> extraDeletions4;
        private List<УдалениеП> extraDeletions5;
        private List<ЧеловекП> familyPeople;
        private List<ЗанятиеСемьиП> familyActivities;
        private List<ПосещениеП> familyVisits;
        private List<УдалениеП> extraDeletions6;
        private List<УдалениеП> extraDeletions7;
        private List<УдалениеП> extraDeletions8;
        private List<ЛекарствоП> familyMedicines;
        private List<УдалениеП> extraDeletions9;
        private List<КассаП> cashBoxes;
        private List<СемьяКлассаП> classFamilies;
        private List<СборКассыП> cashCollections;
        private List<ВзносКассыП> cashContributions;
        private List<УдалениеП> cashDeletions;
        private List<УдалениеП> classFamilyDeletions;
        private List<УдалениеП> collectionDeletions;
        private List<УдалениеП> contributionDeletions;
        private List<СверкаП> reconciliations;
        private List<string> labels;
        private bool? firstFlag;
        private List<УдалениеП> articleDeletions;
        private List<УдалениеП> accountDeletions;
        private List<УдалениеП> extraDeletions16;
        private List<УдалениеП> extraDeletions17;
        private List<УдалениеП> contactDeletions;
        private List<УдалениеП> extraDeletions19;
        private List<СмыслП> meanings;
        private List<УдалениеП> extraDeletions20;
        /// <summary>
        /// Nullable value-type fields start as null, the default for bool?, until an initializer
        /// assigns them.
        /// </summary>
        private bool? meaningsInTransit;
        private bool? meaningRevisions;
        private bool? depositsInTransit;
        private List<ЭпохаП> epochs;
        private List<УдалениеП> epochDeletions;
        private bool? epochsInTransit;
        private bool? groupRevisions;
        private string? baseCurrency;
        /// <summary>
        /// Guid is a value type, so items read from these lists are copies, but the lists
        /// themselves are shared by reference, as every other list field is.
        /// </summary>
        private List<Guid> firstIds;
        private List<Guid> knownPlaces;
        private List<Guid> knownMeasures;
    }
}
