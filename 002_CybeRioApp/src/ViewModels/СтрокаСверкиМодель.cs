using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Строка сверки по выписке для показа в окне.</summary>
public sealed class СтрокаСверкиМодель : ObservableObject
{
    public СтрокаСверкиМодель(СверкаПоВыпискеМодель окно, СтрокаСверкиВыписки с)
    {
        _окно = окно;
        С = с;
    }

    private readonly СверкаПоВыпискеМодель _окно;

    private bool _спрашиваемУдалить;

    /// <summary>Данные строки сверки.</summary>
    public СтрокаСверкиВыписки С
    {
        get;
    }


    /// <summary>День без года — так уж записан в выписке, и не надо.</summary>
    public string ДатаТекст =>
        С.Дата.ToString("dd.MM");

    public string Имя =>
        С.Имя;

    public string Подробно =>
        С.Подробно;

    public bool ЕстьПодробно =>
        С.Подробно.Length > 0;

    public string Метка =>
        С.Метка;

    /// <summary>Например «на другом счёте?».</summary>
    public bool ЕстьМетка =>
        С.Метка.Length > 0;

    /// <summary>Сумма строки: из выписки, а если её нет — из записи.</summary>
    public string СуммаТекст =>
        _окно.Сумма(С.СуммаБанка ?? С.СуммаЗаписи.GetValueOrDefault(), true);

    /// <summary>
    /// With both amounts null this is 0, so the row shows zero and is not negative.
    /// </summary>
    public bool Минус =>
        (С.СуммаБанка ?? С.СуммаЗаписи.GetValueOrDefault()) < 0;

    /// <summary>
    /// Recording is allowed with no entry nearby, or when the nearby entry is not planned here and
    /// carries exactly this label text. Changing the label wording elsewhere silently disables
    /// this.
    /// </summary>
    public bool МожноЗаписать =>
        С.Род == РодРасхождения.ВБанкеНетУВас && (!С.ЗаписьРядомИд.HasValue || (!С.ЗапланированаЗдесь && С.Метка == "на другом счёте?"));

    public bool МожноПровести =>
        С.Род == РодРасхождения.ВБанкеНетУВас && С.ЗапланированаЗдесь;

    /// <summary>Та же операция записана на другом счёте — её можно перенести сюда.</summary>
    public bool МожноПеренести =>
        С.Род == РодРасхождения.ВБанкеНетУВас && С.ДругойСчётИд.HasValue;

    public string ПодписьПеренестиСюда =>
        $"Перенести с «{С.ДругойСчёт}»";

    public bool МожноУдалить =>
        С.Род == РодРасхождения.ВБанкеНет && !_спрашиваемУдалить;

    public bool МожноНаДругой =>
        С.Род == РодРасхождения.ВБанкеНет && С.ДругойСчётИд.HasValue && !_спрашиваемУдалить;

    public string ПодписьНаДругой =>
        $"На «{С.ДругойСчёт}»";

    public bool МожноВзятьСумму =>
        С.Род == РодРасхождения.СуммаНеВерна && С.МожноВзятьСумму;

    public bool МожноВзятьДату =>
        С.Род == РодРасхождения.ДатаНеВерна;

    public bool МожноВЛенту =>
        С.ОперацияИд.HasValue && !_спрашиваемУдалить;

    /// <summary>
    /// Всегда отмечена; снятие отметки разводит строку.
    /// </summary>
    public bool Отмечена
    {
        // The getter always returns true, so the box never stays unchecked. Setting false asks the
        // window to separate the row, and setting true does nothing.
        get => true;
        set { if (!value) _окно.Развести(this); }
    }

    public bool СпрашиваемУдалить
    {
        get => _спрашиваемУдалить;
        set
        {
            // SetProperty returns false on an unchanged value, so no notifications are raised. The
            // three flags below read the field and are announced again.
            if (!SetProperty(ref _спрашиваемУдалить, value))
                return;
            OnPropertyChanged(nameof(МожноУдалить));
            OnPropertyChanged(nameof(МожноНаДругой));
            OnPropertyChanged(nameof(МожноВЛенту));
        }
    }
}
