using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Доска: напоминания для полосы «скоро» над лентой главного окна.</summary>
public sealed partial class ДоскаМодель : ObservableObject
{
    /// <summary>Напоминания доски, посчитанные заново на сегодня.</summary>
    public IReadOnlyList<НапоминаниеДоски> НапоминанияСейчас(КонтекстБазы база)
    {
        ПосчитатьНапоминания(база, new СлужбаОстатков(база), DateOnly.FromDateTime(DateTime.Today));
        return [.. Напоминания];
    }

    /// <summary>Скрыть напоминания по их ключам; каждое вернётся, когда сменится его ключ.</summary>
    public void СкрытьПоКлючам(IEnumerable<string> ключи)
    {
        using var база = _сессия.СоздатьКонтекст();
        var скрытые = СкрытыеНапоминания(база);
        скрытые.UnionWith(ключи);
        Запомнить(база, КлючСкрытыхНапоминаний, string.Join('|', скрытые));
        foreach (var напоминание in Напоминания.Where(н => скрытые.Contains(н.Ключ)).ToList()) Напоминания.Remove(напоминание);
        OnPropertyChanged(nameof(ЕстьНапоминанияПоказ));
    }
}
