using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.ИмпортВыписок;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Одна операция выписки для показа и разбора: что уже есть в записях,
/// на какую статью отнесена, куда и почему не войдёт.
/// </summary>
public sealed class СтрокаВыписки : ObservableObject
{
    private bool _брать;
    private string _статья = string.Empty;
    private Guid? _статьяИд;
    private string _переводНа = string.Empty;
    private Guid? _переводНаИд;
    private bool _встречныйПеревод;

    /// <summary>Назначение строки до подстановки перевода по памяти — его возвращает «забыть».</summary>
    private (Guid? СтатьяИд, string Статья, string НоваяСтатьяИмя, string ПоПравилу, bool Брать)? _доПамяти;

    /// <summary>Пояснение, что перевод на второй счёт назначен по памяти о прошлой загрузке; пусто, если нет.</summary>
    public string ПереводПоПамяти { get; private set; } = string.Empty;

    public required ОперацияВыписки Опер { get; init; }
    /// <summary>Отмечена ли строка к загрузке.</summary>
    public bool Брать
    {
        get => _брать;
        set { if (SetProperty(ref _брать, value)) OnPropertyChanged(nameof(НужнаСтатья)); }
    }
    /// <summary>Статья, на которую программа относит операцию.</summary>
    public Guid? СтатьяИд
    {
        get => _статьяИд;
        private set => SetProperty(ref _статьяИд, value);
    }

    /// <summary>Имя статьи для показа; пусто, если статьи нет.</summary>
    public string Статья { get => _статья; private set { SetProperty(ref _статья, value); OnPropertyChanged(nameof(НужнаСтатья)); } }

    /// <summary>Счёт-получатель, на который уйдёт перевод.</summary>
    public Guid? ПереводНаИд
    {
        get => _переводНаИд;
        private set => SetProperty(ref _переводНаИд, value);
    }

    /// <summary>Куда уедет перевод; пусто, когда перевода нет.</summary>
    public string ПереводНа { get => _переводНа; private set { SetProperty(ref _переводНа, value); OnPropertyChanged(nameof(НужнаСтатья)); } }

    /// <summary>Строка уже есть в записях — повтор выписки проходит мимо незаметно.</summary>
    public bool УжеЕсть { get; init; }

    /// <summary>Этот перевод уже записан другой выпиской — строка его вторая половинка, и галочка с неё снимается сама.</summary>
    public bool ВстречныйПеревод
    {
        get => _встречныйПеревод;
        set
        {
            // SetProperty returns false when the value is unchanged, so the untick and retick
            // below run only on a real change.
            if (!SetProperty(ref _встречныйПеревод, value))
                return;
            // Галочку снимаем сами и запоминаем это, чтобы вернуть её, когда отметка пропадёт.
            if (value && Брать) { _галочкуСнялиМы = true; Брать = false; }
            else if (!value && _галочкуСнялиМы) { _галочкуСнялиМы = false; if (_сведено.Length > 0) _галочкуСнялиСведением = true; else Брать = !УжеЕсть; }
            OnPropertyChanged(nameof(Подробности));
            OnPropertyChanged(nameof(ЕстьПодробности));
        }
    }
    /// <summary>Почему галочка снята сама: строка уже сведена с записанным; пусто — не сведена.</summary>
    public string Сведено
    {
        get => _сведено;
        set
        {
            if (!SetProperty(ref _сведено, value))
                return;
            // This works like ВстречныйПеревод but has its own flag, so each mark gives back only
            // the tick it took itself.
            if (value.Length > 0 && Брать) { _галочкуСнялиСведением = true; Брать = false; }
            else if (value.Length == 0 && _галочкуСнялиСведением) { _галочкуСнялиСведением = false; Брать = !УжеЕсть && !ВстречныйПеревод; }
            OnPropertyChanged(nameof(Подробности));
            OnPropertyChanged(nameof(ЕстьПодробности));
        }
    }
    /// <summary>
    /// Each flag is true only between an automatic untick and its restore, so a tick the user
    /// removed is never given back.
    /// </summary>
    private bool _галочкуСнялиМы, _галочкуСнялиСведением;

