/*
 * Supplies Avalonia IPropertyInfo descriptors that let bindings read, and for many properties
 * write, members of УзелПроекта, ПрочностьМодель, СтолбикНормы, ГлавнаяМодель and СтрокаРеестра
 * through direct, typed member access. Each property has a static getter that casts the untyped
 * target to its model type and returns the value as Object. Writable properties also have a static
 * setter that casts both the target and the value. A public factory wraps these in a
 * ClrPropertyInfo, creates it on the first call, stores it in a static field and returns that
 * stored instance afterwards. A factory that passes null as the setter produces a descriptor that
 * can only read.
 */
using System;
using Avalonia.Data.Core;
using CybeRio.App.ViewModels;

namespace CompiledAvaloniaXaml
{
    internal partial class XamlIlHelpers
    {
        /// <summary>
        /// Returns the cached descriptor for УзелПроекта.ЕстьЧисла. It is the only factory here
        /// whose getter is an inline lambda rather than a named static method, but the work is the
        /// same: cast the target, read the bool and box it.
        /// </summary>
        public static IPropertyInfo alwb()
        {
            // The ?? with an assignment on its right side is the lazy cache. While the field is
            // null, a new ClrPropertyInfo is built, stored and returned as the value of the
            // assignment. Once the field is set, it is returned directly. A target that is not an
            // УзелПроекта makes the getter's cast throw InvalidCastException.
            return _УзелПроекта_ЕстьЧисла_PropertyInfo ?? (_УзелПроекта_ЕстьЧисла_PropertyInfo = new ClrPropertyInfo(
                "ЕстьЧисла",
                obj => ((УзелПроекта)obj).ЕстьЧисла,
                null,
                typeof(bool)));
        }

        // Property: УзелПроекта.Приблизительно
        private static Object alwc(Object obj) => ((УзелПроекта)obj).Приблизительно;
        /// <summary>
        /// This is read-only, because the third argument is null. typeof(bool) is the type reported
        /// to the binding system, while alwc hands the value back boxed as Object.
        /// </summary>
        public static IPropertyInfo alwd() =>
            _УзелПроекта_Приблизительно_PropertyInfo ?? (_УзелПроекта_Приблизительно_PropertyInfo =
                new ClrPropertyInfo("Приблизительно", alwc, null, typeof(bool)));

        // Property: УзелПроекта.ИтогСтрокой
        private static Object alwe(Object obj) => ((УзелПроекта)obj).ИтогСтрокой;
        /// <summary>
        /// The declared type is string, and alwe returns the model's string reference unchanged, so
        /// a null ИтогСтрокой reaches the binding as null.
        /// </summary>
        public static IPropertyInfo alwf() =>
            _УзелПроекта_ИтогСтрокой_PropertyInfo ?? (_УзелПроекта_ИтогСтрокой_PropertyInfo =
                new ClrPropertyInfo("ИтогСтрокой", alwe, null, typeof(string)));

        // Property: УзелПроекта.ИтогМинус
        private static Object alwg(Object obj) => ((УзелПроекта)obj).ИтогМинус;
        /// <summary>
        /// Read-only bool descriptor. It follows the same create-once, reuse-afterwards caching as
        /// the factories above.
        /// </summary>
        public static IPropertyInfo alwh() =>
            _УзелПроекта_ИтогМинус_PropertyInfo ?? (_УзелПроекта_ИтогМинус_PropertyInfo =
                new ClrPropertyInfo("ИтогМинус", alwg, null, typeof(bool)));

        // Property: УзелПроекта.ИтогПлюс
        private static Object alwi(Object obj) => ((УзелПроекта)obj).ИтогПлюс;
        /// <summary>
        /// Read-only like its neighbours. Its cache field is separate from ИтогМинус's, so each
        /// property keeps its own descriptor instance.
        /// </summary>
        public static IPropertyInfo alwj() =>
            _УзелПроекта_ИтогПлюс_PropertyInfo ?? (_УзелПроекта_ИтогПлюс_PropertyInfo =
                new ClrPropertyInfo("ИтогПлюс", alwi, null, typeof(bool)));

        // Property: ПрочностьМодель.МалоТекст
        private static Object alwk(Object obj) => ((ПрочностьМодель)obj).МалоТекст;
        /// <summary>
        /// (String)value is a reference conversion, so a null value is assigned as null. A
        /// non-string value, such as a boxed 5, throws InvalidCastException before the property is
        /// touched.
        /// </summary>
        private static void alwl(Object obj, Object value) => ((ПрочностьМодель)obj).МалоТекст = (String)value;
        /// <summary>
        /// This is the first factory that passes a setter, alwl, as the third argument. That
        /// argument is what lets a binding write МалоТекст back into the model.
        /// </summary>
        public static IPropertyInfo alwm() =>
            _ПрочностьМодель_МалоТекст_PropertyInfo ?? (_ПрочностьМодель_МалоТекст_PropertyInfo =
                new ClrPropertyInfo("МалоТекст", alwk, alwl, typeof(string)));

