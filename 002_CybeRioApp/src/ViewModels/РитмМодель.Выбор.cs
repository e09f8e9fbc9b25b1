using CybeRio.Data;

namespace CybeRio.App.ViewModels;

public sealed partial class РитмМодель
{
    /// <summary>Выбран ли хоть один отбор: статья, счёт или участник (первый пункт каждого списка — «все»).</summary>
    public bool ЕстьОтбор => _статья?.Ид is not null || _счёт?.Ид is not null || _участник?.Ид is not null;

    /// <summary>
    /// Сменить, что показывает карта: траты, доходы или число записей. Статьи отбора зависят от
    /// этого выбора, поэтому списки перечитываются заново.
    /// </summary>
    private void Сменить(ЧтоВРитме что)
    {
        if (_что == что) return;
        _что = что;
        OnPropertyChanged(nameof(ЭтоРасход));
        OnPropertyChanged(nameof(ЭтоДоход));
        OnPropertyChanged(nameof(ЭтоЗаписи));
        _спискиГотовы = false;
        if (_активен) Перечитать();
    }
}