    /// <summary>Та же строка уже занесена другой выпиской этого счёта. Это слабый признак — бывают два одинаковых платежа в один день, — поэтому он только в подсказке, а не в запрете.</summary>
    public bool ПовторДругойВыписки { get; set; }

    /// <summary>На вашем втором счёте ждёт операция «в пути», к которой эта строка выписки подходит.</summary>
    public ПереводВПути? ЗакроетПуть
    {
        get => _закроетПуть;
        set
        {
            // The old state must be read before SetProperty overwrites the field. The logic below
            // reacts only to null→found and found→null.
            var было = _закроетПуть is null;
            if (!SetProperty(ref _закроетПуть, value))
                return;
            // The row is ticked automatically only when a match first appears, the assignment was
            // not chosen by hand, and the row is not already recorded. The previous tick is saved
            // for later restore.
            if (value is not null && было && !ВыбранаРукой && !УжеЕсть)
            { _братьДоПути = Брать; Брать = true; }
            else if (value is null && !было && _братьДоПути is { } был)
            { Брать = был; _братьДоПути = null; }
            // ЗакроетПутьСейчас, Назначение and НужнаСтатья all depend on the match, so they all
            // need refreshing.
            Оповестить();
        }
    }

    /// <summary>Вы сказали, что эта строка — не вторая сторона перевода «в пути».</summary>
    public bool ОтказОтПути
    {
        get => _отказОтПути;
        // Declining does not touch Брать. It only hides the match from ЗакроетПутьСейчас and the
        // properties that depend on it.
        set { if (SetProperty(ref _отказОтПути, value)) Оповестить(); }
    }
    private bool _отказОтПути;

    /// <summary>
    /// Computed properties send no change notice of their own. Every state that feeds them must
    /// raise these names.
    /// </summary>
    private void Оповестить()
    {
        OnPropertyChanged(nameof(ЗакроетПутьСейчас));
        OnPropertyChanged(nameof(Подробности));
        OnPropertyChanged(nameof(ЕстьПодробности));
        OnPropertyChanged(nameof(Назначение));
        OnPropertyChanged(nameof(НужнаСтатья));
    }

    /// <summary>Строка закроет перевод «в пути»: он найден, и вы от него не отказались.</summary>
    public bool ЗакроетПутьСейчас => _закроетПуть is not null && !_отказОтПути;

    private ПереводВПути? _закроетПуть;
    /// <summary>
    /// null means nothing is saved to restore. It is reset after the restore, so a later loss of
    /// the match will not restore again.
    /// </summary>
    private bool? _братьДоПути;

    /// <summary>Программа ждала это начисление по ставке счёта: плановая запись подтвердится настоящей суммой.</summary>
    public bool ЗакроетОжидание
    {
        get => _закроетОжидание;
        set { if (SetProperty(ref _закроетОжидание, value)) { OnPropertyChanged(nameof(Подробности)); OnPropertyChanged(nameof(ЕстьПодробности)); } }
    }
    private bool _закроетОжидание;

    /// <summary>Та же строка похожа на уже проведённое по правилу ставки начисление: если взять, запись может задвоиться.</summary>
    public bool ПохожеПроведено
    {
        get => _похожеПроведено;
        set { if (SetProperty(ref _похожеПроведено, value)) { OnPropertyChanged(nameof(Подробности)); OnPropertyChanged(nameof(ЕстьПодробности)); } }
    }
    private bool _похожеПроведено;

    /// <summary>Проект этой операции; <c>null</c> — без проекта.</summary>
    public Guid? ПроектИд
    {
        get => _проектИд;
        private set => SetProperty(ref _проектИд, value);
    }
    private Guid? _проектИд;

    /// <summary>Имя проекта для показа; пустое, пока его нет.</summary>
    public string Проект
    {
        get => _проект;
        private set => SetProperty(ref _проект, value);
    }

    /// <summary>Назначает проект этой операции; <c>null</c> — снимает.</summary>
    public void НазначитьПроект(Guid? ид, string название)
    {
        ПроектИд = ид;
        // With no project the name is dropped even if one was passed, so Проект stays empty
        // exactly when ПроектИд is null.
        Проект = ид is null ? string.Empty : название;
        OnPropertyChanged(nameof(Подробности));
        OnPropertyChanged(nameof(ЕстьПодробности));
    }