        // Property: ПрочностьМодель.МалоДанных
        private static Object alwn(Object obj) => ((ПрочностьМодель)obj).МалоДанных;
        /// <summary>
        /// (Boolean)value unboxes, so it needs an actual boxed bool. A null value throws
        /// NullReferenceException, and a boxed int 1 throws InvalidCastException rather than
        /// becoming true.
        /// </summary>
        private static void alwo(Object obj, Object value) => ((ПрочностьМодель)obj).МалоДанных = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor that pairs alwn for reads with alwo for writes.
        /// </summary>
        public static IPropertyInfo alwp() =>
            _ПрочностьМодель_МалоДанных_PropertyInfo ?? (_ПрочностьМодель_МалоДанных_PropertyInfo =
                new ClrPropertyInfo("МалоДанных", alwn, alwo, typeof(bool)));

        // Property: ПрочностьМодель.Подушка
        private static Object alwq(Object obj) => ((ПрочностьМодель)obj).Подушка;
        /// <summary>
        /// String setter that behaves like alwl: null passes through, and any other non-string
        /// value fails the cast.
        /// </summary>
        private static void alwr(Object obj, Object value) => ((ПрочностьМодель)obj).Подушка = (String)value;
        /// <summary>
        /// Read-write string descriptor. Once the first call has stored it, later calls return the
        /// same instance.
        /// </summary>
        public static IPropertyInfo alws() =>
            _ПрочностьМодель_Подушка_PropertyInfo ?? (_ПрочностьМодель_Подушка_PropertyInfo =
                new ClrPropertyInfo("Подушка", alwq, alwr, typeof(string)));

        // Property: ПрочностьМодель.ПодушкаПояснение
        private static Object alwt(Object obj) => ((ПрочностьМодель)obj).ПодушкаПояснение;
        /// <summary>
        /// Assigns ПодушкаПояснение after the same reference cast as the other string setters.
        /// </summary>
        private static void alwu(Object obj, Object value) => ((ПрочностьМодель)obj).ПодушкаПояснение = (String)value;
        /// <summary>
        /// The declared type typeof(string) matches what alwt returns and what alwu accepts.
        /// </summary>
        public static IPropertyInfo alwv() =>
            _ПрочностьМодель_ПодушкаПояснение_PropertyInfo ?? (_ПрочностьМодель_ПодушкаПояснение_PropertyInfo =
                new ClrPropertyInfo("ПодушкаПояснение", alwt, alwu, typeof(string)));

        // Property: ПрочностьМодель.ЕстьДолги
        private static Object alww(Object obj) => ((ПрочностьМодель)obj).ЕстьДолги;
        /// <summary>
        /// Unboxing setter for ЕстьДолги. It has the same null and wrong-type behaviour as alwo.
        /// </summary>
        private static void alwx(Object obj, Object value) => ((ПрочностьМодель)obj).ЕстьДолги = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor backed by alww and alwx.
        /// </summary>
        public static IPropertyInfo alwy() =>
            _ПрочностьМодель_ЕстьДолги_PropertyInfo ?? (_ПрочностьМодель_ЕстьДолги_PropertyInfo =
                new ClrPropertyInfo("ЕстьДолги", alww, alwx, typeof(bool)));

        // Property: ПрочностьМодель.Долги
        private static Object alwz(Object obj) => ((ПрочностьМодель)obj).Долги;
        /// <summary>
        /// String setter for Долги. A null value is stored as null.
        /// </summary>
        private static void alxa(Object obj, Object value) => ((ПрочностьМодель)obj).Долги = (String)value;
        /// <summary>
        /// Read-write string descriptor, cached in its own static field.
        /// </summary>
        public static IPropertyInfo alxb() =>
            _ПрочностьМодель_Долги_PropertyInfo ?? (_ПрочностьМодель_Долги_PropertyInfo =
                new ClrPropertyInfo("Долги", alwz, alxa, typeof(string)));

        // Property: ПрочностьМодель.ДолгиПояснение
        private static Object alxc(Object obj) => ((ПрочностьМодель)obj).ДолгиПояснение;
        /// <summary>
        /// Reference cast, then assignment to ДолгиПояснение.
        /// </summary>
        private static void alxd(Object obj, Object value) => ((ПрочностьМодель)obj).ДолгиПояснение = (String)value;
        /// <summary>
        /// Read-write string descriptor built from alxc and alxd.
        /// </summary>
        public static IPropertyInfo alxe() =>
            _ПрочностьМодель_ДолгиПояснение_PropertyInfo ?? (_ПрочностьМодель_ДолгиПояснение_PropertyInfo =
                new ClrPropertyInfo("ДолгиПояснение", alxc, alxd, typeof(string)));

        // Property: ПрочностьМодель.Сбережения
        private static Object alxf(Object obj) => ((ПрочностьМодель)obj).Сбережения;
        /// <summary>
        /// String setter for Сбережения, with the same cast rules as the other string setters.
        /// </summary>
        private static void alxg(Object obj, Object value) => ((ПрочностьМодель)obj).Сбережения = (String)value;
        /// <summary>
        /// Cached read-write descriptor for Сбережения.
        /// </summary>
        public static IPropertyInfo alxh() =>
            _ПрочностьМодель_Сбережения_PropertyInfo ?? (_ПрочностьМодель_Сбережения_PropertyInfo =
                new ClrPropertyInfo("Сбережения", alxf, alxg, typeof(string)));