    /// <summary>Вторая половинка перевода — уедет вместе с первой.</summary>
    public bool ПоловинкаПеревода
    {
        get => _половинка;
        private set => SetProperty(ref _половинка, value);
    }
    private bool _половинка;

    /// <summary>Помечает строку половинкой перевода и снимает с неё галочку.</summary>
    public void ПометитьПоловинкой()
    {
        ПоловинкаПеревода = true;
        // This unticks unconditionally and keeps no flag. Unlike the mark setters, nothing here
        // ever gives the tick back.
        Брать = false;
        OnPropertyChanged(nameof(Подробности));
        OnPropertyChanged(nameof(ЕстьПодробности));
    }

    /// <summary>Перевод между своими картами одного счёта: в записях он ничего не изменит, а доходы и расходы завысит.</summary>
    public bool ВнутриСчёта
    {
        get => _внутриСчёта;
        private set => SetProperty(ref _внутриСчёта, value);
    }
    private bool _внутриСчёта;

    /// <summary>Помечает строку переводом между своими картами одного счёта.</summary>
    public void ПометитьВнутреннимПереводом()
    {
        ВнутриСчёта = true;
        Брать = false;
        OnPropertyChanged(nameof(Подробности));
        OnPropertyChanged(nameof(ЕстьПодробности));
    }

    /// <summary>Строка похожа на внутрисчётный перевод с напарником на ту же сумму. Только подсказывает: галочки не снимает.</summary>
    public void ПометитьВозможнымВнутренним(СтрокаВыписки напарник)
    {
        // This only adds a hint; Брать is untouched. ПомеченаПрограммой still counts the row as
        // marked by the program.
        ВозможноВнутриСчёта = "возможно, перевод между своими картами одного счёта: навстречу — " +
            $"{напарник.Дата} «{ПомощникВыписок.Кратко(напарник.Описание)}» " +
            "на ту же сумму; если это он, снимите галочки у обеих строк — иначе доходы и расходы завысятся";
        OnPropertyChanged(nameof(Подробности));
        OnPropertyChanged(nameof(ЕстьПодробности));
    }

    /// <summary>Группа снята вами с загрузки в прошлый раз — снимаем то же самое автоматически.</summary>
    public void СнятьПоПрежнемуРешению(string группа)
    {
        // The group name itself is kept. ПричинаСнятия reports НеГрузитьПоПамяти while it is
        // non-empty and the row is unticked.
        НеГрузитьПоПамяти = группа;
        Брать = false;
        OnPropertyChanged(nameof(Подробности));
        OnPropertyChanged(nameof(ЕстьПодробности));
    }

    /// <summary>Почему строка не берётся — или <see cref="ViewModels.ПричинаСнятия.Нет"/>, когда берётся.</summary>
    public ПричинаСнятия ПричинаСнятия =>
        УжеЕсть ? ViewModels.ПричинаСнятия.Нет
        : Брать ? ViewModels.ПричинаСнятия.Нет
        : ВнутриСчёта ? ViewModels.ПричинаСнятия.ВнутриСчёта
        : ВстречныйПеревод ? ViewModels.ПричинаСнятия.ВстречныйПеревод
        : Сведено is { Length: > 0 } ? (ПовторДругойВыписки ? ViewModels.ПричинаСнятия.ПохожеУжеЗагружена : ViewModels.ПричинаСнятия.УжеЗаписана)
        : ПоловинкаПеревода ? ViewModels.ПричинаСнятия.ПоловинкаПеревода
        : НеГрузитьПоПамяти is { Length: > 0 } ? ViewModels.ПричинаСнятия.НеГрузитьПоПамяти
        : ViewModels.ПричинаСнятия.Нет;

    /// <summary>Галочку снял не человек, а программа.</summary>
    public bool ПомеченаПрограммой => !УжеЕсть &&
        (ВнутриСчёта || ВстречныйПеревод || Сведено.Length > 0 || ПоловинкаПеревода || НеГрузитьПоПамяти.Length > 0
         || ВозможноВнутриСчёта.Length > 0);

    /// <summary>Имя новой статьи, которую заведёт загрузка; пусто — новой статьи нет.</summary>
    public string НоваяСтатьяИмя
    {
        get => _новаяСтатья;
        // НужнаСтатья is raised even when the name did not change. It is harmless and keeps the
        // flag in step.
        private set { SetProperty(ref _новаяСтатья, value); OnPropertyChanged(nameof(НужнаСтатья)); }
    }

    /// <summary>Строка сведена или встречный перевод: назначение не должно возвращать ей галочку.</summary>
    private bool ГалочкуДержатьСнятой => _сведено.Length > 0 || ВстречныйПеревод;

    /// <summary>Назначает записям готовую статью.</summary>
    public void НазначитьСтатью(Guid ид, string название)
    {
        СтатьяИд = ид;
        Статья = название;
        ПереводНаИд = null;
        ПереводНа = string.Empty;
        НоваяСтатьяИмя = string.Empty;
        ПоПравилу = string.Empty;
        // Choosing an assignment ticks the row again unless it is already recorded or held
        // unticked by a match or counter-transfer.
        Брать = !УжеЕсть && !ГалочкуДержатьСнятой;
        // Any assignment replaces one made from memory, so the saved earlier state is dropped and
        // «забыть» no longer applies.
        СнятьПамятьПеревода();
        OnPropertyChanged(nameof(Назначение));
    }

    /// <summary>Помечает статью, которую заведёт загрузка, — чтобы разбор и запись их различали.</summary>
    public void НазначитьНовуюСтатью(string имя)
    {
        // Here the memory is dropped first. Order does not matter because the rest of the method
        // does not read it.
        СнятьПамятьПеревода();
        НоваяСтатьяИмя = имя;
        ПоПравилу = string.Empty;
        СтатьяИд = null;
        Статья = string.Empty;
        ПереводНаИд = null;
        ПереводНа = string.Empty;
        Брать = !УжеЕсть && !ГалочкуДержатьСнятой;
        OnPropertyChanged(nameof(Назначение));
    }

    /// <summary>Назначает перевод на другой свой счёт.</summary>
    public void НазначитьПеревод(Guid счётИд, string название)
    {
        ПереводНаИд = счётИд;
        // The prefix is part of what Назначение shows, and a non-empty ПереводНа takes priority
        // there.
        ПереводНа = "перевод: " + название;
        СтатьяИд = null;
        Статья = string.Empty;
        НоваяСтатьяИмя = string.Empty;
        Брать = !УжеЕсть && !ГалочкуДержатьСнятой;
        СнятьПамятьПеревода();
        OnPropertyChanged(nameof(Назначение));
    }

    /// <summary>Назначение выбрано вами вручную.</summary>
    public bool ВыбранаРукой { get; set; }

    /// <summary>Назначает перевод на второй счёт по памяти о прошлой загрузке и запоминает прежнее назначение, чтобы его можно было вернуть.</summary>
    public void НазначитьПереводПоПамяти(Guid счётИд, string название)
    {
        // The snapshot must come before НазначитьПеревод, which overwrites these fields.
        var доЭтого = (СтатьяИд, Статья, НоваяСтатьяИмя, ПоПравилу, Брать);
        // НазначитьПеревод leaves ПоПравилу as it is and clears any earlier memory. That is why
        // the next lines clear the rule and save the snapshot only afterwards.
        НазначитьПеревод(счётИд, название);
        ПоПравилу = string.Empty;
        // If set before the call, the snapshot would be erased by СнятьПамятьПеревода inside
        // НазначитьПеревод.
        _доПамяти = доЭтого;
        ПереводПоПамяти = "второй счёт «" + название + "» — по памяти: так вы отнесли такую строку в прошлой загрузке";
        OnPropertyChanged(nameof(Подробности));
        OnPropertyChanged(nameof(ЕстьПодробности));
    }