        // Property: ПрочностьМодель.СбереженияПояснение
        private static Object alxi(Object obj) => ((ПрочностьМодель)obj).СбереженияПояснение;
        /// <summary>
        /// Assigns СбереженияПояснение after a reference cast to String.
        /// </summary>
        private static void alxj(Object obj, Object value) => ((ПрочностьМодель)obj).СбереженияПояснение = (String)value;
        /// <summary>
        /// Read-write string descriptor, following the lazy-cache pattern.
        /// </summary>
        public static IPropertyInfo alxk() =>
            _ПрочностьМодель_СбереженияПояснение_PropertyInfo ?? (_ПрочностьМодель_СбереженияПояснение_PropertyInfo =
                new ClrPropertyInfo("СбереженияПояснение", alxi, alxj, typeof(string)));

        // Property: ПрочностьМодель.Месяцы
        private static Object alxl(Object obj) => ((ПрочностьМодель)obj).Месяцы;
        /// <summary>
        /// The cast succeeds only for a List&lt;СтолбикНормы&gt; or a class derived from it.
        /// Another collection, such as a СтолбикНормы[] array, throws InvalidCastException, while
        /// null is assigned as null.
        /// </summary>
        private static void alxm(Object obj, Object value) => ((ПрочностьМодель)obj).Месяцы = (System.Collections.Generic.List<СтолбикНормы>)value;
        /// <summary>
        /// The declared type is the closed generic List&lt;СтолбикНормы&gt;, which is the same type
        /// that alxl returns and alxm expects.
        /// </summary>
        public static IPropertyInfo alxn() =>
            _ПрочностьМодель_Месяцы_PropertyInfo ?? (_ПрочностьМодель_Месяцы_PropertyInfo =
                new ClrPropertyInfo("Месяцы", alxl, alxm, typeof(System.Collections.Generic.List<СтолбикНормы>)));

        // Property: СтолбикНормы.Процент
        private static Object alxo(Object obj) => ((СтолбикНормы)obj).Процент;
        /// <summary>
        /// String setter for СтолбикНормы.Процент. A target of any other type fails the cast to
        /// СтолбикНормы.
        /// </summary>
        private static void alxp(Object obj, Object value) => ((СтолбикНормы)obj).Процент = (String)value;
        /// <summary>
        /// First descriptor for СтолбикНормы, read-write, with its value declared as string.
        /// </summary>
        public static IPropertyInfo alxq() =>
            _СтолбикНормы_Процент_PropertyInfo ?? (_СтолбикНормы_Процент_PropertyInfo =
                new ClrPropertyInfo("Процент", alxo, alxp, typeof(string)));

        // Property: СтолбикНормы.Минус
        private static Object alxr(Object obj) => ((СтолбикНормы)obj).Минус;
        /// <summary>
        /// Unboxing setter. Only a boxed bool is accepted, and null throws NullReferenceException.
        /// </summary>
        private static void alxs(Object obj, Object value) => ((СтолбикНормы)obj).Минус = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor for Минус.
        /// </summary>
        public static IPropertyInfo alxt() =>
            _СтолбикНормы_Минус_PropertyInfo ?? (_СтолбикНормы_Минус_PropertyInfo =
                new ClrPropertyInfo("Минус", alxr, alxs, typeof(bool)));

        // Property: СтолбикНормы.Пиксели
        private static Object alxu(Object obj) => ((СтолбикНормы)obj).Пиксели;
        /// <summary>
        /// (Double)value unboxes only a boxed double. A boxed int 120 throws InvalidCastException
        /// even though 120 would widen to 120.0 in ordinary code, and null throws
        /// NullReferenceException.
        /// </summary>
        private static void alxv(Object obj, Object value) => ((СтолбикНормы)obj).Пиксели = (Double)value;
        /// <summary>
        /// Read-write descriptor declared as double. Each read through alxu boxes the value into a
        /// new object.
        /// </summary>
        public static IPropertyInfo alxw() =>
            _СтолбикНормы_Пиксели_PropertyInfo ?? (_СтолбикНормы_Пиксели_PropertyInfo =
                new ClrPropertyInfo("Пиксели", alxu, alxv, typeof(double)));

        // Property: СтолбикНормы.Месяц
        private static Object alxx(Object obj) => ((СтолбикНормы)obj).Месяц;
        /// <summary>
        /// String setter for Месяц, using the same reference-cast rules as the other string
        /// setters.
        /// </summary>
        private static void alxy(Object obj, Object value) => ((СтолбикНормы)obj).Месяц = (String)value;
        /// <summary>
        /// Read-write string descriptor for СтолбикНормы.Месяц.
        /// </summary>
        public static IPropertyInfo alxz() =>
            _СтолбикНормы_Месяц_PropertyInfo ?? (_СтолбикНормы_Месяц_PropertyInfo =
                new ClrPropertyInfo("Месяц", alxx, alxy, typeof(string)));

        // Property: ГлавнаяМодель.ВысотаСтрокиЛенты
        private static Object alya(Object obj) => ((ГлавнаяМодель)obj).ВысотаСтрокиЛенты;
        /// <summary>
        /// Read-only double descriptor. alya boxes ВысотаСтрокиЛенты on every read, and with a null
        /// setter nothing can be written back through it.
        /// </summary>
        public static IPropertyInfo alyb() =>
            _ГлавнаяМодель_ВысотаСтрокиЛенты_PropertyInfo ?? (_ГлавнаяМодель_ВысотаСтрокиЛенты_PropertyInfo =
                new ClrPropertyInfo("ВысотаСтрокиЛенты", alya, null, typeof(double)));

        // Property: ГлавнаяМодель.Таблицей
        private static Object alyc(Object obj) => ((ГлавнаяМодель)obj).Таблицей;
        /// <summary>
        /// Unboxes the value before assigning Таблицей. A boxed non-bool value throws
        /// InvalidCastException.
        /// </summary>
        private static void alyd(Object obj, Object value) => ((ГлавнаяМодель)obj).Таблицей = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor. It is the first ГлавнаяМодель property here that a binding
        /// can change.
        /// </summary>
        public static IPropertyInfo alye() =>
            _ГлавнаяМодель_Таблицей_PropertyInfo ?? (_ГлавнаяМодель_Таблицей_PropertyInfo =
                new ClrPropertyInfo("Таблицей", alyc, alyd, typeof(bool)));

        // Property: СтрокаРеестра.Заголовок
        private static Object alyf(Object obj) => ((СтрокаРеестра)obj).Заголовок;
        /// <summary>
        /// Setter for СтрокаРеестра.Заголовок, which requires the target to be an СтрокаРеестра and
        /// the value to be a boxed bool.
        /// </summary>
        private static void alyg(Object obj, Object value) => ((СтрокаРеестра)obj).Заголовок = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor built from alyf and alyg.
        /// </summary>
        public static IPropertyInfo alyh() =>
            _СтрокаРеестра_Заголовок_PropertyInfo ?? (_СтрокаРеестра_Заголовок_PropertyInfo =
                new ClrPropertyInfo("Заголовок", alyf, alyg, typeof(bool)));

        // Property: СтрокаРеестра.ШапкаПланов
        private static Object alyi(Object obj) => ((СтрокаРеестра)obj).ШапкаПланов;
        /// <summary>
        /// Read-only, because the third argument is null.
        /// </summary>
        public static IPropertyInfo alyj() =>
            _СтрокаРеестра_ШапкаПланов_PropertyInfo ?? (_СтрокаРеестра_ШапкаПланов_PropertyInfo =
                new ClrPropertyInfo("ШапкаПланов", alyi, null, typeof(bool)));

        // Property: СтрокаРеестра.ПланВпереди
        private static Object alyk(Object obj) => ((СтрокаРеестра)obj).ПланВпереди;
        /// <summary>
        /// Read-only bool descriptor, cached like the others.
        /// </summary>
        public static IPropertyInfo alyl() =>
            _СтрокаРеестра_ПланВпереди_PropertyInfo ?? (_СтрокаРеестра_ПланВпереди_PropertyInfo =
                new ClrPropertyInfo("ПланВпереди", alyk, null, typeof(bool)));

        // Property: СтрокаРеестра.План
        private static Object alym(Object obj) => ((СтрокаРеестра)obj).План;
        /// <summary>
        /// Unboxing setter for План.
        /// </summary>
        private static void alyn(Object obj, Object value) => ((СтрокаРеестра)obj).План = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor for СтрокаРеестра.План.
        /// </summary>
        public static IPropertyInfo alyo() =>
            _СтрокаРеестра_План_PropertyInfo ?? (_СтрокаРеестра_План_PropertyInfo =
                new ClrPropertyInfo("План", alym, alyn, typeof(bool)));

        // Property: СтрокаРеестра.ПораПровести
        private static Object alyp(Object obj) => ((СтрокаРеестра)obj).ПораПровести;
        /// <summary>
        /// Unboxing setter for ПораПровести. A null value throws NullReferenceException.
        /// </summary>
        private static void alyq(Object obj, Object value) => ((СтрокаРеестра)obj).ПораПровести = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor, stored in its own static field after the first call.
        /// </summary>
        public static IPropertyInfo alyr() =>
            _СтрокаРеестра_ПораПровести_PropertyInfo ?? (_СтрокаРеестра_ПораПровести_PropertyInfo =
                new ClrPropertyInfo("ПораПровести", alyp, alyq, typeof(bool)));

        // Property: СтрокаРеестра.Завтра
        private static Object alys(Object obj) => ((СтрокаРеестра)obj).Завтра;
        /// <summary>
        /// Unboxing setter for Завтра.
        /// </summary>
        private static void alyt(Object obj, Object value) => ((СтрокаРеестра)obj).Завтра = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor for Завтра.
        /// </summary>
        public static IPropertyInfo alyu() =>
            _СтрокаРеестра_Завтра_PropertyInfo ?? (_СтрокаРеестра_Завтра_PropertyInfo =
                new ClrPropertyInfo("Завтра", alys, alyt, typeof(bool)));