    /// <summary>Забывает перевод, подставленный по памяти, и возвращает строке прежнее назначение.</summary>
    public void ЗабытьПереводПоПамяти()
    {
        // With no snapshot there is nothing to return to, so a second «забыть» or a row never
        // assigned from memory does nothing.
        if (_доПамяти is not { } было)
            return;
        // Clearing the field is safe here because the values are already copied into the local
        // tuple.
        СнятьПамятьПеревода();
        ПереводНаИд = null;
        ПереводНа = string.Empty;
        СтатьяИд = было.СтатьяИд;
        Статья = было.Статья;
        НоваяСтатьяИмя = было.НоваяСтатьяИмя;
        ПоПравилу = было.ПоПравилу;
        // The old tick is restored as it was, without re-checking УжеЕсть or the marks set since.
        Брать = было.Брать;
        OnPropertyChanged(nameof(Назначение));
    }

    private void СнятьПамятьПеревода()
    {
        // This skips the change notices when there is no memory to clear, which is the usual case
        // for ordinary assignments.
        if (_доПамяти is null && ПереводПоПамяти.Length == 0)
            return;
        _доПамяти = null;
        ПереводПоПамяти = string.Empty;
        OnPropertyChanged(nameof(Подробности));
        OnPropertyChanged(nameof(ЕстьПодробности));
    }

    /// <summary>Дата операции для показа.</summary>
    public string Дата => Опер.Дата.ToString("dd.MM.yy", CultureInfo.InvariantCulture);

    /// <summary>Операция — поступление денег.</summary>
    public bool Приход => Опер.Сумма > 0;

    /// <summary>Сумма операции без знака для показа.</summary>
    public string Сумма => Деньги.Показать(Math.Abs(Опер.Сумма), 2, false);

    public string Описание => Опер.Описание;

    /// <summary>Подсказка под строкой: всё, что известно о ней и о том, почему она берётся или нет.</summary>
    public string Подробности
    {
        get
        {
            string[] части =
            [
                Опер.КатегорияБанка,
                Опер.Мсс.Length > 0 ? "MCC " + Опер.Мсс : string.Empty,
                Опер.ВалютаОперации,
                УжеЕсть ? "уже загружена" : string.Empty,
                ПоловинкаПеревода ? "вторая половинка перевода — уедет вместе с первой"
                    : Опер.ПохожеНаПеревод ? "похоже на перевод между своими счетами" : string.Empty,
                ВнутриСчёта ? "похоже на перевод между своими картами ОДНОГО счёта — в записях он ничего не изменит, а доходы и расходы завысит" : string.Empty,
                ВозможноВнутриСчёта,
                НеГрузитьПоПамяти.Length > 0 ? "не отмечена: группу «" + НеГрузитьПоПамяти + "» вы прежде снимали с загрузки — нужна, поставьте галочку" : string.Empty,
                ВозвратПокупки ? "возврат покупки — ляжет возвратом на РАСХОДНУЮ статью покупки и уменьшит расход; доходом он завысил бы доходы"
                    : ЭтоВозврат ? "кэшбэк — это возврат части трат: выберите РАСХОДНУЮ статью, куда вернулись деньги; доходом он завысил бы доходы" : string.Empty,
                ВстречныйПеревод ? "этот перевод уже записан другой выпиской — вторая половинка; брать не нужно, иначе перевод удвоится" : string.Empty,
                Сведено,
                ПоПравилу,
                ПереводПоПамяти,
                ЗакроетОжидание ? "программа ждала это начисление по ставке счёта — плановая запись подтвердится настоящей суммой, вторая не появится" : string.Empty,
                ЗакроетПутьСейчас
                    ? $"вторая сторона перевода «в пути» {(Опер.Сумма > 0 ? "с" : "на")} «{_закроетПуть!.СвойСчёт}» от {_закроетПуть.Дата:dd.MM} — " +
                      "перевод станет обычным, новой записи не будет; если это другая операция — выберите ей статью или счёт"
                    : string.Empty,
                ПохожеПроведено ? "похоже, это начисление уже проведено по правилу ставки — проверьте, не задвоится ли: загрузка заведёт ещё одну запись" : string.Empty,
                Проект.Length > 0 ? "проект: " + Проект : string.Empty,
            ];
            // Empty parts are dropped so no stray separators appear. For example, ["A", "", "B"]
            // gives "A  ·  B".
            return string.Join("  ·  ", части.Where(ч => ч.Length > 0));
        }
    }