        // Property: СтрокаРеестра.ЭтоЧасть
        private static Object alyv(Object obj) => ((СтрокаРеестра)obj).ЭтоЧасть;
        /// <summary>
        /// Unboxing setter for ЭтоЧасть.
        /// </summary>
        private static void alyw(Object obj, Object value) => ((СтрокаРеестра)obj).ЭтоЧасть = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor built from alyv and alyw.
        /// </summary>
        public static IPropertyInfo alyx() =>
            _СтрокаРеестра_ЭтоЧасть_PropertyInfo ?? (_СтрокаРеестра_ЭтоЧасть_PropertyInfo =
                new ClrPropertyInfo("ЭтоЧасть", alyv, alyw, typeof(bool)));

        // Property: СтрокаРеестра.Выходной
        private static Object alyy(Object obj) => ((СтрокаРеестра)obj).Выходной;
        /// <summary>
        /// Unboxing setter for Выходной.
        /// </summary>
        private static void alyz(Object obj, Object value) => ((СтрокаРеестра)obj).Выходной = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor for Выходной.
        /// </summary>
        public static IPropertyInfo alza() =>
            _СтрокаРеестра_Выходной_PropertyInfo ?? (_СтрокаРеестра_Выходной_PropertyInfo =
                new ClrPropertyInfo("Выходной", alyy, alyz, typeof(bool)));

        // Property: СтрокаРеестра.ЕстьПодкраска
        private static Object alzb(Object obj) => ((СтрокаРеестра)obj).ЕстьПодкраска;
        /// <summary>
        /// Read-only bool descriptor. Only the getter alzb is supplied.
        /// </summary>
        public static IPropertyInfo alzc() =>
            _СтрокаРеестра_ЕстьПодкраска_PropertyInfo ?? (_СтрокаРеестра_ЕстьПодкраска_PropertyInfo =
                new ClrPropertyInfo("ЕстьПодкраска", alzb, null, typeof(bool)));

        // Property: ГлавнаяМодель.ВыходныеСтрокой
        private static Object alzd(Object obj) => ((ГлавнаяМодель)obj).ВыходныеСтрокой;
        /// <summary>
        /// Unboxing setter, here with a ГлавнаяМодель target rather than an СтрокаРеестра.
        /// </summary>
        private static void alze(Object obj, Object value) => ((ГлавнаяМодель)obj).ВыходныеСтрокой = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor for ГлавнаяМодель.ВыходныеСтрокой.
        /// </summary>
        public static IPropertyInfo alzf() =>
            _ГлавнаяМодель_ВыходныеСтрокой_PropertyInfo ?? (_ГлавнаяМодель_ВыходныеСтрокой_PropertyInfo =
                new ClrPropertyInfo("ВыходныеСтрокой", alzd, alze, typeof(bool)));

        // Property: СтрокаРеестра.МожноПодтвердить
        private static Object alzg(Object obj) => ((СтрокаРеестра)obj).МожноПодтвердить;
        /// <summary>
        /// Read-only bool descriptor for МожноПодтвердить.
        /// </summary>
        public static IPropertyInfo alzh() =>
            _СтрокаРеестра_МожноПодтвердить_PropertyInfo ?? (_СтрокаРеестра_МожноПодтвердить_PropertyInfo =
                new ClrPropertyInfo("МожноПодтвердить", alzg, null, typeof(bool)));

        // Property: СтрокаРеестра.Дата
        private static Object alzi(Object obj) => ((СтрокаРеестра)obj).Дата;
        /// <summary>
        /// String setter for Дата. A null value is assigned as-is.
        /// </summary>
        private static void alzj(Object obj, Object value) => ((СтрокаРеестра)obj).Дата = (String)value;
        /// <summary>
        /// Read-write string descriptor for Дата.
        /// </summary>
        public static IPropertyInfo alzk() =>
            _СтрокаРеестра_Дата_PropertyInfo ?? (_СтрокаРеестра_Дата_PropertyInfo =
                new ClrPropertyInfo("Дата", alzi, alzj, typeof(string)));

        // Property: СтрокаРеестра.ЕстьУголок
        private static Object alzl(Object obj) => ((СтрокаРеестра)obj).ЕстьУголок;
        /// <summary>
        /// Read-only bool descriptor for ЕстьУголок.
        /// </summary>
        public static IPropertyInfo alzm() =>
            _СтрокаРеестра_ЕстьУголок_PropertyInfo ?? (_СтрокаРеестра_ЕстьУголок_PropertyInfo =
                new ClrPropertyInfo("ЕстьУголок", alzl, null, typeof(bool)));

        // Property: СтрокаРеестра.Свёрнут
        private static Object alzn(Object obj) => ((СтрокаРеестра)obj).Свёрнут;
        /// <summary>
        /// Unboxing setter for Свёрнут.
        /// </summary>
        private static void alzo(Object obj, Object value) => ((СтрокаРеестра)obj).Свёрнут = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor for Свёрнут.
        /// </summary>
        public static IPropertyInfo alzp() =>
            _СтрокаРеестра_Свёрнут_PropertyInfo ?? (_СтрокаРеестра_Свёрнут_PropertyInfo =
                new ClrPropertyInfo("Свёрнут", alzn, alzo, typeof(bool)));

        // Property: СтрокаРеестра.ИтогДня
        private static Object alzq(Object obj) => ((СтрокаРеестра)obj).ИтогДня;
        /// <summary>
        /// String setter for ИтогДня.
        /// </summary>
        private static void alzr(Object obj, Object value) => ((СтрокаРеестра)obj).ИтогДня = (String)value;
        /// <summary>
        /// Read-write string descriptor for ИтогДня.
        /// </summary>
        public static IPropertyInfo alzs() =>
            _СтрокаРеестра_ИтогДня_PropertyInfo ?? (_СтрокаРеестра_ИтогДня_PropertyInfo =
                new ClrPropertyInfo("ИтогДня", alzq, alzr, typeof(string)));

        // Property: СтрокаРеестра.ПодсказкаСуммы
        private static Object alzt(Object obj) => ((СтрокаРеестра)obj).ПодсказкаСуммы;
        /// <summary>
        /// String setter for ПодсказкаСуммы.
        /// </summary>
        private static void alzu(Object obj, Object value) => ((СтрокаРеестра)obj).ПодсказкаСуммы = (String)value;
        /// <summary>
        /// Read-write string descriptor for ПодсказкаСуммы.
        /// </summary>
        public static IPropertyInfo alzv() =>
            _СтрокаРеестра_ПодсказкаСуммы_PropertyInfo ?? (_СтрокаРеестра_ПодсказкаСуммы_PropertyInfo =
                new ClrPropertyInfo("ПодсказкаСуммы", alzt, alzu, typeof(string)));

        // Property: СтрокаРеестра.ИтогМинус
        private static Object alzw(Object obj) => ((СтрокаРеестра)obj).ИтогМинус;
        /// <summary>
        /// Unboxing setter for СтрокаРеестра.ИтогМинус.
        /// </summary>
        private static void alzx(Object obj, Object value) => ((СтрокаРеестра)obj).ИтогМинус = (Boolean)value;
        /// <summary>
        /// УзелПроекта also has a property named ИтогМинус, but the two use different cache fields
        /// and getters. This descriptor casts to СтрокаРеестра, is writable, and is never shared
        /// with the УзелПроекта one.
        /// </summary>
        public static IPropertyInfo alzy() =>
            _СтрокаРеестра_ИтогМинус_PropertyInfo ?? (_СтрокаРеестра_ИтогМинус_PropertyInfo =
                new ClrPropertyInfo("ИтогМинус", alzw, alzx, typeof(bool)));

        // Property: ГлавнаяМодель.ПодсказкаГоризонта
        private static Object alzz(Object obj) => ((ГлавнаяМодель)obj).ПодсказкаГоризонта;
        /// <summary>
        /// Read-only string descriptor on ГлавнаяМодель.
        /// </summary>
        public static IPropertyInfo amaa() =>
            _ГлавнаяМодель_ПодсказкаГоризонта_PropertyInfo ?? (_ГлавнаяМодель_ПодсказкаГоризонта_PropertyInfo =
                new ClrPropertyInfo("ПодсказкаГоризонта", alzz, null, typeof(string)));

        // Property: ГлавнаяМодель.ГоризонтВыбран
        private static Object amab(Object obj) => ((ГлавнаяМодель)obj).ГоризонтВыбран;
        /// <summary>
        /// Read-only string descriptor for ГоризонтВыбран.
        /// </summary>
        public static IPropertyInfo amac() =>
            _ГлавнаяМодель_ГоризонтВыбран_PropertyInfo ?? (_ГлавнаяМодель_ГоризонтВыбран_PropertyInfo =
                new ClrPropertyInfo("ГоризонтВыбран", amab, null, typeof(string)));

        // Property: ГлавнаяМодель.ПлановВперёдТег
        private static Object amad(Object obj) => ((ГлавнаяМодель)obj).ПлановВперёдТег;
        /// <summary>
        /// Read-only string descriptor for ПлановВперёдТег.
        /// </summary>
        public static IPropertyInfo amae() =>
            _ГлавнаяМодель_ПлановВперёдТег_PropertyInfo ?? (_ГлавнаяМодель_ПлановВперёдТег_PropertyInfo =
                new ClrPropertyInfo("ПлановВперёдТег", amad, null, typeof(string)));

        // Property: ГлавнаяМодель.ПодписьГоризонта
        private static Object amaf(Object obj) => ((ГлавнаяМодель)obj).ПодписьГоризонта;
        /// <summary>
        /// Read-only string descriptor for ПодписьГоризонта.
        /// </summary>
        public static IPropertyInfo amag() =>
            _ГлавнаяМодель_ПодписьГоризонта_PropertyInfo ?? (_ГлавнаяМодель_ПодписьГоризонта_PropertyInfo =
                new ClrPropertyInfo("ПодписьГоризонта", amaf, null, typeof(string)));

        // Property: СтрокаРеестра.ПрогнозИтога
        private static Object amah(Object obj) => ((СтрокаРеестра)obj).ПрогнозИтога;
        /// <summary>
        /// String setter for ПрогнозИтога.
        /// </summary>
        private static void amai(Object obj, Object value) => ((СтрокаРеестра)obj).ПрогнозИтога = (String)value;
        /// <summary>
        /// Read-write string descriptor for ПрогнозИтога.
        /// </summary>
        public static IPropertyInfo amaj() =>
            _СтрокаРеестра_ПрогнозИтога_PropertyInfo ?? (_СтрокаРеестра_ПрогнозИтога_PropertyInfo =
                new ClrPropertyInfo("ПрогнозИтога", amah, amai, typeof(string)));