    /// <summary>
    /// Each read rebuilds the whole string. Anything that changes a part must also raise
    /// ЕстьПодробности.
    /// </summary>
    public bool ЕстьПодробности => Подробности.Length > 0;

    /// <summary>Возврат денег: кэшбэк или возврат покупки.</summary>
    public bool ЭтоВозврат => !УжеЕсть && (БанковскиеНачисления.ЭтоВозврат(Опер) || ВозвратПокупки);

    /// <summary>Возврат покупки — ложится на расходную статью.</summary>
    public bool ВозвратПокупки => !УжеЕсть && БанковскиеНачисления.ЭтоВозвратПокупки(Опер);

    /// <summary>Строке нужна расходная статья.</summary>
    public bool РасходнаяСтатья => Опер.Сумма < 0 || ВозвратПокупки;

    /// <summary>Колонка «Назначение»: перевод, статья или ничего.</summary>
    public string Назначение => ЗакроетПутьСейчас ? (Опер.Сумма > 0 ? "← " : "→ ") + _закроетПуть!.СвойСчёт + " (был в пути)"
        : ПереводНа.Length > 0 ? ПереводНа
        : НоваяСтатьяИмя.Length > 0 ? НоваяСтатьяИмя + " · новая"
        : Статья;

    /// <summary>Строка отмечена к загрузке, но ей не назначено ни статьи, ни перевода.</summary>
    public bool НужнаСтатья => Брать && СтатьяИд is null && ПереводНаИд is null && НоваяСтатьяИмя.Length == 0 && !ЗакроетПутьСейчас;

    private string _новаяСтатья = string.Empty;
    public string ПоПравилу { get; set; } = string.Empty;

    private string _сведено = string.Empty;

    private string _проект = string.Empty;

    /// <summary>Подсказка о возможном внутрисчётном переводе.</summary>
    public string ВозможноВнутриСчёта { get; private set; } = string.Empty;

    /// <summary>Группа, которую вы снимали с загрузки в прошлый раз; пусто, если нет.</summary>
    public string НеГрузитьПоПамяти { get; private set; } = string.Empty;
}

/// <summary>Группа строк выписки, которой одним выбором назначается статья.</summary>
public sealed class ГруппаСоответствия : ObservableObject
{
    private string _имя = string.Empty;
    private bool _неГрузить;

    public string Имя
    {
        get => _имя;
        set => SetProperty(ref _имя, value);
    }

    public bool НеГрузить
    {
        get => _неГрузить;
        set => SetProperty(ref _неГрузить, value);
    }

    public required ВыборСтатьи Статья { get; init; }
    /// <summary>
    /// Tells the picker which kind of article the group needs, expense or income.
    /// </summary>
    public required bool Расход { get; init; }
    public required IReadOnlyList<СтрокаВыписки> Строки { get; init; }
    public string Подпись { get; init; } = string.Empty;
    public string Примеры { get; init; } = string.Empty;
    public bool ЕстьПримеры => Примеры.Length > 0;
}

/// <summary>Счёт строки, которого банк сам не назовёт — вы выбираете его сами.</summary>
public sealed class СоответствиеСчёта : ObservableObject
{
    private ВыборСчёта? _счёт;
    private bool _неГрузить;

    public required string Метка { get; init; }
    public required string Подпись { get; init; }
    public required string Предложение { get; init; }

    public ВыборСчёта? Счёт
    {
        get => _счёт;
        set => SetProperty(ref _счёт, value);
    }

    public bool НеГрузить
    {
        get => _неГрузить;
        set => SetProperty(ref _неГрузить, value);
    }
}

/// <summary>Почему программа сняла галочку со строки выписки.</summary>
public enum ПричинаСнятия { Нет, УжеЗаписана, ВстречныйПеревод, ВнутриСчёта, ПохожеУжеЗагружена, ПоловинкаПеревода, НеГрузитьПоПамяти }