        // Property: СтрокаРеестра.ЕстьПрогноз
        private static Object amak(Object obj) => ((СтрокаРеестра)obj).ЕстьПрогноз;
        /// <summary>
        /// Read-only bool descriptor for ЕстьПрогноз.
        /// </summary>
        public static IPropertyInfo amal() =>
            _СтрокаРеестра_ЕстьПрогноз_PropertyInfo ?? (_СтрокаРеестра_ЕстьПрогноз_PropertyInfo =
                new ClrPropertyInfo("ЕстьПрогноз", amak, null, typeof(bool)));

        // Property: СтрокаРеестра.ПодсказкаИтога
        private static Object amam(Object obj) => ((СтрокаРеестра)obj).ПодсказкаИтога;
        /// <summary>
        /// String setter for ПодсказкаИтога.
        /// </summary>
        private static void aman(Object obj, Object value) => ((СтрокаРеестра)obj).ПодсказкаИтога = (String)value;
        /// <summary>
        /// Read-write string descriptor for ПодсказкаИтога.
        /// </summary>
        public static IPropertyInfo amao() =>
            _СтрокаРеестра_ПодсказкаИтога_PropertyInfo ?? (_СтрокаРеестра_ПодсказкаИтога_PropertyInfo =
                new ClrPropertyInfo("ПодсказкаИтога", amam, aman, typeof(string)));

        // Property: СтрокаРеестра.ПрогнозМинус
        private static Object amap(Object obj) => ((СтрокаРеестра)obj).ПрогнозМинус;
        /// <summary>
        /// Unboxing setter for ПрогнозМинус.
        /// </summary>
        private static void amaq(Object obj, Object value) => ((СтрокаРеестра)obj).ПрогнозМинус = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor for ПрогнозМинус.
        /// </summary>
        public static IPropertyInfo amar() =>
            _СтрокаРеестра_ПрогнозМинус_PropertyInfo ?? (_СтрокаРеестра_ПрогнозМинус_PropertyInfo =
                new ClrPropertyInfo("ПрогнозМинус", amap, amaq, typeof(bool)));

        // Property: СтрокаРеестра.ЕстьВнеОтбора
        private static Object amas(Object obj) => ((СтрокаРеестра)obj).ЕстьВнеОтбора;
        /// <summary>
        /// Read-only bool descriptor for ЕстьВнеОтбора.
        /// </summary>
        public static IPropertyInfo amat() =>
            _СтрокаРеестра_ЕстьВнеОтбора_PropertyInfo ?? (_СтрокаРеестра_ЕстьВнеОтбора_PropertyInfo =
                new ClrPropertyInfo("ЕстьВнеОтбора", amas, null, typeof(bool)));

        // Property: СтрокаРеестра.ПодсказкаВнеОтбора
        private static Object amau(Object obj) => ((СтрокаРеестра)obj).ПодсказкаВнеОтбора;
        /// <summary>
        /// String setter for ПодсказкаВнеОтбора.
        /// </summary>
        private static void amav(Object obj, Object value) => ((СтрокаРеестра)obj).ПодсказкаВнеОтбора = (String)value;
        /// <summary>
        /// Read-write string descriptor for ПодсказкаВнеОтбора.
        /// </summary>
        public static IPropertyInfo amaw() =>
            _СтрокаРеестра_ПодсказкаВнеОтбора_PropertyInfo ?? (_СтрокаРеестра_ПодсказкаВнеОтбора_PropertyInfo =
                new ClrPropertyInfo("ПодсказкаВнеОтбора", amau, amav, typeof(string)));

        // Property: СтрокаРеестра.ВнеОтбора
        private static Object amax(Object obj) => ((СтрокаРеестра)obj).ВнеОтбора;
        /// <summary>
        /// String setter for ВнеОтбора.
        /// </summary>
        private static void amay(Object obj, Object value) => ((СтрокаРеестра)obj).ВнеОтбора = (String)value;
        /// <summary>
        /// Read-write string descriptor for ВнеОтбора.
        /// </summary>
        public static IPropertyInfo amaz() =>
            _СтрокаРеестра_ВнеОтбора_PropertyInfo ?? (_СтрокаРеестра_ВнеОтбора_PropertyInfo =
                new ClrPropertyInfo("ВнеОтбора", amax, amay, typeof(string)));

        // Property: СтрокаРеестра.ЗнакВида
        private static Object amba(Object obj) => ((СтрокаРеестра)obj).ЗнакВида;
        /// <summary>
        /// Read-only string descriptor for ЗнакВида.
        /// </summary>
        public static IPropertyInfo ambb() =>
            _СтрокаРеестра_ЗнакВида_PropertyInfo ?? (_СтрокаРеестра_ЗнакВида_PropertyInfo =
                new ClrPropertyInfo("ЗнакВида", amba, null, typeof(string)));

        // Property: СтрокаРеестра.ЗнакПлюсЦветом
        private static Object ambc(Object obj) => ((СтрокаРеестра)obj).ЗнакПлюсЦветом;
        /// <summary>
        /// Read-only bool descriptor for ЗнакПлюсЦветом.
        /// </summary>
        public static IPropertyInfo ambd() =>
            _СтрокаРеестра_ЗнакПлюсЦветом_PropertyInfo ?? (_СтрокаРеестра_ЗнакПлюсЦветом_PropertyInfo =
                new ClrPropertyInfo("ЗнакПлюсЦветом", ambc, null, typeof(bool)));

        // Property: СтрокаРеестра.ЗнакТусклый
        private static Object ambe(Object obj) => ((СтрокаРеестра)obj).ЗнакТусклый;
        /// <summary>
        /// Read-only bool descriptor for ЗнакТусклый.
        /// </summary>
        public static IPropertyInfo ambf() =>
            _СтрокаРеестра_ЗнакТусклый_PropertyInfo ?? (_СтрокаРеестра_ЗнакТусклый_PropertyInfo =
                new ClrPropertyInfo("ЗнакТусклый", ambe, null, typeof(bool)));

        // Property: СтрокаРеестра.Метка
        private static Object ambg(Object obj) => ((СтрокаРеестра)obj).Метка;
        /// <summary>
        /// String setter for Метка.
        /// </summary>
        private static void ambh(Object obj, Object value) => ((СтрокаРеестра)obj).Метка = (String)value;
        /// <summary>
        /// Read-write string descriptor for Метка.
        /// </summary>
        public static IPropertyInfo ambi() =>
            _СтрокаРеестра_Метка_PropertyInfo ?? (_СтрокаРеестра_Метка_PropertyInfo =
                new ClrPropertyInfo("Метка", ambg, ambh, typeof(string)));

        // Property: СтрокаРеестра.ПодсказкаПлашки
        private static Object ambj(Object obj) => ((СтрокаРеестра)obj).ПодсказкаПлашки;
        /// <summary>
        /// Read-only string descriptor for ПодсказкаПлашки.
        /// </summary>
        public static IPropertyInfo ambk() =>
            _СтрокаРеестра_ПодсказкаПлашки_PropertyInfo ?? (_СтрокаРеестра_ПодсказкаПлашки_PropertyInfo =
                new ClrPropertyInfo("ПодсказкаПлашки", ambj, null, typeof(string)));

        // Property: СтрокаРеестра.ЕстьУголокСостава
        private static Object ambl(Object obj) => ((СтрокаРеестра)obj).ЕстьУголокСостава;
        /// <summary>
        /// Read-only bool descriptor for ЕстьУголокСостава.
        /// </summary>
        public static IPropertyInfo ambm() =>
            _СтрокаРеестра_ЕстьУголокСостава_PropertyInfo ?? (_СтрокаРеестра_ЕстьУголокСостава_PropertyInfo =
                new ClrPropertyInfo("ЕстьУголокСостава", ambl, null, typeof(bool)));

        // Property: СтрокаРеестра.СоставРаскрыт
        private static Object ambn(Object obj) => ((СтрокаРеестра)obj).СоставРаскрыт;
        /// <summary>
        /// Unboxing setter for СоставРаскрыт. It needs an exact boxed bool.
        /// </summary>
        private static void ambo(Object obj, Object value) => ((СтрокаРеестра)obj).СоставРаскрыт = (Boolean)value;
        /// <summary>
        /// Read-write bool descriptor for СоставРаскрыт.
        /// </summary>
        public static IPropertyInfo ambp() =>
            _СтрокаРеестра_СоставРаскрыт_PropertyInfo ?? (_СтрокаРеестра_СоставРаскрыт_PropertyInfo =
                new ClrPropertyInfo("СоставРаскрыт", ambn, ambo, typeof(bool)));

        // Property: СтрокаРеестра.Цвет
        private static Object ambq(Object obj) => ((СтрокаРеестра)obj).Цвет;
        /// <summary>
        /// The declared type is the interface Avalonia.Media.IBrush, so any brush implementation
        /// that Цвет returns fits. With no setter, the brush can only be read.
        /// </summary>
        public static IPropertyInfo ambr() =>
            _СтрокаРеестра_Цвет_PropertyInfo ?? (_СтрокаРеестра_Цвет_PropertyInfo =
                new ClrPropertyInfo("Цвет", ambq, null, typeof(Avalonia.Media.IBrush)));

        // Property: СтрокаРеестра.ПолоскаЦвета
        private static Object ambs(Object obj) => ((СтрокаРеестра)obj).ПолоскаЦвета;
        /// <summary>
        /// Read-only bool descriptor for ПолоскаЦвета, cached in its own static field like every
        /// other factory.
        /// </summary>
        public static IPropertyInfo ambt() =>
            _СтрокаРеестра_ПолоскаЦвета_PropertyInfo ?? (_СтрокаРеестра_ПолоскаЦвета_PropertyInfo =
                new ClrPropertyInfo("ПолоскаЦвета", ambs, null, typeof(bool)));

        // Property: СтрокаРеестра.МестоЗначка
        private static Object ambu(Object obj) => ((СтрокаРеестра)obj).МестоЗначка;
    }
}
